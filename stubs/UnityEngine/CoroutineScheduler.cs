// Part of the Unity engine stand-in: runs coroutines step by step and resumes them when what they yielded is done.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class CoroutineScheduler
    {
        internal enum WaitKind
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Coroutine,
            AsyncOperation
        }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        // The first step runs at once, as in Unity.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.owner == owner && coroutine.routine == routine)
                {
                    Finish(coroutine);
                }
            }
        }

        internal static void Stop(Coroutine coroutine)
        {
            Finish(coroutine);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (running.Count == 0)
            {
                return;
            }
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (ReferenceEquals(coroutine.owner, owner))
                {
                    Finish(coroutine);
                }
            }
        }

        internal static void StopEverything()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                coroutine.finished = true;
                coroutine.stack.Clear();
                coroutine.waiters.Clear();
            }
            running.Clear();
        }

        // Resumes, after Update, every coroutine whose wait is over.
        internal static void RunFrame()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.finished || !IsReady(coroutine))
                {
                    continue;
                }
                coroutine.wait = WaitKind.None;
                Step(coroutine);
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.finished || coroutine.wait != WaitKind.EndOfFrame)
                {
                    continue;
                }
                coroutine.wait = WaitKind.None;
                Step(coroutine);
            }
        }

        private static bool IsReady(Coroutine coroutine)
        {
            switch (coroutine.wait)
            {
                case WaitKind.NextFrame:
                    return Time.frameCount >= coroutine.resumeFrame;
                case WaitKind.Seconds:
                    return Time.frameCount >= coroutine.resumeFrame && Time.time >= coroutine.resumeTime;
                case WaitKind.Coroutine:
                    return coroutine.awaitedCoroutine.finished;
                case WaitKind.AsyncOperation:
                    return coroutine.awaitedOperation.isDone;
                default:
                    return false;
            }
        }

        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.finished)
            {
                if (coroutine.owner == null)
                {
                    Finish(coroutine);
                    return;
                }
                if (coroutine.stack.Count == 0)
                {
                    Finish(coroutine);
                    return;
                }
                IEnumerator top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(coroutine);
                    return;
                }
                if (coroutine.finished)
                {
                    return;
                }
                if (!moved)
                {
                    coroutine.stack.Pop();
                    continue;
                }
                if (Wait(coroutine, top.Current))
                {
                    return;
                }
            }
        }

        // Returns false when the coroutine should go on at once (a nested enumerator to run, or a
        // coroutine that has already ended).
        private static bool Wait(Coroutine coroutine, object yielded)
        {
            switch (yielded)
            {
                case null:
                    coroutine.wait = WaitKind.NextFrame;
                    coroutine.resumeFrame = Time.frameCount + 1;
                    return true;
                case WaitForSeconds seconds:
                    coroutine.wait = WaitKind.Seconds;
                    coroutine.resumeFrame = Time.frameCount + 1;
                    coroutine.resumeTime = Time.time + seconds.m_Seconds;
                    return true;
                case WaitForEndOfFrame _:
                    coroutine.wait = WaitKind.EndOfFrame;
                    return true;
                case Coroutine other:
                    if (other.finished)
                    {
                        return false;
                    }
                    coroutine.wait = WaitKind.Coroutine;
                    coroutine.awaitedCoroutine = other;
                    other.waiters.Add(coroutine);
                    return true;
                case AsyncOperation operation:
                    coroutine.wait = operation.isDone ? WaitKind.NextFrame : WaitKind.AsyncOperation;
                    coroutine.resumeFrame = Time.frameCount + 1;
                    coroutine.awaitedOperation = operation;
                    return true;
                case IEnumerator nested:
                    coroutine.stack.Push(nested);
                    return false;
                default:
                    coroutine.wait = WaitKind.NextFrame;
                    coroutine.resumeFrame = Time.frameCount + 1;
                    return true;
            }
        }

        // An ended (or stopped) coroutine lets the coroutines that yielded it go on at once.
        private static void Finish(Coroutine coroutine)
        {
            if (coroutine.finished)
            {
                return;
            }
            coroutine.finished = true;
            coroutine.stack.Clear();
            running.Remove(coroutine);
            Coroutine[] waiters = coroutine.waiters.ToArray();
            coroutine.waiters.Clear();
            foreach (Coroutine waiter in waiters)
            {
                if (!waiter.finished && waiter.wait == WaitKind.Coroutine && waiter.awaitedCoroutine == coroutine)
                {
                    waiter.wait = WaitKind.None;
                    waiter.awaitedCoroutine = null;
                    Step(waiter);
                }
            }
        }
    }
}
