/*
 * Runs a loading overlay through two named animation clips and a progress display. Open resets
 * progress to zero, plays LoadingOpen and completes once the animation stops. SetProgress can then
 * be called any number of times. Close plays LoadingClose, waits the same way and optionally
 * destroys the object.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class LoadingScreen : MonoBehaviour
	{
		[SerializeField] private Animation Animation;
		[SerializeField] private TextMeshProUGUI ProgressLabel;
		[SerializeField] private TextMeshProUGUI ProgressSubLabel;
		[SerializeField] private TextMeshProUGUI ProgressText;
		[SerializeField] private RectTransform ProgressBar;

		public async UniTask Open(string subLabel)
		{
			SetProgress(0, subLabel);
			Animation.Play("LoadingOpen");
			await UniTask.WaitUntil(() => !Animation.isPlaying, cancellationToken: gameObject.GetCancellationTokenOnDestroy());
		}

		public void SetProgress(float progress, string subLabel)
		{
			// Progress is a fraction. For example, 0.456 rounds up to 46 and is padded to 046%,
			// while 1 gives 100% and the DONE label.
			ProgressText.text = Mathf.CeilToInt(progress * 100).ToString("000") + "%";
			ProgressSubLabel.text = $"[ {subLabel} ]";
			ProgressLabel.text = progress >= 1 ? "DONE" : "LOADING";
			// The bar's x scale equals progress, so values above 1 would stretch it past full
			// width.
			ProgressBar.localScale = new Vector3(progress, 1, 1);
		}

		public async UniTask Close(bool destroyOnClose)
		{
			Animation.Play("LoadingClose");
			await UniTask.WaitUntil(() => !Animation.isPlaying, cancellationToken: gameObject.GetCancellationTokenOnDestroy());

			if (destroyOnClose)
			{
				Destroy(gameObject);
			}
		}
	}
}
