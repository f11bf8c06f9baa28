// Stand-in for Unity's main-thread synchronization context (UnitySynchronizationContext): the player sets
// it on the main thread, so the code after an `await` started there comes back to the main thread. Work
// posted from any thread waits in a queue that the player loop runs once per frame, after Update and the
// coroutines (Engine.Frame sets the context on the thread that calls it and runs the queue).
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        static readonly UnitySynchronizationContext s_Context = new UnitySynchronizationContext();
        static readonly Queue<KeyValuePair<SendOrPostCallback, object>> s_Tasks = new Queue<KeyValuePair<SendOrPostCallback, object>>();

        /// <summary>Makes the calling thread the main thread: awaits started on it come back through the queue.</summary>
        internal static void InstallOnCurrentThread()
        {
            if (Current != s_Context) SetSynchronizationContext(s_Context);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (s_Tasks) s_Tasks.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        /// <summary>Runs the work posted before this call; work posted while it runs waits for the next frame.</summary>
        internal static void ExecuteTasks()
        {
            KeyValuePair<SendOrPostCallback, object>[] tasks;
            lock (s_Tasks)
            {
                tasks = s_Tasks.ToArray();
                s_Tasks.Clear();
            }
            foreach (var t in tasks)
            {
                try
                {
                    t.Key(t.Value);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
