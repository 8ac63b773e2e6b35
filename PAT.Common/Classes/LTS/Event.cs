using System.Collections.Generic;
using System.Text;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.Expressions.ExpressionClass;

namespace PAT.Common.Classes.LTS
{
    /// <summary>An event such as <c>a</c> or <c>ch[i]</c>; ExpressionList holds the indices (or null).</summary>
    public class Event
    {
        public string BaseName;
        public Expression[] ExpressionList;

        public Event(string baseName)
        {
            BaseName = baseName;
        }

        /// <summary>The event as written, e.g. "ch[i]".</summary>
        public string GetID()
        {
            StringBuilder sb = new StringBuilder(BaseName);
            if (ExpressionList != null)
            {
                foreach (Expression index in ExpressionList)
                {
                    sb.Append('[').Append(index).Append(']');
                }
            }
            return sb.ToString();
        }

        /// <summary>The event with its indices evaluated in the valuation, e.g. "ch[2]".</summary>
        public string GetEventID(Valuation env)
        {
            StringBuilder sb = new StringBuilder(BaseName);
            if (ExpressionList != null)
            {
                foreach (Expression index in ExpressionList)
                {
                    sb.Append('[').Append(EvaluatorDenotational.Evaluate(index, env)).Append(']');
                }
            }
            return sb.ToString();
        }

        public string GetEventName(Valuation env)
        {
            return GetEventID(env);
        }

        public override string ToString()
        {
            return GetID();
        }
    }

    public class EventCollection : List<Event>
    {
    }

    /// <summary>A declared channel with its buffer size.</summary>
    public class ChannelQueue
    {
        public int Size;

        public ChannelQueue(int size)
        {
            Size = size;
        }
    }
}

namespace PAT.Common.Classes.Expressions.ExpressionClass
{
    /// <summary>The receiving side <c>ch[i]?</c> of a channel handshake.</summary>
    public class ChannelInputEvent : PAT.Common.Classes.LTS.Event
    {
        public ChannelInputEvent(string channelName, Expression[] indices) : base(channelName)
        {
            ExpressionList = indices;
        }

        public override string ToString()
        {
            return GetID() + "?";
        }
    }

    /// <summary>The sending side <c>ch[i]!</c> of a channel handshake.</summary>
    public class ChannelOutputEvent : PAT.Common.Classes.LTS.Event
    {
        public ChannelOutputEvent(string channelName, Expression[] indices) : base(channelName)
        {
            ExpressionList = indices;
        }

        public override string ToString()
        {
            return GetID() + "!";
        }
    }
}
