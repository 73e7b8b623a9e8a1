// Stand-in for Unity's coroutines: Coroutine and the scheduler behind MonoBehaviour.StartCoroutine.
// `yield return null` resumes on the next frame after Update; yielding an IEnumerator runs it as a
// nested coroutine and resumes when it ends; yielding a Coroutine waits for it to finish.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new();
        internal Coroutine WaitingFor;
        internal bool Done;
        internal int ResumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> Running = new();

        internal static void Reset() => Running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            Running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in Running.Where(c => c.Owner == (object)owner).ToList())
            {
                c.Done = true;
                Running.Remove(c);
            }
        }

        // Resumes every coroutine whose wait is over; called once a frame after Update.
        internal static void ResumeAll()
        {
            foreach (var c in Running.ToList())
            {
                if (c.Done) continue;
                if (c.WaitingFor != null ? !c.WaitingFor.Done : c.ResumeFrame > Time.frameCount) continue;
                Step(c);
            }
        }

        private static void Step(Coroutine c)
        {
            c.WaitingFor = null;
            while (c.Stack.Count > 0 && !c.Done)
            {
                var top = c.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    c.Stack.Clear();
                    break;
                }
                if (!more)
                {
                    c.Stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.Stack.Push(nested);
                        continue;
                    case Coroutine other when !other.Done:
                        c.WaitingFor = other;
                        return;
                    case Coroutine:
                        continue;
                    // Every other yielded value resumes on the next frame here, null and a
                    // WaitForSeconds alike. Unity waits out the given time for WaitForSeconds and
                    // resumes a WaitForEndOfFrame at the end of the same frame.
                    default:
                        c.ResumeFrame = Time.frameCount + 1;
                        return;
                }
            }
            c.Done = true;
            Running.Remove(c);
        }
    }
}
