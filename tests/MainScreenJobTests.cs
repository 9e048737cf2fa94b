// Main-screen jobs through the scenes as the player wires them (AppHarness).
using System.IO;
using com.selsatix.phonics.DataBase;
using com.selsatix.starter;
using com.selsatix.train;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joins the "Engine" collection so these tests never run alongside the others that share the
    /// engine, user preferences and the HTTP proxy.
    /// </summary>
    [Collection("Engine")]
    public class MainScreenJobTests
    {
        /// <summary>
        /// This is the path of the main screen's day tiles. A #n suffix picks the n-th match, so
        /// Tiles#2 is the second tile, and waiting for Tiles#4 waits for a fourth tile.
        /// </summary>
        const string Tiles = "Canvas/Main/Bottom/Viewport/Content/Day(Clone)";
        /// <summary>
        /// This is the prefix of the shared dialog: its text sits under Content/TxtInfo and its
        /// buttons under Btns.
        /// </summary>
        const string Dialog = "Public/Window/WindowBg/";
        /// <summary>
        /// This is the prefix of the level picker's entries, each named BtnLevel_ followed by the
        /// level.
        /// </summary>
        const string Levels = "Canvas/LevelWindow(Clone)/Scroll View/Viewport/Content/";

        // A new user signed in, the profile window confirmed, on the main screen with the server's four tiles.
        static AppHarness SignedIn(string phone)
        {
            // A new number gets the profile window after sign-in, and confirming it leads to the
            // main screen.
            var app = new AppHarness();
            app.SignIn(phone);
            app.WaitFor("{UserDataWindow}");
            app.Do("click Canvas/UserDataWindow(Clone)/Scroll View/Viewport/Content/BtnConfirm");
            app.WaitFor(Tiles + "#4");
            return app;
        }

        // A tap, and the screen at once, before the half second that the player lets touches settle.
        static string Tap(AppHarness app, string path)
        {
            // Commands.SettleSeconds is static, so it is put back in finally even when the click
            // throws.
            Commands.SettleSeconds = 0;
            try
            {
                app.Do("click " + path);
                return app.Screen();
            }
            finally
            {
                Commands.SettleSeconds = 0.5f;
                // The half-second wait lets the tap settle before the next command.
                app.Do("wait 0.5");
            }
        }

        [Fact]
        public void TilesShowStatesPromptDeleteAndDownload()
        {
            using var app = SignedIn("13911110081");
            var s = app.Screen();
            // The first tile is ready, with state1 and no download cover; the second tile is
            // locked.
            Assert.Contains(Tiles + "/ImgState  img(state1)", s);
            Assert.DoesNotContain(Tiles + "/Icon/ImgCover ", s);
            Assert.Contains(Tiles + "#2/Icon/ImgCover/ImgLock", s);

            // The locked and the unpaid tile each play their clip with their prompt.
            Assert.Contains(" sound(lockedZh)", Tap(app, Tiles + "#2"));
            // The locked tile shows its prompt, and its confirm only closes the dialog.
            Assert.Contains(Dialog + "Content/TxtInfo  \"每天只解锁一节课哦！\"", app.Screen());
            app.Do("click " + Dialog + "Btns/BtnConfirm");
            // The unpaid tile's dialog labels its confirm as a buy button, which opens
            // buyCourse.html in the web view.
            Assert.Contains(" sound(unPayZh)", Tap(app, Tiles + "#3"));
            Assert.Contains(Dialog + "Content/TxtInfo  \"课程还未购买哦！\"", app.Screen());
            Assert.Contains(Dialog + "Btns/BtnConfirm/Text  \"购  买\"", app.Screen());
            app.Do("click " + Dialog + "Btns/BtnConfirm");
            app.WaitFor("buyCourse.html");
            app.Do("webclose");

            // Holding a tile asks to delete its lesson; confirming removes its folder under
            // lessons and puts the cover back.
            app.Do("hold " + Tiles);
            Assert.Contains(Dialog + "Content/TxtInfo  \"请确认是否删除课程！\"", app.Screen());
            Assert.Contains(Dialog + "Btns/BtnConfirm/Text  \"删  除\"", app.Screen());
            app.Do("click " + Dialog + "Btns/BtnConfirm");
            Assert.False(Directory.Exists(app.DataPath + "/lessons/l00ne001"));
            Assert.Contains(Tiles + "/Icon/ImgCover  img", app.Screen());
            // A click on a covered tile downloads the lesson again, and the cover is gone once the
            // dll is back.
            app.Do("click " + Tiles);
            Assert.True(EngineHost.RunUntil(() => !app.Screen().Contains(Tiles + "/Icon/ImgCover "), 10), app.Screen());
            Assert.True(File.Exists(app.DataPath + "/lessons/l00ne001/l00ne001.dll"));

            // A day paid on the server: the next start shows it locked, no longer unpaid.
            AppHarness.State.SetPaid("13911110081", "l00ne003");
            // The log offset is taken before the restart, so only the new start's class info
            // response is searched.
            int logged = app.Log.Length;
            app.Restart();
            // The restart reads class info from the server again, where l00ne003 is now paid.
            Assert.True(EngineHost.RunUntil(() => app.Log.Substring(logged).Contains("/book/getClassInfo\r\n{\"result\":1"), 10));
            // The third tile now gives the locked prompt rather than the unpaid one.
            app.Do("click " + Tiles + "#3");
            Assert.Contains(Dialog + "Content/TxtInfo  \"每天只解锁一节课哦！\"", app.Screen());
        }

        [Fact]
        public void MissingCommonIsDownloadedOnEnteringMain()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            // The common folder is removed while still on the login screen, before main is
            // entered.
            Directory.Delete(app.DataPath + "/lessons/common", true);
            app.Do("click Public/UserAgreement/UserAgreementBg/Btns/BtnConfirm");
            app.Do("click Canvas/Login/Btns/BtnVisitor");
            app.WaitFor("{MainController}");
            // Entering main downloads common again, and the wait window closes once that is done.
            Assert.True(EngineHost.RunUntil(() => Directory.Exists(app.DataPath + "/lessons/common"), 10));
            Assert.True(EngineHost.RunUntil(() => !app.Screen().Contains("Public/Wait"), 10), app.Screen());
            Assert.True(File.Exists(app.DataPath + "/lessons/common/common.dll"));
        }

        [Fact]
        public void LessonFromTileStoresUploadsAndReturns()
        {
            const string phone = "13911110101";
            string uid;
            using (var app = SignedIn(phone))
            {
                // The id is kept for the second harness, which must read the same user's rows.
                uid = UserPrefs.UserId;
                app.Do("click Canvas/Main/Mid/BtnLevel");
                app.WaitFor(Levels + "BtnLevel_Lv.1  raw(64x64)");
                // Picking level 1 replaces the tiles with that level's tiles, the first named
                // L00ZH001.
                app.Do("click " + Levels + "BtnLevel_Lv.1");
                app.WaitFor(Tiles + "/TxtNum  \"第1节\tL00ZH001\"");
                // The first click downloads the lesson; the second click, once the cover is gone,
                // starts it.
                app.Do("click " + Tiles);
                Assert.True(EngineHost.RunUntil(() => !app.Screen().Contains(Tiles + "/Icon/ImgCover "), 10), app.Screen());
                app.Do("click " + Tiles);
                app.WaitFor("MainMono/LessonText  \"l00zh001: ");
                Assert.Contains("启动：l00zh001", app.Log);
                Assert.Contains("加载common.dll", app.Log);
                Assert.Contains($"[l00zh001] Init l00zh001 at {app.DataPath}/lessons: user '{uid}'", app.Log);
                Assert.Contains("接收到：internal/hide_splash", app.Log);

                // The lesson's finish with score 85 completes the class: tile 1 turns to state2
                // and tile 2 to state1.
                app.Do("send MainMono OnMsg finish 85");
                app.WaitFor(Tiles + "/ImgState  img(state2)");
                Assert.Contains(Tiles + "#2/ImgState  img(state1)", app.Screen());
                // The class is stored locally as complete with an average of 85.
                var bean = Commands.Msg("getScheduleClassBean::{\"uid\":\"" + uid + "\"}");
                Assert.Contains("\"clsIsComp\":1", bean);
                Assert.Contains("\"clsScoreAvg\":85", bean);

                // Progress is also uploaded: the server's user has the class complete plus class
                // and chapter logs, while the local record tables and pending class rows are
                // empty.
                var user = AppHarness.State.UserOf(UserPrefs.Token, null);
                Assert.Equal(1, (int)user.Cls["l00zh001"]["u_cls_is_comp"]);
                Assert.NotEmpty(user.LogCls);
                Assert.NotEmpty(user.LogCh);
                Assert.Equal(0, DBUtil.Instance.GetRecClass().Count + DBUtil.Instance.GetRecChapter().Count + DBUtil.Instance.GetRecWrong().Count);
                Assert.Equal(0, DBUtil.Instance.GetScheduleClass().Count);
            }

            // A fresh data folder: the next login brings the uploaded progress back into the store.
            using (var app = new AppHarness())
            {
                // Signing in with the same number on a new data folder brings the server's
                // progress back.
                app.SignIn(phone);
                app.WaitFor(Tiles + "#4");
                // The getter reads the current class, which nothing has set yet in this store.
                DBUtil.Instance.ClassId = "l00zh001";
                Assert.Contains("\"clsIsComp\":1", Commands.Msg("getScheduleClassBean::{\"uid\":\"" + uid + "\"}"));

                // A lesson started without a way back asks the host to quit it.
                app.Do("click " + Tiles);
                app.WaitFor("MainMono/LessonText");
                // Setting onReturn to null after launch makes the lesson's finish end in
                // internal/lesson_quit instead of a return.
                Starter.config.onReturn = null;
                app.Do("send MainMono OnMsg finish 60");
                app.WaitFor("接收到：internal/lesson_quit");
            }
        }

        [Fact]
        public void LevelPickerListsServerLevelsAndAsksVisitorsToSignIn()
        {
            using (var app = SignedIn("13911110121"))
            {
                app.Do("click Canvas/Main/Mid/BtnLevel");
                // The server's levels fill the picker, including Lv.2 and Lv.3 with their icons.
                app.WaitFor(Levels + "BtnLevel_Lv.3  raw(64x64)");
                Assert.Contains(Levels + "BtnLevel_Lv.2  raw(64x64)", app.Screen());
                // Level 2's stage title and its first tile, L00ZH004, appear.
                app.Do("click " + Levels + "BtnLevel_Lv.2");
                app.WaitFor("\"当前阶段 — 2\"");
                app.WaitFor(Tiles + "/TxtNum  \"第1节\tL00ZH004\"");
                app.Do("click Canvas/Main/Mid/BtnLevel");
                // The free level shows its own title.
                app.Do("click " + Levels + "BtnLevel_Free");
                app.WaitFor("\"      体验课\"");
            }
            using (var app = new AppHarness())
            {
                app.WaitFor("{LoginController}");
                app.Do("click Public/UserAgreement/UserAgreementBg/Btns/BtnConfirm");
                app.Do("click Canvas/Login/Btns/BtnVisitor");
                app.WaitFor(Tiles + "#4");
                app.Do("click Canvas/Main/Mid/BtnLevel");
                // Visitors may open the picker, but picking a level asks them to sign in, and
                // confirming goes to login.
                app.Do("click " + Levels + "BtnLevel_Lv.2");
                Assert.Contains(Dialog + "Content/TxtInfo  \"使用此功能请登录麦田账号！\"", app.Screen());
                app.Do("click " + Dialog + "Btns/BtnConfirm");
                app.WaitFor("{LoginController}");
            }
        }

        [Fact]
        public void SideBarOpensDragsAndClosesOnTheCover()
        {
            using var app = SignedIn("13911110131");
            // The head button opens the side bar at its rest position, with no offset in the
            // screen text.
            app.Do("click Canvas/Main/Top/BtnHead");
            Assert.Contains("Canvas/SideBar  {SideBarController}", app.Screen());
            // Dragging 600 to the left moves the bar off to x = -1030, and dragging back to the
            // right restores it.
            app.Do("drag Canvas/SideBar -600");
            Assert.Contains("Canvas/SideBar  {SideBarController @-1030,0}", app.Screen());
            app.Do("drag Canvas/SideBar 600");
            Assert.Contains("Canvas/SideBar  {SideBarController}", app.Screen());
            // A tap on the bar's own panels keeps it open; one on the cover beside it closes it.
            app.Do("click Canvas/SideBar/Bottom");
            Assert.Contains("Canvas/SideBar  {SideBarController}", app.Screen());
            app.Do("click Canvas/SideBar/RawCover @1060,960");
            Assert.Contains("Canvas/SideBar  {SideBarController @-1030,0}", app.Screen());
            // Closing also removes the cover.
            Assert.DoesNotContain("Canvas/SideBar/RawCover", app.Screen());

            // The side bar's agreement entry shows the agreement with confirm only.
            app.Do("click Canvas/Main/Top/BtnHead");
            app.Do("click Canvas/SideBar/Bottom/UserAgreement");
            // Opened from the side bar, the agreement has only its confirm button.
            Assert.Contains("Public/UserAgreement/UserAgreementBg/Btns/BtnConfirm  button", app.Screen());
            Assert.DoesNotContain("UserAgreementBg/Btns/BtnCancel", app.Screen());
        }

        [Fact]
        public void ProfileFiltersNickAndSavesSexAndBirthdayEastOfUtc()
        {
            // East of UTC, a new user's profile is confirmed with today as the birthday.
            System.Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            System.TimeZoneInfo.ClearCachedData();
            try
            {
                using var app = SignedIn("13911110141");
                long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // The birthday sent on confirm is the current time in milliseconds, within the
                // last minute.
                Assert.InRange(AppHarness.State.UserOf(UserPrefs.Token, null).Birthday, now - 60000, now);
                ProfileFiltersNickAndSavesSexAndBirthday(app);
            }
            finally
            {
                // TZ is restored and the cache cleared again so later tests see the process's
                // default zone.
                System.Environment.SetEnvironmentVariable("TZ", null);
                System.TimeZoneInfo.ClearCachedData();
            }
        }

        static void ProfileFiltersNickAndSavesSexAndBirthday(AppHarness app)
        {
            // This is the prefix of the profile form's fields.
            const string Blank = "Canvas/UserDataWindow(Clone)/Scroll View/Viewport/Content/ImgBlank/";
            app.Do("click Canvas/Main/Top/BtnHead");
            app.Do("click Canvas/SideBar/Bottom/UserData");
            // Typing goes through the nick filter: the emoji and the space are removed, while the
            // letters and !@# are kept.
            app.Do("type " + Blank + "IfNick 小明😀!@# Ming");
            Assert.Contains(Blank + "IfNick  input=\"小明!@#Ming\"", app.Screen());
            // Turning the male toggle on turns the female one off; the sex is saved as 1.
            app.Do("toggle " + Blank + "ToggleGroup/ToggleMale on");
            Assert.Contains(Blank + "ToggleGroup/ToggleFemale  toggle=off", app.Screen());
            // The birthday button asks the platform for a date picker, and the pick arrives as a
            // message to Public in milliseconds.
            app.Do("click " + Blank + "BtnBirth");
            Assert.Contains("ShowDatePicker : ", app.Log);
            app.Do("send Public OnDatePicked 1262304000000");
            Assert.Contains(Blank + "BtnBirth/TxtBirth  \"2010年  1月  1日\"", app.Screen());
            // A cancelled picker (-1) keeps the date.
            app.Do("click " + Blank + "BtnBirth");
            app.Do("send Public OnDatePicked -1");
            Assert.Contains("\"2010年  1月  1日\"", app.Screen());

            // Confirm saves and shows the nick with the age on the main screen and in the side
            // bar; the server gets the nick, sex 1 and exactly the milliseconds picked.
            app.Do("click Canvas/UserDataWindow(Clone)/Scroll View/Viewport/Content/BtnConfirm");
            app.WaitFor("Canvas/Main/Top/TxtUserInfo  \"小明!@#Ming\\n<color=#585858><size=36>16岁");
            Assert.Contains("Canvas/SideBar/Top/TxtUserInfo  \"小明!@#Ming\\n", app.Screen());
            var user = AppHarness.State.UserOf(UserPrefs.Token, null);
            Assert.Equal(("小明!@#Ming", 1, 1262304000000L), (user.Alias, user.Sex, user.Birthday));
        }

        [Fact]
        public void LevelAndCommonInfoOfOneUserAreNotAnothers()
        {
            using var app = SignedIn("13911110111");
            // The level and common info are cached under the first user.
            var (type, level) = (UserPrefs.LessonType, UserPrefs.Level);
            Assert.NotNull(LessonPrefs.LevelInfo(type, level));
            Assert.NotNull(LessonPrefs.CommonInfo);
            // Another user signs in on this phone in the same session.
            UserPrefs.ForcedLogout();
            app.SignIn("13911110112");
            app.WaitFor("{UserDataWindow}");
            // The second user finds neither cache, so this info is kept per user.
            Assert.Null(LessonPrefs.LevelInfo(type, level));
            Assert.Null(LessonPrefs.CommonInfo);
        }

        [Fact]
        public void CameraPhotoIsUploadedAsTheHead()
        {
            const string Head = "Canvas/UserDataWindow(Clone)/Scroll View/Viewport/Content/ImgBlank/BtnHead";
            using var app = new AppHarness(platform: RuntimePlatform.Android);
            app.WaitFor("{LoginController}");
            // On Android the login screen has no visitor entry.
            Assert.DoesNotContain("BtnVisitor", app.Screen());
            app.SignIn("13911110151");
            app.WaitFor("{UserDataWindow}");
            app.Do("click " + Head);
            // The head button opens the camera, previewing at 1280x720; saving puts a 256x256 head
            // into the form.
            app.WaitFor("Canvas/CameraWindow(Clone)/Bottom/RawCamera  raw(1280x720)");
            app.Do("click Canvas/CameraWindow(Clone)/Bottom/BtnSave");
            app.WaitFor(Head + "/MaskHead/RawHead  raw(256x256)");
            // This is the upload count before confirming.
            int files = AppHarness.State.Files.Count;
            // The photo goes up, then the profile update finds no network: the next confirm uploads the photo again.
            Commands.SettleSeconds = 0;
            try
            {
                app.Do("click Canvas/UserDataWindow(Clone)/Scroll View/Viewport/Content/BtnConfirm");
                // The upload happens off the frame loop, so this spins on real time and reads the
                // file count under a lock on the shared state.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => { lock (AppHarness.State) return AppHarness.State.Files.Count > files; }, 10000));
                // An unreachable proxy makes the following profile update fail, which shows the
                // network prompt.
                System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy("http://127.0.0.1:1");
                app.WaitFor("请检查设备网络是否连接正确");
            }
            finally
            {
                // The proxy goes back to the server's first URL even if the wait fails.
                System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy(System.Linq.Enumerable.First(AppHarness.Server.Urls));
                Commands.SettleSeconds = 0.5f;
            }
            // Wait until the screen takes clicks again before closing the dialog.
            Assert.True(EngineHost.RunUntil(() => Public.Instance.Clickable, 5));
            app.Do("click " + Dialog + "Btns/BtnConfirm");
            app.Do("click Canvas/UserDataWindow(Clone)/Scroll View/Viewport/Content/BtnConfirm");
            app.WaitFor("Canvas/Main/Top/BtnHead/MaskHead/RawHead  raw(256x256)");
            var user = AppHarness.State.UserOf(UserPrefs.Token, null);
            // There are two uploads, because the photo was sent again on the second confirm, and
            // the head thumb names the newest file.
            Assert.Equal(files + 2, AppHarness.State.Files.Count);
            Assert.EndsWith("/file/" + System.Linq.Enumerable.Last(AppHarness.State.Files.Keys), user.HeadThumb);
        }

        [Fact]
        public void CourseWindowShowsTheServersStudyProcess()
        {
            using var app = SignedIn("13911110161");
            string uid = UserPrefs.UserId;
            // Progress as a lesson stores it, uploaded by the message API.
            Commands.Msg("updateClsSchedule::{\"uid\":\"" + uid + "\",\"classId\":\"l00ne002\",\"clsIsComp\":1,\"clsTotalTimes\":1}");
            Commands.Msg("updateClsRec::{\"uid\":\"" + uid + "\",\"classId\":\"l00ne002\",\"clsStartTime\":1262304000000,\"clsEndTime\":1262304060000,\"clsStudyTime\":60000}");
            Commands.Msg("updateClassStudyLog");
            Assert.True(EngineHost.RunUntil(() => AppHarness.State.UserOf(UserPrefs.Token, null).LogCls.Count == 1, 10));

            app.Do("click Canvas/Main/Top/BtnHead");
            app.Do("click Canvas/SideBar/Bottom/Course");
            const string Content = "Canvas/CourseWindow(Clone)/Scroll View/Viewport/Content/";
            // The course window is built from the server's study process: one completed course
            // under en and none under py, titles for rz and se, a deadline for en and a total of
            // one day.
            app.WaitFor(Content + "en/TxtDetail  \"完成课程：<color=#6093E8>1个</color>");
            var s = app.Screen();
            Assert.Contains(Content + "rz/TxtTitle  \"认知\"", s);
            Assert.Contains(Content + "se/TxtTitle  \"科学\"", s);
            Assert.Contains(Content + "en/TxtTime  \"截止：", s);
            Assert.Contains("累计学习时长：1天\"", s);
            Assert.Contains(Content + "py/TxtDetail  \"完成课程：<color=#6093E8>0个</color>", s);
        }

        [Fact]
        public void WebPagesPassTheirMessages()
        {
            using var app = SignedIn("13911110191");
            app.Do("click Canvas/Main/Mid/BtnIntro");
            app.WaitFor("buyCourse.html");
            // A pay link with type 2 reaches the platform's pay call with its order info, while
            // type 9 shows the pay-failed prompt.
            app.Do("web u3dscheme://pay?type=2&orderinfo=order-42");
            Assert.Contains("======WeChatPay : order-42", app.Log);
            app.Do("web u3dscheme://pay?type=9&orderinfo=order-43");
            Assert.Contains(Dialog + "Content/TxtInfo  \"请求支付失败，请稍后重试。\"", app.Screen());
            app.Do("click " + Dialog + "Btns/BtnConfirm");
            // A success callback hides the page and shows the success dialog; confirming it closes
            // the web view.
            app.Do("send WebviewController PayCallback 1");
            Assert.Contains("web(hidden ", app.Screen());
            Assert.Contains(Dialog + "Content/TxtInfo  \"支付成功\"", app.Screen());
            app.Do("click " + Dialog + "Btns/BtnConfirm");
            Assert.Contains("Webview OnShouldClose", app.Log);

            // A failed payment opens the shop page again in place of the hidden one.
            app.Do("click Canvas/Main/Mid/BtnIntro");
            // A failed payment shows the failure dialog; confirming it shows the shop page again,
            // on the same single UniWebView component.
            app.Do("send WebviewController PayCallback -1");
            Assert.Contains(Dialog + "Content/TxtInfo  \"支付失败\"", app.Screen());
            app.Do("click " + Dialog + "Btns/BtnConfirm");
            Assert.Matches(@"web\(shown \S*buyCourse\.html", app.Screen());
            Assert.Single(WebviewController.Instance.GetComponents<UniWebView>());

            // The Web/show message opens a page and answers "1".
            Assert.Equal("1", Commands.Msg("Web/show::{\"url\":\"myhtml/market/apptz/index.html\"}"));
            app.WaitFor("web(shown ");
            // Links for a phone call, a mini program and another app each reach the platform.
            app.Do("web u3dscheme://tel?phone=4001234567");
            app.Do("web u3dscheme://launchMiniProgram?userName=gh_abc&path=pages/index&type=0");
            app.Do("web u3dscheme://jumpApp?pkg=com.selsatix.read");
            Assert.Contains("OpenURL: tel://4001234567", app.Log);
            Assert.Contains("======WxMiniProgram : gh_abc\tpages/index\t0", app.Log);
            Assert.Contains("======JumpApp : {\"pkg\":\"com.selsatix.read\"}", app.Log);
            // Counting the parts before closeWeb lets the next check see exactly one more close.
            int closed = app.Log.Split("Webview OnShouldClose").Length;
            app.Do("web u3dscheme://closeWeb");
            Assert.Equal(closed + 1, app.Log.Split("Webview OnShouldClose").Length);

            app.Do("click Canvas/Main/Mid/BtnIntro");
            // The logout link returns to login and clears the stored user.
            app.Do("web u3dscheme://logout");
            app.WaitFor("{LoginController}");
            Assert.False(UserPrefs.HasUser());
        }

        [Fact]
        public void SingSoundMessagesReachThePlatform()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            // Tap returns the screen before settling, where the button sound shows on the
            // SoundManager.
            Assert.Contains("SoundManager  {SoundManager} sound(button)", Tap(app, "Public/UserAgreement/UserAgreementBg/Btns/BtnConfirm"));
            // The init message answers "0" and does not reach the platform here, while start and
            // stop answer "1" and pass their JSON on.
            Assert.Equal("0", Commands.Msg("SingSound/init::{\"appKey\":\"k\"}"));
            Assert.DoesNotContain("InitSingSound", app.Log);
            Assert.Equal("1", Commands.Msg("SingSound/start::{\"text\":\"apple\"}"));
            Assert.Equal("1", Commands.Msg("SingSound/stop"));
            Assert.Contains("======StartSingSound : {\"text\":\"apple\"}", app.Log);
            Assert.Contains("======StopSingSound", app.Log);
        }

        [Fact]
        public void IntroAndCoinWindows()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            app.Do("click Public/UserAgreement/UserAgreementBg/Btns/BtnConfirm");
            app.Do("click Canvas/Login/Btns/BtnVisitor");
            // A visitor sees the intro button with its label.
            app.WaitFor("Canvas/Main/Mid/BtnIntro/Text  \"课程介绍\"");
            app.Do("click Canvas/Main/Mid/BtnIntro");
            Assert.Contains("Canvas/IntroWindow(Clone)  {IntroWindow}", app.Screen());
            app.Do("click Canvas/IntroWindow(Clone)/ImgTop/BtnReturn");
            // A visitor's coins are stored under the empty uid, and the coin window shows the 12
            // written here.
            Commands.Msg("updateTotalCoin::{\"uid\":\"\",\"coin\":12}");
            app.Do("click Canvas/Main/Top/BtnCoin");
            app.WaitFor("Canvas/CoinWindow(Clone)/TxtCoin  \"当前 <size=60>12</size> 个麦粒\"");
        }
    }
}
