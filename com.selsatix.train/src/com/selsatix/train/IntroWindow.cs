/*
 * The scroll view fades in a mask image as the content scrolls away from the top.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class IntroWindow : WindowController
    {
        public static IntroWindow Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            InitWindow(true);

            var scrollRect = transform.Find("Scroll View").GetComponent<ScrollRect>();
            var mask = scrollRect.transform.Find("bg/mask").GetComponent<Image>();
            scrollRect.onValueChanged.AddListener((vector) =>
            {
                // normalizedPosition.y is 1 at the top, so the mask is clear there and fully
                // opaque after scrolling 10% of the range; y 0.95 gives alpha 0.5.
                var alpha = Mathf.Clamp01((1 - vector.y) * 10f);
                mask.SetAlpha(alpha);
            });
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
