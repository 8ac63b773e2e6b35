/*
 * Wraps a BPEL branches element; successfulBranchesOnly counts as true only when the attribute is
 * exactly "yes", and it defaults to "no".
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
	/// <summary>
	/// Summary description for Branches.
	/// </summary>
	public class Branches : Expression
	{
		public Branches(XElement e1):base(e1) {}

        public Boolean isSuccessfulBranchesOnly()
        {
            return this.getAttribute("successfulBranchesOnly","no").Equals("yes");
        }
    }
}
