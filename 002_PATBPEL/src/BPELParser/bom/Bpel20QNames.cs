/*
 * Hold the namespace URIs and qualified element names the parser compares against when it reads a
 * WS-BPEL 2.0 process. Every XName here is built by one helper in the final executable namespace;
 * code reading a document in another namespace passes a name through rewriteTargetNS first, as
 * WaitActivity does with FOR and UNTIL. The draft and final executable namespaces are the two that
 * BpelObjectFactory accepts as BPEL, and the two BPEL compilers return one each as their
 * namespace.
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// Namespaces and element names of WS-BPEL 2.0 (the draft and the final executable form).
    /// </summary>
    public abstract class Bpel20QNames
    {
        /// <summary>
        /// Namespace of the 2.0 draft, returned by BpelCompiler20Draft.getBpwsNamespace.
        /// </summary>
        public const String NS_WSBPEL2_0 = "http://schemas.xmlsoap.org/ws/2004/03/business-process/";
        public const String NS_WSBPEL_PARTNERLINK_2004_03 = "http://schemas.xmlsoap.org/ws/2004/03/partner-link/";
        /// <summary>
        /// Namespace of the final executable form; all names below are built in it.
        /// </summary>
        public const String NS_WSBPEL2_0_FINAL_EXEC = "http://docs.oasis-open.org/wsbpel/2.0/process/executable";
        public const String NS_WSBPEL2_0_FINAL_PLINK = "http://docs.oasis-open.org/wsbpel/2.0/plnktype";
        public const String NS_WSBPEL2_0_FINAL_VARPROP = "http://docs.oasis-open.org/wsbpel/2.0/varprop";
        public const String NS_WSBPEL2_0_FINAL_MCPARAM = "http://bpel-extension.example/BPEL/mcParam";

        /// <summary>
        /// Fixes the namespace, so each constant below differs only in its local name.
        /// </summary>
        private static XName newFinalXName(String local)
        {
            return XName.Get(local, NS_WSBPEL2_0_FINAL_EXEC);
        }

        /// <summary>
        /// Despite lacking the FINAL_ prefix, PROCESS is in the same final namespace as the other
        /// names.
        /// </summary>
        public static readonly XName PROCESS = newFinalXName("process");
        public static readonly XName FINAL_ASSIGN = newFinalXName("assign");
        public static readonly XName FINAL_COMPENSATE = newFinalXName("compensate");
        public static readonly XName FINAL_EMPTY = newFinalXName("empty");
        public static readonly XName FINAL_EXIT = newFinalXName("exit");
        public static readonly XName FINAL_FLOW = newFinalXName("flow");
        public static readonly XName FINAL_FOREACH = newFinalXName("forEach");
        public static readonly XName FINAL_IF = newFinalXName("if");
        public static readonly XName FINAL_INVOKE = newFinalXName("invoke");
        public static readonly XName FINAL_ONMESSAGE = newFinalXName("onMessage");
        public static readonly XName FINAL_PICK = newFinalXName("pick");
        public static readonly XName FINAL_RECEIVE = newFinalXName("receive");
        public static readonly XName FINAL_REPEATUNTIL = newFinalXName("repeatUntil");
        public static readonly XName FINAL_REPLY = newFinalXName("reply");
        public static readonly XName FINAL_RETHROW = newFinalXName("rethrow");
        public static readonly XName FINAL_SCOPE = newFinalXName("scope");
        public static readonly XName FINAL_SEQUENCE = newFinalXName("sequence");
        public static readonly XName FINAL_THROW = newFinalXName("throw");
        public static readonly XName FINAL_WAIT = newFinalXName("wait");
        public static readonly XName FINAL_WHILE = newFinalXName("while");

        /// <summary>
        /// Names of child elements that hold expressions; the factory wraps them all as Expression,
        /// so callers tell them apart by these names.
        /// </summary>
        public static readonly XName FOR = newFinalXName("for");
        public static readonly XName UNTIL = newFinalXName("until");
        public static readonly XName REPEAT_EVERY = newFinalXName("repeatEvery");
        public static readonly XName START_COUNTER_VALUE = newFinalXName("startCounterValue");
        public static readonly XName FINAL_COUNTER_VALUE = newFinalXName("finalCounterValue");
    }
}
