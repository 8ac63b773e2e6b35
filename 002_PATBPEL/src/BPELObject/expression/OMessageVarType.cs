/*
 * Describes a WSDL message type. The constructor copies the given parts into a dictionary keyed by
 * part name. ToLTSFormat converts each Part through info.ToLTSProcess, adds it to an ordered
 * dictionary in enumeration order, and converts docLitType the same way. The resulting
 * MessageVarType is cached after the first call, as is each Part's LTS form.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;

namespace PAT.BPEL.BPELObject.expression
{
    /// <summary>
    /// A WSDL message type with its parts, keyed by part name in declaration order.
    /// </summary>
    public class OMessageVarType : OVarType
    {
        public XName messageType;
        public MyDictionary<string, Part> parts = new MyDictionary<string, Part>();
        /// <summary>
        /// Converted along with the parts into the LTS message type.
        /// </summary>
        public OElementVarType docLitType;

        public OMessageVarType(OProcess owner, XName messageType, List<Part> parts)
            : base(owner)
        {
            this.messageType = messageType;
            // A foreach over null throws, so the parts argument must be a list, even if an empty
            // one.
            foreach (Part part in parts)
                this.parts.Add(part.name, part);
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                // The ordered dictionary keeps the parts in the order they are enumerated here.
                MyOrderedDictionary<string, MessageVarType.Part> ltsParts = new MyOrderedDictionary<string, MessageVarType.Part>();
                foreach (KeyValuePair<string, Part> kv in parts)
                    ltsParts.Add(kv.Key, (MessageVarType.Part)info.ToLTSProcess(kv.Value, info));
                LTSProcess = new MessageVarType(messageType, ltsParts, (ElementVarType)info.ToLTSProcess(docLitType, info));
            }
            return LTSProcess;
        }

        /// <summary>
        /// A named part and its declared type. The part's LTS form is built once and cached.
        /// </summary>
        public class Part : OBase
        {
            public string name;
            public OVarType type;

            public Part(OProcess owner, string name, OVarType type)
                : base(owner)
            {
                this.name = name;
                this.type = type;
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                    LTSProcess = new MessageVarType.Part(name, (VarType)info.ToLTSProcess(type, info));
                return LTSProcess;
            }
        }
    }
}
