/*
 * Keeps the attached GameObject alive across scene loads by marking it in Awake.
 */
using UnityEngine;

namespace Falcon.Game
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
