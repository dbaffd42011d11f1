using System;
using System.Collections.Concurrent;
using System.Threading;

namespace brideVo.Common
{
    /// <summary>
    /// The base of the queues that brideVoQueueManager keeps by name.
    /// </summary>
    public abstract class brideVoQueue
    {
    }

    public class brideVoOutBoundMessageEventArgs : EventArgs
    {
    }

    public delegate void brideVoOutBoundMessageQEnqueueEventHandler(brideVoOutBoundMessageEventArgs e);

    /// <summary>
    /// A thread-safe FIFO of outbound messages. enqueueEvent is raised after each Enqueue, on the
    /// enqueuing thread, but never twice at once: an Enqueue during a raise returns at once and the
    /// running raise is repeated for it, so a handler that drains the queue sees every message.
    /// </summary>
    public class brideVoOutBoundMessageQueue : brideVoQueue
    {
        private ConcurrentQueue<brideVoOutBoundMessage> messages = new ConcurrentQueue<brideVoOutBoundMessage>();

        private int pendingRaises = 0;

        public event brideVoOutBoundMessageQEnqueueEventHandler enqueueEvent;

        public void Enqueue(brideVoOutBoundMessage message)
        {
            messages.Enqueue(message);
            if (Interlocked.Increment(ref pendingRaises) > 1) return;
            do
            {
                enqueueEvent?.Invoke(new brideVoOutBoundMessageEventArgs());
            }
            while (Interlocked.Decrement(ref pendingRaises) > 0);
        }

        public bool TryDequeue(out brideVoOutBoundMessage message)
        {
            return messages.TryDequeue(out message);
        }
    }
}
