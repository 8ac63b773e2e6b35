/*
 * Abstract base for variable types that turn an initial assignment value, or an XML message part,
 * into a BPEL value.
 */
using System;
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

namespace PAT.BPEL.LTS.expression
{
    public abstract class VarType : BProcess
    {
        public abstract BPELValue ToValue(Assign.RValue InitialValue, BPELValuation GlobalEnv, ConfigInfo ci);
        /// <summary>
        /// The part-based overload throws NotSupportedException unless a subclass such as
        /// ElementVarType overrides it.
        /// </summary>
        public virtual BPELValue ToValue(XElement partValue, BPELValuation GlobalEnv, ConfigInfo ci) { throw new NotSupportedException(); }
    }
}
