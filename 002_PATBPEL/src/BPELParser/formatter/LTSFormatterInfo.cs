using System;
using System.Collections.Generic;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELParser.wsdl;
using PAT.BPEL.LTS;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.Synthesis;

namespace PAT.BPEL.BPELParser.formatter
{
    /// <summary>
    /// State of one translation of a compiled process into its LTS: every node is translated
    /// once, and the response-time parameters, response tags and replies met on the way are
    /// collected here.
    /// </summary>
    public class LTSFormatterInfo
    {
        public WSDLRegistry wsdlRegistry;
        public List<ResponseTimeParameter> ResponseTimeParameters = new List<ResponseTimeParameter>();
        /// <summary>Response tag name to the replies answering the receive with that tag.</summary>
        public Dictionary<string, List<Reply>> BPELResponseTagToReply = new Dictionary<string, List<Reply>>();
        public int whileCounter = 0;

        private Dictionary<object, BProcess> _translated = new Dictionary<object, BProcess>();
        private Dictionary<string, string> _responseTags = new Dictionary<string, string>();
        private List<Reply> _replies = new List<Reply>();

        public LTSFormatterInfo(WSDLRegistry wsdlRegistry)
        {
            this.wsdlRegistry = wsdlRegistry;
        }

        /// <summary>
        /// The LTS form of a compiled node; null for null, and the same object on every call
        /// for the same node.
        /// </summary>
        public BProcess ToLTSProcess(object oNode, LTSFormatterInfo info)
        {
            if (oNode == null) return null;
            BProcess result;
            if (!_translated.TryGetValue(oNode, out result))
            {
                result = ((OBase)oNode).ToLTSFormat(info);
                _translated[oNode] = result;
            }
            return result;
        }

        public List<Scope.CorrelationSet> ConvertCorrelationSet(IEnumerable<OScope.CorrelationSet> sets, LTSFormatterInfo info)
        {
            List<Scope.CorrelationSet> result = new List<Scope.CorrelationSet>();
            if (sets != null)
                foreach (OScope.CorrelationSet set in sets)
                    result.Add((Scope.CorrelationSet)ToLTSProcess(set, info));
            return result;
        }

        private static string getOperationKey(string partnerLinkName, string operationName)
        {
            return partnerLinkName + "." + operationName;
        }

        /// <summary>
        /// Records the response tag of a receiving message, if it has one.
        /// </summary>
        public void AddResponseTimeTag(PickReceive.OnMessage onMessage)
        {
            if (string.IsNullOrEmpty(onMessage.responseTimeTag)) return;
            _responseTags[getOperationKey(onMessage.partnerLinkName, onMessage.operationName)] = onMessage.responseTimeTag;
            if (!BPELResponseTagToReply.ContainsKey(onMessage.responseTimeTag))
                BPELResponseTagToReply.Add(onMessage.responseTimeTag, new List<Reply>());
        }

        public List<string> GetResponseTagNames()
        {
            return new List<string>(BPELResponseTagToReply.Keys);
        }

        public void AddReply(Reply reply)
        {
            _replies.Add(reply);
        }

        /// <summary>
        /// Run once the whole process is translated: each reply joins the list of the response
        /// tag of the receive on the same partner link and operation.
        /// </summary>
        public void Validate(BPELProcess process)
        {
            foreach (Reply reply in _replies)
            {
                string tag;
                if (_responseTags.TryGetValue(getOperationKey(reply.partnerLinkName, reply.operationName), out tag)
                    && !BPELResponseTagToReply[tag].Contains(reply))
                    BPELResponseTagToReply[tag].Add(reply);
            }
        }
    }
}
