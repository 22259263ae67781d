/*
 * At Start, fetches every controller map of the shared Rewired player and logs each map's
 * controller name together with its hardware GUID.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace Falcon
{
    public class RebindTest : MonoBehaviour
    {
        private void Start()
        {   // Log every controller map with its hardware GUID
            Rewired.Player player = RewiredUtils.Player;
            List<ControllerMap> maps = new List<ControllerMap>();
            player.controllers.maps.GetAllMaps(maps);
            foreach (ControllerMap map in maps)
            {
                Guid hardwareGuid = map.hardwareGuid;
                Debug.Log($"Name: {map.controller.name} GUID: {hardwareGuid}");
            }
        }
    }
}
