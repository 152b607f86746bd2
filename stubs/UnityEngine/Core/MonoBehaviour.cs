// Stand-in for UnityEngine.MonoBehaviour and its yield instructions: coroutines that the frame
// loop resumes (null, WaitForSeconds, WaitForEndOfFrame, nested routines, a Coroutine, a WWW).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            c.Step(Coroutine.Phase.Immediate);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
                coroutines.Remove(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Root == routine)
                {
                    StopCoroutine(c);
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                StopCoroutine(c);
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield instruction that keeps its routine waiting while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase
        {
            Immediate,
            Update,
            EndOfFrame
        }

        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private readonly MonoBehaviour owner;
        private object waitingOn;
        private float resumeTime;
        private int lastStepFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        internal IEnumerator Root { get; }

        internal bool IsDone
        {
            get { return done; }
        }

        /// <summary>Resumes the routine if what it waits on is over in this phase of the frame.</summary>
        internal void Step(Phase phase)
        {
            if (done)
            {
                return;
            }
            if (phase != Phase.Immediate)
            {
                if (phase == Phase.Update && lastStepFrame == Time.frameCount)
                {
                    return;
                }
                if (waitingOn is WaitForEndOfFrame)
                {
                    if (phase != Phase.EndOfFrame)
                    {
                        return;
                    }
                }
                else if (phase == Phase.EndOfFrame)
                {
                    return;
                }
                else if (waitingOn is WaitForSeconds)
                {
                    if (Time.time < resumeTime)
                    {
                        return;
                    }
                }
                else if (waitingOn is Coroutine other)
                {
                    if (!other.done)
                    {
                        return;
                    }
                }
                else if (waitingOn is WWW www)
                {
                    if (!www.isDone)
                    {
                        return;
                    }
                }
            }
            waitingOn = null;
            lastStepFrame = Time.frameCount;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = y;
                if (y is WaitForSeconds w)
                {
                    resumeTime = Time.time + w.seconds;
                }
                return;
            }
            Finish();
        }

        private void Finish()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }
}
