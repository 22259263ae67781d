/*
 * Announces a version change by showing the version stored in GameSettings.OneTime next to
 * Application.version. OpenIfNecessary shows the dialog when the two differ or when forced, and
 * copies the result into IsOpen. The changelog button starts a coroutine that hides this canvas,
 * shows ChangelogViewer and checks every frame until that object is deactivated. It then clears
 * IsOpen and hides this dialog. Continue clears IsOpen and hides the dialog at once.
 */
using Falcon.Game2;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    public class DialogNewVersion : MonoBehaviour
    {
        public bool IsOpen { get; private set; }

        [SerializeField] private GameObject ChangelogViewer;
        [SerializeField] private Canvas Canvas;
        [Space]

        [SerializeField] private TextMeshProUGUI Title;

        [SerializeField] private Button ViewChangeLogButton;
        [SerializeField] private Button ContinueButton;

        private void Awake()
        {
            Title.text = $"NEW VERSION\n<color=grey>{GameSettings.OneTime.Version}</color> => <color=white>v{Application.version}</color>";
            ViewChangeLogButton.onClick.AddListener(OpenChangelog);
            ContinueButton.onClick.AddListener(CloseWindow);
        }

        public void OpenIfNecessary(bool forceOpen)
        {
            bool open = GameSettings.OneTime.Version != Application.version | forceOpen;
            gameObject.SetActive(open);

            IsOpen = open;
        }

        private void OpenChangelog()
        {
            StartCoroutine(RunChangelog());
        }

        private IEnumerator RunChangelog()
        {
            // Only the canvas is disabled, not this GameObject, because deactivating the object
            // would stop the running coroutine.
            Canvas.enabled = false;
            ChangelogViewer.SetActive(true);

            while (ChangelogViewer.gameObject.activeSelf)
            {
                yield return null;
            }

            IsOpen = false;

            Canvas.enabled = true;
            gameObject.SetActive(false);
        }

        private void CloseWindow()
        {
            IsOpen = false;
            gameObject.SetActive(false);
        }
    }
}
