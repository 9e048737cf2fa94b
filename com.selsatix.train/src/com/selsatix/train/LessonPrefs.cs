/*
 * Stores lesson data per device in PlayerPrefs under keys prefixed with "LessonPrefs". Level and
 * common info are kept per user id and mirrored in static caches, so reads only fall back to
 * PlayerPrefs on a cache miss. Downloaded lesson versions and package names are stored per class
 * id without a user id, together with a comma-separated list of every class id given a version.
 * GetRecords walks that list to report what is stored locally.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace com.selsatix.train {
    /// <summary>
    /// 课程本地数据保存
    /// </summary>
    public class LessonPrefs {
        private const string Prefix = "LessonPrefs";
        /// <summary>
        /// Cache keyed by user id, lesson type and level, the same key PlayerPrefs uses without the
        /// prefix.
        /// </summary>
        private static readonly Dictionary<string, AppClassInfoResponse.Level> LevelInfos =
            new Dictionary<string, AppClassInfoResponse.Level>(13);
        private static AppClassInfoResponse.Common _commonInfo;
        private static string _commonInfoUserId;
        /// <summary>
        /// Saves the level info and the first common entry whose engine type is "U3D"; any later
        /// U3D entries are skipped because of the break.
        /// </summary>
        public static void AddAppClassInfo(LessonType lessonType, AppClassInfoResponse.Info info) {
            if (info.levels != null) {
                string key = $"{UserPrefs.UserId}_LevelInfo_{lessonType}_{info.levels.level}";
                string json = JsonMapper.ToJson(info.levels);
                PlayerPrefs.SetString($"{Prefix}_{key}", json);
                PlayerPrefs.Save();
                LevelInfos[key] = info.levels;
            }

            if (info.commonList != null) {
                foreach (var common in info.commonList) {
                    if (common.classGameEngineType.Equals("U3D")) {
                        string json = JsonMapper.ToJson(common);
                        PlayerPrefs.SetString($"{Prefix}_{UserPrefs.UserId}_CommonInfo_U3D", json);
                        PlayerPrefs.Save();
                        _commonInfo = common;
                        _commonInfoUserId = UserPrefs.UserId;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached level, otherwise parses it from PlayerPrefs and caches it; null means
        /// nothing was saved for this user, type and level.
        /// </summary>
        public static AppClassInfoResponse.Level LevelInfo(LessonType lessonType, string level) {
            string key = $"{UserPrefs.UserId}_LevelInfo_{lessonType}_{level}";
            if (LevelInfos.ContainsKey(key)) {
                return LevelInfos[key];
            }
            string json = PlayerPrefs.GetString($"{Prefix}_{key}", "");
            if (Externs.IsEmpty(json)) {
                return null;
            } else {
                var value = JsonMapper.ToObject<AppClassInfoResponse.Level>(json);
                LevelInfos[key] = value;
                return value;
            }
        }

        public static AppClassInfoResponse.Common CommonInfo {
            get {
                // The cache is used only when it was filled for the current user, so switching
                // accounts forces a reload.
                if (_commonInfo != null && _commonInfoUserId == UserPrefs.UserId) {
                    return _commonInfo;
                }
                string json = PlayerPrefs.GetString($"{Prefix}_{UserPrefs.UserId}_CommonInfo_U3D", "");
                if (Externs.IsEmpty(json)) {
                    return null;
                }
                _commonInfo = JsonMapper.ToObject<AppClassInfoResponse.Common>(json);
                _commonInfoUserId = UserPrefs.UserId;
                return _commonInfo;
            }
            set {
                var json = JsonMapper.ToJson(value);
                PlayerPrefs.SetString($"{Prefix}_{UserPrefs.UserId}_CommonInfo_U3D", json);
                PlayerPrefs.Save();
                _commonInfo = value;
                _commonInfoUserId = UserPrefs.UserId;
            }
        }

        public static int GetVersion(string classId) {
            return PlayerPrefs.GetInt($"{Prefix}_{classId}_version", -1);
        }

        private static string GetPkgName(string classId) {
            return PlayerPrefs.GetString($"{Prefix}_{classId}_pkgName", "");
        }

        /// <summary>
        /// The id list always starts with "common"; for example, adding "a" then "b" gives
        /// "common,a,b", and setting "a" again does not duplicate it.
        /// </summary>
        public static void SetVersion(string classId, string pkgName, int version) {
            PlayerPrefs.SetString($"{Prefix}_{classId}_pkgName", pkgName);
            PlayerPrefs.SetInt($"{Prefix}_{classId}_version", version);

            var key = $"{Prefix}_classIds";
            var ids = PlayerPrefs.GetString(key, "");
            if (Externs.IsEmpty(ids)) {
                ids = "common";
                PlayerPrefs.SetString(key, "common");
            }
            if (System.Array.IndexOf(ids.Split(','), classId) < 0) {
                PlayerPrefs.SetString(key, ids + "," + classId);
            }
            PlayerPrefs.Save();
        }

        public static void DeleteVersion(string classId) {
            PlayerPrefs.DeleteKey($"{Prefix}_{classId}_version");
            var key = $"{Prefix}_classIds";
            var ids = PlayerPrefs.GetString(key, "common");
            // A trailing comma is added so the last id also matches the ",id," pattern; for
            // example, deleting "a" from "common,a,b" gives "common,b,", which trims to
            // "common,b". The first entry has no leading comma, so it is never matched.
            ids = (ids + ",").Replace("," + classId + ",", ",").TrimEnd(',');
            PlayerPrefs.SetString(key, ids);
            PlayerPrefs.Save();
        }

        public class Record {
            public string classId;
            public string classPkgName;
            public int classVersion;
        }

        public static Record[] GetRecords() {
            // A missing list reads as an empty string, which splits into a single empty item; that
            // case returns an empty array.
            var ids = PlayerPrefs.GetString($"{Prefix}_classIds").Split(new[] { "," }, System.StringSplitOptions.None);
            if (ids.Length == 1 && Externs.IsEmpty(ids[0])) {
                return new Record[0];
            }
            var records = new Record[ids.Length];
            for (int i = 0; i < ids.Length; i++) {
                records[i] = GetRecord(ids[i]);
            }
            return records;
        }

        private static Record GetRecord(string classId) {
            var pkgName = GetPkgName(classId);
            var version = GetVersion(classId);
            return new Record {
                classId = classId,
                classPkgName = pkgName,
                classVersion = version
            };
        }
    }
}
