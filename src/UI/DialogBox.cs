/*
 * A reusable dialog made of a message text and two buttons. Callers set Message, AffirmLabel and
 * NegLabel, assign OnAffirmClicked and OnNegClicked, and hide either button with ShowAffirmBox or
 * ShowNegBox. Awake wires both clicks to private handlers that invoke the callbacks when they are
 * set. The affirm path never closes the box, so its caller has to call CloseDialogBox. The
 * negative path closes the box after its callback when CloseWhenNegClicked is true.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Falcon.UI
{
    public class DialogBox : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI messageText;

        [SerializeField]
        private Button affirmButton;
        [SerializeField]
        private TextMeshProUGUI affirmText;
        [SerializeField]
        private Button negButton;
        [SerializeField]
        private TextMeshProUGUI negText;

        [Tooltip("When true, the dialog box automatically closes itself when the negative button is clicked.")]
        public bool CloseWhenNegClicked = true;

        /// <summary>
        /// These are plain delegate fields: assigning replaces any earlier handler, while += adds
        /// one. When a field is null, clicking runs nothing except the close rule.
        /// </summary>
        public Action OnAffirmClicked;
        public Action OnNegClicked;

        public string Message {
            get => messageText.text;
            set => messageText.text = value;
        }
        
        public string AffirmLabel
        {
            get => affirmText.text;
            set => affirmText.text = value;
        }

        public string NegLabel
        {
            get => negText.text;
            set => negText.text = value;
        }

        private void Awake()
        {
            affirmButton.onClick.AddListener(HandleAffirmButtonClicked);
            negButton.onClick.AddListener(HandleNegButtonClicked);
        }

        public void ShowAffirmBox(bool show)
        {
            affirmButton.gameObject.SetActive(show);
        }

        public void ShowNegBox(bool show)
        {
            negButton.gameObject.SetActive(show);
        }

        public void CloseDialogBox()
        {
            // Destroys the whole GameObject, so the box cannot be reopened after this.
            Destroy(gameObject);
        }

        private void HandleAffirmButtonClicked()
        {
            OnAffirmClicked?.Invoke();
        }

        private void HandleNegButtonClicked()
        {
            // The callback runs before the destroy, so it can still read Message and the labels.
            OnNegClicked?.Invoke();

            if (CloseWhenNegClicked)
            {
                CloseDialogBox();
            }
        }
    }
}
