/*
 * Plain record of one coin award: which user, class and chapter, how many coins, and when.
 */
using LitJson;

namespace com.selsatix.phonics.DataBase

{
    //控制课程不会重复得到罗点
    public class ChapterGetCoinBean
    {
        public string uid;
        public string classId;
        public string chId;
        public long getTime;//记录获得时间  long
        public int chCoin;//章节获得罗点数
    }
}
