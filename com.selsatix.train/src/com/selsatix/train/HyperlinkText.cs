using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.selsatix.train
{
    /// <summary>
    /// A Text whose &lt;a href=...&gt;...&lt;/a&gt; runs are links. The tags are not shown: text returns
    /// and lays out the text without them. A click on a link's characters raises onHrefClick with its href.
    /// </summary>
    public class HyperlinkText : Text, IPointerClickHandler
    {
        private static readonly Regex HrefRegex = new Regex(@"<a href=[""']?([^""'>\s]+)[""']?>(.*?)</a>", RegexOptions.Singleline);

        public class HrefClickEvent : UnityEvent<string> { }

        public HrefClickEvent onHrefClick { get; } = new HrefClickEvent();

        [SerializeField] private string _source; // 含链接标签的原文

        public override string text
        {
            get => base.text;
            set
            {
                _source = value;
                base.text = value == null ? null : HrefRegex.Replace(value, "$2");
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, null, out var point);
            var index = CharIndexAt(point);
            if (index < 0 || _source == null)
            {
                return;
            }

            // Link i shows at its position in the source minus the tag characters removed before it.
            var removed = 0;
            foreach (Match match in HrefRegex.Matches(_source))
            {
                var start = match.Index - removed;
                if (index >= start && index < start + match.Groups[2].Length)
                {
                    onHrefClick.Invoke(match.Groups[1].Value);
                    return;
                }
                removed += match.Length - match.Groups[2].Length;
            }
        }

        /// <summary>
        /// Index of the laid-out character under a local point, or -1 when the point is on none.
        /// </summary>
        private int CharIndexAt(Vector2 point)
        {
            var generator = cachedTextGenerator;
            generator.Populate(text, GetGenerationSettings(rectTransform.rect.size));
            var lines = generator.lines;
            for (var i = 0; i < lines.Count; i++)
            {
                if (point.y > lines[i].topY || point.y < lines[i].topY - lines[i].height)
                {
                    continue;
                }
                var end = i + 1 < lines.Count ? lines[i + 1].startCharIdx : generator.characterCount;
                for (var j = lines[i].startCharIdx; j < end; j++)
                {
                    var c = generator.characters[j];
                    if (point.x >= c.cursorPos.x && point.x < c.cursorPos.x + c.charWidth)
                    {
                        return j;
                    }
                }
            }
            return -1;
        }
    }
}
