/*
 * Text component that, before each redraw, looks for a laid-out line starting with one of a fixed
 * set of full-width punctuation marks, + or -. It then inserts one non-breaking space into the
 * text ahead of that line.
 */
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class MyText : Text
    {
        private const string StrRegex = @"(\！|\？|\，|\。|\《|\》|\）|\：|\“|\‘|\”|\’|\、|\；|\+|\-)"; //符号正则

        private StringBuilder _textStr;

        /// <summary>
        /// Existing non-breaking spaces are stripped first, so repeated calls insert at most one.
        /// The search stops at the first flagged line whose previous line ends in a character
        /// followed by color tags or listed punctuation, and the space goes before that character.
        /// Otherwise the space goes before the last character preceding the last flagged line.
        /// </summary>
        public override void SetVerticesDirty()
        {
            TextGenerationSettings settings = GetGenerationSettings(rectTransform.rect.size);
            var rawText = text.Replace("\u00A0", "");
            cachedTextGenerator.Populate(rawText, settings);
            _textStr = new StringBuilder(rawText);
            var lines = cachedTextGenerator.lines;
            var startInsertIndex = -1;
            for (var i = 1; i < lines.Count; i++)
            {
                if (Regex.IsMatch(rawText[lines[i].startCharIdx].ToString(), StrRegex))
                {
                    var index = lines[i].startCharIdx;
                    var lastIndex = lines[i - 1].startCharIdx;

                    startInsertIndex = index - 1;
                    var subString = rawText.Substring(lastIndex, index - lastIndex);
                    var matches = Regex.Matches(subString, @".(</color>|<color=#\w{6}>|(\！|\？|\，|\。|\《|\》|\）|\：|\“|\‘|\”|\’|\、|\；|\+|\-))+$");
                    if (matches.Count > 0)
                    {
                        var len = matches[0].ToString().Length;
                        startInsertIndex = lines[i].startCharIdx - len;
                        break;
                    }
                }
            }

            if (startInsertIndex >= 0)
            {
                _textStr.Insert(startInsertIndex, '\u00A0');
            }
            text = _textStr.ToString();

            base.SetVerticesDirty();
        }
    }
}
