/*
 * Shows a yes/no prompt with caller-supplied labels and resolves to true only when Confirm is
 * clicked; Deny resolves to false.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
    public class ModalConfirmDialog : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI TitleText;
        [SerializeField] Button Confirm;
        [SerializeField] Button Deny;

        public async UniTask<bool> ShowDialog(string title, string yesText, string noText)
        {
            gameObject.SetActive(true);
            TitleText.text = title;
            Confirm.GetComponentInChildren<TextMeshProUGUI>().text = yesText;
            Deny.GetComponentInChildren<TextMeshProUGUI>().text = noText;

            bool isFinished = false;
            bool wasConfirmSelected = false;
            Confirm.onClick.AddListener(() => 
            {
                isFinished = true;
                wasConfirmSelected = true;
            });
            Deny.onClick.AddListener(() => isFinished = true);
            // If the dialog is destroyed during the wait, the wait ends with a cancellation
            // exception rather than a false answer.
            await UniTask.WaitUntil(() => isFinished, cancellationToken: this.GetCancellationTokenOnDestroy());
            // Removing the handlers after each answer stops a later call from keeping closures
            // that set this call's flags.
            Confirm.onClick.RemoveAllListeners();
            Deny.onClick.RemoveAllListeners();
            gameObject.SetActive(false);
            return wasConfirmSelected;
        }
    }
}
