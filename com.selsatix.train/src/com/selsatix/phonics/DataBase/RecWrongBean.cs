/*
 * Error count of one knowledge point in a chapter play, tagged with user, class, chapter and time.
 */
namespace com.selsatix.phonics.DataBase
{
    //知识点的错误记录
    public class RecWrongBean
    {
        public string uid;
        public string playId;
        public string classId;
        public string chId;
        public string studyId;//知识点类型
        public int chWrongTimes;//知识点错误次数
        public long wrongTime; //对应知识点错误时间    
    }
}
