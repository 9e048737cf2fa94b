/*
 * Keeps one audio object alive across scenes that plays button clicks, background music and other
 * sounds. Music and button clicks each use their own AudioSource. PlaySound takes any idle source
 * from a pool that grows on demand and never shrinks. Whether music plays is loaded from
 * UserPrefs.Music and saved back to it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace com.selsatix.train
{
    /// <summary>
    /// 声音管理；Button音色和可循环背景音乐。
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        public static SoundManager Instance; // 单例

        // Button音色
        private AudioSource _bgmAudio, _buttonAudio;

        private List<AudioSource> _audios; // 声音列表

        private bool _musicEnable;

        /// <summary>
        /// 背景音乐
        /// </summary>
        public bool MusicEnable
        {
            get { return _musicEnable; }
            set
            {
                _musicEnable = value;
                UserPrefs.Music = value;
                // Turning music off stops a playing track; turning it on does not restart it, and
                // a later PlayBgm call has to do that.
                if (value == false && _bgmAudio.isPlaying)
                {
                    StopBgm();
                }
            }
        }

        // Button音色
        public AudioClip buttonClip;

        /// <summary>
        /// 课时区锁定提示音
        /// </summary>
        public AudioClip lockedClipGt;

        /// <summary>
        /// 课时区锁定提示音
        /// </summary>
        public AudioClip lockedClipZh;

        /// <summary>
        /// 课时区未付费提示音
        /// </summary>
        public AudioClip unPayClipGt;

        /// <summary>
        /// 课时区未付费提示音
        /// </summary>
        public AudioClip unPayClipZh;

        #region 方法

        private void Awake()
        {
            // A second instance destroys its own object, so the first one remains the single
            // instance.
            if (Instance)
            {
                DestroyImmediate(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            _audios = new List<AudioSource>(10);

            _bgmAudio = gameObject.AddComponent<AudioSource>();
            _buttonAudio = gameObject.AddComponent<AudioSource>();

            _musicEnable = UserPrefs.Music;
        }

        /// <summary>
        /// Button声音
        /// </summary>
        /// <returns>音乐源</returns>
        public AudioSource PlayButton()
        {
            _buttonAudio.clip = buttonClip;
            _buttonAudio.Play();
            return _buttonAudio;
        }

        /// <summary>
        /// 背景音乐
        /// </summary>
        /// <param name="bgmClip">背景clip</param>
        /// <param name="volume">音量</param>
        /// <param name="delay">延迟时间</param>
        /// <param name="fade">淡入淡出时间（&lt;=0时不会有淡化效果）</param>
        /// <param name="loop">循环</param>
        /// <returns>音乐源</returns>
        public AudioSource PlayBgm(AudioClip bgmClip = null, float volume = 0.5f, float delay = -1.0f,
            float fade = -1.0f, bool loop = true)
        {
            // Nothing plays while music is off. DOKill(true) completes any running fade first. A
            // null clip replays the previous clip, and with no clip set the method returns without
            // playing.
            if (!_musicEnable || _bgmAudio == null) return _bgmAudio;

            _bgmAudio.DOKill(true);

            if (bgmClip != null)
                _bgmAudio.clip = bgmClip;
            else if (_bgmAudio.clip == null)
                return _bgmAudio;

            // With a fade, the volume starts at 0 and tweens up: fade 2 with volume 0.5 rises from
            // 0 to 0.5 over 2 seconds.
            _bgmAudio.volume = fade > 0.0f ? 0.0f : volume;
            _bgmAudio.loop = loop;

            if (delay <= 0.0f)
                _bgmAudio.Play();
            else
                _bgmAudio.PlayDelayed(delay);

            if (fade > 0.0f) _bgmAudio.DOFade(volume, fade);

            return _bgmAudio;
        }

        /// <summary>
        /// 停止背景音乐
        /// </summary>
        /// <param name="fade">淡入淡出时间（&lt;=0时不会有淡化效果）</param>
        public void StopBgm(float fade = -1.0f)
        {
            if (_bgmAudio == null) return;

            // A pending tween is completed before the playing check. A faded stop tweens the
            // volume to 0 and stops when done, leaving the volume at 0 until PlayBgm sets it
            // again.
            _bgmAudio.DOKill(true);
            if (!_bgmAudio.isPlaying) return;

            if (fade > 0.0f) _bgmAudio.DOFade(0.0f, fade).OnComplete(() => { _bgmAudio.Stop(); });
            else _bgmAudio.Stop();
        }

        public AudioSource PlaySound(AudioClip clip, bool loop)
        {
            return PlaySound(clip, 1.0f, -1.0f, loop);
        }

        /// <summary>
        /// 播放声音
        /// </summary>
        /// <param name="clip">声音</param>
        /// <param name="volume">音量</param>
        /// <param name="delay">延迟时间（-1表示无）</param>
        /// <param name="loop">是否循环</param>
        /// <returns>声音源</returns>
        public AudioSource PlaySound(AudioClip clip, float volume = 1.0f, float delay = -1.0f, bool loop = false)
        {
            // A missing clip only logs a warning; a source is still taken and played.
            if (!clip) Debug.LogWarning("播放声音失败：clip不能为空");

            var audio = SelectAudio();

            audio.clip = clip;
            audio.volume = volume;
            audio.loop = loop;

            if (delay <= 0.0f)
                audio.Play();
            else
                audio.PlayDelayed(delay);

            return audio;
        }

        /// <summary>
        /// 停止所有音效
        /// </summary>
        public void StopAllSound()
        {
            // Only pooled sources are stopped; the music and button sources are left alone.
            foreach (var audio in _audios)
            {
                if (audio.isPlaying) audio.Stop();
            }
        }

        /// <summary>
        /// 选择可用AudioSource
        /// </summary>
        /// <returns>AudioSource</returns>
        private AudioSource SelectAudio()
        {
            // Returns the first pooled source that is not playing; if all are busy, a new one is
            // added to the object and to the pool.
            foreach (var audio in _audios)
            {
                if (!audio.isPlaying) return audio;
            }

            var newAudio = gameObject.AddComponent<AudioSource>();
            _audios.Add(newAudio);
            return newAudio;
        }

        #endregion
    }
}
