/*
 * Holds a BPEL message as a name plus named parts, where each part is an XMLValue or null while
 * uninitialized. It supports the copy, assignment and printing that the runtime applies to values.
 * GetClone and ReplaceValues both copy each non-null part through its own GetClone, so the result
 * holds fresh part objects. ToString renders the parts as one XML element for display.
 */
using System;
using System.Collections.Generic;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser.utility;
using System.Xml.Linq;
using System.Xml.Schema;
using PAT.BPEL.Environment.@base;

namespace PAT.BPEL.Environment
{
    public class MessageValue : BPELValue
    {

        public XName name;

        // 必须保证MessageType的每一个part在定义的时候是按顺序的，这样在初始化的时候就
        // 可以根据SchemaType的定义顺序将parts的顺序给定下来，使得之后在匹配receive操作
        // 和invoke操作的时候只用解析回“顺序正确的Part列表”
        // Dictionary不是按加入顺序来的...
        public MyDictionary<string, XMLValue> parts = new MyDictionary<string, XMLValue>();

        // part values may not be initialized
        public MessageValue(XName name, MyDictionary<string, XMLValue> parts)
        {
            this.name = name;
            // The dictionary is stored as given, not copied, so later changes made by the caller
            // show through here.
            this.parts = parts;
        }

        public virtual XMLValue resolvePart(string partName)
        {
            return this.parts[partName];
        }

        public MessageType MsgType = MessageType.Request;
        public enum MessageType
        {
            Request, Response
        }

        /// <summary>
        /// The clone shares name but gets fresh part objects; MsgType is not passed on, so the
        /// clone starts as Request.
        /// </summary>
        public override BPELValue GetClone()
        {
            MyDictionary<string, XMLValue> cloneParts = new MyDictionary<string, XMLValue>();
            //遍历每一个键值对
            foreach (System.Collections.Generic.KeyValuePair<string, XMLValue> pkv in this.parts)
            {
                if (pkv.Value != null)
                    cloneParts.Add(pkv.Key, (XMLValue)pkv.Value.GetClone());
                else
                    cloneParts.Add(pkv.Key, null);
            }
            return new MessageValue(this.name, cloneParts);
        }

        public override string ToString()
        {
            if (this.parts == null)
                return "(no parts)";
            else
            {
                // Each part becomes a child element in the message name's namespace; e.g. message
                // {urn:x}order with part id holding text 7 prints as an order element containing
                // an id element with 7.
                XElement xe = new XElement(name);
                foreach (KeyValuePair<string, XMLValue> p in this.parts)
                {
                    XElement xmle = new XElement(XName.Get(p.Key, name.NamespaceName));
                    if (p.Value != null && p.Value.GetXMLValue() != null)
                        xmle.Add(p.Value.GetXMLValue());
                    else
                        xmle.Add("(uninitialized)");

                    xe.Add(xmle);
                }
                return xe.ToString();
            }
        }

        /// <summary>
        /// 真正的赋值操作
        /// </summary>
        public override void ReplaceValues(BPELValue mv)
        {
            // A null argument also fails this check and throws.
            if (!(mv is MessageValue))
            {
                throw new BPELTypeMismatchedException("");
            }
            MessageValue mvalue = (MessageValue)mv;
            // A new dictionary is built rather than clearing the old one, so anything still
            // holding the previous parts keeps them unchanged; name and MsgType stay as they were.
            this.parts = new MyDictionary<string, XMLValue>();
            foreach (System.Collections.Generic.KeyValuePair<string, XMLValue> p in mvalue.parts)
            {
                this.parts.Add(p.Key, p.Value != null ? (XMLValue)p.Value.GetClone() : null);
            }
        }
    }
}
