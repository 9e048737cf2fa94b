/*
 * Pull-to-refresh ScrollRect. A drag that starts with content y below 300 and pulls it below -240
 * arms a refresh, shown by fading in and rotating the icon. Releasing while armed raises
 * RefreshEvent.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class RefreshScrollRect : ScrollRect
    {
        public Image icon;
        
        private const float MinDistance = -240f;
        
        private bool _isRef;
        private bool _isDrag;
        private bool _isShow;
        
        public event Action RefreshEvent;
        
        #region 自定义方法

        /// <summary>
        /// With fast set, tweens are killed and the end state applied at once. Otherwise a
        /// 0.2-second fade and rotation start only when the shown state changes, so scroll events
        /// arriving every frame do not restart them.
        /// </summary>
        private void ShowRefreshIcon(bool isShow, bool fast = false)
        {
            if (icon == null)
            {
                return;
            }

            if (fast)
            {
                icon.DOKill();
                icon.transform.DOKill();
                icon.SetAlpha(isShow ? 1 : 0);
                icon.transform.localEulerAngles = isShow ? Vector3.forward * 180 : Vector3.zero;
            }
            else
            {
                if (_isShow == isShow) return;
                icon.DOKill();
                icon.transform.DOKill();
                icon.DOFade(isShow ? 1 : 0, 0.2f);
                icon.transform.DOLocalRotate(isShow ? Vector3.forward * 180 : Vector3.zero, 0.2f);
            }

            _isShow = isShow;
        }

        #endregion

        #region 重写事件方法

        protected override void Awake()
        {
            base.Awake();
            ShowRefreshIcon(false, true);
            onValueChanged.AddListener(ScrollValueChanged);
        }

        /// <summary>
        /// Scroll changes outside a counted drag, such as elastic movement after release, are
        /// ignored.
        /// </summary>
        private void ScrollValueChanged(Vector2 vector)
        {
            if (!_isDrag)
                return;

            if (MinDistance > content.anchoredPosition.y)
            {
                _isRef = true;
                ShowRefreshIcon(true, false);
            }
            else
            {
                _isRef = false;
                ShowRefreshIcon(false, false);
            }
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            _isDrag = content.anchoredPosition.y < 300;
        }

        /// <summary>
        /// Flags are reset after the event so the next drag starts unarmed.
        /// </summary>
        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            ShowRefreshIcon(false, false);
            if (_isRef)
            {
                RefreshEvent?.Invoke();
            }

            _isRef = false;
            _isDrag = false;
        }

        #endregion
    }
}
