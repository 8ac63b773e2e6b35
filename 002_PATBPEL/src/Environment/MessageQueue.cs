using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace PAT.BPEL.Environment
{
    /// <summary>
    /// Bounded FIFO of messages between services; Bound is the largest Count the queue may reach.
    /// </summary>
    public class MessageQueue
    {
        public Queue<MessageValue> MsgQueue;
        public int Bound;

        /// <summary>
        /// The given queue is stored by reference, not copied, so it is shared with the caller.
        /// </summary>
        public MessageQueue(Queue<MessageValue> msgQueue, int bound)
        {
            this.MsgQueue = msgQueue;
            this.Bound = bound;
        }

        public MessageQueue(int bound)
            : this(new Queue<MessageValue>(), bound)
        {
        }

        /// <summary>
        /// Put a MessageValue object into the queue. 
        /// </summary>
        /// <param name="value">The MessageValue object.</param>
        /// <remarks> the messagevalue object already exists when reaching this method.</remarks> 
        public void Enqueue(MessageValue value, MessageValue.MessageType mt)
        {
            // Callers must check IsFull first; the bound is only asserted in debug builds, so
            // release builds can exceed it.
            Debug.Assert(MsgQueue.Count < Bound);           
            // The type is stamped on the message object itself, so a message shared elsewhere sees
            // the change too.
            value.MsgType = mt;
            MsgQueue.Enqueue(value);
        }

        /// <summary>
        /// Check type of the value message at the head of the queue (the first message that comes in).
        /// </summary>
        /// <returns>Boolean type, if the value message is a request then return true, else returns false.</returns>
        public bool IsFirstMsgOfType(MessageValue.MessageType mt)
        {
            // Peek throws on an empty queue, so callers must check IsEmpty before asking.
            MessageValue msgValue = MsgQueue.Peek();
            if (mt == MessageValue.MessageType.Request)
                return msgValue.MsgType == MessageValue.MessageType.Request;
            else
                return msgValue.MsgType == MessageValue.MessageType.Response;
        }

        /// <summary>
        /// Get the messagevalue object and pop it out of the queue.
        /// </summary>
        /// <returns>The message value object.</returns>
        public MessageValue Dequeue()
        {
            // Release builds skip the assert and Queue.Dequeue throws on an empty queue instead.
            Debug.Assert(MsgQueue.Count > 0);                 
            return MsgQueue.Dequeue();
        }

        /// <summary>
        ///  checks whether the queue is empty or not by the count number.
        /// </summary>
        /// <returns>Boolean type: true: queue is empty, false: queue is not empty</returns>
        public bool IsEmpty()
        {
            return MsgQueue.Count == 0;
        }

        /// <summary>
        ///  checks whether the queue is full based on the bound and the count number.
        /// </summary>
        /// <returns>Boolean type: true: queue is full, false: queue is not full</returns>
        public bool IsFull()
        {
            // Equality with Bound means full; a count above Bound would fail the assert and report
            // not full in release builds.
            Debug.Assert(this.MsgQueue.Count <= Bound);
            return MsgQueue.Count == Bound;
        }

        /// <summary>
        /// clone the message queue to form a new copy but make sure the linked communication channel has not been copied.
        /// </summary>
        /// <returns>MessageQueue: a new queue</returns>
        public MessageQueue GetClone()
        {
            // Each message is cloned so the copy can be changed without touching this queue's
            // messages; order is kept.
            Queue<MessageValue> queue = new Queue<MessageValue>();
            foreach (MessageValue mv in MsgQueue)
            {
                queue.Enqueue((MessageValue)mv.GetClone());
            }
            return new MessageQueue(queue, Bound);
        }

        /// <summary>
        ///  get the number of the messages inside the queue
        /// </summary>
        /// <returns>the number of the messages</returns>
        public int Count()
        {
            return MsgQueue.Count;
        }

        /// <summary>
        ///  get the ID string to store in the DFA composite state
        /// </summary>
        /// <returns>string type</returns>

        public string GetIDString()
        {
            // Messages are joined in queue order, each followed by "$", so two messages give
            // "m1$m2$" and an empty queue gives an empty string.
            StringBuilder idStrBuilder = new StringBuilder();
            foreach (MessageValue msgVal in MsgQueue)
            {
                idStrBuilder.Append(msgVal.ToString());
                idStrBuilder.Append("$");
            }
            return idStrBuilder.ToString();

        }

        public override string ToString() //print
        {
            bool isFirst = true;
            // The head is labelled "Top" and later entries are numbered from 2 to match their
            // position.
            int i = 2;
            StringBuilder sb = new StringBuilder();


            if (MsgQueue.Count == 0)
            {
                sb.AppendLine("<empty queue>");
            }
            else
            {
                foreach (MessageValue msgValue in MsgQueue)
                {
                    if (isFirst)
                    {
                        isFirst = false;
                        sb.AppendLine("Top: ");
                        sb.AppendLine(msgValue.ToString());
                    }
                    else
                    {
                        sb.AppendLine(i++ + ": ");
                        sb.AppendLine(msgValue.ToString());
                    }
                }
            }
            return sb.ToString();
        }



    }
}
