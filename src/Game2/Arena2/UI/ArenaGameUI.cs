/*
 * Drives the arena situation bar. It shows the bar only while an arena is running and the camera
 * is not in photo mode, and it mirrors the arena's blue and red ticket counts into labels and two
 * proportional bars. Update compares the game's counts with the cached ones and calls the setters
 * only when they change. Each setter recomputes the total before resizing both bars.
 */
using UnityEngine;
using TMPro;
using Falcon.Game2.Cameras;

namespace Falcon.Game2.Arena2.UI
{
    public class ArenaGameUI : MonoBehaviour
    {
        [Header("Situation Bar")]
        [SerializeField]
        GameObject SituationBar;
        [SerializeField]
        TextMeshProUGUI BlueTickets;
        [SerializeField]
        RectTransform BlueBar;
        [SerializeField]
        TextMeshProUGUI RedTickets;
        [SerializeField]
        RectTransform RedBar;

        /// <summary>
        /// Unless a side actually holds 12345 tickets, the first Update sees a difference and
        /// pushes the real counts.
        /// </summary>
        public int BlueTicketCount { get; private set; } = 12345;
        public int RedTicketCount { get; private set; } = 12345;
        public int TotalTickets { get; private set; } = 12345 * 2;

        void Update()
        {
            var isArenaRunning = ArenaGame.Instance != null && ArenaGame.Instance.IsArenaRunning;
            var isPhotoMode = FlightGame.Instance != null && FlightGame.Instance.Cameras.Mode == FalconCameraController.CameraMode.Photo;
            SituationBar.SetActive(isArenaRunning && !isPhotoMode);
            if (ArenaGame.Instance != null)
            {
                if(ArenaGame.Instance.BlueTickets != BlueTicketCount)
                {
                    SetBlueTickets(ArenaGame.Instance.BlueTickets);
                }
                if(ArenaGame.Instance.RedTickets != RedTicketCount)
                {
                    SetRedTickets(ArenaGame.Instance.RedTickets);
                }
            }
        }
        public void SetBlueTickets(int count)
        {
            BlueTicketCount = count;
            BlueTickets.text = count.ToString();
            TotalTickets = RedTicketCount + BlueTicketCount;
            UpdateBar();
        }

        public void SetRedTickets(int count)
        {
            RedTicketCount = count;
            RedTickets.text = count.ToString();
            TotalTickets = RedTicketCount + BlueTicketCount;
            UpdateBar();
        }

        void UpdateBar()
        {
            // With no tickets on either side, the bars split evenly instead of dividing by zero.
            if (TotalTickets == 0)
            {
                BlueBar.localScale = new Vector3(.5f, 1, 1);
                RedBar.localScale = new Vector3(.5f, 1, 1);
                return;
            }

            // For 150 blue and 50 red tickets, the bars scale to 0.75 and 0.25 of their width.
            float normalizedBlue = ((float)BlueTicketCount) / TotalTickets;
            float normalizedRed = ((float)RedTicketCount) / TotalTickets;

            BlueBar.localScale = new Vector3(normalizedBlue, 1, 1);
            RedBar.localScale = new Vector3(normalizedRed, 1, 1);
        }
    }

}
