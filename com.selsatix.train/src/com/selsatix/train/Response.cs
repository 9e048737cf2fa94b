/*
 * Holds the shapes of server replies as plain classes with public fields and no logic. Most reply
 * types derive from Response, so each carries result, description and systemTime, and puts its
 * payload in an info field whose nested classes describe the JSON below it. ClsInfo, ChInfo and
 * UserInfo are payload pieces shared across replies. WechatPayInfoResponse is the one class that
 * neither derives from Response nor nests under info, and the only one marked Serializable.
 */
using System;
using System.Collections.Generic;

namespace com.selsatix.train
{
    #region 基础类.
    /// <summary>
    /// Common header of every server reply. Subclasses add an info payload. Field names match the
    /// JSON keys, so renaming one breaks parsing.
    /// </summary>
    public class Response
    {
        public int result;
        public string description;
        /// <summary>
        /// Stored as long, like every other time field here (upTime, updateTime, createTime). An
        /// int would overflow on values above 2,147,483,647.
        /// </summary>
        public long systemTime;
    }
    #endregion

    #region Category

    // Level List.
    public class LevelInfoResponse : Response
    {
        /// <summary>
        /// Each entry pairs an image URL with a level label kept as text, not a number.
        /// </summary>
        public Info[] info;

        public class Info
        {
            public string imgUrl;
            public string level;
        }
    }

    // findLevels
    public class AppClassInfoResponse : Response
    {
        public Info info;

        public class Info
        {
            /// <summary>
            /// A single Level object, not an array, despite the plural name. The reply must carry
            /// one object under this key for it to fill.
            /// </summary>
            public Level levels;
            public Common[] commonList;
        };
        public class Level
        {
            public string level;
            public int levelNum;
            public long startTime;
            public int type;
            /// <summary>
            /// Each Day is one lesson in the level's schedule, with its position given by day,
            /// week, sortNo and levelNum.
            /// </summary>
            public Day[] dayList;
        };
        public class Day
        {
            public string classCover;
            public string classGameEngineType;
            public int classId;
            public string className;
            public string classResType;
            public string classType;
            public int classVersion;
            /// <summary>
            /// Text here, but FindAllByLevelResponse.Info.clzId is a long, so matching the two
            /// needs a conversion.
            /// </summary>
            public string clzId;
            public bool currentDay;
            public int day;
            public string description;
            public bool exercise;
            public int exerciseStatus;
            public bool expand;
            public bool free;
            public string imgUrl;
            public int isPay;
            public int isUpdate;
            /// <summary>
            /// The name must stay spelled as written, since the field name is the key.
            /// </summary>
            public int lessions;
            public int minSuportVersion;
            public int num;
            public string pkgName;
            public int playType;
            public string resUrl;
            public int sortNo;
            public int state;
            public string title;
            public long updateTime;
            public int levelNum;
            public int week;
        }

        /// <summary>
        /// Has the same course fields as Day but none of its schedule fields (day, week, sortNo,
        /// currentDay, exercise state). The two share no base class, so a field added to one is not
        /// added to the other.
        /// </summary>
        public class Common
        {
            public string classCover;
            public string classGameEngineType;
            public int classId;
            public string className;
            public string classResType;
            public int classVersion;
            public string description;
            public bool free;
            public int isPay;
            public int isUpdate;
            public int lessions;
            public int minSuportVersion;
            public string pkgName;
            public int playType;
            public string resUrl;
            public string title;
            public long updateTime;
        }
    }
    #endregion   
    #region User
    public class UserPeaNumResponse : Response
    {
        public Info info;

        public class Info
        {
            /// <summary>
            /// Only a count is carried. The reply has no other payload field.
            /// </summary>
            public int num;
        }
    }
    #endregion

    #region Progress
    public class FindAllByLevelResponse : Response
    {
        /// <summary>
        /// A jagged array of groups of activities. Each inner array may differ in length.
        /// </summary>
        public Info[][] info;

        public class Info
        {
            public long id;
            public long pid; // 动画Id.
            public long clzId; //班级id.
            public int studyGoalSeq;
            public string studySuggestContent;
            public string studyGoalContent;
            public string studyPointsContent;
            public string studyStageGoalContent;
            /// <summary>
            /// Keep these codes in step with the server. 99 is separate from 2.
            /// </summary>
            public int status; // 活动状态 0: 未完成 1: 完成 2: 正在玩 99: 进行中. 
        }
    }

    public class StudyProcessResponse : Response
	{
        /// <summary>
        /// One entry per record. Each lists its activity counts as type and num pairs in types.
        /// </summary>
        public Info[] info;

		public class Info
		{
            public long upTime;
            public string className;
            public StudyProcessType[] types;
            public int day;
        }

        /// <summary>
        /// Same shape as StudyReportResponse.StudyReportType but a separate class, so values of one
        /// cannot be assigned to the other without copying.
        /// </summary>
        public class StudyProcessType
		{
            public int num;
            public string type;
        }
    }

    public class StudyReportResponse : Response
    {
        public Info[] info;

        public class Info
        {
            public long upTime;
            public StudyReportType[] types;
            /// <summary>
            /// Two counts for the same record. No code here relates studyNum to allNum.
            /// </summary>
            public int studyNum;
            public int day;
            public int allNum;
        }

        public class StudyReportType
        {
            public int num;
            public string type;
        }
    }
    #endregion

    #region  Login

    public class LoginResponse : Response
    {
        public Info info;

        public class Info
        {
            public int uid;
            public string token;
            public string phone;
            /// <summary>
            /// An int flag rather than a bool, so the reply sends a number for it.
            /// </summary>
            public int needComplementInfo;
            //微信登录会返回以下参数
            public UserInfo userInfo;
        }
    }

    public class UserInfoResponse : Response
    {
        /// <summary>
        /// The same UserInfo type that LoginResponse.Info.userInfo uses, so both replies fill
        /// identical fields.
        /// </summary>
        public UserInfo info;
    }

    /// <summary>
    /// Shared by the login reply and the user-info reply. Field names and types must stay as the
    /// server sends them.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// Milliseconds since 1970, the same form CalcBirthday takes.
        /// </summary>
        public long birthday;
        /// <summary>
        /// String and string name the same type, System.String, so the mixed spellings in this
        /// class change nothing.
        /// </summary>
        public String headThumb;
        public String idCard;
        public String openId;
        public int isOnline;
        public int uid;
        public string password;
        public String obj1; //省
        public String obj2; //市
        public String obj3; //区
        public String obj4;
        public String obj5;
        public String obj6;
        public String obj7;
        public string email;
        /// <summary>
        /// Both alias and name carry a nickname comment. They are separate keys and are filled
        /// independently.
        /// </summary>
        public string alias; //昵称
        public int id;
        public String channelId;
        public String deviceType;
        public int kernel;//麒麟包
        public int sex;//性别
        public long updateTime;
        public long createTime;
        public string phone;
        public String thirdPath;
        public String name;//昵称
        public String realName;
        public string verificationCode;
        public string token;
        public int category;//身份
        public int isIos;
        public int status;
    }

    #endregion

    #region Career

    public class ClassProgressResponse : Response
    {
        public Info info;

        public class Info
        {
            public ClsInfo[] cls;
            public ChInfo[] ch;
        }
    }

    /// <summary>
    /// Several values that read as numbers (u_cls_score_avg, the exp fields) are strings, so
    /// arithmetic on them needs parsing first.
    /// </summary>
    public class ClsInfo
    {
        public int uid;
        public String u_cls_id;
        public int u_cls_is_comp;
        /// <summary>
        /// Int64 is the same type as long.
        /// </summary>
        public Int64 u_cls_total_time;
        public int u_cls_total_times;
        public int u_cls_coin_can_get;
        public String u_cls_score_avg;
        public String u_cls_unlock_exp;
        public String u_cls_current_total_exp;
        public String u_cls_medal_exp;
    }

    public class ChInfo
    {
        public int uid;
        public String u_ch_id;
        public int u_ch_is_comp;
        public Int64 u_ch_total_time;
        /// <summary>
        /// The same string field name ClsInfo has. Matching a chapter entry to a class entry means
        /// comparing strings exactly.
        /// </summary>
        public String u_cls_id;
        public int u_ch_total_times;
        public String u_ch_score_highest;
        public int u_ch_coin_can_get;
    }

    #endregion

    #region Public

    public class CheckVersionResponse : Response
    {
        public Info info;

        public class Info
        {
            public int id; 
            public string appName; 
            public string pkgName; 
            /// <summary>
            /// Size in bytes.
            /// </summary>
            public long appSize; /*Byte*/
            /// <summary>
            /// An int version code, compared as a number, unlike the text labels elsewhere in these
            /// replies.
            /// </summary>
            public int appVersion; 
            public string downloadUrl; 
            public string coverUrl;
            public int uploadUser; 
            /// <summary>
            /// For example, 52428800 bytes is 50 MB. A long holds sizes past the 2 GB an int could
            /// reach.
            /// </summary>
            public Int64 updateTime; 
            public int status; 
            public string content;
            /// <summary>
            /// forceUpdate is an int flag, while needUpdate below is a real bool. The two are read
            /// as different JSON types.
            /// </summary>
            public int forceUpdate;
            public int payCloseVersion;
            public int appChannel;
            public string openSubject;
            public long showSubjectTime;
            public string fullUrl;
            public bool needUpdate; //是否需要更新
        }
    }

    public class DictionaryByIdResponse : Response
    {
        public Info info;

        public class Info
        {
            public string dicComment;
            public string dicValue;
        }
    }

    public class CheckModelResponse : Response
    {
        public Info info;
        public class Info
        {
            /// <summary>
            /// A bool here, unlike the int status fields in other replies.
            /// </summary>
            public bool status;
        }
    }

    /// <summary>
    /// The upload fields sit at the top level, not under info as in the other replies.
    /// </summary>
    public class FileUploadResponse : Response
    {
        /***
     {
         "original":"ca09ce0c-58a5-4c13-adeb-bc2c05bf5f11.jpg",
         "state":"SUCCESS"，
         "title":"ff51ed25-cc76-4679-82c4-c931a5c67f37.jpeg"，
         "url":"file/fly_img_c/ff51ed25-cc76-4679-82c4-c931a5c67f37.jpeg"
     }
     */

        public string original;
        /// <summary>
        /// The upload status is text in state, separate from the inherited int result.
        /// </summary>
        public string state;
        public string title;
        /// <summary>
        /// In the sample, url is a path with no scheme or host, and title and original hold
        /// different file names.
        /// </summary>
        public string url;
    }
    
    public class UserAgreementResponse : Response
    {
        public Info info;

        public class Info
        {
            public int id;
            public string title;
            public string content;
            public int version;
            public string platForm;
        }
    }

    public class PaymentsResponse : Response 
    {
        public Info info;

        public class Info 
        {
            public int uid;
            public string className;
            public int classNum;
            /// <summary>
            /// An int flag, matching isPay in AppClassInfoResponse.Day and Common.
            /// </summary>
            public int isPay;
        }
    }

    public class PayResponse : Response
    {
        public Info info;

        public class Info
        {
            /// <summary>
            /// The whole order arrives as one opaque string. No structure is parsed from it here.
            /// </summary>
            public string orderInfo;
        }
    }

    /// <summary>
    /// Does not derive from Response, so this payload has no result, description or systemTime,
    /// only its seven string fields.
    /// </summary>
    [Serializable]
    public class WechatPayInfoResponse
    {
        public string appid;
        /// <summary>
        /// The @ lets the field keep the JSON name "package".
        /// </summary>
        public string @package;
        public string noncestr;
        public string partnerid;
        public string prepayid;
        public string sign;
        /// <summary>
        /// Text rather than a number, so it is passed on as sent with no numeric conversion.
        /// </summary>
        public string timestamp;
    }

    #endregion
}
