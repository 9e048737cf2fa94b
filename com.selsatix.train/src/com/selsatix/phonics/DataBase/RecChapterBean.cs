/*
 * One chapter play record: user, class, chapter and play id, start and end times, existence flag,
 * score, error count and coin parameter.
 */
using LitJson;
namespace com.selsatix.phonics.DataBase

{
    //章节的记录
    public class RecChapterBean
    {
        public string uid;
        public string clsId;
        public string chId;
        public string playId;
        public long chStartTime;//章节的开始的时间
        public long chEndTime;//章节的结束时间
        public int chIsExist;//章节是否存cun
        public int chScore;//章节得分
        public int chWrongTimes;//章节错误次数
        public int chCoin;//罗点随难度变化参数
    }
}
