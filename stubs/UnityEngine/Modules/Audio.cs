// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio): written for this project, only the members its scripts call.
// No sound device: nothing is heard. A source keeps its playback position on the game clock (Time.time).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        int samples, frequency;

        // Seconds: sample frames over frequency.
        public float length => frequency > 0 ? (float)samples / frequency : 0;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt, startOffset, seek;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Playback position in seconds; setting it seeks (before Play: where Play starts).
        public float time
        {
            get
            {
                if (!isPlaying || clip == null) return seek;
                float t = startOffset + (Time.time - startedAt) * pitch;
                return loop && clip.length > 0 ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set
            {
                seek = value;
                if (playing) { startOffset = value; startedAt = Time.time; }
            }
        }

        // True from Play until the clip's end (always, when looping) or Stop.
        public bool isPlaying
        {
            get
            {
                if (playing && !loop && (clip == null || startOffset + (Time.time - startedAt) * pitch >= clip.length))
                {
                    playing = false;
                    seek = 0;
                }
                return playing;
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            startOffset = seek;
            seek = 0;
            startedAt = Time.time;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            seek = 0;
        }

        // A source stops when disabled or its object deactivated (the player loop sends this).
        void OnDisable() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        internal string path;
    }

    // A mixer asset. The host builds it: `new AudioMixer()` has the "Master" group, AddGroup("Master/SFX")
    // adds groups by path, ExposeParameter(name, value) makes a parameter the scripts can get and set.
    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public AudioMixer() { AddGroup("Master"); }

        public AudioMixerGroup AddGroup(string path)
        {
            var group = new AudioMixerGroup { name = path.Substring(path.LastIndexOf('/') + 1), path = path, audioMixer = this };
            groups.Add(group);
            return group;
        }

        public void ExposeParameter(string name, float value) => exposed[name] = value;

        // Groups whose path from the master group contains subPath.
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            groups.FindAll(g => g.path.Contains(subPath)).ToArray();

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);

        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }
    }
}
