/*
 * Exception that carries the CompilationMessage describing a compile error, and takes its base
 * message text from that message. msg must not be null in either constructor, because its text is
 * read before the field is set.
 */
using System;
using PAT.BPEL.BPELParser.api;

namespace PAT.BPEL.BPELParser.api
{
    /// <summary>
    /// The very general exception the compiler will throw
    /// </summary>
    public class CompilationException : BPELException
    {
        private CompilationMessage _msg;

        public CompilationException(CompilationMessage msg, Exception cause)
            : base(msg.toErrorString(), cause)
        {
            this._msg = msg;
        }
        public CompilationException(CompilationMessage msg)
            : base(msg.toErrorString())
        {
            this._msg = msg;
        }


        public String toErrorMessage()
        {
            return this._msg.toErrorString();
        }

        public CompilationMessage getCompilationMessage()
        {
            return _msg;
        }

    }
}
