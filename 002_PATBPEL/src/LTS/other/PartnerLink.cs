/*
 * Holds one BPEL partner link: its name, declaring scope, link type, both roles and their port
 * types, and correlation-set data. The constructor folds all of these into a ProcessID key, so two
 * links built from the same values share a key. ToXML writes back only the name, link type,
 * non-empty role names and a set initializePartnerRole flag. The port types and correlation data
 * take part in the identity key but are never serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAT.BPEL.LTS.@base;
using System.Web.Services.Description;
using System.Xml.Linq;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.LTS.scope;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser.formatter;
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.BPELParser.utility;

namespace PAT.BPEL.LTS.other
{
    public class PartnerLink : BProcess
    {
        public string name;
        public Scope declaringScope;
        public XName partnerLinkType;
        public string partnerRoleName;
        public string myRoleName;
        public PortType myRolePortType;
        public PortType partnerRolePortType;
        /// <summary>
        /// When true, ToXML emits the initializePartnerRole attribute; when false, the attribute is
        /// left out.
        /// </summary>
        public Boolean initializePartnerRole;

        /// <summary>
        /// Both correlation maps go from a string key to a set of correlation sets. The constructor
        /// replaces each default instance with the caller's map, so the caller's objects become
        /// shared with this link.
        /// </summary>
        public MyDictionary<string, HashSet<Scope.CorrelationSet>> _nonIntitiatingCorrelationSets
            = new MyDictionary<string, HashSet<Scope.CorrelationSet>>();
        // properties
        public MyDictionary<string, HashSet<Scope.CorrelationSet>> _joiningCorrelationSets
            = new MyDictionary<string, HashSet<Scope.CorrelationSet>>();
        /// <summary>
        /// Its elements are written into the identity key one by one, in the set's enumeration
        /// order.
        /// </summary>
        public HashSet<string> _createInstanceOperations = new HashSet<string>(); 

        public PartnerLink(
            string name,
            Scope declaringScope,
            XName partnerLinkType,
            string partnerRoleName,
            string myRoleName,
            PortType myRolePortType,
            PortType partnerRolePortType,
            Boolean initializePartnerRole,
            MyDictionary<string, HashSet<Scope.CorrelationSet>> _nonIntitiatingCorrelationSets,
            MyDictionary<string, HashSet<Scope.CorrelationSet>> _joiningCorrelationSets,
            HashSet<string> _createInstanceOperations
            )
        {
            this.name = name;
            this.declaringScope = declaringScope;
            this.partnerLinkType = partnerLinkType;
            this.partnerRoleName = partnerRoleName;
            this.myRoleName = myRoleName;
            this.myRolePortType = myRolePortType;
            this.partnerRolePortType = partnerRolePortType;
            this.initializePartnerRole = initializePartnerRole;
            this._nonIntitiatingCorrelationSets = _nonIntitiatingCorrelationSets;
            this._joiningCorrelationSets = _joiningCorrelationSets;
            this._createInstanceOperations = _createInstanceOperations;

            // Fields are joined with "$" in a fixed order, and each variable-length group ends
            // with an extra "$". A group's end therefore stays visible even when the group is
            // empty.
            StringBuilder stringBuilder = new StringBuilder(50);
            stringBuilder.Append("`52");
            stringBuilder.Append(BPELUtility.GetProcessID(name));
            stringBuilder.Append("$");
            stringBuilder.Append(BPELUtility.GetProcessID(declaringScope));
            stringBuilder.Append("$");
            stringBuilder.Append(BPELUtility.GetProcessID(partnerLinkType));
            stringBuilder.Append("$");
            stringBuilder.Append(BPELUtility.GetProcessID(partnerRoleName));
            stringBuilder.Append("$");
            stringBuilder.Append(BPELUtility.GetProcessID(myRoleName));
            stringBuilder.Append("$");
            // A null port type adds nothing but its separator, so a missing port type and a port
            // type with an empty name produce the same key text.
            if (myRolePortType != null)
                stringBuilder.Append(BPELUtility.GetProcessID(myRolePortType.Name));
            stringBuilder.Append("$");
            if (partnerRolePortType != null)
                stringBuilder.Append(BPELUtility.GetProcessID(partnerRolePortType.Name));
            stringBuilder.Append("$");
            stringBuilder.Append(BPELUtility.GetProcessID(initializePartnerRole));
            stringBuilder.Append("$");
            foreach (var keyValuePair in _nonIntitiatingCorrelationSets)
            {
                var kvp = keyValuePair;
                // Map keys are appended as raw strings and not passed through GetProcessID. Values
                // and keys come in the enumeration order of the map and its sets, and that order
                // shapes the final key.
                stringBuilder.Append(kvp.Key);
                stringBuilder.Append("$");
                foreach (var correlationSet in kvp.Value)
                {
                    var cs = correlationSet;
                    stringBuilder.Append(BPELUtility.GetProcessID(cs));
                    stringBuilder.Append("$");
                }
                // For each map key, the doubled "$" closes its correlation-set list. Example: key
                // "op" with sets A and B gives "op$idA$idB$$".
                stringBuilder.Append("$");
            }
            stringBuilder.Append("$");
            foreach (var keyValuePair in _joiningCorrelationSets)
            {
                var kvp = keyValuePair;
                stringBuilder.Append(kvp.Key);
                stringBuilder.Append("$");
                foreach (var correlationSet in kvp.Value)
                {
                    var cs = correlationSet;
                    stringBuilder.Append(BPELUtility.GetProcessID(cs));
                    stringBuilder.Append("$");
                }
                stringBuilder.Append("$");
            }
            stringBuilder.Append("$");
            foreach (var createInstanceOperation in _createInstanceOperations)
            {
                stringBuilder.Append(BPELUtility.GetProcessID(createInstanceOperation));
                stringBuilder.Append("$");
            }
            stringBuilder.Append("$");
            // The ProcessID the object held before this constructor body ran is appended last,
            // then the whole string is turned into the final ProcessID.
            stringBuilder.Append(this.ProcessID);
            this.ProcessID = DataManager.InitializeProcessID(stringBuilder.ToString());
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter ret = null;
            ret = new XMLFormatter("partnerLink", info.processNamespace);
            ret.AddAttribute("name", name);
            // The link type is written in short prefixed form through info.getShortName, which is
            // also handed the element being built.
            ret.AddAttribute("partnerLinkType", info.getShortName(partnerLinkType, ret));
            // An empty or null role name omits the attribute entirely instead of writing an empty
            // value.
            if (!String.IsNullOrEmpty(myRoleName)) ret.AddAttribute("myRole", myRoleName);
            if (!String.IsNullOrEmpty(partnerRoleName)) ret.AddAttribute("partnerRole", partnerRoleName);
            if (initializePartnerRole) ret.AddAttribute("initializePartnerRole", info.convertYesNo(initializePartnerRole));
            return ret.ToXML();
        }
    }
}
