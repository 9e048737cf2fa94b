/*
 * Turns study records into chapter conquest, course unlock, leaf score and coin results from
 * per-course parameter sets. setAlgorithmSysBean stores each set by sysClsId and makes it the
 * current one. The chapter and course checks look up the record's classId and fall back to the
 * current set, while getCoinNum reads only the current set. Until a set is stored, the current
 * set's chapter map is empty, so chapter checks and getCoinNum return 0.
 */
using System;
using System.Collections.Generic;

namespace com.selsatix.phonics.DataBase
{
    //自适应算法：章节攻克、课程解锁、小叶子分数、罗点数
    public class AlgorithmOfPraise
    {
        private readonly Dictionary<string, AlgorithmSysBean> _sysBeans = new Dictionary<string, AlgorithmSysBean>(StringComparer.OrdinalIgnoreCase);
        private AlgorithmSysBean _sysBean = new AlgorithmSysBean { chMap = new Dictionary<string, AlgorithmChBean>() };

        /// <summary>
        /// 保存课程的算法参数（按 sysClsId），并设为当前课程；章节 id 不区分大小写
        /// </summary>
        public void setAlgorithmSysBean(AlgorithmSysBean algorithmSysBean)
        {
            // This changes the caller's bean: chMap becomes a case-insensitive copy, and two
            // chapter ids that differ only by case make the copy throw ArgumentException.
            algorithmSysBean.chMap = algorithmSysBean.chMap == null
                ? new Dictionary<string, AlgorithmChBean>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, AlgorithmChBean>(algorithmSysBean.chMap, StringComparer.OrdinalIgnoreCase);
            // A null sysClsId is stored under the empty key, so getAlgorithmSysBean("") finds that
            // set but getAlgorithmSysBean(null) does not; a later set with the same id replaces
            // the earlier one.
            _sysBeans[algorithmSysBean.sysClsId ?? string.Empty] = algorithmSysBean;
            _sysBean = algorithmSysBean;
        }

        /// <summary>
        /// 当前课程的算法参数（未设置时为空参数）
        /// </summary>
        public AlgorithmSysBean getAlgorithmSysBean()
        {
            return _sysBean;
        }

        /// <summary>
        /// 指定课程的算法参数，未设置过为 null
        /// </summary>
        public AlgorithmSysBean getAlgorithmSysBean(string classId)
        {
            AlgorithmSysBean sysBean;
            return classId != null && _sysBeans.TryGetValue(classId, out sysBean) ? sysBean : null;
        }

        /// <summary>
        /// 章节是否攻克：学过且最高分达到章节解锁分为 1，否则 0
        /// </summary>
        public int getChapterComp(ScheduleChapterBean scheduleChapter)
        {
            AlgorithmChBean chBean;
            // A chapter never studied, without an id, or missing from the parameters counts as not
            // conquered. For example, a highest score of 80 against a lock score of 80 gives 1.
            if (scheduleChapter.chTotalTimes <= 0 || scheduleChapter.chId == null
                || !SysBeanOf(scheduleChapter.classId).chMap.TryGetValue(scheduleChapter.chId, out chBean)) return 0;
            return scheduleChapter.chScoreHighest >= chBean.sysChLockScore ? 1 : 0;
        }

        /// <summary>
        /// 课程是否解锁：学过且小叶子分数达到解锁分数为 1，否则 0
        /// </summary>
        public int getClassLock(ScheduleClassBean scheduleClass)
        {
            if (scheduleClass.clsTotalTimes <= 0) return 0;
            return getCurrentTotalExp(scheduleClass) >= getUnLockExp(scheduleClass) ? 1 : 0;
        }

        /// <summary>
        /// 章节学过 times 次后再学能得的罗点：难度罗点 × 难度参数（难度 × 系数x ÷ (times+1)，限在上下限之间），四舍五入
        /// </summary>
        public int getCoinNum(int times, string chId)
        {
            AlgorithmChBean chBean;
            if (chId == null || !_sysBean.chMap.TryGetValue(chId, out chBean)) return 0;
            // A negative times counts as 0, so the divisor is at least 1. For example, difficulty
            // 2, sysCoinX 3 and times 1 give 6 / 2 = 3.
            var rate = chBean.sysChDifficulty * _sysBean.sysCoinX / (Math.Max(times, 0) + 1);
            // The rate is clamped into [sysChMinCoin, sysChMaxCoin]. With bounds 1 and 2, the 3
            // above becomes 2, and 5 difficulty coins then give 10.
            rate = Math.Max(chBean.sysChMinCoin, Math.Min(chBean.sysChMaxCoin, rate));
            return (int) Math.Round(chBean.sysChDifficultyCoin * rate, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 解锁需达到的小叶子分数：课程的解锁分值，不超过三项分值之和
        /// </summary>
        public int getUnLockExp(ScheduleClassBean scheduleClass)
        {
            var sysBean = SysBeanOf(scheduleClass.classId);
            return Math.Min(sysBean.unLockExp, sysBean.timeExp + sysBean.timesExp + sysBean.scoreExp);
        }

        /// <summary>
        /// 小叶子分数：总时长、复习次数、平均成绩各按上限折算成各自分值（到上限得满分），再相加
        /// </summary>
        public int getCurrentTotalExp(ScheduleClassBean scheduleClass)
        {
            var sysBean = SysBeanOf(scheduleClass.classId);
            // For example, timeExp 30, time 90 and upper 60 give 30; timesExp 20, times 3 and
            // upper 10 give 6; scoreExp 50, average 70 and upper 100 give 35; the total is 71.
            return Part(sysBean.timeExp, scheduleClass.clsTotalTime, sysBean.timeUpper)
                   + Part(sysBean.timesExp, scheduleClass.clsTotalTimes, sysBean.timesUpper)
                   + Part(sysBean.scoreExp, scheduleClass.clsScoreAvg, sysBean.scoreUpper);
        }

        //课程的参数：设置过该课程用该课程的，否则用当前课程的
        private AlgorithmSysBean SysBeanOf(string classId)
        {
            return getAlgorithmSysBean(classId) ?? _sysBean;
        }

        //一项分值：exp × min(value, upper) / upper，向下取整；上限不大于 0 时为 0
        private static int Part(int exp, long value, int upper)
        {
            if (upper <= 0 || value <= 0) return 0;
            return (int) (exp * Math.Min(value, upper) / upper);
        }
    }
}
