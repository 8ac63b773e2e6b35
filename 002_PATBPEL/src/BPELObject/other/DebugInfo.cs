/*
 * Holds the source location of a parsed construct: the source URI, start and end lines, a
 * description and extension elements keyed by qualified name; the shorter constructor uses one
 * line as both start and end.
 */
using System;
using PAT.BPEL.BPELParser.utility;
using System.Xml.Linq;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.BPELParser.api;

namespace PAT.BPEL.BPELObject.other
{
    public class DebugInfo
    {
        public string sourceURI;

        //update as 'line'
        public int startLine;
        public int endLine;

        public string description;

        /// <summary>
        /// Starts as an empty dictionary; it is replaced only when the constructor gets a non-null,
        /// non-empty one, so null or empty input keeps this default.
        /// </summary>
        public MyDictionary<XName, Object> extensibilityElements = new MyDictionary<XName, Object>();


        public DebugInfo(string sourceURI, int startLine, int endLine, MyDictionary<XName, Object> extElmt)
        {
            this.sourceURI = sourceURI;
            this.startLine = startLine;
            this.endLine = endLine;

            if (extElmt != null && extElmt.Count > 0)
            {
                // A new MyDictionary is built from the argument rather than storing the argument
                // itself.
                extensibilityElements = new MyDictionary<XName, object>(extElmt);
            }
        }

        public DebugInfo(string sourceURI, int line, MyDictionary<XName, object> extElmt)
            :this(sourceURI, line, line, extElmt)
        {
        }
    }
}
