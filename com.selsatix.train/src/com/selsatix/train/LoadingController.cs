/*
 * Runs scene changes through a "Loading" scene that shows progress on a slider. LoadAsync saves
 * the target in a static field and hides popups and sound before switching. When the Loading scene
 * starts, this controller loads the target asynchronously with activation held back until the
 * slider has filled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

namespace com.selsatix.train {
    /// <summary>
    /// 加载场景
    /// </summary>
    public class LoadingController : MonoBehaviour {

        /// <summary>
        /// Static so the value set in LoadAsync outlives the scene change and is read in Load.
        /// </summary>
        private static SceneType _sceneType;

        public Slider slider;
        private AsyncOperation _async;

        private void Awake() {
            GameUtils.ChangeScreenOrientation(true);
        }

        // Use this for initialization
        private void Start() {
            StartCoroutine(Load());
        }

        public static void LoadAsync(SceneType sceneType) {
            Public.Instance.TeacherPopInstance.HideTeacherPop();
            Public.Instance.HideWindow();
            Public.Instance.HideWait();
            SoundManager.Instance.StopAllSound();
            SoundManager.Instance.StopBgm();
            _sceneType = sceneType;
            SceneManager.LoadScene("Loading");
        }

        private IEnumerator Load() {
            _async = SceneManager.LoadSceneAsync(_sceneType.ToString());
            _async.allowSceneActivation = false;
            yield return UpdateSlider();
            yield return _async;
        }

        private IEnumerator UpdateSlider() {
            // 先移动滚动条
            slider.value = 0f;
            do {
                yield return null;
                // While activation is held back, progress stops at 0.9, so it is divided by 0.9 to
                // reach 1; at 0.02 per frame a full bar takes at least 50 frames.
                slider.value = Mathf.MoveTowards(slider.value, _async.progress / 0.9f, 0.02f);
            } while (slider.value < 0.999f);
            yield return null;
            slider.value = 1f;
            // Activation is allowed only after the bar is full, and Load then waits for the
            // operation to finish.
            _async.allowSceneActivation = true;
        }
    }
}
