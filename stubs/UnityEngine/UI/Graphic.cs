// Stand-in for the Unity engine (UnityEngine.UI): Graphic, MaskableGraphic, Image and RawImage. They hold
// their state (colour, sprite, texture, uv rect) and size their RectTransform; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color
        {
            get => _color;
            set
            {
                if (_color == value) return;
                _color = value;
                SetVerticesDirty();
            }
        }

        [field: SerializeField] public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;

        // The nearest canvas at or above this object.
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var c = UIFind.Get<Canvas>(t.gameObject);
                    if (c != null) return c;
                }
                return null;
            }
        }

        public virtual void SetAllDirty() => SetVerticesDirty();

        // Called whenever what the graphic shows changes. Nothing is drawn, so there is no mesh to rebuild;
        // subclasses (e.g. text layout) hook in here as in the engine.
        public virtual void SetVerticesDirty() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [field: SerializeField] public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1;

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                _sprite = value;
                SetAllDirty();
            }
        }

        [field: SerializeField] public Type type { get; set; }
        [field: SerializeField] public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        // Sizes the rect to the sprite's pixel size.
        public void SetNativeSize()
        {
            if (_sprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(_sprite.rect.width, _sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture _texture;

        public Texture texture
        {
            get => _texture;
            set
            {
                _texture = value;
                SetAllDirty();
            }
        }

        [field: SerializeField] public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);

        // Sizes the rect to the shown part of the texture (texture size times the uv rect's size).
        public void SetNativeSize()
        {
            if (_texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(Mathf.Round(_texture.width * uvRect.width), Mathf.Round(_texture.height * uvRect.height));
        }
    }
}
