// Stand-in for the Unity engine (UnityEngine): audio clips and sources. There is no sound device: a clip is its length
// (samples / frequency) and a source "plays" over real time for that long (forever when looping).

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        // Real seconds at which the current clip starts sounding; null when stopped.
        private double? _start;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        private static double Now => System.Diagnostics.Stopwatch.GetTimestamp() / (double)System.Diagnostics.Stopwatch.Frequency;

        /// <summary>True while the clip is sounding: after any PlayDelayed delay, before the clip's end unless looping.</summary>
        public bool isPlaying
        {
            get
            {
                if (_start == null || clip == null || clip.length <= 0f) return false;
                double elapsed = Now - _start.Value;
                return elapsed >= 0 && (loop || elapsed < clip.length);
            }
        }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            _start = clip == null ? (double?)null : Now + System.Math.Max(0f, delay);
        }

        public void Stop() => _start = null;
    }
}
