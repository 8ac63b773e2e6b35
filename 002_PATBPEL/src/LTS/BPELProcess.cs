/*
 * Represents a whole BPEL process in the LTS: the root Scope plus the declarations read from the
 * document. These cover partner links, properties, expression languages, message, element and XSD
 * types, the source element and imports. Behaviour is delegated to the root scope; after each step
 * or timer change a new BPELProcess is built that reuses the same declaration objects but holds
 * the successor scope. Each instance carries a ProcessID derived by generateID from all these
 * fields. So setBPELProcess must run before use, and the ID must be recomputed whenever
 * procesScope is replaced.
 */
using static PAT.BPEL.Assertions.DataStore;
using Import = PAT.BPEL.BPELParser.bom.Import;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.LTS.other;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Utility;
using PAT.Common.Classes.SemanticModels.LTS;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace PAT.BPEL.LTS
{
    public class BPELProcess : BProcess
    {
        /// <summary>
        /// These collections are shared by reference between a process and every successor built
        /// from it, so changing one changes them all.
        /// </summary>
        public HashSet<PartnerLink> allPartnerLinks = new HashSet<PartnerLink>();
        public List<BProperty> properties = new List<BProperty>();
        public HashSet<ExpressionLanguage> expressionLanguages = new HashSet<ExpressionLanguage>();
        public MyDictionary<XName, MessageVarType> messageTypes = new MyDictionary<XName, MessageVarType>();
        public MyDictionary<XName, ElementVarType> elementTypes = new MyDictionary<XName, ElementVarType>();
        public MyDictionary<XName, XsdTypeVarType> xsdTypes = new MyDictionary<XName, XsdTypeVarType>();

        public string DefinitionKey;
        public string version;
        public string targetNamespace;
        public string processName;
        /// <summary>
        /// Root scope of the process body; Execute, GetStartActivities, both MoveOneStep overloads,
        /// SetTimer and ToXML all delegate to it.
        /// </summary>
        public PAT.BPEL.LTS.activity.Scope procesScope;
        public XElement processElement;
        public List<Import> imports;

        public void setBPELProcess(string version, string targetNamespace, string processName, PAT.BPEL.LTS.activity.Scope procesScope,
            HashSet<PartnerLink> allPartnerLinks, List<BProperty> properties, HashSet<ExpressionLanguage> expressionLanguages,
            MyDictionary<XName, MessageVarType> messageTypes, MyDictionary<XName, ElementVarType> elementTypes,
            MyDictionary<XName, XsdTypeVarType> xsdTypes, XElement processElement, List<Import> imports)
        {
            // Stores the given references as they are, without copying, and then derives the ID
            // from them.
            this.version = version;
            this.targetNamespace = targetNamespace;
            this.processName = processName;
            this.procesScope = procesScope;
            this.allPartnerLinks = allPartnerLinks;
            this.properties = properties;
            this.expressionLanguages = expressionLanguages;
            this.messageTypes = messageTypes;
            this.elementTypes = elementTypes;
            this.xsdTypes = xsdTypes;
            this.processElement = processElement;
            this.imports = imports;

            //initialize process id
            generateID();
        }

        public override void Execute()
        {
            procesScope.Execute();
        }

        public override List<PAT.BPEL.LTS.activity.PickReceive.OnMessage> GetStartActivities()
        {
            return procesScope.GetStartActivities();
        }

        //initialize process id
        public void generateID()
        {
            // Builds a key separated by '$': a fixed tag, then the IDs of version, namespace, name
            // and root scope. Each collection follows with its entries and one extra '$' that
            // closes it. For example, with no partner links and no properties the key runs
            // scopeID$ then $ then $ before the expression languages.
            StringBuilder purecode = new StringBuilder(50);
            purecode.Append('`' + "48");
            purecode.Append(BPELUtility.GetProcessID(version));
            purecode.Append('$');
            purecode.Append(BPELUtility.GetProcessID(targetNamespace));
            purecode.Append('$');
            purecode.Append(BPELUtility.GetProcessID(processName));
            purecode.Append('$');
            purecode.Append(BPELUtility.GetProcessID(procesScope));
            purecode.Append('$');
            foreach (PartnerLink p in allPartnerLinks)
            {
                purecode.Append(BPELUtility.GetProcessID(p));
                purecode.Append('$');
            }
            purecode.Append('$');
            foreach (BProperty p in properties)
            {
                purecode.Append(BPELUtility.GetProcessID(p));
                purecode.Append('$');
            }
            purecode.Append('$');
            foreach (ExpressionLanguage p in expressionLanguages)
            {
                purecode.Append(BPELUtility.GetProcessID(p));
                purecode.Append('$');
            }
            purecode.Append('$');
            // Dictionary entries add their XName key as text as well as the value's ID, so two
            // identically shaped types under different names give different keys.
            foreach (KeyValuePair<XName, MessageVarType> p in messageTypes)
            {
                purecode.Append(p.Key);
                purecode.Append('$');
                purecode.Append(BPELUtility.GetProcessID(p.Value));
                purecode.Append('$');
            }
            purecode.Append('$');
            foreach (KeyValuePair<XName, ElementVarType> p in elementTypes)
            {
                purecode.Append(p.Key);
                purecode.Append('$');
                purecode.Append(BPELUtility.GetProcessID(p.Value));
                purecode.Append('$');
            }
            purecode.Append('$');
            foreach (KeyValuePair<XName, XsdTypeVarType> p in xsdTypes)
            {
                purecode.Append(p.Key);
                purecode.Append('$');
                purecode.Append(BPELUtility.GetProcessID(p.Value));
                purecode.Append('$');
            }
            purecode.Append('$');
            purecode.Append(BPELUtility.GetProcessID(processElement));
            purecode.Append('$');
            // A null imports list is accepted and contributes only the closing '$'.
            if (imports != null)
            {
                foreach (Import p in imports)
                {
                    purecode.Append(BPELUtility.GetProcessID(p));
                    purecode.Append('$');
                }
            }
            purecode.Append('$');
            ProcessID = DataManager.InitializeProcessID(purecode.ToString());
        }

        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> transitions = new List<VerificationConfiguration>();

            // Successors come from the root scope; the loop then rewraps each one so the caller
            // sees a BPELProcess again.
            transitions.AddRange(procesScope.MoveOneStep(eStep));
            for (int i = 0; i < transitions.Count; i++)
            {
                // Stop and Skip results are left as the scope returned them, so in those
                // transitions BpelProcess is not a BPELProcess.
                if (BProcess.IsStopProcess(transitions[i].BpelProcess) || transitions[i].BpelProcess is Skip) continue;
                VerificationConfiguration vc = transitions[i];
                BPELProcess output = new BPELProcess();
                // setBPELProcess first computes an ID from the old scope. The successor scope is
                // swapped in afterwards, which is why generateID runs a second time.
                output.setBPELProcess(this.version, this.targetNamespace, this.processName, this.procesScope,
                    this.allPartnerLinks, this.properties, this.expressionLanguages, this.messageTypes, this.elementTypes,
                    this.xsdTypes, this.processElement, this.imports);
                // Every other successor produced by the root scope must be a Scope for this cast
                // to hold.
                output.procesScope = (PAT.BPEL.LTS.activity.Scope)vc.BpelProcess;
                output.generateID();
                vc.BpelProcess = output;
            }
            return transitions;
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            // Same rewrapping as the verification overload, applied to synthesis configurations.
            List<SynthesizeConfiguration> transitions = new List<SynthesizeConfiguration>();

            transitions.AddRange(procesScope.MoveOneStep(eStep));
            for (int i = 0; i < transitions.Count; i++)
            {
                if (BProcess.IsStopProcess(transitions[i].BpelProcess) || transitions[i].BpelProcess is Skip) continue;
                SynthesizeConfiguration vc = transitions[i];
                BPELProcess output = new BPELProcess();
                output.setBPELProcess(this.version, this.targetNamespace, this.processName, this.procesScope,
                    this.allPartnerLinks, this.properties, this.expressionLanguages, this.messageTypes, this.elementTypes,
                    this.xsdTypes, this.processElement, this.imports);
                output.procesScope = (PAT.BPEL.LTS.activity.Scope)vc.BpelProcess;
                output.generateID();
                vc.BpelProcess = output;
            }
            return transitions;
        }

        public override string ToString(XMLFormatterInfo info)
        {
            StringBuilder sb = new StringBuilder();
            // Returns the process XML text followed by a line break.
            sb.AppendLine(this.ToXML(info).ToString());
            return sb.ToString();
        }

        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            // Leaves this process unchanged and returns a new one in which only the root scope
            // carries the new timer; the ID is recomputed for it.
            BPELProcess output = new BPELProcess();
            output.setBPELProcess(this.version, this.targetNamespace, this.processName, this.procesScope,
                    this.allPartnerLinks, this.properties, this.expressionLanguages, this.messageTypes, this.elementTypes,
                    this.xsdTypes, this.processElement, this.imports);
            output.procesScope = (PAT.BPEL.LTS.activity.Scope)procesScope.SetTimer(newTimerID, clocks);
            output.generateID();
            return output;
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            // These header values are written into info before the root scope is serialised with
            // the same info object; processNamespace is filled from version.
            info.targetNamespace = this.targetNamespace;
            info.processName = this.processName;
            info.processNamespace = this.version;
            info.processElement = this.processElement;
            info.imports = this.imports;

            return procesScope.ToXML(info);
        }

        /// <summary>
        /// Named property together with its list of aliases, both kept by reference.
        /// </summary>
        public class BProperty : BProcess
        {
            public XName name;
            public List<BPropertyAlias> aliases = new List<BPropertyAlias>();

            public BProperty(List<BPropertyAlias> aliases, XName name)
            {
                this.aliases = aliases;
                this.name = name;
            }
        }

        /// <summary>
        /// Property alias: the property name, the variable type it applies to, a message part, and
        /// a location expression with its namespace prefixes.
        /// </summary>
        public class BPropertyAlias : BProcess
        {
            public XName propertyName;
            public VarType varType;
            public MyDictionary<string, string> nsMapping;
            public MessageVarType.Part part;
            public Expression location;

            public BPropertyAlias(XName propertyName, VarType varType, MessageVarType.Part part, Expression location, MyDictionary<string, string> nsMapping)
            {
                this.propertyName = propertyName;
                this.varType = varType;
                this.part = part;
                this.location = location;
                this.nsMapping = nsMapping;
            }
        }
    }
}
