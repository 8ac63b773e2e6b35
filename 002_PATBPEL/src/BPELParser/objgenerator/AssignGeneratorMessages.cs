/*
 * Builds the compile messages reported for assign copy operations: missing or unrecognized from-
 * and to-specs, copies between message and non-message values, message type mismatches and partner
 * links lacking a needed role. Each method passes a fixed English template and its arguments to
 * formatCompilationMessage from the base bundle, with the arguments filling placeholders {0}, {1}
 * and so on in order.
 */
using PAT.BPEL.BPELParser.api;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.objgenerator
{
	public class AssignGeneratorMessages : CompilationMessageBundle
	{
		public CompilationMessage errMissingFromSpec() { return formatCompilationMessage("Copy missing from-spec."); }
		public CompilationMessage errCopyToMessageFromNonMessage(string lval) { return formatCompilationMessage("Copy to message variable {0} requires a message for the r-value.", lval); }
		public CompilationMessage errCopyFromMessageToNonMessage(string rval) { return formatCompilationMessage("Copy from message variable {0} requires a message for the l-value.", rval); }
		/// <summary>
		/// Arguments fill the template in order: lvar is {0}, its type {1}, rval {2} and its type
		/// {3}.
		/// </summary>
		public CompilationMessage errMismatchedMessageAssignment(string lvar, XName tlvalue, string rval, XName trvalue) { return formatCompilationMessage("Copy to message variable {0} of type {1} from message {2} of type {3} is not permitted (the message types do not match).", lvar, tlvalue, rval, trvalue); }
		public CompilationMessage errCopyToUndeclaredPartnerRole(string lval) { return formatCompilationMessage("Copy to partner link {0} requires the partnerRole to be defined on partner link.", lval); }
		/// <summary>
		/// rval fills {0} and the endpoint reference epr fills {1}.
		/// </summary>
		public CompilationMessage errCopyFromUndeclaredPartnerRole(string rval, string epr) { return formatCompilationMessage("Copy from partner link {0} with enpoint reference {1} requires the corresponding role to be defined on partner link.", rval, epr); }
		public CompilationMessage errMissingToSpec() { return formatCompilationMessage("Copy missing to-spec."); }
        public CompilationMessage errUnkownFromSpec() { return formatCompilationMessage("From-spec format is unrecognized."); }
		public CompilationMessage errUnknownToSpec() { return formatCompilationMessage("To-spec format is unrecognized."); }
	}
}
