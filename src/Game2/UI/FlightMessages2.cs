/*
 * Shows timed text messages on every enabled panel whose Type matches the message type. Each
 * instance adds itself to a shared static list when enabled and leaves it when disabled.
 * AddMessage creates a copy of the prefab under each matching panel, and that copy is destroyed
 * after displayTime seconds (default 5). When no panel matches, the message is dropped.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using Falcon.Game2.Settings;

namespace Falcon.Game2.UI
{
    public class FlightMessages2 : SingletonMonobehaviour<FlightMessages2>
    {
        [SerializeField] private TextMeshProUGUI flightMessagePrefab;
        private static List<FlightMessages2> allMessagers = new List<FlightMessages2>();

        public FlightMessageType Type;
        
        private void OnEnable()
        {
            allMessagers.Add(this);
        }

        private void OnDisable()
        {
            allMessagers.Remove(this);
        }

        private void AddMessageToThisInstance(string messageText, float displayTime = 5)
        {
            var msgText = Instantiate(flightMessagePrefab, transform, false);
            msgText.text = messageText;
            Destroy(msgText.gameObject, displayTime);
        }

        public static void AddMessage(string messageText, FlightMessageType type, float displayTime = 5)
        {
            foreach(var instance in allMessagers)
            {
                if (instance.Type == type)
                    instance.AddMessageToThisInstance(messageText, displayTime);
            }
        }
    }
}
