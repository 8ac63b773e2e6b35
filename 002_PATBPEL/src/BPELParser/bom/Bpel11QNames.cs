/*
 * Holds the XML names of BPEL 1.1 elements, so parsers and formatters can compare and build
 * elements by shared XName values instead of raw strings. Process elements, handlers, activities
 * and their parts are placed in the 2003/03 business-process namespace through newXName. Partner
 * link types, roles and port types use the separate 2003/05 partner-link namespace.
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom {
	/// <summary>
	/// Provides constants for all the qNames used by BPEL 1.1
	/// </summary>
	public abstract class Bpel11QNames {
	
		public const String NS_BPEL4WS_2003_03 = "http://schemas.xmlsoap.org/ws/2003/03/business-process/";
		public static String NS_BPEL4WS_PARTNERLINK_2003_05 = "http://schemas.xmlsoap.org/ws/2003/05/partner-link/";

		/// <summary>
		/// Pairs a local name with the business-process namespace; for example "wait" becomes the
		/// name with local part "wait" in that namespace, which Wait.ToXML reads back through
		/// WAIT.LocalName.
		/// </summary>
		private static XName newXName(String local)
		{
			return XName.Get(local, NS_BPEL4WS_2003_03);
		}

		/// <summary>
		/// A protected constructor on an abstract class means the type can only be subclassed,
		/// never created directly; its fields and newXName are all static.
		/// </summary>
		protected Bpel11QNames()
		{
		}
	
		/// <summary>
		/// Static fields initialize in textual order; these calls read only a const, so their
		/// position does not matter.
		/// </summary>
		public static XName PROCESS    = newXName("process");
		public static XName SOURCE     = newXName("source");
		public static XName TARGET     = newXName("target");

		// var container
		public static XName PARTNERLINKS  = newXName("partnerLinks");
		public static XName PARTNERLINK   = newXName("partnerLink");
		public static XName VARIABLES     = newXName("variables");
		public static XName VARIABLE      = newXName("variable");
		public static XName CORRELATIONSETS = newXName("correlationSets");
		public static XName CORRELATIONSET  = newXName("correlationSet");
		public static XName FAULTHANDLERS = newXName("faultHandlers");
		public static XName CATCH         = newXName("catch");
		public static XName CATCHALL      = newXName("catchAll");
		public static XName COMPENSATIONHANDLER = newXName("compensationHandler");
		public static XName COMPENSATE =    newXName("compensate");
		public static XName EVENTHANDLERS = newXName("eventHandlers");
		public static XName ONMESSAGE     = newXName("onMessage");
		public static XName ONALARM       = newXName("onAlarm");

		// common
		public static XName CORRELATIONS  = newXName("correlations");
		public static XName CORRELATION   = newXName("correlation");

		// basic activities
		public static XName EMPTY     = newXName("empty");
		public static XName INVOKE    = newXName("invoke");
		public static XName RECEIVE   = newXName("receive");
		public static XName REPLY     = newXName("reply");
		public static XName ASSIGN    = newXName("assign");
		public static XName COPY      = newXName("copy");
		public static XName FROM      = newXName("from");
		public static XName TO        = newXName("to");
		public static XName WAIT      = newXName("wait");
		public static XName THROW     = newXName("throw");
		public static XName TERMINATE = newXName("terminate");

		// structured activities
		public static XName FLOW      = newXName("flow");
		public static XName LINKS     = newXName("links");
		public static XName LINK      = newXName("link");

		public static XName SWITCH    = newXName("switch");
		public static XName CASE      = newXName("case");
		public static XName OTHERWISE = newXName("otherwise");
		public static XName WHILE     = newXName("while");
		public static XName SEQUENCE  = newXName("sequence");
		public static XName PICK      = newXName("pick");
		public static XName SCOPE     = newXName("scope");

		// common
		public static XName QUERY     = newXName("query");
		public static XName EXPRESSION = newXName("expression");
		public static XName PROPALIAS  = newXName("propertyAlias");
		public static XName PROPERTY   = newXName("property");
		/// <summary>
		/// These three use the partner-link namespace field, which is declared earlier in the file
		/// and so is already set when these initializers run.
		/// </summary>
		public static XName PLINKTYPE  = XName.Get("partnerLinkType", NS_BPEL4WS_PARTNERLINK_2003_05);
		public static XName PLINKROLE  = XName.Get("role", NS_BPEL4WS_PARTNERLINK_2003_05);
		public static XName PORTTYPE   = XName.Get("portType", NS_BPEL4WS_PARTNERLINK_2003_05);
		
	}
}
