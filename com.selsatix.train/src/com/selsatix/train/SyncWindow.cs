/*
 * The confirm button shows a wait message for one second and hides it. It then asks MainController
 * to update class progress and, once that reports back, to upload the study log.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class SyncWindow : WindowController
    {
        public static SyncWindow Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            InitWindow();
            var btnConfirm = transform.Find("Content/BtnConfirm").GetComponent<Button>();
            btnConfirm.onClick.AddListener(OnConfirm);
        }


        private void OnConfirm()
        {
            SoundManager.Instance.PlayButton();
            StartCoroutine(OnSync());
        }

        private IEnumerator OnSync()
        {
            Public.Instance.ShowWait("正在同步课程学习进度中, 请稍后...", -1);
            // This is only a fixed pause; the progress requests start after the message is hidden.
            yield return new WaitForSeconds(1.0f);
            Public.Instance.HideWait();
            MainController.UpdateClassProgress(this, () =>
            {
                MainController.UploadClassStudyLog(this);
            });
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
