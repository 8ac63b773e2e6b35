/*
 * Turns parsed BPEL activities into their compiled O* objects through the shared _context, which
 * resolves expressions, partner links, operations, correlation sets and nested activities. Each
 * generator's newInstance creates an empty output tied to the process and the current parent, and
 * compile then fills it; compile casts that output to the type newInstance made. RepeatUntil
 * compiles its condition and body. The PickReceive helper builds one message handler and, when
 * WSDL is available, checks its port type and how it uses correlation sets. ForEach compiles its
 * counter bounds and optional completion condition, then injects an int counter variable into its
 * required child scope.
 */
namespace PAT.BPEL.BPELParser.objgenerator
{
    using System;
    using System.Collections.Generic;
using System.Linq;
    using PAT.BPEL.BPELParser.api;
    using PAT.BPEL.BPELParser.bom;
    using PAT.BPEL.BPELObject;
    using PAT.BPEL.BPELObject.activity;
    using PAT.BPEL.BPELObject.@base;
    using PAT.BPEL.BPELObject.expression;

    using PAT.BPEL.Utility;
    using System.Xml.Linq;

    using log4net;    


    public class RepeatUntilGenerator : DefaultActivityGenerator
    {
        public override OActivity newInstance(Activity src)
        {
            return new ORepeatUntil(_context.getOProcess(), _context.getCurrent());
        }


        /// <summary>
        /// Both casts assume output came from newInstance and srcx is a RepeatUntilActivity;
        /// anything else throws InvalidCastException. The body is compiled recursively as a nested
        /// activity.
        /// </summary>
        public override void compile(OActivity output, Activity srcx)
        {
            ORepeatUntil ru = (ORepeatUntil)output;
            RepeatUntilActivity src = (RepeatUntilActivity)srcx;
            ru.untilCondition = _context.compileExpr(src.getCondition());
            ru.activity = _context.compile(src.getActivity());
        }
    }

    public abstract class PickReceiveGenerator : DefaultActivityGenerator
    {
        /// <summary>
        /// Shared error-message builders: the general one for port type and correlation errors, the
        /// pick one for a missing input message.
        /// </summary>
        protected static CommonCompilationMessages __cmsgsGeneral = new CommonCompilationMessages();
        protected static PickGeneratorMessages __cmsgs = new PickGeneratorMessages();

        public override OActivity newInstance(Activity src)
        {
            return new OPickReceive(_context.getOProcess(), _context.getCurrent());
        }



        /// <summary>
        /// Names and plain fields are always stored as given, but every resolution and check that
        /// depends on the operation's messages runs only when _context.withWSDL() is true. Throws
        /// CompilationException for a missing input message, a port type mismatch, a correlation
        /// set used twice, a non-initiating correlation on a createInstance handler, or a partner
        /// link without myRole.
        /// </summary>
        protected OPickReceive.OnMessage compileOnMessage(String varname,
    String plink, String operation, String responseTimeTag, string messageExchangeId, XName portType,
    bool createInstance, List<Correlation> correlations, string route, bool isBadState)
        {
            OPickReceive.OnMessage OnMessage = new OPickReceive.OnMessage(_context.getOProcess());
            OnMessage.partnerLink = _context.resolvePartnerLink(plink);
            // The operation is looked up on the partner link's myRole side, so the partner link
            // must be resolved first.
            OnMessage.operation = _context.resolveMyRoleOperation(OnMessage.partnerLink, operation);
            OnMessage.partnerLinkName = plink;
            OnMessage.operationName = operation;

            OnMessage.variableName = varname;
            OnMessage.responseTimeTag = responseTimeTag;
            OnMessage.portType = portType;
            OnMessage.messageExchangeId = messageExchangeId;
            OnMessage.route = route;


            if (_context.withWSDL())
            {

                // Uses the resolved parameter's block rate when one exists, otherwise a fixed 0.2.
                McParam mp = _context.resolveMcParam(OnMessage, OnMessage.operation.getName());
                if (mp != null)
                {
                    OnMessage.blockRate = mp.getBlockRate();
                }
                else
                {
                    OnMessage.blockRate = 0.2;
                }

                if (OnMessage.operation.getInputMessage() == null)
                {
                    throw new CompilationException(__cmsgs.errInputMessageMissing(OnMessage.operationName));
                }

                // The input message's target namespace qualifies both the message type name and
                // the port type name below.
                string namespace1 = OnMessage.operation.getInputMessage().ServiceDescription.TargetNamespace;

                // Resolving request message type
                if (OnMessage.operation.getInputMessage() != null)
                    OnMessage.variable = _context.resolveMessageVariable(varname, XName.Get(OnMessage.operation.getInputMessage().Name, namespace1));

                // Resolving portType
                XName ptype = XName.Get(OnMessage.partnerLink.myRolePortType.Name, namespace1);
                // An explicit portType must equal the myRole port type qualified with namespace1;
                // for example {ns}A against a derived {ns}B throws. When portType is omitted, the
                // derived name is filled in.
                if (portType != null && portType != ptype)
                    throw new CompilationException(__cmsgsGeneral.errPortTypeMismatch(portType, ptype));
                if (portType == null)
                    OnMessage.portType = ptype;

                // Input messages that can create a process instance must have a unique operation on the partner link that
                // is never used for a non-createInstance="yes" one.
                if (createInstance) OnMessage.partnerLink.addCreateInstanceOperation(OnMessage.operation.getOperation());

                // Resolving associated correlation sets
                HashSet<string> names = new HashSet<string>();
                // names collects each set only after it has been processed, so listing the same
                // set twice throws on its second occurrence.
                foreach (Correlation correlation in correlations)
                {
                    if (names.Contains(correlation.getCorrelationSet()))
                    {
                        throw new CompilationException(__cmsgsGeneral.errDuplicateUseCorrelationSet(correlation.getCorrelationSet()));
                    }

                    OScope.CorrelationSet cset = _context.resolveCorrelationSet(correlation.getCorrelationSet());

                    // NO or UNSET means the set must already be initialized, which a
                    // createInstance handler cannot satisfy; such a set goes to matchCorrelations
                    // and is registered on the partner link as non-join. YES only adds to
                    // initCorrelations and is not registered. JOIN marks the set, adds it to
                    // joinCorrelations and registers it as join.
                    switch (correlation.getInitiate())
                    {
                        case Correlation.Initiate.NO:
                        case Correlation.Initiate.UNSET:
                            if (createInstance) throw new CompilationException(__cmsgsGeneral.errUseOfUninitializedCorrelationSet(correlation.getCorrelationSet()));
                            OnMessage.matchCorrelations.Add(cset);
                            OnMessage.partnerLink.addCorrelationSetForOperation(OnMessage.operation.getOperation(), cset, false);
                            break;
                        case Correlation.Initiate.YES:
                            OnMessage.initCorrelations.Add(cset);
                            break;
                        case Correlation.Initiate.JOIN:
                            cset.hasJoinUseCases = true;
                            OnMessage.joinCorrelations.Add(cset);
                            OnMessage.partnerLink.addCorrelationSetForOperation(OnMessage.operation.getOperation(), cset, true);
                            break;
                        default:
                            throw new Exception("Unexpected value for correlation set enumeration!");
                    }

                    // resolvePropertyAlias is called for each property of the set, using the
                    // handler's message variable.
                    foreach (OProcess.OProperty p in cset.properties)
                    {
                        _context.resolvePropertyAlias(OnMessage.variable, p.name);
                    }

                    names.Add(correlation.getCorrelationSet());
                }
                // This myRole check runs after the correlation loop, so correlation errors are
                // reported first.
                if (OnMessage.partnerLink.hasMyRole() == false)
                {
                    throw new CompilationException(__cmsgsGeneral.errNoMyRoleOnReceivePartnerLink(OnMessage.partnerLink.getName()));
                }
            }
            return OnMessage;
        }
    }


    public class ForEachGenerator : DefaultActivityGenerator
    {
        private ILog __log = LogManager.GetLogger(typeof(ForEachGenerator));

        private static ForEachGeneratorMessages __cmsgs = new ForEachGeneratorMessages();

        public override OActivity newInstance(Activity src)
        {
            return new OForEach(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity src)
        {
            if (__log.IsDebugEnabled) __log.Debug("Compiling ForEach activity.");
            OForEach forEachOutput = (OForEach)output;
            ForEachActivity forEachInput = (ForEachActivity)src;
            // The start and final counter values are compiled as separate expressions.
            forEachOutput.parallel = forEachInput.isParallel();
            forEachOutput.startCounterValue = _context.compileExpr(forEachInput.getStartCounter());
            forEachOutput.finalCounterValue = _context.compileExpr(forEachInput.getFinalCounter());

            // The completion condition is optional; when it is absent, completionCondition is not
            // assigned. branchCount is compiled from the branches element itself.
            if (forEachInput.getCompletionCondition() != null)
            {
                forEachOutput.completionCondition = new OForEach.CompletionCondition(_context.getOProcess());
                forEachOutput.completionCondition.successfulBranchesOnly =
                    forEachInput.getCompletionCondition().getBranches().isSuccessfulBranchesOnly();
                forEachOutput.completionCondition.branchCount =
                    _context.compileExpr(forEachInput.getCompletionCondition().getBranches());
            }

            if(__log.IsDebugEnabled)__log.Debug("Adding the forEach counter variable to inner scope.");
            // Creating/injecting a variable for the counter
            if(forEachInput.getChild()==null) {
                throw new CompilationException(__cmsgs.errMissingScopeinForeach().setSource(forEachInput));
            }
            Scope innerScope = forEachInput.getChild().getScope();
            // The counter name must not clash with a variable the child scope already declares.
            if (innerScope.getVariableDecl(forEachInput.getCounterName()) != null)
                throw new CompilationException(__cmsgs.errForEachAndScopeVariableRedundant(
                        forEachInput.getCounterName()).setSource(src));
            // The counter is a simple xsd:int variable owned by the same owner as the ForEach
            // output.
            OXsdTypeVarType counterType = new OXsdTypeVarType(forEachOutput.getOwner());
            counterType.simple = true;
            counterType.xsdType = XName.Get("int", "http://www.w3.org/2001/XMLSchema");
            OScope.Variable counter = new OScope.Variable(forEachOutput.getOwner(), counterType);
            counter.name = forEachInput.getCounterName();
          if(__log.IsDebugEnabled)__log.Debug("Compiling forEach inner scope.");
            // Passing the counter to compileSLC declares it in the inner scope, and
            // counterVariable keeps a reference to that same object.
            forEachOutput.innerScope = _context.compileSLC(forEachInput.getChild(), new OScope.Variable[] { counter });
            forEachOutput.counterVariable = counter;
        }
    }
}
