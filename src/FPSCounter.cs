using System.Collections.Generic;
using Falcon.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon
{
	public class FPSCounter : MonoBehaviour
	{
		[SerializeField]
		private Text frameRate;

		private Queue<float> deltaTimes = new Queue<float>();

		/// <summary>
		/// The range 0 to 999 matches the clamp applied before each lookup.
		/// </summary>
		private CacheIntString fps = new CacheIntString(
			frames => frames % 1000,
			frames => frames.ToString( "0" ),
			0, 999, 1 );

		private void Update()
		{
			//use the current frame rate as the number of frames to average over
			int maxFrames = Mathf.FloorToInt( 1f / Time.unscaledDeltaTime );

			//dequeue deltatimes if we are past the cap
			while( deltaTimes.Count > maxFrames && deltaTimes.Count > 0 )
				deltaTimes.Dequeue();

			// Trimming runs before the new sample is added, so the queue can hold maxFrames + 1
			// samples. At 60 fps that is about one second of history.
			deltaTimes.Enqueue( Time.unscaledDeltaTime );

			//average last deltatimes
			float avg = 0;
			// Each dequeue is paired with an enqueue, so one full pass sums the queue and leaves
			// its order and count unchanged.
			for( int i = 0; i < deltaTimes.Count; i++ )
			{
				float deltaTime = deltaTimes.Dequeue();
				avg += deltaTime;
				deltaTimes.Enqueue( deltaTime );
			}

			if( deltaTimes.Count > 0 )
			{
				avg /= deltaTimes.Count;

				//convert average to fps and clamp to 3 digits
				int fpsInt = Mathf.CeilToInt( 1f / avg );
				fpsInt = Mathf.Clamp( fpsInt, 0, 999 );

				frameRate.text = fps[fpsInt];
			}
		}

	}
}
