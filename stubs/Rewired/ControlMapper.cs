// Stand-in for Rewired's Control Mapper, the rebinding screen: open until closed, by Close or by its Done
// button (a child "Done" shown while open); bindings made on it are Rewired's own store, not the game's.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        bool m_IsOpen;
        [NonSerialized] GameObject m_Done;

        public bool isOpen => m_IsOpen;

        public void Open()
        {
            m_IsOpen = true;
            if (m_Done == null)
            {
                m_Done = new GameObject("Done");
                m_Done.transform.SetParent(transform, false);
                m_Done.AddComponent<Button>().onClick.AddListener(() => Close(true));
            }
            m_Done.SetActive(true);
        }

        public void Close(bool save)
        {
            m_IsOpen = false;
            if (m_Done != null) m_Done.SetActive(false);
        }
    }
}
