/*
 * For each message, places a new copy of the text prefab under this object and schedules it to be
 * destroyed after displayTime seconds, 5 by default. Several messages can therefore be on screen
 * at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    /// <summary>
    /// Shows temporary text messages on screen during flight.
    /// </summary>
    public class FlightMessages : SingletonMonobehaviour<FlightMessages>
    {
        [SerializeField]
        private Text flightMessagePrefab;

        public void AddMessage(string messageText, float displayTime = 5)
        {
            // Passing false places the copy using its own local layout values relative to this
            // parent.
            Text textInstance = Instantiate(flightMessagePrefab, transform, false);
            textInstance.text = messageText;
            Destroy(textInstance.gameObject, displayTime);
        }
    }
}
