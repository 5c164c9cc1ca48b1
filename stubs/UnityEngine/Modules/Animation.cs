// Stand-in for Unity's animation (UnityEngine): written for this project, only the members its scripts call.
// Clips carry no curves here: a clip is a length in seconds and the events along it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
    }

    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        // Seconds; Unity derives it from the curves, here the host sets it.
        public float length { get; set; }
        public void AddEvent(AnimationEvent evt) => eventList.Add(evt);
    }

    // Plays one clip at a time on scaled time while active and enabled, firing the clip's events
    // on this GameObject's MonoBehaviours as their times pass. CrossFade switches clips at once.
    public class Animation : Behaviour
    {
        static readonly List<Animation> playing = new List<Animation>();
        [SerializeField] List<AnimationClip> clips = new List<AnimationClip>();   // serialized: kept by Instantiate
        [SerializeField] List<string> clipNames = new List<string>();
        AnimationClip current;
        float time, firedUpTo;

        public bool isPlaying => current != null;

        public void AddClip(AnimationClip clip, string newName)
        {
            clips.Add(clip);
            clipNames.Add(newName);
        }

        public bool Play(string animation)
        {
            int index = clipNames.LastIndexOf(animation);
            var clip = index < 0 ? null : clips[index];
            if (clip == null)
            {
                Debug.LogWarning($"The animation state {animation} could not be played because it couldn't be found!");
                return false;
            }
            current = clip;
            time = 0;
            firedUpTo = float.NegativeInfinity;
            if (!playing.Contains(this))
                playing.Add(this);
            return true;
        }

        public void CrossFade(string animation) => Play(animation);

        // Each frame, before Update (Unity samples animations after Update; a frame's order is all that differs).
        internal static void Install()
        {
            PlayerLoop.fixedUpdate += AdvanceAll;
            PlayerLoop.onReset += playing.Clear;
        }

        // Advances every playing Animation by Time.deltaTime.
        static void AdvanceAll()
        {
            foreach (var anim in playing.ToArray())
            {
                if (!anim || anim.current == null) { playing.Remove(anim); continue; }
                if (anim.isActiveAndEnabled)
                    anim.Advance(Time.deltaTime);
            }
        }

        void Advance(float dt)
        {
            var clip = current;
            time = Mathf.Min(time + dt, clip.length);
            foreach (var evt in clip.eventList.ToArray())
                if (evt.time > firedUpTo && evt.time <= time && current == clip)
                    Fire(evt);
            firedUpTo = time;
            if (current == clip && time >= clip.length)
            {
                current = null;
                playing.Remove(this);
            }
        }

        void Fire(AnimationEvent evt)
        {
            // Sent, as in Unity, to this object's scripts: the parameter's type picks the event's value.
            bool received = false;
            foreach (var script in GetComponents<MonoBehaviour>())
            {
                var method = PlayerLoop.FindMessage(script.GetType(), evt.functionName);
                if (method == null) continue;
                var parameters = method.GetParameters();
                var type = parameters.Length == 0 ? null : parameters[0].ParameterType;
                object argument = type == typeof(string) ? evt.stringParameter : type == typeof(float) ? evt.floatParameter :
                    type == typeof(int) ? evt.intParameter : type == typeof(AnimationEvent) ? (object)evt : null;
                received |= PlayerLoop.Send(script, evt.functionName, argument);
            }
            if (!received)
                Debug.LogError($"'{name}' AnimationEvent '{evt.functionName}' on animation '{current?.name}' has no receiver! Are you missing a component?");
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        // A stable id for a parameter name (FNV-1a of its characters).
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var value) && value;
    }
}
