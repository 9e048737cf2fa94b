/*
 * Extension helpers shared across the app: string tests and parsing, and position and anchor
 * setters for transforms. It also has coroutine waits on Spine animations and audio, in-place
 * array shuffling, UI event and input filters, and a JSON array to string array conversion. Each
 * helper works only on what is passed in and keeps no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using LitJson;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public static class Externs
    {
        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        public static bool IsEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool IsSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Null or empty gives 0; any other text goes to int.Parse, which throws on non-numeric
        /// input such as 12a.
        /// </summary>
        public static int ConvertToInt(this string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : int.Parse(text);
        }

        /// <summary>
        /// Color is a struct, so it is copied, changed and assigned back; the position setters
        /// below follow the same pattern with Vector3.
        /// </summary>
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            var color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }

        public static void SetX(this Transform transform, float x)
        {
            var position = transform.position;
            position.x = x;
            transform.position = position;
        }

        public static void SetY(this Transform transform, float y)
        {
            var position = transform.position;
            position.y = y;
            transform.position = position;
        }

        public static void SetZ(this Transform transform, float z)
        {
            var position = transform.position;
            position.z = z;
            transform.position = position;
        }

        public static void SetLocalX(this Transform transform, float x)
        {
            var position = transform.localPosition;
            position.x = x;
            transform.localPosition = position;
        }

        public static void SetLocalY(this Transform transform, float y)
        {
            var position = transform.localPosition;
            position.y = y;
            transform.localPosition = position;
        }

        public static void SetLocalZ(this Transform transform, float z)
        {
            var position = transform.localPosition;
            position.z = z;
            transform.localPosition = position;
        }

        /// <summary>
        /// These wrap Spine and audio waits as IEnumerator so a coroutine can yield on them
        /// directly.
        /// </summary>
        public static IEnumerator WaitForComplete(this TrackEntry entry)
        {
            return new WaitForSpineAnimationComplete(entry);
        }

        public static IEnumerator WaitForEntryEnd(this TrackEntry entry)
        {
            return new WaitForSpineTrackEntryEnd(entry);
        }

        public static IEnumerator WaitForEvent(this Spine.AnimationState state, string eventName)
        {
            return new WaitForSpineEvent(state, eventName, true);
        }

        public static IEnumerator WaitForSoundsEnd(this AudioSource audio)
        {
            return new SoundYieldInstruction(audio);
        }

        /// <summary>
        /// Sets the pivot and both anchors to the same point for the chosen alignment, so
        /// anchoredPosition becomes an offset between that point on this rect and on its parent.
        /// TopLeft, for example, uses (0, 1). Custom keeps the current pivot and anchors, and
        /// unknown values throw.
        /// </summary>
        public static void SetAnchoredPos(this RectTransform rectTransform, SpriteAlignment align, Vector2 anchorPos)
        {
            switch (align)
            {
                case SpriteAlignment.Center:
                    rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = Vector2.one * 0.5f;
                    break;
                case SpriteAlignment.TopLeft:
                    rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = Vector2.up;
                    break;
                case SpriteAlignment.TopCenter:
                    rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(0.5f, 1);
                    break;
                case SpriteAlignment.TopRight:
                    rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = Vector2.one;
                    break;
                case SpriteAlignment.LeftCenter:
                    rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(0, 0.5f);
                    break;
                case SpriteAlignment.RightCenter:
                    rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(1, 0.5f);
                    break;
                case SpriteAlignment.BottomLeft:
                    rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;
                    break;
                case SpriteAlignment.BottomCenter:
                    rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(0.5f, 0);
                    break;
                case SpriteAlignment.BottomRight:
                    rectTransform.pivot = rectTransform.anchorMin = rectTransform.anchorMax = Vector2.right;
                    break;
                case SpriteAlignment.Custom:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(align), align, null);
            }

            rectTransform.anchoredPosition = anchorPos;
        }

        /// <summary>
        /// Shuffles in place by swapping each index with a random index from the whole range, and
        /// returns the same array.
        /// </summary>
        public static T[] Shuffle<T>(this T[] list)
        {
            var count = list.Length;
            for (var i = 0; i < count; i++)
            {
                var toIndex = UnityEngine.Random.Range(0, count);
                if (toIndex != i)
                {
                    var cache = list[i];
                    list[i] = list[toIndex];
                    list[toIndex] = cache;
                }
            }

            return list;
        }

        /// <summary>
        /// Converts a screen point to this rect's local space with a null camera, which fits a
        /// Screen Space Overlay canvas; the input variable is reused as the output.
        /// </summary>
        public static Vector2 ScreenToLocal(this RectTransform rect, Vector2 position)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, position, null, out position);
            return position;
        }

        public static RectTransform ParentRect(this RectTransform rect)
        {
            return rect.parent as RectTransform;
        }

        /// <summary>
        /// Reuses or adds an EventTrigger and appends a new entry on every call, so calling twice
        /// for one event type registers the action twice.
        /// </summary>
        public static EventTrigger AddTriggersListener(this GameObject obj, EventTriggerType eventTriggerType, UnityEngine.Events.UnityAction<BaseEventData> action)
        {
            var trigger = obj.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                trigger = obj.AddComponent<EventTrigger>();
            }

            if (trigger.triggers.Count == 0)
            {
                trigger.triggers = new List<EventTrigger.Entry>();
            }

            var entry = new EventTrigger.Entry {eventID = eventTriggerType};
            entry.callback.AddListener(action);
            trigger.triggers.Add(entry);
            return trigger;
        }

        /// <summary>
        /// Sizes the UI rect to the skeleton's setup-pose bounds scaled by 100 and puts the pivot
        /// at the skeleton origin: bounds starting at x = -1 with width 2 give pivot.x 0.5.
        /// </summary>
        public static void SetSizeToSpine(this SkeletonGraphic spine)
        {
            spine.Skeleton.SetToSetupPose();
            var vertexBuffer = new float[8];
            spine.Skeleton.GetBounds(out var x, out var y, out var width, out var height, ref vertexBuffer);
            spine.rectTransform.sizeDelta = new Vector2(width * 100, height * 100);
            spine.rectTransform.pivot = new Vector2(-x / width, -y / height);
        }

        /// <summary>
        /// Removes UTF-16 surrogate code units on each edit, which strips characters outside the
        /// Basic Multilingual Plane, most emoji among them.
        /// </summary>
        public static void LimitEmoji(this InputField inputField)
        {
            inputField.onValueChanged.AddListener(text =>
            {
                text = Regex.Replace(text, @"\p{Cs}", "");
                inputField.text = text;
            });
        }

        /// <summary>
        /// Removes characters in the CJK range U+4E00 to U+9FA5 on each edit.
        /// </summary>
        public static void LimitChinese(this InputField inputField)
        {
            inputField.onValueChanged.AddListener(text =>
            {
                text = Regex.Replace(text, @"[\u4e00-\u9fa5]", "");
                inputField.text = text;
            });
        }

        /// <summary>
        /// Keeps only word characters and printable ASCII from ! to ~; spaces and full-width
        /// punctuation are removed.
        /// </summary>
        public static void LimitSymbol(this InputField inputField)
        {
            inputField.onValueChanged.AddListener(text =>
            {
                text = Regex.Replace(text, @"[^\w!-~]", "");
                inputField.text = text;
            });
        }

        /// <summary>
        /// Casts each element of a JSON array to string, keeping their order.
        /// </summary>
        public static string[] ToArray(this JsonData jsonData)
        {
            var strings = new string[jsonData.Count];
            for (var i = 0; i < jsonData.Count; i++)
            {
                strings[i] = (string) jsonData[i];
            }

            return strings;
        }
    }
}
