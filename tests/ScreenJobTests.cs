// One test a screen job, through the scenes as the player wires them (AppHarness).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using com.selsatix.phonics.DataBase;
using com.selsatix.train;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class ScreenJobTests
    {
        /// <summary>
        /// Path prefix of the consent dialog; the tests append "Btns/BtnConfirm", "Btns/BtnCancel"
        /// or the scroll content path to it.
        /// </summary>
        private const string Agreement = "Public/UserAgreement/UserAgreementBg/";
        /// <summary>
        /// Path prefix of the login window, which exists only as an instantiated prefab, hence the
        /// "(Clone)" segment.
        /// </summary>
        private const string LoginWin = "Canvas/LoginWindow(Clone)/Login/";

        /// <summary>
        /// Counts non-overlapping literal occurrences of part; Regex.Escape makes characters such
        /// as "(" in "raw(64x64)" match as text, so Count("a/ImgLock b/ImgLock", "/ImgLock") gives
        /// 2.
        /// </summary>
        private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        // Clicks once the touch mask of an opening window or dialog is down.
        private static void Tap(AppHarness app, string path)
        {
            // The assertion fails the test if the touch mask never lifts within the limit, instead
            // of sending a click into a blocked screen.
            Assert.True(EngineHost.RunUntil(() => Public.Instance.Clickable, 5));
            app.Do("click " + path);
        }

        // Signs in a new user with this phone and reopens the app on its main screen.
        private static AppHarness OnMain(string phone)
        {
            var app = new AppHarness();
            app.SignIn(phone);
            app.WaitFor("{UserDataWindow}");
            // A freshly signed-in user lands on UserDataWindow; only a restart with the stored
            // user reaches MainController.
            app.Restart();
            app.WaitFor("{MainController}");
            return app;
        }

        [Fact]
        public void SplashUnzipsOncePerBuildThenShowsLoginOrMain()
        {
            // The using declaration disposes the harness when the test method ends.
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            // The first start on empty data runs the model check and unzips the bundled archives,
            // both visible in the log.
            Assert.Contains("checkModelForApp", app.Log);
            Assert.Contains("解压：", app.Log);

            app.SignIn("13900000001");
            app.WaitFor("{UserDataWindow}");
            // Remembers how much log exists so the later check reads only what the restart writes,
            // through Substring(logged).
            int logged = app.Log.Length;
            app.Restart();
            app.WaitFor("{MainController}");
            // A second start of the same build must not unzip again.
            Assert.DoesNotContain("解压：", app.Log.Substring(logged));

            // A new build whose archive fails to unzip is not recorded: the next start unzips again.
            var assets = app.DataPath + "-assets";
            // Builds a streaming assets folder whose lessons archive is not a valid zip, then
            // points the app at it with a different build id so the next start treats it as a new
            // build.
            Directory.CreateDirectory(assets + "/lessons");
            File.WriteAllText(assets + "/lessons/common_v2.zip", "not a zip");
            Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", assets);
            Environment.SetEnvironmentVariable("UNITY_BUILD_GUID", "0000000000000000000000000000000b");
            try
            {
                // This start tries the unzip and fails; the start after it must try again, showing
                // the failure was not stored as done.
                app.Restart();
                app.WaitFor("{MainController}");
                logged = app.Log.Length;
                app.Restart();
                app.WaitFor("{MainController}");
                Assert.Contains("解压：" + assets + "/lessons/common_v2.zip", app.Log.Substring(logged));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests in the collection start with
                // default variables and no leftover folder.
                Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", null);
                Environment.SetEnvironmentVariable("UNITY_BUILD_GUID", null);
                Directory.Delete(assets, true);
            }
        }

        [Fact]
        public void ConsentDialogDrivesTheToggleAndItsLinksOpenTheWebView()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            // Cancelling closes the dialog and leaves consent unticked.
            app.Do("click " + Agreement + "Btns/BtnCancel");
            Assert.DoesNotContain("Public/UserAgreement/", app.Screen());
            Assert.Contains("TggUserAgreement  toggle=off", app.Screen());

            // Unticked consent: login opens the dialog again instead of the login window.
            app.Do("click Canvas/Login/Btns/BtnLogin");
            Assert.Contains(Agreement + "Scroll View/Viewport/Content", app.Screen());
            Assert.DoesNotContain("LoginWindow(Clone)", app.Screen());

            // The trailing link text picks the link inside the dialog's content text rather than
            // the text object as a whole.
            app.Do("click " + Agreement + "Scroll View/Viewport/Content 《用户协议》");
            // \S* allows any host and path before the page name.
            Assert.Matches(@"web\(shown http://\S*userAgreement\.html", app.Screen());
            app.Do("webclose");
            // Waits for the close callback to be logged before the next click.
            app.WaitFor("Webview OnShouldClose");

            app.Do("click " + Agreement + "Btns/BtnConfirm");
            // Confirming in the dialog ticks the toggle on the login screen.
            Assert.Contains("TggUserAgreement  toggle=on", app.Screen());
            // The login screen's own agreement text has its own links into the web view.
            app.Do("click Canvas/Login/Btns/TxtUserAgreement 《隐私政策》");
            Assert.Matches(@"web\(shown http://\S*privacy\.html", app.Screen());
            app.Do("click Canvas/Login/Btns/BtnLogin");
            Assert.Contains("LoginWindow(Clone)", app.Screen());
        }

        [Fact]
        public void SmsLoginChecksPhoneCodeAndConsentThenSyncsProgress()
        {
            const string phone = "13912340003";
            string uid;
            using (var app = new AppHarness())
            {
                app.WaitFor("{LoginController}");
                app.Do("click " + Agreement + "Btns/BtnConfirm");
                app.Do("click Canvas/Login/Btns/BtnLogin");
                // Ten digits, one short of a phone number, so sending a code is refused with a
                // format error.
                app.Do("type " + LoginWin + "IfPhone 1391234000");
                app.Do("click " + LoginWin + "IfCode/BtnSendCode");
                Assert.Contains("TxtWrong  \"手机号码格式不对\"", app.Screen());

                // Consent unticked in the window: the dialog comes instead of a code.
                app.Do("type " + LoginWin + "IfPhone " + phone);
                // The login window has its own consent toggle, checked again before a code is
                // sent.
                app.Do("toggle " + LoginWin + "TxtUserAgreement/TggUserAgreement off");
                app.Do("click " + LoginWin + "IfCode/BtnSendCode");
                Assert.Contains(Agreement + "Btns/BtnConfirm", app.Screen());
                // The fake server holds no code for this phone, so no request went out.
                Assert.Null(AppHarness.State.CodeFor(phone));
                app.Do("click " + Agreement + "Btns/BtnConfirm");

                app.Do("click " + LoginWin + "IfCode/BtnSendCode");
                app.WaitFor("秒)");
                Assert.Contains("BtnSendCode  button(disabled)", app.Screen());
                // Reads the seconds from the resend label, e.g. "重发(59秒)" gives 59.
                int Left() => int.Parse(Regex.Match(app.Screen(), @"BtnSendCode/Text  ""重发\((\d+)秒\)""").Groups[1].Value);
                int left = Left();
                // 58 to 60 tolerates the frames that pass between sending and reading.
                Assert.InRange(left, 58, 60);
                app.Do("wait 1");
                // One second of waiting lowers the count by one, or by two if the tick falls at
                // the edge.
                Assert.InRange(Left(), left - 2, left - 1);
                Assert.NotNull(AppHarness.State.CodeFor(phone));

                // A three-digit code is rejected before any request, as the empty log check for
                // vcode/register shows.
                app.Do("type " + LoginWin + "IfCode 123");
                app.Do("click " + LoginWin + "BtnLogin");
                Assert.Contains("TxtWrong  \"验证码格式不对\"", app.Screen());
                Assert.DoesNotContain("vcode/register", app.Log);

                // Uses the code the fake server issued for this phone.
                app.Do("type " + LoginWin + "IfCode " + AppHarness.State.CodeFor(phone));
                app.Do("click " + LoginWin + "BtnLogin");
                app.WaitFor("{UserDataWindow}");
                Assert.Contains("getClassProgress", app.Log);
                // The uid is kept for the second harness, which runs after this one is disposed.
                uid = UserPrefs.UserId;

                // The server now holds progress and a nickname for this phone.
                var user = AppHarness.State.UserOf(UserPrefs.Token, uid);
                user.Alias = "小明";
                foreach (var id in new[] { "l00zh001", "l00ne001" })
                {
                    user.Cls[id] = new Dictionary<string, object>
                    {
                        ["uid"] = user.Uid, ["u_cls_id"] = id, ["u_cls_is_comp"] = 1, ["u_cls_total_time"] = 300L, ["u_cls_total_times"] = 2,
                        ["u_cls_coin_can_get"] = 3, ["u_cls_score_avg"] = "85", ["u_cls_unlock_exp"] = "60", ["u_cls_current_total_exp"] = "70",
                        ["u_cls_medal_exp"] = "90"
                    };
                }
            }

            // On another phone: login brings that progress into the store and goes to Main.
            using var again = new AppHarness();
            // The nickname stored on the server lets this sign-in skip the user data window and go
            // straight to Main.
            again.SignIn(phone);
            again.WaitFor("{MainController}");
            Assert.DoesNotContain("{UserDataWindow}", again.Screen());
            // ClassId selects which class row getScheduleClassBean reads for the uid.
            DBUtil.Instance.ClassId = "l00zh001";
            var row = DBUtil.Instance.getScheduleClassBean(uid);
            // The merged row carries the server values: is_comp 1, score "85" read as 85, time
            // 300, count 2.
            Assert.Equal((1, 85, 300L, 2), (row.clsIsComp, row.clsScoreAvg, row.clsTotalTime, row.clsTotalTimes));
            // Only phonics and story classes are merged.
            DBUtil.Instance.ClassId = "l00ne001";
            // Its row stays at the default 0 even though the server marks it complete.
            Assert.Equal(0, DBUtil.Instance.getScheduleClassBean(uid).clsIsComp);
        }

        [Fact]
        public void OneKeyLoginAsksTheNativeSideAndTakesItsReply()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            app.Do("click " + Agreement + "Btns/BtnConfirm");
            app.Do("click Canvas/Login/Btns/BtnOneKeyLogin");
            // The request to the native side appears in the log, and a wait overlay covers the
            // screen.
            Assert.Contains("PlatformDefault======ShanyanLogin", app.Log);
            Assert.Contains("Public/Wait/TxtLoad  \"一键登录中。。。\"", app.Screen());

            // "msg" delivers a reply as the native side would; a failure drops the overlay and
            // falls back to the login window.
            app.Do("msg OneKeyLogin/Fail");
            Assert.DoesNotContain("一键登录中", app.Screen());
            Assert.Contains("LoginWindow(Clone)", app.Screen());

            // An empty token counts as a failed one-key login.
            app.Do("msg OneKeyLogin/Success::{\"token\":\"\",\"checkType\":\"1\"}");
            app.WaitFor("用户登陆失败：一键登录失败");
            // A non-empty token is sent to check/loginOrRegister, and the phone saved comes from
            // the fake server's reply.
            app.Do("msg OneKeyLogin/Success::{\"token\":\"sdk-token-1\",\"checkType\":\"1\"}");
            app.WaitFor("{UserDataWindow}");
            Assert.Contains("check/loginOrRegister", app.Log);
            Assert.Equal("13800000001", UserPrefs.Phone);
        }

        [Fact]
        public void VisitorGoesThroughTheLoadingBarToTheBundledTiles()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            app.Do("click " + Agreement + "Btns/BtnConfirm");
            app.Do("click Canvas/Login/Btns/BtnVisitor");
            // Samples the loading slider on every frame until Main appears; Find returns null
            // while no loading scene exists.
            var bar = new List<float>();
            Assert.True(EngineHost.RunUntil(() =>
            {
                var slider = Commands.Find("Canvas/Loading/Slider");
                if (slider != null) bar.Add(slider.GetComponent<Slider>().value);
                return app.Screen().Contains("{MainController}");
            }, 10));
            // At least one sample lies strictly between empty and full, so the bar was seen
            // moving.
            Assert.Contains(bar, v => v > 0 && v < 1);
            // Sorting leaves the list unchanged only if the value never went down.
            Assert.Equal(bar.OrderBy(v => v), bar);

            // Waits until the tile list is built before reading it.
            app.WaitFor("Day(Clone)#4");
            string screen = app.Screen();
            Assert.Contains("BtnIntro/Text  \"课程介绍\"", screen);
            Assert.Matches(@"Content/Day\(Clone\)/ImgState  img\(state1\)", screen);
            // Exactly three lock images among the visitor's tiles.
            Assert.Equal(3, Count(screen, "/ImgLock"));
            // The visitor's tiles come from bundled data, so no class info request is made.
            Assert.DoesNotContain("getClassInfo", app.Log);
        }

        [Fact]
        public void MainScreenShowsUserTilesRefreshesAndOffersTheUpdate()
        {
            Environment.SetEnvironmentVariable("UNITY_VERSION", "1.0.-1"); // older than the server's app version 0
            try
            {
                using var app = new AppHarness();
                app.SignIn("13912340007");
                app.WaitFor("{UserDataWindow}");
                var user = AppHarness.State.UserOf(UserPrefs.Token, UserPrefs.UserId);
                user.Alias = "小明!@#Ming";
                // 16*365 + 11*30 + 10 = 6180 days before now, which the main screen shows as 16
                // years 11 months.
                user.Birthday = DateTimeOffset.UtcNow.AddDays(-(16 * 365 + 11 * 30 + 10)).ToUnixTimeMilliseconds();
                app.Restart();
                // The older app version makes the update dialog appear.
                app.WaitFor("版本更新");
                app.WaitFor("16岁11个月");
                string screen = app.Screen();
                // Symbols in the nickname are shown as stored, and the age line follows inside
                // colour and size tags.
                Assert.Contains("TxtUserInfo  \"小明!@#Ming\\n<color=#585858><size=36>16岁11个月</size></color>\"", screen);
                Assert.Contains("TxtLevel  \"      体验课\"", screen);
                Assert.Contains("\"更  新\"", screen);
                Assert.Contains("getClassInfo", app.Log);
                // The update dialog opens behind a touch mask, so Tap waits for it to lift.
                Tap(app, "Public/Window/WindowBg/Btns/BtnCancel");

                app.WaitFor("Day(Clone)#4");
                // At least four 64x64 raw images means the tile pictures have loaded.
                Assert.True(EngineHost.RunUntil(() => Count(app.Screen(), "raw(64x64)") >= 4, 10), app.Screen());

                // Pull to refresh: a new class info request, at most one per 5 seconds.
                int asked = Count(app.Log, "getClassInfo:");
                // A drag right after the start's own request is within 5 seconds of it, so no new
                // request is counted.
                app.Do("drag Canvas/Main/Bottom 0 -900");
                Assert.Equal(asked, Count(app.Log, "getClassInfo:"));
                // After 5 seconds the same drag is allowed to request again.
                app.Do("wait 5");
                app.Do("drag Canvas/Main/Bottom 0 -900");
                Assert.True(EngineHost.RunUntil(() => Count(app.Log, "getClassInfo:") > asked, 5), app.Log);

                // A head picture whose address ends in neither png nor jpg shows again from its cached copy.
                lock (AppHarness.State) AppHarness.State.Files["head"] = new Texture2D(8, 8).EncodeToPNG();
                user.HeadThumb = "http://test.learning-app.example:7777/file/head";
                app.Restart();
                app.WaitFor("Canvas/Main/Top/BtnHead/MaskHead/RawHead  raw(8x8)");
                // The half-second wait gives the download time to be cached before the second
                // restart reads from that cache.
                app.Do("wait 0.5");
                app.Restart();
                app.WaitFor("Canvas/Main/Top/BtnHead/MaskHead/RawHead  raw(8x8)");
            }
            finally
            {
                // Resets the version so later tests in the collection start as the current build.
                Environment.SetEnvironmentVariable("UNITY_VERSION", null);
            }
        }

        [Fact]
        public void AccountShowsThePhoneTheDeletePageAndLogsOut()
        {
            using var app = OnMain("13912340017");
            app.Do("click Canvas/Main/Top/BtnHead");
            app.Do("click Canvas/SideBar/Bottom/Safety");
            // The safety window shows the signed-in phone.
            Assert.Contains("SafetyWindow(Clone)/Content/TxtPhone  \"13912340017\"", app.Screen());
            app.Do("click Canvas/SafetyWindow(Clone)/Content/BtnDeleteAccount");
            Assert.Matches(@"web\(shown http://\S*cancellation2\.html", app.Screen());
            app.Do("webclose");

            app.Do("click Canvas/SafetyWindow(Clone)/Content/BtnExit");
            // The exit dialog opens with a touch mask, so Tap waits before confirming.
            Tap(app, "Canvas/SafetyWindow(Clone)/DialogExit/BtnConfirm");
            app.WaitFor("{LoginController}");
            Assert.Contains("OnUmengSignOff", app.Log);
            // Logging out clears the stored user as well as returning to login.
            Assert.False(UserPrefs.HasUser());
        }

        [Fact]
        public void SyncWindowUploadsWhatIsPending()
        {
            using var app = OnMain("13912340018");
            app.Do("click Canvas/Main/Top/BtnHead");
            app.Do("click Canvas/SideBar/Bottom/Sync");
            // With nothing pending, the sync message shows, goes within a second, and no request
            // line is logged after the click.
            int logged = app.Log.Length;
            app.Do("click Canvas/SyncWindow(Clone)/Content/BtnConfirm");
            Assert.Contains("正在同步课程学习进度中", app.Screen());
            app.Do("wait 1");
            Assert.DoesNotContain("正在同步课程学习进度中", app.Screen());
            Assert.DoesNotContain(">>请求", app.Log.Substring(logged));

            // A lesson's results, as it stores them through the message API.
            string uid = UserPrefs.UserId;
            // One schedule row and one study record stored through the message API, as a lesson
            // does.
            app.Do("msg updateClsSchedule::{\"uid\":\"" + uid + "\",\"classId\":\"l00ne001\",\"clsIsComp\":1,\"clsTotalTime\":120,\"clsTotalTimes\":1,\"clsScoreAvg\":85}");
            app.Do("msg updateClsRec::{\"uid\":\"" + uid + "\",\"classId\":\"l00ne001\",\"clsStartTime\":1700000000000,\"clsEndTime\":1700000120000,\"clsStudyTime\":120}");
            app.Do("click Canvas/SyncWindow(Clone)/Content/BtnConfirm");
            app.WaitFor("uploadClassStudyLog");
            var user = AppHarness.State.UserOf(UserPrefs.Token, uid);
            // The server gets exactly one study log entry, and the class progress is updated to
            // complete.
            Assert.True(EngineHost.RunUntil(() => user.LogCls.Count == 1, 5));
            Assert.Equal(1, (int)user.Cls["l00ne001"]["u_cls_is_comp"]);
            Assert.Contains("updateClassProgress", app.Log);
            // Both local tables are emptied once the upload succeeds.
            Assert.Equal(0, DBUtil.Instance.GetScheduleClass().Count);
            Assert.Equal(0, DBUtil.Instance.GetRecClass().Count);
        }

        [Fact]
        public void ATokenTheServerDidNotIssueLogsTheUserOut()
        {
            using var app = new AppHarness();
            app.SignIn("13912340023");
            app.WaitFor("{UserDataWindow}");
            // A token the fake server never issued makes the next start show the account warning.
            UserPrefs.Token = "not-issued-by-the-server";
            app.Restart();
            app.WaitFor("账号异常");
            Assert.Contains("\"账号被登出，请重新登录~\"", app.Screen());
            Tap(app, "Public/Window/WindowBg/Btns/BtnConfirm");
            app.WaitFor("{LoginController}");
            Assert.False(UserPrefs.HasUser());
        }

        [Fact]
        public void Public_HidingAnOpeningWindowUnblocksTouchesAndARepostedTaskWaitsAFrame()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            // A scene change while a window is still opening.
            Public.Instance.ShowWindow("课程", "此功能正在开发中，敬请期待！");
            LoadingController.LoadAsync(SceneType.Login);
            app.WaitFor("{LoadingController}");
            // The new scene must leave touches unblocked, even though the window never finished
            // opening.
            Assert.True(Public.Instance.Clickable);

            int runs = 0;
            // Retry reposts itself up to 100 times; each task posted while tasks run waits for the
            // next frame.
            void Retry()
            {
                if (++runs < 100) Public.Instance.PostTask(Retry);
            }
            Public.Instance.PostTask(Retry);
            EngineHost.Frame();
            // One frame runs exactly one Retry, not the whole chain of reposted tasks.
            Assert.Equal(1, runs);
            EngineHost.Frame();
            Assert.Equal(2, runs);
        }

        [Fact]
        public void HttpGet_SendsItsValuesAsTheyAre()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            string platForm = null;
            // The value holds "+" and "&"; the fake server echoes it back in info.platForm, so an
            // equal string shows it arrived unchanged.
            HttpUtils.Get<UserAgreementResponse>(Public.Instance, "book/anon/getUserAgreement",
                new Dictionary<string, string> { ["platForm"] = "u3d+ios&v=2" }, (err, response) => platForm = response.info.platForm);
            Assert.True(EngineHost.RunUntil(() => platForm != null, 10), app.Log);
            Assert.Equal("u3d+ios&v=2", platForm);
        }

        [Fact]
        public void FpsLabelOutsideReleaseMode()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            // The frame rate label is the last line of the screen dump.
            var fps = Regex.Match(app.Screen(), @"GUI label: fps:(\d+)\s*$");
            Assert.True(fps.Success, app.Screen());
            Assert.InRange(int.Parse(fps.Groups[1].Value), 1, 1000);
        }
    }
}
