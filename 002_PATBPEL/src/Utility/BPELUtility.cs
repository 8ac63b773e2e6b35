/*
 * Static helpers for the BPEL module. They cover synthesis-state handling: building the initial
 * configuration, expanding Skip and receive steps, and depth-first sorting of reached states into
 * good and bad lists. Other helpers check response times against a shared Z3 context, fan work out
 * to the thread pool, form Cartesian products and map WSDL qualified names. The rest handle paths,
 * text files and message boxes. State is static and process-wide: an XML cache, one Z3 context,
 * and a lock that every satisfiability call in HandleRLTCExecute takes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Web;
using System.Xml;
using PAT.BPEL.PPL;
using PAT.BPEL.LTS;
using PAT.BPEL.LTS.@base;
using System.Windows.Forms;
using System.Web.Services.Description;
using System.Collections;
using System.Linq;
using System.Threading;
using PAT.BPEL.Exp;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.Ultility;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.ModuleInterface;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Environment;
using PAT.BPEL.BPELParser.utility;
using static PAT.BPEL.ServiceSimulation.Simulator;
using PAT.BPEL.ServiceRuntime;
using PAT.BPEL.Z3;
using static PAT.BPEL.Assertions.DataStore;

namespace PAT.BPEL.Utility
{
    public class BPELUtility
    {
         #region constructor
         public BPELUtility()
         {
         }
         #endregion
       

         //store all processed xml
        public static MyDictionary<string, XElement> urlToXElementMap = new MyDictionary<string, XElement>();

        /// <summary>
        /// Created once with MODEL set to "true" and reused by every HandleRLTCExecute call. It is
        /// only touched while SpinLock is held.
        /// </summary>
        private static Microsoft.Z3.Context ctx = new Microsoft.Z3.Context(new Dictionary<string, string>() { { "MODEL", "true" } });

        /// <summary>
        /// Plain monitor object, not a spin lock. It guards the Z3 call together with the two SAT
        /// statistics counters.
        /// </summary>
        private static object SpinLock = new object();

        /// <summary>
        /// The starting synthesis configuration uses the event name "init", a new BPELValuation,
        /// and the given constraint and response-time delay.
        /// </summary>
        public static SynthesizeConfiguration GetInitialConfig(BProcess proc,Constraint c,ResponseTimeDelay rt)
        {
            return new SynthesizeConfiguration(proc, "init", null, new BPELValuation(), false, c, rt, false);
        }

        /// <summary>
        /// Works on a new array from ToArray, so source is left as it was. It walks from the last
        /// index down to start+1 and swaps each slot with a random index from 0 to i inclusive.
        /// When start is at least Length-1, no swap happens.
        /// </summary>
        public static T[] Shuffle<T>(IEnumerable<T> source, Random rng, int start)
        {
            T[] result = source.ToArray();
            for (int i = result.Length - 1; i > start; i--)
            {
                int swapIndex = rng.Next(i + 1);
                T tmp = result[i];
                result[i] = result[swapIndex];
                result[swapIndex] = tmp;
            }

            return result;
        }

        /// <summary>
        /// Conjoins rLTC with the timer constraint r = runtimeValue. Example: runtimeValue 120
        /// yields rLTC AND (r == 120).
        /// </summary>
        public static void ExtractRLTC(LogicExpression rLTC, int runtimeValue,out LogicExpression ProcessedRLTCLogicExpression)
        {
            // Extract "r = runtimeValue"
            var runtimeConstraint = Constraint.NewConstraints();
            runtimeConstraint.AddInequality("r" ,TimerOperationType.Equals,runtimeValue);
            ProcessedRLTCLogicExpression = new AndExpression(rLTC, new ConstraintExpression(runtimeConstraint));
        }

        public static bool IsBadState(SynthesizeConfiguration currConfig, Activity currAct)
        {
            return currConfig.IsBadState || currAct.IsBadState;
        }

        /// <summary>
        /// A Skip configuration is replaced by its local one-step successors, and each successor
        /// takes over the Skip's Event and DisplayName. Configurations that are neither Skip nor
        /// receive pass through unchanged.
        /// </summary>
        public static SynthesizeConfiguration[] HandleSynthesizeConfiguraiton(SynthesizeConfiguration[] configurations)
        {
            var returnConfigs = new List<SynthesizeConfiguration>();
            foreach(SynthesizeConfiguration sc in configurations){
              if(sc.BpelProcess is Skip){
                  var processedList = new List<SynthesizeConfiguration>();
                  processedList.AddRange(sc.MakeOneMoveLocal());
                  foreach(var newConfig in processedList){
                      newConfig.Event = sc.Event;
                      newConfig.DisplayName = sc.DisplayName;
                  }
                  
                  returnConfigs.AddRange(processedList);
              }else if(sc.Event.StartsWith("initialReceive_") || sc.Event.StartsWith("receive_")) {
                  returnConfigs.AddRange(sc.MakeOneMoveLocal());
              }else{
                  returnConfigs.Add(sc);
              }
            }
            return returnConfigs.ToArray();
        }

        //executes the RTLC and returns the calculated runtimevalue
        //will return the given runtimevalue if the runtimevalue is arbitrary
        public static int HandleRLTCExecute(int responseTime)
        {
            int returnVal = responseTime;
            LogicExpression processedRLTCLogicExpression;
            // The runtime value in the constraint is the runtime's current delay in milliseconds,
            // not responseTime. It is conjoined with the current state's constraint triple.
            BPELUtility.ExtractRLTC(ServiceAdapter.CurrState.cTriple.GetConjunctExpression(), (int)PAT.BPEL.ServiceSimulation.Simulator.ServiceRuntime.GetDelayInMilliseconds(), out processedRLTCLogicExpression);

            // Only SynchronousAdaptive mode checks satisfiability; every other mode returns
            // responseTime unchanged.
            if (PAT.BPEL.ServiceSimulation.Simulator.ServiceRuntime.CurrentMode == RuntimeEngine.Mode.SynchronousAdaptive)
            {
                var isSat = false;
                // Serializes use of the shared static Z3 context and the updates to
                // ServiceAdapter's call count and time total.
                lock (SpinLock)
                {
                    DateTime start = DateTime.Now;
                    isSat = Z3.Z3.CheckSatisfiability(ctx, processedRLTCLogicExpression, PAT.BPEL.ServiceSimulation.Simulator.PartnerServiceToStipulatedRTSpec, true);
                    TimeSpan satCallTime = DateTime.Now - start;
                    ServiceAdapter.TotalSATCallCnt++;
                    ServiceAdapter.TotalSATCallTime += satCallTime.Milliseconds;
                }
                // An unsatisfiable result changes the outcome only in Conformance evaluation.
                // There, the backup response time replaces responseTime and the backup-call
                // counter goes up by one.
                if (!isSat && BPELConstant.CurrEvaluationMode == BPELConstant.EvaluationType.Conformance)
                {
                    //return the backup service result in the SynchronousAdaptive algorithm
                    returnVal = BPELConstant.BackupServiceResponseTime;
                    PAT.BPEL.ServiceSimulation.Simulator.ServiceRuntime.BackupServiceCallsCnt++;
                }
            }

            return returnVal;
        }

        public static string GetWhileParamsName(int whileCounter)
        {
            return String.Format(BPELConstant.WhileParam, whileCounter);
        }

        /// <summary>
        /// Runs every action but the last on the thread pool and the last on the calling thread,
        /// then blocks until all pooled actions have signalled. A null or empty array returns at
        /// once.
        /// </summary>
        public static void ThreadPoolInvoke(params Action[] actions)
        {
            if (actions == null || actions.Length == 0)
                return;

            int length = actions.Length;
            AutoResetEvent[] waitHandlers = new AutoResetEvent[length - 1];

            for(int actionCount = 0; actionCount < length - 1; actionCount++)
            {
                var action = actions[actionCount];
                var waitHandler = new AutoResetEvent(false);
                waitHandlers[actionCount] = waitHandler;
                // The action and its handle are declared inside the loop, so each closure captures
                // its own pair rather than a shared loop variable.
                Action<object> fakeAction = (object state) =>
                {
                    action();
                    waitHandler.Set();
                };

                ThreadPool.QueueUserWorkItem(new WaitCallback(fakeAction));
            }
            
            actions[length - 1]();
            // With a single action the handle array is empty, and WaitHandle.WaitAll does not
            // accept an empty array, so the wait is skipped.
            if (waitHandlers.Length > 0)
                WaitHandle.WaitAll(waitHandlers);
        }

        /// <summary>
        /// Drops empty lists first, so they do not zero the product. Each result index is then
        /// decoded as a mixed-radix number, and the first list varies fastest. With no non-empty
        /// lists, the result is one empty list.
        /// </summary>
        public static List<List<T>> CartesianProductFilterEmptyElement<T>(List<List<T>> sets1)
        {
            List<List<T>> sets2 = new List<List<T>>();
            foreach (List<T> list in sets1)
            {
                if (list.Count > 0)
                {
                    sets2.Add(list);
                }
            }

            List<List<T>> res = new List<List<T>>();
            int numOfRes = 1;
            for (int i = 0; i < sets2.Count; ++i)
            {
                numOfRes *= sets2[i].Count;
            }
            for (int i = 0; i < numOfRes; ++i)
            {
                int divideBy = 1;
                List<T> array = new List<T>();
                foreach (List<T> v in sets2)
                {
                    // Example: lists [a,b] and [x,y,z] give 6 results. For i=3, the first digit is
                    // 3%2=1 (b), divideBy becomes 2, and the second digit is (3/2)%3=1 (y), so the
                    // result is [b,y].
                    array.Add(v[(i / divideBy) % v.Count]);
                    divideBy *= v.Count;
                }
                res.Add(array);
            }
            return res;
        }

        public static void CheckGoodStateAndSkip(List<SynthesizeConfiguration> collection, out bool hasGoodState, out bool hasSkip)
        {
            hasSkip = false;
            hasGoodState = false;
            for (int index = 0; index < collection.Count; index++)
            {
                if (collection[index].BpelProcess is Skip)
                    hasSkip = true;
                else if (collection[index].BpelProcess is GoodState)
                    hasGoodState = true;

                // Stops scanning once both flags are set, since neither can change after that.
                if (hasSkip && hasGoodState)
                    break;
            }
        }

        /// <summary>
        /// Iterative depth-first search over MakeOneMove successors, with duplicates found through
        /// each configuration's GetID string. Reached states whose process is GoodState or Skip go
        /// to goodStateList and BadState goes to badStateList. None of these are expanded further;
        /// all other new states are pushed.
        /// </summary>
        public static void DFS(SynthesizeConfiguration initial, out List<SynthesizeConfiguration> goodStateList, out List<SynthesizeConfiguration> badStateList)
        {
            goodStateList = new List<SynthesizeConfiguration>();
            badStateList = new List<SynthesizeConfiguration>();

            StringHashTable reachableStates = new StringHashTable(Ultility.MC_INITIAL_SIZE);

            Stack<SynthesizeConfiguration> stack = new Stack<SynthesizeConfiguration>(1024);
            initial.SetTimer();
            // The initial ID is recorded before the loop, so a path back to it is not re-expanded.
            // The initial configuration itself is never added to either list.
            reachableStates.Add(initial.GetID());
            stack.Push(initial);

            do
            {
                var popedSC = stack.Pop();
                IEnumerable<ConfigurationBase> configurations = popedSC.MakeOneMove();
                foreach (var c in configurations)
                {
                    string str = c.GetID();

                    if (!reachableStates.ContainsKey(str))
                    {
                        reachableStates.Add(str);
                        var currentSC = (SynthesizeConfiguration)c;
                        var currentBProcess = currentSC.BpelProcess;
                        if (currentBProcess is GoodState || currentBProcess is Skip)
                        {
                            goodStateList.Add(currentSC);
                        }
                        else if (currentBProcess is BadState)
                        {
                            badStateList.Add(currentSC);
                        }
                        else
                        {
                            stack.Push(currentSC);
                        }
                    }
                }

            } while (stack.Count != 0);
        }

        public static string DecodeXPathExpression(string xpathExpression)
        {
            // Turns entity references such as &lt; back into their characters.
            return HttpUtility.HtmlDecode(xpathExpression);
        }

        public enum MessageType {Error, Warn};

        public static string GetFileProblemMsg(string path)
        {
            return String.Format(
                        "The BPEL Document '{0}' contains following problem:\r\n",
                        System.IO.Path.GetFileName(path)
                        );
        }

        /// <summary>
        /// Returns -1 for every input; exp is not read.
        /// </summary>
        public static int EvaluateForExpression(Expression exp)
        {
            return -1;
        }

        public static string GetDefaultXSDPath()
        {
            return BPELUtility.GetDefaultXSDPath("");
        }

        /// <summary>
        /// Prefers BaseDirectory/Modules/BPEL/BPELParser/DefaultXSD/. If that folder is missing, it
        /// uses BaseDirectory/BPELParser/DefaultXSD/ without checking that this one exists. An
        /// empty fileName returns the folder path with its trailing separator.
        /// </summary>
        public static string GetDefaultXSDPath(string fileName)
        {
            var defaultXSDPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modules", "BPEL", "BPELParser", "DefaultXSD") + System.IO.Path.DirectorySeparatorChar;
            if (!System.IO.Directory.Exists(defaultXSDPath))
            {
                defaultXSDPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BPELParser", "DefaultXSD") + System.IO.Path.DirectorySeparatorChar;
            }
            return System.IO.Path.Combine(defaultXSDPath, fileName);
        }

        public static string GetInitialReceiveActionName(string responseTimeTag)
        {
            return String.Format("initialReceive_{0}", responseTimeTag);
        }

        public static string GetSpecificationProcessName(string filePath)
        {
            return String.Format(BPELConstant.ProcessNameFormat, System.IO.Path.GetFileNameWithoutExtension(filePath));
        }

        /// <summary>
        /// Null gives "" and a BProcess gives its stored ProcessID. Any other object is mapped
        /// through DataManager.InitializeProcessID of its ToString text, so a bool, for example,
        /// contributes the ID of "True" or "False".
        /// </summary>
        public static string GetProcessID(object bp)
        {
            if(bp == null)
                return "";
            else if (bp is BProcess)
                return ((BProcess)bp).ProcessID;
            else
                return DataManager.InitializeProcessID(bp.ToString());
        }

        /// <summary>
        /// Skips text and comment nodes. LINQ First throws InvalidOperationException when xe has no
        /// element child.
        /// </summary>
        public static XElement GetFirstChildElement(XElement xe)
        {
            return xe.Nodes().OfType<XElement>().First();
        }

        public static XmlQualifiedName XNameToQName(XName g)
        {
            return new XmlQualifiedName(g.LocalName, g.NamespaceName);
        }

        public static System.Text.StringBuilder newStringBuilder()
        {
            return new System.Text.StringBuilder();
        }

        /// <summary>
        /// Sum of the geometric series a + ar + ar² + …, which is a/(1-r) for |r| below 1.
        /// </summary>
        public static float GPInfiniteSum(float a, float r)
        {
            return a / (1 - r);
        }

        /// <summary>
        /// Example: blockRate 0.5 gives 0.5/(1-0.5) = 1.0. A blockRate of 1 gives float infinity,
        /// and one above 1 gives a negative value.
        /// </summary>
        public static float GetInfiniteBlockRate(float blockRate)
        {
            //a=blockrate. r=blockrate for all the steps coming after the first step
            return GPInfiniteSum(blockRate, blockRate);
        }

        /// <summary>
        /// Splits name at the first colon. A prefix is looked up among the WSDL's namespace
        /// bindings and then the local ones. A name without a prefix, or with a prefix that matches
        /// nothing, falls back to the WSDL target namespace.
        /// </summary>
        public static XName QNameToXName(String name, ServiceDescription wsdl, XmlQualifiedName[] localXMLQualifiedName)
        {
            List<XmlQualifiedName> lisaa = new List<XmlQualifiedName>(wsdl.Namespaces.ToArray());
            lisaa.AddRange(localXMLQualifiedName);

            int ind = name.IndexOf(":");
            String namespaceUri = wsdl.TargetNamespace;
            String localName = name;

            if (ind >= 0)
            {
                string namespacePrefix = name.Substring(0, ind);
                localName = name.Substring(ind + 1);

                // The loop does not stop at a match, so the last binding with that prefix wins,
                // and local bindings, added after the WSDL's, override it.
                foreach (XmlQualifiedName nameSpace in lisaa) {
                    if (nameSpace.Name == namespacePrefix)
                    {
                        namespaceUri = nameSpace.Namespace;
                    }
                }
            }
            return XName.Get(localName, namespaceUri);
        }

        /// <summary>
        /// Builds up to two candidate strings. If any WSDL namespace URI equals xName's namespace,
        /// both become "namespaceURI:localName". If the target namespace matches, local is reset to
        /// the bare local name. qName must equal one of them; when neither condition holds, both
        /// stay empty, so only an empty qName compares equal.
        /// </summary>
        public static Boolean IsEqual(String qName, XName xName, ServiceDescription wsdl)
        {
            XmlQualifiedName[] namespaces = wsdl.Namespaces.ToArray();
            String namespacePrefix = "";
            String local = "";
            foreach (XmlQualifiedName nameSpace in namespaces)
            {
                if (nameSpace.Namespace == xName.NamespaceName)
                {
                    namespacePrefix = xName.NamespaceName + ":" + xName.LocalName;
                    local = xName.NamespaceName + ":" + xName.LocalName;
                }
            }
            if (wsdl.TargetNamespace == xName.NamespaceName)
            {
                local = xName.LocalName;
            }

            return qName == namespacePrefix || qName == local;      
        }

        //remove the quotes from the start and the end
        public static string ElimFileNameQuote(String FileNameWithQuote)
        {
            // Trim removes every leading and trailing double quote, not just one pair.
            return FileNameWithQuote.Trim(new Char[] { '"' });
        }       

        /// <summary>
        /// The trailing backslash makes Uri treat the path as a directory, so relative URIs
        /// resolved against it land inside the folder rather than beside it.
        /// </summary>
        public static Uri ToUri(System.IO.DirectoryInfo di)
        {
            var path = di.FullName;
            if (!di.FullName.EndsWith(@"\")) path += @"\";
            return new Uri(path);
        }
        
        public static bool IsNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static void ShowErrMessage(string name)
        {
            ShowMessage(name, MessageType.Error);
        }

        public static void ShowWarnMessage(string name)
        {
            ShowMessage(name, MessageType.Warn);
        }

        /// <summary>
        /// Errors use the Hand icon and warnings the Warning icon, both captioned "PAT 3"; any
        /// other value shows nothing.
        /// </summary>
        private static void ShowMessage(string name, MessageType mt)
        {
            switch (mt)
            {
                case MessageType.Error:
                    MessageBox.Show(name, "PAT 3", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    break;
                case MessageType.Warn:
                    MessageBox.Show(name, "PAT 3", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                default:
                    break;
            }
        }

        public static bool ShowCofirmMessage(string name)
        {
            DialogResult dialogResult = MessageBox.Show(name, "PAT 3", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (dialogResult == DialogResult.Yes)
                return true;
            else return false;
        }

        /// <summary>
        /// Path.Combine is used, so an absolute relativeURL replaces baseURL completely.
        /// </summary>
        public static string resolve(string baseURL, string relativeURL)
        {
            return System.IO.Path.Combine(baseURL, relativeURL);
        }

        /// <summary>
        /// Returns the reverse of the set's enumeration order; the set itself is not changed.
        /// </summary>
        public static List<T> ReverseHashSet<T>(HashSet<T> str)
        {
            List<T> ret = new List<T>();
            foreach (T t in str)
            {
                ret.Add(t);
            }
            ret.Reverse();
            return ret;
        }

        /// <summary>
        /// FileInfo.OpenText reads the file as UTF-8, and the whole content is read at once.
        /// </summary>
        public static String ReadTextFile(string path)
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(path);

            System.IO.StreamReader sr = fi.OpenText();
            String ret = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            return ret;
        }
    }
}
