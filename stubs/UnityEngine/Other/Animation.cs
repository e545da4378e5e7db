// Stand-in for the Unity engine: Animator and Animation (state and parameters kept, clip events fired as state time passes), AnimationCurve, Keyframe, ParticleSystem.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public float speed { get; set; } = 1;
        internal string stateName;
        internal float stateTime;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;

        public void Play(string stateName, int layer, float normalizedTime) { this.stateName = stateName; stateTime = normalizedTime; }
        public void PlayInFixedTime(string stateName, int layer, float fixedTime) { this.stateName = stateName; stateTime = fixedTime; }

        // The clips' animation events (what the controller asset holds): state, time, method.
        internal readonly List<KeyValuePair<string, KeyValuePair<float, string>>> events = new List<KeyValuePair<string, KeyValuePair<float, string>>>();
        internal static readonly List<Animator> withEvents = new List<Animator>();

        // Each frame the playing state's time passes; an event whose time is passed calls its method
        // on the scripts of the animator's object.
        internal static void Step(float dt)
        {
            withEvents.RemoveAll(a => a == null);
            foreach (var a in withEvents.ToArray())
            {
                if (!a.isActiveAndEnabled || a.stateName == null) continue;
                float from = a.stateTime;
                a.stateTime += dt * a.speed;
                foreach (var e in a.events)
                    if (e.Key == a.stateName && e.Value.Key > from && e.Value.Key <= a.stateTime)
                        a.gameObject.SendMessage(e.Value.Value, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public sealed class Animation : Behaviour
    {
        public bool Play() => true;
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            System.Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        // Cubic Hermite between the two keys around time; outside the keys the end value holds.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            var last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe k0 = keys[i - 1], k1 = keys[i];
            float dt = k1.time - k0.time, s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent
                + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }

    public sealed class ParticleSystem : Component
    {
    }
}
