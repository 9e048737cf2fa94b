/*
 * A slide-in window that shows agreement text in a scroll view; links in the text open in the
 * webview with an empty parameter set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.selsatix.train
{
    public class UserAgreementWindow : WindowController
    {
        private HyperlinkText _content;

        public static UserAgreementWindow Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            InitWindow();
            _content = transform.Find("Scroll View/Viewport/Content").GetComponent<HyperlinkText>();
            _content.onHrefClick.AddListener(href =>
            {
                SoundManager.Instance.PlayButton();
                var parameter = new Dictionary<string, string>();
                WebviewController.Instance.Open(href, parameter, null, false);
            });
        }

        protected override void ShowAction()
        {
            base.ShowAction();

            // Resets the content to its start, so every showing begins at the top of the text.
            _content.rectTransform.anchoredPosition = Vector2.zero;
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
