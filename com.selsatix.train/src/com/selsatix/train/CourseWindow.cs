/*
 * Shows study progress in six course rows, found under Content by the codes in _classType. Awake
 * renders whatever progress is cached in UserPrefs.ProcessInfos. Each show may request fresh
 * progress from the server, store it back in UserPrefs and render again. Rendering fills each
 * row's title, date, total days and per-type counts, then after a frame grows each row to fit its
 * detail text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class CourseWindow : WindowController
    {
        /// <summary>
        /// Row i on screen is the child named after entry i here, and RefreshProcess fills the rows
        /// by that same index.
        /// </summary>
        private readonly string[] _classType = { "rz", "ma", "en", "py", "ss", "se" };
        private List<Text> _txtTitles, _txtTimes, _txtDetails;
        private List<ContentSizeFitter> _sizeFitters;
        /// <summary>
        /// Server time from the last successful response; it starts at 0 and only a good response
        /// updates it.
        /// </summary>
        private long _lastTimeStamp;

        public static CourseWindow Instance { get; private set; }

        void Awake()
        {
            Instance = this;
            InitWindow(true);

            _txtTitles = new List<Text>(5);
            _txtTimes = new List<Text>(5);
            _txtDetails = new List<Text>(5);
            _sizeFitters = new List<ContentSizeFitter>(5);

            var content = transform.Find("Scroll View/Viewport/Content");

            foreach (var classType in _classType)
            {
                _txtTitles.Add(content.Find(classType + "/TxtTitle").GetComponent<Text>());
                _txtTimes.Add(content.Find(classType + "/TxtTime").GetComponent<Text>());
                _txtDetails.Add(content.Find(classType + "/TxtDetail").GetComponent<Text>());
                _sizeFitters.Add(content.Find(classType + "/TxtDetail").GetComponent<ContentSizeFitter>());
            }

            StartCoroutine(RefreshProcess());
        }

        protected override void ShowAction()
        {
            base.ShowAction();

            // The request is skipped when HttpUtils.HttpInterval returns false for the stored
            // server time and 20. A null response shows the network window and an error string
            // shows a dialog; in both cases the cached progress and timestamp stay as they were.
            if (!HttpUtils.HttpInterval(_lastTimeStamp, 20)) return;

            HttpUtils.GetStudyProcess(this, (err, response) =>
            {
                if (response == null)
                {
                    Public.Instance.ShowNetworkWindow();
                    return;
                }

                if (!err.IsEmpty())
                {
                    Public.Instance.ShowWindow("学习历程", "无法获学习历程：" + err, null, false, null, "确  定");
                    return;
                }

                _lastTimeStamp = response.systemTime;
                UserPrefs.ProcessInfos = response.info;

                StartCoroutine(RefreshProcess());
            });
        }

        private IEnumerator RefreshProcess()
        {
            var processInfos = UserPrefs.ProcessInfos;
            for (var i = 0; i < processInfos.Length; i++)
            {
                var processInfo = processInfos[i];
                _txtTitles[i].text = processInfo.className;

                // upTime is milliseconds since 1970-01-01 UTC, shown as the local date.
                var dt = (DateTime.UnixEpoch + TimeSpan.FromMilliseconds(processInfo.upTime)).ToLocalTime();
                _txtTimes[i].text = string.Format("截止：{0}-{1}-{2}\r\n累计学习时长：{3}天", dt.Year, dt.Month, dt.Day, processInfo.day);

                var builder = new StringBuilder();
                foreach (var type in processInfo.types)
                {
                    // Each type adds its name and its count in blue, followed by two tabs, so all
                    // types share one text run.
                    builder.Append(string.Format("{0}：<color=#6093E8>{1}个</color>\t\t", type.type, type.num));
                }
                _txtDetails[i].text = builder.ToString();

                _sizeFitters[i].SetLayoutVertical();
            }

            // After the frame ends, each detail text's fitted height is read and its parent row is
            // set to that height plus 200, keeping the row's width.
            yield return new WaitForEndOfFrame();
            for (var i = 0; i < processInfos.Length; i++)
            {
                RectTransform rtr = _txtDetails[i].rectTransform.ParentRect();
                rtr.sizeDelta = new Vector2(rtr.sizeDelta.x, _txtDetails[i].rectTransform.sizeDelta.y + 200);
            }
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
