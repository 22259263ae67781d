/*
 * A ScriptableObject asset that maps runway digits to prefabs and instantiates them as children of
 * a given transform. SpawnDigitOnTransform searches the serialized list directly. The
 * heading-based methods turn a heading into a two-digit runway number and take its first or second
 * digit. They look that digit up in an int-to-prefab dictionary built from the list on the first
 * lookup. The dictionary is not rebuilt afterwards, so list changes made after that lookup are not
 * seen by the heading-based methods.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Falcon.Game2.Airfields
{
    [CreateAssetMenu(fileName = "New Runway Lettering Library", menuName = "Falcon/Runway Lettering")]
    public class RunwayLettering : ScriptableObject
    {
        [SerializeField] private List<RunwayLetter> letters = new List<RunwayLetter>();
        private Dictionary<int, GameObject> digitToGameObject;

        [System.Serializable]
        private struct RunwayLetter
        {
            public RunwayDigit Digit;
            public GameObject Prefab;

            public RunwayLetter(RunwayDigit digit, GameObject prefab)
            {
                Digit = digit;
                Prefab = prefab;
            }
        }

        public GameObject SpawnDigitOnTransform(Transform transform, RunwayDigit digit)
        {
            // List.Find on a struct list returns a default RunwayLetter when nothing matches. Its
            // Prefab is null, so the method returns null.
            var ltr = letters.Find(x => x.Digit == digit);
            if (ltr.Prefab != null)
                return Instantiate(ltr.Prefab, transform, false);
            return null;
        }

        /// <summary>
        /// Takes the tens digit of the runway number. Heading 270 gives 27, then 2. Heading 4 gives
        /// 0, which becomes 36, then 3. Headings below 0 clamp to 0 and also give 3.
        /// </summary>
        public GameObject SpawnFirstRunwaDigitFromHeading(Transform spawnOn, int heading)
        {
            var digit = Mathf.Clamp(heading, 0, 360);
            digit /= 10;
            if (digit == 0)
                digit = 36;
            digit /= 10;

            var prefab = GetPrefabFromDigit(digit);
            if (prefab != null)
                return SpawnGameObjectOnTransform(spawnOn, prefab);

            return null;
        }

        /// <summary>
        /// Takes the units digit of the runway number. Heading 270 gives 27, then 7. Heading 5
        /// gives 0, which becomes 36, then 6. The loop acts as a modulo 10, because the clamp keeps
        /// digit between 0 and 36.
        /// </summary>
        public GameObject SpawnSecondRunwayDigitFromHeading(Transform spawnOn, int heading)
        {
            var digit = Mathf.Clamp(heading, 0, 360);
            digit /= 10;
            if (digit == 0)
                digit = 36;

            while (digit >= 10)
                digit -= 10;

            var prefab = GetPrefabFromDigit(digit);
            if (prefab != null)
                return SpawnGameObjectOnTransform(spawnOn, prefab);

            return null;
        }

        private void InitializeDigitMap()
        {
            // Only the ten numeric RunwayDigit values are mapped; the switch skips any other
            // entry. Two list entries with the same digit make Add throw.
            digitToGameObject = new Dictionary<int, GameObject>(letters.Count);

            foreach (var letter in letters)
            {
                switch (letter.Digit)
                {
                    case RunwayDigit.Zero:
                        digitToGameObject.Add(0, letter.Prefab);
                        break;
                    case RunwayDigit.One:
                        digitToGameObject.Add(1, letter.Prefab);
                        break;
                    case RunwayDigit.Two:
                        digitToGameObject.Add(2, letter.Prefab);
                        break;
                    case RunwayDigit.Three:
                        digitToGameObject.Add(3, letter.Prefab);
                        break;
                    case RunwayDigit.Four:
                        digitToGameObject.Add(4, letter.Prefab);
                        break;
                    case RunwayDigit.Five:
                        digitToGameObject.Add(5, letter.Prefab);
                        break;
                    case RunwayDigit.Six:
                        digitToGameObject.Add(6, letter.Prefab);
                        break;
                    case RunwayDigit.Seven:
                        digitToGameObject.Add(7, letter.Prefab);
                        break;
                    case RunwayDigit.Eight:
                        digitToGameObject.Add(8, letter.Prefab);
                        break;
                    case RunwayDigit.Nine:
                        digitToGameObject.Add(9, letter.Prefab);
                        break;
                }
            }
        }

        private GameObject GetPrefabFromDigit(int digit)
        {
            // Builds the map on first use.
            if (digitToGameObject == null)
                InitializeDigitMap();

            if (digitToGameObject.TryGetValue(digit, out var gameObject))
                return gameObject;

            return null;
        }

        private GameObject SpawnGameObjectOnTransform(Transform transform, GameObject gameObject) =>
        Instantiate(gameObject, transform, false);
    }
}
