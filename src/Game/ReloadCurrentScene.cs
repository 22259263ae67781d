/*
 * Reloads the active scene by its build index on the frame the configured key, H by default, is
 * pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Falcon.Game
{
    public class ReloadCurrentScene : MonoBehaviour
    {
        public KeyCode ReloadKey = KeyCode.H;

        private void Update()
        {
            if (Input.GetKeyDown(ReloadKey))
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }
    }
}
