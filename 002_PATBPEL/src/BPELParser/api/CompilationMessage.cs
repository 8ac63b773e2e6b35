/*
 * A compiler diagnostic with phase, severity, code, text and an optional source location, which
 * toErrorString formats into a single line.
 */
using System;
using System.Text;

namespace PAT.BPEL.BPELParser.api
{
    public class CompilationMessage
    {

        public const short INFO = 0;
        public const short WARN = 1;
        public const short ERROR = 2;

        public short phase;
        public short severity;
        public string code;
        public string messageText;

        public SourceLocation source;
        public CompilationMessage setSource(SourceLocation source)
        {
            this.source = source;
            return this;
        }

        /// <summary>
        /// Indexed directly by severity, so severity must be INFO, WARN or ERROR (0 to 2).
        /// </summary>
        static string[] SEVERITY_LEVELS = { "info: ", "warning: ", "fatal: " };

        public String toErrorString()
        {
            StringBuilder buf = new StringBuilder();
            // With a location, the output reads like "file:12: warning: [code] text"; without one,
            // the location prefix is omitted.
            if (source != null)
            {
                buf.Append(source.getURI());
                buf.Append(':');
                buf.Append(source.getLineNo());
                buf.Append(": ");
            }
            buf.Append(SEVERITY_LEVELS[severity]);
            buf.Append('[');
            buf.Append(code);
            buf.Append("] ");
            buf.Append(messageText);

            return buf.ToString();
        }

        public String toString()
        {
            return "CompilationMessage: " + toErrorString();
        }
    }
}
