// The lessons' data API (MessageReceiver -> UnityDB -> DBUtil on SQLite), the adaptive rules (AlgorithmOfPraise)
// and the progress sync of login, each test on a fresh database file.
using System;
using System.IO;
using System.Linq;
using com.selsatix.phonics.DataBase;
using com.selsatix.train;
using LitJson;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in the xUnit collection "Engine" never run in parallel with one another. These tests
    /// need that because they share EngineHost, the DBUtil.Instance singleton, UserPrefs and
    /// process environment variables.
    /// </summary>
    [Collection("Engine")]
    public class DataApiTests : IDisposable
    {
        /// <summary>
        /// Cls is the class id of SysBean, so the rules and the schedule rows written under it line
        /// up with the bean's chapters.
        /// </summary>
        private const string Uid = "7", Cls = "l00zh001";

        // l00zh001: exp 30 for time (full at 600), 30 for plays (full at 3), 40 for the average score (full at 100),
        // unlocked at 60; ch1 is passed at 60 and pays 10 coins x clamp(1.5 x 2 / (times + 1), 0.5, 2); ch2 is passed at 80.
        private const string SysBean = "{'sysClsId':'l00zh001','sysCoinX':2,'timeExp':30,'timesExp':30,'scoreExp':40,"
            + "'timeUpper':600,'timesUpper':3,'scoreUpper':100,'unLockExp':60,'chMap':{"
            + "'ch1':{'sysChLockScore':60,'sysChDifficulty':1.5,'sysChDifficultyCoin':10,'sysChMinCoin':0.5,'sysChMaxCoin':2},"
            + "'ch2':{'sysChLockScore':80,'sysChDifficulty':1,'sysChDifficultyCoin':6,'sysChMinCoin':0.5,'sysChMaxCoin':2}}}";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder under
        /// the temp path.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "selsatix-db-" + Guid.NewGuid().ToString("N"));
        private readonly MessageReceiver _receiver;

        public DataApiTests()
        {
            // The persistent data folder is pointed at the new folder before the engine is reset
            // and the database is reopened.
            Directory.CreateDirectory(_dir);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _dir);
            EngineHost.Reset();
            // The shared DBUtil is disposed before the Selsatix_db files are deleted, so no
            // earlier connection keeps using them; its next call opens a new, empty database.
            DBUtil.Instance.Dispose();
            foreach (var file in Directory.GetFiles(Application.persistentDataPath, "Selsatix_db*")) File.Delete(file);
            // Every command goes through this component's onUnityMessage, which answers with a
            // string such as "1", "" or a JSON text.
            _receiver = new GameObject("MessageReceiver").AddComponent<MessageReceiver>();
        }

        /// <summary>
        /// Deleting the folder recursively also removes the database files written during the test.
        /// </summary>
        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(_dir, true);
        }

        // A lesson's message: the JSON is written with ' for ".
        private string Msg(string cmd, string json = null)
        {
            // With a JSON part the command is sent as cmd::json; for example,
            // Msg("getAlgorithmSysBean", "{'classId':'x'}") sends
            // getAlgorithmSysBean::{"classId":"x"}. Every ' becomes ", so values written here
            // cannot hold an apostrophe.
            return _receiver.onUnityMessage(json == null ? cmd : cmd + "::" + json.Replace('\'', '"'));
        }

        private static string Ch(string uid, string chId, int times, int best, int comp = 0)
        {
            // Total time is derived as 60 per play, so 3 plays give chTotalTime 180. chCanGetCoin
            // is always 0, so coin answers come from the rules, not from a stored value.
            return $"{{'uid':'{uid}','classId':'{Cls}','chId':'{chId}','chIsComp':{comp},'chTotalTime':{times * 60},"
                   + $"'chTotalTimes':{times},'chCanGetCoin':0,'chScoreHighest':{best}}}";
        }

        /// <summary>
        /// Beans are applied in argument order; the last one becomes the current bean, while each
        /// stays reachable under its own class id.
        /// </summary>
        private static AlgorithmOfPraise Rules(params string[] sysBeans)
        {
            var rules = new AlgorithmOfPraise();
            foreach (var json in sysBeans) rules.setAlgorithmSysBean(JsonMapper.ToObject<AlgorithmSysBean>(json.Replace('\'', '"')));
            return rules;
        }

        [Fact]
        public void AlgorithmBean_IsKeptAsCurrentAndPerClass()
        {
            // A stored bean answers "1"; with no arguments, getAlgorithmSysBean returns the
            // current bean as JSON, with its chapter keys in the order they were written.
            Assert.Equal("1", Msg("setAlgorithmSysBean", SysBean));
            var current = JsonMapper.ToObject(Msg("getAlgorithmSysBean"));
            Assert.Equal(Cls, (string) current["sysClsId"]);
            Assert.Equal(60, (int) current["unLockExp"]);
            Assert.Equal(new[] { "ch1", "ch2" }, current["chMap"].Keys);
            // The class id lookup ignores case, so L00ZH001 finds l00zh001; a class with no stored
            // bean answers the empty string rather than JSON.
            Assert.Equal(Msg("getAlgorithmSysBean"), Msg("getAlgorithmSysBean", "{'classId':'L00ZH001'}"));
            Assert.Equal("", Msg("getAlgorithmSysBean", "{'classId':'l00gt001'}"));
        }

        [Fact]
        public void ChapterSchedule_IsOneRowPerChapterReadForTheCurrentClass()
        {
            // The chapter getter reads the rows of DBUtil's current class, so that class is set
            // before writing.
            DBUtil.Instance.ClassId = Cls;
            Assert.Equal("1", Msg("updateChSchedule", Ch(Uid, "ch1", 2, 70)));
            // "CH1" replaces the "ch1" row instead of adding one: the read-back carries only this
            // second write's values, with 3 plays giving 3 x 60 = 180 seconds.
            Msg("updateChSchedule", Ch(Uid, "CH1", 3, 75, 1));
            var ch1 = JsonMapper.ToObject<ScheduleChapterBean>(Msg("getScheduleChapterBean", "{'uid':'7','chapterId':'ch1'}"));
            Assert.Equal((1, 180L, 3, 75), (ch1.chIsComp, ch1.chTotalTime, ch1.chTotalTimes, ch1.chScoreHighest));
            // A chapter never written still answers with a bean, filled with the current class,
            // the requested chapter id and zero counts.
            var ch2 = JsonMapper.ToObject<ScheduleChapterBean>(Msg("getScheduleChapterBean", "{'uid':'7','chapterId':'ch2'}"));
            Assert.Equal((Cls, "ch2", 0, 0), (ch2.classId, ch2.chId, ch2.chTotalTimes, ch2.chScoreHighest));
        }

        [Fact]
        public void ClassSchedule_ReadsBackEveryField()
        {
            DBUtil.Instance.ClassId = Cls;
            var saved = new ScheduleClassBean
            {
                uid = Uid, classId = Cls, clsIsComp = 1, clsTotalTime = 300, clsTotalTimes = 1, clsScoreAvg = 50,
                clsUnlockExp = 60, clsCurrentTotalExp = 45, clsMedalExp = 50, clsTotalExp = 100, clsCanGetCoin = 20
            };
            // Comparing the JSON text of the bean sent with the one read back checks every field,
            // including the exp and coin fields.
            Assert.Equal("1", Msg("updateClsSchedule", JsonMapper.ToJson(saved)));
            Assert.Equal(JsonMapper.ToJson(saved), Msg("getScheduleClassBean", "{'uid':'7'}"));
        }

        [Fact]
        public void PlayRecords_AppendOneRowPerPlay()
        {
            // Each record is appended, so two plays give two rows in write order, read back as
            // 60000 then 30000 in u_cls_study_time.
            Assert.Equal("1", Msg("updateClsRec", "{'uid':'7','classId':'l00zh001','clsStartTime':1000,'clsEndTime':61000,'clsStudyTime':60000}"));
            Msg("updateClsRec", "{'uid':'7','classId':'l00zh001','clsStartTime':90000,'clsEndTime':120000,'clsStudyTime':30000}");
            var classes = DBUtil.Instance.GetRecClass();
            Assert.Equal(new[] { 60000L, 30000L }, Enumerable.Range(0, classes.Count).Select(i => (long) classes[i]["u_cls_study_time"]));
            Assert.Equal("1", Msg("updateChRec", "{'uid':'7','clsId':'l00zh001','chId':'ch1','playId':'p1','chStartTime':1000,"
                + "'chEndTime':2000,'chIsExist':1,'chScore':75,'chWrongTimes':2,'chCoin':20}"));
            // The stored row renames message fields to columns (chStartTime to u_be_start_time,
            // chIsExist to u_be_ch_is_exist, clsId to u_cls_id) and keeps every value as sent.
            Assert.Equal("[{\"uid\":\"7\",\"u_cls_id\":\"l00zh001\",\"u_ch_id\":\"ch1\",\"play_id\":\"p1\",\"u_ch_wrong_times\":2,"
                + "\"u_be_start_time\":1000,\"u_be_end_time\":2000,\"u_be_ch_is_exist\":1,\"u_ch_score\":75,\"u_ch_coin\":20}]",
                DBUtil.Instance.GetRecChapter().ToJson());
        }

        [Fact]
        public void WrongAnswers_AppendSinglyAndInBatches()
        {
            const string wrong = "'uid':'7','playId':'p1','classId':'l00zh001','chId':'ch1'";
            // A single answer and a batch both append; the second "cat" row is kept beside the
            // first rather than merged, so three rows come back in write order.
            Assert.Equal("1", Msg("updateRecWrong", "{" + wrong + ",'studyId':'cat','chWrongTimes':2,'wrongTime':5000}"));
            Assert.Equal("1", Msg("updateWrongBean", "[{" + wrong + ",'studyId':'dog','chWrongTimes':1,'wrongTime':6000},{"
                + wrong + ",'studyId':'cat','chWrongTimes':3,'wrongTime':7000}]"));
            var rows = DBUtil.Instance.GetRecWrong();
            Assert.Equal(new[] { "cat/2/5000", "dog/1/6000", "cat/3/7000" }, Enumerable.Range(0, rows.Count).Select(i =>
                (string) rows[i]["study_id"] + "/" + (int) rows[i]["u_study_wrong_times"] + "/" + (long) rows[i]["u_study_wrong_time"]));
        }

        [Fact]
        public void TotalCoin_IsOverwrittenPerUser()
        {
            // An unknown user reads 0 coins.
            Assert.Equal(0, DBUtil.Instance.getTotalCoin(Uid));
            Assert.Equal("1", Msg("updateTotalCoin", "{'uid':'7','coin':30}"));
            // The total is replaced, not added, so 30 then 45 leaves 45, not 75; user 8's write
            // touches only user 8.
            Msg("updateTotalCoin", "{'uid':'7','coin':45}");
            Msg("updateTotalCoin", "{'uid':'8','coin':5}");
            Assert.Equal((45, 5), (DBUtil.Instance.getTotalCoin(Uid), DBUtil.Instance.getTotalCoin("8")));
        }

        [Fact]
        public void ProgressCommands_AnswerFromStoreAndRules()
        {
            Msg("setAlgorithmSysBean", SysBean);
            DBUtil.Instance.ClassId = Cls;
            Msg("updateChSchedule", Ch(Uid, "ch1", 2, 60));
            // ch1 is stored with a best score of 60 and passes because its lock score is 60; ch2
            // has no row and answers "0".
            Assert.Equal("1", Msg("queryChapterComp", "{'uid':'7','chapterId':'ch1'}"));
            Assert.Equal("0", Msg("queryChapterComp", "{'uid':'7','chapterId':'ch2'}"));
            // getChapterComp judges the bean sent, not the stored row, and 79 is below ch2's lock
            // score of 80.
            Assert.Equal("0", Msg("getChapterComp", Ch(Uid, "ch2", 1, 79)));

            const string cls = "{'classId':'l00zh001','clsTotalTime':300,'clsTotalTimes':1,'clsScoreAvg':50}";
            // 300 of 600 seconds gives 30 x 0.5 = 15, 1 of 3 plays gives 30 / 3 = 10, and an
            // average of 50 of 100 gives 40 x 0.5 = 20. That makes 45 exp, under the 60 that
            // unlocks, so getClassLock answers "0".
            Assert.Equal("45", Msg("getCurrentTotalExp", cls));
            Assert.Equal("60", Msg("getUnLockExp", cls));
            Assert.Equal("0", Msg("getClassLock", cls));
            // 600 seconds gives 30, 2 of 3 plays gives 20, and 50 of 100 gives 20, so 70 reaches
            // 60.
            Assert.Equal("1", Msg("queryClassLock", "{'classId':'l00zh001','clsTotalTime':600,'clsTotalTimes':2,'clsScoreAvg':50}"));
            // With zero plays the answer is "0", even though 30 + 0 + 40 = 70 would reach 60.
            Assert.Equal("0", Msg("queryClassLock", "{'classId':'l00zh001','clsTotalTime':600,'clsTotalTimes':0,'clsScoreAvg':100}"));

            // One earlier play gives 1.5 x 2 / (1 + 1) = 1.5, times 10 coins = 15.
            Assert.Equal("15", Msg("getCoinNum", "{'chStudyTimes':1,'chId':'ch1'}"));
            // With times 0, the factor 1.5 x 2 / 1 = 3 is held at the maximum of 2, so 20 coins.
            Assert.Equal("20", Msg("getChCanGetCoin", "{'times':0,'chId':'ch1'}"));
            // Given a uid, the play count comes from the stored row: ch1 has 2 plays, so 1.5 x 2 /
            // 3 = 1 and 10 coins.
            Assert.Equal("10", Msg("getChCanGetCoin", "{'uid':'7','chId':'ch1'}"));
            // ch2 has no row, so 0 plays: 1 x 2 / 1 = 2 is within bounds, times 6 coins = 12.
            Assert.Equal("12", Msg("getChCanGetCoin", "{'uid':'7','chId':'ch2'}"));
        }

        [Fact]
        public void AllChapterComplete_FollowsTheLastChapterOfTheMap()
        {
            Msg("setAlgorithmSysBean", SysBean);
            Msg("updateChSchedule", Ch(Uid, "ch1", 1, 90, 1));
            // Only ch1 is complete and ch2, the map's last chapter, is not, so the answer is "0";
            // the request names the class with the key classID.
            Assert.Equal("0", Msg("allChapterComplete", "{'classID':'l00zh001','uid':'7'}"));
            Msg("updateChSchedule", Ch(Uid, "ch2", 1, 90, 1));
            // The answer is per user, and user 8 has no completed rows.
            Assert.Equal("1", Msg("allChapterComplete", "{'classID':'l00zh001','uid':'7'}"));
            Assert.Equal("0", Msg("allChapterComplete", "{'classID':'l00zh001','uid':'8'}"));
        }

        [Fact]
        public void DatabaseQuery_BindsSelectionArgsInOrder()
        {
            // Three chapter rows: two for user 7 and one for user 8 with the highest score.
            Msg("updateChSchedule", Ch(Uid, "ch1", 2, 70));
            Msg("updateChSchedule", Ch(Uid, "ch2", 1, 90));
            Msg("updateChSchedule", Ch("8", "ch1", 1, 95));
            const string query = "{'uri':'update_ch','projection':['u_ch_id','u_ch_score_highest'],"
                + "'selection':'uid = ? AND u_ch_score_highest >= ?','sortOrder':'u_ch_score_highest DESC','selectionArgs':";
            // Each ? takes the next selectionArgs entry, uid then score, so user 8's 95 is left
            // out. User 7's rows come sorted by score descending, each as an object of the
            // projected columns.
            Assert.Equal("[{\"u_ch_id\":\"ch2\",\"u_ch_score_highest\":90},{\"u_ch_id\":\"ch1\",\"u_ch_score_highest\":70}]",
                Msg("databaseQuery", query + "['7','70']}"));
            // A query that matches no row returns "[]".
            Assert.Equal("[]", Msg("databaseQuery", query + "['7','91']}"));
        }

        [Fact]
        public void Rules_ChapterPassAndCoinsDecayWithinBounds()
        {
            var rules = Rules(SysBean);
            ScheduleChapterBean Played(string chId, int times, int best) =>
                new ScheduleChapterBean { classId = Cls, chId = chId, chTotalTimes = times, chScoreHighest = best };
            // A chapter passes only with at least one play and a best score at or over its lock
            // score, its id matched without regard to case; an unknown chapter id never passes.
            Assert.Equal(new[] { 1, 0, 0, 0 }, new[] { Played("CH1", 1, 60), Played("ch1", 1, 59), Played("ch1", 0, 100), Played("ch9", 1, 100) }
                .Select(rules.getChapterComp));
            // ch1: 1.5 x 2 / (times + 1) is held at 2 on the first play, 0.75 -> 7.5 coins rounds up, 0.3 is held at 0.5.
            Assert.Equal(new[] { 20, 8, 5, 0 }, new[] { rules.getCoinNum(0, "ch1"), rules.getCoinNum(3, "ch1"),
                rules.getCoinNum(9, "ch1"), rules.getCoinNum(0, "ch9") });
        }

        [Fact]
        public void Rules_ClassExpIsCappedPerPartAndUsesTheClassOwnBean()
        {
            // l00gt001 counts no time (no upper) and asks more than its parts can give; set last, so it is current.
            var rules = Rules(SysBean, "{'sysClsId':'l00gt001','timeExp':50,'timesExp':10,'scoreExp':20,'timesUpper':2,'scoreUpper':100,'unLockExp':500}");
            ScheduleClassBean Class(string classId, long time, int times, int avg) =>
                new ScheduleClassBean { classId = classId, clsTotalTime = time, clsTotalTimes = times, clsScoreAvg = avg };
            // Every part is capped at its full value: 6000 seconds, 9 plays and an average of 150
            // give 30 + 30 + 40 = 100.
            Assert.Equal(100, rules.getCurrentTotalExp(Class(Cls, 6000, 9, 150)));
            // This is read with l00gt001's own bean: it has no time upper, so time gives 0; 9 of 2
            // plays is capped at 10; 100 of 100 gives 20; total 30.
            Assert.Equal(30, rules.getCurrentTotalExp(Class("l00gt001", 6000, 9, 100)));
            // Cls answers its own 60 even though l00gt001 is the current bean, and a class with no
            // bean answers 80, not the current bean's 500.
            Assert.Equal((60, 80), (rules.getUnLockExp(Class(Cls, 0, 0, 0)), rules.getUnLockExp(Class("l00ne001", 0, 0, 0))));
            // 600 seconds and 3 plays give 30 + 30 = 60, which unlocks; 2 plays give 50, which
            // does not; 0 plays stay locked even with the full score.
            Assert.Equal(new[] { 1, 0, 0 }, new[] { Class(Cls, 600, 3, 0), Class(Cls, 600, 2, 0), Class(Cls, 600, 0, 100) }
                .Select(rules.getClassLock));
        }

        [Fact]
        public void LoginSync_StoresZhAndGtClassesLowerCasedAsSynced()
        {
            // Rows stored by the sync belong to this user.
            UserPrefs.UserId = Uid;
            // Only the zh and gt classes are kept, each id lowercased; the l00ne001 row and the
            // row with an empty id are dropped.
            var classes = new[]
            {
                new ClsInfo { uid = 7, u_cls_id = "L00ZH001", u_cls_total_times = 2, u_cls_score_avg = "80", u_cls_current_total_exp = "70" },
                new ClsInfo { uid = 7, u_cls_id = "l00GT002", u_cls_total_times = 1 },
                new ClsInfo { uid = 7, u_cls_id = "l00ne001", u_cls_total_times = 1 },
                new ClsInfo { uid = 7, u_cls_id = "" }
            };
            // The CH1 row is kept as l00zh001/ch1, with the string score "88" stored as the number
            // 88; the l00ne001 chapter and the row with an empty chapter id are dropped.
            var chapters = new[]
            {
                new ChInfo { uid = 7, u_cls_id = "L00ZH001", u_ch_id = "CH1", u_ch_total_times = 3, u_ch_score_highest = "88" },
                new ChInfo { uid = 7, u_cls_id = "l00ne001", u_ch_id = "ch1", u_ch_total_times = 1 },
                new ChInfo { uid = 7, u_cls_id = "l00zh001", u_ch_id = "" }
            };
            // The callback sets the error, null on success, so "running" marks that the sync has
            // not ended yet.
            var error = "running";
            _receiver.StartCoroutine(DBUtil.Instance.SyncClsAndChInfo(classes, chapters, e => error = e));
            // The sync is a coroutine on the receiver, so frames must be pumped until the callback
            // runs, here within a limit of 10.
            Assert.True(EngineHost.RunUntil(() => error != "running", 10));
            Assert.Null(error);

            // _count reads 1 for each id, so each class is stored once; rows come sorted by
            // u_cls_id.
            Assert.Equal("[{\"u_cls_id\":\"l00gt002\",\"_count\":1},{\"u_cls_id\":\"l00zh001\",\"_count\":1}]", Msg("databaseQuery",
                "{'uri':'update_class','projection':['u_cls_id','_count'],'selection':'uid = ?','selectionArgs':['7'],'sortOrder':'u_cls_id'}"));
            Assert.Equal("[{\"u_cls_id\":\"l00zh001\",\"u_ch_id\":\"ch1\",\"u_ch_score_highest\":88,\"_count\":1}]", Msg("databaseQuery",
                "{'uri':'update_ch','projection':['u_cls_id','u_ch_id','u_ch_score_highest','_count'],'selection':'uid = ?','selectionArgs':['7'],'sortOrder':''}"));
            // Rows written by the sync count as synced, so none wait for upload.
            Assert.Equal(0, DBUtil.Instance.GetScheduleClass().Count + DBUtil.Instance.GetScheduleChapter().Count);
        }

        [Fact]
        public void PendingUpload_HoldsTheCurrentUsersRowsUntilMarkedSynced()
        {
            UserPrefs.UserId = Uid;
            foreach (var uid in new[] { Uid, "8" })
            {
                // Each user gets one class row and one chapter row; only user 7 is current.
                Msg("updateClsSchedule", "{'uid':'" + uid + "','classId':'l00zh001','clsTotalTimes':1}");
                Msg("updateChSchedule", Ch(uid, "ch1", 1, 50));
            }
            var classes = DBUtil.Instance.GetScheduleClass();
            var chapters = DBUtil.Instance.GetScheduleChapter();
            // The pending lists hold only the current user's rows.
            Assert.Equal((1, 1), (classes.Count, chapters.Count));
            Assert.Equal((Uid, Uid), ((string) classes[0]["uid"], (string) chapters[0]["uid"]));

            // Marking classes synced empties only the class list; chapters stay pending until they
            // are marked on their own.
            DBUtil.Instance.SetClassSynced();
            Assert.Equal((0, 1), (DBUtil.Instance.GetScheduleClass().Count, DBUtil.Instance.GetScheduleChapter().Count));
            DBUtil.Instance.SetChapterSynced();
            // After both calls user 8's rows are not pending either, so the marks reach rows
            // beyond the current user's.
            UserPrefs.UserId = "8";
            Assert.Equal(0, DBUtil.Instance.GetScheduleClass().Count + DBUtil.Instance.GetScheduleChapter().Count);
        }
    }
}
