/*
 * Builds a checkable model from a BPL specification text. A config compiler splits out the BPEL
 * file contents and the assertion text. Each BPEL file is validated, compiled and translated into
 * an LTS process, which is stored as a Definition under its process name. The assertion text is
 * then run through an ANTLR lexer, parser and tree walker, which can add further definitions and
 * assertions. Response-time parameters, response tags and reply activities gathered during
 * translation are indexed per process and later drive synthesis starts in SimulationInitialization
 * and GetProcessNames. Parsing runs inside the shared-data lock taken in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using PAT.BPEL;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using PAT.BPEL.Environment;
using System.Linq;
using PAT.BPEL.Assertions;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.compiler;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.LTS;
using PAT.BPEL.PPL;
using PAT.BPEL.ConfigParser;
using PAT.BPEL.Environment.@base;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELObject;
using PAT.Common.Classes.LTS;
using PAT.BPEL.Utility;
using PAT.Common.Classes.Ultility;
using PAT.BPEL.Synthesis;

namespace PAT.BPEL
{
    public class Specification : SpecificationBase
    {
        public enum RTLevelType
        {
            Service = 0,
            Operation = 1
        }

        public enum SimulationType
        {
            Synthesis = 0,
            Verification = 1
        }

        public enum TimeUnitType
        {
            Seconds = 0,
            MilliSeconds = 1
        }

        /// <summary>
        /// Holds this specification's own DataStore and option snapshot, so each specification
        /// carries separate copies.
        /// </summary>
        public SharedDataObjects SharedData;        
        public Dictionary<string, DSynthesizeConfiguration> rootConfigs = new Dictionary<string, DSynthesizeConfiguration>(); 

        /// <summary>
        /// These are static, so only one value is active at a time; LockSpecificationData
        /// overwrites them from SharedData.
        /// </summary>
        public static TimeUnitType TimeUnit;
        public static RTLevelType RTLevel;
        public static bool IsDataAbstracted;  
        public static bool? CollectDataOperationEvent = null;

        public Dictionary<string, Dictionary<int, DSynthesizeConfiguration>> IndexToConfigs = new Dictionary<string, Dictionary<int, DSynthesizeConfiguration>>(); 
        /// <summary>
        /// Keyed by process name. ParseSpec adds one entry per BPEL file, and the assertion section
        /// may add more, which the post-parse RTParams step handles.
        /// </summary>
        public Dictionary<string, Definition> DefinitionDatabase = new Dictionary<string, Definition>(16);
        public Dictionary<string, ChannelQueue> ChannelDatabase = new Dictionary<string, ChannelQueue>(8);                           
        public Dictionary<string, string> BPELPathContentMap = new Dictionary<string, string>();
        /// <summary>
        /// Keys have the form "process.tag" as built by GetResponseTagID; for example, process P
        /// and tag r1 give "P.r1".
        /// </summary>
        public Dictionary<string, List<Reply>> BPELResponseTagIDToReply = new Dictionary<string, List<Reply>>();           

        public BPELValuation SpecValuation = new BPELValuation();
        /// <summary>
        /// Maps each process name to the response-time parameters found during translation.
        /// Definitions created by the assertion section get theirs copied or merged after parsing.
        /// </summary>
        public Dictionary<string, HashSet<ResponseTimeParameter>> RTParams = new Dictionary<string, HashSet<ResponseTimeParameter>>();
        /// <summary>
        /// Maps each process name to the response-tag names from translation; GetProcessNames
        /// expands tagged processes using these lists.
        /// </summary>
        public Dictionary<string, List<string>> RTTags = new Dictionary<string, List<string>>();

        public Specification(string spec)
            : this(spec, "", "")
        {
        }

        /// <summary>
        /// The lock is grabbed before SharedData exists. The finally block releases it even when
        /// parsing throws, so a failed parse cannot leave the shared data locked.
        /// </summary>
        public Specification(string spec, string option, string filePath)
            : base(spec,filePath)
        {
            Ultility.GrabSharedDataLock();
            SharedData = new SharedDataObjects();
            Ultility.LockSharedData(this);
            try
            {
                ParseSpec(spec, option, filePath);
            }
            finally
            {
                Ultility.UnLockSharedData(this);
            }
        }

        string GetResponseTagID(string processName, string bpelResponseTagName)
        {
            return processName + "." + bpelResponseTagName;
        }

        /// <summary>
        /// Dictionary.Add throws if the same process and tag pair is already present, so
        /// registering one process twice fails.
        /// </summary>
        public void AddBPELResponseTagIDToReplyToSpec(Dictionary<string, List<Reply>> dic, string processName)
        {
            foreach (var item in dic)
            {               
                BPELResponseTagIDToReply.Add(GetResponseTagID(processName, item.Key), item.Value);
            }            
        }

        /// <summary>
        /// RTParams must have an entry for the process or the indexer throws. The set is scanned
        /// once, keeping the names of While-type parameters; GetNonWhileRTParamsInString returns
        /// the complement.
        /// </summary>
        public List<string> GetWhileRTParamsInString(string processName)
        {
            var val = RTParams[processName];
            List<string> list = new List<string>();
            foreach (var item in val)
            {
                if (item.OptType == ResponseTimeParameter.OperationType.While)
                {
                    list.Add(item.GetParamName());
                }
            }
            return list;
        }

        public List<string> GetNonWhileRTParamsInString(string processName)
        {
            var val = RTParams[processName];
            List<string> list = new List<string>();
            foreach (var item in val)
            {
                if (item.OptType != ResponseTimeParameter.OperationType.While)
                {
                    list.Add(item.GetParamName());
                }
            }
            return list;
        }

        public List<Reply> GetBPELResponseTagIDToReply(string processName, string bpelResponseTagName)
        {
            string ID = GetResponseTagID(processName, bpelResponseTagName);
            Debug.Assert(BPELResponseTagIDToReply.ContainsKey(ID));
            return BPELResponseTagIDToReply[ID];
        }

        /// <summary>
        /// Returns the names of every parameter of the process except those bound to the given
        /// response tag. For example, with a tagged r1 and b tagged r2, asking for r1 yields {b}.
        /// The asserts only run in debug builds; in release a missing process makes the indexer
        /// throw KeyNotFoundException.
        /// </summary>
        public HashSet<string> getParams(string processName, string responseTagName)
        {
            Debug.Assert(RTParams.ContainsKey(processName));
            Debug.Assert(!string.IsNullOrEmpty(responseTagName));

            HashSet<string> val = new HashSet<string>();
            foreach (ResponseTimeParameter item in RTParams[processName])
            {
                if (item.ResponseTimeTag != responseTagName)
                {
                    val.Add(item.GetParamName());
                }
            }
            return val;
        }

        /// <summary>verify the LTSProc is a proper translation of OProc</summary>
        public void Verify(OProcess OProc, BPELProcess LTSProc)
        {
            // Both sides are rendered to XML and compared as whole strings, so any textual
            // difference counts as a mismatch. On a mismatch both texts go to debug output before
            // the exception is thrown.
            string OProcStr = OProc.ToXML(new XMLFormatterInfo(true)).ToString();
            string LTSProcStr = LTSProc.ToXML(new XMLFormatterInfo(true, true)).ToString();
            if (OProcStr != LTSProcStr)
            {
                Debug.WriteLine("====NotEqual=====");
                Debug.WriteLine(OProcStr);
                Debug.WriteLine("===================");
                Debug.WriteLine(LTSProcStr);
                Debug.WriteLine("====NotEqualEnd=====");
                throw new Exception("There are not the same!");
            }
            Debug.WriteLine("There are the same!!!!");
        }

        
        /// <param name="bpelPath">path of the bpel file</param>
        public BPELProcess Compile(string bpelPath, string content, out LTSFormatterInfo info)
        {
            // The existence check sits outside the try, so a missing file gives a plain Exception.
            // Any failure inside the try is wrapped in BPELParsingException with the file-problem
            // message prefixed.
            if (File.Exists(bpelPath))
            {
                try
                {
                    //Perform a static analysis of BPEL, i.e, compilation
                    BPELCompilerDriver comp = new BPELCompilerDriver();
                    // The steps run in a fixed order: validate the parsed XML, compile it to the
                    // object model, and translate that to LTS form. Then tags are recorded, the
                    // translation is validated, replies are indexed and Verify cross-checks the
                    // result. The out parameter is assigned only on success, since every failure
                    // rethrows.
                    XElement XElementARGS = XElement.Parse(content);
                    BPELValidator validator = new BPELValidator(XElementARGS);
                    validator.ValidateBPEL();
                    OProcess OProc = comp.Compile(XElementARGS, new Uri(bpelPath), this);
                    LTSFormatterInfo infoTemp = new LTSFormatterInfo(OProc.wsdlRegistry);
                    BPELProcess LTSProc = (BPELProcess)OProc.ToLTSFormat(infoTemp);
                    info = infoTemp;
                    // RTTags.Add throws on a repeated process name, and the catch turns that into
                    // a BPELParsingException.
                    RTTags.Add(BPELUtility.GetSpecificationProcessName(bpelPath), infoTemp.GetResponseTagNames());                  
                    infoTemp.Validate(LTSProc);
                    AddBPELResponseTagIDToReplyToSpec(infoTemp.BPELResponseTagToReply, BPELUtility.GetSpecificationProcessName(bpelPath));
                    Verify(OProc, LTSProc);
                    return LTSProc;
                }
                catch (Exception e)
                {
                    throw new BPELParsingException(BPELUtility.GetFileProblemMsg(bpelPath) + e.Message, e);
                }
            }
            else
            {
                throw new Exception(String.Format("BPEL file'{0}' does not exist!", bpelPath));
            }
        }


        protected virtual void ParseSpec(string bplText, string option, string filePath)
        {
            // The static parsing flag stays set until the assertion section has been processed.
            SpecificationBase.IsParsing = true;

            BPLConfigCompilerDriver configCompiler = new BPLConfigCompilerDriver(bplText);
            BPELPathContentMap = configCompiler.PathContentMap;

            // Each BPEL path is compiled in turn. Its process name keys both DefinitionDatabase
            // and RTParams, so a duplicate name makes Add throw.
            foreach (var item in this.BPELPathContentMap) //Parsing BPEL files
            {
                string processName = BPELUtility.GetSpecificationProcessName(item.Key);
                LTSFormatterInfo info;
                BPELProcess LTSProc = Compile(item.Key, item.Value, out info);

                // DefinitionKey lets later code, including the RTParams copy step after assertion
                // parsing, find this process's parameter set.
                LTSProc.DefinitionKey = processName;

                RTParams.Add(processName, new HashSet<ResponseTimeParameter>(info.ResponseTimeParameters));

                // BPEL definitions get an empty parameter list, which is what GetProcessNames
                // checks when listing synthesis starts.
                Definition definition = new Definition(processName, new string[] { }, LTSProc);
                this.DefinitionDatabase.Add(processName, definition);
            }
            
            string assertionText = configCompiler.assertionText.Trim(); //Parsing assersions
            // An empty or whitespace-only assertion section skips the ANTLR pipeline and leaves
            // GlobalConstantDatabase unchanged.
            if (!String.IsNullOrEmpty(assertionText))
            {
                ICharStream charStream = new ANTLRStringStream(assertionText);
                BPLTreeLexer lexer = new BPLTreeLexer(charStream);
                ITokenStream bplTokenStream = new CommonTokenStream(lexer);
                BPLTreeParser parser = new BPLTreeParser(bplTokenStream);                
                parser.Spec = this;
                BPLTreeParser.specification_return r = parser.specification();
                CommonTreeNodeStream nodes = new CommonTreeNodeStream(r.Tree);
                nodes.TokenStream = bplTokenStream;
                // The walker is seeded with the name tables the parser collected, so it can
                // resolve identifiers while it builds definitions and assertions on this
                // specification.
                BPLTreeWalker walker = new BPLTreeWalker(nodes);
                walker.GlobalVarNames = parser.GlobalVarNames;
                walker.GlobalConstNames = parser.GlobalConstNames;
                walker.GlobalRecordNames = parser.GlobalRecordNames;
                walker.ChannelNames = parser.ChannelNames;
                walker.LTLStatePropertyNames = parser.LTLStatePropertyNames;
                walker.DefinitionNames = parser.DefinitionNames;
                walker.IsParameterized = parser.IsParameterized;
                walker.HasArbitraryProcess = parser.HasArbitraryProcess;
                walker.Spec = this;
                walker.program(option);
                this.GlobalConstantDatabase = walker.ConstantDatabase;
            }
            SpecificationBase.IsParsing = false;
            // Definitions added by the assertion section have no RTParams entry yet. A plain BPEL
            // process copies the set of its source definition, looked up by DefinitionKey. An
            // interleaving takes the union over each of its definition keys, and the set discards
            // repeats. Other process types get no entry.
            foreach (var item in DefinitionDatabase)
            {
                if (!RTParams.ContainsKey(item.Key))
                {
                    var process = item.Value.Process;
                    if (process is BPELProcess)
                    {
                        var BP = (BPELProcess)process;
                        // A new set is built, so a later change to one process's parameters does
                        // not reach the other.
                        RTParams.Add(item.Key, new HashSet<ResponseTimeParameter>(RTParams[BP.DefinitionKey]));
                    }
                    else if (process is BPELProcessInterleave)
                    {
                        var BPI = (BPELProcessInterleave)process;
                        RTParams.Add(item.Key, new HashSet<ResponseTimeParameter>());
                        foreach (var defKey in BPI.DefinitionKeys)
                        {
                            foreach (var r in RTParams[defKey])
                            {
                                RTParams[item.Key].Add(r);
                            }
                        }
                    }
                }
            }            

            // Assertions are initialized last, after every definition and RTParams entry exists.
            foreach (var item in AssertionDatabase) //Initialize assertions.
            {
                item.Value.Initialize(this);
            }
        }
        
        /// <summary>
        /// Requires exactly one entry in BPELResponseTagIDToReply. It also treats the first
        /// assertion as a BPELSynthesisResponseTime; any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public DSynthesizeConfiguration GetSynthesizedRLTCInitialState()
        {
            if (this.BPELResponseTagIDToReply.Count != 1)
            {
                throw new Exception("This method can only be call when there is only one process.");
            }
            BPELSynthesisResponseTime ba = (BPELSynthesisResponseTime)(AssertionDatabase.First().Value);
            return ba.GetRLTCInitialState();
        }

        public override ConfigurationBase SimulationInitialization(string startingProcess1)
        {
            // The name has the form "process.tag" for synthesis; when there is no dot the tag is
            // null, and there are no response-time parameters to leave out and no reply to mark.
            string[] ss = startingProcess1.Split('.');
            string startingProcess = ss[0];
            string responseTagName = ss.Length > 1 ? ss[1] : null;
            ConfigurationBase initialStep = null;
            // In synthesis the definition is looked up by the part before the dot. For example,
            // "'P.r1" starts 'P with tag r1: the parameters not bound to r1 become
            // RTParams_ForInitialStateOnly, and r1's replies are marked as good states. In
            // verification the full name is used unchanged.
            if (BPELConstant.Option_SimulationType == Specification.SimulationType.Synthesis)
            {
                Definition processDefinition = DefinitionDatabase[startingProcess];
                initialStep = new SynthesizeConfiguration(processDefinition.Process, "init", null, SpecValuation, false, null, new ResponseTimeDelay(), false);
                SynthesizeConfiguration sc = initialStep as SynthesizeConfiguration;
                sc.ResponseTagName_ForInitialStateOnly = responseTagName;
                sc.RTParams_ForInitialStateOnly = responseTagName == null ? null : getParams(startingProcess, responseTagName);
                sc.Spec_ForInitialStateOnly = this;
                sc.Initialize(new HashSet<string>(), this);
                List<Reply> replies = responseTagName == null ? new List<Reply>() : GetBPELResponseTagIDToReply(startingProcess, responseTagName);
                // These Reply objects are the ones held in BPELResponseTagIDToReply, so the flag
                // stays on them after this call returns.
                foreach (Reply reply in replies)
                {
                    reply.IsGoodState = true;
                }
            }
            else
            {
                Definition processDefinition = DefinitionDatabase[startingProcess1];
                initialStep = new VerificationConfiguration(processDefinition.Process, "init", null, SpecValuation);
            }
            return initialStep;
        }

        /// <summary>
        /// Renders the specification back as text, one section each for constants, global
        /// variables, channels, process definitions, alphabets, declarations and assertions. Each
        /// optional section and its header appear only when non-empty, while the process-definition
        /// header is always written.
        /// </summary>
        public override string GetSpecification()
        {
            StringBuilder str = new StringBuilder();

            if (this.GlobalConstantDatabase != null && this.GlobalConstantDatabase.Count > 0)
            {
                str.AppendLine("//====================Global Constants====================");
                foreach (KeyValuePair<string, Expression> pair in this.GlobalConstantDatabase)
                {
                    // Literal values print their ExpressionID; other expressions print their
                    // string form.
                    if (pair.Value is ExpressionValue)
                    {
                        str.AppendLine("#define " + pair.Key + " " + pair.Value.ExpressionID + ";");
                    }
                    else
                    {
                        str.AppendLine("#define " + pair.Key + " " + ((object) pair.Value).ToString() + ";");
                    }
                }
            }

            if (this.SpecValuation.HasGlobalVars())
            {
                str.AppendLine("//====================Global Variable Definitions====================");
                foreach (var pair in this.SpecValuation.GetGlobalVarDic())
                {
                    str.AppendLine("var " + pair.Key + " = " + pair.Value + ";");
                }
            }

            if (this.ChannelDatabase.Count > 0)
            {
                str.AppendLine("//====================Channel Definitions====================");
                foreach (KeyValuePair<string, ChannelQueue> pair in this.ChannelDatabase)
                {
                    str.AppendLine("channel " + pair.Key + " " + Convert.ToString(pair.Value.Size) + ";");
                }
            }

            str.AppendLine("//====================Process Definitions====================");
            foreach (Definition definition in this.DefinitionDatabase.Values)
            {
                Definition definition1 = definition;
                str.AppendLine((definition1.GetFullDefinition() + "\r\n"));
            }

            str.AppendLine("\r\n");
            foreach (Definition definition in this.DefinitionDatabase.Values)
            {
                Definition definition1 = definition;
                if (definition1.AlphabetEvents != null)
                {
                    str.AppendLine("#alphabet " + definition1.Name + " {" + Ultility.PPStringList(definition1.AlphabetEvents) + "};");
                }
            }

            if (this.DeclarationDatabase.Count > 0)
            {
                str.AppendLine("\r\n//============================Declarations============================");
                foreach (KeyValuePair<string, Expression> pair in this.DeclarationDatabase)
                {
                    str.AppendLine("#define " + pair.Key + " " + pair.Value + ";");
                }
            }

            if (this.AssertionDatabase.Count > 0)
            {
                str.AppendLine("\r\n//============================Asserstion Definitions============================");
                foreach (KeyValuePair<string, AssertionBase> pair in this.AssertionDatabase)
                {
                    str.AppendLine("#assert " + pair.Key + ";");
                }
            }

            return str.ToString();
        }

        public void ClearDatabase()
        {
        }

        /// <summary>
        /// In synthesis only parameterless definitions are offered. Keys starting with an
        /// apostrophe expand to one "key.tag" entry per tag and need an RTTags entry; other keys
        /// are listed as they are. Plain names come first and each group is sorted, so "Q" plus
        /// "'P" with tags r2 and r1 give Q, 'P.r1, 'P.r2.
        /// </summary>
        public override List<String> GetProcessNames()
        {
            if (BPELConstant.Option_SimulationType == SimulationType.Synthesis)
            {
                List<string> tags = new List<string>();
                List<string> noneTags = new List<string>();
                foreach (var def in this.DefinitionDatabase)
                {
                    if (def.Value.Parameters.Length == 0)
                    {
                        if (def.Key.StartsWith("'"))
                        {
                            List<string> tlist = this.RTTags[def.Key];
                            foreach (var item in tlist)
                            {
                                tags.Add(def.Key + "." + item);
                            }
                        }
                        else
                        {
                            noneTags.Add(def.Key);
                        }
                    }
                }
                noneTags.Sort();
                tags.Sort();
                noneTags.AddRange(tags);
                return noneTags;
            }
            else
            {
                // Verification lists every definition name in dictionary order, with no filtering.
                List<String> list = new List<string>();
                foreach (var def in this.DefinitionDatabase)
                {
                    list.Add(def.Key);
                }
                return list;
            }
        }

        public override List<string> GetAllProcessNames()
        {
            List<string> list = new List<string>(DefinitionDatabase.Count);           
            return list;
        }

        public override List<String> GetGlobalVarNames()
        {
            // Names come from SpecValuation and are returned sorted.
            List<String> list = new List<string>();
            list.AddRange(this.SpecValuation.GetGlobalVars());
            list.Sort();
            return list;
        }

        public override List<string> GetChannelNames()
        {
            List<String> list = new List<string>();
            return list;
        }

        public override string[] GetParameterNames(string process)
        {
            return null;
        }

        public override void LockSpecificationData()
        {
            // Points the static DataStore.DataManager and the static option fields at this
            // specification's shared data, so code reading those statics sees this specification.
            DataStore.DataManager = this.SharedData.DataManager;
            this.SharedData.LockSpecificationData();
            TimeUnit = this.SharedData.TimeUnit;
            RTLevel = this.SharedData.RTLevel;
            IsDataAbstracted = this.SharedData.IsDataAbstracted;
        }
    }   

    public sealed class SharedDataObjects : SharedDataObjectBase
    {
        public DataStore DataManager;
        public bool IsDataAbstracted;
        public Specification.RTLevelType RTLevel;
        public Specification.TimeUnitType TimeUnit;

        /// <summary>
        /// Takes a snapshot of the BPELConstant options at construction, so later changes to those
        /// options do not alter an existing specification.
        /// </summary>
        public SharedDataObjects()
        {
            DataManager = new DataStore();
            IsDataAbstracted = BPELConstant.Option_IsDataAbstracted;
            RTLevel = BPELConstant.Option_RTLevel;
            TimeUnit = BPELConstant.Option_TimeUnit;
        }
    }
}
