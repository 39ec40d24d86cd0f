// Stand-in for Destiny.Assist.WaitForThreadedTask: a yield instruction that runs an action on a worker thread and waits for it.
using System;
using System.Threading;
using UnityEngine;

namespace Destiny.Assist
{
    /// <summary>The frame loop waits for the thread as for a web request, so the task ends within one frame of simulated time.</summary>
    public class WaitForThreadedTask : CustomYieldInstruction
    {
        volatile bool running = true;

        public WaitForThreadedTask(Action task) : this(task, System.Threading.ThreadPriority.Normal) { }
        public WaitForThreadedTask(Action task, System.Threading.ThreadPriority priority)
        {
            var thread = new Thread(() =>
            {
                try { task(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { running = false; StandIn.EndRequest(); }
            }) { Priority = priority, IsBackground = true };
            StandIn.BeginRequest();
            thread.Start();
        }

        public override bool keepWaiting => running;
    }
}
