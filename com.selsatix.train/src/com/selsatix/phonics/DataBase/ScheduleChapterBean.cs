/*
 * Running progress of one chapter for one user: completion flag, total time, review count, coin
 * allowance and best score.
 */
namespace com.selsatix.phonics.DataBase
{

    //章节进度列表
    public class ScheduleChapterBean
    {
        public string uid;
        public string classId;
        public string chId;
        public int chIsComp;//章节是否攻克
        public long chTotalTime;//单章学习总时长
        public int chTotalTimes;//章节复习总次数
        public int chCanGetCoin;//每章节能获得的罗点
        public int chScoreHighest;//章节最高分
    }
}
