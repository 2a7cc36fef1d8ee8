/*
 * Modal message panel with a message label and a button label, shown and hidden by playing named
 * clips on a configured Animation; the back button hides it. The text setters return the window so
 * calls can be chained, and they need Awake to have cached the label adapters first.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class MessageWindow : MonoBehaviour, IMenuView
    {
        [SerializeField]
        GameObject msgLabelObj;
        [SerializeField]
        GameObject btnLabelObj;
        [SerializeField]
        AnimationInfo animInfo;
        [SerializeField]
        Button backButton;

        ITextMeshProUGUIAdapter msgLabel;
        ITextMeshProUGUIAdapter btnLabel;

        public bool IsVisible { get; private set; }

        public MessageWindow SetMsgText(string text)
        {
            msgLabel.Text = text;
            return this;
        }

        public MessageWindow SetBtnText(string text)
        {
            btnLabel.Text = text;
            return this;
        }

        public void Hide()
        {
            // Skips replaying the hide clip when the window is already hidden; Show has no such
            // guard and always replays.
            if (!IsVisible)
                return;

            IsVisible = false;
            animInfo.animation.Play(animInfo.hideAnimName);
        }

        public void Show()
        {
            IsVisible = true;
            animInfo.animation.Play(animInfo.showAnimName);
        }

        void Awake()
        {
            msgLabel = msgLabelObj.GetComponent<ITextMeshProUGUIAdapter>();
            btnLabel = btnLabelObj.GetComponent<ITextMeshProUGUIAdapter>();

            backButton.onClick.AddListener(Hide);
        }
    }
}
