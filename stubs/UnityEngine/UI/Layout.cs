// Stand-in for the Unity engine (UnityEngine.UI): layout components. ContentSizeFitter sizes its rect to
// the preferred size of the Text on the same object; AspectRatioFitter sizes its rect to a ratio;
// LayoutRebuilder runs the fitters of a subtree; LayoutElement holds its flag (no layout groups here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [field: SerializeField] public bool ignoreLayout { get; set; }
    }

    internal static class LayoutSize
    {
        // Sets the rect's size on one axis (0 = x, 1 = y) under its current anchors.
        internal static void Set(RectTransform rt, int axis, float size)
        {
            var parent = rt.parent as RectTransform;
            var parentSize = parent == null ? Vector2.zero : parent.rect.size;
            var delta = rt.sizeDelta;
            if (axis == 0) delta.x = size - parentSize.x * (rt.anchorMax.x - rt.anchorMin.x);
            else delta.y = size - parentSize.y * (rt.anchorMax.y - rt.anchorMin.y);
            rt.sizeDelta = delta;
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [field: SerializeField] public FitMode horizontalFit { get; set; }
        [field: SerializeField] public FitMode verticalFit { get; set; }

        public virtual void SetLayoutHorizontal() => Fit(0, horizontalFit);
        public virtual void SetLayoutVertical() => Fit(1, verticalFit);

        // A text's minimum size is 0; its preferred size comes from laying it out.
        private void Fit(int axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained) return;
            var text = UIFind.Get<Text>(gameObject);
            var size = mode == FitMode.MinSize || text == null ? 0 : axis == 0 ? text.preferredWidth : text.preferredHeight;
            LayoutSize.Set((RectTransform)transform, axis, size);
        }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] private AspectMode _aspectMode;
        [SerializeField] private float _aspectRatio = 1;

        public AspectMode aspectMode
        {
            get => _aspectMode;
            set
            {
                _aspectMode = value;
                UpdateRect();
            }
        }

        public float aspectRatio
        {
            get => _aspectRatio;
            set
            {
                _aspectRatio = value;
                UpdateRect();
            }
        }

        private void OnEnable() => UpdateRect();

        private void UpdateRect()
        {
            if (!IsActive()) return;
            var rt = (RectTransform)transform;
            switch (_aspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    LayoutSize.Set(rt, 1, rt.rect.width / _aspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    LayoutSize.Set(rt, 0, rt.rect.height * _aspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    // Fit: the largest rect of the ratio inside the parent; envelope: the smallest covering it.
                    var parent = rt.parent as RectTransform;
                    var p = parent == null ? Vector2.zero : parent.rect.size;
                    var size = p;
                    if ((p.y * _aspectRatio < p.x) ^ (_aspectMode == AspectMode.FitInParent)) size.y = p.x / _aspectRatio;
                    else size.x = p.y * _aspectRatio;
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = size - p;
                    break;
            }
        }
    }

    public static class LayoutRebuilder
    {
        // Children first, then the root: each fitter sets its width, then its height.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            for (var i = 0; i < layoutRoot.childCount; i++)
            {
                if (layoutRoot.GetChild(i) is RectTransform child) ForceRebuildLayoutImmediate(child);
            }
            foreach (var c in layoutRoot.GetComponents<Component>())
            {
                if (c is ContentSizeFitter fitter && fitter.isActiveAndEnabled)
                {
                    fitter.SetLayoutHorizontal();
                    fitter.SetLayoutVertical();
                }
            }
        }
    }
}
