/*
 * Compiles the BPEL 2.0 activities into their O-model counterparts, with one generator class per
 * activity kind. Each generator builds its node in newInstance under the compiler's current
 * activity, then fills it in through compile. Every nested activity and expression is handed back
 * to the compiler, so children are created while their parent is current. Without WSDL, invoke and
 * reply keep only names. With WSDL they also resolve partner links, operations, message variables
 * and correlation sets, and throw a CompilationException on any mismatch. Assign compiles the
 * source and target of every copy through one shared BPELVarInitCompiler.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELParser.compiler;

namespace PAT.BPEL.BPELParser.objgenerator
{
    public class SequenceGenerator : DefaultActivityGenerator
    {
        private static CommonCompilationMessages __cmsgs = new CommonCompilationMessages();

        public override OActivity newInstance(Activity src)
        {
            return new OSequence(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity src)
        {
            List<Activity> children = ((SequenceActivity)src).getActivities();
            // A sequence with no child activities is an error, reported against the source
            // activity before any child is compiled.
            if (children.Count == 0)
                throw new CompilationException(__cmsgs.errEmptySequence().setSource(src));
            // Each child goes through the compiler, which picks its generator; the results are
            // appended in document order.
            foreach (Activity child in children)
                ((OSequence)output).sequence.Add(_context.compile(child));
        }
    }

    /// <summary>
    /// The flow's links are declared before its branches compile, so the branches resolve them.
    /// </summary>
    public class FlowGenerator : DefaultActivityGenerator
    {
        public override OActivity newInstance(Activity src)
        {
            return new OFlow(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity src)
        {
            OFlow oflow = (OFlow)output;
            FlowActivity flow = (FlowActivity)src;
            // Each declared link becomes an OLink of the process that points back to this flow
            // through declaringFlow, kept in document order.
            foreach (Link link in flow.getLinks())
            {
                OLink olink = new OLink(_context.getOProcess());
                olink.name = link.getLinkName();
                olink.declaringFlow = oflow;
                oflow.localLinks.Add(olink);
            }
            // Branches become the flow's parallel activities in document order.
            foreach (Activity child in flow.getActivities())
                oflow.parallelActivities.Add(_context.compile(child));
        }
    }

    /// <summary>
    /// if/elseif/else become the cases of a switch, in document order; else has condition true.
    /// </summary>
    public class IfGenerator : DefaultActivityGenerator
    {
        public override OActivity newInstance(Activity src)
        {
            return new OSwitch(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity src)
        {
            OSwitch oswitch = (OSwitch)output;
            IfActivity ifSrc = (IfActivity)src;
            // The if's own condition and activity form the first case, then each elseif and the
            // else follow. For example, if c1 then A, elseif c2 then B, else C gives the cases
            // c1:A, c2:B, true:C.
            addCase(oswitch, ifSrc.getCondition(), ifSrc.getActivity());
            foreach (IfActivity.Case c in ifSrc.getCases())
                addCase(oswitch, c.getCondition(), c.getActivity());
        }

        private void addCase(OSwitch oswitch, Expression condition, Activity activity)
        {
            OSwitch.OCase ocase = new OSwitch.OCase(_context.getOProcess());
            // Only a case without a condition, the else, gets the constant true; every other
            // condition is compiled from its expression.
            ocase.expression = condition == null ? _context.constantExpr(true) : _context.compileExpr(condition);
            ocase.activity = _context.compile(activity);
            oswitch.addCase(ocase);
        }
    }

    public class WhileGenerator : DefaultActivityGenerator
    {
        public override OActivity newInstance(Activity src)
        {
            return new OWhile(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity src)
        {
            OWhile owhile = (OWhile)output;
            WhileActivity whileSrc = (WhileActivity)src;
            // The condition is compiled before the body. The loop bound and response time are
            // copied as read from the source, with no check here.
            owhile.whileCondition = _context.compileExpr(whileSrc.getCondition());
            owhile.maxNumOfLoop = whileSrc.getMaxNumOfLoop();
            owhile.responseTimeinMs = whileSrc.getResponseTimeInMSec();
            owhile.activity = _context.compile(whileSrc.getActivity());
        }
    }

    public class WaitGenerator : DefaultActivityGenerator
    {
        public override OActivity newInstance(Activity src)
        {
            return new OWait(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity src)
        {
            OWait owait = (OWait)output;
            WaitActivity waitSrc = (WaitActivity)src;
            // for and until are optional and compiled independently: with neither, both
            // expressions stay unset; with both, both are set.
            if (waitSrc.getFor() != null)
                owait.forExpression = _context.compileExpr(waitSrc.getFor());
            if (waitSrc.getUntil() != null)
                owait.untilExpression = _context.compileExpr(waitSrc.getUntil());
        }
    }

    /// <summary>
    /// exit.
    /// </summary>
    public class TerminateGenerator : DefaultActivityGenerator
    {
        public override OActivity newInstance(Activity src)
        {
            return new OTerminate(_context.getOProcess(), _context.getCurrent());
        }

        /// <summary>
        /// Nothing beyond the node made in newInstance needs filling in.
        /// </summary>
        public override void compile(OActivity output, Activity src)
        {
        }
    }

    public class PickGenerator : PickReceiveGenerator
    {
        public override void compile(OActivity output, Activity src)
        {
            OPickReceive opick = (OPickReceive)output;
            PickActivity pick = (PickActivity)src;
            // The pick's createInstance flag is stored on the node and is also passed to every
            // onMessage it contains.
            opick.createInstanceFlag = pick.isCreateInstance();
            foreach (OnMessage onMsg in pick.getOnMessages())
            {
                OPickReceive.OnMessage msg = compileOnMessage(onMsg.getVariable(), onMsg.getPartnerLink(),
                    onMsg.getOperation(), onMsg.getResponseTimeTag(), onMsg.getMessageExchangeId(), onMsg.getPortType(),
                    pick.isCreateInstance(), onMsg.getCorrelations(), onMsg.getRoute(), onMsg.isBadState());
                // Each handler's activity is compiled right after its message part, so handlers
                // end up in document order.
                msg.activity = _context.compile(onMsg.getActivity());
                opick.onMessages.Add(msg);
            }
            foreach (OnAlarm onAlarm in pick.getOnAlarms())
            {
                OPickReceive.OnAlarm alarm = new OPickReceive.OnAlarm(_context.getOProcess());
                // An alarm keeps for and until only when present; its activity is compiled even
                // when both are absent.
                if (onAlarm.getFor() != null) alarm.forExpr = _context.compileExpr(onAlarm.getFor());
                if (onAlarm.getUntil() != null) alarm.untilExpr = _context.compileExpr(onAlarm.getUntil());
                alarm.activity = _context.compile(onAlarm.getActivity());
                opick.onAlarms.Add(alarm);
            }
        }
    }

    /// <summary>
    /// Invoke over a partner role; with WSDL the variables must be of the operation's message
    /// types and the correlations are sorted by pattern.
    /// </summary>
    public class InvokeGenerator : DefaultActivityGenerator
    {
        private static CommonCompilationMessages __cmsgs = new CommonCompilationMessages();

        public override OActivity newInstance(Activity src)
        {
            return new OInvoke(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity srcx)
        {
            OInvoke oinvoke = (OInvoke)output;
            InvokeActivity src = (InvokeActivity)srcx;
            // The names are copied first, so the node carries them even when compilation stops
            // just below for lack of WSDL.
            oinvoke.partnerLinkName = src.getPartnerLink();
            oinvoke.operationName = src.getOperation();
            oinvoke.inputVarName = src.getInputVar();
            oinvoke.outputVarName = src.getOutputVar();
            oinvoke.portType = src.getPortType();
            if (!_context.withWSDL())
                return;

            oinvoke.partnerLink = _context.resolvePartnerLink(src.getPartnerLink());
            oinvoke.operation = _context.resolvePartnerRoleOperation(oinvoke.partnerLink, src.getOperation());
            McParam mp = _context.resolveMcParam(oinvoke, src.getOperation());
            // When no parameter is found for this operation, the block rate falls back to 0.2.
            oinvoke.blockRate = mp != null ? mp.getBlockRate() : 0.2;
            // The input variable is resolved against the input message type only when the
            // operation has an input message and the invoke names a variable.
            if (oinvoke.operation.getInputMessage() != null && src.getInputVar() != null)
                oinvoke.inputVar = _context.resolveMessageVariable(src.getInputVar(), oinvoke.operation.getInputMessageQName());
            // An operation with an output message is two-way, so the invoke must name an output
            // variable, which is resolved against the output message type.
            if (oinvoke.operation.getOutputMessage() != null)
            {
                if (src.getOutputVar() == null)
                    throw new CompilationException(__cmsgs.errTwoWayOperationExpected(src.getOperation()).setSource(src));
                oinvoke.outputVar = _context.resolveMessageVariable(src.getOutputVar(), oinvoke.operation.getOutputMessageQName());
            }
            // The port type is taken from the partner role of the resolved partner link. A port
            // type written on the invoke must equal it; because XName instances are atomized, the
            // comparison is by name.
            XName ptype = XName.Get(oinvoke.partnerLink.partnerRolePortType.Name, oinvoke.partnerLink.partnerRolePortType.ServiceDescription.TargetNamespace);
            if (src.getPortType() != null && src.getPortType() != ptype)
                throw new CompilationException(__cmsgs.errPortTypeMismatch(src.getPortType(), ptype));
            // After the check, the resolved port type replaces the one copied from the source.
            oinvoke.portType = ptype;

            foreach (Correlation correlation in src.getCorrelations())
            {
                OScope.CorrelationSet cset = _context.resolveCorrelationSet(correlation.getCorrelationSet());
                // The pattern picks the direction: response gives output only, request-response
                // gives both, and request or no pattern gives input only. For example, a null
                // pattern yields input true and outputPattern false.
                bool input = correlation.getPattern() != "response";
                bool outputPattern = correlation.getPattern() == "response" || correlation.getPattern() == "request-response";
                // initiate yes adds the set to the init lists; join marks the set as joined and
                // adds it to the join lists; any other value makes it an asserted correlation.
                switch (correlation.getInitiate())
                {
                    case Correlation.Initiate.YES:
                        if (input) oinvoke.initCorrelationsInput.Add(cset);
                        if (outputPattern) oinvoke.initCorrelationsOutput.Add(cset);
                        break;
                    case Correlation.Initiate.JOIN:
                        cset.hasJoinUseCases = true;
                        if (input) oinvoke.joinCorrelationsInput.Add(cset);
                        if (outputPattern) oinvoke.joinCorrelationsOutput.Add(cset);
                        break;
                    default:
                        if (input) oinvoke.assertCorrelationsInput.Add(cset);
                        if (outputPattern) oinvoke.assertCorrelationsOutput.Add(cset);
                        break;
                }
                // Every property of the set is resolved against the variable of each direction in
                // use; a direction with no resolved variable is skipped.
                foreach (OProcess.OProperty property in cset.properties)
                {
                    if (input && oinvoke.inputVar != null) _context.resolvePropertyAlias(oinvoke.inputVar, property.name);
                    if (outputPattern && oinvoke.outputVar != null) _context.resolvePropertyAlias(oinvoke.outputVar, property.name);
                }
            }
        }
    }

    /// <summary>
    /// Reply to an operation of my role, either with the output message or with a declared fault.
    /// </summary>
    public class ReplyGenerator : DefaultActivityGenerator
    {
        private static ReplyGeneratorMessages __msgs = new ReplyGeneratorMessages();
        private static CommonCompilationMessages __cmsgs = new CommonCompilationMessages();

        public override OActivity newInstance(Activity src)
        {
            return new OReply(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity srcx)
        {
            OReply oreply = (OReply)output;
            ReplyActivity src = (ReplyActivity)srcx;
            oreply.partnerLinkName = src.getPartnerLink();
            oreply.operationName = src.getOperation();
            oreply.variableName = src.getVariable();
            oreply.messageExchangeId = src.getMessageExchangeId();
            // A named fault makes this a fault reply, and the fault name is kept in fault.
            oreply.isFaultReply = src.getFaultName() != null;
            oreply.fault = src.getFaultName();
            if (!_context.withWSDL())
                return;

            // With WSDL a variable is required even for a fault reply.
            if (src.getVariable() == null)
                throw new CompilationException(__msgs.errOutputVariableMustBeSpecified().setSource(src));
            oreply.variable = _context.resolveMessageVariable(src.getVariable());
            oreply.partnerLink = _context.resolvePartnerLink(src.getPartnerLink());
            oreply.operation = _context.resolveMyRoleOperation(oreply.partnerLink, src.getOperation());
            // A fault reply needs its fault declared on the my-role operation; a normal reply
            // needs that operation to have an output message, otherwise the two-way error is
            // raised.
            if (oreply.isFaultReply && oreply.operation.getFault(oreply.fault) == null)
                throw new CompilationException(__msgs.errUndeclaredFault(oreply.fault.LocalName, src.getOperation()).setSource(src));
            if (!oreply.isFaultReply && oreply.operation.getOutputMessage() == null)
                throw new CompilationException(__cmsgs.errTwoWayOperationExpected(src.getOperation()).setSource(src));

            // Reply correlations carry no pattern, so each set goes into one list only, and its
            // properties are resolved against the reply variable.
            foreach (Correlation correlation in src.getCorrelations())
            {
                OScope.CorrelationSet cset = _context.resolveCorrelationSet(correlation.getCorrelationSet());
                switch (correlation.getInitiate())
                {
                    case Correlation.Initiate.YES: oreply.initCorrelations.Add(cset); break;
                    case Correlation.Initiate.JOIN: cset.hasJoinUseCases = true; oreply.joinCorrelations.Add(cset); break;
                    default: oreply.assertCorrelations.Add(cset); break;
                }
                foreach (OProcess.OProperty property in cset.properties)
                    _context.resolvePropertyAlias(oreply.variable, property.name);
            }
        }
    }

    public class AssignGenerator : DefaultActivityGenerator
    {
        private static AssignGeneratorMessages __cmsgs = new AssignGeneratorMessages();

        public override OActivity newInstance(Activity src)
        {
            return new OAssign(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity src)
        {
            OAssign oassign = (OAssign)output;
            // One reference compiler serves every copy of this assign.
            BPELVarInitCompiler rvalues = new BPELVarInitCompiler(_context);
            foreach (Copy scopy in ((AssignActivity)src).getCopies())
            {
                // Both from and to must be present; the check runs before the copy node is built,
                // so a copy missing either adds nothing.
                if (scopy.getFrom() == null) throw new CompilationException(__cmsgs.errMissingFromSpec().setSource(scopy));
                if (scopy.getTo() == null) throw new CompilationException(__cmsgs.errMissingToSpec().setSource(scopy));
                OAssign.Copy ocopy = new OAssign.Copy(_context.getOProcess());
                ocopy.keepSrcElementName = scopy.isKeepSrcElementName();
                ocopy.ignoreMissingFromData = scopy.isIgnoreMissingFromData();
                // from is compiled before to, and both go through the same reference compiler.
                ocopy.from = rvalues.compileFrom(scopy.getFrom());
                ocopy.to = compileTo(scopy.getTo(), rvalues);
                oassign.copy.Add(ocopy);
            }
        }

        /// <summary>
        /// The target is tried first as a partner link, then as a reference that compileReference
        /// recognises, then as an expression; anything else is an error.
        /// </summary>
        private OAssign.LValue compileTo(To to, BPELVarInitCompiler references)
        {
            OProcess owner = _context.getOProcess();
            if (to.isPartnerLinkVal())
            {
                OPartnerLink plink = _context.resolvePartnerLink(to.getAsPartnerLinkVal().getPartnerLink());
                // Copying to a partner link requires it to declare a partner role; a link that
                // resolves to null skips this check.
                if (plink != null && plink.partnerRoleName == null)
                    throw new CompilationException(__cmsgs.errCopyToUndeclaredPartnerRole(plink.getName()).setSource(to));
                return new OAssign.PartnerLinkRef(owner) { partnerLink = plink };
            }
            OAssign.RValue reference = references.compileReference(to);
            // A reference found here is used as the target through a cast to LValue.
            if (reference != null)
                return (OAssign.LValue)reference;
            if (to.getAsExpression() != null && to.getAsExpression().getExpression() != null)
                return new OAssign.LValueExpression(owner) { expression = _context.compileLValueExpr(to.getAsExpression()) };
            throw new CompilationException(__cmsgs.errUnknownToSpec().setSource(to));
        }
    }
}
