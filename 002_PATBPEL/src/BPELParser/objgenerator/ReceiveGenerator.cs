/*
 * Compiles a receive activity into a pick-receive node that carries one message handler. The
 * handler is built from the receive's attributes by the inherited compileOnMessage and then marked
 * as coming from a receive.
 */
using System.Xml.Xsl;
using System.Xml.XPath;

using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELObject.activity;

using PAT.BPEL.BPELParser.api;

namespace PAT.BPEL.BPELParser.objgenerator
{
    public class ReceiveGenerator : PickReceiveGenerator
    {
        public override void compile(OActivity output, Activity src)
        {
            OPickReceive toOutput = (OPickReceive)output;
            ReceiveActivity fromSrc = (ReceiveActivity)src;

            // The create-instance flag is set on the node itself and also passed to
            // compileOnMessage for the handler.
            toOutput.createInstanceFlag = fromSrc.isCreateInstance();

            OPickReceive.OnMessage msg = compileOnMessage(fromSrc.getVariable(),
                fromSrc.getPartnerLink(),
                fromSrc.getOperation(),
                fromSrc.getResponseTimeTag(),
                fromSrc.getMessageExchangeId(),
                fromSrc.getPortType(),
                fromSrc.isCreateInstance(),
                fromSrc.getCorrelations(),
                fromSrc.getRoute(),
                fromSrc.isBadState());

            msg.isReceive = true;
            // A receive has no body of its own, so the handler gets an empty activity whose parent
            // is this pick node before it is added to onMessages.
            msg.activity = new OEmpty(_context.getOProcess(), toOutput);
            toOutput.onMessages.Add(msg);
        }
    }
}
