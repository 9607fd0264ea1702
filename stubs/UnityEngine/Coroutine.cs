// Stand-in for UnityEngine.Coroutine (Unity engine), written from the game's calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal CoroutineScheduler.WaitKind wait;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine awaitedCoroutine;
        internal AsyncOperation awaitedOperation;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }
}
