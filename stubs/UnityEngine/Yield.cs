// Stand-in for Unity's yield instructions: WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, Coroutine, AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Base of yieldable objects (WWW, WaitForThreadedTask): the coroutine waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>A running coroutine: the routine, what it waits for, and whether it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitFor;      // Coroutine, AsyncOperation, CustomYieldInstruction
        internal float waitUntilTime = -1;
        internal int resumeFrame;
        internal bool atEndOfFrame;
        internal Coroutine() { }
    }

    /// <summary>Done at once unless made pending; SceneManager.LoadSceneAsync completes it at the end of a frame.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done = true;
        public virtual bool isDone => done;
        internal void Complete() => done = true;
    }
}
