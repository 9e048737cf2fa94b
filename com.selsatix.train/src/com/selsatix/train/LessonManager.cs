/*
 * Fills a course-list container with one DayGo per day of a stored level. DayGo objects from
 * earlier refreshes are reused, missing ones are created and extras are destroyed. The count and
 * sibling order then match dayList.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.selsatix.train
{
	/// <summary>
	/// 主屏课程管理
	/// </summary>
	public class LessonManager
	{
		RectTransform _rectTransform; //课程列表默认显示的矩形坐标和大小
		private AppClassInfoResponse.Level _levelInfo;
		private readonly List<DayGo> _dayGoes;

		public LessonManager(RectTransform rectTransform)
		{
			_rectTransform = rectTransform;
			_dayGoes = new List<DayGo>(7);
		}

		/// <summary>
		/// 刷新段
		/// </summary>
		public void RefreshLevel(LessonType lessonType, string level)
		{
			AppClassInfoResponse.Level levelInfo = LessonPrefs.LevelInfo(lessonType, level);
			// When no level or day list is stored, the previous display is left untouched.
			if (levelInfo?.dayList == null) return;
			_levelInfo = levelInfo;

			int i;
			DayGo dayGo;
			AppClassInfoResponse.Day dayInfo;
			for (i = 0; i < _levelInfo.dayList.Length; i++)
			{
				if (i < _dayGoes.Count)
				{
					dayGo = _dayGoes[i];
					// Moving each reused item to the end in loop order rebuilds the sibling order
					// to match dayList.
					dayGo.GameObject.transform.SetAsLastSibling();
				}
				else
				{
					dayGo = DayGo.CreateDay(_rectTransform);
					_dayGoes.Add(dayGo);
				}

				dayInfo = _levelInfo.dayList[i];
				// Each day takes the level's levelNum, and week is fixed to 1 before RefreshDay
				// draws it.
				dayInfo.levelNum = _levelInfo.levelNum;
				dayInfo.week = 1;
				dayGo.RefreshDay(dayInfo);
			}

			int idx = _levelInfo.dayList.Length;
			// idx stays fixed while Remove shrinks the list. With 7 pooled items and 5 days, index
			// 5 is removed twice, destroying two items.
			while (idx < _dayGoes.Count)
			{
				DayGo dayGo1 = _dayGoes[idx];
				_dayGoes.Remove(dayGo1);
				Object.DestroyImmediate(dayGo1.GameObject);
			}
		}
	}
}
