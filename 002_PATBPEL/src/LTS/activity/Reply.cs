/*
 * Models the BPEL reply activity as one step that takes no time and ends in Skip, or in GoodState
 * during synthesis when IsGoodState is set. The fields keep both the names from the source and the
 * resolved partner link, operation and variable; ToXML picks between them by info.withWSDL, and
 * the constructor folds all of them, plus the three correlation lists, into the process ID. In
 * verification with WSDL the step puts the variable's value as a response into the queue for
 * portType and operationName, working on a cloned valuation. Execute reports the same action name
 * to the simulator.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.Environment;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.other;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS.activity
{
    /// <summary>
    /// Answers a received request (or sends a fault) on the partner link. It takes no time. In
    /// synthesis a reply marked IsGoodState, one answering the response tag under analysis,
    /// ends the path in a GoodState.
    /// </summary>
    public class Reply : Activity
    {
        public string partnerLinkName;
        public string operationName;
        public string variableName;
        public PartnerLink partnerLink;
        public MyOperation operation;
        public Scope.Variable variable;
        /// <summary>
        /// Optional; ToXML writes the portType attribute only when it is set.
        /// </summary>
        public XName portType;
        public XName faultName;
        public string messageExchangeId;
        /// <summary>
        /// Written with initiate "yes", "no" and "join" in that order. The constructor and ToXML
        /// walk all three lists, so none may be null.
        /// </summary>
        public List<Scope.CorrelationSet> initCorrelations;
        public List<Scope.CorrelationSet> assertCorrelations;
        public List<Scope.CorrelationSet> joinCorrelations;

        /// <summary>
        /// Set after translation for the replies of the analysed response tag; not part of the ID.
        /// </summary>
        public bool IsGoodState = false;

        public Reply(string partnerLinkName, string operationName, string variableName, PartnerLink partnerLink, MyOperation operation,
            Scope.Variable variable, XName portType, XName faultName, string messageExchangeId, List<Scope.CorrelationSet> initCorrelations,
            List<Scope.CorrelationSet> assertCorrelations, List<Scope.CorrelationSet> joinCorrelations, Activity act)
            : base(act)
        {
            this.partnerLinkName = partnerLinkName;
            this.operationName = operationName;
            this.variableName = variableName;
            this.partnerLink = partnerLink;
            this.operation = operation;
            this.variable = variable;
            this.portType = portType;
            this.faultName = faultName;
            this.messageExchangeId = messageExchangeId;
            this.initCorrelations = initCorrelations;
            this.assertCorrelations = assertCorrelations;
            this.joinCorrelations = joinCorrelations;

            StringBuilder sb = new StringBuilder(50);
            sb.Append(BPELConstant.REPLY);
            // Each value is followed by DELIM, so every field keeps its position in the ID text
            // even when it contributes nothing.
            foreach (object o in new object[] { partnerLinkName, operationName, variableName, partnerLink, operation, variable, portType, faultName, messageExchangeId })
            {
                sb.Append(BPELUtility.GetProcessID(o));
                sb.Append(BPELConstant.DELIM);
            }
            foreach (List<Scope.CorrelationSet> sets in new List<Scope.CorrelationSet>[] { initCorrelations, assertCorrelations, joinCorrelations })
            {
                foreach (Scope.CorrelationSet set in sets)
                {
                    sb.Append(BPELUtility.GetProcessID(set));
                    sb.Append(BPELConstant.DELIM);
                }
                // An extra DELIM closes each list, so moving a set between lists changes the ID:
                // init [A] with assert [] gives "A||" then "|" then "|", while init [] with assert
                // [A] gives "|" then "A||" then "|".
                sb.Append(BPELConstant.DELIM);
            }
            // ProcessID at this point is the one the base constructor derived from act.
            sb.Append(ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(sb.ToString());
        }

        private string getActionName()
        {
            // Operation "book" gives "reply_book". The same text is the step's event and the
            // action reported by Execute.
            return "reply_" + operationName;
        }

        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            return this;
        }

        /// <summary>
        /// With WSDL the variable's message is put as a response into the operation's queue,
        /// in a cloned valuation; a full queue blocks the reply.
        /// </summary>
        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> list = new List<VerificationConfiguration>();
            BPELValuation env = eStep.BPELGlobalEnv;
            // Without WSDL no queues are kept and the reply only produces its action.
            if (eStep.ConfigInfo.withWSDL())
            {
                MessageQueue q;
                // A full existing queue yields no successor, so the reply waits. Testing before
                // cloning avoids a copy when blocked. A missing queue is not full and is created
                // below.
                if (env.MsgQueDic.TryGetMessageQueue(portType, operationName, out q) && q.IsFull())
                    return list;
                // Cloned so that the enqueue leaves the valuation of the current configuration as
                // it was.
                env = eStep.BPELGlobalEnv.GetBPELClone();
                // The lookup is repeated on the clone because q from the first lookup belongs to
                // the original valuation. A queue created here has capacity 1.
                MessageQueue room = env.MsgQueDic.TryGetMessageQueue(portType, operationName, out q)
                    ? q : env.MsgQueDic.CreateNewMessageQueue(portType, operationName, 1);
                // The cast through object compiles whatever type resolveVariable declares, and
                // throws InvalidCastException at run time if the value is not a MessageValue.
                room.Enqueue((MessageValue)(object)env.resolveVariable(variableName, eStep.ConfigInfo), MessageValue.MessageType.Response);
            }
            list.Add(new VerificationConfiguration(new Skip(), getActionName(), null, env));
            return list;
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> list = new List<SynthesizeConfiguration>();
            // Bad-marked replies go to BadState first. IsGoodState is consulted only for a reply
            // that is not bad, and even then the good successor's bad flag comes from
            // BPELUtility.IsBadState.
            if (IsBadState)
                list.Add(new SynthesizeConfiguration(new BadState(eStep), BPELConstant.TAU, BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true));
            else if (IsGoodState)
                list.Add(new SynthesizeConfiguration(new GoodState(), getActionName(), BPELConstant.GoodStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, BPELUtility.IsBadState(eStep, this)));
            else
                list.Add(new SynthesizeConfiguration(new Skip(), getActionName(), null, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, BPELUtility.IsBadState(eStep, this)));
            return list;
        }

        public override void Execute()
        {
            // Reports the action name to the simulator through its ServiceAdapter.
            PAT.BPEL.ServiceSimulation.Simulator.ServiceAdapter.SyncUpdateQueue(getActionName());
        }

        /// <summary>
        /// Adds one correlation child per set, all with the same initiate value.
        /// </summary>
        private static void handleCorrelation(XMLFormatter xfCorrs, List<Scope.CorrelationSet> sets, string initiate, string ns)
        {
            foreach (Scope.CorrelationSet set in sets)
            {
                XMLFormatter xf = new XMLFormatter("correlation", ns);
                xf.AddAttribute("set", set.name);
                xf.AddAttribute("initiate", initiate);
                xfCorrs.AddContent(xf.ToXML());
            }
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("reply", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            // Port type and fault name are shortened through info.getShortName, which is given
            // this element's formatter.
            if (portType != null) xf.AddAttribute("portType", info.getShortName(portType, xf));
            // Without WSDL the raw names from the source are written. With WSDL the names come
            // from the resolved objects, so partnerLink and operation must be set then.
            if (!info.withWSDL)
            {
                xf.AddAttribute("partnerLink", partnerLinkName);
                xf.AddAttribute("operation", operationName);
                if (variableName != null) xf.AddAttribute("variable", variableName);
            }
            else
            {
                xf.AddAttribute("partnerLink", partnerLink.name);
                xf.AddAttribute("operation", operation.getName());
                if (variable != null) xf.AddAttribute("variable", variable.name);
            }
            if (faultName != null) xf.AddAttribute("faultName", info.getShortName(faultName, xf));
            if (!string.IsNullOrEmpty(messageExchangeId)) xf.AddAttribute("messageExchange", messageExchangeId);
            xf.AddContent(GetStandardElements(info));
            // The correlations element is written only when at least one of the three lists has a
            // set.
            if (initCorrelations.Count > 0 || assertCorrelations.Count > 0 || joinCorrelations.Count > 0)
            {
                XMLFormatter xfCorrs = new XMLFormatter("correlations", info.processNamespace);
                handleCorrelation(xfCorrs, initCorrelations, "yes", info.processNamespace);
                handleCorrelation(xfCorrs, assertCorrelations, "no", info.processNamespace);
                handleCorrelation(xfCorrs, joinCorrelations, "join", info.processNamespace);
                xf.AddContent(xfCorrs.ToXML());
            }
            return xf.ToXML();
        }
    }
}
