/*
 * Holds one message queue per port type and operation, keyed by the text "portType.op" in a sorted
 * dictionary so that iteration, and with it the ID string, follows key order. Callers look a queue
 * up with TryGetMessageQueue or GetMessageQueue and make it with CreateNewMessageQueue when it is
 * absent. GetClone builds a new dictionary from each queue's GetClone, so a successor state can
 * change its queues without touching the source dictionary. IsEmpty, GetIDString and ToString all
 * pass over queues that hold nothing.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace PAT.BPEL.Environment
{
    /// <summary>
    /// The message queues of a state, one per port type and operation, kept in key order so the
    /// ID string is canonical. Empty queues count as absent in IsEmpty and GetIDString.
    /// </summary>
    public class MessageQueueDic
    {
        /// <summary>
        /// Shared, not copied, when handed to the second constructor, so writes through either
        /// reference are seen by both.
        /// </summary>
        public SortedDictionary<string, MessageQueue> Queues;

        public MessageQueueDic()
            : this(new SortedDictionary<string, MessageQueue>())
        {
        }

        public MessageQueueDic(SortedDictionary<string, MessageQueue> queues)
        {
            Queues = queues;
        }

        private static string GetKey(XName portType, string op)
        {
            // XName's string form is "{namespace}local", or just the local name when there is no
            // namespace, so port type {urn:x}Shop with op buy gives the key "{urn:x}Shop.buy".
            return portType + "." + op;
        }

        public bool TryGetMessageQueue(XName portType, string op, out MessageQueue queue)
        {
            return Queues.TryGetValue(GetKey(portType, op), out queue);
        }

        public MessageQueue GetMessageQueue(XName portType, string op)
        {
            // The indexer throws KeyNotFoundException when no queue was made for this pair; use
            // TryGetMessageQueue when that can happen.
            return Queues[GetKey(portType, op)];
        }

        public MessageQueue CreateNewMessageQueue(XName portType, string op, int capacity)
        {
            MessageQueue queue = new MessageQueue(capacity);
            // Add throws ArgumentException if a queue for the pair already exists, so callers look
            // it up first.
            Queues.Add(GetKey(portType, op), queue);
            return queue;
        }

        public MessageQueueDic GetClone()
        {
            SortedDictionary<string, MessageQueue> queues = new SortedDictionary<string, MessageQueue>();
            foreach (KeyValuePair<string, MessageQueue> pair in Queues)
            {
                queues.Add(pair.Key, pair.Value.GetClone());
            }
            return new MessageQueueDic(queues);
        }

        public bool IsEmpty()
        {
            foreach (MessageQueue queue in Queues.Values)
            {
                if (!queue.IsEmpty())
                    return false;
            }
            // Also true when there are no queues at all.
            return true;
        }

        public string GetIDString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, MessageQueue> pair in Queues)
            {
                // Skipping empty queues gives a state with an empty queue and a state without that
                // queue the same ID: {a.x: empty, b.y: [m]} yields only "b.y=" followed by that
                // queue's ID and "$".
                if (pair.Value.IsEmpty())
                    continue;
                sb.Append(pair.Key);
                sb.Append("=");
                sb.Append(pair.Value.GetIDString());
                sb.Append("$");
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, MessageQueue> pair in Queues)
            {
                if (pair.Value.IsEmpty())
                    continue;
                sb.AppendLine("[" + pair.Key + "]");
                sb.Append(pair.Value.ToString());
            }
            return sb.ToString();
        }
    }
}
