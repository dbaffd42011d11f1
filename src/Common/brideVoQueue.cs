using System;
using System.Collections.Concurrent;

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
    /// enqueuing thread.
    /// </summary>
    public class brideVoOutBoundMessageQueue : brideVoQueue
    {
        private ConcurrentQueue<brideVoOutBoundMessage> messages = new ConcurrentQueue<brideVoOutBoundMessage>();

        public event brideVoOutBoundMessageQEnqueueEventHandler enqueueEvent;

        public void Enqueue(brideVoOutBoundMessage message)
        {
            messages.Enqueue(message);
            enqueueEvent?.Invoke(new brideVoOutBoundMessageEventArgs());
        }

        public bool TryDequeue(out brideVoOutBoundMessage message)
        {
            return messages.TryDequeue(out message);
        }
    }
}
