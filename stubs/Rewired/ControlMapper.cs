// Stand-in for Rewired's Control Mapper, the rebinding screen: open until closed (its Done button calls
// Close); bindings made on it are Rewired's own store, not the game's.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        bool m_IsOpen;

        public bool isOpen => m_IsOpen;

        public void Open() => m_IsOpen = true;

        public void Close(bool save) => m_IsOpen = false;
    }
}
