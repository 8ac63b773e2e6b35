/*
 * Wraps the root XML element of a BPEL process and exposes its attributes, imports and root
 * activity through the inherited Scope helpers. Attribute getters pass null as the fallback, so an
 * absent attribute yields null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
#pragma warning disable 1591

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// Represents a BPEL process
    /// </summary>
    public class BOMProcess : Scope
    {
        public BOMProcess(XElement e1) 
            : base(e1) { }

        public string getName() 
        {
            return getAttribute("name", null);
        }

        public Version getBpelVersion()
        {
            // The 1.1 check runs before the 2.0 draft check, and a process matching neither is
            // reported as final BPEL 2.0.
            if (is11())
                return Version.BPEL11;
            else if (is20Draft())
                    return Version.BPEL20_DRAFT;
            else
                return Version.BPEL20;
        }

        public enum Version
        {
            BPEL11,
            BPEL20_DRAFT,
            BPEL20
        }

        public Activity getRootActivity()
        {
            // Only the first Activity child is returned, because a process body is a single
            // activity.
            return getFirstChild<Activity>();
        }

        public string getSource()
        {
            return "todo";
        }

        public string getTargetNamespace()
        {
            return getAttribute("targetNamespace", null);
        }

        public string getQueryLanguage()
        {
            return getAttribute("queryLanguage", null);
        }

        public string getExitOnStandardFault()
        {
            return getAttribute("exitOnStandardFault", null);
        }

        public string getExpressionLanguage()
        {
            return getAttribute("expressionLanguage", null);
        }

        public List<Import> getImports()
        {
            return getChildren<Import>();
        }
    }
}
