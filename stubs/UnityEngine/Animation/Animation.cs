// Stand-ins for UnityEngine.Animator, the legacy Animation and AnimationClip: nothing moves. An
// Animator records its parameters, every trigger set (Triggers) and the state last played (State),
// and fires the Animation Events its clips hold (AddEvent) that long after their trigger; an
// Animation records the names of the clips it played (Played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }

    public sealed class Animator : Behaviour
    {
        private List<string> triggers = new List<string>();
        private List<Parameter> parameters = new List<Parameter>();
        private List<AnimationEvent> events = new List<AnimationEvent>();
        private static readonly List<KeyValuePair<float, KeyValuePair<Animator, string>>> due = new List<KeyValuePair<float, KeyValuePair<Animator, string>>>();
        public float speed = 1f;

        /// <summary>An Animation Event of the clip that a trigger starts: the function is sent to the animator's object that many seconds after the trigger.</summary>
        public void AddEvent(string trigger, float time, string function)
        {
            events.Add(new AnimationEvent { trigger = trigger, time = time, function = function });
        }

        internal static void ClearEvents()
        {
            due.Clear();
        }

        internal static void FireEvents()
        {
            foreach (KeyValuePair<float, KeyValuePair<Animator, string>> e in due.ToArray())
            {
                Animator a = e.Value.Key;
                if (e.Key > Time.time)
                {
                    continue;
                }
                due.Remove(e);
                if (a != null && a.isActiveAndEnabled)
                {
                    a.gameObject.SendMessage(e.Value.Value, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        /// <summary>Every trigger set, oldest first.</summary>
        public IReadOnlyList<string> Triggers
        {
            get { return triggers; }
        }

        /// <summary>The state last played with Play (null once stopped).</summary>
        public string State { get; private set; }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            foreach (AnimationEvent e in events)
            {
                if (e.trigger == name)
                {
                    due.Add(new KeyValuePair<float, KeyValuePair<Animator, string>>(Time.time + e.time, new KeyValuePair<Animator, string>(this, e.function)));
                }
            }
        }

        public void SetBool(string name, bool value)
        {
            Set(name, value);
        }

        public bool GetBool(string name)
        {
            return Get(name) is bool b && b;
        }

        public void SetInteger(string name, int value)
        {
            Set(name, value);
        }

        public int GetInteger(string name)
        {
            return Get(name) is int i ? i : 0;
        }

        public void Play(string stateName)
        {
            State = stateName;
        }

        /// <summary>Stops playing the current state.</summary>
        public void Stop()
        {
            State = null;
        }

        private void Set(string name, object value)
        {
            parameters.RemoveAll(p => p.name == name);
            parameters.Add(new Parameter { name = name, value = value });
        }

        private object Get(string name)
        {
            return parameters.Find(p => p.name == name).value;
        }

        private struct AnimationEvent
        {
            public string trigger;
            public float time;
            public string function;
        }

        private struct Parameter
        {
            public string name;
            public object value;
        }
    }

    public sealed class Animation : Behaviour
    {
        private List<string> played = new List<string>();

        /// <summary>The default clip, which Play() plays.</summary>
        public AnimationClip clip;

        /// <summary>The names of the clips played, oldest first.</summary>
        public IReadOnlyList<string> Played
        {
            get { return played; }
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        /// <summary>Plays the named clip; clips take no time here, so it is over at once.</summary>
        public bool Play(string animation)
        {
            played.Add(animation);
            return true;
        }
    }
}
