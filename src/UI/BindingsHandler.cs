/*
 * Opens a Rewired control mapper, waits for it to close, then destroys this GameObject.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Falcon.UI {
    public class BindingsHandler : MonoBehaviour
    {
        [SerializeField] private Rewired.UI.ControlMapper.ControlMapper mapper;

        // Returns once the user closes bindings screen
        public async UniTask RunBindingsScreen() {
            mapper.Open();

            // If this object is destroyed first, the wait is cancelled and throws, so the Destroy
            // call below is skipped.
            await UniTask.WaitUntil(() => !mapper.isOpen, cancellationToken: this.GetCancellationTokenOnDestroy());

            Destroy(gameObject);
        }
    }
}
