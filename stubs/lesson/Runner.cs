// Lesson content: the entry behaviour that MainMono drives frame by frame. Compiled into common.dll (the Entry used
// with common) and into each lesson dll (the Entry used without common). It finds the lesson's content by name
// among the assemblies loaded beside it, and on "finish <score>" reports the results through the host's message
// API (the commands that UnityDB and MessageReceiver register), then exits.
using System;
using System.Linq;
using System.Runtime.Loader;
using System.Text.Json;
using System.Text.Json.Nodes;
using com.selsatix.starter;
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.lessonkit {
    public class Runner {
        protected readonly MainMono mono;
        private string classId;
        private string uid;
        private long startTime;
        private dynamic lesson;

        public Runner(MainMono mono) {
            this.mono = mono;
        }

        public void Init(string classId, string pathRoot) {
            this.classId = classId;
            var cfg = Starter.config;
            var platform = IPlatform.Instance;
            uid = string.IsNullOrEmpty(cfg.userId) ? platform.GetStartParam("userId") : cfg.userId;
            Debug.Log($"[{classId}] Init {classId} at {pathRoot}: user '{uid}', common {cfg.needCommon}, debug {cfg.isDebug}, " +
                      $"english mode '{platform.GetStartParam("isEnglishMode")}'");
            // The lesson dll is the one named after the class id in this script domain.
            var dll = AssemblyLoadContext.GetLoadContext(GetType().Assembly).Assemblies.First(a => a.GetName().Name == classId);
            lesson = Activator.CreateInstance(dll.GetType("com.selsatix.lesson.Lesson", true), classId);
            startTime = Now();

            var text = new GameObject("LessonText").AddComponent<Text>();
            text.transform.SetParent(mono.transform, false);
            text.text = $"{classId}: {string.Join(" ", (string[])lesson.Words)}";
        }

        public void Update() {
            lesson.Update();
        }

        public void LateUpdate() {
            // Nothing in this lesson follows the frame's movement.
        }

        public void FixedUpdate() {
            // This lesson has no physics.
        }

        public void OnAppPause(bool paused) {
            Debug.Log($"[{classId}] {(paused ? "paused" : "resumed")} after {lesson.Frames} frames");
        }

        public void OnMsg(string msg) {
            Debug.Log($"[{classId}] message: {msg}");
            var parts = msg.Split(' ');
            if (parts[0] != "finish" || parts.Length < 2 || !int.TryParse(parts[1], out var score)) return;
            Report(Mathf.Clamp(score, 0, 100));
            IPlatform.Instance.Exit();
        }

        public void OnDestroy() {
            Debug.Log($"[{classId}] destroyed after {lesson?.Frames ?? 0} frames");
        }

        private static long Now() {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// One play: a record and an updated schedule for each chapter and for the class, the wrong
        /// words, then the upload. Schedules add this play to what the host has stored.
        /// </summary>
        private void Report(int score) {
            var end = Now();
            var playId = classId + "_" + startTime;
            string[] chapters = lesson.Chapters;
            string[] wrong = lesson.Wrong(score);
            var chTime = (end - startTime) / chapters.Length;
            var passed = score >= 60 ? 1 : 0;
            for (var i = 0; i < chapters.Length; i++) {
                var chStart = startTime + i * chTime;
                Send("updateChRec", new {
                    uid, clsId = classId, chId = chapters[i], playId, chStartTime = chStart, chEndTime = chStart + chTime,
                    chIsExist = 1, chScore = score, chWrongTimes = wrong.Where((w, k) => k % chapters.Length == i).Count(),
                    chCoin = score / 10
                });
                var ch = Ask("getScheduleChapterBean", new { uid, chapterId = chapters[i] });
                Send("updateChSchedule", new {
                    uid, classId, chId = chapters[i], chIsComp = Math.Max(Int(ch, "chIsComp"), passed),
                    chTotalTime = Long(ch, "chTotalTime") + chTime, chTotalTimes = Int(ch, "chTotalTimes") + 1,
                    chCanGetCoin = Int(ch, "chCanGetCoin"), chScoreHighest = Math.Max(Int(ch, "chScoreHighest"), score)
                });
            }
            Send("updateClsRec", new { uid, classId, clsStartTime = startTime, clsEndTime = end, clsStudyTime = end - startTime });
            var cls = Ask("getScheduleClassBean", new { uid });
            var times = Int(cls, "clsTotalTimes") + 1;
            Send("updateClsSchedule", new {
                uid, classId, clsIsComp = Math.Max(Int(cls, "clsIsComp"), passed),
                clsTotalTime = Long(cls, "clsTotalTime") + end - startTime, clsTotalTimes = times,
                clsScoreAvg = (Int(cls, "clsScoreAvg") * (times - 1) + score) / times,
                clsUnlockExp = Int(cls, "clsUnlockExp"), clsCurrentTotalExp = Int(cls, "clsCurrentTotalExp") + score,
                clsMedalExp = Math.Max(Int(cls, "clsMedalExp"), score), clsTotalExp = Int(cls, "clsTotalExp"),
                clsCanGetCoin = Int(cls, "clsCanGetCoin")
            });
            if (wrong.Length > 0) {
                Send("updateWrongBean", wrong.Select((w, k) => new {
                    uid, playId, classId, chId = chapters[k % chapters.Length], studyId = w, chWrongTimes = 1, wrongTime = end
                }).ToArray());
            }
            IPlatform.Instance.SendMessage("updateClassStudyLog");
        }

        private static string Send(string cmd, object json) {
            return IPlatform.Instance.SendMessage(cmd + "::" + JsonSerializer.Serialize(json));
        }

        /// <summary>The host's stored bean, or null when it has none (or no host answers).</summary>
        private static JsonNode Ask(string cmd, object json) {
            var answer = Send(cmd, json);
            return string.IsNullOrEmpty(answer) ? null : JsonNode.Parse(answer);
        }

        private static int Int(JsonNode bean, string name) {
            return (int?)bean?[name] ?? 0;
        }

        private static long Long(JsonNode bean, string name) {
            return (long?)bean?[name] ?? 0;
        }
    }
}
