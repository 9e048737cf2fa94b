/*
 * Connects the native command names to DBUtil and its AlgorithmOfPraise. The constructor registers
 * every command on MessageReceiver.Instance, so an instance can only be made once that singleton
 * exists, as MessageReceiver.Awake arranges. Each handler turns its payload into arguments, either
 * a bean parsed by MessageReceiver or fields read from JsonData, calls DBUtil, and converts the
 * outcome to a string: 1 for writes, ToString for counts and flags, JSON for beans and an empty
 * string when a bean is null.
 */
using System;
using System.Collections.Generic;
using com.selsatix.phonics.DataBase;
using com.selsatix.train;
using LitJson;

namespace com.selsatix.phonics.DataBase
{
    /// <summary>
    /// 定时反射任务，用于回写课程和章节的进度
    /// </summary>
    public class UnityDB
    {
        /// <summary>
        /// Looks up DBUtil.Instance on every access instead of caching it.
        /// </summary>
        DBUtil dbUtil { get { return DBUtil.Instance; } }

        internal UnityDB()
        {
            registerMsgHandler();
        }

        /// <summary>
        /// 注册消息处理器
        /// </summary>
        private void registerMsgHandler()
        {
            // JsonData handlers read fields by name with explicit casts; LitJson throws if a key
            // is missing or holds another type, and the exception reaches the caller of
            // onUnityMessage.
            MessageReceiver.Instance.RegisterHandler<AlgorithmSysBean>("setAlgorithmSysBean", setAlgorithmSysBean);
            MessageReceiver.Instance.RegisterHandler<JsonData>("allChapterComplete",
                json => allChapterComplete((string) json["classID"], (string) json["uid"]));
            MessageReceiver.Instance.RegisterHandler("getAlgorithmSysBean",
                json => json == null ? getAlgorithmSysBean() : getAlgorithmSysBean((string) JsonMapper.ToObject(json)["classId"]));
            MessageReceiver.Instance.RegisterHandler<JsonData>("getChCanGetCoin",
                json =>
                {
                    // Picks the overload by which key exists: uid wins when both are present, and
                    // with neither the reply is 0 without any database call. Example: {times: 3,
                    // chId: c1} goes to the times overload with 3 and c1.
                    var keys = json.Keys;
                    if (keys.Contains("uid")) return getChCanGetCoin((string) json["uid"], (string) json["chId"]);
                    if (keys.Contains("times")) return getChCanGetCoin((int) json["times"], (string) json["chId"]);
                    return "0";
                });
            MessageReceiver.Instance.RegisterHandler<ScheduleClassBean>("getClassLock", getClassLock);
            MessageReceiver.Instance.RegisterHandler<JsonData>("getCoinNum",
                json => getCoinNum((int) json["chStudyTimes"], (string) json["chId"]));
            MessageReceiver.Instance.RegisterHandler<ScheduleClassBean>("getCurrentTotalExp", getCurrentTotalExp);
            // Chapter lookups read the key chapterId, while getChCanGetCoin and getCoinNum read
            // chId.
            MessageReceiver.Instance.RegisterHandler<JsonData>("getScheduleChapterBean",
                json => getScheduleChapterBean((string) json["uid"], (string) json["chapterId"]));
            MessageReceiver.Instance.RegisterHandler<JsonData>("getScheduleClassBean",
                json => getScheduleClassBean((string) json["uid"]));
            MessageReceiver.Instance.RegisterHandler<ScheduleClassBean>("getUnLockExp", getUnLockExp);
            MessageReceiver.Instance.RegisterHandler<JsonData>("queryChapterComp",
                json => queryChapterComp((string) json["uid"], (string) json["chapterId"]));
            MessageReceiver.Instance.RegisterHandler<ScheduleChapterBean>("getChapterComp", getChapterComp);
            MessageReceiver.Instance.RegisterHandler<ScheduleClassBean>("queryClassLock", queryClassLock);
            MessageReceiver.Instance.RegisterHandler<RecChapterBean>("updateChRec", updateChRec);
            MessageReceiver.Instance.RegisterHandler<ScheduleChapterBean>("updateChSchedule", updateChSchedule);
            MessageReceiver.Instance.RegisterHandler<RecClassBean>("updateClsRec", updateClsRec);
            MessageReceiver.Instance.RegisterHandler<ScheduleClassBean>("updateClsSchedule", updateClsSchedule);
            MessageReceiver.Instance.RegisterHandler<RecWrongBean>("updateRecWrong", updateRecWrong);
            MessageReceiver.Instance.RegisterHandler<JsonData>("updateTotalCoin",
                json => updateTotalCoin((string) json["uid"], (int) json["coin"]));
            // Untyped because the payload is a JSON array, mapped in one step to RecWrongBean[].
            MessageReceiver.Instance.RegisterHandler("updateWrongBean",
                json => updateWrongBean(JsonMapper.ToObject<RecWrongBean[]>(json)));

            // Every query argument is read from the payload, and the string DBUtil returns is
            // passed back unchanged.
            MessageReceiver.Instance.RegisterHandler<JsonData>("databaseQuery",
                json => databaseQuery((string) json["uri"], Externs.ToArray(json["projection"]),
                    (string) json["selection"], Externs.ToArray(json["selectionArgs"]), (string) json["sortOrder"]));
        }

        /// <summary>
        /// Write handlers like this one answer 1 without looking at any result, so a failure can
        /// only show up as an exception.
        /// </summary>
        private string setAlgorithmSysBean(AlgorithmSysBean algorithmSysBean)
        {
            dbUtil.AlgorithmOfPraise.setAlgorithmSysBean(algorithmSysBean);
            return "1";
        }

        private string queryClassLock(ScheduleClassBean clsUpdateBean)
        {
            return dbUtil.queryClassLock(clsUpdateBean).ToString();
        }

        private string queryChapterComp(string uid, string chapterId)
        {
            return dbUtil.queryChapterComp(uid, chapterId).ToString();
        }

        private string getScheduleChapterBean(string uid, string chapterId)
        {
            var scheduleChapter = dbUtil.getScheduleChapterBean(uid, chapterId);
            // An empty string stands for no record, so callers test for empty text rather than
            // parse it.
            if (scheduleChapter == null) return "";
            return JsonMapper.ToJson(scheduleChapter);
        }

        private string getScheduleClassBean(string uid)
        {
            var scheduleClassBean = dbUtil.getScheduleClassBean(uid);
            if (scheduleClassBean == null) return "";
            return JsonMapper.ToJson(scheduleClassBean);
        }

        /// <summary>
        /// Two overloads: this one works from a study count, the next from a user id; the JSON
        /// handler above chooses between them.
        /// </summary>
        private string getChCanGetCoin(int times, string chId)
        {
            return dbUtil.getChCanGetCoin(times, chId).ToString();
        }

        private string getChCanGetCoin(string uid, string chId)
        {
            return dbUtil.getChCanGetCoin(uid, chId).ToString();
        }

        private string updateTotalCoin(string uid, int coin)
        {
            dbUtil.updateTotalCoin(uid, coin);
            return "1";
        }

        private string allChapterComplete(string classId, string uid)
        {
            // Turns the bool into 0 or 1.
            if (!dbUtil.allChapterComplete(classId, uid))
            {
                return "0";
            }
            return "1";
        }

        private string updateWrongBean(IEnumerable<RecWrongBean> wrongs)
        {
            dbUtil.updateWrongBean(wrongs);
            return "1";
        }
        private string getAlgorithmSysBean()
        {
            var sysBean = dbUtil.AlgorithmOfPraise.getAlgorithmSysBean();
            if (sysBean == null) return "";
            return JsonMapper.ToJson(sysBean);
        }

        private string getUnLockExp(ScheduleClassBean scheduleClassBean)
        {
            return dbUtil.AlgorithmOfPraise.getUnLockExp(scheduleClassBean).ToString();
        }

        private string getChapterComp(ScheduleChapterBean scheduleChapter)
        {
            // Of the AlgorithmOfPraise calls in this class, only this one checks it for null,
            // answering 0 in that case.
            if (dbUtil.AlgorithmOfPraise == null) return "0";
            return dbUtil.AlgorithmOfPraise.getChapterComp(scheduleChapter).ToString();
        }

        private string getAlgorithmSysBean(string classId)
        {
            var sysBean = dbUtil.AlgorithmOfPraise.getAlgorithmSysBean(classId);
            if (sysBean == null) return "";
            return JsonMapper.ToJson(sysBean);
        }
        private string getClassLock(ScheduleClassBean scheduleClassBean)
        {
            return dbUtil.AlgorithmOfPraise.getClassLock(scheduleClassBean).ToString();
        }

        private string getCurrentTotalExp(ScheduleClassBean scheduleClassBean)
        {
            return dbUtil.AlgorithmOfPraise.getCurrentTotalExp(scheduleClassBean).ToString();
        }

        private string getCoinNum(int chStudyTimes, string chId)
        {
            return dbUtil.AlgorithmOfPraise.getCoinNum(chStudyTimes, chId).ToString();
        }
        private string updateClsRec(RecClassBean recClassBean)
        {
            dbUtil.updateClsRec(recClassBean);
            return "1";
        }

        private string updateClsSchedule(ScheduleClassBean scheduleClassBean)
        {
            // Passes true as the second argument, as updateChSchedule does.
            dbUtil.updateClsSchedule(scheduleClassBean, true);
            return "1";
        }

        private string updateRecWrong(RecWrongBean recWrongBean)
        {
            dbUtil.updateRecWrong(recWrongBean);
            return "1";
        }

        private string updateChSchedule(ScheduleChapterBean scheduleChapterBean)
        {
            dbUtil.updateChSchedule(scheduleChapterBean, true);
            return "1";
        }

        private string updateChRec(RecChapterBean recChapterBean)
        {
            dbUtil.updateChRec(recChapterBean);
            return "1";
        }
        private string databaseQuery(string uri, string[] projection, string selection, string[] selectionArgs,
            string sortOrder)
        {
            return dbUtil.databaseQuery(uri, projection, selection, selectionArgs, sortOrder);
        }
    }
}
