/*
 * Drives a modal alert panel with a message text and up to two buttons, positive and negative.
 * OnInitialize loads the prefab from its asset bundle, clones it as Root and finds the child
 * objects by path; OnInitializeComponent then takes the Text components and hooks the button
 * clicks. Callers choose buttons with SetButtonText, which records them in mButtons, and then call
 * ShowAlert, which lays out those buttons, stores the callback and shows the window. A click
 * reports the button to the callback, then closes the window.
 */
using System;
using UnityEngine;
using DALRITRO.View;
using DALRITRO.Basic.BundleResource;
using DALRITRO.UnityExtention;
using UnityEngine.UI;

namespace Target.App.Game.Views
{
    public class AlertWindow : UIView
    {
        /// <summary>
        /// Flags, so both buttons can be combined: Positive | Nagetive has the value 3.
        /// </summary>
        [Flags]
        public enum AlertButton
        {
            None = 0,
            Positive = 0x1,
            Nagetive = 0x2
        }
        private GameObject _img_mask;
        private GameObject _img_background;
        private GameObject _text_alert_content;
        private GameObject _btn_positive;
        private GameObject _btn_negative;

        private Text mAlertContent;
        private Text mTextPositive;
        private Text mTextNagetive;

        private Action<AlertButton> m_clickedEvent;

        /// <summary>
        /// The set of buttons ShowAlert lays out; SetButtonText and SetButtonEnable add to it and
        /// Reset clears it.
        /// </summary>
        private AlertButton mButtons;

        /// <summary>
        /// Index 0 is the positive button's label and index 1 the negative one's.
        /// </summary>
        private GameObject[] _arr_Text = new GameObject[2];

        public AlertWindow()
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.AssetPath = "alertwindow/prefab/alertwindow.assetbundle";
            string name = FileExtension.GetAssetNameFromBundleName(this.AssetPath);
            // If the asset is missing no clone is made, Root stays null and the Find calls below
            // are skipped.
            GameObject gameObject = AssetLoader.LoadAsset<GameObject>(ManifestType.ui, this.AssetPath, name);
            if (null != gameObject)
            {
                this.Root = gameObject.Clone(null);
            }
            if (null == this.Root)
            {
                return;
            }
            _img_mask = this.Root.transform.Find("img_mask")?.gameObject;
            _img_background = this.Root.transform.Find("img_background")?.gameObject;
            _text_alert_content = this.Root.transform.Find("text_alert_content")?.gameObject;
            _btn_positive = this.Root.transform.Find("btn_positive")?.gameObject;
            _arr_Text[0] = this.Root.transform.Find("btn_positive/Text")?.gameObject;
            _arr_Text[1] = this.Root.transform.Find("btn_negative/Text")?.gameObject;
            _btn_negative = this.Root.transform.Find("btn_negative")?.gameObject;
        }


        public void SetClickedCallback(Action<AlertButton> call)
        {
            m_clickedEvent = call;
        }

        /// <summary>
        /// Reads the fields that OnInitialize filled from the prefab's children.
        /// </summary>
        protected override void OnInitializeComponent()
        {
            mAlertContent = _text_alert_content.GetComponent<Text>();
            mTextPositive = _arr_Text[0].GetComponent<Text>();
            mTextNagetive = _arr_Text[1].GetComponent<Text>();
            this.ListenButtonClick(_btn_positive, this.onPositiveButtonClicked);
            this.ListenButtonClick(_btn_negative, this.onNageitiveButtonClicked);
        }

        /// <summary>
        /// Invokes the callback before Close, so it runs while the window is still shown.
        /// </summary>
        private void onNageitiveButtonClicked(Button button, params object[] args)
        {
            m_clickedEvent?.Invoke(AlertButton.Nagetive);
            this.Close();
        }

        private void onPositiveButtonClicked(Button button, params object[] args)
        {
            m_clickedEvent?.Invoke(AlertButton.Positive);
            this.Close();
        }

        /// <summary>
        /// The checks are else-if, so a value with both flags set only changes the negative
        /// button's text.
        /// </summary>
        public void SetButtonContent(AlertButton button, string content)
        {
            if (button.HasFlag(AlertButton.Nagetive))
            {
                this.mTextNagetive.text = content;
            }
            else if (button.HasFlag(AlertButton.Positive))
            {
                this.mTextPositive.text = content;
            }
         
        }

        /// <summary>
        /// The else-if means only the negative button is toggled when both flags are set, although
        /// mButtons below is updated for both.
        /// </summary>
        public void SetButtonEnable(AlertButton button, bool enable)
        {
            if (button.HasFlag(AlertButton.Nagetive))
            {
                this._btn_negative.SetActive(enable);
            }
            else if (button.HasFlag(AlertButton.Positive))
            {
                this._btn_positive.SetActive(enable);
            }
            // Enabling ORs the flags into mButtons and disabling clears them: with Positive |
            // Nagetive stored, disabling Nagetive leaves Positive.
            mButtons = enable ? (mButtons | button) : (mButtons & ~button);
        }

        protected override void OnShow()
        {
            base.OnShow();
            // Moving Root to the last sibling draws it above the other children of its parent.
            this.Root.transform.SetAsLastSibling();
        }


        public void UpdateUI(AlertButton buttons,string content)
        {
            mAlertContent.text = content;
            // Buttons share the y value -120; the x value 150 sets how far each is placed from the
            // center when both are shown.
            var pos = new Vector2(150, -120);
            // With both flags, positive goes to (-150, -120) and negative to (150, -120); a single
            // button is centered at (0, -120) and the other is hidden. With None set, neither
            // button is moved or toggled.
            if (buttons.HasFlag(AlertButton.Nagetive) && buttons.HasFlag(AlertButton.Positive))
            {
                (_btn_positive.transform as RectTransform).anchoredPosition = new Vector2(-pos.x, pos.y);
                (_btn_negative.transform as RectTransform).anchoredPosition = new Vector2(pos.x, pos.y);
                _btn_negative.SetActive(true);
                _btn_positive.SetActive(true);
            }
            else if (buttons.HasFlag(AlertButton.Nagetive))
            {
                (_btn_negative.transform as RectTransform).anchoredPosition = new Vector2(0, pos.y);
                _btn_negative.SetActive(true);
                _btn_positive.SetActive(false);
            }
            else if(buttons.HasFlag(AlertButton.Positive))
            {
                (_btn_positive.transform as RectTransform).anchoredPosition = new Vector2(0, pos.y);
                _btn_positive.SetActive(true);
                _btn_negative.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the window so calls can be chained, such as
        /// SetButtonText(...).SetButtonText(...).ShowAlert(...).
        /// </summary>
        public AlertWindow SetButtonText(AlertButton button, string content)
        {
            SetButtonContent(button, content);
            mButtons |= button;
            return this;
        }

        public void ShowAlert(string content, Action<AlertButton> callback = null)
        {
            UpdateUI(mButtons, content);
            // A null callback keeps the one already set, such as one from SetClickedCallback.
            m_clickedEvent = callback ?? m_clickedEvent;
            this.Show();
        }

        /// <summary>
        /// Clears the callback and the chosen buttons, but leaves the button texts and visibility
        /// as they are.
        /// </summary>
        public void Reset()
        {
            m_clickedEvent = null;
            mButtons = AlertButton.None;
        }
    }
}
