// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): Canvas, CanvasGroup, CanvasScaler and
// RectTransformUtility. Every canvas is a screen space overlay: a root canvas covers the screen and world
// space is screen space (pixels), so a screen point is a world point.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] private float _scaleFactor = 1;

        public float scaleFactor
        {
            get => _scaleFactor;
            set
            {
                _scaleFactor = value;
                Fit();
            }
        }

        // A root canvas spans the screen (the engine's root rect is the screen divided by its scale):
        // scaling it by scaleFactor makes its UI units screen pixels / scaleFactor.
        internal void Fit()
        {
            if (transform.parent != null) return;
            var rt = (RectTransform)transform;
            rt.localScale = new Vector3(_scaleFactor, _scaleFactor, _scaleFactor);
            rt.anchoredPosition = Vector2.zero;
        }
    }

    public class CanvasGroup : Behaviour
    {
        [field: SerializeField] public float alpha { get; set; } = 1;
        [field: SerializeField] public bool interactable { get; set; } = true;
        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
    }

    // Component look-ups that never add the component (the scene-content GetComponent would).
    internal static class UIFind
    {
        internal static T Get<T>(GameObject go) where T : class
        {
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is T t) return t;
            }
            return null;
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
            return rect.rect.Contains(local);
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        [field: SerializeField] public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        [field: SerializeField] public float scaleFactor { get; set; } = 1;
        [field: SerializeField] public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        [field: SerializeField] public float matchWidthOrHeight { get; set; }

        private void OnEnable() => Handle();
        private void Update() => Handle();

        // Scale with screen size: the log2 ratios of width and height, blended by matchWidthOrHeight.
        private void Handle()
        {
            var canvas = UIFind.Get<Canvas>(gameObject);
            if (canvas == null) return;
            var s = scaleFactor;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                var w = Mathf.Log(Screen.width / referenceResolution.x, 2);
                var h = Mathf.Log(Screen.height / referenceResolution.y, 2);
                s = Mathf.Pow(2, Mathf.Lerp(w, h, matchWidthOrHeight));
            }
            canvas.scaleFactor = s;
        }
    }
}
