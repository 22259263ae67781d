/*
 * Hides the splash once its animation stops, or on Escape or a left click after MinimumTime
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class SplashScreen : MonoBehaviour
	{
		public float MinimumTime = 1f;

		[SerializeField]
		private Animation Animation;

		private float timer = 0f;
        
		private void Update()
		{
			timer += Time.deltaTime;

			if(Animation.isPlaying == false)
			{
				gameObject.SetActive(false);
			}

			if(timer > MinimumTime)
			{
				if(Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0))
				{
					gameObject.SetActive(false);
				}
			}
		}
	}
}
