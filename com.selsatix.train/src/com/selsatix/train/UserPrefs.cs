/*
 * Keeps the login session and user settings in PlayerPrefs, and every setter calls
 * PlayerPrefs.Save at once. Most per-user keys contain the current UserId, so UserId decides which
 * stored data those properties read and write, and it must be set before them. The JSON-backed
 * properties deserialize once with LitJson and cache the object in a static field. Their setters
 * write the JSON and replace the cache. SetUser, DeleteUser and ForcedLogout move the whole
 * session between the logged-in and logged-out states.
 */
using LitJson;
using System;
using UnityEngine;

namespace com.selsatix.train
{
    public class UserPrefs
    {
        /// <summary>
        /// Every key starts with this, so Phone is stored under "UserPrefs_phone".
        /// </summary>
        private const string Prefix = "UserPrefs";
        /// <summary>
        /// SetUser compares the stored phone against this value to set IsAppVerify.
        /// </summary>
        public const string VerifyUser = "13912345678";

        /// <summary>
        /// Uses a key without the prefix, stored as 1 or 0, and reads false when unset.
        /// </summary>
        public static bool IsReceiveClientMessage
        {
            get => PlayerPrefs.GetInt("isReceiveClientMessage", 0) == 1;
            set
            {
                PlayerPrefs.SetInt("isReceiveClientMessage", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// A null info is ignored and the stored user stays as it was. UserId is assigned before
        /// UserInfo so that the UserInfo setter writes under the new user's key rather than the
        /// previous one.
        /// </summary>
        public static void SetUser(UserInfo info)
        {
            if (info == null)
            {
                return;
            }

            Phone = info.phone;
            UserId = info.uid.ToString();
            Token = info.token;
            UserInfo = info;

            // Phone is read back through its getter, so a null phone becomes "" here and
            // IsAppVerify ends up false.
            IsAppVerify = Phone.Equals(VerifyUser);
        }

        /// <summary>
        /// The empty values make the setters delete the session keys. The caches are nulled so that
        /// the next get reloads from keys built with an empty UserId. The per-user JSON saved under
        /// the old uid stays in PlayerPrefs. IsVisitor, IsAppVerify and the agreement cache are not
        /// reset.
        /// </summary>
        public static void DeleteUser()
        {
            UserId = null;
            Token = null;
            Phone = null;
            _userInfo = null;
            _levelInfos = null;
            _processInfos = null;
            _paymentsInfo = null;
        }

        /// <summary>
        /// A session counts as present only when both UserId and Token are non-empty; Phone is not
        /// checked.
        /// </summary>
        public static bool HasUser()
        {
            return !Externs.IsEmpty(UserId) && !Externs.IsEmpty(Token);
        }

        /// <summary>
        /// Clears the session first, then loads the Login scene.
        /// </summary>
        public static void ForcedLogout()
        {
            DeleteUser();
            LoadingController.LoadAsync(SceneType.Login);
        }


        /// <summary>
        /// A null or empty value deletes the key instead of storing "", and the getter returns ""
        /// when the key is absent, so callers never get null. UserId and Token follow the same
        /// rule.
        /// </summary>
        public static string Phone
        {
            get => PlayerPrefs.GetString(Prefix + "_phone", "");
            set
            {
                if (Externs.IsEmpty(value))
                {
                    PlayerPrefs.DeleteKey(Prefix + "_phone");
                }
                else
                {
                    PlayerPrefs.SetString(Prefix + "_phone", value);
                }

                PlayerPrefs.Save();
            }
        }
        /// <summary>
        /// Changing this switches every per-user property below to another user's keys.
        /// </summary>
        public static string UserId
        {
            get => PlayerPrefs.GetString(Prefix + "_userid", "");
            set
            {
                if (Externs.IsEmpty(value))
                {
                    PlayerPrefs.DeleteKey(Prefix + "_userid");
                }
                else
                {
                    PlayerPrefs.SetString(Prefix + "_userid", value);
                }

                PlayerPrefs.Save();
            }
        }

        public static string Token
        {
            get => PlayerPrefs.GetString(Prefix + "_token", "");
            set
            {
                if (Externs.IsEmpty(value))
                {
                    PlayerPrefs.DeleteKey(Prefix + "_token");
                }
                else
                {
                    PlayerPrefs.SetString(Prefix + "_token", value);
                }

                PlayerPrefs.Save();
            }
        }

        public static bool IsVisitor
        {
            get => PlayerPrefs.GetInt(Prefix + "_isVisitor", 0) == 1;
            set
            {
                PlayerPrefs.SetInt(Prefix + "_isVisitor", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Reads true until a value has been stored, which SetUser does on each login.
        /// </summary>
        public static bool IsAppVerify
        {
            get => PlayerPrefs.GetInt(Prefix + "_isAppVerify", 1) == 1;
            set
            {
                PlayerPrefs.SetInt(Prefix + "_isAppVerify", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Storage is inverted: true is saved as 0. An absent key defaults to 1 and so reads false.
        /// Example: setting true stores 0, and the getter's 0 == 0 gives true.
        /// </summary>
        public static bool HasAddDeviceCode
        {
            get => PlayerPrefs.GetInt(Prefix + "_hasAddDeviceCode", 1) == 0;
            set
            {
                PlayerPrefs.SetInt(Prefix + "_hasAddDeviceCode", value ? 0 : 1);
                PlayerPrefs.Save();
            }
        }

        // User Info

        private static UserInfo _userInfo = null;
        /// <summary>
        /// Caches for the JSON-backed properties; null means the value has not been loaded yet.
        /// </summary>
        private static LevelInfoResponse.Info[] _levelInfos = null;
        private static StudyProcessResponse.Info[] _processInfos = null;
        private static UserAgreementResponse.Info _userAgreementInfo = null;
        private static PaymentsResponse.Info _paymentsInfo = null;


        /// <summary>
        /// Returns the cache when it is set. Otherwise it parses the stored JSON, or creates an
        /// empty UserInfo when none is stored; that default is cached but not saved. The same
        /// instance is returned each time, so changes made to it stay in memory only until the
        /// property is assigned again.
        /// </summary>
        public static UserInfo UserInfo
        {
            get
            {
                if (_userInfo != null)
                {
                    return _userInfo;
                }

                // With no user logged in, the key becomes "UserPrefs__userInfo" because UserId
                // reads "".
                string json = PlayerPrefs.GetString(Prefix + "_" + UserId + "_userInfo", "");
                _userInfo = Externs.IsEmpty(json) ? new UserInfo() : JsonMapper.ToObject<UserInfo>(json);
                return _userInfo;
            }
            set
            {
                string json = JsonMapper.ToJson(value);
                PlayerPrefs.SetString(Prefix + "_" + UserId + "_userInfo", json);
                PlayerPrefs.Save();
                _userInfo = value;
            }
        }

        /// <summary>
        /// Same cache-then-PlayerPrefs pattern; a missing key yields an empty array, not null.
        /// </summary>
        public static LevelInfoResponse.Info[] LevelInfos
        {
            get
            {
                if (_levelInfos != null)
                {
                    return _levelInfos;
                }

                string json = PlayerPrefs.GetString(Prefix + "_" + UserId + "_levelInfos", "");
                _levelInfos = Externs.IsEmpty(json) ? new LevelInfoResponse.Info[] { } : JsonMapper.ToObject<LevelInfoResponse.Info[]>(json);
                return _levelInfos;
            }
            set
            {
                string json = JsonMapper.ToJson(value);
                PlayerPrefs.SetString(Prefix + "_" + UserId + "_levelInfos", json);
                PlayerPrefs.Save();
                _levelInfos = value;
            }
        }

        /// <summary>
        /// Same pattern as LevelInfos, keyed by the current user.
        /// </summary>
        public static StudyProcessResponse.Info[] ProcessInfos
        {
            get
            {
                if (_processInfos != null)
                {
                    return _processInfos;
                }

                string json = PlayerPrefs.GetString(Prefix + "_" + UserId + "_processInfos", "");
                _processInfos = Externs.IsEmpty(json) ? new StudyProcessResponse.Info[] { } : JsonMapper.ToObject<StudyProcessResponse.Info[]>(json);
                return _processInfos;
            }
            set
            {
                string json = JsonMapper.ToJson(value);
                PlayerPrefs.SetString(Prefix + "_" + UserId + "_processInfos", json);
                PlayerPrefs.Save();
                _processInfos = value;
            }
        }

        /// <summary>
        /// Per-user counter, 0 when unset.
        /// </summary>
        public static int Coin
        {
            get => PlayerPrefs.GetInt(Prefix + "_" + UserId + "_coin", 0);
            set
            {
                PlayerPrefs.SetInt(Prefix + "_" + UserId + "_coin", value);
                PlayerPrefs.Save();
            }
        }
        /// <summary>
        /// Per-user level label, "Lv.1" when unset.
        /// </summary>
        public static string Level
        {
            get => PlayerPrefs.GetString(Prefix + "_" + UserId + "_level", "Lv.1");
            set
            {
                PlayerPrefs.SetString(Prefix + "_" + UserId + "_level", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Per-user int, 0 when unset; ProtectTime below behaves the same way.
        /// </summary>
        public static int PromptTime
        {
            get => PlayerPrefs.GetInt(Prefix + "_" + UserId + "_promptTime", 0);
            set
            {
                PlayerPrefs.SetInt(Prefix + "_" + UserId + "_promptTime", value);
                PlayerPrefs.Save();
            }
        }

        public static int ProtectTime
        {
            get => PlayerPrefs.GetInt(Prefix + "_" + UserId + "_protectTime", 0);
            set
            {
                PlayerPrefs.SetInt(Prefix + "_" + UserId + "_protectTime", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Stored as the enum's int value and defaults to Nt (319). Casting to an enum does not
        /// validate, so any stored int comes back as is.
        /// </summary>
        public static LessonType LessonType
        {
            get => (LessonType)PlayerPrefs.GetInt(Prefix + "_" + UserId + "_LessonType", (int)LessonType.Nt);
            set
            {
                PlayerPrefs.SetInt(Prefix + "_" + UserId + "_LessonType", (int)value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Key has no UserId, so acceptance is shared by all accounts on the device.
        /// </summary>
        public static bool UserAgreement
        {
            get => PlayerPrefs.GetInt(Prefix + "_UserAgreement", 0) == 1;
            set
            {
                PlayerPrefs.SetInt(Prefix + "_UserAgreement", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Falls back in order: stored JSON, then the bundled text asset Json/UserAgreementInfo,
        /// then an empty info with version 0. The key is not per-user.
        /// </summary>
        public static UserAgreementResponse.Info UserAgreementInfo
        {
            get
            {
                if (_userAgreementInfo != null)
                {
                    return _userAgreementInfo;
                }

                string json = PlayerPrefs.GetString(Prefix + "_UserAgreementInfo", "");
                if (Externs.IsEmpty(json))
                {
                    // The as-cast yields null if the resource is missing or is not a TextAsset,
                    // which sends control to the empty default.
                    TextAsset info = Resources.Load("Json/UserAgreementInfo") as TextAsset;
                    if (info == null || Externs.IsEmpty(info.text))
                    {
                        _userAgreementInfo = new UserAgreementResponse.Info { title = "", content = "", version = 0 };
                        return _userAgreementInfo;
                    }

                    json = info.text;
                }

                // JSON taken from the bundled asset is cached only and not written to PlayerPrefs.
                _userAgreementInfo = JsonMapper.ToObject<UserAgreementResponse.Info>(json);
                return _userAgreementInfo;
            }
            set
            {
                string json = JsonMapper.ToJson(value);
                PlayerPrefs.SetString(Prefix + "_UserAgreementInfo", json);
                PlayerPrefs.Save();
                _userAgreementInfo = value;
            }
        }

        /// <summary>
        /// Per-user like UserInfo; a missing key yields a new empty PaymentsResponse.Info.
        /// </summary>
        public static PaymentsResponse.Info PaymentsInfo
        {
            get
            {
                if (_paymentsInfo != null)
                {
                    return _paymentsInfo;
                }

                string json = PlayerPrefs.GetString(Prefix + "_" + UserId + "_paymentsInfo", "");
                _paymentsInfo = Externs.IsEmpty(json) ? new PaymentsResponse.Info() : JsonMapper.ToObject<PaymentsResponse.Info>(json);
                return _paymentsInfo;
            }
            set
            {
                string json = JsonMapper.ToJson(value);
                PlayerPrefs.SetString(Prefix + "_" + UserId + "_paymentsInfo", json);
                PlayerPrefs.Save();
                _paymentsInfo = value;
            }
        }


        /// <summary>
        /// Device-wide setting, 1 when unset.
        /// </summary>
        public static int CheckType
        {
            get => PlayerPrefs.GetInt(Prefix + "_CheckType", 1);
            set
            {
                PlayerPrefs.SetInt(Prefix + "_CheckType", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Device-wide flag, false when unset.
        /// </summary>
        public static bool HasForceLogin
        {
            get => PlayerPrefs.GetInt(Prefix + "_HasForceLogin", 0) == 1;
            set
            {
                PlayerPrefs.SetInt(Prefix + "_HasForceLogin", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Per-user setting, true when unset; IsEnglish below uses the same default.
        /// </summary>
        public static bool Music
        {
            get => PlayerPrefs.GetInt(Prefix + "_" + UserId + "_music", 1) == 1;
            set
            {
                PlayerPrefs.SetInt(Prefix + "_" + UserId + "_music", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public static bool IsEnglish
        {
            get => PlayerPrefs.GetInt(Prefix + "_" + UserId + "_isEnglish", 1) == 1;
            set
            {
                PlayerPrefs.SetInt(Prefix + "_" + UserId + "_isEnglish", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Unlike Phone, an empty value is stored as it is rather than deleting the key.
        /// </summary>
        public static string BuildGuid
        {
            get => PlayerPrefs.GetString(Prefix + "_build_guid", "");
            set
            {
                PlayerPrefs.SetString(Prefix + "_build_guid", value);
                PlayerPrefs.Save();
            }
        }
    }
}
