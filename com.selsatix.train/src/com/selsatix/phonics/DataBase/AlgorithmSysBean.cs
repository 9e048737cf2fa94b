/*
 * Per-class adaptive-algorithm state. UnityDB maps the setAlgorithmSysBean payload into this type
 * with LitJson, so the public field names are the JSON keys the sender must use.
 */
using System.Collections.Generic;

namespace com.selsatix.phonics.DataBase
{
    //自适应算法课程bean类
	//数据有变化的时候更新
    public class AlgorithmSysBean
    {
        public string id;
        public bool k1;//下段是否容许被获取（表示章节是否获得。0：已获得1：未获得）
        public bool k2;
        public bool k3;
        public bool k4;
        public bool k5;
        public bool k6;
        public bool k7;
        public bool k8;
        public bool k9;
        public int sysClsLockScore = 0;//当前课程解锁所需分值
        public long sysLockTimeClsStudy;//解锁时长（从上次学习时间开始算起
        public int sysClsStudyTimes = 0;//课程被学习的次数
        public double sysCoinX; //难度系数x
        public double sysDifficulty; //当前课程难度
        public double sysKeynote; //本课学习重点，用于平滑难度修正，修正后的学本课学习重点
        public long sysLeaveTime;//离开的时长
        public string sysClsId;
        public int coin;//当前课程所获得的罗点数

        /// <summary>
        /// Each of the first three scores is paired with an upper limit below it, while unLockExp
        /// stands alone; all seven start at 0.
        /// </summary>
        public int timeExp = 0;//每课时长度分值
        public int timesExp = 0;//学习方式分值
        public int scoreExp = 0;//学习掌握程度分值
        public int timeUpper = 0;//时长上限
        public int timesUpper = 0;//学习方式上限
        public int scoreUpper = 0;//学习掌握程度上限
        public int unLockExp = 0;//解锁需要达到的分值

        /// <summary>
        /// Null until assigned; holds this class's chapter beans keyed by string.
        /// </summary>
        public Dictionary<string,AlgorithmChBean> chMap;
    }
}
