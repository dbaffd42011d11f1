using System.Collections.Concurrent;

namespace brideVo.Common
{
    /// <summary>
    /// Keeps the queues by name, so that a producer that knows a queue's name reaches it.
    /// </summary>
    public static class brideVoQueueManager
    {
        public enum QueueTypes { inboundmsgq }

        private static ConcurrentDictionary<string, brideVoQueue> queues = new ConcurrentDictionary<string, brideVoQueue>();

        /// <summary>
        /// Hands back the queue kept under the name, creating it first if there is none.
        /// </summary>
        public static brideVoQueue CreateQueue(string queueName, QueueTypes queueType)
        {
            return queues.GetOrAdd(queueName, name => new brideVoOutBoundMessageQueue());
        }
    }
}
