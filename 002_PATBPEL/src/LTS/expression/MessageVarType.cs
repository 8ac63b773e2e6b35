/*
 * Describes a message type for the LTS: its name, its ordered parts (each a Part with a name and
 * VarType) and a docLitType. Both MessageVarType and Part derive ProcessID from their fields
 * through DataManager.InitializeProcessID. ToValue builds a MessageValue by asking each part's
 * type for a value, seeded from an evaluated initial element when one is given.
 */
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.Environment;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Utility;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PAT.BPEL.LTS.expression
{
    public class MessageVarType : VarType
    {
        public XName messageType;
        public MyOrderedDictionary<string, Part> parts = new MyOrderedDictionary<string, Part>(); //part name and part type
        public ElementVarType docLitType;

        public MessageVarType(XName messageType, MyOrderedDictionary<string, Part> parts, ElementVarType docLitType)
        {
            this.messageType = messageType;
            this.parts = parts;
            this.docLitType = docLitType;
            //initialize process id
            System.Text.StringBuilder purecode = new System.Text.StringBuilder(50);
            // The key is a fixed tag, the message name, each part key and ID in dictionary order,
            // an extra '$', the docLitType ID, and finally the ProcessID held before this
            // assignment.
            purecode.Append('`' + "39");
            purecode.Append(BPELUtility.GetProcessID(messageType));
            purecode.Append('$');
            foreach (KeyValuePair<string, Part> o in parts)
            {
                purecode.Append(o.Key);
                purecode.Append('$');
                purecode.Append(BPELUtility.GetProcessID(o.Value));
                purecode.Append('$');
            }
            purecode.Append('$');
            purecode.Append(BPELUtility.GetProcessID(docLitType));
            purecode.Append('$');
            purecode.Append(ProcessID);
            ProcessID = DataManager.InitializeProcessID(purecode.ToString());
        }

        public override BPELValue ToValue(PAT.BPEL.LTS.activity.Assign.RValue InitialValue, BPELValuation GlobalEnv, ConfigInfo ci)
        {
            XElement initValue = null;
            if (InitialValue != null)
            {
                // The initializer has to evaluate to an XElement for this cast to succeed; with no
                // initializer every part is built from null.
                initValue = (XElement)InitialValue.Evaluate(GlobalEnv, ci);
            }

            MyDictionary<string, XMLValue> partValues = new MyDictionary<string, XMLValue>();
            foreach (KeyValuePair<string, Part> p in parts)
            {
                XElement partinitvalue = null;
                if (initValue != null)
                {
                    // Parts are looked up by Part.name in the initializer's namespace. For an
                    // initializer named {urn:x}msg and a part body, the child {urn:x}body is used;
                    // a missing child leaves null for that part.
                    partinitvalue = initValue.Element(XName.Get(p.Value.name, initValue.Name.NamespaceName));
                }
                // Values are keyed by the dictionary key, while the lookup above uses Part.name.
                partValues.Add(p.Key, (XMLValue)p.Value.type.ToValue(partinitvalue, GlobalEnv, ci));
            }
            MessageValue messagevalue = new MessageValue(this.messageType, partValues);
            return (BPELValue)messagevalue;
        }

        /// <summary>
        /// One named message part and its type, with its own ID built in the same way from name,
        /// type and the prior ProcessID.
        /// </summary>
        public class Part : BProcess
        {
            public string name;
            public VarType type;

            public Part(string name, VarType type)
            {
                this.name = name;
                this.type = type;
                //initialize process id
                System.Text.StringBuilder purecode = new System.Text.StringBuilder(50);
                purecode.Append('`' + "40");
                purecode.Append(BPELUtility.GetProcessID(name));
                purecode.Append('$');
                purecode.Append(BPELUtility.GetProcessID(type));
                purecode.Append('$');
                purecode.Append(ProcessID);
                ProcessID = DataManager.InitializeProcessID(purecode.ToString());
            }
        }
    }
}
