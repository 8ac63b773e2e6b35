/*
 * Holds the module's shared settings: switches and thresholds, display labels and event-name
 * templates, option values, the backtick codes that begin the process ID strings built by the
 * activity constructors, XML attribute names, file paths and namespace strings. Const members are
 * fixed when compiled, while the static fields start at the shown values and can be reassigned
 * while running.
 */
using PAT.BPEL.LTS.expression;
using static PAT.BPEL.Specification;


namespace PAT.BPEL.Utility
{
    public class BPELConstant
    {

        /// <summary>
        /// Const values like these switches are embedded where they are used, so changing one
        /// requires rebuilding every assembly that reads it.
        /// </summary>
        public const bool TerminateForBadActivity = true;
        
        public const bool SkipInitialAndEndActivity = true;

        public const bool IsRuntimeRefinement = false;

        public enum EvaluationType {Overhead,Conformance};
        /// <summary>
        /// CurrEvaluationMode is a mutable static starting at Overhead, so readers see any change
        /// made at run time.
        /// </summary>
        public static EvaluationType CurrEvaluationMode = EvaluationType.Overhead;
        
        public const int ConditionalPriorityArrayLength = 100;

        public const int SynchrnousOverhead = 50;
        /// <summary>
        /// Unlike the const thresholds around them, these response-time values are static fields
        /// and can be reassigned at run time.
        /// </summary>
        public static int BackupServiceResponseTime = 100;
        public static double BackupServiceResponseTimePercentage = 0.5;
        /// <summary>
        /// Static initializers run in declaration order, so SimulationOutputFilePath takes
        /// DefaultDir's value when the type initializes; reassigning DefaultDir later does not
        /// change it.
        /// </summary>
        public static string DefaultDir = @"D:\C_Drive\Desktop\";
        //to store path for simulation.
        public static string SimulationOutputFilePath = BPELConstant.DefaultDir;

        public const int TotalRoundOfSimulation = 1;

        public const double DecideResponseTimeStarting = 0.00;
        public const double ResponseTimeConformance = 0.9;

        public const double ExceedThreshold = 1000.00;
        
        public static byte EmptyAOID = 0;
        /// <summary>
        /// Two-argument format with no separator between arguments: formatting 3 and 7 gives t37.
        /// </summary>
        public const string RTParamStringTemplate = "t{0}{1}";
        public static string ResponseTimeDelayInteger = "@";
        public const double PercentageOfWorstCase = 0.9;
        
        public const bool IsMonitoring = true;
        
        
        public const bool UseConcreteService = true;


        public const bool LogNormalTrace = true;
        public const bool AlwaysAdapt = true;
        public const bool ShowProcess = true;

        #region bpel display node as checker
        public static string BadStateDisplayName = @"[BadState]";
        public static string GoodStateDisplayName = @"[Accept]";
        #endregion


        #region simulation placeholder as String
        public const string PlaceHolder_Delay = "d";
        public const string PlaceHolder_Runtime = "r";
        #endregion

        //this is used to determine if the object should be simplified in render, forexample,
        //$Assign act <> Event reply -> $Assign act <> Skip;
        public const bool IsSimplifyAction = true;
        public const bool IsSimplifyInvoke = true;

        #region bpel_text_Node
        public const string EVENT_TERMINATION = "terminate";
        /// <summary>
        /// Three-part event name joined by underscores; formatting a, b and c gives a_b_c.
        /// </summary>
        public const string PCSPEventName = "{0}_{1}_{2}";
        public const string INITIAL_EVENT = "init";
        /// <summary>
        /// Label of silent steps, used by Assign for its move to Skip in both synthesis and
        /// verification.
        /// </summary>
        public const string TAU = "τ";
        public const string ASSIGN_TEXT = "assign";
        public const string Event_Receive_Prefix = "receive_";
        public const string Event_InitialReceive_Prefix = "initialReceive_";
        #endregion

        /// <summary>
        /// Each DefaultOption constant has a matching mutable Option field below with the same
        /// starting value, so the defaults stay available after the options change.
        /// </summary>
        public const bool DefaultOption_IsDataAbstracted = true;
        public const SimulationType DefaultOption_SimulationType = SimulationType.Synthesis;
        public const RTLevelType DefaultOption_RTLevel = RTLevelType.Service;
        public const TimeUnitType DefaultOption_TimeUnit = TimeUnitType.MilliSeconds;

        public static bool Option_IsDataAbstracted = true;
        public static SimulationType Option_SimulationType= SimulationType.Synthesis;
        public static RTLevelType Option_RTLevel = RTLevelType.Service;
        public static TimeUnitType Option_TimeUnit = TimeUnitType.MilliSeconds;

        public const bool UseAndOr = false;
        //if the probability of dispatching is not set, all dispatching event is blocked by setting this value
        public const double DEFAULT_BLOCKRATE = 0.2;

        public const int QUEUE_BOUND = 2;

        public const bool LogNoAdaptation = true;

        public const string UNINITIALIZED_VARIABLE = "(uninitialized)";
        public const string PARTS_NO_AVAILABLE = "(no parts)";


        #region Engine param
        public const string ENGINE_SYNTHESIZE_OPERATION_LEVEL_CONSTRAINT = "Synthesize operation level constraint";
        public const string ENGINE_SYNTHESIZE_SERVICE_LEVEL_CONSTRAINT = "Synthesize service level constraint";
        #endregion


        #region ID constant
        public const string DEFAULTNAMESPACE = "0";
        
        /// <summary>
        /// DISTINCTVAR is the first character of every prefix below, and DELIM is the separator
        /// between the parts of an ID string.
        /// </summary>
        public const string DISTINCTVAR = "`";
        public const string DELIM = "$";

        /// <summary>
        /// Every prefix is three characters, a backtick and two digits, and each value is distinct;
        /// constructors append the first part ID directly after the prefix with no separator.
        /// </summary>
        public const string ASSIGN = "`01";
        public const string ACTIVITY = "`02";
        public const string AGENT = "`03";
        public const string ASSIGN_AEXPRESSION = "`04";
        public const string ASSIGN_COPY = "`05";
        public const string ASSIGN_DIRECTREF = "`06";
        public const string ASSIGN_LITERAL = "`07";
        public const string ASSIGN_LVALUEEXPRESSION = "`08";
        public const string ASSIGN_PARTNERLINKREF = "`09";
        public const string ASSIGN_PROPERTYREF = "`10";
        public const string ASSIGN_VARIABLEREF = "`11";
        public const string COMPENSATE = "`12";
        public const string EMPTY = "`13";
        public const string FLOW = "`14";
        public const string FOREACH = "`15";
        public const string FOREACH_COMPLETIONCONDITION = "`16";
        public const string INVOKE = "`17";
        public const string PICKRECEIVE = "`18";
        public const string PICKRECEIVE_ONALARM = "`19";
        public const string PICKRECEIVE_ONMESSAGE = "`20";
        public const string REPEATUNTIL = "`21";
        public const string REPLY = "`22";
        public const string RETHROW = "`23";
        public const string SCOPE = "`24";
        public const string SCOPE_CORRELATIONSET = "`25";
        public const string SCOPE_VARIABLE = "`26";
        public const string SEQUENCE = "`27";
        public const string SWITCH = "`28";
        public const string SWITCH_CASE = "`29";
        public const string TERMINATE = "`30";
        public const string THROW = "`31";
        public const string WAIT = "`32";
        public const string WHILE = "`33";

        public const string CONSTANTEXPRESSION = "`34";
        public const string ELEMENTVARTYPE = "`35";
        public const string EXPRESSION = "`36";
        public const string EXPRESSIONLANGUAGE = "`37";
        public const string LVALUEEXPRESSION = "`38";
        public const string MESSAGEVARTYPE = "`39";
        public const string MESSAGEVARTYPE_PART = "`40";
        public const string XPATHEXPRESSIONBPEL20 = "`41";
        public const string XSDTYPEVARTYPE = "`42";
        public const string EVENTHANDLER = "`43";
        public const string FAULTHANDLER = "`44";
        public const string LINK = "`45";
        public const string CATCH = "`46";
        public const string COMPENSATIONHANDLER = "`47";
        public const string MAINPROCESS = "`48";
        public const string STOP = "`49";
        public const string SKIP = "`50";
        public const string TERMINATIONHANDLER = "`51";

        public const string PARTNERLINK = "`52";

        public const string BADSTATE = "`53";
        public const string GOODSTATE = "`54";
        #endregion



        #region compiler attributes
        public const string Attr_Parameter = "parameterName";
        public const string Attr_ResponseTimeTag = "responseTimeTag";
        public static string Attr_TimerID = "TimerID";
        public static string Attr_AOID = "AOID";
        public const string Attr_IsBadState = "isBadState";
        public const string Attr_MaxNumOfLoop = "maxNumOfLoop";
        public const string Attr_ResponseTimeInMs = "responseTimeInMSec";
        #endregion

        #region File path related
        /// <summary>
        /// Paths are rooted at the application's base directory and built in declaration order:
        /// Modules under it, BPEL under Modules, BPELExamples under BPEL.
        /// </summary>
        public static string ModulePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Modules");
        public static string BPELPath = System.IO.Path.Combine(ModulePath, "BPEL");
        public static string BPELExamplePath = System.IO.Path.Combine(BPELPath, "BPELExamples");
        public static string BPELExample_AssertionFileName = "Assertion.txt";
        #endregion
        
        #region compiler address space
        public static string BPELExtensionNamespace = "http://bpel-extension.example/BPEL";

        //xpath don't support $ in name
        public static string AssertVarNamespace = "";
        /// <summary>
        /// AssertVarScopeKey is the same $ character as DELIM.
        /// </summary>
        public static string AssertVarScopeKey="$";
        #endregion

        public static string BPELExtensionWithDot = ".bpel";
        /// <summary>
        /// A dot, the same character Assign inserts between scope text and activity name in its
        /// display label.
        /// </summary>
        public static string ScopeNamesDelimiter = ".";
        /// <summary>
        /// One placeholder wrapped in single quotes; formatting Main yields 'Main'.
        /// </summary>
        public static string ProcessNameFormat = "'{0}'";


        /// <summary>
        /// Mutable static, off at start.
        /// </summary>
        public static bool ShowDefaultHandler = false;
        /// <summary>
        /// Format for while parameters; index 2 gives t_while_2.
        /// </summary>
        public static string WhileParam = "t_while_{0}";

        public static bool ORNonDetermism = false;
    }
}
