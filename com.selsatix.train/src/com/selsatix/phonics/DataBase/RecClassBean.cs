/*
 * One class study session of a user, with start time, end time and study time.
 */
namespace com.selsatix.phonics.DataBase

{
    //课程的记录
    public class RecClassBean
    {
        public string uid;
        public string classId;
        public long clsStartTime;//课程开始时间
        public long clsEndTime;//课程结束时间
        public long clsStudyTime;//课程学习时间
    }
}
