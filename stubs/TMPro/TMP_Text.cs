// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro: a text holds exactly the string the game set,
// and how many of its characters are shown; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] int m_maxVisibleCharacters = 99999;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set => m_maxVisibleCharacters = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    // World-space text, shown without a canvas.
    public class TextMeshPro : TMP_Text { }
}
