using PAT.BPEL.Utility;

namespace PAT.BPEL.Synthesis
{
    /// <summary>
    /// The unknown response time of a partner's operation (or the time of a loop), named
    /// "t_&lt;partnerLink&gt;" at service level and "t_&lt;partnerLink&gt;_&lt;operation&gt;" at
    /// operation level; a loop keeps the name it is given.
    /// </summary>
    public class ResponseTimeParameter
    {
        public enum OperationType { Invoke, Receive, OnMessage, While };

        public OperationType OptType;
        public string Name;
        public string PartnerLink;
        public string Operation;
        public string ResponseTimeTag;

        public ResponseTimeParameter(OperationType type, string name)
        {
            OptType = type;
            Name = name;
        }

        public ResponseTimeParameter(OperationType type, string partnerLink, string operation, string tag)
        {
            OptType = type;
            PartnerLink = partnerLink;
            Operation = operation;
            ResponseTimeTag = tag;
        }

        public string GetParamName()
        {
            if (Name != null)
            {
                return Name;
            }
            if (BPELConstant.Option_RTLevel == Specification.RTLevelType.Operation)
            {
                return GetParamName(PartnerLink + "_" + Operation);
            }
            return GetParamName(PartnerLink);
        }

        public static string GetParamName(string name)
        {
            return string.Format(BPELConstant.RTParamStringTemplate, "_", name);
        }

        public override string ToString()
        {
            return GetParamName();
        }
    }
}
