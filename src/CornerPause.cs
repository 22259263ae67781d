/*
 * Shows the pause text only while GamePause reports paused, syncing on Start and on enable and
 * then following OnPaused until disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon
{
	public class CornerPause : MonoBehaviour
	{
		[SerializeField]
		private Text pauseText;

		void Start()
		{
			UpdatePauseText( GamePause.IsPaused );
		}

		private void OnEnable()
		{
			GamePause.OnPaused += UpdatePauseText;
			UpdatePauseText( GamePause.IsPaused );
		}

		private void OnDisable()
		{
			GamePause.OnPaused -= UpdatePauseText;
		}

		private void UpdatePauseText( bool paused )
		{
			pauseText.enabled = paused;
		}
	}
}
