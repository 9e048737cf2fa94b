// The lesson runner (com.selsatix.starter: Starter, MainMono, DllLoader on the interpreter stand-in) with the lesson dlls that
// stubs/lesson/lessons.targets builds into this project's StreamingAssets/lessons, and the helpers offered to lessons.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using com.selsatix.starter;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sharing the "Engine" collection keeps these tests from running alongside the others; they
    /// change the console, environment variables, Application.platform and static state.
    /// </summary>
    [Collection("Engine")]
    public class LessonRunnerTests : IDisposable
    {
        /// <summary>
        /// Lesson dlls are read from StreamingAssets/lessons beside the test binaries.
        /// </summary>
        private static readonly string Lessons = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "lessons");

        public LessonRunnerTests()
        {
            EngineHost.Reset();
            ResetStarter();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            ResetStarter();
        }

        // Starter and IPlatform keep their config and platform in statics, read once per launch.
        private static void ResetStarter()
        {
            // Both fields are private statics; setting them to null makes the next config or
            // platform read build them afresh, so a classId, path or platform from another test
            // cannot carry over.
            typeof(Starter).GetField("_config", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(IPlatform).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Disposing the loader drops what it loaded, so each test loads its lesson again.
            DllLoader.Instance.Dispose();
        }

        [Fact]
        public void LessonDllLoadsAndReceivesInitUpdateMsgAndDestroy()
        {
            // The lesson and the runner report through Console, so output is captured here and
            // searched later.
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                var returned = false;
                // Starter.Start needs a scene named Starter, and an empty one is enough here.
                EngineHost.RegisterScene("Starter", () => { });
                Starter.Start(new StartConfig { classId = "l00ne001", pathRoot = Lessons, userId = "u9", onReturn = () => returned = true });
                // One frame lets Start's work begin before the MainMono appears.
                EngineHost.Frame();
                var go = new GameObject("MainMono");
                var mono = go.AddComponent<MainMono>();

                // RunUntil pumps frames until the lesson logs its Init with the class id, path
                // root and user id from StartConfig; the log is passed as the failure message.
                Assert.True(EngineHost.RunUntil(() => log.ToString().Contains($"[l00ne001] Init l00ne001 at {Lessons}: user 'u9'"), 10), log.ToString());
                EngineHost.Frame();
                // finish 70 makes the lesson send a class record for user u9 and a chapter score
                // of 70, then call onReturn.
                mono.OnMsg("finish 70");
                Assert.Contains("updateClsRec::{\"uid\":\"u9\",\"classId\":\"l00ne001\"", log.ToString());
                Assert.Contains("\"chScore\":70", log.ToString());
                Assert.True(returned);
                UnityEngine.Object.DestroyImmediate(go);
                // Destroying the object reaches the lesson's destroy, which reports a frame count
                // of at least 1.
                Assert.Matches(@"\[l00ne001\] destroyed after [1-9][0-9]* frames", log.ToString());
            }
            finally
            {
                // The console is restored even on failure, so other tests' output is not captured
                // here.
                Console.SetOut(console);
            }
        }

        [Fact]
        public void MissingDllFailsWithItsPath()
        {
            var path = Path.Combine(Lessons, "none", "none.dll");
            // The loader throws with the path in the message.
            var e = Assert.Throws<FileNotFoundException>(() => DllLoader.Instance.LoadDllSync(path, null));
            Assert.Equal("Assembly File not find!: " + path, e.Message);
        }

        [Fact]
        public void WithoutStartParamsTheIdentifierNamesTheLesson()
        {
            Environment.SetEnvironmentVariable("UNITY_IDENTIFIER", "com.selsatix.mypets");
            try
            {
                // With no Start call, config comes from UNITY_IDENTIFIER: com.selsatix.mypets
                // yields classId mypets, with lessons read from StreamingAssets in debug mode,
                // without copying and without the common dll.
                var cfg = Starter.config;
                Assert.Equal("mypets", cfg.classId);
                Assert.False(cfg.needCommon);
                Assert.Equal(Application.streamingAssetsPath + "/lessons", cfg.pathRoot);
                Assert.False(cfg.needCopy);
                Assert.True(cfg.isDebug);
            }
            finally
            {
                // The variable is cleared in finally, since a set identifier would change every
                // later config read.
                Environment.SetEnvironmentVariable("UNITY_IDENTIFIER", null);
            }
        }

        [Fact]
        public void OnAndroidTheLessonAppAloneCopiesTheBundledZipsBeforeItsEntryRuns()
        {
            var data = Path.Combine(Path.GetTempPath(), "selsatix-lesson-" + Guid.NewGuid().ToString("N"));
            // The earlier persistent path is kept so it can be restored in finally.
            var persistent = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
            Environment.SetEnvironmentVariable("UNITY_IDENTIFIER", "com.selsatix.l00ne001");
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
            Application.platform = RuntimePlatform.Android;
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                EngineHost.Reset();
                // There is no Starter.Start call here, so MainMono alone must take the lesson app
                // path.
                var mono = new GameObject("MainMono").AddComponent<MainMono>();

                // Before the lesson runs, the bundled zips are copied into the persistent folder;
                // the Init line shows an empty user, common loaded and a path under that folder.
                Assert.True(EngineHost.RunUntil(() => log.ToString().Contains("onUnityMessage(internal/hide_splash)"), 10), log.ToString());
                Assert.True(File.Exists(Path.Combine(data, "lessons", "common", "common.dll")));
                Assert.Contains($"[l00ne001] Init l00ne001 at {data}/lessons: user '', common True", log.ToString());
                mono.OnMsg("finish 70");
                // With no user id, the lesson's class schedule is sent with uid "".
                Assert.Contains("onUnityMessage(updateClsSchedule::{\"uid\":\"\",\"classId\":\"l00ne001\"", log.ToString());

                // An update of the app (another build) unzips over the files of the earlier one.
                var dll = Path.Combine(data, "lessons", "l00ne001", "l00ne001.dll");
                File.WriteAllText(dll, "old");
                // A different build guid counts as a new build, so the next launch unzips again.
                Environment.SetEnvironmentVariable("UNITY_BUILD_GUID", "0000000000000000000000000000000b");
                // Engine and starter state are reset as for a new launch.
                EngineHost.Reset();
                ResetStarter();
                new GameObject("MainMono").AddComponent<MainMono>();
                // Three parts mean two hide_splash messages, one per launch.
                Assert.True(EngineHost.RunUntil(() => log.ToString().Split("internal/hide_splash").Length == 3, 10), log.ToString());
                // The file written as "old" was replaced by the unzip.
                Assert.NotEqual("old", File.ReadAllText(dll));
            }
            finally
            {
                Console.SetOut(console);
                // Every changed global goes back to what other tests expect; the folder delete is
                // allowed to fail with an IOException.
                Application.platform = RuntimePlatform.LinuxPlayer;
                Environment.SetEnvironmentVariable("UNITY_BUILD_GUID", null);
                Environment.SetEnvironmentVariable("UNITY_IDENTIFIER", null);
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", persistent);
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void SplineFindsTheTOfPointsOnAndNearThePath()
        {
            var path = new GameObject("Path").AddComponent<UIPath>();
            // Each point becomes a child of the path, read in child order. Four points give three
            // spans, so each span covers a third of t in [0, 1] and point 2 sits at t = 2/3.
            var points = new[] { new Vector2(0, 0), new Vector2(100, 0), new Vector2(100, 100), new Vector2(0, 100) };
            foreach (var p in points)
            {
                var child = new GameObject("P");
                child.transform.SetParent(path.transform, false);
                ((RectTransform)child.transform).anchoredPosition = p;
            }
            var spline = path.Spline;

            Assert.Equal(3, spline.spanCount);
            Assert.True((points[2] - spline.valueAt(2f / 3)).sqrMagnitude < 1e-6f);
            foreach (var t in new[] { 0f, 0.1f, 0.45f, 0.8f, 1f })
            {
                // approximate maps a point on the path back to its t, with or without a starting
                // span.
                Assert.InRange(spline.approximate(spline.valueAt(t)), t - 1e-3f, t + 1e-3f);
                // The starting span is t x 3 rounded down and held at the last span, 2: t = 0.45
                // starts at span 1, and t = 1 gives 3, held at 2.
                Assert.InRange(spline.approximate(spline.valueAt(t), Mathf.Min((int)(t * 3), 2)), t - 1e-3f, t + 1e-3f);
            }
            // (110, -10) lies off the corner at (100, 0), square to the path's direction there.
            Assert.InRange(spline.approximate(new Vector2(110, -10)), 1f / 3 - 1e-3f, 1f / 3 + 1e-3f);
            // Around span 0 only spans 0 and 1 are searched: the nearest there to (50, 120) is the end of span 1.
            Assert.True(spline.approximate(new Vector2(50, 120)) > 0.7f);
            // Unlike the call above, which searches every span and lands past 0.7, this search
            // from span 0 can only reach 2/3.
            Assert.InRange(spline.approximate(new Vector2(50, 120), 0), 2f / 3 - 1e-3f, 2f / 3 + 1e-3f);
        }

        [Fact]
        public void ThreadUtilReportsTheJobsError()
        {
            string error = null;
            // The job's exception does not escape; its message reaches the error callback.
            var job = ThreadUtil.WaitForJob(() => throw new InvalidOperationException("no disk"), e => error = e);
            // The first step yields an inner enumerator that waits for the job.
            Assert.True(job.MoveNext());
            var wait = (IEnumerator)job.Current;
            while (wait.MoveNext()) Thread.Sleep(1);
            Assert.Equal("no disk", error);
        }
    }
}
