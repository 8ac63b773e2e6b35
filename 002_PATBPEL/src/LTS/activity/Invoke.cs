/*
 * Models a BPEL invoke as a step of the labelled transition system used for verification and
 * response-time synthesis, and writes it back as XML. In verification, a synchronous invoke runs
 * in two phases. From Ready it sends the request and becomes a new Invoke in WaitingForReply,
 * which later takes the response and becomes Skip; an asynchronous invoke goes straight to Skip.
 * Steps never change an Invoke: getWaitingInvoke and SetTimer build copies that share its names,
 * variables and correlation lists. With WSDL, requests and responses pass through per-operation
 * message queues in a cloned BPELValuation, so the incoming configuration stays untouched.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

using static PAT.BPEL.Assertions.DataStore;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.SemanticModels.LTS;
using PAT.Common.Classes.SemanticModels.LTS;

using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.Environment;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.other;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Utility;
using System.Diagnostics;
using PAT.BPEL.Environment.evaluator;
using PAT.BPEL.ServiceSimulation;
using System.Threading;
using PAT.BPEL.PPL;

namespace PAT.BPEL.LTS.activity
{
    public class Invoke : Activity
    {
        /// <summary>
        /// Ready means the request has not been sent yet; WaitingForReply is only reached by a
        /// synchronous invoke after sending, through getWaitingInvoke.
        /// </summary>
        public enum Status
        {
            Ready, WaitingForReply
        }

        /// <summary>
        /// Names as written in the BPEL source; they feed labels, queue keys and variable lookups,
        /// and they are the names ToXML writes when no WSDL is used.
        /// </summary>
        public string partnerLinkName;
        public string operationName;
        public string inputVarName;
        public string outputVarName;

        /// <summary>
        /// For transforming BPEL to PTSTA, we need instances of each class keeping those items
        /// </summary>
        public PAT.BPEL.LTS.other.PartnerLink partnerLink;
        /// <summary>
        /// Resolved counterparts of the names; ToXML reads them only when info.withWSDL is true, so
        /// partnerLink and operation must be set in that mode.
        /// </summary>
        public Scope.Variable inputVar;
        public Scope.Variable outputVar;
        /// <summary>
        /// In WSDL mode the operation decides whether the invoke is synchronous; portType together
        /// with operationName keys the message queue.
        /// </summary>
        public MyOperation operation;
        public XName portType;
        /// <summary>
        /// Only the constructor sets this, so a change of phase produces a new Invoke rather than
        /// an assignment here.
        /// </summary>
        private Status InvokeStatus = Status.Ready;

        /// <summary>
        /// The initializers are replaced by the constructor arguments, so these lists are shared by
        /// reference with every copy made by getWaitingInvoke and SetTimer.
        /// </summary>
        public List<Scope.CorrelationSet> initCorrelationsInput = new List<Scope.CorrelationSet>();
        public List<Scope.CorrelationSet> initCorrelationsOutput = new List<Scope.CorrelationSet>();
        public List<Scope.CorrelationSet> assertCorrelationsInput = new List<Scope.CorrelationSet>();
        public List<Scope.CorrelationSet> assertCorrelationsOutput = new List<Scope.CorrelationSet>();
        public List<Scope.CorrelationSet> joinCorrelationsInput = new List<Scope.CorrelationSet>();
        public List<Scope.CorrelationSet> joinCorrelationsOutput = new List<Scope.CorrelationSet>();

        /// <summary>
        /// Clock used in response-time constraints; 0 means no timer has been assigned yet, which
        /// is how SetTimer and ToXML test it.
        /// </summary>
        public byte TimerID;
        public ResponseTimeParameter ResponseTimeParameter;

        public Invoke(string partnerLinkName, string operationName, string inputVarName, string outputVarName, PartnerLink partnerLink, Scope.Variable inputVar, Scope.Variable outputVar, MyOperation operation, 
            XName portType, Status invokeStatus, List<Scope.CorrelationSet> initCorrelationsInput, List<Scope.CorrelationSet> initCorrelationsOutput, List<Scope.CorrelationSet> assertCorrelationsInput,
            List<Scope.CorrelationSet> assertCorrelationsOutput, List<Scope.CorrelationSet> joinCorrelationsInput, List<Scope.CorrelationSet> joinCorrelationsOutput, byte TimerID, Activity act)
            : base(act)
        {
            this.partnerLinkName = partnerLinkName;
            this.operationName = operationName;
            this.inputVarName = inputVarName;
            this.outputVarName = outputVarName;

            // A fresh response-time parameter of the Invoke kind for this partner link and
            // operation, with an empty final argument.
            this.ResponseTimeParameter = new ResponseTimeParameter(ResponseTimeParameter.OperationType.Invoke, partnerLinkName, operationName, "");

            this.partnerLink = partnerLink;
            this.inputVar = inputVar;
            this.outputVar = outputVar;
            this.operation = operation;
            this.portType = portType;
            this.InvokeStatus = invokeStatus;

            this.initCorrelationsInput = initCorrelationsInput;
            this.initCorrelationsOutput = initCorrelationsOutput;
            this.assertCorrelationsInput = assertCorrelationsInput;
            this.assertCorrelationsOutput = assertCorrelationsOutput;
            this.joinCorrelationsInput = joinCorrelationsInput;
            this.joinCorrelationsOutput = joinCorrelationsOutput;

            this.TimerID = TimerID;

            // Builds a key from the fields in a fixed order, starting with a fixed prefix and
            // ending each part with "$", then appends the ProcessID set by the base constructor.
            // DataManager.InitializeProcessID turns the key into the new ProcessID, and because
            // the status is part of the key, a Ready and a WaitingForReply copy of the same invoke
            // get different keys.
            StringBuilder xp = new StringBuilder(50);

            xp.Append("`17");
            xp.Append(BPELUtility.GetProcessID(partnerLinkName));
            xp.Append("$");
            xp.Append(BPELUtility.GetProcessID(operationName));
            xp.Append("$");

            xp.Append(BPELUtility.GetProcessID(inputVarName));
            xp.Append("$");

            xp.Append(BPELUtility.GetProcessID(outputVarName));
            xp.Append("$");


            xp.Append(BPELUtility.GetProcessID(partnerLink));
            xp.Append("$");

            xp.Append(BPELUtility.GetProcessID(inputVar));
            xp.Append("$");

            xp.Append(BPELUtility.GetProcessID(outputVar));
            xp.Append("$");

            xp.Append(BPELUtility.GetProcessID(this.operation));
            xp.Append("$");

            xp.Append(BPELUtility.GetProcessID(portType));
            xp.Append("$");

            xp.Append(BPELUtility.GetProcessID(InvokeStatus));
            xp.Append("$");

            // Correlation sets are appended in list order, so the same sets in another order give
            // a different key.
            foreach (Scope.CorrelationSet correlationSet in initCorrelationsInput)
            {
                xp.Append(BPELUtility.GetProcessID(correlationSet));
                xp.Append("$");
            }
            foreach (Scope.CorrelationSet correlationSet in initCorrelationsOutput)
            {
                xp.Append(BPELUtility.GetProcessID(correlationSet));
                xp.Append("$");
            }
            foreach (Scope.CorrelationSet correlationSet in assertCorrelationsInput)
            {
                xp.Append(BPELUtility.GetProcessID(correlationSet));
                xp.Append("$");
            }
            foreach (Scope.CorrelationSet correlationSet in assertCorrelationsOutput)
            {
                xp.Append(BPELUtility.GetProcessID(correlationSet));
                xp.Append("$");
            }
            foreach (Scope.CorrelationSet correlationSet in joinCorrelationsInput)
            {
                xp.Append(BPELUtility.GetProcessID(correlationSet));
                xp.Append("$");
            }
            foreach (Scope.CorrelationSet correlationSet in joinCorrelationsOutput)
            {
                xp.Append(BPELUtility.GetProcessID(correlationSet));
                xp.Append("$");
            }

            xp.Append(this.ProcessID);

            ProcessID = DataManager.InitializeProcessID(xp.ToString());
       }

        /// <summary>
        /// With WSDL an operation is synchronous when it declares an output message; without WSDL
        /// it is synchronous when an output variable name is given. Example: outputVarName "resp"
        /// gives true, while "" or null gives false.
        /// </summary>
        public bool IsSynchronous(ConfigInfo ci)
        {
            if (ci.withWSDL())
            {

                return operation.getOutputMessage() != null;
            }
            else
            {
                return !string.IsNullOrEmpty(outputVarName);
            }
        }

        /// <summary>
        /// Name-only check used by Execute, which has no ConfigInfo; in WSDL mode it can answer
        /// differently from the overload above if the operation's output message and the output
        /// variable don't match.
        /// </summary>
        public bool IsSynchronous()
        {
            return !string.IsNullOrEmpty(outputVarName);
        }

        /// <summary>
        /// Returns the successors for verification; an empty list means the invoke is blocked in
        /// this state, because its request queue is full or no response has arrived yet.
        /// </summary>
        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> list = new List<VerificationConfiguration>();

            // The send phase covers asynchronous invokes and synchronous ones still Ready; the
            // else branch is the receive phase of a synchronous invoke in WaitingForReply.
            if ((!IsSynchronous(eStep.ConfigInfo)) || ((IsSynchronous(eStep.ConfigInfo)) && (this.InvokeStatus == Status.Ready)))
            {
                if (eStep.ConfigInfo.withWSDL())
                {
                    MessageQueue q;
                    MessageQueueDic queues = eStep.BPELGlobalEnv.MsgQueDic;
                    // A full queue blocks the send by returning no successors, so the invoke can
                    // only proceed in a state where the queue has room.
                    if (queues.TryGetMessageQueue(portType, operationName, out q) && q.IsFull())
                    {
                        return new List<VerificationConfiguration>();
                    }
                    else
                    {
                        //create an clone
                        BPELValuation newGlobalEnv = eStep.BPELGlobalEnv.GetBPELClone();
                        // The request goes into the clone, so eStep.BPELGlobalEnv and its queues
                        // stay as they were; the input variable is cast to MessageValue and must
                        // hold a message.
                        MessageValue msg = null;
                        msg = (MessageValue)newGlobalEnv.resolveVariable(inputVarName, eStep.ConfigInfo);

                        MessageQueueDic rooms = newGlobalEnv.MsgQueDic;
                        MessageQueue room = null;
                        // Existence is tested on the original dictionary, then the queue is
                        // created on or fetched from the clone's. A new queue gets capacity 1 for
                        // a synchronous operation and 2 for an asynchronous one.
                        if (queues.TryGetMessageQueue(portType, operationName, out q) == false)
                        {
                            int capacity = 2;
                            if (IsSynchronous(eStep.ConfigInfo))
                            {
                                capacity = 1;
                            }
                            else
                            {
                                capacity = 2;
                            }

                            room = rooms.CreateNewMessageQueue(portType, operationName, capacity);
                        }
                        else
                        {
                            room = newGlobalEnv.MsgQueDic.GetMessageQueue(portType, operationName);
                        }

                        // The request is tagged Request, while the receive phase below only
                        // proceeds when the queue's first message is a Response.
                        room.Enqueue(msg, MessageValue.MessageType.Request);

                        AddVerificationInvokeList(list, newGlobalEnv, eStep.ConfigInfo);
                    }

                }
                else
                {
                    // Without WSDL nothing is queued and the unchanged environment is passed on,
                    // so the step only changes the control state.
                    AddVerificationInvokeList(list, eStep.BPELGlobalEnv, eStep.ConfigInfo);
                }
            }
            else
            {

                if (eStep.ConfigInfo.withWSDL())
                {
                    MessageQueue q;
                    MessageQueueDic queueDic = eStep.BPELGlobalEnv.MsgQueDic;

                    if (queueDic.TryGetMessageQueue(portType, operationName, out q))
                    {
                        //q should not be empty
                        //the first msg should be a response
                        if (!q.IsEmpty() && q.IsFirstMsgOfType(MessageValue.MessageType.Response))
                        {
                            // The assertion expects the response to be the only entry, matching
                            // the one-slot queue created for synchronous operations.
                            Debug.Assert(q.Count() == 1);
                            BPELValuation newGlobalEnv = eStep.BPELGlobalEnv.GetBPELClone();
                            // The dequeue works on the clone's queue, not on q, so the original
                            // configuration still holds the response.
                            MessageQueue room = newGlobalEnv.MsgQueDic.GetMessageQueue(portType, operationName);
                            MessageValue msg = room.Dequeue();

                            if (eStep.ConfigInfo.withWSDL())
                            {
                                // The response's values overwrite the output variable through
                                // ReplaceValues; the variable must hold a MessageValue or the cast
                                // throws.
                                MessageValue variable = (MessageValue)newGlobalEnv.resolveVariable(outputVarName, eStep.ConfigInfo);
                                variable.ReplaceValues(msg);
                            }
                            AddVerificationInvokeReplyList(list, newGlobalEnv, eStep.ConfigInfo);
                        }
                        else
                        {
                            // No response at the head of the queue yet, so there are no successors
                            // and the invoke keeps waiting.
                            return new List<VerificationConfiguration>();
                        }
                    }
                    else
                    {
                        // A waiting invoke relies on the queue created in its send phase; if that
                        // queue is absent, this throws.
                        throw new Exception("Impossible");
                    }
                }
                else
                {
                    // Without WSDL the receive phase needs no message and simply moves to Skip
                    // with the same environment.
                    AddVerificationInvokeReplyList(list, eStep.BPELGlobalEnv, eStep.ConfigInfo);
                }

            }

            return list;
        }

        /// <summary>
        /// Response Time
        /// </summary>

        private string getResponseTimeParamName()
        {
            // Name used as the key into Simulator.PartnerServiceToStipulatedRT, derived from the
            // partner link name.
            return ResponseTimeParameter.GetParamName(this.partnerLinkName);
        }

        /// <summary>
        /// Simulation step: a synchronous invoke blocks the current thread for its response time
        /// and reports that time with the action label; an asynchronous one only reports the label.
        /// </summary>
        public override void Execute()
        {
            if (this.IsSynchronous())
            {
                // The stipulated time is adjusted by HandleRLTCExecute and then passed to
                // Thread.Sleep, which reads it as milliseconds; a missing key makes the dictionary
                // throw KeyNotFoundException.
                int responseTime = Simulator.PartnerServiceToStipulatedRT[getResponseTimeParamName()];
                responseTime = BPELUtility.HandleRLTCExecute(responseTime);
                Thread.Sleep(responseTime);
                Simulator.ServiceAdapter.SyncUpdateQueue(this.getActionName(), (double)responseTime);
            }
            else
            {
                Simulator.ServiceAdapter.SyncUpdateQueue(this.getActionName());
            }
            
        }

        private string getActionName()
        {
            // The format only has placeholder {1}, so the label is "invoke_" followed by the
            // operation name. Example: operation "order" gives "invoke_order"; verification and
            // synthesis both use this label.
            string str = "invoke_{1}";
            string str_ = string.Format(str, this.partnerLinkName, this.operationName);
            return str_;
        }



        /// <summary>
        /// Every synthesis step that is not a bad state leads to Skip; only asynchronous invokes
        /// leave out the response-time inequality on the timer.
        /// </summary>
        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> list = new List<SynthesizeConfiguration>();

            // A bad state offers a single τ transition into BadState, carrying the unchanged
            // environment, constraint and delay.
            if (IsBadState == true)
            {
                list.Add(new SynthesizeConfiguration(new BadState(eStep), "τ", BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true));

                return list;
            }
            else
            {
                Constraint constraint; ResponseTimeDelay delay; 

                if ((!IsSynchronous(eStep.ConfigInfo)) || ((IsSynchronous(eStep.ConfigInfo)) && (this.InvokeStatus == Status.Ready)))
                {
                    // Constraint and delay are cloned before the timer inequality is added, so the
                    // objects held by eStep are not changed; with no constraint, both are passed
                    // on unchanged and nothing is added.
                    if (IsSynchronous(eStep.ConfigInfo) && (this.InvokeStatus == Status.Ready))
                    {
                        constraint = eStep.RTConstraint;
                        delay = eStep.RTDelay;

                        if (constraint != null)
                        {
                            constraint = eStep.RTConstraint.Clone();
                            delay = eStep.RTDelay.Clone();
                            // Example: with TimerID 2 the cloned constraint gains a ResponseTime
                            // inequality on clock 2 named after this invoke's parameter, and the
                            // cloned delay records the same parameter.
                            constraint.AddParInequality(this.TimerID, TimerOperationType.ResponseTime, this.ResponseTimeParameter.GetParamName());
                            delay.AddParameter(this.ResponseTimeParameter);
                        }

                        this.AddSynthesisInvokeList(list, eStep, constraint, delay);
                    }
                    else
                    {
                        // Asynchronous invokes pass the incoming constraint and delay through
                        // unchanged.
                        this.AddSynthesisInvokeList(list, eStep, eStep.RTConstraint, eStep.RTDelay);
                    }
                }
                else
                {
                    // The receive phase adds the same timer inequality and delay parameter, again
                    // on clones.
                    constraint = eStep.RTConstraint;
                    delay = eStep.RTDelay;

                    if (constraint != null)
                    {
                        constraint = eStep.RTConstraint.Clone();
                        delay = eStep.RTDelay.Clone();
                        constraint.AddParInequality(this.TimerID, TimerOperationType.ResponseTime, this.ResponseTimeParameter.GetParamName());
                        delay.AddParameter(this.ResponseTimeParameter);
                    }
                    this.AddSynthesisInvokeReplyList(list, eStep, constraint, delay);
                }

                return list;
            }
        }

        /// <summary>
        /// Copy of this invoke with only the status changed to WaitingForReply; the timer and every
        /// shared list are kept.
        /// </summary>
        private Invoke getWaitingInvoke()
        {
            return new Invoke(this.partnerLinkName, this.operationName, this.inputVarName, this.outputVarName, this.partnerLink, this.inputVar, this.outputVar,
                this.operation, this.portType,
                Status.WaitingForReply, this.initCorrelationsInput, this.initCorrelationsOutput, this.assertCorrelationsInput, this.assertCorrelationsOutput,
                this.joinCorrelationsInput, this.joinCorrelationsOutput, this.TimerID, new Activity(this));
        }

        /// <summary>
        /// Successor of the send phase: a synchronous Ready invoke goes to its waiting copy,
        /// anything else goes to Skip. Both carry the getActionName label and the given
        /// environment.
        /// </summary>
        public void AddVerificationInvokeList(List<VerificationConfiguration> list, BPELValuation newGlobalEnv, ConfigInfo ci)
        {
            string actionName = getActionName();

            if (IsSynchronous(ci) && this.InvokeStatus == Status.Ready)
                list.Add(new VerificationConfiguration(getWaitingInvoke(), actionName, null, newGlobalEnv));
            else
                list.Add(new VerificationConfiguration(new Skip(), actionName, null, newGlobalEnv));
        }

        /// <summary>
        /// The receive phase always ends in Skip with the environment it is given.
        /// </summary>
        public void AddVerificationInvokeReplyList(List<VerificationConfiguration> list, BPELValuation newGlobalEnv, ConfigInfo ci)
        {
            string actionName = getActionName();
            
            list.Add(new VerificationConfiguration(new Skip(), actionName, null, newGlobalEnv));
        }

        /// <summary>
        /// Both synthesis helpers build the same Skip successor with the environment unchanged; its
        /// last argument marks it bad when BPELUtility.IsBadState reports so for this step.
        /// </summary>
        public void AddSynthesisInvokeList(List<SynthesizeConfiguration> list, SynthesizeConfiguration eStep, Constraint TheConstraint, ResponseTimeDelay RTDelay)
        {
            BPELValuation TheEnv = eStep.BPELGlobalEnv;
            ConfigInfo ci = eStep.ConfigInfo;
            string actionName = getActionName();

            list.Add(new SynthesizeConfiguration(new Skip(), actionName, null, TheEnv, false, TheConstraint, RTDelay, BPELUtility.IsBadState(eStep, this)));
        }

        public void AddSynthesisInvokeReplyList(List<SynthesizeConfiguration> list, SynthesizeConfiguration eStep, Constraint TheConstraint, ResponseTimeDelay RTDelay)
        {
            string actionName = getActionName();

            BPELValuation TheEnv = eStep.BPELGlobalEnv;
            ConfigInfo ci = eStep.ConfigInfo;

            list.Add(new SynthesizeConfiguration(new Skip(), actionName, null, TheEnv, false, TheConstraint, RTDelay, BPELUtility.IsBadState(eStep, this)));
        }


        /// <summary>
        /// Registers this invoke's response-time parameter with clocks. An invoke that already has
        /// a nonzero TimerID keeps it and returns itself. One with TimerID 0 is bound to newTimerID
        /// and a copy with that ID is returned, leaving this object unchanged. Example: TimerID 0
        /// and newTimerID 3 register clock 3 and return a copy with TimerID 3.
        /// </summary>
        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            if (TimerID != 0)
            {
                clocks.AddParInequality(TimerID, ResponseTimeParameter);
                return this;
            }
            else
            {
                clocks.AddParInequality(newTimerID, ResponseTimeParameter);

                return new Invoke(this.partnerLinkName, this.operationName, this.inputVarName, this.outputVarName, this.partnerLink, this.inputVar, this.outputVar,
                    this.operation, this.portType,
                    this.InvokeStatus, this.initCorrelationsInput, this.initCorrelationsOutput, this.assertCorrelationsInput, this.assertCorrelationsOutput,
                    this.joinCorrelationsInput, this.joinCorrelationsOutput, newTimerID, new Activity(this));

            }
        }

        /// <summary>
        /// Adds one correlation element per set to xfCorrs with the given initiate value and
        /// pattern; an empty set adds nothing.
        /// </summary>
        public void handleCorrelation(XMLFormatter xfCorrs, HashSet<Scope.CorrelationSet> set, string initiate, string pattern, string ns)
        {
            XMLFormatter xfCorr;
            foreach (Scope.CorrelationSet corr in set)
            {
                xfCorr = new XMLFormatter("correlation", ns);
                xfCorr.AddAttribute("set", corr.name);
                xfCorr.AddAttribute("initiate", initiate);
                xfCorr.AddAttribute("pattern", pattern);
                xfCorrs.AddContent(xfCorr.ToXML());
            }
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = null;
            // A waiting invoke is written as invokeWaiting, so the two phases can be told apart in
            // the output.
            if (InvokeStatus == Status.Ready)
            {
                xf = new XMLFormatter("invoke", info.processNamespace);
            }
            else
            {
                xf = new XMLFormatter("invokeWaiting", info.processNamespace);
            }
            // Each category's input and output lists are split into sets found in both, input only
            // and output only. Example: init input {A, B} and init output {B, C} give B as
            // request-response, A as request and C as response. Duplicates within a list collapse
            // in the HashSet.
            HashSet<Scope.CorrelationSet> inAndOut = new HashSet<Scope.CorrelationSet>(initCorrelationsInput);
            inAndOut.IntersectWith(initCorrelationsOutput);
            HashSet<Scope.CorrelationSet> inOnly = new HashSet<Scope.CorrelationSet>(initCorrelationsInput);

            inOnly.ExceptWith(inAndOut);
            HashSet<Scope.CorrelationSet> outOnly = new HashSet<Scope.CorrelationSet>(initCorrelationsOutput);
            outOnly.ExceptWith(inAndOut);
            HashSet<Scope.CorrelationSet> inAndOut2 = new HashSet<Scope.CorrelationSet>(assertCorrelationsInput);
            inAndOut2.IntersectWith(assertCorrelationsOutput);
            HashSet<Scope.CorrelationSet> inOnly2 = new HashSet<Scope.CorrelationSet>(assertCorrelationsInput);
            inOnly2.ExceptWith(inAndOut2);
            HashSet<Scope.CorrelationSet> outOnly2 = new HashSet<Scope.CorrelationSet>(assertCorrelationsOutput);
            outOnly2.ExceptWith(inAndOut2);

            HashSet<Scope.CorrelationSet> inAndOut3 = new HashSet<Scope.CorrelationSet>(joinCorrelationsInput);
            inAndOut3.IntersectWith(joinCorrelationsOutput);
            HashSet<Scope.CorrelationSet> inOnly3 = new HashSet<Scope.CorrelationSet>(joinCorrelationsInput);
            inOnly3.ExceptWith(inAndOut3);
            HashSet<Scope.CorrelationSet> outOnly3 = new HashSet<Scope.CorrelationSet>(joinCorrelationsOutput);
            outOnly3.ExceptWith(inAndOut3);

            xf.AddAttribute(this.GetStandardAttribute(info));
            if (portType != null)
                xf.AddAttribute("portType", info.getShortName(portType, xf));
            // Without WSDL the source names are written; with WSDL the names come from the
            // resolved objects, and null variables leave their attribute out.
            if (info.withWSDL == false)
            {
                xf.AddAttribute("partnerLink", partnerLinkName);
                xf.AddAttribute("operation", operationName);
                if (inputVarName != null) xf.AddAttribute("inputVariable", inputVarName);
                if (outputVarName != null) xf.AddAttribute("outputVariable", outputVarName);
            }
            else
            {
                xf.AddAttribute("partnerLink", partnerLink.name);
                xf.AddAttribute("operation", operation.getName());
                if (inputVar != null) xf.AddAttribute("inputVariable", inputVar.name);
                if (outputVar != null) xf.AddAttribute("outputVariable", outputVar.name);
            }

            System.Xml.Linq.XName timerAttrName;
            // The timer attribute lives in the BPEL extension namespace and is written only once a
            // nonzero timer has been assigned.
            if (TimerID != 0)
            {
                timerAttrName = System.Xml.Linq.XName.Get(BPELConstant.Attr_TimerID, BPELConstant.BPELExtensionNamespace);
                xf.AddAttribute(timerAttrName, PAT.BPEL.PPL.Constraint.ClockToString(this.TimerID));
            }
            xf.AddContent(this.GetStandardElements(info));

            // Init sets get initiate "yes", assert sets "no" and join sets "join". Within each
            // category they are written as request-response, request, then response. The
            // correlations element is added only when at least one list is non-empty.
            string requestOnly = "request", responseOnly = "response", requestResponse = "request-response";
            if (initCorrelationsInput.Count > 0 || initCorrelationsOutput.Count > 0
                || assertCorrelationsInput.Count > 0 || assertCorrelationsOutput.Count > 0
                || joinCorrelationsInput.Count > 0 || joinCorrelationsOutput.Count > 0)
            {
                XMLFormatter xfCorrs = new XMLFormatter("correlations", info.processNamespace);
                handleCorrelation(xfCorrs, inAndOut, "yes", requestResponse, info.processNamespace);
                handleCorrelation(xfCorrs, inOnly, "yes", requestOnly, info.processNamespace);
                handleCorrelation(xfCorrs, outOnly, "yes", responseOnly, info.processNamespace);

                handleCorrelation(xfCorrs, inAndOut2, "no", requestResponse, info.processNamespace);
                handleCorrelation(xfCorrs, inOnly2, "no", requestOnly, info.processNamespace);
                handleCorrelation(xfCorrs, outOnly2, "no", responseOnly, info.processNamespace);

                handleCorrelation(xfCorrs, inAndOut3, "join", requestResponse, info.processNamespace);
                handleCorrelation(xfCorrs, inOnly3, "join", requestOnly, info.processNamespace);
                handleCorrelation(xfCorrs, outOnly3, "join", responseOnly, info.processNamespace);
                xf.AddContent(xfCorrs.ToXML());
            }



            return xf.ToXML();
        }
    }
}
