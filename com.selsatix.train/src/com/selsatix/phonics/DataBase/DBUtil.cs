/*
 * Keeps a learner's class and chapter progress, coin totals, play records and wrong-answer records
 * in a local SQLite file, opened through a lazily built singleton that requests every table at
 * start. The two progress tables are upserted, so each key keeps one row that is updated in place,
 * and their _count column works as an upload flag: local writes store 0, GetScheduleClass and
 * GetScheduleChapter export those rows, and SetClassSynced or SetChapterSynced flip them to 1. The
 * record tables are append-only, exported whole as JSON and then emptied. Several reads key on
 * ClassId, which must be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using com.selsatix.train;
using com.selsatix.starter;

namespace com.selsatix.phonics.DataBase
{
    public class DBUtil
    {
        /// <summary>
        /// Opened on the file from DbPath in the constructor and closed only by Dispose; every read
        /// and write in this class goes through it.
        /// </summary>
        private readonly DBHelper _dbHelper;
        /// <summary>
        /// Supplies the chapter map that the class-level totals enumerate, and computes completion,
        /// lock and coin values from stored progress; it is created after the tables are requested.
        /// </summary>
        public readonly AlgorithmOfPraise AlgorithmOfPraise;
        /// <summary>
        /// Table names are also spelled out literally in the SQL of the Delete methods, so renaming
        /// a constant means changing those strings as well.
        /// </summary>
        public const string TableBabyInfo = "baby_info";
        public const string TableUpdateClass = "update_class";
        public const string TableRecClass = "rec_class";
        public const string TableUpdateChapter = "update_ch";
        public const string TableRecChapter = "rec_ch";
        public const string TableChapterCoin = "ch_coin";
        public const string TableRecWrong = "rec_wrong";
        public const string TableAnalyzeData = "analyze_data";
        /// <summary>
        /// Class key used by getScheduleChapterBean, getScheduleClassBean and the uid-based
        /// getChCanGetCoin; those calls read rows for whatever class is set here, so set it before
        /// reading progress. A null value reaches the query as an empty quoted string through
        /// Quote.
        /// </summary>
        public string ClassId { get; set; }
        private static DBUtil _instance;
        public static DBUtil Instance
        {
            get
            {
                // Builds the instance on first access, which opens the database and creates the
                // tables; after Dispose has cleared the field, the next access builds a fresh one.
                return _instance ?? (_instance = new DBUtil());
            }
        }

        private static string DbPath()
        {
            // Mode 0 selects one file name and any other mode a second one, so the two modes keep
            // separate data in Unity's persistentDataPath.
            string dbName = HttpUtils.Mode == 0 ? "Selsatix_db" : "Selsatix_db_73";
            String pathStr = Application.persistentDataPath + "/" + dbName+".db";
            // The full path is logged only when the mode is non-zero.
            if (HttpUtils.Mode != 0)
            {
                Debug.Log("数据库路径：\r\n" + pathStr);
            }
            return pathStr;
        }

        private DBUtil()
        {
            // The connection string uses the SQLite data-source form with the path built by
            // DbPath.
            _dbHelper = new DBHelper("data source=" + DbPath());
            // Tables are requested before AlgorithmOfPraise is built and before the constructor
            // returns, so every method can assume the schema has been set up.
            CreateTables();
            AlgorithmOfPraise = new AlgorithmOfPraise();
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Closing the connection and dropping the static reference together makes a later
            // Instance call reopen the file instead of reusing a closed helper.
            _dbHelper.CloseConnection();
            _instance = null;
        }

        /// <summary>
        /// Each CreateTable call passes column names and SQL types as two arrays paired by
        /// position, so a new column needs an entry at the same index in both. Every table starts
        /// with an autoincrement _id and an INT _count; in update_class and update_ch _count is the
        /// upload flag. Class and chapter id columns use COLLATE NOCASE, so comparisons on them
        /// ignore case.
        /// </summary>
        private void CreateTables()
        {
            //宝宝信息：宝宝id，宝宝名称，图像，性别，出生日期，获得金币数
            _dbHelper.CreateTable(TableBabyInfo, new[] { "_id", "_count", "uid", "name", "nickname", "sex", "portrait", "birthday", "coin_total" },
                new[] { "INTEGER PRIMARY KEY AUTOINCREMENT", "INT(32)", "CHAR(16)", "VARCHAR", "VARCHAR", "INT(32)", "VARCHAR", "INT(64)", "INT(32)" });
            // Holds one row per uid and class with the aggregate progress; updateClsSchedule finds
            // that row by uid and u_cls_id.
            _dbHelper.CreateTable(TableUpdateClass, new[] {"_id", "_count", "uid", "u_cls_id", "u_cls_is_comp",
                "u_cls_total_time", "u_cls_total_times", "u_cls_coin_can_get", "u_cls_score_avg", "u_cls_unlock_exp", "u_cls_current_total_exp", "u_cls_medal_exp", "u_cls_max_exp", },
                new[] {"INTEGER PRIMARY KEY AUTOINCREMENT", "INT(32)", "CHAR(16)", "VARCHAR COLLATE NOCASE", "INT(32)",
                "INT(64)", "INT(32)", "INT(32)", "INT(32)", "INT(32)", "INT(32)", "INT(32)","INT(32)"});
            //课程记录表：学习课程，时间等
            _dbHelper.CreateTable(TableRecClass, new[]
            {
                "_id","_count" ,"uid", "u_cls_id", "u_be_start_time", "u_be_end_time", "u_cls_study_time"
            }, new[]
            {
                "INTEGER PRIMARY KEY AUTOINCREMENT", "INT(32)", "CHAR(16)", "VARCHAR COLLATE NOCASE", "INT(64)", "INT(64)", "INT(64)"
            });
            // Holds one row per uid, class and chapter; updateChSchedule and the chapter readers
            // match on all three columns.
            _dbHelper.CreateTable(TableUpdateChapter, new[] 
            {
                "_id", "_count", "uid", "u_cls_id", "u_ch_id", "u_ch_is_comp",
                "u_ch_total_time", "u_ch_total_times", "u_ch_coin_can_get", "u_ch_score_highest" , 
            },
                new[]
                {
                "INTEGER PRIMARY KEY AUTOINCREMENT", "INT(32)", "CHAR(16)", "VARCHAR COLLATE NOCASE", 
                "VARCHAR COLLATE NOCASE", "INT(32)","INT(64)", "INT(32)", "INT(32)", "INT(32)"
            });
            // Append-only log with one row per chapter play, filled by updateChRec and exported by
            // GetRecChapter.
            _dbHelper.CreateTable(TableRecChapter, new[]
            {
                "_id", "_count", "uid","play_id","u_cls_id", "u_ch_id", "u_be_start_time", "u_be_end_time",
                "u_be_ch_is_exist", "u_ch_score", "u_ch_wrong_times", "u_ch_coin"
            },
                new[]
                {
                "INTEGER PRIMARY KEY AUTOINCREMENT", "INT(32)", "CHAR(16)","VARCHAR","VARCHAR COLLATE NOCASE", 
                "VARCHAR COLLATE NOCASE", "INT(64)", "INT(64)",
                "INT(32)", "INT(32)", "INT(32)", "INT(32)"
            });
            // Append-only coin log written by updateChGetCoin.
            _dbHelper.CreateTable(TableChapterCoin, new[] {"_id", "_count", "uid", "u_cls_id", "u_ch_id", "u_time", "u_ch_coin"},
                new[] {"INTEGER PRIMARY KEY AUTOINCREMENT", "INT(32)", "CHAR(16)","VARCHAR COLLATE NOCASE", "VARCHAR COLLATE NOCASE", "INT(64)", "INT(32)"});
            // Append-only wrong-answer log with one row per studied item, written by
            // updateRecWrong.
            _dbHelper.CreateTable(TableRecWrong, new[]
            {
                "_id", "_count", "uid","play_id","u_cls_id", "u_ch_id", "study_id", "u_study_wrong_times","u_study_wrong_time"
            },
                new[]{"INTEGER PRIMARY KEY AUTOINCREMENT", "INT(32)", "CHAR(16)","VARCHAR","VARCHAR COLLATE NOCASE", 
                "VARCHAR COLLATE NOCASE", "VARCHAR", "INT(32)", "INT(64)"});
            // Click records: an id, a click count, and start and end times per row.
            _dbHelper.CreateTable(TableAnalyzeData, new[]
            {
                "_id", "_count", "uid", "u_be_click_id", "u_be_click_times","u_be_click_start_time","u_be_click_end_time"
            },
                new[]{"INTEGER PRIMARY KEY AUTOINCREMENT", "INT(32)", "CHAR(16)", "VARCHAR", "INT(32)", "INT(64)", "INT(64)"});
        }

        /// <summary>
        /// Reads the stored chapter progress for the current ClassId and passes it to
        /// AlgorithmOfPraise.getChapterComp; a chapter with zero recorded plays returns 0 without
        /// consulting the algorithm.
        /// </summary>
        public int queryChapterComp(string uid, string chapterId)
        {
            int result = 0;
            var scheduleChapter = getScheduleChapterBean(uid, chapterId);
            if (scheduleChapter.chTotalTimes != 0)
            {
                result = AlgorithmOfPraise.getChapterComp(scheduleChapter);
            }

            return result;
        }

        /// <summary>
        /// Applies the same guard as queryChapterComp to a class bean the caller already holds:
        /// zero plays gives 0, otherwise getClassLock decides.
        /// </summary>
        public int queryClassLock(ScheduleClassBean clsUpdateBean)
        {
            int result = 0;
            if (clsUpdateBean.clsTotalTimes != 0)
            {
                result = AlgorithmOfPraise.getClassLock(clsUpdateBean);
            }

            return result;
        }

        /// <summary>
        /// Sums getChCanGetCoin over every chapter key in the chMap of AlgorithmOfPraise, so the
        /// total depends on ClassId and on each chapter's stored play count. Example: chapters
        /// worth 3, 2 and 0 give 5; an empty map gives 0.
        /// </summary>
        public int getClsCanGetCoin(string uid)
        {
            int coinNum = 0;
            AlgorithmSysBean algorithmSysBean = AlgorithmOfPraise.getAlgorithmSysBean();
            foreach (var pair in algorithmSysBean.chMap)
            {
                var chId = pair.Key;
                coinNum += getChCanGetCoin(uid, chId);
            }

            return coinNum;
        }

        /// <summary>
        /// 测试金币算法
        /// </summary>
        /// <returns></returns>
        public int getChCanGetCoin(int times, string chId)
        {
            // Skips the database and passes the given play count straight to getCoinNum, so any
            // count can be tried without stored progress.
            return AlgorithmOfPraise.getCoinNum(times, chId);
        }

        /// <summary>
        /// 根据课程取最大金币数
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="chId"></param>
        /// <returns></returns>
        public int getChCanGetCoin(string uid, string chId)
        {
            // Reads u_ch_total_times for uid, the current ClassId and chId, then lets getCoinNum
            // turn that play count into the coin value.
            var columns = new[] { "u_ch_total_times" };
            var args = new[] { "uid", "u_cls_id", "u_ch_id" };
            var param = new[] { "=", "=", "=" };
            var argsValue = new[] { Quote(uid), Quote(ClassId), Quote(chId) };
            // Only the first matching row is read; writes through updateChSchedule keep one row
            // per uid, class and chapter.
            var sqlReader = _dbHelper.ReadTable(TableUpdateChapter, columns, args, param, argsValue);
            int times = sqlReader.Read() ? sqlReader.GetInt32(sqlReader.GetOrdinal(columns[0])) : 0;//如果没玩过课程，次数为0
            return AlgorithmOfPraise.getCoinNum(times, chId);
        }

        public int getClsAvgScore(string uid)
        {
            // Adds the highest score of every chapter in chMap for the current ClassId and returns
            // the sum itself, with no division. Example: highs of 80, 90 and 0 return 170.
            var map = AlgorithmOfPraise.getAlgorithmSysBean().chMap;
            int scoreTotal = 0;
            foreach (var pair in map)
            {
                var chId = pair.Key;
                scoreTotal += getChHighestScore(uid, chId);
            }
            return scoreTotal;
        }

        public int getChHighestScore(string uid, string chapterId)
        {
            // Returns whatever chScoreHighest the bean holds, which is the stored value when a row
            // matched.
            return getScheduleChapterBean(uid, chapterId).chScoreHighest;
        }

        /// <summary>
        /// Completion is judged from one row: the chapter whose id is "ch" followed by the size of
        /// chMap. Example: five map entries read the row for ch5. Unlike the other readers, this
        /// one uses the classId argument, not the ClassId property. A missing row or a stored 0
        /// gives false.
        /// </summary>
        public bool allChapterComplete(string classId, string uid)
        {
            var clsColumn = new[] { "u_ch_is_comp" };
            var clsArgs = new[] { "uid", "u_cls_id", "u_ch_id" };
            var clsParam = new[] { "=", "=", "=" };
            var clsArgsValue = new[] { Quote(uid), Quote(classId), Quote(string.Format("ch{0}", AlgorithmOfPraise.getAlgorithmSysBean().chMap.Count)) };
            var clsReader = _dbHelper.ReadTable(TableUpdateChapter, clsColumn, clsArgs, clsParam, clsArgsValue);
            var cls_is_comp = clsReader.Read() ? clsReader.GetInt32(clsReader.GetOrdinal(clsColumn[0])) : 0;
            return cls_is_comp != 0;
        }

        /// <summary>
        /// Overwrites coin_total with the value given instead of adding to it, so the caller passes
        /// the new total. An existing row for uid is updated through its _id; otherwise a row
        /// holding only uid and coin_total is inserted.
        /// </summary>
        public void updateTotalCoin(string uid, int coin)
        {
            var newValues = new[] { coin.ToString() };
            var reader = _dbHelper.ReadTable(TableBabyInfo, new[] { "_id" }, new[] { "uid" }, new[] { "=" }, new[] { Quote(uid) });
            if (reader.Read())
            {
                var rowId = reader.GetInt32(reader.GetOrdinal("_id")).ToString();
                _dbHelper.UpdateValues(TableBabyInfo, new[] { "coin_total" }, newValues, "_id", "=", rowId);
            }
            else
            {
                _dbHelper.InsertValues(TableBabyInfo, new[] { "uid", "coin_total" }, new[] { Quote(uid), coin.ToString() });
            }
        }

        /// <summary>
        /// 在线+离线
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public int getTotalCoin(string uid)
        {
            // Returns the stored coin_total for uid, or 0 when the user has no baby_info row yet.
            var column = new[] { "coin_total" };
            var args = new[] { "uid" };
            var param = new[] { "=" };
            var argsValue = new[] { Quote(uid) };
            var reader = _dbHelper.ReadTable(TableBabyInfo, column, args, param, argsValue);
            if (!reader.Read())
            {
                return 0;
            }

            return reader.GetInt32(reader.GetOrdinal(column[0]));
        }

        public ScheduleChapterBean getScheduleChapterBean(string uid, string chapterId)
        {
            // Always returns a bean with uid, ClassId and chapterId filled in; the progress fields
            // are copied only when a row matches, and otherwise keep their initial values. Each
            // index into columns must line up with the field it fills, so reordering columns means
            // changing the reads below.
            var columns = new[] { "u_ch_is_comp", "u_ch_score_highest",  "u_ch_coin_can_get",
                "u_ch_total_time", "u_ch_total_times" };
            var args = new[] { "uid", "u_cls_id", "u_ch_id" };
            var param = new[] { "=", "=", "=" };
            var argsValue = new[] { Quote(uid), Quote(ClassId), Quote(chapterId) };
            var reader = _dbHelper.ReadTable(TableUpdateChapter, columns, args, param, argsValue);
            var schedule = new ScheduleChapterBean() { uid = uid, classId = ClassId, chId = chapterId };
            if (!reader.Read())
            {
                return schedule;
            }

            schedule.chIsComp = reader.GetInt32(reader.GetOrdinal(columns[0]));
            schedule.chScoreHighest = reader.GetInt32(reader.GetOrdinal(columns[1]));
            schedule.chCanGetCoin = reader.GetInt32(reader.GetOrdinal(columns[2]));
            // Total time is read as 64-bit to match its INT(64) column; the other fields are
            // 32-bit.
            schedule.chTotalTime = reader.GetInt64(reader.GetOrdinal(columns[3]));
            schedule.chTotalTimes = reader.GetInt32(reader.GetOrdinal(columns[4]));
            return schedule;
        }

        /// <summary>
        /// 获取课程计划（耗时，次数，分数，金币）
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public ScheduleClassBean getScheduleClassBean(string uid)
        {
            // Reads the class row for uid and the current ClassId. u_cls_max_exp is loaded into
            // clsTotalExp, and updateClsSchedule writes clsTotalExp back to that same column, so
            // the two names hold one value.
            var columns = new[] { "u_cls_is_comp", "u_cls_score_avg", "u_cls_coin_can_get",
                "u_cls_total_time", "u_cls_total_times", "u_cls_current_total_exp", "u_cls_medal_exp", "u_cls_unlock_exp", "u_cls_max_exp"};
            var args = new[] { "uid", "u_cls_id" };
            var param = new[] { "=", "=" };
            var argsValue = new[] { Quote(uid), Quote(ClassId) };
            var reader = _dbHelper.ReadTable(TableUpdateClass, columns, args, param, argsValue);
            var schedule = new ScheduleClassBean() { uid = uid, classId = ClassId };
            if (!reader.Read())
            {
                return schedule;
            }

            schedule.clsIsComp = reader.GetInt32(reader.GetOrdinal(columns[0]));
            schedule.clsScoreAvg = reader.GetInt32(reader.GetOrdinal(columns[1]));
            schedule.clsCanGetCoin = reader.GetInt32(reader.GetOrdinal(columns[2]));
            schedule.clsTotalTime = reader.GetInt64(reader.GetOrdinal(columns[3]));
            schedule.clsTotalTimes = reader.GetInt32(reader.GetOrdinal(columns[4]));
            schedule.clsCurrentTotalExp = reader.GetInt32(reader.GetOrdinal(columns[5]));
            schedule.clsMedalExp = reader.GetInt32(reader.GetOrdinal(columns[6]));
            schedule.clsUnlockExp = reader.GetInt32(reader.GetOrdinal(columns[7]));
            schedule.clsTotalExp = reader.GetInt32(reader.GetOrdinal(columns[8]));
            return schedule;
        }

        public void updateWrongBean(IEnumerable<RecWrongBean> wrongs)
        {
            // Appends one rec_wrong row per item, in order; an empty sequence writes nothing.
            foreach (var wrongBean in wrongs)
            {
                updateRecWrong(wrongBean);
            }
        }

        public void updateRecWrong(RecWrongBean recWrongBean)
        {
            // Insert only, so repeated calls with the same bean add duplicate rows. Text ids are
            // quoted and numbers are written as plain strings.
            var labels = new[] { "uid", "play_id", "u_cls_id", "u_ch_id", "study_id", "u_study_wrong_time", "u_study_wrong_times" };
            var values = new[] {Quote(recWrongBean.uid), Quote(recWrongBean.playId), Quote(recWrongBean.classId),
                Quote(recWrongBean.chId), Quote(recWrongBean.studyId), recWrongBean.wrongTime.ToString(),
                recWrongBean.chWrongTimes.ToString()};
            _dbHelper.InsertValues(TableRecWrong, labels, values);
        }

        public void updateChRec(RecChapterBean rec)
        {
            // Appends one play to rec_ch, storing the exist flag, score, wrong count and coins
            // exactly as given.
            var labels = new[] { "uid", "u_cls_id", "u_ch_id", "play_id", "u_be_start_time", "u_be_end_time"
                , "u_be_ch_is_exist", "u_ch_score", "u_ch_wrong_times", "u_ch_coin" };
            var values = new[] {Quote(rec.uid), Quote(rec.clsId), Quote(rec.chId), Quote(rec.playId), rec.chStartTime.ToString(),
                rec.chEndTime.ToString(), rec.chIsExist.ToString(), rec.chScore.ToString(), rec.chWrongTimes.ToString(),
                rec.chCoin.ToString()};
            _dbHelper.InsertValues(TableRecChapter, labels, values);
        }

        public void updateChGetCoin(RecChapterBean rec)
        {
            // Appends one coin event and records the play's end time as u_time.
            var labels = new[] { "uid", "u_ch_id", "u_cls_id", "u_time", "u_ch_coin" };
            var values = new[] { Quote(rec.uid), Quote(rec.chId), Quote(rec.clsId), rec.chEndTime.ToString(), rec.chCoin.ToString() };
            _dbHelper.InsertValues(TableChapterCoin, labels, values);
        }

        public void updateChSchedule(ScheduleChapterBean schedule, bool needSync = true)
        {
            // Upserts the chapter progress row keyed by the bean's uid, classId and chId, not by
            // the ClassId property. With needSync true, _count is 0, so GetScheduleChapter picks
            // the row up for upload; with false it is 1, as used for data from the server. Every
            // listed column is overwritten, so the bean must carry the full current state, not a
            // change.
            string[] labels = {
                "uid", "u_cls_id", "u_ch_id", "u_ch_is_comp",
                "u_ch_total_time", "u_ch_total_times",  "u_ch_score_highest",
                "u_ch_coin_can_get", "_count"
            };
            string[] values = {
                Quote(schedule.uid), Quote(schedule.classId), Quote(schedule.chId), schedule.chIsComp.ToString(),
                schedule.chTotalTime.ToString(), schedule.chTotalTimes.ToString(), schedule.chScoreHighest.ToString(),
                schedule.chCanGetCoin.ToString(), needSync ? "0" : "1"
            };
            var rowCursor = _dbHelper.ReadTable(TableUpdateChapter, new[] { "_id" },
                new[] { "uid", "u_cls_id", "u_ch_id" }, new[] { "=", "=", "=" },
                new[] { Quote(schedule.uid), Quote(schedule.classId), Quote(schedule.chId) });
            // An existing row is updated through its _id; otherwise the same labels and values are
            // inserted as a new row.
            if (rowCursor.Read())
            {
                var rowId = rowCursor.GetInt32(rowCursor.GetOrdinal("_id")).ToString();
                _dbHelper.UpdateValues(TableUpdateChapter, labels, values, "_id", "=", rowId);
            }
            else
            {
                _dbHelper.InsertValues(TableUpdateChapter, labels, values);
            }
        }

        public void updateClsRec(RecClassBean rec)
        {
            // Appends one class study session; each call adds a row.
            var labels = new[] { "uid", "u_cls_id", "u_cls_study_time", "u_be_start_time", "u_be_end_time" };
            var values = new[] { Quote(rec.uid), Quote(rec.classId), rec.clsStudyTime.ToString(), rec.clsStartTime.ToString(), rec.clsEndTime.ToString() };
            _dbHelper.InsertValues(TableRecClass, labels, values);
        }

        public void updateClsSchedule(ScheduleClassBean schedule, bool needSync = true)
        {
            // Class-level counterpart of updateChSchedule, keyed by uid and classId, with the same
            // _count rule: 0 when needSync, 1 when not.
            string[] labels = {
                "uid", "u_cls_id", "u_cls_is_comp",
                "u_cls_total_time", "u_cls_total_times",  
                "u_cls_score_avg", "u_cls_coin_can_get","u_cls_unlock_exp",
                "u_cls_current_total_exp", "u_cls_medal_exp", "u_cls_max_exp","_count"
            };
            string[] values = {
                Quote(schedule.uid), Quote(schedule.classId), schedule.clsIsComp.ToString(),
                schedule.clsTotalTime.ToString(), schedule.clsTotalTimes.ToString(),
                schedule.clsScoreAvg.ToString(),schedule.clsCanGetCoin.ToString(), schedule.clsUnlockExp.ToString(),
                schedule.clsCurrentTotalExp.ToString(), schedule.clsMedalExp.ToString(), schedule.clsTotalExp.ToString(), needSync ? "0" : "1"
            };
            var result = _dbHelper.ReadTable(TableUpdateClass, new[] { "_id" },
                new[] { "uid", "u_cls_id" }, new[] { "=", "=" },
                new[] { Quote(schedule.uid), Quote(schedule.classId) });
            if (result.Read())
            {
                var rowId = result.GetInt32(result.GetOrdinal("_id")).ToString();
                _dbHelper.UpdateValues(TableUpdateClass, labels, values, "_id", "=", rowId);
            }
            else
            {
                _dbHelper.InsertValues(TableUpdateClass, labels, values);
            }
        }

        public string databaseQuery(string uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // Generic query that returns rows as a JSON array of objects keyed by projection
            // names. Each selectionArgs entry is quoted in place, so the caller's array is
            // changed. Example: projection {"uid","coin_total"} with one matching row gives
            // [{"uid":"u1","coin_total":12}].
            if (selectionArgs != null)
            {
                for (var i = 0; i < selectionArgs.Length; i++)
                {
                    selectionArgs[i] = Quote(selectionArgs[i]);
                }
            }

            // uri goes where the other reads pass a table name.
            var reader = _dbHelper.ReadTable(uri, projection, selection, selectionArgs, sortOrder);
            var dataResult = new JsonData();
            dataResult.SetJsonType(JsonType.Array);
            while (reader.Read())
            {
                var rowResult = new JsonData();
                // Values are read by position, so projection must be non-null and its order must
                // match the order of the selected columns.
                for (var i = 0; i < projection.Length; i++)
                {
                    rowResult[projection[i]] = new JsonData(reader[i]);
                }

                dataResult.Add(rowResult);
            }

            return dataResult.ToJson();
        }

        /// <summary>
        /// Wraps a value in double quotes and doubles any embedded double quote; null becomes "".
        /// Example: ab"c becomes "ab""c". Text values written or matched in this class pass through
        /// here, while numbers are written unquoted.
        /// </summary>
        private static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        #region 课表数据上传

        public JsonData GetRecClass()
        {
            // Exports every rec_class row, for all users, as uid, class id and the three time
            // values; _id and _count are left out.
            var dataReader = _dbHelper.ReadFullTable(TableRecClass);
            var dataResult = new JsonData();
            dataResult.SetJsonType(JsonType.Array);
            while (dataReader.Read())
            {
                var rowResult = new JsonData
                {
                    ["uid"] = dataReader.GetString(dataReader.GetOrdinal("uid")),
                    ["u_cls_id"] = dataReader.GetString(dataReader.GetOrdinal("u_cls_id")),
                    ["u_be_start_time"] = dataReader.GetInt64(dataReader.GetOrdinal("u_be_start_time")),
                    ["u_be_end_time"] = dataReader.GetInt64(dataReader.GetOrdinal("u_be_end_time")),
                    ["u_cls_study_time"] = dataReader.GetInt64(dataReader.GetOrdinal("u_cls_study_time"))
                };
                dataResult.Add(rowResult);
            }

            return dataResult;
        }

        public void DeleteRecClass()
        {
            // Empties the whole table regardless of user, including rows added after the last
            // GetRecClass, so call it only once that export has been handled.
            _dbHelper.ExecuteQuery("DELETE FROM rec_class");
        }

        public JsonData GetRecChapter()
        {
            // Same export pattern for chapter plays: every row, ten fields each.
            var dataReader = _dbHelper.ReadFullTable(TableRecChapter);
            var dataResult = new JsonData();
            dataResult.SetJsonType(JsonType.Array);
            while (dataReader.Read())
            {
                var rowResult = new JsonData
                {
                    ["uid"] = dataReader.GetString(dataReader.GetOrdinal("uid")),
                    ["u_cls_id"] = dataReader.GetString(dataReader.GetOrdinal("u_cls_id")),
                    ["u_ch_id"] = dataReader.GetString(dataReader.GetOrdinal("u_ch_id")),
                    ["play_id"] = dataReader.GetString(dataReader.GetOrdinal("play_id")),
                    ["u_ch_wrong_times"] = dataReader.GetInt32(dataReader.GetOrdinal("u_ch_wrong_times")),
                    ["u_be_start_time"] = dataReader.GetInt64(dataReader.GetOrdinal("u_be_start_time")),
                    ["u_be_end_time"] = dataReader.GetInt64(dataReader.GetOrdinal("u_be_end_time")),
                    ["u_be_ch_is_exist"] = dataReader.GetInt32(dataReader.GetOrdinal("u_be_ch_is_exist")),
                    ["u_ch_score"] = dataReader.GetInt32(dataReader.GetOrdinal("u_ch_score")),
                    ["u_ch_coin"] = dataReader.GetInt32(dataReader.GetOrdinal("u_ch_coin"))
                };
                dataResult.Add(rowResult);
            }

            return dataResult;
        }

        public void DeleteRecChapter()
        {
            // Empties rec_ch; pair it with a prior GetRecChapter.
            _dbHelper.ExecuteQuery("DELETE FROM rec_ch");
        }

        public JsonData GetRecWrong()
        {
            // Exports every rec_wrong row with the item id, wrong count and wrong time.
            var dataReader = _dbHelper.ReadFullTable(TableRecWrong);
            var dataResult = new JsonData();
            dataResult.SetJsonType(JsonType.Array);
            while (dataReader.Read())
            {
                var rowResult = new JsonData();
                rowResult["uid"] = dataReader.GetString(dataReader.GetOrdinal("uid"));
                rowResult["u_cls_id"] = dataReader.GetString(dataReader.GetOrdinal("u_cls_id"));
                rowResult["u_ch_id"] = dataReader.GetString(dataReader.GetOrdinal("u_ch_id"));
                rowResult["play_id"] = dataReader.GetString(dataReader.GetOrdinal("play_id"));
                rowResult["u_study_wrong_times"] = dataReader.GetInt32(dataReader.GetOrdinal("u_study_wrong_times"));
                rowResult["u_study_wrong_time"] = dataReader.GetInt64(dataReader.GetOrdinal("u_study_wrong_time"));
                rowResult["study_id"] = dataReader.GetString(dataReader.GetOrdinal("study_id"));
                dataResult.Add(rowResult);
            }

            return dataResult;
        }

        public void DeleteRecWrong()
        {
            // Empties rec_wrong; pair it with a prior GetRecWrong.
            _dbHelper.ExecuteQuery("DELETE FROM rec_wrong");
        }

        public JsonData GetRecGetCoin()
        {
            // Exports every ch_coin row; u_time is the end time stored by updateChGetCoin.
            var dataReader = _dbHelper.ReadFullTable(TableChapterCoin);
            var dataResult = new JsonData();
            dataResult.SetJsonType(JsonType.Array);
            while (dataReader.Read())
            {
                var rowResult = new JsonData();
                rowResult["uid"] = dataReader.GetString(dataReader.GetOrdinal("uid"));
                rowResult["u_cls_id"] = dataReader.GetString(dataReader.GetOrdinal("u_cls_id"));
                rowResult["u_ch_id"] = dataReader.GetString(dataReader.GetOrdinal("u_ch_id"));
                rowResult["u_time"] = dataReader.GetInt64(dataReader.GetOrdinal("u_time"));
                rowResult["u_ch_coin"] = dataReader.GetInt32(dataReader.GetOrdinal("u_ch_coin"));
                dataResult.Add(rowResult);
            }

            return dataResult;
        }

        public void DeleteRecGetCoin()
        {
            // Empties ch_coin; pair it with a prior GetRecGetCoin.
            _dbHelper.ExecuteQuery("DELETE FROM ch_coin");
        }

        public JsonData GetScheduleClass()
        {
            // Returns only the class rows of UserPrefs.UserId whose _count is 0, meaning rows
            // written with needSync since the last SetClassSynced. u_cls_max_exp is not part of
            // this export.
            var columns = new[] { "uid", "u_cls_id", "u_cls_is_comp", "u_cls_total_time",
                "u_cls_total_times", "u_cls_coin_can_get", "u_cls_score_avg", "u_cls_unlock_exp", "u_cls_current_total_exp", "u_cls_medal_exp"};
            var args = new[] { "uid", "_count" };
            var param = new[] { "=", "=" };
            // The flag value "0" is passed without Quote, as a numeric literal.
            var argsValue = new[] { Quote(UserPrefs.UserId), "0" };
            var dataReader = _dbHelper.ReadTable(TableUpdateClass, columns, args, param, argsValue);
            var dataResult = new JsonData();
            dataResult.SetJsonType(JsonType.Array);
            while (dataReader.Read())
            {
                var rowResult = new JsonData
                {
                    [columns[0]] = dataReader.GetString(dataReader.GetOrdinal(columns[0])),
                    [columns[1]] = dataReader.GetString(dataReader.GetOrdinal(columns[1])),
                    [columns[2]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[2])),
                    [columns[3]] = dataReader.GetInt64(dataReader.GetOrdinal(columns[3])),
                    [columns[4]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[4])),
                    [columns[5]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[5])),
                    [columns[6]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[6])),
                    [columns[7]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[7])),
                    [columns[8]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[8])),
                    [columns[9]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[9]))
                };
                dataResult.Add(rowResult);
            }

            return dataResult;
        }

        public void SetClassSynced()
        {
            // Marks every pending class row as uploaded by changing _count from 0 to 1. It has no
            // uid filter, so pending rows of other users are marked too; call it after the
            // GetScheduleClass data has been sent.
            _dbHelper.UpdateValues(TableUpdateClass, new[] { "_count" }, new[] { "1" }, "_count", "=", "0");
        }

        public JsonData GetScheduleChapter()
        {
            // Chapter counterpart of GetScheduleClass: rows of the current user with _count 0,
            // eight fields each.
            var columns = new[] { "uid", "u_cls_id", "u_ch_id", "u_ch_is_comp", 
                "u_ch_total_time", "u_ch_total_times", "u_ch_coin_can_get", "u_ch_score_highest"};
            var args = new[] { "uid", "_count" };
            var param = new[] { "=", "=" };
            var argsValue = new[] { Quote(UserPrefs.UserId), "0" };
            var dataReader = _dbHelper.ReadTable(TableUpdateChapter, columns, args, param, argsValue);
            var dataResult = new JsonData();
            dataResult.SetJsonType(JsonType.Array);
            while (dataReader.Read())
            {
                var rowResult = new JsonData
                {
                    [columns[0]] = dataReader.GetString(dataReader.GetOrdinal(columns[0])),
                    [columns[1]] = dataReader.GetString(dataReader.GetOrdinal(columns[1])),
                    [columns[2]] = dataReader.GetString(dataReader.GetOrdinal(columns[2])),
                    [columns[3]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[3])),
                    [columns[4]] = dataReader.GetInt64(dataReader.GetOrdinal(columns[4])),
                    [columns[5]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[5])),
                    [columns[6]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[6])),
                    [columns[7]] = dataReader.GetInt32(dataReader.GetOrdinal(columns[7]))
                };
                dataResult.Add(rowResult);
            }

            return dataResult;
        }

        public void SetChapterSynced()
        {
            // Flips every chapter row with _count 0 to 1, for all users.
            _dbHelper.UpdateValues(TableUpdateChapter, new[] { "_count" }, new[] { "1" }, "_count", "=", "0");
        }

        #endregion

        public IEnumerator SyncClsAndChInfo(ClsInfo[] clsInfos, ChInfo[] chInfos, Action<string> callback)
        {
            // Coroutine that writes server class and chapter progress into the local tables. The
            // loops run inside ThreadUtil.WaitForJob, and the coroutine resumes once that wait
            // finishes; an error handed to the handler is kept here and passed to callback, which
            // gets null when none was reported.
            string error = null;
            yield return ThreadUtil.WaitForJob(() =>
            {
                foreach (var item in clsInfos)
                {
                    // Skips empty class ids and any whose lowercased id starts with neither
                    // "l00zh" nor "l00gt"; because of ToLower, the prefix match ignores case.
                    if (item.u_cls_id.IsEmpty() || !(item.u_cls_id.ToLower().StartsWith("l00zh") || item.u_cls_id.ToLower().StartsWith("l00gt"))) continue;
                    var schedule = new ScheduleClassBean
                    {
                        uid = item.uid.ToString(),
                        classId = item.u_cls_id.ToLower(),
                        clsCanGetCoin = item.u_cls_coin_can_get,
                        clsCurrentTotalExp = item.u_cls_current_total_exp.ConvertToInt(),
                        clsIsComp = item.u_cls_is_comp,
                        clsMedalExp = item.u_cls_medal_exp.ConvertToInt(),
                        clsScoreAvg = item.u_cls_score_avg.ConvertToInt(),
                        clsTotalTime = item.u_cls_total_time,
                        clsTotalTimes = item.u_cls_total_times,
                        clsUnlockExp = item.u_cls_unlock_exp.ConvertToInt()
                    };
                    // needSync false stores _count 1, so rows that came from the server are not
                    // exported by GetScheduleClass again.
                    DBUtil.Instance.updateClsSchedule(schedule, false);
                }

                foreach (var item in chInfos)
                {
                    // Chapter rows need both ids, and then pass the same prefix filter as classes.
                    if (item.u_cls_id.IsEmpty() || item.u_ch_id.IsEmpty()) continue;
                    if (!(item.u_cls_id.ToLower().StartsWith("l00zh") || item.u_cls_id.ToLower().StartsWith("l00gt"))) continue;
                    var schedule = new ScheduleChapterBean
                    {
                        uid = item.uid.ToString(),
                        chCanGetCoin = item.u_ch_coin_can_get,
                        chId = item.u_ch_id.ToLower(),
                        chIsComp = item.u_ch_is_comp,
                        chScoreHighest = item.u_ch_score_highest.ConvertToInt(),
                        chTotalTime = item.u_ch_total_time,
                        chTotalTimes = item.u_ch_total_times,
                        classId = item.u_cls_id.ToLower()
                    };
                    // Stored with _count 1 for the same reason as class rows, with ids lowercased.
                    DBUtil.Instance.updateChSchedule(schedule, false);
                }
            }, e => error = e);
            // Runs once the job wait is over, with null or the captured error.
            callback(error);
        }
    }
}
