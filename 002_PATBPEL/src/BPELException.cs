/*
 * Gathers the BPEL module's exceptions under one root. BPELException derives from Exception and
 * every other type here derives from BPELException, so one catch of BPELException handles all of
 * them. Each subclass only forwards a message, and in some cases an inner exception, to the base
 * constructors; none adds fields or behaviour. Every subclass is sealed, so a new kind must derive
 * from BPELException itself. A few constructors pass fixed text instead of a caller's message.
 */
using System;
using System.Linq;

namespace PAT.BPEL
{
    /// <summary>
    /// Root of the hierarchy and the only type here left unsealed; catching it covers every
    /// exception in this namespace.
    /// </summary>
    public class BPELException : Exception
    {
        public BPELException(String msg)
            : base(msg)
        {

        }

        /// <summary>
        /// Keeps the causing exception as InnerException so its stack trace survives the rethrow.
        /// </summary>
        public BPELException(String msg, Exception e)
            : base(msg, e)
        {

        }
    }

    /// <summary>
    /// Derives from BPELException, not from System.ArgumentException, so a catch for
    /// System.ArgumentException will not catch it.
    /// </summary>
    public sealed class IllegalArgumentException : BPELException
    {
        public IllegalArgumentException(String msg)
            : base(msg)
        {

        }
    }

    /// <summary>
    /// Unrelated to System.NullReferenceException; it is a BPELException like the rest.
    /// </summary>
    public sealed class NullPointerException : BPELException
    {
        public NullPointerException(String msg)
            : base(msg)
        {

        }
    }

    /// <summary>
    /// Its only constructor asks for a cause along with the message.
    /// </summary>
    public sealed class BPELRuntimeException : BPELException
    {
        public BPELRuntimeException(String msg, Exception e)
            : base(msg, e)
        {

        }
    }

    public sealed class FileNotFound : BPELException
    {
        public FileNotFound(String msg)
            : base(msg)
        {

        }
    }

    /// <summary>
    /// Import.getLocation throws this type, with the UriFormatException as cause, when a location
    /// attribute cannot be parsed.
    /// </summary>
    public sealed class IllegalStateException : BPELException
    {
        public IllegalStateException(String msg, Exception e)
            : base(msg, e)
        {

        }

        public IllegalStateException(String msg)
            : base(msg)
        {

        }
    }

    public sealed class AssertionError : BPELException
    {
        public AssertionError(String msg)
            : base(msg)
        {

        }
    }

    public sealed class UnsupportedOperationException : BPELException
    {
        /// <summary>
        /// The parameterless form supplies a generic message for callers with nothing more specific
        /// to say.
        /// </summary>
        public UnsupportedOperationException()
            : base("Operation not supported")
        {

        }

        public UnsupportedOperationException(String msg)
            : base(msg)
        {

        }
    }

    public sealed class SiteCallArgsLenNotMatchedException : BPELException
    {
        public SiteCallArgsLenNotMatchedException(String msg)
            : base("Applying site has failed, due to the number of arguments are not correct.")
        {

        }
    }

    public sealed class ArrayIndexOutOfBoundException : BPELException
    {
        /// <summary>
        /// Only a parameterless constructor exists, so every instance carries the same fixed
        /// message.
        /// </summary>
        public ArrayIndexOutOfBoundException()
            : base("Array index is out of bound")
        {

        }
    }

    public sealed class BPELParsingException : BPELException
    {
        /// <summary>
        /// Use this overload when parsing failed because of a lower-level exception, so that
        /// exception stays reachable as InnerException.
        /// </summary>
        public BPELParsingException(String msg, Exception e)
            : base(msg, e)
        {

        }

        public BPELParsingException(String msg)
            : base(msg)
        {

        }
    }

    public sealed class BPELXPathEvaluationException : BPELException
    {
        public BPELXPathEvaluationException(String msg)
            : base(msg)
        {

        }
    }

    public sealed class BPELNotSupported : BPELException
    {
        public BPELNotSupported(String msg)
            : base(msg)
        {

        }
    }


    public sealed class BPELElementNamespacePrefixNotFound : BPELException
    {
        public BPELElementNamespacePrefixNotFound(String msg)
            : base(msg)
        {

        }
    }

    public sealed class BPELLinkDeclarationNotFoundException : BPELException
    {
        public BPELLinkDeclarationNotFoundException(String msg)
            : base(msg)
        {

        }
    }

    public sealed class BPELSelectionException : BPELException
    {
        public BPELSelectionException(String msg)
            : base(msg)
        {

        }
    }

    public sealed class BPELFromToTypeMissmatchedException : BPELException
    {
        /// <summary>
        /// Takes no arguments; the fixed message names the mismatch between an assign's from and to
        /// nodes.
        /// </summary>
        public BPELFromToTypeMissmatchedException()
            : base("Type of from node and to node of assign mismatched.")
        {

        }
    }

    public sealed class BPELExecutableXSDNotMatch : BPELException
    {
        public BPELExecutableXSDNotMatch(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELExtendingAttributeNotMatchElementName : BPELException
    {
        public BPELExtendingAttributeNotMatchElementName(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELExtendingAttributeNotAllowed : BPELException
    {
        public BPELExtendingAttributeNotAllowed(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELUnmatchedResponseTagName : BPELException
    {
        public BPELUnmatchedResponseTagName(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELResponseTagNotStartActivitiesName : BPELException
    {
        public BPELResponseTagNotStartActivitiesName(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELRepeatResponseTagName : BPELException
    {
        public BPELRepeatResponseTagName(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELConflictReceive : BPELException
    {
        public BPELConflictReceive(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELXMLTypeException : BPELException
    {
        public BPELXMLTypeException(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELNoContextNodeException : BPELException
    {
        public BPELNoContextNodeException(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELValueConvertionException : BPELException
    {
        public BPELValueConvertionException(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELTypeMismatchedException : BPELException
    {
        public BPELTypeMismatchedException(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELNotSimpleTypeException : BPELException
    {
        public BPELNotSimpleTypeException(String msg)
            : base(msg)
        { }
    }

    public sealed class BPELFailedXPathVariableResolved : BPELException
    {
        public BPELFailedXPathVariableResolved(String msg)
            : base(msg)
        { }
    }
}
