/*
 * Drives the photo-mode overlay: a root UI object, guide objects, one display box per fixed
 * resolution, and a shutter image that turns black and fades out. ToggleGuides flips showGuides
 * and ShowFixedBox sets currentRes, and the other methods read both. Guides are shown only while
 * the root UI is active and showGuides is true, and the full-screen guides also need currentRes to
 * be Full. Hiding the UI turns every guide off. CloseShutter makes the image opaque and Update
 * fades it back out.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI {
    public class PhotoModeUI : MonoBehaviour
    {
        [SerializeField] private GameObject fullGuides;
        [SerializeField] private GameObject[] fixedGuides;
        [SerializeField] private GameObject UI;
        [SerializeField, Header("Fixed resolution boxes")] private GameObject R320;
        [SerializeField] private GameObject R640;
        [SerializeField] private GameObject R1024;
        [SerializeField, Space] private Image shutter;
        private TinyRes currentRes = TinyRes.Full;
        private bool showGuides = true;

        private void Awake() {
            // The map is filled here, so HideResolutionBox and ShowFixedBox must not run before
            // Awake.
            resToDisplayBox = new(3) {
                {TinyRes.R320x240, R320},
                {TinyRes.R640x480, R640},
                {TinyRes.R1024x768, R1024}
            };
        }

        private void Update()
        {
            var col = shutter.color;
            // Alpha drops by 4 per real second, so the 1 set by CloseShutter reaches 0 in 0.25 s.
            // Unscaled time keeps the fade running when Time.timeScale is 0.
            col.a = Mathf.MoveTowards(col.a, 0, 4 * Time.unscaledDeltaTime);
            shutter.color = col;
        }

        public bool IsVisible
        {
            get { return UI.activeSelf; }
            set { ShowUI(value); }
        }

        public void ToggleGuides()
        {
            showGuides = !showGuides;

            // Full-screen guides change only while no fixed box is current. Otherwise they keep
            // whatever state they had.
            if (currentRes == TinyRes.Full)
                fullGuides.SetActive(showGuides && UI.activeSelf);

            foreach (var guide in fixedGuides) { 
                guide.SetActive(showGuides && UI.activeSelf);
            }
        }

        public void ToggleUIVisibilty()
        {
            // Uses the same guide handling as ShowUI, applied to the inverted active state.
            UI.SetActive(!UI.activeSelf);

            // if UI is visible, redraw guides
            if (UI.activeSelf)
            {
                if (currentRes == TinyRes.Full)
                    fullGuides.SetActive(showGuides);

                foreach (var guide in fixedGuides) { 
                    guide.SetActive(showGuides);
                }
            }
            else // if UI is hidden, hide guides
            {
                fullGuides.SetActive(false);
                foreach (var guide in fixedGuides) { 
                    guide.SetActive(false);
                }
            }
        }

        public void ShowUI(bool show)
        {
            UI.SetActive(show);

            // if UI is visible, redraw guides
            if (UI.activeSelf)
            {
                if (currentRes == TinyRes.Full)
                    fullGuides.SetActive(showGuides);

                foreach (var guide in fixedGuides) { 
                    guide.SetActive(showGuides);
                }
            }
            else // if UI is hidden, hide guides
            {
                fullGuides.SetActive(false);
                foreach (var guide in fixedGuides) { 
                    guide.SetActive(false);
                }
            }
        }

        public void HideResolutionBox()
        {
            // currentRes is left as it was, so guide toggles still treat the last chosen
            // resolution as current.
            foreach (var item in resToDisplayBox) {
                item.Value.SetActive(false);
            }
            
        }

        /// <summary>
        /// Updates fixed resolution box
        /// </summary>
        public void ShowFixedBox(TinyRes resolution)
        {
            // hides full screen box
            if (resolution != TinyRes.Full)
                fullGuides.SetActive(false);
            else // shows full if toggled
                fullGuides.SetActive(showGuides);


            // The map has no Full key, so passing Full hides every box. Any other value leaves
            // only its matching box active.
            foreach (var item in resToDisplayBox) {
                item.Value.SetActive(item.Key == resolution);
            }

            currentRes = resolution;
        }

        /// <summary>
        /// The image becomes opaque black, and Update then fades its alpha back to zero.
        /// </summary>
        public void CloseShutter() => shutter.color = Color.black;

        public enum TinyRes {R320x240, R640x480, R1024x768, Full}

        private System.Collections.Generic.Dictionary<TinyRes, GameObject> resToDisplayBox;
    }
}
