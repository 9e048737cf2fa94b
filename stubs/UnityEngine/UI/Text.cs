// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): Text and its layout (TextGenerator,
// TextGenerationSettings, UILineInfo, UICharInfo, TextAnchor, HorizontalWrapMode). There is no font:
// every character is fixed-width (fontSize wide from U+2E80 up, i.e. CJK and full-width punctuation,
// fontSize / 2 otherwise), a line is fontSize * lineSpacing high, and lines wrap at the rect width.
// Rich-text tags take part in the character list with zero width, so indices are indices into the string.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public struct TextGenerationSettings
    {
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public TextAnchor textAnchor;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    // cursorPos: left edge of the character and top of its line, in the rect's local space.
    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    public sealed class TextGenerator
    {
        private static readonly Regex RichTag = new Regex(@"\G<(/?(b|i|size|color|material)(=[^<>]*)?|quad[^<>]*)>");

        private readonly List<UILineInfo> _lines = new List<UILineInfo>();
        private readonly List<UICharInfo> _characters = new List<UICharInfo>();
        private readonly List<float> _widths = new List<float>();

        public IList<UILineInfo> lines => _lines;
        public IList<UICharInfo> characters => _characters;
        public int lineCount => _lines.Count;
        public int characterCount => _characters.Count;

        public bool Populate(string str, TextGenerationSettings settings)
        {
            str ??= "";
            _lines.Clear();
            _characters.Clear();
            _widths.Clear();
            float size = settings.fontSize, maxWidth = settings.generationExtents.x;
            var wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && maxWidth > 0;
            var starts = new List<int> { 0 };
            float x = 0;
            int i = 0, lineStart = 0, breakAt = -1;

            void NewLine(int start)
            {
                var last = _characters[_characters.Count - 1];
                _widths.Add(last.cursorPos.x + last.charWidth);
                starts.Add(start);
                lineStart = start;
                x = 0;
                breakAt = -1;
            }

            void Add(float width) => _characters.Add(new UICharInfo { cursorPos = new Vector2(x, 0), charWidth = width });

            while (i < str.Length)
            {
                var c = str[i];
                var tag = settings.richText ? RichTag.Match(str, i) : Match.Empty;
                if (tag.Success)
                {
                    for (var k = 0; k < tag.Length; k++) Add(0);
                    i += tag.Length;
                    continue;
                }
                if (c == '\n')
                {
                    Add(0);
                    NewLine(++i);
                    continue;
                }
                var w = c >= 0x2E80 ? size : size / 2;
                if (wrap && x + w > maxWidth && i > lineStart && c != ' ')
                {
                    // Latin text breaks after the last space or CJK character of the line; CJK breaks anywhere.
                    var start = breakAt > lineStart && c < 0x2E80 ? breakAt : i;
                    _characters.RemoveRange(start, _characters.Count - start);
                    i = start;
                    NewLine(start);
                    continue;
                }
                Add(w);
                x += w;
                i++;
                if (c == ' ' || c >= 0x2E80) breakAt = i;
            }
            _widths.Add(x);

            // Place the lines by the anchor inside the rect (generationExtents around pivot).
            float lineHeight = size * settings.lineSpacing, extentW = settings.generationExtents.x, extentH = settings.generationExtents.y;
            int column = (int)settings.textAnchor % 3, row = (int)settings.textAnchor / 3;
            var top = (1 - settings.pivot.y) * extentH - row * (extentH - starts.Count * lineHeight) / 2;
            for (var k = 0; k < starts.Count; k++)
            {
                var dx = -settings.pivot.x * extentW + column * (extentW - _widths[k]) / 2;
                var topY = top - k * lineHeight;
                _lines.Add(new UILineInfo { startCharIdx = starts[k], height = Mathf.RoundToInt(lineHeight), topY = topY });
                var end = k + 1 < starts.Count ? starts[k + 1] : _characters.Count;
                for (var j = starts[k]; j < end; j++)
                {
                    var ch = _characters[j];
                    ch.cursorPos = new Vector2(ch.cursorPos.x + dx, topY);
                    _characters[j] = ch;
                }
            }
            return true;
        }

        // Width of the widest line when nothing wraps.
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            Populate(str, settings);
            var width = 0f;
            foreach (var w in _widths) width = Mathf.Max(width, w);
            return width;
        }

        // Height of all lines when wrapped at the settings' width.
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            Populate(str, settings);
            return _lines.Count * settings.fontSize * settings.lineSpacing;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";
        private TextGenerator _generator;

        // Setting a different text re-lays it out through the virtual SetVerticesDirty.
        public virtual string text
        {
            get => _text;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(_text)) return;
                    _text = "";
                    SetVerticesDirty();
                }
                else if (_text != value)
                {
                    _text = value;
                    SetVerticesDirty();
                }
            }
        }

        [field: SerializeField] public int fontSize { get; set; } = 14;
        [field: SerializeField] public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        [field: SerializeField] public float lineSpacing { get; set; } = 1;
        [field: SerializeField] public bool supportRichText { get; set; } = true;
        [field: SerializeField] public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;

        public TextGenerator cachedTextGenerator => _generator ??= new TextGenerator();

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            fontSize = fontSize,
            lineSpacing = lineSpacing,
            richText = supportRichText,
            textAnchor = alignment,
            horizontalOverflow = horizontalOverflow,
            generationExtents = extents,
            pivot = rectTransform.pivot
        };

        public virtual float preferredWidth => new TextGenerator().GetPreferredWidth(text, GetGenerationSettings(Vector2.zero));
        public virtual float preferredHeight => new TextGenerator().GetPreferredHeight(text, GetGenerationSettings(new Vector2(rectTransform.rect.width, 0)));

        // The rebuild: lay the text out in the current rect.
        public override void SetVerticesDirty() => cachedTextGenerator.Populate(text, GetGenerationSettings(rectTransform.rect.size));
    }
}
