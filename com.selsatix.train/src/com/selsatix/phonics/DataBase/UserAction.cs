/*
 * Names of the local progress tables and their columns. The top-level constants hold table names,
 * and each nested class lists one table's column names, inheriting _ID and _COUNT from
 * BaseColumns. The string values are the names actually used, so a constant name need not match
 * its value, as with SCHEDULE_CLASS holding update_class.
 */
namespace com.selsatix.phonics.DataBase
{
    public class UserAction
    {
        /// <summary>
        /// Being const, these values are copied at compile time into every place that uses them, so
        /// a change needs all using code rebuilt.
        /// </summary>
        public const string SCHEDULE_CLASS = "update_class";
        public const string REC_CLASS = "rec_class";
        public const string SCHEDULE_CHAPTER = "update_ch";
        public const string REC_CHAPTER = "rec_ch";
        public const string ANALYZE_DATA = "analyze_data";
        public const string BABY_INFO = "baby_info";
        public const string CHAPTER_GET_COIN = "ch_coin";
        public const string REC_WRONG = "rec_wrong";

        /// <summary>
        /// Shares the u_cls_id name with the other class and chapter tables, so one constant value
        /// identifies the class in several tables.
        /// </summary>
        public class ScheduleClassColumns : BaseColumns
        {
            public const string UID = "uid";
            public const string U_CLS_ID = "u_cls_id";
            public const string U_CLS_IS_COMP = "u_cls_is_comp";
            public const string U_CLS_TOTAL_TIME = "u_cls_total_time";
            public const string U_CLS_TOTAL_TIMES = "u_cls_total_times";
            public const string U_CLS_COIN_CAN_GET = "u_cls_coin_can_get";
            public const string U_CLS_SCORE_AVG = "u_cls_score_avg";
            public const string U_CLS_UNLOCK_EXP = "u_cls_unlock_exp";
            public const string U_CLS_CURRENT_TOTAL_EXP = "u_cls_current_total_exp";
            public const string U_CLS_MEDAL_EXP = "u_cls_medal_exp";
            public const string U_CLS_MAX_EXP = "u_cls_max_exp";
        }

        public class RecClassColumns : BaseColumns
        {
            public const string UID = "uid";
            public const string U_CLS_ID = "u_cls_id";
            /// <summary>
            /// Start and end column names are the same strings as in RecChapterColumns.
            /// </summary>
            public const string U_BE_START_TIME = "u_be_start_time";
            public const string U_BE_END_TIME = "u_be_end_time";
            public const string U_CLS_STUDY_TIME = "u_cls_study_time";
        }

        public class ScheduleChapterColumns : BaseColumns
        {
            public const string UID = "uid";
            public const string U_CLS_ID = "u_cls_id";
            /// <summary>
            /// Chapter tables carry both u_cls_id and u_ch_id, so a chapter row also names its
            /// class.
            /// </summary>
            public const string U_CH_ID = "u_ch_id";
            public const string U_CH_IS_COMP = "u_ch_is_comp";
            public const string U_CH_TOTAL_TIME = "u_ch_total_time";
            public const string U_CH_TOTAL_TIMES = "u_ch_total_times";
            public const string U_CH_COIN_CAN_GET = "u_ch_coin_can_get";
            public const string U_CH_SCORE_HIGHEST = "u_ch_score_highest";

        }

        public class RecChapterColumns : BaseColumns
        {
            public const string UID = "uid";
            /// <summary>
            /// play_id appears here and in RecWrongColumns, matching the playId field both record
            /// beans carry.
            /// </summary>
            public const string PLAY_ID = "play_id";
            public const string U_CLS_ID = "u_cls_id";
            public const string U_CH_ID = "u_ch_id";
            public const string U_BE_START_TIME = "u_be_start_time";
            public const string U_BE_END_TIME = "u_be_end_time";
            public const string U_BE_CH_IS_EXIST = "u_be_ch_is_exist";
            public const string U_CH_SCORE = "u_ch_score";
            public const string U_CH_WRONG_TIMES = "u_ch_wrong_times";
            public const string U_CH_COIN = "u_ch_coin";
        }

        public class ChapterGetCoinColumns : BaseColumns
        {
            public const string UID = "uid";
            public const string U_CLS_ID = "u_cls_id";
            public const string U_CH_ID = "u_ch_id";
            public const string U_TIME = "u_time";
            public const string U_CH_COIN = "u_ch_coin";
        }

        public class RecWrongColumns : BaseColumns
        {
            public const string UID = "uid";
            public const string PLAY_ID = "play_id";
            public const string U_CLS_ID = "u_cls_id";
            public const string U_CH_ID = "u_ch_id";
            public const string STUDY_ID = "study_id";
            /// <summary>
            /// The values say study, not ch: u_study_wrong_times and u_study_wrong_time, per
            /// knowledge point named by study_id, although the constant names keep CH.
            /// </summary>
            public const string U_CH_WRONG_TIMES = "u_study_wrong_times";
            public const string U_CH_WRONG_TIME = "u_study_wrong_time";
        }

        /// <summary>
        /// Per-user profile columns; coin_total is the only coin column in this table.
        /// </summary>
        public class BabyInfoColumns:BaseColumns
        {
            public const string UID = "uid";
            public const string NAME = "name";
            public const string NICKNAME = "nickname";
            public const string SEX = "sex";
            public const string PORTRAIT = "portrait";
            public const string BIRTHDAY = "birthday";
            public const string COIN_TOTAL = "coin_total";
        }

        /// <summary>
        /// Click analytics columns: the clicked id, a click count, and start and end times.
        /// </summary>
        public class AnalyzeDataColumns:BaseColumns
        {
            public const string UID = "uid";
            public const string U_BE_CLICK_ID = "u_be_click_id";
            public const string U_BE_CLICK_TIMES = "u_be_click_times";
            public const string U_BE_CLICK_START_TIME = "u_be_click_start_time";
            public const string U_BE_CLICK_END_TIME = "u_be_click_end_time";
        }
    }
}
