namespace com.selsatix.phonics.DataBase
{
    //  课程进度列表
    public class ScheduleClassBean
    {
        public string uid;
        public string classId;
        /// <summary>
        /// This is an int flag, not a bool. It matches the u_cls_is_comp column.
        /// </summary>
        public int clsIsComp;//课程是否攻克
        public long clsTotalTime;//当前课程总时长
        public int clsTotalTimes;//当前课复习次数为成功结束一次
        public int clsScoreAvg;//每次复习平均成绩
        public int clsUnlockExp;//解锁需达到的分数
        public int clsCurrentTotalExp;//小叶子动态分数
        public int clsMedalExp;//当前课程总分
        /// <summary>
        /// The column names in ScheduleClassColumns do not spell out these field names, so each
        /// pairing is done by hand.
        /// </summary>
        public int clsTotalExp;//动态分数上限点
        public int clsCanGetCoin;//每课程能获取的罗点
    }
}
