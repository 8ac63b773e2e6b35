/*
 * Models a BPEL fault handler: either a catch for a named fault or fault variable, or a catchAll.
 * ToLTSFormat converts each declared scope variable, the fault variable and the handler's activity
 * into LTS form, builds a Catch once and caches it in LTSProcess. ToXML emits catch when a fault
 * name or a fault variable is present and catchAll otherwise, then appends the handler's activity
 * in both cases.
 */
using System;
using System.Collections.Generic;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.LTS.scope;
using System.Xml.Linq;
using PAT.BPEL.LTS.activity;

namespace PAT.BPEL.BPELObject.scope
{
    public sealed class OCatch : OScope
    {
        /// <summary>
        /// Qualified name of the fault this handler matches. When both this and faultVariable are
        /// null, ToXML emits catchAll instead of catch.
        /// </summary>
        public XName faultName;
        public OScope.Variable faultVariable;
        public Boolean isDefault;

        public OCatch(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (this.LTSProcess == null)
            {
                // create variables
                MyDictionary<String, LTS.activity.Scope.Variable> l = new MyDictionary<String, LTS.activity.Scope.Variable>();
                // Each variable is converted and stored under the same key in a new dictionary,
                // which is handed to the LTS Catch as its local variables.
                foreach (KeyValuePair<String, PAT.BPEL.BPELObject.activity.OScope.Variable> entry in this.variables)
                {
                    l.Add(entry.Key, (LTS.activity.Scope.Variable)entry.Value.ToLTSFormat(info));
                }
                this.LTSProcess = new PAT.BPEL.LTS.scope.Catch(this.faultName, (LTS.activity.Scope.Variable)info.ToLTSProcess(faultVariable, info), 
                    this.isDefault, (PAT.BPEL.LTS.@base.Activity)info.ToLTSProcess(this.activity, info), l, new PAT.BPEL.LTS.@base.Activity(this, info));
            }
            return this.LTSProcess;
        }

        public String toString()
        {
            return "{OCatch faultName=" + faultName + ", faultVariable=" + faultVariable + "}";
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = null;
            // A fault name alone, a fault variable alone, or both make this a catch element. Only
            // when both are missing does it become catchAll.
            if ((faultName != null) || (faultVariable != null))
            {
                xf = new XMLFormatter("catch", info.processNamespace);
                // faultName
                if (faultName != null) xf.AddAttribute("faultName", info.getShortName(faultName, xf));

                // faultVariable
                if (faultVariable != null)
                {
                    xf.AddAttribute("faultVariable", faultVariable.name);
                    // The fault variable's type decides the extra attribute: an element type adds
                    // faultElement, a message type adds faultMessageType, and any other type adds
                    // neither.
                    OVarType type = faultVariable.type;
                    if (type is OElementVarType)
                    {
                        OElementVarType elementVarType = (OElementVarType)type;
                        xf.AddAttribute("faultElement", info.getShortName(elementVarType.elementType, xf));
                    }
                    else if (type is OMessageVarType)
                    {
                        OMessageVarType messageVarType = (OMessageVarType)type;
                        xf.AddAttribute("faultMessageType", info.getShortName(messageVarType.messageType, xf));
                    }
                }
            }
            else
            {
                xf = new XMLFormatter("catchAll", info.processNamespace);
            }
            // The handler's activity is written in both branches, so this.activity must be set
            // before ToXML is called.
            xf.AddContent(this.activity.ToXML(info));
            return xf.ToXML();
        }
    }
}
