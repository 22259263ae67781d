/*
 * On Awake, fills the header with a bold title and Application.version at size 20. Two public link
 * methods each pass a fixed address to Application.OpenURL.
 */
using TMPro;
using UnityEngine;

namespace Falcon.UI
{
    public class DevelopmentMainMenu : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Header;

        private void Awake()
        {
            Header.text = $"<b>Follow Development</b>\n<size=20>v{Application.version}</size>";
        }

        public void OpenDiscordLink()
        {
            Application.OpenURL("https://community.example/invite");
        }

        public void OpenTrelloLink()
        {
            Application.OpenURL("https://roadmap.example/board");
        }
    }
}
