/*
 * Plain per-chapter record of adaptive-algorithm parameters, with public fields only;
 * AlgorithmSysBean.chMap holds these under string keys, and the explicit counters start at 0.
 */
namespace com.selsatix.phonics.DataBase
{
    //自适应算法章节bean类
	//数据有变化的时候更新
    public class AlgorithmChBean
    {
        public long sysLockTimeChStudy;//解锁时长（从上次学习时间开始算起）
        public int sysChLockScore = 0;//当前章节解锁需要提高的评分
        public int sysChStudyTimes = 0;//章节被学习的次数
        public double sysChDifficulty;//章节难度
        public string sysChId;
        public string sysClsId;
        public int sysChDifficultyCoin = 0;//难度获得罗点数
        public double sysChMinCoin;//罗点随难度变化参数下限
        public double sysChMaxCoin;//罗点随难度变化参数上限

        public string id;
    }
}
