using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	/// <summary>
	/// Keeps the aspect ratio fitter matched to the screen, clamped between a minimum and maximum ratio.
	/// </summary>
	public class DynamicAspectRatio : MonoBehaviour
	{
		/// <summary>
		/// About 16:9; the minimum is 5:4 = 1.25.
		/// </summary>
		public float MaxRatio = 1.7778f;
		public float MinRatio = 5 / 4f;

		[SerializeField] private AspectRatioFitter ratioFitter;

		private int height;
		private int width;

		private void Awake()
		{
			UpdateAspect();
		}

		private void Update()
		{
			// Re-computes only when the screen size changes, not every frame.
			if (Screen.height != height || Screen.width != width)
			{
				UpdateAspect();
			}
		}

		private void UpdateAspect()
		{
			height = Screen.height; 
			width = Screen.width;
			float ratio = (float)width / height;
			// For example, a 21:9 screen at 2560x1080 (2.37) is clamped to 1.7778.
			ratio = Mathf.Clamp(ratio, MinRatio, MaxRatio);
			ratioFitter.aspectRatio = ratio; 
		}
	}
}
