/*
 * Represents a partner link declaration and collects per-operation data from the activities that
 * use the link. Two tables, keyed by operation name, hold the non-initiating and the joining
 * correlation sets. A separate name set marks the operations that create an instance. ToLTSFormat
 * takes one snapshot of all three and caches the result, so anything recorded after the first
 * conversion never reaches the LTS PartnerLink. The additions therefore have to come first. ToXML
 * writes only the declaration: name, partnerLinkType, the roles and initializePartnerRole. The
 * tables are not part of it.
 */
using System;
using System.Collections.Generic;
using System.Web.Services.Description;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.LTS.@base;
using LTSScope = PAT.BPEL.LTS.activity.Scope;

namespace PAT.BPEL.BPELObject.misc
{
    /// <summary>
    /// A partner link declaration with its roles and, per operation name, the correlation sets
    /// and create-instance uses the receiving activities record on it.
    /// </summary>
    public class OPartnerLink : OBase
    {
        public String name;
        public OScope declaringScope;
        public XName partnerLinkType;
        public String partnerRoleName;
        public String myRoleName;
        public PortType myRolePortType;
        public PortType partnerRolePortType;
        public bool initializePartnerRole;

        /// <summary>
        /// Keyed by operation name, not by object, so two MyOperation instances with the same name
        /// share one entry.
        /// </summary>
        private MyDictionary<String, HashSet<OScope.CorrelationSet>> _nonIntitiatingCorrelationSets = new MyDictionary<String, HashSet<OScope.CorrelationSet>>();
        private MyDictionary<String, HashSet<OScope.CorrelationSet>> _joiningCorrelationSets = new MyDictionary<String, HashSet<OScope.CorrelationSet>>();
        private HashSet<String> _createInstanceOperations = new HashSet<String>();

        public OPartnerLink(OProcess owner)
            : base(owner)
        {
        }

        public String getName()
        {
            return name;
        }

        /// <summary>
        /// A role counts as present when its port type is resolved, whatever the role name.
        /// </summary>
        public bool hasMyRole()
        {
            return myRolePortType != null;
        }

        public bool hasPartnerRole()
        {
            return partnerRolePortType != null;
        }

        public void addCorrelationSetForOperation(MyOperation operation, OScope.CorrelationSet cset, bool isJoin)
        {
            // isJoin picks the table. Example: a first call for "op" with set A creates {A}, then
            // B gives {A, B}, and adding A again changes nothing because it is a HashSet.
            MyDictionary<String, HashSet<OScope.CorrelationSet>> table = isJoin ? _joiningCorrelationSets : _nonIntitiatingCorrelationSets;
            HashSet<OScope.CorrelationSet> ret;
            if (!table.TryGetValue(operation.getName(), out ret))
            {
                ret = new HashSet<OScope.CorrelationSet>();
                table.Add(operation.getName(), ret);
            }
            ret.Add(cset);
        }

        public void addCreateInstanceOperation(MyOperation operation)
        {
            _createInstanceOperations.Add(operation.getName());
        }

        /// <summary>
        /// Matching is by name, as when the operation was added.
        /// </summary>
        public bool isCreateInstanceOperation(MyOperation op)
        {
            return _createInstanceOperations.Contains(op.getName());
        }

        /// <summary>
        /// The declaring scope is passed as null, like for variables and correlation sets: the
        /// scope is still being converted when its partner links are.
        /// </summary>
        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                // The declaring scope is passed as null. The create-instance names are copied into
                // a new set, and both tables are rebuilt by convert, so the LTS object never
                // shares these collections.
                LTSProcess = new PAT.BPEL.LTS.other.PartnerLink(name, null, partnerLinkType, partnerRoleName, myRoleName,
                    myRolePortType, partnerRolePortType, initializePartnerRole,
                    convert(_nonIntitiatingCorrelationSets, info), convert(_joiningCorrelationSets, info),
                    new HashSet<String>(_createInstanceOperations));
            }
            return LTSProcess;
        }

        /// <summary>
        /// Builds a new dictionary with the same keys. Each entry's sets are converted through
        /// info.ConvertCorrelationSet and gathered into a new HashSet.
        /// </summary>
        private static MyDictionary<String, HashSet<LTSScope.CorrelationSet>> convert(MyDictionary<String, HashSet<OScope.CorrelationSet>> table, LTSFormatterInfo info)
        {
            MyDictionary<String, HashSet<LTSScope.CorrelationSet>> result = new MyDictionary<String, HashSet<LTSScope.CorrelationSet>>();
            foreach (KeyValuePair<String, HashSet<OScope.CorrelationSet>> kv in table)
                result.Add(kv.Key, new HashSet<LTSScope.CorrelationSet>(info.ConvertCorrelationSet(kv.Value, info)));
            return result;
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter ret = new XMLFormatter("partnerLink", info.processNamespace);
            ret.AddAttribute("name", name);
            // partnerLinkType is always written, shortened through info relative to ret.
            ret.AddAttribute("partnerLinkType", info.getShortName(partnerLinkType, ret));
            // Role names are left out when null or empty. initializePartnerRole is written only
            // when true.
            if (!String.IsNullOrEmpty(myRoleName)) ret.AddAttribute("myRole", myRoleName);
            if (!String.IsNullOrEmpty(partnerRoleName)) ret.AddAttribute("partnerRole", partnerRoleName);
            if (initializePartnerRole) ret.AddAttribute("initializePartnerRole", info.convertYesNo(initializePartnerRole));
            return ret.ToXML();
        }
    }
}
