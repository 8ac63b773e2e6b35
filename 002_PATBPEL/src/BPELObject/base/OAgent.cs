using System.Collections.Generic;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.misc;

namespace PAT.BPEL.BPELObject.@base
{
    /// <summary>
    /// A node that crosses links and touches variables; the compiler carries these sets up to
    /// the enclosing activities.
    /// </summary>
    public abstract class OAgent : OBase
    {
        public HashSet<OLink> incomingLinks = new HashSet<OLink>();
        public HashSet<OLink> outgoingLinks = new HashSet<OLink>();
        public HashSet<OScope.Variable> variableRd = new HashSet<OScope.Variable>();
        public HashSet<OScope.Variable> variableWr = new HashSet<OScope.Variable>();
        public HashSet<OAgent> nested = new HashSet<OAgent>();

        protected OAgent(OProcess owner)
            : base(owner)
        {
        }
    }
}
