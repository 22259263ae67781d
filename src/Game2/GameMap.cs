/*
 * A scene component that describes the loaded map: its metadata, its list of airfields, and the
 * references used by the database and quick mission modes. GameLogic calls InitializeMap after
 * loading the scene to copy the name and size from MapData and rebuild the airfield list; Start
 * also rebuilds the list, passing an empty default name.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Cysharp.Threading.Tasks;

using Falcon.Game2.InstantAction;
using Falcon.Terrain;
using Falcon.World;
using Falcon.Constants;
using Falcon.Database;
using Falcon.UI;

namespace Falcon.Game2
{
    public class GameMap : MonoBehaviour
    {
        [Header("Filled On Map Load")]
        public string MapName = "Cool Map";
        public string DisplayName = "Cool Map";

        [TextArea()]
        public string MapDescription = "This map is very cool.";

        [Space()]
        public int Width = 50000;
        public int Length = 50000;

        public List<Airfield2> Airfields { get; private set; } = new List<Airfield2>();

        [Header("Database References")]
        public DatabasePositions DatabasePositions;

        [Header("Instant Action References")]
        public QuickMissionPlaneSpawns DogfightSpawns;

        [Space]
        public Airfield2 DefaultAirfield;

        private void Start()
        {
            InitializeAirfieldRegistry("");
        }

        public void InitializeMap(MapData data)
        {
            MapName = data.Name;
            DisplayName = data.DisplayName;
            Width = data.Width;
            Length = data.Length;

            InitializeAirfieldRegistry(data.DefaultAirfield);
        }

        /// <summary>
        /// Clears the list and refills it from every Airfield2 in the loaded scenes, setting up the
        /// runways of each. DefaultAirfield is set only while it is still null, so a value assigned
        /// in the Inspector or by an earlier call is kept.
        /// </summary>
        private void InitializeAirfieldRegistry(string defaultAirfieldName)
        {
            Airfields.Clear();
            foreach (Airfield2 field in FindObjectsOfType<Airfield2>()) {
                Airfields.Add(field);
                field.InitializeRunways();

                if (DefaultAirfield == null && field.name == defaultAirfieldName) {
                    DefaultAirfield = field;
                }
            }
        }

        /// <summary>
        /// Matches on the GameObject name and returns null when no airfield matches.
        /// </summary>
        public Airfield2 GetAirfieldByMapName(string mapName)
        {
            return Airfields.Find(field => field.name == mapName);
        }

    }
}
