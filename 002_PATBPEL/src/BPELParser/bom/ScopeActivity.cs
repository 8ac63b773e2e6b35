/*
 * ScopeLikeActivity builds one Scope from the same element it wraps, at construction, and returns
 * that instance on every getScope call; ScopeActivity adds access to its first child activity.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class ScopeLikeActivity : Activity
    {
        Scope _scope = null;

        public ScopeLikeActivity(XElement e1)
            : base(e1)
        {
            _scope = new Scope(e1);
        }

        public Scope getScope()
        {
            return _scope;
        }
    }

    public class ScopeActivity : ScopeLikeActivity
    {
        public ScopeActivity(XElement e1)
            : base(e1)
        {

        }

        public Activity getChildActivity()
        {
            return getFirstChild<Activity>();
        }
    }
}
