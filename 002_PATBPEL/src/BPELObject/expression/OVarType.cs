using PAT.BPEL.BPELObject.@base;

namespace PAT.BPEL.BPELObject.expression
{
    /// <summary>
    /// The declared type of a variable or message part.
    /// </summary>
    public abstract class OVarType : OBase
    {
        protected OVarType(OProcess owner)
            : base(owner)
        {
        }
    }
}
