/*
 * Builds the compiler's diagnostic messages. Each method pairs one fixed English text with its
 * arguments, hands both to the inherited formatCompilationMessage and returns the
 * CompilationMessage it produces. The methods keep no state and need no order of calls, so any
 * message can be requested at any time. The inf, err and warn prefixes mark the intended severity
 * by name only; nothing here sets a level. Placeholders {0}, {1} and {2} follow the composite
 * format convention: they refer to the trailing arguments by position, not by the order they
 * appear in the text.
 */
using System;

using System.Xml.Linq;
using System.Diagnostics;

using PAT.BPEL.BPELParser.api;

namespace PAT.BPEL.BPELParser.objgenerator
{
    /// <summary>
    /// Holds no fields, so every instance yields the same texts.
    /// </summary>
    public class CommonCompilationMessages : CompilationMessageBundle
    {

        /// <summary>
        /// The only inf-prefixed message here; it has no placeholders.
        /// </summary>
        public CompilationMessage infCompilingProcess()
        {
            return formatCompilationMessage("Compiling BPEL process.");
        }

        /// <summary>
        /// One text covers both malformed and invalid BPEL, so this message alone does not tell the
        /// two cases apart.
        /// </summary>
        public CompilationMessage errBpelParseErr()
        {
            return formatCompilationMessage("Error parsing BPEL process: the BPEL is either malformed or is invalid.");
        }

        /// <summary>
        /// The count fills {0}, and the pre-rendered error list follows a line break as {1}. With 2
        /// errors the first line reads "Compilation completed with 2 error(s):" and the list starts
        /// on the next line.
        /// </summary>
        public CompilationMessage errCompilationErrors(int errorCount,  String prettyErrors)
        {
            return formatCompilationMessage("Compilation completed with {0} error(s):\n{1}",errorCount, prettyErrors);
        }

        /// <summary>
        /// The link name fills {0} inside quotes.
        /// </summary>
        public CompilationMessage errUndeclaredLink(String linkName)
        {
            return formatCompilationMessage("Attempt to reference undeclared link \"{0}\".",linkName);
        }

        /// <summary>
        /// The import URI is quoted as given.
        /// </summary>
        public CompilationMessage errInvalidImport(String importUri)
        {
            return formatCompilationMessage("The import \"{0}\" is invalid/malformed. */",importUri);
        }
        /// <summary>
        /// The second argument is shown as the WSDL fault code, even though the parameter is named
        /// Message.
        /// </summary>
        public CompilationMessage errWsdlImportFailed(String wsdlUri, String Message)
        {
            return formatCompilationMessage("Unable to import WSDL at URI \"{0}\"; WSDL fault code \"{1}\".",wsdlUri,Message);
        }

        /// <summary>
        /// {0} is the namespace URI and {1} the location that was searched.
        /// </summary>
        public CompilationMessage errWsdlImportNotFound(String wsdlUri, String location)
        {
            return formatCompilationMessage("The WSDL for namespace \"{0}\" could not be found in \"{1}\".",wsdlUri,location);
        }

        /// <summary>
        /// The whole text is the caller's message. Because it is passed as an argument rather than
        /// as the format, any braces inside it are not read as placeholders.
        /// </summary>
        public CompilationMessage errWsdlParseError(String message)
        {
            return formatCompilationMessage("{0}",message);
        }
        /// <summary>
        /// Used for an import type that is present but unrecognized, as opposed to the missing type
        /// below.
        /// </summary>
        public CompilationMessage errUnknownImportType(string importType)
        {
            return formatCompilationMessage("The import type \"{0}\" is unknown.",importType);
        }
        /// <summary>
        /// No arguments; this is the case where the import type is absent.
        /// </summary>
        public CompilationMessage errUnspecifiedImportType()
        {
            return formatCompilationMessage("Must specify an import type.");
        }
        /// <summary>
        /// No arguments; the import names no location.
        /// </summary>
        public CompilationMessage errMissingImportLocation()
        {
            return formatCompilationMessage("Missing import location.");
        }
        /// <summary>
        /// An XName argument converts to text as {namespace}localName when it has a namespace, or
        /// as the bare local name when it does not.
        /// </summary>
        public CompilationMessage errUndeclaredProperty( XName propertyName)
        {
            return formatCompilationMessage("Attempt to reference undeclared property \"{0}\".", propertyName);
        }
        /// <summary>
        /// Undeclared plain variable name, quoted.
        /// </summary>
        public CompilationMessage errUndeclaredVariable( String varName)
        {
            return formatCompilationMessage("Attempt to reference undeclared variable \"{0}\".",varName);
        }
        /// <summary>
        /// Undeclared correlation set name, quoted.
        /// </summary>
        public CompilationMessage errUndeclaredCorrelationSet(String csetName)
        {
            return formatCompilationMessage("Attempt to reference undeclared correlation set \"{0}\".",csetName);
        }

        /// <summary>
        /// The same correlation set named more than once within a single set of correlations.
        /// </summary>
        public CompilationMessage errDuplicateUseCorrelationSet(String csetName)
        {
            return formatCompilationMessage("Attempt to use a correlation set \"{0}\" more than once for a set of correlations.",csetName);
        }
        /// <summary>
        /// The named variable is not a message variable where one is required.
        /// </summary>
        public CompilationMessage errMessageVariableRequired(String variableName) 
        {
            return formatCompilationMessage("Cannot use non-message variable \"{0}\" in this context (message variable is required).",variableName);
        }
        /// <summary>
        /// Both the property and its complex type are XNames, so each renders in expanded form.
        /// </summary>
        public CompilationMessage errPropertyDeclaredWithComplexType(XName propertyName, XName complexType)
        {
            return formatCompilationMessage("Attempt to declare property \"{0}\" with complex type \"{1}\".",propertyName, complexType);
        }
        /// <summary>
        /// Covers a link declared as a target twice.
        /// </summary>
        public CompilationMessage errDuplicateLinkTarget(string linkName)
        {
            return formatCompilationMessage("Duplicate declaration of target for link \"{0}\".",linkName);
        }
        /// <summary>
        /// Covers a link declared as a source twice.
        /// </summary>
        public CompilationMessage errDuplicateLinkSource(String linkName)
        {
            return formatCompilationMessage("Duplicate declaration of source for link \"{0}\".",linkName);
        }

        /// <summary>
        /// Covers a partnerLink name declared twice.
        /// </summary>
        public CompilationMessage errDuplicatePartnerLinkDecl(string partnerLinkName)
        {
            return formatCompilationMessage("Duplicate declaration of partnerLink \"{0}\".",partnerLinkName);
        }
        /// <summary>
        /// The variable declares neither a MessageType nor an ElementType.
        /// </summary>
        public CompilationMessage errVariableDeclMissingType(string varName)
        {
            return formatCompilationMessage("Declaration of variable \"{0}\" does not specify the required type (either MessageType or ElementType).",varName);
        }
        /// <summary>
        /// The variable declares both types; the wording differs from errVariableDeclMutipleTypes
        /// below.
        /// </summary>
        public CompilationMessage errVariableDeclInvalid(string variable)
        {
            return formatCompilationMessage("Declaration of variable \"{0}\" specifies  both a MessageType and an ElementType.",variable);
        }
        /// <summary>
        /// The variable declares both types, worded as "either … but not both".
        /// </summary>
        public CompilationMessage errVariableDeclMutipleTypes(string varName)
        {
            return formatCompilationMessage("Declaration of variable \"{0}\" can specify either MessageType or ElementType, but not both.",varName);
        }
        /// <summary>
        /// Covers a variable name declared twice.
        /// </summary>
        public CompilationMessage errDuplicateVariableDecl(String varName)
        {
            return formatCompilationMessage("Duplicate declaration of variable \"{0}\".",varName);
        }
        /// <summary>
        /// The argument is an activity class name, not an element name.
        /// </summary>
        public CompilationMessage errUnknownActivity(String className)
        {
            return formatCompilationMessage("The BOM activity class \"{0}\" is unrecoginized.", className);
        }
        /// <summary>
        /// No arguments; the process has no root activity.
        /// </summary>
        public CompilationMessage errNoRootActivity()
        {
            return formatCompilationMessage("Process has no root activity.");
        }
        /// <summary>
        /// The expression language string is quoted as given.
        /// </summary>
        public CompilationMessage errUnknownExpressionLanguage(string expressionLanguage)
        {
            return formatCompilationMessage("The expression language \"{0}\" is unrecognized.",expressionLanguage);
        }
        /// <summary>
        /// The namespace URI is shown without quotes.
        /// </summary>
        public CompilationMessage errNoWsdlDefinitionForNamespace(string namespaceURI)
        {
            return formatCompilationMessage("No WSDL definition for namespace \"{0}\".",namespaceURI);
        }
        /// <summary>
        /// The message name is quoted but the namespace is not.
        /// </summary>
        public CompilationMessage errUndeclaredMessage(string msgName, string namespaceURI)
        {
            return formatCompilationMessage("Attempt to reference undeclared WSDL message \"{0}\" in namespace {1}.",msgName,namespaceURI);
        }
        /// <summary>
        /// The property is converted with ToString before being passed, while most other methods
        /// pass XName values directly; path is the alias path.
        /// </summary>
        public CompilationMessage errAliasUndeclaredMessage(XName property, string path)
        {
            return formatCompilationMessage("Missing message type reference in property alias for property {0} using path {1}.",property.ToString(),path);
        }
        /// <summary>
        /// Arguments come in as (messageType, propertyName), but the text names the property first,
        /// as {1} before {0}. For messageType "orderMsg" and property "price" it reads: The
        /// property "price" does not have an alias for message type "orderMsg".
        /// </summary>
        public CompilationMessage errUndeclaredPropertyAlias(String messageType, XName propertyName)
        {
            return formatCompilationMessage("The property \"{1}\" does not have an alias for message type \"{0}\".",messageType, propertyName);
        }
        /// <summary>
        /// Undeclared partner link name, quoted.
        /// </summary>
        public CompilationMessage errUndeclaredPartnerLink(String plinkName)
        {
            return formatCompilationMessage("Attempt to reference undeclared partner link \"{0}\".",plinkName);
        }
        /// <summary>
        /// Undeclared partner link type, given as an XName.
        /// </summary>
        public CompilationMessage errUndeclaredPartnerLinkType(XName partnerLinkType)
        {
            return formatCompilationMessage("Attempt to reference undeclared partner link type \"{0}\".",partnerLinkType);
        }
        /// <summary>
        /// Both the port type and the operation name are quoted.
        /// </summary>
        public CompilationMessage errUndeclaredBlockRate(XName PortType, string operationName)
        {
            return formatCompilationMessage("Attempt to reference undeclared BlockRate portType=\"{0}\"; operation=\"{1}\".", PortType, operationName);
        }
        /// <summary>
        /// {1} is the partner link type name, although the text calls it a partnerLink.
        /// </summary>
        public CompilationMessage errUndeclaredRole(String roleName, XName partnerLinkTypeName)
        {
            return formatCompilationMessage("Attempt to reference undeclared role \"{0}\" for partnerLink \"{1}\".",roleName,partnerLinkTypeName);
        }
        /// <summary>
        /// Undeclared port type, given as an XName.
        /// </summary>
        public CompilationMessage errUndeclaredPortType(XName portType)
        {
            return formatCompilationMessage("Attempt to reference undeclared portType \"{0}\".",portType);
        }
        /// <summary>
        /// {2} appears twice, so the part name is shown both as the missing part and as what the
        /// message type lacks. For varName "v", type "M" and part "p": part "p" for variable "v":
        /// the WSDL message type "M" does not declare "p".
        /// </summary>
        public CompilationMessage errUndeclaredMessagePart(string varName, XName messageType, string partName)
        {
            return formatCompilationMessage("Attempt to reference undeclared part \"{2}\" for variable \"{0}\": the WSDL message type \"{1}\" does not declare \"{2}\".",varName,messageType,partName);
        }
        /// <summary>
        /// The partnerLink defines no myRole.
        /// </summary>
        public CompilationMessage errPartnerLinkDoesNotDeclareMyRole(string partnerLinkName)
        {
            return formatCompilationMessage("The partnerLink \"{0}\" does not define a myRole.",partnerLinkName);
        }
        /// <summary>
        /// The partnerLink defines no partnerRole.
        /// </summary>
        public CompilationMessage errPartnerLinkDoesNotDeclarePartnerRole(string partnerLinkName)
        {
            return formatCompilationMessage("The partnerLink \"{0}\" does not define a partnerRole.",partnerLinkName);
        }
        /// <summary>
        /// The partnerLink has no partnerRole but is set to initialize one.
        /// </summary>
        public CompilationMessage errPartnerLinkNoPartnerRoleButInitialize(string partnerLinkName)
        {
            return formatCompilationMessage("The partnerLink \"{0}\" does not define a partnerRole but is set to initializePartnerRole=yes.",partnerLinkName);
        }
        /// <summary>
        /// The port type is the first parameter but appears second in the text: {1} is the
        /// operation and {0} the port type.
        /// </summary>
        public CompilationMessage errUndeclaredOperation(XName portType, String operationName)
        {
            return formatCompilationMessage("The operation \"{1}\" is not declared on portType \"{0}\".",portType,operationName);
        }
        /// <summary>
        /// {1} is the expected type and {2} the actual type, both XNames.
        /// </summary>
        public CompilationMessage errVariableTypeMismatch(String varName, XName expectedType, XName actualType)
        {
            return formatCompilationMessage("The variable \"{0}\" must be of type \"{1}\" to be used in this context; its actual type is \"{2}\".", varName,expectedType,actualType);
        }
        public CompilationMessage errPortTypeMismatch(XName portType, XName expectedPortType)
        {
            return formatCompilationMessage("The port type \"{0}\" does not match the expected port type (\"{1}\").",portType,expectedPortType);
        }
        /// <summary>
        /// The correlation set is used before it has been initialized.
        /// </summary>
        public CompilationMessage errUseOfUninitializedCorrelationSet(String correlationSet)
        {
            return formatCompilationMessage("Attempt to use correlation set \"{0}\" before it has been initialized.",correlationSet);
        }
        /// <summary>
        /// A one-way operation is used where a request-response is needed.
        /// </summary>
        public CompilationMessage errTwoWayOperationExpected(string opname)
        {
            return formatCompilationMessage("Attempt to use one-way operation \"{0}\" in a context requiring a request-response.",opname);
        }

        /// <summary>
        /// No arguments; a required query expression is absent.
        /// </summary>
        public CompilationMessage errMissingQueryExpression()
        {
            return formatCompilationMessage("A required query language expression was not present.");    
        }
        /// <summary>
        /// Compensation used outside a recovery context.
        /// </summary>
        public CompilationMessage errCompensateNAtoContext()
        {
            return formatCompilationMessage("Compensation is not applicable in this (non-recovery) context.");
        }
        /// <summary>
        /// The named scope cannot be compensated from where it is referenced.
        /// </summary>
        public CompilationMessage errCompensateOfInvalidScope(string scopeToCompensate)
        {
            return formatCompilationMessage("The scope \"{0}\" is not available for compensation in this context.",scopeToCompensate);    
        }

        /// <summary>
        /// No arguments and no version text is included.
        /// </summary>
        public CompilationMessage errUnrecognizedBpelVersion()
        {
            return formatCompilationMessage("Unrecognized BPEL version!");
        }

        /// <summary>
        /// The undeclared XSD type is given as an XName.
        /// </summary>
        public CompilationMessage errUndeclaredXsdType(XName typeName)
        {
            return formatCompilationMessage("Attempt to reference undeclared XSD type \"{0}\".",typeName);
        }

        /// <summary>
        /// The variable's declaration form is not recognized.
        /// </summary>
        public CompilationMessage errUnrecognizedVariableDeclaration(string varName)
        {
            return formatCompilationMessage("The declaration of variable \"{0}\" was not recognized.",varName);
        }

        public CompilationMessage errTODO(string description)
        {
            return formatCompilationMessage("FEATURE NOT SUPPORTED: {0}");
        }
        /// <summary>
        /// Applies to BPEL4WS 1.1 processes, which must name a WSDL document.
        /// </summary>
        public CompilationMessage errBpel11RequiresWsdl()
        {
            return formatCompilationMessage("A WSDL document must be specified for a BPEL4WS 1.1 process.");
        }
        public CompilationMessage errLinkCrossesEventHandlerBoundary(string linkName)
        {
            return formatCompilationMessage("The link \"{0}\" crosses an event handler boundary.");
        }
        /// <summary>
        /// One text covers any problem with for, until, repeatEvery or the child activity.
        /// </summary>
        public CompilationMessage errInvalidAlarm()
        {
            return formatCompilationMessage("Invalid alarm handler (check for/until/repeatEvery or child activity).");
        }
        /// <summary>
        /// No arguments; the event handler is invalid.
        /// </summary>
        public CompilationMessage errInvalidEvent()
        {
            return formatCompilationMessage("Invalid event handler (no child activity?).");
        }
        /// <summary>
        /// The only warn-prefixed message here; it applies to WS-BPEL 2.0 processes.
        /// </summary>
        public CompilationMessage warnWsdlUriIgnoredFor20Process()
        {
            return formatCompilationMessage("Process WSDL URI is ignored for WS-BPEL 2.0 processes.");
        }
        /// <summary>
        /// Despite the err prefix, the text says that definitions from the later location are
        /// ignored rather than that compilation stops.
        /// </summary>
        public CompilationMessage errDuplicateWSDLImport(String tns, String location)
        {
            return formatCompilationMessage("Attempted to import WSDL for namespace {0} from multiple locations: definitions from {1} will be ignored!",tns,location);
        }
        /// <summary>
        /// The schema detail text is appended after a colon.
        /// </summary>
        public CompilationMessage errSchemaError(String detailMessage)
        {
            return formatCompilationMessage("Error in schema processing: {0}",detailMessage);
        }
        /// <summary>
        /// The stylesheet URI is shown unquoted after a colon.
        /// </summary>
        public CompilationMessage errInvalidDocXsltUri(String docStrUri)
        {
            return formatCompilationMessage("XSLT stylesheet URI is invalid/malformed: {0}",docStrUri);
        }
        /// <summary>
        /// The stylesheet could not be found from the given URI.
        /// </summary>
        public CompilationMessage errCantFindXslt(String docStrUri)
        {
            return formatCompilationMessage("Could not find the XSLT stylesheet referenced with URI {0}, make sure it has been properly provided to the compiler.",docStrUri);
        }
        /// <summary>
        /// The partner link used by a receive lacks myRole.
        /// </summary>
        public CompilationMessage errNoMyRoleOnReceivePartnerLink(String plink)
        {
            return formatCompilationMessage("Partner link {0} used in receive activity doesn't define role myRole.", plink);
        }

        /// <summary>
        /// The descriptor's own detail text follows a colon.
        /// </summary>
        public CompilationMessage errInvalidDeploymentDescriptor( String message)
        {
            return formatCompilationMessage("Deployment descriptor is invalid: {0}",message);
        }

        /// <summary>
        /// Whatever text was found for retryFor fills {0}, so a non-numeric value is shown as
        /// written.
        /// </summary>
        public CompilationMessage errInvalidRetryForValue(String message)
        {
            return formatCompilationMessage("The retryFor attribute must be a positive integer, found {0}", message);
        }
        /// <summary>
        /// Same form as retryFor, for the retryDelay attribute.
        /// </summary>
        public CompilationMessage errInvalidRetryDelayValue(String message)
        {
            return formatCompilationMessage("The retryDelay attribute must be a positive integer, found {0}", message);
        }
        /// <summary>
        /// One method covers both nesting cases. If atomic is true, an atomic scope sits inside
        /// another atomic scope; if it is false, a scope inside an atomic scope declared itself not
        /// atomic.
        /// </summary>
        public CompilationMessage errAtomicScopeNesting(bool atomic) {
            if (atomic)
                return formatCompilationMessage("Cannot nest atomic scopes inside each other.");
            else 
                return formatCompilationMessage("A scope enclosed inside an atomic scope cannot declare itself as not atomic");
        }
        /// <summary>
        /// The process name was not given.
        /// </summary>
        public CompilationMessage errProcessNameNotSpecified()
        {
            return formatCompilationMessage("The process name was not specified.");
        }
        /// <summary>
        /// The process namespace was not given.
        /// </summary>
        public CompilationMessage errProcessNamespaceNotSpecified()
        {
            return formatCompilationMessage("The process namespace was not specified.");
        }
        /// <summary>
        /// Arguments arrive as (portType, myRole, plnkType) but are passed as (portType, plnkType,
        /// myRole), so {1} is the link type and {2} the role. Port type P, role r and link type L
        /// give: Missing portType P on partnerLinkType L for myRole r.
        /// </summary>
        public CompilationMessage errMissingMyRolePortType(XName portType, String myRole, XName  plnkType)
        {
            return formatCompilationMessage("Missing portType {0} on partnerLinkType {1} for myRole {2}",portType, plnkType, myRole);
        }
        /// <summary>
        /// Uses the same argument reordering as the myRole variant, here for partnerRole.
        /// </summary>
        public CompilationMessage errMissingPartnerRolePortType(XName portType, String partnerRole, XName plnkType)
        {
            return formatCompilationMessage("Missing portType {0} on partnerLinkType {1} for partnerRole {2}",portType, plnkType, partnerRole);
        }
        /// <summary>
        /// Both the part and the message type are plain strings, shown unquoted.
        /// </summary>
        public CompilationMessage errUnknownPartInAlias(String part, String message)
        {
            return formatCompilationMessage("The part {0} declared in property alias for messageType {1} couldn't be found.",part, message);
        }
        
        /// <summary>
        /// No arguments; the scope is empty.
        /// </summary>
        public CompilationMessage errEmptyScope()
        {
            return formatCompilationMessage("Empty scopes are forbidden.");
        }
        /// <summary>
        /// No arguments; the catch handler is empty.
        /// </summary>
        public CompilationMessage errEmptyCatch()
        {
            return formatCompilationMessage("Empty catch faut handlers are forbidden.");
        }
        /// <summary>
        /// The external variable lacks its related variable.
        /// </summary>
        public CompilationMessage errMustSpecifyRelatedVariable(String name)
        {
            return formatCompilationMessage("The external variable declaration for \"{0}\" must specify a related variable.",name);
        }
        /// <summary>
        /// The external variable lacks its identifier.
        /// </summary>
        public CompilationMessage errMustSpecifyExternalVariableId(String name)
        {
            return formatCompilationMessage("The external variable declaration for \"{0}\" must specify an external variable identifier.", name);
        }
        /// <summary>
        /// No arguments; the sequence is empty.
        /// </summary>
        public CompilationMessage errEmptySequence()
        {
            return formatCompilationMessage("Empty sequences are forbidden.");
        }
        /// <summary>
        /// No arguments; the expression's type could not be determined.
        /// </summary>
        public CompilationMessage errExpressionCannotIdentify()
        {
            return formatCompilationMessage("The type of expression cannot be identify");
        }
    }
}
