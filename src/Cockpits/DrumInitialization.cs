/*
 * Serializable setup entry pairing a DigitDrum place with a model name, transform and
 * discrete-values flag.
 */
using System;
using UnityEngine;
using DigitDrum = Falcon.Cockpits.DigitDrum;

namespace Falcon.Cockpits
{
    [Serializable]
    public struct DrumInitialization
    {
        public DigitDrum.Place Place;
        public string ModelName;
        public Transform Model;
        public bool useDiscreteValues;
    }
}
