/*
 * Stands in for a dispatcher and records work instead of running it: BeginInvoke, from any thread,
 * appends the delegate and its arguments to a queue under a lock, and the test later drains that
 * queue on its own thread with RunQueued, so it decides when queued work runs and on which thread.
 * The thread given to the constructor is reported as the dispatcher's thread, and both shutdown
 * flags are always false. The other Invoke and BeginInvoke overloads and PushFrame throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport
{
    /// <summary>
    /// Test double of a dispatcher: BeginInvoke queues the call until RunQueued runs it.
    /// </summary>
    internal sealed class RecordingDispatcher : IDispatcher
    {
        private readonly Queue<Tuple<Delegate, object[]>> queued = new Queue<Tuple<Delegate, object[]>>();

        public RecordingDispatcher(Thread thread)
        {
            this.Thread = thread;
        }

        public Thread Thread { get; private set; }

        public bool HasShutdownStarted
        {
            get { return false; }
        }

        public bool HasShutdownFinished
        {
            get { return false; }
        }

        public int QueuedCount
        {
            get { lock (this.queued) { return this.queued.Count; } }
        }

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            lock (this.queued)
            {
                this.queued.Enqueue(Tuple.Create(method, args));
            }

            // No DispatcherOperation is created; callers receive null.
            return null;
        }

        /// <summary>
        /// Runs the queued calls on the calling thread and returns how many ran.
        /// </summary>
        public int RunQueued()
        {
            int count = 0;
            while (true)
            {
                Tuple<Delegate, object[]> call;
                // Only the dequeue is locked and the delegate runs outside the lock, so a queued
                // call that itself calls BeginInvoke can take the lock, and the work it adds is
                // run by this same loop before RunQueued returns.
                lock (this.queued)
                {
                    if (this.queued.Count == 0)
                    {
                        return count;
                    }

                    call = this.queued.Dequeue();
                }

                // DynamicInvoke passes the recorded arguments; if the delegate throws, the
                // exception arrives wrapped in TargetInvocationException, ends RunQueued, and
                // leaves the later calls queued.
                call.Item1.DynamicInvoke(call.Item2);
                count++;
            }
        }

        public DispatcherOperation BeginInvoke(DispatcherPriority priority, Delegate method, params object[] args)
        {
            throw new NotSupportedException();
        }

        public object Invoke(DispatcherPriority priority, Delegate method)
        {
            throw new NotSupportedException();
        }

        public object Invoke(Delegate method, params object[] args)
        {
            throw new NotSupportedException();
        }

        public void PushFrame(DispatcherFrame dispatcherFrame)
        {
            throw new NotSupportedException();
        }
    }
}
