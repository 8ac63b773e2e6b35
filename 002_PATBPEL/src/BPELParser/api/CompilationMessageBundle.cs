/*
 * Base class for message bundles. Each bundle method builds its compilation message here, and the
 * severity and code are taken from the name of the method that called formatCompilationMessage.
 */
using System;
using System.Diagnostics;

namespace PAT.BPEL.BPELParser.api
{
    public abstract class CompilationMessageBundle
    {
        private static String[] PREFIXES = new String[] { "inf", "warn", "err" };
        private static short[] SEVERITIES = new short[] { 0, 1, 2 };

        protected CompilationMessage formatCompilationMessage(String message, params Object[] args)
        {
            String methodName = "errUnknown";
            String code = null;
            short severity = 0;
            String messageText = String.Format(message, args);
            // Frame 1 is the direct caller. For example, errXPathSyntax matches the prefix err,
            // giving severity 2 and code XPathSyntax. A caller whose name starts with none of inf,
            // warn or err causes UnsupportedOperationException.
            StackTrace st = new StackTrace();
            methodName = st.GetFrame(1).GetMethod().Name;
            for (int i = 0; i < PREFIXES.Length; i++)
            {
                if (methodName.StartsWith(PREFIXES[i]))
                {
                    code = methodName.Substring(PREFIXES[i].Length);
                    severity = SEVERITIES[i];
                    break;
                }
            }
            if (code == null)
            {
                throw new UnsupportedOperationException("unexpected caller method: " + methodName);
            }

            return new CompilationMessage() { severity = severity, phase = 0, messageText = messageText, code = code };
        }
    }    
}
