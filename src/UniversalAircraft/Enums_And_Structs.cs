/*
 * Holds pilot behaviour settings and rules-of-engagement tables. PilotTactics bundles a cruise
 * speed, stance, skill and the name of an ROE preset. ROEData.GetPreset turns that preset name
 * into a table of per-category integers, and None or any unlisted value falls back to the fighter
 * table.
 */
using Falcon.Factions;
using Falcon.Targeting;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using UnityEngine;
#nullable enable

namespace Falcon.UniversalAircraft
{
    public class PilotTactics
    {
        public float CruiseSpeedKt;
        public Stance Stance;
        public PilotSkill Skill;
        public ROEData.Preset ROEPreset;

        public PilotTactics()
        {
            CruiseSpeedKt = 350;
            Stance = Stance.Defensive;
            Skill = PilotSkill.Veteran;
            ROEPreset = ROEData.Preset.None;
        }

        /// <summary>
        /// Copy constructor that copies all four fields. Because PilotTactics is a class, the copy
        /// can then be changed without affecting the source.
        /// </summary>
        public PilotTactics(PilotTactics other)
        {
            ROEPreset = other.ROEPreset;
            CruiseSpeedKt = other.CruiseSpeedKt;
            Stance = other.Stance;
            Skill = other.Skill;
        }
    }

    [Serializable]
    public struct ROEData
    {
        /// <summary>
        /// Per-target-category integers. Each preset below sets only some of them, and the rest
        /// keep the default of 0.
        /// </summary>
        public int Fighters;
        public int Attackers;
        public int Bombers;
        public int Rotary;
        public int Vehicles;
        public int AntiAir;
        public int Structures;
        public int Ships;

        /// <summary>
        /// StringEnumConverter writes Preset to JSON by member name rather than number, so renaming
        /// a member changes how it is saved and read.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum Preset
        {
            None,
            Fighter,
            Attacker,
            Bomber
        }

        /// <summary>
        /// None maps to the Fighter table through the default arm, so this method never returns an
        /// all-zero table.
        /// </summary>
        public static ROEData GetPreset(Preset preset)
        {
            return preset switch
            {
                Preset.Fighter => ROEData.Fighter,
                Preset.Attacker => ROEData.Attacker,
                Preset.Bomber => ROEData.Bomber,
                _ => ROEData.Fighter
            };
        }

        /// <summary>
        /// Each read builds a new struct, so a caller can change the result without altering later
        /// reads. Only the three aircraft categories are set here.
        /// </summary>
        public static ROEData Fighter
        {
            get 
            {
                return new ROEData()
                {
                    Fighters = 2,
                    Attackers = 1,
                    Bombers = 1
                };
            }
        }

        public static ROEData Attacker
        {
            get
            {
                return new ROEData()
                {
                    AntiAir = 4,
                    Vehicles = 3,
                    Ships = 3,
                    Attackers = 2,
                    Fighters = 1,
                    Bombers = 1
                };
            }
        }

        public static ROEData Bomber
        {
            get
            {
                return new ROEData()
                {
                    Structures = 2,
                    Ships = 1
                };
            }
        }
    }
}
