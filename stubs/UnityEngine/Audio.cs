// Stand-in for Unity's audio (AudioSource, AudioClip, Microphone, UnityEngine.Audio.AudioMixer):
// nothing is heard; a source "plays" for its clip's length in unscaled time, and each clip that
// starts is reported through AudioSource.ClipStarted for the host to print.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }

        /// <summary>Reads a RIFF/WAVE file's header: the length is its data size over its byte rate.</summary>
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            if (bytes == null || bytes.Length < 12 || bytes[0] != 'R' || bytes[8] != 'W') return null;
            int byteRate = 16000, dataSize = 0;
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                if (id == "fmt ")
                {
                    byteRate = BitConverter.ToInt32(bytes, pos + 16);
                }
                else if (id == "data")
                {
                    dataSize = Math.Min(size, bytes.Length - pos - 8);
                }
                pos += 8 + size + (size & 1);
            }
            return new AudioClip { name = name, length = byteRate > 0 ? (float)dataSize / byteRate : 0f };
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Raised with each clip that starts playing; the host prints it.</summary>
        public static event Action<AudioClip> ClipStarted;

        public AudioClip clip;
        public bool loop;

        private bool m_playing;
        private bool m_paused;
        private float m_startedAt;
        private float m_pausedElapsed;

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused || clip == null) return false;
                if (loop) return true;
                return Time.unscaledTime - m_startedAt < clip.length;
            }
        }

        public void Play()
        {
            m_playing = clip != null;
            m_paused = false;
            m_startedAt = Time.unscaledTime;
            if (clip != null) Report(clip);
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            m_paused = true;
            m_pausedElapsed = Time.unscaledTime - m_startedAt;
        }

        public void UnPause()
        {
            if (!m_paused) return;
            m_paused = false;
            m_startedAt = Time.unscaledTime - m_pausedElapsed;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot != null) Report(oneShot);
        }

        private static void Report(AudioClip played)
        {
            Action<AudioClip> handler = ClipStarted;
            if (handler != null) handler(played);
        }
    }

    public static class Microphone
    {
        private static float s_recordingUntil = -1f;

        /// <summary>Records a blank clip of the asked length; IsRecording stays true that long.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            // The loop argument and the device name are ignored here: recording always ends after
            // lengthSec seconds, whereas Unity keeps a looping microphone recording until
            // Microphone.End is called.
            s_recordingUntil = Time.unscaledTime + lengthSec;
            return AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }

        /// <summary>
        /// The device name is ignored, so every device reports the same recording state.
        /// </summary>
        public static bool IsRecording(string deviceName) { return Time.unscaledTime < s_recordingUntil; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            // Any name is stored and true is returned here, whereas Unity returns false for a name
            // that is not an exposed parameter of the mixer.
            m_floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_floats.TryGetValue(name, out value);
        }
    }
}
