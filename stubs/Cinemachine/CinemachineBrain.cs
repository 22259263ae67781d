// Stand-in for Cinemachine's CinemachineBrain and ICinemachineCamera: the brain on a camera and the virtual
// camera it follows (none unless the host sets one).
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        GameObject VirtualCameraGameObject { get; }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public ICinemachineCamera ActiveVirtualCamera { get; set; }
    }
}
