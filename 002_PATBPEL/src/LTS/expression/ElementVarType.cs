/*
 * Variable type for BPEL variables declared by an XML schema element. It pairs the element name
 * with the WSDL registry whose schema backs new values. Both ToValue overloads build an
 * ElementValue from that schema and set its value only when input is present, so null input leaves
 * the value unset.
 */
using System;
using System.Text;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.Environment;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Environment.@base;
using System.Xml.Linq;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser.wsdl;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.ServiceSimulation;
using Antlr.Runtime.Misc;
using System.Linq;
using Microsoft.Z3;
using Antlr.Runtime;
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.BPELParser.objgenerator;

namespace PAT.BPEL.LTS.expression 
{
    public class ElementVarType : VarType
    {
        public XName elementType;
        public WSDLRegistry wsdlRegistry;

        public ElementVarType(XName elementType, WSDLRegistry wsdlRegistry)
            : base()
        {
            this.elementType = elementType;
            this.wsdlRegistry = wsdlRegistry;

            //Initialize the ID
            StringBuilder processID = new StringBuilder(50);
            processID.Append("`35");
            processID.Append(BPELUtility.GetProcessID(this.elementType));
            processID.Append("$");
            processID.Append(this.ProcessID);
            // The ID combines a fixed prefix, the element name's ID and the inherited ID, and is
            // then registered with DataManager.
            ProcessID = DataManager.InitializeProcessID(processID.ToString());
        }

        public override BPELValue ToValue(PAT.BPEL.LTS.activity.Assign.RValue InitialValue, BPELValuation GlobalEnv, ConfigInfo ci)
        {                   
            ElementValue val = new ElementValue(elementType, wsdlRegistry._myschema);
            //If we actually have some predefined value, 
            if (InitialValue != null) val.value = (XElement)InitialValue.Evaluate(GlobalEnv, ci);
            return val;
        }

        public override BPELValue ToValue(XElement partValue, BPELValuation GlobalEnv, ConfigInfo ci)
        {           
            ElementValue val = new ElementValue(elementType, wsdlRegistry._myschema);
            // Only the part's first child element is stored, not the part wrapper itself.
            if (partValue != null) val.value = BPELUtility.GetFirstChildElement(partValue);
            return val;

        }
    }
}
