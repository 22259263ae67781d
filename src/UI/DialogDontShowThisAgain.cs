/*
 * RunDontShotDialog fills in the title and message, then waits until CloseDialog, wired to the
 * close button, sets isClosing. It then destroys the dialog and returns whether the toggle was
 * checked. The toggle's change event keeps isDontShowAgainChecked current through
 * SetDontShowToggle.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class DialogDontShowThisAgain : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI Header;
		[SerializeField] private TextMeshProUGUI Text;
		[SerializeField] private Toggle DontShowAgainToggle;
		[SerializeField] private Button CloseButton;

		private bool isClosing = false;
		private bool isDontShowAgainChecked = false;

		private void Awake()
		{
			CloseButton.onClick.AddListener(CloseDialog);
			DontShowAgainToggle.onValueChanged.AddListener(SetDontShowToggle);
		}

		public async UniTask<bool> RunDontShotDialog(string title, string message)
		{
			Header.text = title;
			Text.text = message;

			// If the object is destroyed first, the token cancels the wait and the call throws
			// OperationCanceledException instead of returning.
			await UniTask.WaitUntil(() => isClosing, cancellationToken: this.GetCancellationTokenOnDestroy());

			Destroy(gameObject);

			return isDontShowAgainChecked;
		}

		public void CloseDialog()
		{
			isClosing = true;
		}

		public void SetDontShowToggle(bool dontShow)
		{
			// Setting the toggle without notify updates it from code without firing
			// onValueChanged, which would call this method again.
			DontShowAgainToggle.SetIsOnWithoutNotify(dontShow);
			isDontShowAgainChecked = dontShow;
		}
	}
}
