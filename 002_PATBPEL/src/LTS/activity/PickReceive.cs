/*
 * Models a BPEL <pick>, or a <receive> when it holds a single receive-flagged message, as a
 * process that supports verification, response-time synthesis, live execution and XML output. The
 * constructor attaches a ResponseTimeParameter to each message and derives a ProcessID from the
 * children. SetTimer then rebuilds the activity with clocks assigned to messages and alarms, and
 * gives a pick a new AOId. The two MoveOneStep overloads produce successor configurations from
 * ready messages and from alarms, and AddReceiveList decides whether a fired message continues
 * into Skip or into its own activity. Execute instead sleeps and reports whichever of the message
 * or the alarm comes first, and ToXML writes the activity back out as <receive> or <pick>.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Text;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.other;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.Utility;
using PAT.BPEL.Environment;
using System.Diagnostics;
using static PAT.BPEL.ServiceSimulation.Simulator;
using PAT.BPEL.Synthesis;
using System.Threading;
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.PPL;

namespace PAT.BPEL.LTS.activity
{
    public class PickReceive : Activity
    {
        /// <summary>
        /// When true, the message branches are the activities that can start a new instance;
        /// GetStartActivities and the createInstance attribute written by ToXML both read it.
        /// </summary>
        public bool createInstanceFlag = false;
        /// <summary>
        /// Stays at EmptyAOID until SetTimer gives a pick a fresh id from the clock info; a receive
        /// keeps the empty value, and ToXML writes the attribute only once it has been assigned.
        /// </summary>
        public byte AOId = BPELConstant.EmptyAOID;

        public List<OnMessage> onMessages = new List<OnMessage>();
        public List<OnAlarm> onAlarms = new List<OnAlarm>();

        /// <summary>
        /// Stores the branches, attaches a ResponseTimeParameter to each message and registers a
        /// ProcessID built from the children, the flag and the base activity's ID.
        /// </summary>
        public PickReceive(List<OnMessage> onMessages, List<OnAlarm> onAlarms, bool createInstanceFlag, Activity act)
            : base(act)
        {
            // check onMessages and onAlarms are valid and refine input
            if (onMessages.Count > 1 && onAlarms.Count > 1)
            {
                throw new Exception("At most one onMessages and at most one onAlarms are allowed in pick ");
            }
            this.onMessages = onMessages;
            this.onAlarms = onAlarms;
            this.createInstanceFlag = createInstanceFlag;

            // In receive mode the single message gets a Receive-type parameter; otherwise every
            // message gets an OnMessage-type parameter, built from its partner link, operation and
            // response-time tag.
            if (isReceive(onMessages))
                onMessages[0].ResponseTimeParameter = new ResponseTimeParameter(ResponseTimeParameter.OperationType.Receive, onMessages[0].partnerLinkName, onMessages[0].operationName, onMessages[0].responseTimeTag);
            else
                foreach (OnMessage msg in onMessages)
                {
                    msg.ResponseTimeParameter = new ResponseTimeParameter(ResponseTimeParameter.OperationType.OnMessage, msg.partnerLinkName, msg.operationName, msg.responseTimeTag);
                }
            
            // The key is a fixed prefix, then each message ID followed by $, then a $ closing the
            // message list, the same for the alarms, then the flag and the base ProcessID. For
            // messages A and B, no alarms, flag F and base P it reads prefix + A$B$$$F$P; the
            // extra $ marks where each list ends.
            StringBuilder builder = new StringBuilder(50);
            builder.Append("`18");
            foreach (OnMessage msg in onMessages)
            {
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(msg));
                builder.Append("$");
            }
            builder.Append("$");
            foreach (OnAlarm alarm in onAlarms)
            {
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(alarm));
                builder.Append("$");
            }
            builder.Append("$");
            builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(createInstanceFlag));
            builder.Append("$");
            builder.Append(ProcessID);
            // Equal children, flag and base ID give an equal key string, which DataManager turns
            // into the stored ProcessID.
            ProcessID = DataManager.InitializeProcessID(builder.ToString());
        }

        /// <summary>
        /// Only an activity with createInstance set contributes start activities: every message
        /// branch in list order, and an empty list when the flag is false. Alarms are never
        /// included.
        /// </summary>
        public override List<OnMessage> GetStartActivities()
        {
            List<OnMessage> list = new List<OnMessage>();
            if (createInstanceFlag)
            {
                foreach (OnMessage onMsg in onMessages)
                {
                    list.Add(onMsg);
                }
            }
            return list;
        }

        /// <summary>
        /// Builds the alarm label from the XPath text of the for expression and a partner link
        /// name; for text X and link P the label is [onAlarm__X_P].
        /// </summary>
        private String getActionName(OnAlarm alarm, String partnerlinkName)
        {
            return String.Format("[onAlarm__{0}_{1}]", Expression.GetExpressionXPath(alarm.forExpr), partnerlinkName);
        }

        /// <summary>
        /// Labels a message transition receive_&lt;operation&gt; in receive mode and
        /// onMessage_&lt;operation&gt; in pick mode; operation order gives receive_order or
        /// onMessage_order.
        /// </summary>
        private String getActionName(OnMessage msg)
        {
            if (isReceive())
                return String.Format("receive_{1}", msg.partnerLinkName, msg.operationName);
            else
                return String.Format("onMessage_{1}", msg.partnerLinkName, msg.operationName);
        }

        /// <summary>
        /// Returns the parameters the constructor attached, one per message in list order.
        /// </summary>
        public List<ResponseTimeParameter> GetResponseTimeParameters()
        {
            List<ResponseTimeParameter> rts = new List<ResponseTimeParameter>();
            foreach (var onmsg in this.onMessages)
            {
                rts.Add(onmsg.ResponseTimeParameter);
            }
            return rts;
        }
        /// <summary>
        /// Returns a new PickReceive whose messages and alarms have been given clocks, each child's
        /// SetTimer recording its inequality in clocks. Children that already had a timer come back
        /// as the same objects, so they are shared with this instance, and the new constructor
        /// reassigns the ResponseTimeParameter of those messages.
        /// </summary>
        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            List<OnMessage> newOnMessages = new List<OnMessage>();
            List<OnAlarm> newOnAlarms = new List<OnAlarm>();
            foreach (OnMessage msg in onMessages)
            {
                newOnMessages.Add((OnMessage)msg.SetTimer(newTimerID, clocks));
            }
            int min = int.MaxValue;
            foreach (OnAlarm alarm in onAlarms)
            {
                min = Math.Min(alarm.forExpr.GetDelay(), min);
                newOnAlarms.Add((OnAlarm)alarm.SetTimer(newTimerID, clocks));
            }
            // The new instance recomputes its ProcessID from the timed children.
            PickReceive r = new PickReceive(newOnMessages, newOnAlarms, createInstanceFlag, new Activity(this));
            // Only a pick receives an AOId; a receive keeps EmptyAOID.
            if(!r.isReceive())
                r.AOId = clocks.GetNewAOID();
            return r;
        }
        /// <summary>
        /// Produces the successors for verification. In WSDL mode a message branch fires only if
        /// the queue for its port type and operation exists, is non-empty and has a Request at its
        /// head, and the first such branch ends the search, so at most one message successor is
        /// made. Without WSDL every message branch yields a successor on the unchanged environment.
        /// Each alarm then adds one successor.
        /// </summary>
        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> list = new List<VerificationConfiguration>();
            MessageQueueDic queDic = eStep.BPELGlobalEnv.MsgQueDic;
            MessageQueue que;
            foreach (OnMessage msg in onMessages)
            {
                if (eStep.ConfigInfo.withWSDL())
                {
                    if (queDic.TryGetMessageQueue(msg.portType, msg.operationName, out que))
                    {
                        if (!que.IsEmpty() && (que.IsFirstMsgOfType(MessageValue.MessageType.Request)))
                        {
                            // Cloning before the dequeue leaves eStep's queues and variables
                            // untouched for any other successor built from eStep.
                            BPELValuation newGlobalEnv = eStep.BPELGlobalEnv.GetBPELClone();
                            MessageQueue cloneQue = newGlobalEnv.MsgQueDic.GetMessageQueue(msg.portType, msg.operationName);
                            MessageValue mv = cloneQue.Dequeue();
                            if (eStep.ConfigInfo.withWSDL())
                            {
                                // Copies the values of the dequeued request into the branch's
                                // receiving variable inside the clone.
                                MessageValue vv = (MessageValue)(object)newGlobalEnv.resolveVariable(msg.variableName, eStep.ConfigInfo);
                                vv.ReplaceValues(mv);
                            }
                            AddReceiveList(list, msg, newGlobalEnv, eStep.ConfigInfo);
                            // Stops after the first ready message, so later branches are not tried
                            // even if their queues also hold requests.
                            break;
                        }
                    }
                }
                else
                    AddReceiveList(list, msg, eStep.BPELGlobalEnv, eStep.ConfigInfo);
            }

            foreach (OnAlarm alarm in onAlarms)
            {
                // Alarm successors are built only without WSDL and only from a for expression; any
                // other case throws.
                if (eStep.ConfigInfo.withWSDL())
                {
                    throw new NotImplementedException();
                }
                if (alarm.forExpr == null)
                {
                    throw new NotImplementedException("Only supported <for> expression for onAlarm.");
                }
                // The label takes the first message's partner link, so this path needs onMessages
                // to be non-empty.
                String actionName = getActionName(alarm, onMessages[0].partnerLinkName);
                // An alarm is always enabled here: its successor continues with the alarm's
                // activity on the unchanged environment.
                list.Add(new VerificationConfiguration(alarm.activity, actionName, null, eStep.BPELGlobalEnv));
            }
            return list;
        }

        public override void Execute()
        {
            if (isReceive())
            {
                // A receive only reports its initial receive action, named from the message's
                // response-time tag.
                ServiceAdapter.SyncUpdateQueue(BPELUtility.GetInitialReceiveActionName(this.onMessages[0].responseTimeTag));
            }
            else
            {
                // the quick fix
                // have to be exactly: only one <onMesasge>, one alarm
                if (onMessages.Count != 1 || onAlarms.Count != 1)
                    throw new Exception("Not satisfy the condition of quickfix");

                // The stipulated response time of the partner service, after HandleRLTCExecute
                // adjusts it, is raced against the alarm delay.
                var paramName = this.getResponseTimeParamName();
                int responseTime = ServiceSimulation.Simulator.PartnerServiceToStipulatedRT[paramName];
                responseTime = BPELUtility.HandleRLTCExecute(responseTime);

                int timeoutPeriod = onAlarms[0].forExpr.GetDelay();
                // Ties go to the message. With a response time of 300 and a timeout of 500, it
                // sleeps 300 ms, reports the onMessage action with 300 and runs the message's
                // activity. With a response time of 700, it sleeps 500, reports the alarm action
                // and runs the alarm's activity.
                if (responseTime <= timeoutPeriod)
                {
                    Thread.Sleep(responseTime);
                    ServiceAdapter.SyncUpdateQueue(getActionName(onMessages[0]), responseTime);
                    onMessages[0].activity.Execute();
                }
                else
                {
                    Thread.Sleep(timeoutPeriod);
                    ServiceAdapter.SyncUpdateQueue(getActionName(onAlarms[0], onMessages[0].partnerLinkName), timeoutPeriod);
                    onAlarms[0].activity.Execute();
                }
            }
        }

        /// <summary>
        /// Gives the response-time parameter name for the partner link of the sole message; it
        /// throws in receive mode or when there is not exactly one message.
        /// </summary>
        private string getResponseTimeParamName()
        {
            if (isReceive() || onMessages.Count != 1)
                throw new Exception("Not satisfy the condition of quickfix");
            return ResponseTimeParameter.GetParamName(this.onMessages[0].partnerLinkName);
        }

        /// <summary>
        /// Produces the successors for response-time synthesis. A state already marked bad yields
        /// only a τ step into BadState. Otherwise messages and alarms are handled as in the
        /// verification overload, but when eStep carries a response-time constraint each successor
        /// gets its own clone of the constraint and delay, extended for that branch.
        /// </summary>
        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> list = new List<SynthesizeConfiguration>();
            if (IsBadState)
            {
                list.Add(new SynthesizeConfiguration(new BadState(eStep), "τ", BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true));
                return list;
            }

            MessageQueueDic queDic = eStep.BPELGlobalEnv.MsgQueDic;
            MessageQueue que;
            foreach (OnMessage msg in onMessages)
            {
                //for the response time part only
                Constraint newconstraint = eStep.RTConstraint;
                var newRTDelay = eStep.RTDelay;
                // Cloning keeps eStep's constraint and delay unchanged for the sibling branches.
                // Each message adds a reset-timer inequality between its clock and its
                // response-time parameter name, and adds that parameter to the delay. With no
                // constraint, both stay as in eStep and nothing is added.
                if (newconstraint != null)
                {
                    newconstraint = eStep.RTConstraint.Clone();
                    newRTDelay = eStep.RTDelay.Clone();
                    newconstraint.AddParInequality(msg.TimerID, TimerOperationType.ResetTimerOpt, msg.ResponseTimeParameter.GetParamName());
                    newRTDelay.AddParameter(msg.ResponseTimeParameter);
                }
                if (eStep.ConfigInfo.withWSDL())
                {
                    if (queDic.TryGetMessageQueue(msg.portType, msg.operationName, out que))
                    {
                        if (!que.IsEmpty() && (que.IsFirstMsgOfType(MessageValue.MessageType.Request)))
                        {
                            BPELValuation newGlobalEnv = eStep.BPELGlobalEnv.GetBPELClone();
                            MessageQueue cloneQue = newGlobalEnv.MsgQueDic.GetMessageQueue(msg.portType, msg.operationName);
                            MessageValue mv = cloneQue.Dequeue();
                            if (eStep.ConfigInfo.withWSDL())
                            {
                                MessageValue vv = (MessageValue)(object)newGlobalEnv.resolveVariable(msg.variableName, eStep.ConfigInfo);
                                vv.ReplaceValues(mv);
                            }
                            // The current response tag is passed so AddReceiveList can recognise
                            // the initial receive.
                            AddReceiveList(list, msg, eStep.ResponseTagName_ForInitialStateOnly, newGlobalEnv, eStep.ConfigInfo, newconstraint, newRTDelay, eStep);
                            break;
                        }
                    }
                }
                else
                    AddReceiveList(list, msg, eStep.ResponseTagName_ForInitialStateOnly, eStep.BPELGlobalEnv, eStep.ConfigInfo, newconstraint, newRTDelay, eStep);
            }

            foreach (OnAlarm alarm in onAlarms)
            {
                if (eStep.ConfigInfo.withWSDL())
                {
                    throw new NotImplementedException();
                }
                if (alarm.forExpr == null)
                {
                    throw new NotImplementedException("Only supported <for> expression for onAlarm.");
                }
                String actionName = getActionName(alarm, onMessages[0].partnerLinkName);

                Constraint newconstraint = eStep.RTConstraint;
                var newRTDelay = eStep.RTDelay;
                // For an alarm the inequality uses the for expression, and the delay grows by its
                // integer delay, so a for expression whose GetDelay is 5 adds 5.
                if (newconstraint != null)
                {
                    newconstraint = eStep.RTConstraint.Clone();
                    newconstraint.AddInequality(alarm.TimerID, TimerOperationType.ResetTimerOpt, alarm.forExpr);
                    newRTDelay = eStep.RTDelay.Clone();
                    newRTDelay.AddInteger(alarm.forExpr.GetDelay());
                }

                // Each successor's bad-state flag comes from BPELUtility.IsBadState for eStep and
                // this activity.
                list.Add(new SynthesizeConfiguration(alarm.activity, actionName, null, eStep.BPELGlobalEnv, false, newconstraint, newRTDelay, BPELUtility.IsBadState(eStep, this)));
            }
            return list;
        }

        /// <summary>
        /// Chooses how a fired message continues: a receive has no body and moves to Skip, while a
        /// pick branch moves to its own activity. Both are labelled by getActionName.
        /// </summary>
        public void AddReceiveList(List<VerificationConfiguration> list, OnMessage msg, BPELValuation newGlobalEnv, ConfigInfo ci)
        {
            if (isReceive())
            {
                String actionName = getActionName(msg);
                list.Add(new VerificationConfiguration(new Skip(), actionName, null, newGlobalEnv));
            }
            else
            {
                String actionName = getActionName(msg);
                list.Add(new VerificationConfiguration(msg.activity, actionName, null, newGlobalEnv));
            }
        }

        /// <summary>
        /// Synthesis version with a third case checked first. When currResponseTag is non-empty and
        /// equals the message's tag, the step is labelled as the initial receive for that tag and
        /// keeps eStep's original constraint and delay instead of the ones built for this branch.
        /// Otherwise it follows the receive/pick split with the supplied constraint and delay.
        /// </summary>
        public void AddReceiveList(List<SynthesizeConfiguration> list, OnMessage msg, string currResponseTag, BPELValuation newGlobalEnv, ConfigInfo ci, Constraint TheConstraint, ResponseTimeDelay rtDelay, SynthesizeConfiguration eStep)
        {
            if ((!String.IsNullOrEmpty(currResponseTag)) && msg.responseTimeTag == currResponseTag) // for receive 
            {
                string actionName = PAT.BPEL.Utility.BPELUtility.GetInitialReceiveActionName((msg.responseTimeTag));//receive_responseTag
                list.Add(new SynthesizeConfiguration(new Skip(), actionName, null, newGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, BPELUtility.IsBadState(eStep, this)));
            }
            else if (isReceive())
            {
                String actionName = getActionName(msg);
                list.Add(new SynthesizeConfiguration(new Skip(), actionName, null, newGlobalEnv, false, TheConstraint, rtDelay, BPELUtility.IsBadState(eStep, this)));
            }
            else
            {
                String actionName = getActionName(msg);
                list.Add(new SynthesizeConfiguration(msg.activity, actionName, null, newGlobalEnv, false, TheConstraint, rtDelay, BPELUtility.IsBadState(eStep, this)));
            }
        }

        /// <summary>
        /// An alarm branch holding its activity, a for or until expression, and the clock it is
        /// timed by. TimerID 0 means no clock has been assigned yet; SetTimer and ToXML both test
        /// for it.
        /// </summary>
        public class OnAlarm : BProcess
        {
            public Activity activity = null;
            public DurationExpression forExpr = null;
            public Expression untilExpr = null;
            public byte TimerID;

            /// <summary>
            /// Converts a plain for expression into a DurationExpression built from its XPath text
            /// and starts with TimerID 0; a null for expression stays null.
            /// </summary>
            public OnAlarm(Activity activity, Expression forExpr, Expression untilExpr)
                : this(activity, forExpr == null ? null : new DurationExpression(Expression.GetExpressionXPath(forExpr), forExpr.expression), 0, untilExpr)
            {
            }

            public OnAlarm(Activity activity, DurationExpression forExpr, byte TimerID, Expression untilExpr)
            {
                this.activity = activity;
                this.forExpr = forExpr;
                this.untilExpr = untilExpr;
                this.TimerID = TimerID;
                // The key is built like the pick's: a prefix, then the activity, for and until
                // IDs, each followed by $, then the base ProcessID.
                StringBuilder builder = new StringBuilder(50);
                builder.Append("`19");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(activity));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(forExpr));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(untilExpr));
                builder.Append("$");
                builder.Append(ProcessID);
                ProcessID = DataManager.InitializeProcessID(builder.ToString());
            }

            /// <summary>
            /// An alarm that already has a clock re-adds its for inequality on that clock and is
            /// reused. One without a clock records the inequality on newTimerID and returns a new
            /// alarm carrying that ID.
            /// </summary>
            public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
            {
                if (TimerID != 0)
                {//change the time value only.
                    clocks.AddInequality(TimerID, forExpr);
                    return this;
                }
                else
                {//we need a new Timer and a new invariant constraint.
                    clocks.AddInequality(newTimerID, forExpr);
                    return new OnAlarm(activity, forExpr, newTimerID, untilExpr);
                }
            }
        }

        /// <summary>
        /// One message branch, holding both the names read from the source and, for WSDL mode, the
        /// resolved partner link, operation and variable. ResponseTimeParameter is filled in by the
        /// PickReceive constructor, not here.
        /// </summary>
        public class OnMessage : BProcess
        {
            public List<Scope.CorrelationSet> initCorrelations = new List<Scope.CorrelationSet>();
            public List<Scope.CorrelationSet> matchCorrelations = new List<Scope.CorrelationSet>();
            /// <summary>
            /// The single match and join sets feed the ProcessID and are passed on by SetTimer, but
            /// handleMessage writes only the lists.
            /// </summary>
            Scope.CorrelationSet matchCorrelation;
            public List<Scope.CorrelationSet> joinCorrelations = new List<Scope.CorrelationSet>();
            Scope.CorrelationSet joinCorrelation;
            public PartnerLink partnerLink;
            public MyOperation operation;

            public String partnerLinkName;
            public String operationName;
            public String variableName;
            public String responseTimeTag;
            public ResponseTimeParameter ResponseTimeParameter;
            public byte TimerID;

            public Scope.Variable variable;
            public Activity activity = null;
            /// <summary>
            /// PickReceive treats itself as a receive only when this message is its only one and
            /// this flag is true.
            /// </summary>
            public bool isReceive = false;

            /// <summary>
            /// Together with operationName, selects the message queue searched in WSDL mode;
            /// handleMessage writes it only when it is non-null.
            /// </summary>
            public XName portType = null;
            public string messageExchangeId = "";
            public string route = "one";

            public OnMessage(List<Scope.CorrelationSet> initCorrelations, List<Scope.CorrelationSet> matchCorrelations, Scope.CorrelationSet matchCorrelation, List<Scope.CorrelationSet> joinCorrelations, Scope.CorrelationSet joinCorrelation,
                PartnerLink partnerLink, MyOperation operation, String partnerLinkName, String operationName, String variableName, String responseTimeTag,
                Scope.Variable variable, Activity activity, bool isReceive, XName portType, string messageExchangeId, string route, byte TimerID)
            {
                this.initCorrelations = initCorrelations;
                this.matchCorrelations = matchCorrelations;
                this.matchCorrelation = matchCorrelation;
                this.joinCorrelations = joinCorrelations;
                this.joinCorrelation = joinCorrelation;
                this.partnerLink = partnerLink;
                this.operation = operation;
                this.partnerLinkName = partnerLinkName;
                this.operationName = operationName;
                this.variableName = variableName;
                this.responseTimeTag = responseTimeTag;
                this.variable = variable;
                this.activity = activity;
                this.isReceive = isReceive;
                this.portType = portType;
                this.messageExchangeId = messageExchangeId;
                this.route = route;
                this.TimerID = TimerID;
                // The key is a prefix, then the three correlation lists, each closed by an extra
                // $, then the single sets, link, operation, names, variable, activity, flag, tag,
                // port type, exchange id and route, each followed by $, then the base ProcessID.
                StringBuilder builder = new StringBuilder(50);
                builder.Append("`20");
                foreach (Scope.CorrelationSet set in initCorrelations)
                {
                    builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(set));
                    builder.Append("$");
                }
                builder.Append("$");
                foreach (Scope.CorrelationSet set in matchCorrelations)
                {
                    builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(set));
                    builder.Append("$");
                }
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(matchCorrelation));
                builder.Append("$");
                foreach (Scope.CorrelationSet set in joinCorrelations)
                {
                    builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(set));
                    builder.Append("$");
                }
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(joinCorrelation));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(partnerLink));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(operation));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(partnerLinkName));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(operationName));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(variableName));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(variable));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(activity));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(isReceive));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(responseTimeTag));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(portType));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(messageExchangeId));
                builder.Append("$");
                builder.Append(PAT.BPEL.Utility.BPELUtility.GetProcessID(route));
                builder.Append("$");
                builder.Append(ProcessID);
                ProcessID = DataManager.InitializeProcessID(builder.ToString());
            }
            
            /// <summary>
            /// Same scheme as OnAlarm.SetTimer, but the inequality ties the clock to the
            /// response-time parameter. The copy keeps every field except ResponseTimeParameter,
            /// which is left for the PickReceive constructor to set again.
            /// </summary>
            public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
            {
                if (TimerID != 0)
                {//change the time value only.

                    clocks.AddParInequality(TimerID, ResponseTimeParameter);

                    return this;
                }
                else
                {//we need a new Timer and a new invariant constraint.
                    clocks.AddParInequality(newTimerID, ResponseTimeParameter);

                    return new OnMessage(initCorrelations, matchCorrelations, matchCorrelation, joinCorrelations, joinCorrelation,
                    partnerLink, operation, partnerLinkName, operationName, variableName, responseTimeTag,
                    variable, this.activity, isReceive, portType, messageExchangeId, route, newTimerID);

                }
            }
        }

        public void handleMessage(XMLFormatter xf, OnMessage msg, XMLFormatterInfo info)
        {
            if (msg.portType != null) xf.AddAttribute("portType", info.getShortName(msg.portType, xf));
            // Without WSDL the stored names are written; with WSDL the names come from the
            // resolved partner link, operation and variable objects, so the partner link and
            // operation objects must be set.
            if (!info.withWSDL)
            {
                xf.AddAttribute("partnerLink", msg.partnerLinkName);
                xf.AddAttribute("operation", msg.operationName);
                if (msg.variableName != null) xf.AddAttribute("variable", msg.variableName);
            }
            else
            {
                xf.AddAttribute("partnerLink", msg.partnerLink.name);
                xf.AddAttribute("operation", msg.operation.getName());
                if (msg.variable != null) xf.AddAttribute("variable", msg.variable.name);
            }

            // The tag and the clock are written in the extension namespace, and a TimerID of 0 is
            // left out.
            if (msg.responseTimeTag != null)
            {
                XName ExtensionAttributeName = XName.Get("responseTimeTag", BPELConstant.BPELExtensionNamespace);
                xf.AddAttribute(ExtensionAttributeName, msg.responseTimeTag);
            }

            if (msg.TimerID != 0)
            {
                XName ExtensionAttributeName = XName.Get(BPELConstant.Attr_TimerID, BPELConstant.BPELExtensionNamespace);
                xf.AddAttribute(ExtensionAttributeName, Constraint.ClockToString(msg.TimerID));
            }

            // A pick already writes the standard elements once on its outer element, so its
            // branches must not add them again.
            if (isReceive()) xf.AddContent(GetStandardElements(info));

            // A <correlations> element appears only if some list is non-empty; initiate is yes for
            // init sets, no for match sets and join for join sets.
            if (msg.initCorrelations.Count > 0 || msg.matchCorrelations.Count > 0 || msg.joinCorrelations.Count > 0)
            {
                XMLFormatter xfCorrs = new XMLFormatter("correlations", info.processNamespace);
                handleCorrelation(xfCorrs, msg.initCorrelations, "yes", info.processNamespace);
                handleCorrelation(xfCorrs, msg.matchCorrelations, "no", info.processNamespace);
                handleCorrelation(xfCorrs, msg.joinCorrelations, "join", info.processNamespace);
                xf.AddContent(xfCorrs.ToXML());
            }
        }

        /// <summary>
        /// Adds one correlation element per set, carrying its name and the initiate value; an empty
        /// list adds nothing.
        /// </summary>
        public void handleCorrelation(XMLFormatter xfCorrs, List<Scope.CorrelationSet> set, string initiate, string ns)
        {
            foreach (Scope.CorrelationSet item in set)
            {
                XMLFormatter xf1 = new XMLFormatter("correlation", ns);
                xf1.AddAttribute("set", item.name);
                xf1.AddAttribute("initiate", initiate);
                xfCorrs.AddContent(xf1.ToXML());
            }
        }

        /// <summary>
        /// Writes a &lt;receive&gt; when isReceive holds, and otherwise a &lt;pick&gt; with one
        /// onMessage per message and one onAlarm per alarm, each wrapping its branch activity.
        /// </summary>
        public override XElement ToXML(XMLFormatterInfo info)
        {
            if (isReceive())
            {
                XMLFormatter xf = new XMLFormatter("receive", info.processNamespace);
                xf.AddAttribute(GetStandardAttribute(info));
                xf.AddAttribute("createInstance", info.convertYesNo(createInstanceFlag));
                // Standard elements are added inside handleMessage for a receive.
                handleMessage(xf, onMessages[0], info);
                return xf.ToXML();
            }
            else
            {
                XMLFormatter retVal = new XMLFormatter("pick", info.processNamespace);
                retVal.AddAttribute(GetStandardAttribute(info));
                retVal.AddAttribute("createInstance", info.convertYesNo(createInstanceFlag));
                
                if (AOId != BPELConstant.EmptyAOID)
                {
                    XName ExtensionAttributeName = XName.Get(BPELConstant.Attr_AOID, BPELConstant.BPELExtensionNamespace);
                    retVal.AddAttribute(ExtensionAttributeName, AOId.ToString());
                }
                
                retVal.AddContent(GetStandardElements(info));

                foreach (OnMessage onMsg in onMessages)
                {
                    XMLFormatter pick_onMessage = new XMLFormatter("onMessage", info.processNamespace);
                    handleMessage(pick_onMessage, onMsg, info);
                    pick_onMessage.AddContent(onMsg.activity.ToXML(info));
                    retVal.AddContent(pick_onMessage.ToXML());
                }

                foreach (OnAlarm onAlm in onAlarms)
                {
                    XMLFormatter pick_onAlarm = new XMLFormatter("onAlarm", info.processNamespace);

                    // A zero TimerID means no clock, so the attribute is left out.
                    if (onAlm.TimerID != 0)
                    {
                        XName ExtensionAttributeName = XName.Get(BPELConstant.Attr_TimerID, BPELConstant.BPELExtensionNamespace);
                        pick_onAlarm.AddAttribute(ExtensionAttributeName, Constraint.ClockToString(onAlm.TimerID));
                    }

                    // for takes precedence over until: an alarm with both writes only <for>, and
                    // one with neither writes no timing element.
                    if (onAlm.forExpr != null)
                    {
                        XMLFormatter tFor = new XMLFormatter("for", info.processNamespace);
                        tFor.AddTextContent(Expression.GetExpressionXPath(onAlm.forExpr));
                        pick_onAlarm.AddContent(tFor.ToXML());
                    }
                    else if (onAlm.untilExpr != null)
                    {
                        XMLFormatter tUtil = new XMLFormatter("until", info.processNamespace);
                        tUtil.AddTextContent(Expression.GetExpressionXPath(onAlm.untilExpr));
                        pick_onAlarm.AddContent(tUtil.ToXML());
                    }

                    pick_onAlarm.AddContent(onAlm.activity.ToXML(info));
                    retVal.AddContent(pick_onAlarm.ToXML());
                }
                return retVal.ToXML();
            }
        }

        /// <summary>
        /// True only for exactly one message whose isReceive flag is set; zero or several messages
        /// always mean pick mode.
        /// </summary>
        public static bool isReceive(List<OnMessage> onMessages1)
        {
            return onMessages1.Count == 1 && onMessages1[0].isReceive;
        }

        public bool isReceive()
        {
            return isReceive(this.onMessages);
        }
    }
}
