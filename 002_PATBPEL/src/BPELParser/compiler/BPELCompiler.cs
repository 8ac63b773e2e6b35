/*
 * Turns a parsed BPEL process tree into the OProcess object model, resolving each name it meets
 * against WSDL definitions, XSD schemas and the declarations of the enclosing scopes.
 * compile(BOMProcess, ...) sets up the WSDL registry, loads the imports, compiles WSDL properties
 * and then their aliases, and finally compiles the root activity inside an outermost scope.
 * Activities are compiled recursively: compile(OActivity, BpelObject, ToRun) pushes each object on
 * a StructureStack and runs its body. When the body finishes, it merges links, variable read/write
 * sets and nested scopes into the parent. Variables, partner links and correlation sets are looked
 * up from the innermost scope outward, and the resolvers guarded by withWSDL return null when the
 * model is data-abstracted. Concrete subclasses supply the default expression language and
 * register the activity generators and expression compilers that do the per-element work.
 */
using System;
using System.Xml;
using System.Xml.Linq;

using System.Collections;
using System.Collections.Generic;

using System.Linq;
using System.Xml.Schema;

using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.xpath;

using PAT.BPEL.BPELObject;
using PAT.BPEL.BPELObject.@base;

using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELObject.scope;
using PAT.BPEL.BPELObject.other;

using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELParser.wsdl;

using PAT.BPEL.Utility;

namespace PAT.BPEL.BPELParser.compiler
{
	/// <summary>
	/// Compiles a parsed BPEL process into its object model.
	/// </summary>
	public abstract class BPELCompiler : CompilerContext
	{
	    /// <summary>
	    /// Debug logger; most messages below are guarded by IsDebugEnabled, so their strings are
	    /// only built when debug logging is on.
	    /// </summary>
	    private log4net.ILog __log = log4net.LogManager.GetLogger (typeof (BpelObjectFactory));

	    /// <summary>
	    /// Static source of the messages handed to the CompilationExceptions thrown here; being
	    /// static, one instance serves every compiler object.
	    /// </summary>
	    private static CommonCompilationMessages __cmsgs = new CommonCompilationMessages ();

	    /// <summary>
	    /// Maps a parse-tree activity class to the generator that builds its object model.
	    /// registerActivityCompiler fills it, and findActivityGen searches it, accepting any key
	    /// that is the activity's class or a base type of it.
	    /// </summary>
	    private MyDictionary<Type, ActivityGenerator> _actGenerators = new MyDictionary<Type, ActivityGenerator>();

	    private BOMProcess            _processDef;            // ws-bpel 20 process definition
	    /// <summary>
	    /// The innermost construct being compiled is on top; the current activity, the innermost
	    /// scope and the scope chain used for name lookup are all read from here.
	    /// </summary>
	    private StructureStack _structureStack = new StructureStack ();   // Stack for BPEL Object creation
	    /// <summary>
	    /// Pushed only while a compensation, termination or fault handler body is compiled;
	    /// resolveCompensatableScope reads the top entry.
	    /// </summary>
	    private Stack<OScope> _recoveryContextStack = new Stack<OScope>();  // OScopes. For compiling catches and term handlers.
	    /// <summary>
	    /// True while the body of an atomic scope is compiled; compileScope rejects any scope
	    /// entered while it is set and restores the previous value on exit.
	    /// </summary>
	    private Boolean _atomicScope;

	    /// <summary>
	    /// Effective suppressJoinFailure value: taken from the process, overridden by each scope or
	    /// activity that says YES or NO, and restored when that element is done, so children that
	    /// leave it unset inherit their parent's value.
	    /// </summary>
	    private bool _supressJoinFailure;
	    private OProcess _oprocess;    // final result of compilation
	    private Specification _spec;
	    /// <summary>
	    /// Resolves import locations against the importing document; assigned by compile and used
	    /// by addWsdlImport, addXsdImport and getBaseResourceURI.
	    /// </summary>
	    private ResourceFinder _resourceFinder;
	    /// <summary>
	    /// Holds the WSDL definitions and schemas; created inside compile once the BPEL version has
	    /// chosen the WSDL factory, so the registry-based resolvers only work after compile has
	    /// started.
	    /// </summary>
	    private WSDLRegistry _wsdlRegistry;
	    private WSDLFactoryImpl _wsdlFactory;

	    private OExpressionLanguage _konstExprLang;
	    // Needed for generating relative paths for WSDL imports (Process.Import)
	    private System.Uri _processURI;

	    /// <summary>
	    /// Each activity built by compileActivity, in the order they were started;
	    /// isPartnerLinkAssigned scans it, so it sees only activities compiled so far.
	    /// </summary>
	    private IList<OActivity> _compiledActivities = new List<OActivity>();

	    /// <summary>
	    /// Expression compilers keyed by language URI, registered by subclasses through
	    /// registerExpressionLanguage and looked up by findExpLangCompiler.
	    /// </summary>
	    private MyDictionary<string, ExpressionCompiler> _expLanguageCompilers = new MyDictionary<string, ExpressionCompiler>();
	
	    // created expression languages
	    private MyDictionary<string, OExpressionLanguage> _expLanguages = new MyDictionary<string, OExpressionLanguage> ();

	    //
	    // INIT
	    //

	    protected BPELCompiler ()
	    {
	    }

	    /// <summary>
	    /// Language URI used when neither the expression nor the process names one; it is the last
	    /// fallback in getExpressionLanguage.
	    /// </summary>
	    protected abstract string getDefaultExpressionLanguage();

	    protected abstract string getBpwsNamespace();

	    //
	    // UTILITIES
	    //

	    public Boolean withWSDL()
	    {
	        // WSDL-based type checking is on unless the static Specification setting marks the
	        // model as data-abstracted; the resolvers below return null instead of looking
	        // anything up when this is false.
	        return !Specification.IsDataAbstracted;
	    }

	    //
	    // Defines a public contract of WSDL-dependent utilities for TYPECHECKING
	    // mode. In non-WSDL mode the following methods should not be called.
	    //

	    //
	    // Registers a wsdl import. Normally a bpel processes specifies a wsdl
	    // import in its DECLARATIONS section.
	    //
	    public void addWsdlImport (System.Uri from, System.Uri wsdlImport, SourceLocation sloc)
	    {
	        // used by Main class for initial import
	        Definition4BPEL svcdef;
	        // Loads the WSDL file found at the import location, resolved relative to the URI of
	        // the importing document.
	        try
	        {
	            svcdef = _wsdlFactory.GetDefinition4BPEL(_resourceFinder.resolve(from, wsdlImport).LocalPath);
	        }
	        catch (InvalidOperationException e)
	        {
	            // recoveredFromError throws the exception it is given, so a WSDL parse failure
	            // leaves this method carrying the parse-error message.
	            recoveredFromError(sloc, new CompilationException (__cmsgs.errWsdlParseError(e.Message)));
	            throw new CompilationException (__cmsgs.errWsdlImportFailed (wsdlImport.LocalPath, e.Message).setSource (sloc), e);
	        }
            
	        try
	        {
	            // Registers the definition under its resolved URI; a CompilationException from the
	            // registry goes to recoveredFromError, which rethrows it to the caller.
	            _wsdlRegistry.addDefinition(svcdef, _resourceFinder, _resourceFinder.resolve(from, wsdlImport));
                if (__log.IsDebugEnabled) __log.Debug("Added WSDL Definition: " + wsdlImport);
	        }
	        catch (CompilationException impl)
	        {
	            recoveredFromError(sloc, impl);
	        }
	    }

		
	    /// <summary>
	    /// Receives schema events from XmlSchema.Read and XmlSchemaSet. Because a handler is
	    /// attached, those APIs report schema errors through it instead of throwing. The body does
	    /// nothing with them, so a faulty schema does not stop compilation at this point.
	    /// </summary>
	    private void ValidationCallBack(object sender, ValidationEventArgs args) 
	    { 
    
	    } 

		
	    /// <summary>
	    /// Resolves the schema location against the importing document, then reads and compiles the
	    /// schema and adds the result to the registry, where resolveXsdType and isSimpleType look
	    /// types up.
	    /// </summary>
	    public void addXsdImport (System.Uri from, System.Uri location, SourceLocation sloc)
	    {
	        // used by Main class for initial import
	        System.Uri resolvedSchemaLocation = _resourceFinder.resolve (from, location);
	        if (__log.IsDebugEnabled) __log.Debug ("Adding XSD import from " + resolvedSchemaLocation + " location " + location);
	        string localPath = _resourceFinder.resolve (from, location).LocalPath;
	        // Read in the XML Schema
	        _wsdlRegistry.addSchemas(getSchemas(localPath));
	    }

		
	    /// <summary>
	    /// Reads one XSD file, compiles it together with whatever it includes or imports, and
	    /// returns every schema in the compiled set.
	    /// </summary>
	    public ICollection getSchemas(string localPath)
	    {
	        System.IO.FileInfo fileInfo = new System.IO.FileInfo(localPath);

	        // The schema is read through a StreamReader, which gives it no base URI, so relative
	        // include and import locations resolve against the current directory. This call
	        // therefore moves the process-wide current directory to the schema's folder and leaves
	        // it there.
	        System.IO.Directory.SetCurrentDirectory(fileInfo.DirectoryName);
	        System.IO.StreamReader schemaStream=new System.IO.StreamReader(localPath);
	        XmlSchemaSet schemaSet = new XmlSchemaSet();
	        // Set the validation event handler.
	        schemaSet.ValidationEventHandler += ValidationCallBack;
	        // XmlUrlResolver lets Compile fetch included and imported schemas from file paths or
	        // URLs.
	        schemaSet.XmlResolver = new XmlUrlResolver();	
	        XmlSchema schema = System.Xml.Schema.XmlSchema.Read (schemaStream, ValidationCallBack);	
	        schemaSet.Add(schema);
	        // Compile is the step that follows includes and imports, which is why the current
	        // directory must already point at the schema's folder.
	        schemaSet.Compile();
	        schemaStream.Close();	
	        return schemaSet.Schemas();
	    }

        /// <summary>
        /// Looks up a WSDL port type by qualified name: a null name is rejected and an unknown name
        /// raises an undeclared-port-type error. Without WSDL it returns null.
        /// </summary>
        public System.Web.Services.Description.PortType resolvePortType (XName portTypeName)
		{
			if (withWSDL ()) {
		        if (portTypeName == null) throw new NullPointerException ("Null portTypeName argument!");
		        System.Web.Services.Description.PortType portType = _wsdlRegistry.getPortType (portTypeName);
		        if (portType == null) throw new CompilationException (__cmsgs.errUndeclaredPortType (portTypeName));
		        return portType;
			}
			else
				return null;
		}

		
	    //
	    // Resolves link.
	    //
	    public OLink resolveLink (string linkName)
	    {
	        // The stack is walked innermost first, and the first OFlow that declares the link
	        // locally supplies it, so an inner flow's link shadows an outer link of the same name.
	        // Other activities are skipped; if no flow on the stack declares the name, the link is
	        // undeclared.
	        OLink linkDef = null;

	        //
	        // Search the containment hierarchy until we find a matchin "Link" name.
	        //
	        foreach (OActivity activity in _structureStack.iterator()) {

	            if (activity is OFlow) linkDef = ((OFlow)activity).getLocalLink (linkName);

	            if (linkDef != null)
	                return linkDef;
	        }

	        throw new CompilationException (__cmsgs.errUndeclaredLink (linkName));
	    }

			
	    //
	    // Resolves variable definition.
	    //
	    public OScope.Variable resolveVariable (string varName)
	    {
	        //
	        // Search through the scope stack for the innermost declaration of the
	        // variable.
	        //
	        foreach (OScope scope in _structureStack.oscopeIterator()) {
	            // Scopes arrive innermost first, so inner declarations shadow outer ones: with x
	            // declared in both the process scope and a nested scope S1, compiling inside S1
	            // returns S1's x.
	            OScope.Variable var = scope.getLocalVariable (varName);
	            if (var != null) return var;
	        }
	        throw new CompilationException (__cmsgs.errUndeclaredVariable (varName));
	    }



	    //
	    // Returns a list of all variable visible in the current scope.
	    //
	    public System.Collections.Generic.List<OScope.Variable> getAccessibleVariables()
	    {
	        // Gathers the variables of every scope on the stack, innermost scope first; an outer
	        // variable hidden by an inner one of the same name is still included.
	        System.Collections.Generic.List<OScope.Variable> result = new System.Collections.Generic.List<OScope.Variable>();
	        
			foreach (OScope scope in _structureStack.oscopeIterator()) {
	            result.AddRange(scope.variables.Values);
	        }
	        return result;
	    }
	
	    //
	    // Resolves a variable definition and verifies that the variable has a Message Type.
	    //
	    public OScope.Variable resolveMessageVariable (string inputVar)
	    {
	        OScope.Variable var = resolveVariable (inputVar);
	        // resolveVariable already throws for an unknown name; here the variable must also
	        // carry a WSDL message type, so element- and schema-typed variables fail.
	        if (!(var.type is OMessageVarType))
	            throw new CompilationException (__cmsgs.errMessageVariableRequired (inputVar));
	        return var;
	    }
	
	
	    //
	    // Resolves a variable definition and verifies that the variable has the
	    // (WSDL) Message Type as specified.
	    //
	    public OScope.Variable resolveMessageVariable (string inputVar, XName messageType)
	    {
	        OScope.Variable var = resolveMessageVariable (inputVar);
	        // XNames are atomized, so != gives the same answer as comparing local name and
	        // namespace.
	        if (((OMessageVarType)var.type).messageType != messageType)
	            throw new CompilationException (__cmsgs.errVariableTypeMismatch (var.name, messageType, ((OMessageVarType)var.type).messageType));
	        return var;
	    }
	
	
	    //
	    // Resolves a property definition by property name only.
	    //
	    public OProcess.OProperty resolveProperty (XName name)
	    {
			if (withWSDL ()) {
		        // Properties reach _oprocess only when compile processes the WSDL property
		        // declarations, so before that step nothing is found. If two properties share a
		        // name, the first one added is returned.
		        foreach (OProcess.OProperty property in _oprocess.properties) {
		            if (property.name == name) return property;
		        }
		        throw new CompilationException (__cmsgs.errUndeclaredProperty (name));
			}
			else
				return null;
	    }
	
	    //
	    // Resolves a property alias by property name and MessageVarType.  A
	    // property alias is an association between a variable's MessageType and
	    // some portion of its contents (as enclosed by a part) that contains or
	    // represents a property value.
	    //
	    public OProcess.OPropertyAlias resolvePropertyAlias (OScope.Variable variable, XName propertyName)
	    {
			if (withWSDL ()) {
		        // Besides being message-typed, the variable's message type must have an alias on
		        // the resolved property. An unknown property already fails inside resolveProperty,
		        // and a known property with no alias for this type raises an undeclared-alias
		        // error.
		        if (!(variable.type is OMessageVarType))
		            throw new CompilationException (__cmsgs.errMessageVariableRequired (variable.name));
		        OProcess.OProperty property = this.resolveProperty (propertyName);
		        OProcess.OPropertyAlias ppalias = property.getAlias (variable.type);
		        if (ppalias == null) 
		            throw new CompilationException (__cmsgs.errUndeclaredPropertyAlias (variable.type.toString (), propertyName));
		        return ppalias;
			}
			else
				return null;
	    }


	    //
	    // Resolves a scope by name in preparation for a compensation. A compesnation
	    // may name according to these rules:
	    //
	    // (1) if inside fault handler, then it is can name the scope to be compensated;
	    // (2) if inside compensation handler, it cannot name the scope to be compensated; and
	    // (3) if inside a termination handler, it can only name inmediate
	    // children of the terminated scope.
	    //
	    public OScope resolveCompensatableScope (string scopeToCompensate)
	    {
	        // Naming a scope to compensate is only allowed while a handler body is compiled, which
	        // is exactly when the recovery stack is non-empty.
	        if (_recoveryContextStack.Count == 0)
	            throw new CompilationException ( __cmsgs.errCompensateNAtoContext() );
	        // The innermost handler's owning scope supplies the candidates. Its compensatable list
	        // holds the scopes that finished compiling directly under it, filled by
	        // compile(OActivity, ...) as each nested scope is popped.
	        OScope recoveryScope = _recoveryContextStack.Peek();
	        OScope compensatableScope = null;
	        // search among candidates.
	        foreach (OScope subscope in recoveryScope.compensatable) {
	    	    // Unnamed scopes never match, and the first scope with the requested name is
	    	    // taken.
	    	    if (subscope.name != null && subscope.name == scopeToCompensate)
	    		{
	                    compensatableScope = subscope;
	                    break;
	                }
	        }
	        
	        if (compensatableScope == null) 
	            throw new CompilationException (__cmsgs.errCompensateOfInvalidScope (scopeToCompensate));
	        return compensatableScope;
	    }
		
		public string getSourceLocation()
		{
			return _processDef.getSource() == null ? null : _processDef.getSource();
		}

	
	    //
	    // processes ws-bpel 20 specific correlation sets...
	    //
	    public OScope.CorrelationSet resolveCorrelationSet (string csetName)
	    {
			if (withWSDL ()) {
		        // As with variables, the innermost scope declaring the set wins.
		        foreach (OScope scope in _structureStack.oscopeIterator()) {
		            OScope.CorrelationSet cset = scope.getCorrelationSet (csetName);
		            if (cset != null) return cset;
		        }
		        throw new CompilationException (__cmsgs.errUndeclaredCorrelationSet (csetName));
			}
			else
				return null;
	    }
	
	
	    //
	    // Returns the MessageVarType for the "messageType".
	    // Also adds it to the list of MessageTypes of this process.
	    //
	    public OMessageVarType resolveMessageType (XName messageType)
	    {
			if (withWSDL ()) {
		        OMessageVarType result = null;
		        // Message types are cached on the process, so each WSDL message is converted once
		        // and later lookups share the same OMessageVarType.
		        if (!_oprocess.messageTypes.TryGetValue (messageType, out result)) {
		            //
		            // Not found.
		            //
		            System.Web.Services.Description.Message msg = _wsdlRegistry.getMessage(messageType);
		            if (msg == null)
		            {
		                throw new CompilationException (__cmsgs.errUndeclaredMessage (messageType.LocalName, messageType.NamespaceName));
		            }
	                List<OMessageVarType.Part> mparts = new List<OMessageVarType.Part>();
	                foreach (System.Web.Services.Description.MessagePart part in msg.Parts)
	                {
	                    // A part either refers to an element or to a
	                    // simple/complex type.
	                    OVarType partType = null;
	                    // A part names either an element or a type. XmlQualifiedName.IsEmpty is
	                    // true when both name and namespace are empty, so a part without an
	                    // element reference takes the type branch. For example, parts "header"
	                    // (element) and "amount" (xsd:decimal) register one element type and one
	                    // XSD type.
	                    if (!part.Element.IsEmpty)
	                    {
                            partType = resolveElementType(XName.Get(part.Element.Name, part.Element.Namespace));
	                    }
	                    else
	                    {
                            XName xn = XName.Get(part.Type.Name, part.Type.Namespace);
                            partType = resolveXsdType(xn);
	                    }
	                    
	                    OMessageVarType.Part dpart = new OMessageVarType.Part (_oprocess, part.Name, partType);
	                    dpart.debugInfo = createDebugInfo (_processDef, "Message Variable Part: "+part.Name);
	                    mparts.Add(dpart);
	                }
	                // The cache key is rebuilt from the WSDL message's own name and namespaces,
	                // and the new type is stored with its parts in the order msg.Parts lists them.
	                XName mt = BPELUtility.QNameToXName(msg.Name, msg.ServiceDescription, msg.Namespaces.ToArray());
	                result = new OMessageVarType (_oprocess, mt, mparts);
	                result.debugInfo = createDebugInfo (_processDef, "Message Type: "+mt);
	                _oprocess.messageTypes.Add (mt, result);
		        }
		        return result;
			}
			else
				return null;
	    }
		
	    private OElementVarType resolveElementType(System.Xml.Linq.XName faultVariableElementType)
	    {
			if (withWSDL ()) {
		        OElementVarType result;
		        // Element types are created on first use and cached; unlike resolveXsdType, this
		        // does not ask the registry whether the element is declared.
		        if (!_oprocess.elementTypes.TryGetValue (faultVariableElementType, out result)) {
		        	result = new OElementVarType (_oprocess, faultVariableElementType);
		            _oprocess.elementTypes.Add(faultVariableElementType, result);
		        }
		        return result;
			}
			else
				return null;
	    }

		
	    //
	    // Resolves an XSD type and registers it with the process.
	    //
	    public OXsdTypeVarType resolveXsdType (XName typeName)
	    {
			if (withWSDL ()) {
		        OXsdTypeVarType result;
		        // A type the registry's schemas do not know is an error. A known type is cached
		        // with a flag saying whether the registry sees it as a simple type.
		        if (!_oprocess.xsdTypes.TryGetValue (typeName, out result)) {
		            __log.Debug ("Resolving XSD type " + typeName);
		            if (!_wsdlRegistry.knowsSchemaType(typeName)) throw new CompilationException (__cmsgs.errUndeclaredXsdType (typeName));
		            result = new OXsdTypeVarType (_oprocess);
		            result.debugInfo = createDebugInfo (_processDef, "XSD Type: "+typeName);
		            result.xsdType = typeName;
		            result.simple = _wsdlRegistry.isSimpleType(typeName);
		            _oprocess.xsdTypes.Add (typeName, result);
		        }
		        return result;
			}
			else
				return null;
	    }

	
	    //
	    // Resolves the given part by looking up the Message Type definition of the
	    // variable.
	    //
	    public OMessageVarType.Part resolvePart (OScope.Variable var, string partname)
	    {
			if (withWSDL ()) {
		        if (!(var.type is OMessageVarType))
		            throw new CompilationException (__cmsgs.errMessageVariableRequired (var.name));

		        OMessageVarType messageVarType = (OMessageVarType)var.type;
		        OMessageVarType.Part part;
		        // A part name missing from the message's part table raises an error naming the
		        // variable, its message type and the part.
		        if (!messageVarType.parts.TryGetValue (partname, out part))
		        {
		            throw new CompilationException (__cmsgs.errUndeclaredMessagePart (var.name, ((OMessageVarType)var.type).messageType, partname));            
		        }
	        	return part;
			}
			else
				return null;
	    }
	
    //
	// Resolves the given part header for the variable.
	//
	public OMessageVarType.Part resolveHeaderPart (OScope.Variable var, string partname)
	{
		if (withWSDL ())
		{
			if (!(var.type is OMessageVarType))
				throw new CompilationException(__cmsgs.errMessageVariableRequired(var.name));

			OMessageVarType messageVarType = (OMessageVarType) var.type;

			OMessageVarType.Part part;
			// Unlike resolvePart, this reads the part with the indexer, so a missing name is
			// handled by the part collection itself rather than with a compilation message.
			part = messageVarType.parts[partname];
			return part;
		}
		else
			return null;
	}
	
	    //
	    // Resolves a partner link type by name.
	    //
	    public PartnerLinkType resolvePartnerLinkType (XName partnerLinkType)
	    {
			if (withWSDL ()) {
		        // Partner link types come from the WSDL registry; an unknown name is an error.
		        PartnerLinkType plinkType = _wsdlRegistry.getPartnerLinkType(partnerLinkType);
		        if (plinkType == null) throw new CompilationException (__cmsgs.errUndeclaredPartnerLinkType (partnerLinkType));
		        return plinkType;
			}
			else
				return null;
	    }

	    /// <summary>
	    /// Finds the registry entry for an operation on the port type an activity talks through. An
	    /// invoke uses its partner-role port type and an onMessage branch of a pick uses its
	    /// my-role port type; any other activity gets null. The lookup key is the port type name in
	    /// its WSDL document's target namespace.
	    /// </summary>
	    public McParam resolveMcParam (OBase act, string operationName)
	    {
			if (withWSDL ()) {
		        McParam param = null;
		
		        if (act is OInvoke) {
		            OInvoke invokeDef = (OInvoke)act;

		            string qname = invokeDef.partnerLink.partnerRolePortType.Name; 
		            string tns = invokeDef.partnerLink.partnerRolePortType.ServiceDescription.TargetNamespace; 
		
		            param = _wsdlRegistry.getMcParam(XName.Get(qname, tns), operationName);
		
		        } else if (act is OPickReceive.OnMessage) {
		            OPickReceive.OnMessage v = (OPickReceive.OnMessage)act;
		            string qname = v.partnerLink.myRolePortType.Name;
		            string tns = v.partnerLink.myRolePortType.ServiceDescription.TargetNamespace;
		            param = _wsdlRegistry.getMcParam(XName.Get(qname, tns), operationName);
		        }
		
		        return param;
			}
			else
				return null;
	    }
	
	
	
	    public OPartnerLink resolvePartnerLink (string name)
	    {
			if (withWSDL ()) {
		        // As with all other variables the definition of the variable shadows other definitions.
		        foreach (OScope scope in _structureStack.oscopeIterator()) {
		            // The innermost scope declaring the name wins, shadowing outer partner links
		            // of the same name.
		            OPartnerLink plink = scope.getLocalPartnerLink (name);
		            if (plink != null) return plink;
		        }
		        throw new CompilationException (__cmsgs.errUndeclaredPartnerLink (name));
			}
			else
				return null;
	    }
	
	
	    /// <summary>
	    /// Requires a partner role, then returns the first operation on that port type with the
	    /// name and at least one message. Operations without messages are skipped, so a same-named
	    /// operation with no messages counts as undeclared.
	    /// </summary>
	    public MyOperation resolvePartnerRoleOperation (OPartnerLink partnerLink, string operationName)
	    {
			if (withWSDL ()) {
				if (partnerLink.partnerRolePortType == null) {
		            throw new CompilationException (__cmsgs.errPartnerLinkDoesNotDeclarePartnerRole (partnerLink.getName()));
		        }
		        System.Web.Services.Description.Operation operation = null;
		        foreach (System.Web.Services.Description.Operation op in partnerLink.partnerRolePortType.Operations)  {
		            if(op == null || op.Messages == null || op.Messages.Count == 0){
		            }
		            else if (op.Name == operationName) {
		                operation = op;
		                break;
		            }

		        }
	        
		        if (operation == null)
		            throw new CompilationException (__cmsgs.errUndeclaredOperation (partnerLink.partnerRolePortType.Name, operationName));
		        return new MyOperation (operation);
			}
			else
				return null;
	    }

			
	    /// <summary>
	    /// Same search as resolvePartnerRoleOperation, but over the my-role port type, which is the
	    /// side that receiving constructs such as onEvent use.
	    /// </summary>
	    public MyOperation resolveMyRoleOperation (OPartnerLink partnerLink, string operationName)
	    {
			if (withWSDL ()) {
		        if (partnerLink.myRolePortType == null) {
		            throw new CompilationException (__cmsgs.errPartnerLinkDoesNotDeclareMyRole (partnerLink.getName()));
		        }
		        System.Web.Services.Description.Operation operation = null;
		        foreach (System.Web.Services.Description.Operation op in partnerLink.myRolePortType.Operations) {
		            if(op == null || op.Messages == null || op.Messages.Count == 0){
		            }
		            else if (op.Name == operationName) {
		                operation = op;
		                break;
		            }
		        }
	        
		        if (operation == null)
		            throw new CompilationException (__cmsgs.errUndeclaredOperation (partnerLink.myRolePortType.Name, operationName));
		        return new MyOperation (operation);
			}
			else
				return null;
	    }

	
	    public OExpression constantExpr (bool value)
	    {
			// Builds a boolean constant as an expression object, with debug info pointing at the
			// process element; compileLinkSource uses constantExpr(true) as the default transition
			// condition.
			return new OConstantExpression (_oprocess, value) {
		        debugInfo =
		            createDebugInfo (_processDef, "Constant Boolean Expression: " + value),
		        expressionLanguage = _konstExprLang
		    };
			
	    }
	    
	    //
	    // Compiles a bpws Expression, expecting a result of type <code>Boolean</code>.
	    //
	    public OLValueExpression compileLValueExpr (PAT.BPEL.BPELParser.bom.Expression expression)
	    {
	        // Compiles an lvalue with no root node type, no requested result type and a one-slot
	        // result array.
	        return compileLValueExpr (expression, null, null, new Object[] {null});
	    }

	
	    public OLValueExpression compileLValueExpr (PAT.BPEL.BPELParser.bom.Expression expression, OVarType rootNodeType, System.Object requestedResultType, Object[] resultType)
	    {
	        // The cast requires the language compiler to return an OLValueExpression; any other
	        // result type throws InvalidCastException.
	        return (OLValueExpression) compileExpr (expression, false, true, rootNodeType, requestedResultType, resultType);
	    }
	
	    //
	    // compiles a bpws Expression, expecting a result of type <code>Boolean</code>.
	    //
	    public OExpression compileJoinCondition (PAT.BPEL.BPELParser.bom.Expression expression)
	    {
	        // Join conditions go to the language compiler's compileJoinCondition entry point
	        // instead of compile.
	        return compileExpr (expression, true, false, null, null, new Object[] {null});
	    }

	    //
	    // Compiles an expression for which no particular result type is expected.
	    //
	    public OExpression compileExpr (PAT.BPEL.BPELParser.bom.Expression expression)
	    {
	        return compileExpr (expression, null, null, new Object[] {null});
	    }
	
	    //
	    // Compiles an expression for which no particular result type is expected.
	    //
	    public OExpression compileExpr (PAT.BPEL.BPELParser.bom.Expression expression, OVarType rootNodeType, System.Object requestedResultType, Object[] resultType)
	    {
	        return compileExpr (expression, false, false, rootNodeType, requestedResultType, resultType);
	    }

	    //
	    // The language specific expression parser/binder
	    //
	    private OExpression compileExpr (PAT.BPEL.BPELParser.bom.Expression expression, bool isJoinCondition, bool isLValue, OVarType rootNodeType, System.Object requestedResultType, Object[] resultType)
	    {
	        // Language precedence is expression, then process, then the subclass default; a URI
	        // with no registered compiler fails in findExpLangCompiler.
	        string language = getExpressionLanguage (expression);
	        ExpressionCompiler etor = findExpLangCompiler(language);
	        XPath10ExpressionCompilerBPEL20 minic = new XPath10ExpressionCompilerBPEL20("This is the expression compiler");
	        // The language compiler gets this object as its context so it can call back into the
	        // resolvers while binding names; the context is cleared again after a successful
	        // compile.
	        etor.setCompilerContext(this);
	        try
	        {
				OExpression result;
	            if (isJoinCondition) {
	                result = etor.compileJoinCondition(expression);
	            }
				else
				{
	                result = etor.compile(expression);
	            }
	            result.debugInfo = createDebugInfo(expression, expression.toString());
	            // Each language URI gets a single OExpressionLanguage, created from the compiler's
	            // properties on first use and added to the process, and every expression in that
	            // language points to it.
	            OExpressionLanguage oexpLang = _expLanguages.get (language);
	            if (oexpLang == null) {
	                oexpLang = new OExpressionLanguage (_oprocess, etor.getProperties());
	                oexpLang.debugInfo = createDebugInfo (_processDef, "Expression Language: "+ language);
	                oexpLang.expressionLanguageUri = language;
	                _expLanguages.put (language, oexpLang);
	                _oprocess.expressionLanguages.Add (oexpLang);
	            }
	            result.expressionLanguage = oexpLang;
	            etor.setCompilerContext (null);
	            return result;
	        }
	        catch (CompilationException x)
	        {
	            // An error with no location is tagged with the expression before it is rethrown,
	            // so the message points at the failing expression.
	            if (x.getCompilationMessage().source == null) x.getCompilationMessage().setSource(expression);
	            throw;
	        }
	    }

		
	    public OProcess getOProcess()
	    {
	        return _oprocess;
	    }

	    /// <summary>
	    /// Compiles a whole process in a fixed order, because later steps use state set up by
	    /// earlier ones. The version picks the WSDL factory, and the registry must exist before
	    /// imports are loaded. Properties must be compiled before aliases can resolve them, and
	    /// types must be known before variables and activities are compiled.
	    /// </summary>
	    public OProcess compile (BOMProcess process, ResourceFinder rf, Specification spec)
	    {
	        _spec = spec;
	        _resourceFinder = rf;

	        _processURI = process.getURI();
	        _processDef = process;

	        // Clears activities left from an earlier run so the root scope is compiled with
	        // nothing beneath it.
	        _structureStack.clear();

	        string processns = null;
	        // Only the draft and final BPEL 2.0 namespaces are accepted; each selects its process
	        // namespace and the namespace constants given to the WSDL factory. Any other version
	        // throws NotSupportedException.
	        switch (process.getBpelVersion()) {
	            case BOMProcess.Version.BPEL20_DRAFT:
	                processns = Bpel20QNames.NS_WSBPEL2_0;

	                _wsdlFactory = new WSDLFactoryImpl(
	                        Bpel20QNames.NS_WSBPEL2_0, 
	                        Bpel20QNames.NS_WSBPEL_PARTNERLINK_2004_03, 
	                        Bpel20QNames.NS_WSBPEL2_0, 
	                        Bpel20QNames.NS_WSBPEL2_0_FINAL_MCPARAM
	                );
		                break;
	            case BOMProcess.Version.BPEL20:
	                processns = Bpel20QNames.NS_WSBPEL2_0_FINAL_EXEC;

	                _wsdlFactory = new WSDLFactoryImpl(
	                    Bpel20QNames.NS_WSBPEL2_0_FINAL_EXEC, 
	                    Bpel20QNames.NS_WSBPEL2_0_FINAL_PLINK, 
	                    Bpel20QNames.NS_WSBPEL2_0_FINAL_VARPROP, 
	                    Bpel20QNames.NS_WSBPEL2_0_FINAL_MCPARAM
	                );
	                break;
	            default:
	                throw new NotSupportedException ("This BPEL Version is not supported");
	        }
	        // The registry is created with this compiler and the version-specific factory, and
	        // from here on it collects every WSDL definition and schema.
	        _wsdlRegistry = new WSDLRegistry(this, _wsdlFactory);

	        _oprocess = new OProcess (processns);
	        _oprocess.debugInfo = createDebugInfo (process, "process");
	        _oprocess.processElement = process.getElement();

	        // A missing target namespace gets a placeholder, then recoveredFromError throws, so
	        // compilation stops here; the process name is only copied when a namespace exists.
	        if (process.getTargetNamespace() == null) {
	            _oprocess.targetNamespace = "--UNSPECIFIED--";
	            recoveredFromError (process, new CompilationException (__cmsgs.errProcessNamespaceNotSpecified()));
	        } else {
	            _oprocess.processName = _processDef.getName();
	            _oprocess.targetNamespace = _processDef.getTargetNamespace();
	        }

	        // Add the BPEL Level mapping schema
	        _wsdlRegistry.addSchemas(getSchemas(BPELUtility.GetDefaultXSDPath("ws-bpel_serviceref.xsd")));

	        // configure WSDL from the imports

	        if (withWSDL ()) {
	            // Each import is compiled against the process URI. A failing import is passed to
	            // recoveredFromError, which rethrows it, so the first bad import ends compile.
	            foreach (Import imprt in _processDef.getImports())
	            {
	                try
	                {
	                    compile (_processURI, imprt);
	                }
	                catch (CompilationException cex)
	                {
	                    recoveredFromError (imprt, cex);
	                    continue;
	                }
	            }
	            _oprocess.imports = _processDef.getImports();
	        }

	        // The process-level setting becomes the default every scope and activity inherits;
	        // NOTSET counts as no suppression.
	        switch (_processDef.getSuppressJoinFailure()) {
	            case JoinFailureSuppressor.SuppressJoinFailure.NOTSET:
	                // fallthrough
	            case JoinFailureSuppressor.SuppressJoinFailure.NO:
	                _supressJoinFailure = false;
	                break;
	            case JoinFailureSuppressor.SuppressJoinFailure.YES:
	                _supressJoinFailure = true;
	                break;
	        }

	        if (withWSDL ()) {
	            // Two passes over all definitions. Every property is compiled first because
	            // compile(PropertyAlias) looks its property up by name and would fail if that
	            // property came from a definition not yet visited.
	            Definition4BPEL[] wsdlDefFacades = _wsdlRegistry.getDefinitions();

	            foreach (Definition4BPEL wsdlDefFacade in wsdlDefFacades) {
		            foreach (Property property in wsdlDefFacade.getProperties())	            {
	                    // Inspect all properties.
		                compile (property);
		            }
	           }

	            foreach (Definition4BPEL wsdlDefFacade in wsdlDefFacades) {
		            foreach (PropertyAlias propertyAlias in wsdlDefFacade.getPropertyAliases())
		            {
	                    // Inspect all property aliases.
		                compile (propertyAlias);
		            }
	            }
	        }

	        // Compile the root-activity.
	        OScope oscope = new OScope (_oprocess, null);
	        oscope.name = process.getName();
	        oscope.debugInfo = createDebugInfo (process, null);

	        // The root activity is the body of the outermost scope. compileScope runs this after
	        // the scope's declarations, so its variables and partner links are visible; topScope()
	        // is the process scope at that moment.
	        ToRun toRun = delegate {
	            if (process.getRootActivity() == null)
	            {
	                throw new CompilationException ( __cmsgs.errNoRootActivity() );
	            }
	            _structureStack.topScope().activity = compile (process.getRootActivity());
		    };

	        // When we compile the root node we're alone in the structure-stack.
	        _oprocess.procesScope = compileScope (oscope, process, toRun);
	        // The registry travels with the result so later stages can query the WSDL data.
	        _oprocess.wsdlRegistry = _wsdlRegistry;

	        return _oprocess;
	    }

	    //
	    // Compiles the Process.Import into WSDL definition(s).
	    //
	    private void compile (System.Uri current, Import imprt)
	    {
	        try
	        {
	            // An import needs both a type and a location before it can be dispatched.
	            if (imprt.getImportType() == null) throw new CompilationException (__cmsgs.errUnspecifiedImportType().setSource(imprt));
	            if (imprt.getLocation() == null) throw new CompilationException (__cmsgs.errMissingImportLocation().setSource(imprt));

	            // WSDL 1.1 imports are loaded as definitions and XML Schema 1.0 imports as
	            // schemas; any other import type is an error.
	            if (Import.IMPORTTYPE_WSDL11 == imprt.getImportType()) {
	                addWsdlImport (current, imprt.getLocation(), imprt);
	            } else if (Import.IMPORTTYPE_XMLSCHEMA10 == imprt.getImportType()) {
	                //
	                // The XML schema import is required to enable us to lookup schema
	                // types by name.
	                //
		            addXsdImport(current, imprt.getLocation(), imprt);
		            
	            } else
	                throw new CompilationException (__cmsgs.errUnknownImportType (imprt.getImportType()).setSource(imprt));
	        }
	        catch (CompilationException cex)
	        {
	            // An error without a location is tagged with the import declaration before being
	            // rethrown.
	            if (cex.getCompilationMessage().source == null) cex.getCompilationMessage().setSource(imprt);
	            throw;
	        }
	    }

	    //
	    //
	    //
	    public OActivity compile (Activity source)
	    {
	        // A null activity is rejected outright.
	        if (source == null) throw new IllegalArgumentException ("null-argument");

	        // _supressJoinFailure is restored after this method regardless of how
	        // it exits.
	        bool supressJoinFailureSaved = _supressJoinFailure;
	        
	        // Only an explicit YES or NO overrides the inherited value; otherwise the parent's
	        // value stays. The finally block restores the saved value so siblings are not
	        // affected.
	        switch (source.getSuppressJoinFailure()) {
	            case JoinFailureSuppressor.SuppressJoinFailure.NO:
	                _supressJoinFailure = false;
	                break;
	            case JoinFailureSuppressor.SuppressJoinFailure.YES:
	                _supressJoinFailure = true;
	                break;
	        }
	        
	        OActivity result;
	        try
	        {
	            // Scope-like activities are wrapped in their own implicit scope with no extra
	            // variables. All others go through their generator with links compiled. The result
	            // records the join-failure flag in force for this activity.
	            result = source is ScopeLikeActivity ? compileSLC ((ScopeLikeActivity)source, new OScope.Variable[0]) : compileActivity (true, source);
	            result.suppressJoinFailure = _supressJoinFailure;
	        }
	        finally {
	            _supressJoinFailure = supressJoinFailureSaved;
	        }

	        if (__log.IsDebugEnabled) __log.Debug ("Compiled activity " + result);
	        return result;
	    }

	    //
	    // Create a blank default compensation (using compensate all)
	    //
	    private OCompensate createDefaultCompensateActivity (BpelObject source, string desc)
	    {
	        // The default compensate-all activity is parented under the current top activity and
	        // named after the innermost scope, e.g. "__autoGenCompensate:Order" inside scope
	        // Order.
	        return new OCompensate (_oprocess, getCurrent())
					{
						name = "__autoGenCompensate:" + _structureStack.topScope().name,
						debugInfo = createDebugInfo (source, desc),
						suppressJoinFailure = _supressJoinFailure
					};
	    }
	
        /// <summary>
        /// Wraps a scope-like construct in an implicit OScope. That scope holds the construct's
        /// declarations and the extra variables passed in, which are moved to it by setting their
        /// declaring scope.
        /// </summary>
        public OScope compileSLC (ScopeLikeActivity source, OScope.Variable[] variables)
        {
            OScope implicitScope = new OScope (_oprocess, getCurrent());
            implicitScope.implicitScope = true;
            implicitScope.name = createName (source, "implicit-scope");
            implicitScope.debugInfo = createDebugInfo (source, "Scope-like construct " + source);

            // The delegate runs after compileScope has pushed the implicit scope, so the links
            // compiled here attach to the implicit scope rather than to the inner activity.
            ToRun toRun1 = delegate {
                compileLinks (source);

                foreach (OScope.Variable var in variables)
                {
                    var.declaringScope = implicitScope;
                    implicitScope.addLocalVariable (var);
                }

                // A real scope's child activity is compiled as a normal activity. Any other
                // scope-like construct is built by its generator with doLinks false, because its
                // links were already compiled above.
                if(source is ScopeActivity)
                {
                    Activity act = ((ScopeActivity)source).getChildActivity();
                    if (act == null)
                        throw new CompilationException (__cmsgs.errEmptyScope().setSource(source));

                    implicitScope.activity = this.compile (act);
                }
                else
                {
                    implicitScope.activity = this.compileActivity(false, source);
                }
            };

            // compileScope compiles the declarations and handlers found in source.getScope() and
            // runs the delegate as the scope's body.
            compileScope (implicitScope, source.getScope(), toRun1);
	    return implicitScope;
	    }


	    //
	    // The actual act compilation occurs in following method.
	    // The process of generating a new OActivity from the PArseTree elements is:
	    // 1) find ActivityGenerator singleton class for node
	    // 2) create a corresponding OActivity object
	    // 3) compile	- here the actual creation occurs.
	    private OActivity compileActivity (bool doLinks, Activity source)
	    {
	        // The generator is chosen by the parse-tree class and first creates an empty object;
	        // its compile step fills the object in later.
	        ActivityGenerator actgen = findActivityGen(source);
	        OActivity oact = actgen.newInstance(source);
	        oact.name = createName(source, "activity");
	        oact.isBadState = source.isBadState();
	        oact.debugInfo = createDebugInfo (source, "Activity body for "+source);
	        // The activity is recorded before its body is compiled, so the list follows start
	        // order rather than completion order.
	        _compiledActivities.Add(oact);

	        // The links and the generator body run only after compile(oact, ...) has pushed oact,
	        // so topActivity() during them is oact itself.
	        ToRun run = delegate {
	            if (doLinks) compileLinks (source);
	            actgen.compile(oact, source);
	        };
	        
	        compile (oact, source, run);

	        return oact;
	    }

	    //
	    // Compiles the links and the join contition.
	    //
	    private void compileLinks (Activity source)
	    {
	        // Link sources are compiled before targets; each link name is resolved through the
	        // flows currently on the stack.
	        foreach (LinkSource linksrc in source.getLinkSources()) compileLinkSource(linksrc);
	        foreach (LinkTarget target in source.getLinkTargets()) compileLinkTarget(target);

	        // A join condition is compiled only when the activity has one and is the target of at
	        // least one link; otherwise it is set to null.
	        _structureStack.topActivity().joinCondition = source.getJoinCondition() == null || 
	                                                      source.getLinkTargets().Count == 0 
	                                    ? null : compileJoinCondition (source.getJoinCondition());
	    }

	    private string createName (Activity source, string type)
	    {
	        return source.getName() != null ? source.getName() : source.getType().LocalName + "-" + type + "-line-" +source.getLineNo();
	    }

	    
	    //
	    // Compiles a <BPWS:Property> declaration.
	    //
	    private OProcess.OProperty  compile (Property property)
	    {
	        OProcess.OProperty propertyDef = new OProcess.OProperty (_oprocess);
	        propertyDef.name = property.getName();
	        propertyDef.debugInfo = createDebugInfo (_processDef, "Property "+property.getName());
	        // A property must have a simple type; a complex type is rejected with the property
	        // declaration as location.
	        if (!_wsdlRegistry.isSimpleType (property.getPropertyType()))
	            throw new CompilationException (__cmsgs.errPropertyDeclaredWithComplexType (property.getName(), property.getPropertyType()).setSource(property));

	        // Added to the list resolveProperty scans; if two declarations share a name, lookups
	        // return the first added.
	        _oprocess.properties.Add (propertyDef);

	        if (__log.IsDebugEnabled) __log.Debug ("Compiled property " + propertyDef);
	        return propertyDef;
	    }
	
	
	    //
	    // Compiles a <BOM:PropertyAlias> declaration.
	    // WS-BPEL specification, 8.1.2 Property aliases:
	    // "If the query expression selects a node with mixed content then
	    // part-level WSDL alias information MUST be specified to isolate the
	    // property value to an element or attribute node."
	    //
	    private OProcess.OPropertyAlias compile (PropertyAlias src)
	    {
	        //
	        // Resolve property name.
	        //
	        OProcess.OProperty mappedProperty = resolveProperty (src.getPropertyName());
	        OProcess.OPropertyAlias ppalias = new OProcess.OPropertyAlias (_oprocess);
	        ppalias.debugInfo = createDebugInfo (_processDef, "PropertyAlias " + src.getPropertyName() + " for " + src.getMessageType());
	
	        //
	        // Resolve message type.
	        //
	        if (src.getMessageType() == null) {
	            // An alias without a message type cannot be tied to any variable type, so it is
	            // rejected.
	            throw new CompilationException (__cmsgs.errAliasUndeclaredMessage (src.getPropertyName(), src.getQuery().getPath()));
	        }
	
	        // Resolving the message type also caches it on the process, so the alias and later
	        // variables share one type object.
	        OMessageVarType mvarType = resolveMessageType (src.getMessageType());
	        OVarType touchType = mvarType;
	        ppalias.propertyName = mappedProperty.name;
	        ppalias.varType = mvarType;
	        ppalias.nsMapping = src.NamespaceTableForCurrElem();
	
	        //
	        // If the part refers to a particular part we need to check that the
	        // "part" attribute has a value of a known part, moreover, the source
	        // expression needs to be analyzed w.r.t the schema defined by that
	        // part.
	        //
	        if (src.getPart() != null) {
	            // With a part attribute the part must exist, and the query is compiled against
	            // that part's type instead of the whole message.
	            ppalias.part = mvarType.parts.get (src.getPart());
	            if (ppalias.part == null) throw new CompilationException (__cmsgs.errUnknownPartInAlias (src.getPart(), mvarType.messageType.ToString()));
	            // we're resolving the query expr. wrt the particular part
	            touchType = ppalias.part.type;
	        }
	        //
	        // Resolve query.
	        //
	        if (src.getQuery() != null) ppalias.location = compileExpr (src.getQuery(), touchType, null, new Object[] {null});
	
	        //
	        // Now add the PropertyAlias definition to the list of aliases.
	        //
	        mappedProperty.aliases.Add (ppalias);

	        // Registering the alias on its property lets resolvePropertyAlias find it by message
	        // type; the debug text is then replaced with a "message --> property" description.
	        ppalias.debugInfo = createDebugInfo (_processDef, src.getMessageType() + " --> " + src.getPropertyName());
	        return ppalias;
	    }
	    
	    //
	    // Compiles a <BPWS:target>.
	    //
	    private void compileLinkTarget (LinkTarget target)
	    {
	        // 13.2 Specification of Source and Target
	        // "There MUST be exactly one appearance of a target element..."
	
	        OLink oLink = resolveLink (target.getLinkName());
	        // resolveLink throws rather than returning null, so this assertion only documents that
	        // contract.
	        System.Diagnostics.Debug.Assert (oLink != null, "'resolveLink' returned 'null', but should throw an exception if it doesn't work.");
	        oLink.debugInfo = createDebugInfo (target, target.toString());

	        // Each link may have one target; a second target element for the same link is an
	        // error.
	        if (oLink.target != null) throw new CompilationException (__cmsgs.errDuplicateLinkTarget (target.getLinkName()).setSource(target));
	
	        // The target is the activity on top of the stack, which is the one whose links
	        // compileLinks is processing.
	        oLink.target = _structureStack.topActivity();
	        _structureStack.topActivity().targetLinks.Add (oLink);
	    }

	
	    //
	    // Compiles a <BPWS:source>.
	    //
	    private void compileLinkSource (LinkSource linksrc)
	    {
	        OLink oLink = resolveLink (linksrc.getLinkName());
	        System.Diagnostics.Debug.Assert (oLink != null, "'resolveLink' returned 'null', but should throw an exception if it doesn't work.");
	        oLink.debugInfo = createDebugInfo (linksrc, linksrc.toString());
	
	        // Each link may have one source; a second source element is an error.
	        if (oLink.source != null) throw new CompilationException (__cmsgs.errDuplicateLinkSource (linksrc.getLinkName()).setSource(linksrc));
	
	        oLink.source = _structureStack.topActivity();
	        // Without a transition condition the link is given the constant true, so it always
	        // fires.
	        oLink.transitionCondition = linksrc.getTransitionCondition() == null ? constantExpr (true) : compileExpr (linksrc.getTransitionCondition());
	
	        // Adding the link to outgoingLinks lets the merge in compile(OActivity, ...) pass it
	        // upward until the flow that declares it removes it.
	        _structureStack.topActivity().sourceLinks.Add (oLink);
	        _structureStack.topActivity().outgoingLinks.Add (oLink);
	    }
		
	
	    //
	    // Compiles any <BPWS:PartnerLink> declarations.
	    //
	    private void compile (PartnerLink plink)
	    {
	        // Builds a partner link and registers it in the innermost scope; debug info is set
	        // before anything can fail.
	        OPartnerLink oplink = new OPartnerLink (_oprocess);
	        oplink.debugInfo = createDebugInfo (plink, plink.toString());

	        try
	        {
	            PartnerLinkType plinkType = null;
				// With WSDL the link type comes from the registry and roles are checked against
				// it; without WSDL the names are copied as written and no port types are set.
				if (withWSDL ()) {
		            plinkType = resolvePartnerLinkType (plink.getPartnerLinkType());
		            oplink.partnerLinkType = plinkType.getName();
				}
				else {
		            oplink.partnerLinkType = plink.getPartnerLinkType();
				}
	            oplink.name = plink.getName();
	            oplink.initializePartnerRole = plink.isInitializePartnerRole();
	
	            // myRole
	            PartnerLinkType.Role myRole;
	            XName portTypeName;
	            if (plink.hasMyRole()) {
					if (withWSDL ()) {
		                // The declared my-role must exist in the link type and name a port type,
		                // which is then resolved through the registry.
		                myRole = plinkType.getRole (plink.getMyRole());
		                if (myRole == null)
		                    throw new CompilationException (__cmsgs.errUndeclaredRole (plink.getMyRole(), plinkType.getName()));
		                oplink.myRoleName = myRole.getName();
		                portTypeName = myRole.getPortType();
		                if (portTypeName == null)
		                    throw new CompilationException (__cmsgs.errMissingMyRolePortType (myRole.getPortType(), plink.getMyRole(), plinkType.getName()));
		                oplink.myRolePortType = resolvePortType (portTypeName);
					}
					else {
		                oplink.myRoleName = plink.getMyRole();
					}
	            }
	
	            // Asking to initialize the partner role requires a partner role to exist.
	            if (plink.isInitializePartnerRole() && !plink.hasPartnerRole()) {
		            throw new CompilationException (__cmsgs.errPartnerLinkNoPartnerRoleButInitialize (plink.getName()));
	            }
	
	            // partnerRole
	            if (plink.hasPartnerRole()) {
					if (withWSDL ()) {
		                // The partner role gets the same checks as my-role: it must exist in the
		                // link type and name a port type.
		                PartnerLinkType.Role partnerRole = plinkType.getRole (plink.getPartnerRole());
		                if (partnerRole == null)
		                    throw new CompilationException (__cmsgs.errUndeclaredRole (plink.getPartnerRole(), plinkType.getName()));
		                oplink.partnerRoleName = partnerRole.getName();
		                portTypeName = partnerRole.getPortType();
		                if (portTypeName == null)
		                    throw new CompilationException (__cmsgs.errMissingPartnerRolePortType (partnerRole.getPortType(), plink.getPartnerRole(), plinkType.getName()));
		                oplink.partnerRolePortType = resolvePortType (portTypeName);
					}
					else {
		                oplink.partnerRoleName = plink.getPartnerRole();
					}
	            }
	            //
	            // Note: that we only set this reference if the part
	            // didn't fail in order to avoid reporting duplicate
	            // errors.
	            //
	            oplink.declaringScope = _structureStack.topScope();

	            // Names must be unique within one scope; an inner scope may redeclare a name,
	            // which then shadows the outer link in resolvePartnerLink.
	            if (oplink.declaringScope.partnerLinks.ContainsKey (oplink.name))
	                throw new CompilationException (__cmsgs.errDuplicatePartnerLinkDecl (oplink.name));

	            oplink.declaringScope.partnerLinks.put (oplink.name, oplink);
	            // Besides its scope, every partner link is also listed on the process.
	            _oprocess.allPartnerLinks.Add (oplink);
	        }
	        catch (CompilationException cex)
	        {
	            // Any error from this declaration, even one that already had a location, is
	            // relocated to the partner link element.
	            cex.getCompilationMessage().setSource(plink);
	            throw;
	        }
	    }


	    //
	    // Compiles a <BPWS:CorrelationSet>
	    //
	    private void compile (CorrelationSet cset)
	    {
	        // Belongs to the innermost scope. Its properties are resolved in declaration order;
	        // without WSDL resolveProperty returns null, so the list then holds null entries.
	        OScope sresult = _structureStack.topScope();
	        OScope.CorrelationSet result = new OScope.CorrelationSet (_oprocess);
	        result.name = cset.getName();
	        result.declaringScope = sresult;
	        result.debugInfo = createDebugInfo (cset, cset.toString());

	        XName[] properties = cset.getProperties();
	        for (int i = 0; i < properties.Length; i++) result.properties.Add (resolveProperty (properties[i]));

	        sresult.addCorrelationSet (result);
	    }


	    //
	    // Returns the innermost activity being compiled from the current execution
	    // stack.
	    //
	    public OActivity getCurrent ()
	    {
	        return _structureStack.topActivity();
	    }
	    
		/// <summary>
		/// Body callback run by compile(OActivity, BpelObject, ToRun) while its activity is on top
		/// of the structure stack.
		/// </summary>
		public delegate void ToRun();

	    //
	    // Pushes the activity onto the structure stack, runs the body and merges
	    // the results into the enclosing activity and scope.
	    //
		public void compile(OActivity context, BpelObject source, ToRun run)
	    {
	        // Pushing first makes every lookup inside run see this activity as the current one.
	        _structureStack.push (context, source);
	        try
	        {
	            run();
	        }
	        finally {
	            // Runs even when the body throws. The finished activity becomes a nested child of
	            // the parent, and its read/write sets and link sets are added to the parent's. A
	            // flow strips its own local links, so links never travel past the flow that
	            // declares them. Example: in flow F with local link L from A to B, F receives L in
	            // both sets and then removes it.
	            OActivity nestedAct = _structureStack.pop();
	            OActivity curr_act = _structureStack.topActivity();
	            OScope curr_scope = _structureStack.topScope();

	            if (curr_act != null) {
	                curr_act.nested.Add ((OAgent)nestedAct);
	                curr_act.incomingLinks.UnionWith (nestedAct.incomingLinks);
	                if (curr_act is OFlow) curr_act.incomingLinks.ExceptWith (((OFlow)curr_act).localLinks);
	                curr_act.outgoingLinks.UnionWith (nestedAct.outgoingLinks);
	                if (curr_act is OFlow) curr_act.outgoingLinks.ExceptWith (((OFlow)curr_act).localLinks);
	                curr_act.variableRd.UnionWith (nestedAct.variableRd);
	                curr_act.variableWr.UnionWith (nestedAct.variableWr);
	            }
	            // A finished scope is recorded as compensatable under the innermost scope still
	            // open, which resolveCompensatableScope later searches by name.
	            if (curr_scope != null && nestedAct is OScope) curr_scope.compensatable.Add ((OScope)nestedAct);
	        }
	    }

	
	    //
	    // Compiles a <BPWS:Scope>.
	    //
	    private OScope compileScope (OScope oscope, Scope src, ToRun init )
	    {
            // Scopes must have a name before compiling; compileSLC and compile(BOMProcess, ...)
            // always set one.
            if (oscope.name == null) throw new IllegalArgumentException ("Unnamed scope:"+src);
	        oscope.debugInfo = createDebugInfo (src, src.toString());
	        // Both flags are saved here and restored in the finally block below, whatever happens
	        // inside.
	        bool atomicScopeSaved = _atomicScope;
	        bool supressJoinFailureSaved = _supressJoinFailure;
	        switch (src.getSuppressJoinFailure()) {
	            case JoinFailureSuppressor.SuppressJoinFailure.NO:
	                _supressJoinFailure = false;
	                break;
	            case JoinFailureSuppressor.SuppressJoinFailure.YES:
	                _supressJoinFailure = true;
	                break;
	        }
            // The scope keeps the join-failure value in force after its own YES/NO override.
            oscope.suppressJoinFailure = _supressJoinFailure;
	        src.getAtomicScope();
	        Boolean atomic = src.getAtomicScope();
	        // Entering any scope while an atomic scope is open throws, whatever this scope's own
	        // flag, so an atomic scope cannot contain scopes.
	        if (_atomicScope) throw new CompilationException (__cmsgs.errAtomicScopeNesting (atomic));

	        oscope.atomicScope = _atomicScope = atomic;

            // Declarations come first so the body and handlers can resolve them. The body runs
            // before the handlers, which lets them find the nested scopes it recorded as
            // compensatable. recoveredFromError rethrows, so the first failing item ends the
            // scope.
            ToRun toRun1 = delegate {
	            foreach (Variable vd in src.getVariables()) {
	                try {
	                    compile (vd);
	                } catch (CompilationException cex) {
	                    recoveredFromError (vd, cex);
	                    continue;
	                }
	            }
	            foreach (CorrelationSet csetd in src.getCorrelationSetDecls()) {
	                try {
	                    compile (csetd);
	                }
	                catch (CompilationException cex)
	                {
	                    recoveredFromError (csetd, cex);
	                    continue;
	                }
	            }

	            foreach (PartnerLink plink in src.getPartnerLinks()) {
	                try {
	                    compile (plink);
	                }
	                catch (CompilationException cex) {
	                    recoveredFromError (plink, cex);
	                    continue;
	                }
	            }

	            //
	            // Create and initialize EventHandler (if any...)
	            //
	            if (src.getEvents().Count != 0 || src.getAlarms().Count != 0) {
	                // The event handler object is created before any onEvent or onAlarm is
	                // compiled, because those methods assert it exists.
	                oscope.eventHandler = new OEventHandler (_oprocess);
	                oscope.eventHandler.debugInfo = createDebugInfo (src, "Event Handler for "+src);
	            }

	            //
	            // Process scope specific onMessage event handlers.
	            //
	            foreach (OnEvent event_ in src.getEvents()) {
	                try {
	                    compile (event_);
	                }catch (CompilationException cex) {
	                    recoveredFromError (src, cex);
	                    continue;
	                }
	            }

	            //
	            // Process scope specific onAlarm event handlers.
	            //
	            foreach (OnAlarm alarm in src.getAlarms()) {
	                try {
	                    compile (alarm);
	                } catch (CompilationException cex) {
	                    recoveredFromError (src, cex);
	                    continue;
	                }
	            }

	            //
	            // any initialization of this scope-type that needs to be performed.
	            // used by onEvent since an onEvent scope needs to define the variable
	            // that it will use and this must be initialized. However, it defines
	            // no compensation- or terminationhandler.
	            //
		        if (init != null) {
	                try {
	                    // init is the scope body: the root activity, a scope child, or a
	                    // scope-like construct.
	                    init();
	                }
	                catch (CompilationException cex)
	                {
	                    recoveredFromError (src, cex);
	                }
	            }

	            // Process scope specific compensation handler.
	            try {
	                // Called even when there is no compensation handler, in which case a default
	                // compensate-all handler is generated.
	                compile (src.getCompensationHandler());
	            } catch (CompilationException cex) {
	                recoveredFromError (src.getCompensationHandler(), cex);
	            }

	            // Process scope specific termination handler.
	            try {
	                // As with compensation, a missing termination handler yields a default
	                // compensate-all handler.
	                compile (src.getTerminationHandler());
	            } catch (CompilationException cex) {
	                recoveredFromError (src.getTerminationHandler(), cex);
	            }

	            // Process scope specific fault handler (required < 1 times).
	            try {
	                // A missing fault handler yields a default catch-all that compensates and
	                // rethrows.
	                compile (src.getFaultHandler());
	            } catch (CompilationException cex) {
	                recoveredFromError (src.getFaultHandler(), cex);
	            }
	        };
	        	        
            // try-with-resource semantics
            try {
				// Pushes the scope, so every declaration inside attaches to it; the flags are
				// restored even if compiling fails.
				compile (oscope, src, toRun1);
			}
			finally
			{
				_atomicScope = atomicScopeSaved;
				_supressJoinFailure = supressJoinFailureSaved;
			}
			return oscope;
	    }
	
	
	    //
	    // Compiles a <OnAlarm> declaration.
	    //
	    private void compile (OnAlarm onAlarm)
	    {
	        // Alarms are attached to the event handler of the innermost scope.
	        OScope sresult = _structureStack.topScope();
	        System.Diagnostics.Debug.Assert (sresult.eventHandler != null);
	        OEventHandler.OAlarm result = new OEventHandler.OAlarm (_oprocess);
			result.debugInfo = createDebugInfo (onAlarm, "OnAlarm Event Handler: "+onAlarm);
	
	        // Timing rules: exactly one of for and until, or neither when repeatEvery is given.
	        // For example, for+repeatEvery is accepted, while for+until, or no timing at all, is
	        // rejected.
	        if (onAlarm.getFor() != null && onAlarm.getUntil() == null) {
	            result.forExpr = compileExpr (onAlarm.getFor());
	        } else if (onAlarm.getFor() == null && onAlarm.getUntil() != null) {
	            result.untilExpr = compileExpr (onAlarm.getUntil());
	        } else if (onAlarm.getFor() != null && onAlarm.getUntil() != null) {
	            throw new CompilationException (__cmsgs.errInvalidAlarm().setSource(onAlarm));
	        } else if (onAlarm.getRepeatEvery() == null) {
	            throw new CompilationException (__cmsgs.errInvalidAlarm().setSource(onAlarm));
	        }
	
	        if (onAlarm.getRepeatEvery() != null) result.repeatExpr = compileExpr (onAlarm.getRepeatEvery());
	
	        if (onAlarm.getActivity() == null) throw new CompilationException (__cmsgs.errInvalidAlarm().setSource(onAlarm));
	
	        // The alarm's activity is compiled under the scope currently on top of the stack.
	        result.activity = compile (onAlarm.getActivity());
	
	        // Each link in the alarm's incoming or outgoing set crosses the handler boundary;
	        // recoveredFromError rethrows, so the first such link ends compilation.
	        foreach (OLink link in result.incomingLinks) {
	            OLink oLink = link;
	            try {
	                throw new CompilationException (__cmsgs.errLinkCrossesEventHandlerBoundary (oLink.name).setSource(onAlarm));
	            } catch (CompilationException cex) {
	                recoveredFromError (onAlarm, cex);
	            }
	        }
	
	        foreach (OLink link in result.outgoingLinks) {
	            OLink oLink = link;
	            try {
	                throw new CompilationException (__cmsgs.errLinkCrossesEventHandlerBoundary (oLink.name).setSource(onAlarm));
	            }  catch (CompilationException cex) {
	                recoveredFromError (onAlarm, cex);
	            }
	        }
	        sresult.eventHandler.onAlarms.Add (result);
	    }

	
	    //
	    // Compiles a <BPWS:OnEvent> declaration.
	    //
	    private void compile (OnEvent onEvent)
	    {
	        // Each onEvent becomes an OEvent on the innermost scope's event handler.
	        OScope sresult = _structureStack.topScope();
	        System.Diagnostics.Debug.Assert (sresult.eventHandler != null);

	        OEventHandler.OEvent oevent = new OEventHandler.OEvent (_oprocess, sresult);
	        oevent.name = "__eventHandler:";
	        oevent.debugInfo = createDebugInfo(onEvent, null);

	        // The delegate runs with oevent pushed, so the event variable exists before the
	        // activity is compiled and the activity's links merge into oevent.
	        ToRun toRun = delegate {
	            // Depending on the BPEL version fetch the variable used to hold the
	            // incoming message from the variable or messagevariable attribute of the
	            // <onEvent>.
	          switch (_processDef.getBpelVersion()) {
	            case BOMProcess.Version.BPEL11:
	                oevent.variable = this.resolveMessageVariable (onEvent.getVariable());
	                break;
	            case BOMProcess.Version.BPEL20_DRAFT:
	                // fallthrough
	            case BOMProcess.Version.BPEL20:
	                // In BPEL 2.0 the event declares its own variable, typed by exactly one of
	                // messageType and element.
	                if (onEvent.getMessageType() == null && onEvent.getElementType() == null) throw new CompilationException (__cmsgs.errVariableDeclMissingType (onEvent.getVariable()).setSource(onEvent));
	                if (onEvent.getMessageType() != null && onEvent.getElementType() != null) throw new CompilationException (__cmsgs.errVariableDeclInvalid (onEvent.getVariable()).setSource(onEvent));

	                OVarType varType = null;
	                if (onEvent.getMessageType() != null) 
	                    varType = resolveMessageType (onEvent.getMessageType());
	                else if (onEvent.getElement() != null) 
	                    varType = resolveElementType (onEvent.getElementType());
	                else 
	                    throw new CompilationException (__cmsgs.errUnrecognizedVariableDeclaration (onEvent.getVariable()));
	                // The variable is made local to the event so its activity resolves it by name.
	                oevent.variable = new OScope.Variable (_oprocess, varType);
	                oevent.variable.name = onEvent.getVariable();
	                oevent.variable.declaringScope = _structureStack.topScope();
	                oevent.addLocalVariable ( oevent.variable );
	                break;
	            default:
	                throw new AssertionError ("Unexpected BPEL VERSION constatnt: " + _processDef.getBpelVersion());
	        }

	        // Names are stored even without WSDL; the resolved objects are only filled in below
	        // when WSDL is in use.
	        oevent.partnerLinkName = onEvent.getPartnerLink();
	        oevent.operationName = onEvent.getOperation();
	        oevent.variableName = onEvent.getVariable();

	        if (withWSDL ()) {
	            oevent.partnerLink = this.resolvePartnerLink (onEvent.getPartnerLink());
	            oevent.operation = this.resolveMyRoleOperation (oevent.partnerLink, onEvent.getOperation());
	            oevent.messageExchangeId = onEvent.getMessageExchangeId();
	            oevent.route = onEvent.getRoute();
	            System.Web.Services.Description.PortType mrPortType = oevent.partnerLink.myRolePortType;
	
	            XName mrPort = BPELUtility.QNameToXName(mrPortType.Name, mrPortType.ServiceDescription, mrPortType.Namespaces.ToArray());
	            System.Web.Services.Description.PortType myRolePortType = oevent.partnerLink.myRolePortType;
	            XName a_myRolePortType = BPELUtility.QNameToXName(myRolePortType.Name, myRolePortType.ServiceDescription, myRolePortType.Namespaces.ToArray());

	            // An explicit portType attribute must match the my-role port type of the partner
	            // link.
	            if (onEvent.getPortType() != null && onEvent.getPortType() != mrPort) {
	                throw new CompilationException (__cmsgs.errPortTypeMismatch (onEvent.getPortType(), a_myRolePortType));
	            }
	
	            //
	            // Check that correlation information given in the <onMessage> declaration
	            // is legal. 12.22 Correlation of OnMessage.
	            //
	            HashSet<string> csetcheck = new HashSet<string>();
	            // A correlation set may be named only once per onEvent, and each name must resolve
	            // through the scope chain.
	            foreach (Correlation c in onEvent.getCorrelations())
	            {
	                Correlation corr = c;
	                if (csetcheck.Contains (corr.getCorrelationSet()))
	                {
	                    throw new CompilationException (__cmsgs.errDuplicateUseCorrelationSet (corr.getCorrelationSet()));
	                }
	                OScope.CorrelationSet cSet = resolveCorrelationSet (corr.getCorrelationSet());

	                // NO or UNSET correlations are matched and JOIN ones are joined; both are
	                // registered on the partner link for this operation. YES correlations are only
	                // initiated.
	                switch (corr.getInitiate()) {
	                    case Correlation.Initiate.NO: // fall-through
	                    case Correlation.Initiate.UNSET:
	                        oevent.matchCorrelations.Add(cSet);
	                        oevent.partnerLink.addCorrelationSetForOperation(oevent.operation, cSet, false);
	                        break;
	                    case Correlation.Initiate.YES:
	                        oevent.initCorrelations.Add(cSet);
	                        break;
	                    case Correlation.Initiate.JOIN:
	                        cSet.hasJoinUseCases = true;
	                        oevent.joinCorrelations.Add(cSet);
	                        oevent.partnerLink.addCorrelationSetForOperation(oevent.operation, cSet, true);
	                        break;
	                }

	                // Every property of the set needs an alias for the event variable's type;
	                // resolvePropertyAlias throws otherwise, and its result is not kept.
	                foreach (OProcess.OProperty property in cSet.properties)
	                {
	                    resolvePropertyAlias (oevent.variable, property.name);
	                }
	                csetcheck.Add (corr.getCorrelationSet());
	            }
	        }
	
	        // An onEvent without an activity is rejected, using the invalid-alarm message.
	        if (onEvent.getActivity() == null) throw new CompilationException (__cmsgs.errInvalidAlarm().setSource(onEvent));

	        oevent.activity = compile (onEvent.getActivity());
		};

        // After this returns, oevent holds the links of its activity that were not local to any
        // flow inside it.
        compile (oevent, onEvent, toRun);
        
        // Any link left on oevent connects the handler with the outside, which is reported;
        // recoveredFromError rethrows on the first one.
        foreach (OLink link in oevent.incomingLinks) {
            OLink oLink = link;
            try {
                throw new CompilationException (__cmsgs.errLinkCrossesEventHandlerBoundary (oLink.name));
            } catch (CompilationException cex) {
                recoveredFromError (onEvent, cex);
            }
        }

        foreach (OLink link in oevent.outgoingLinks) {
            OLink oLink = link;
            try {
                throw new CompilationException (__cmsgs.errLinkCrossesEventHandlerBoundary (oLink.name));
            }catch (CompilationException cex) {
                recoveredFromError (onEvent, cex);
            }
        }
        // The event is added only after all checks pass.
        sresult.eventHandler.onMessages.Add (oevent);
	    }
		
		
	    private DebugInfo createDebugInfo (BpelObject bpelObject, string description)
	    {
	        // With no source object the line is -1 and the description is kept as given. With an
	        // object and a null description, its toString() is used instead. The source file
	        // always comes from the process definition.
	        int lineno = bpelObject == null ? -1 : bpelObject.getLineNo();
	        string desc = description != null || bpelObject == null ? description : bpelObject.toString();
	        MyDictionary<XName, object> ext = bpelObject == null ? null : bpelObject.getExtensibilityElements();
	        return new DebugInfo (_processDef.getSource(), lineno, ext) {description = desc};
	    }


	    //
	    // Compiles variable declaration. This method also establishes the overriding semantics
	    // of variable declaration within a scope.
	    //
	    private void compile (Variable src)
	    {
			    OScope sresult = _structureStack.topScope();
			
			    src.getKind();

			    // A name already declared in this scope is rejected, while shadowing a name from
			    // an outer scope is allowed.
			    if (sresult.getLocalVariable (src.getName()) != null) throw new CompilationException (__cmsgs.errDuplicateVariableDecl (src.getName()).setSource(src));
			    if (src.getTypeName() == null) throw new CompilationException (__cmsgs.errUnrecognizedVariableDeclaration (src.getName()));
			
			    OVarType vartype = null;
			    // The kind decides the resolver: element, WSDL message or schema type; any other
			    // kind is an unrecognized declaration.
			    switch (src.getKind()) {
			        case Variable.Kind.ELEMENT: 
					    vartype = resolveElementType (src.getTypeName()); 
			            break;
			        case Variable.Kind.MESSAGE: 
					    vartype = resolveMessageType (src.getTypeName()); 
			            break;
			        case Variable.Kind.SCHEMA: 
					    vartype = resolveXsdType (src.getTypeName()); 
			            break;
			        default: 
			            throw new CompilationException (__cmsgs.errUnrecognizedVariableDeclaration (src.getName()));
			    }
			
			    OScope.Variable result = new OScope.Variable (_oprocess, vartype);
			    result.name = src.getName();
			    result.declaringScope = sresult;
				
			    result.debugInfo = createDebugInfo (src, null);
			
			    // now that we have instantiated the new variable we want to initialize it,
			    // using a variable initializer compiler bound to the current compiler context
			    BPELVarInitCompiler util = new BPELVarInitCompiler (this);
			    // The initializer is compiled by a helper bound to this compiler, so it resolves
			    // names in the current scope chain.
			    result.initialFrom = util.compileFrom( src.getFrom() );
			
			    // Added only after type and initializer have compiled, so a failing declaration
			    // leaves the scope without it.
			    sresult.addLocalVariable ( result );

			    if (__log.IsDebugEnabled) __log.Debug ("Compiled variable " + result);
	    }

	
	    //
	    // Compiles <TerminationHandler> declaration.
	    //
	    private void compile (TerminationHandler terminationHandler)
	    {
	        // A termination handler is always created for the innermost scope, named after it and
	        // marked as an implicit scope.
	        OScope sresult = _structureStack.topScope();
	        sresult.terminationHandler = new OTerminationHandler (_oprocess, sresult);
	        sresult.terminationHandler.implicitScope = true;
	        sresult.terminationHandler.name = "__terminationHandler:" + sresult.name;
	        sresult.terminationHandler.debugInfo = createDebugInfo (terminationHandler, null);

	        if (terminationHandler == null) {
	            sresult.terminationHandler.activity = createDefaultCompensateActivity (null, "Auto-generated 'compensate all' pseudo-activity for default termination handler on " + sresult.toString());
	            sresult.terminationHandler.isDefault = true;
	        }
	        else {
	            // Needs to be in compilation context when compiling to avoid creation of links to activities outside of the compensation handler.
	            _recoveryContextStack.Push(sresult);
	            // The scope was pushed on the recovery stack so compensate activities in this body
	            // resolve scope names against it; the finally block pops it even on error.
	            try {sresult.terminationHandler.activity = compile (terminationHandler.getActivity()); }
	            finally	{ _recoveryContextStack.Pop();}
	        }
	    }

	
	    //
	    // Compiles <CompensationHandler> declaration.
	    //
	    private void compile (CompensationHandler compensationHandler)
	    {
	        // A compensation handler is always created for the innermost scope, named
	        // "__compenationHandler_" plus the scope name.
	        OScope sresult = _structureStack.topScope();
	        sresult.compensationHandler = new OCompensationHandler (_oprocess, sresult);
	        sresult.compensationHandler.name = "__compenationHandler_" + sresult.name;
	        sresult.compensationHandler.debugInfo = createDebugInfo (compensationHandler, null);

	        // With no declared handler, the body is a compensate-all activity and the handler is
	        // marked default.
	        if (compensationHandler == null) {
	            sresult.compensationHandler.activity = createDefaultCompensateActivity (compensationHandler, "Auto-generated 'compensate all' pseudo-activity for default compensation handler on  " + sresult.toString());
	            sresult.compensationHandler.isDefault = true;
	        }
	        else {
	            // Needs to be in compilation context when compiling to avoid creation of links to activities outside of the compensation handler.
	            _recoveryContextStack.Push(sresult);
	            // Compiled with the scope on the recovery stack, which is popped in finally as for
	            // termination handlers.
	            try { sresult.compensationHandler.activity = compile (compensationHandler.getActivity()); }
	            finally { _recoveryContextStack.Pop(); }
	        }
	    }
	
	
	    //
	    // Compiles <faultHandler> declaration.
	    //
	    private void compile (FaultHandler fh)
	    {
	        // Fault handling for the innermost scope, either as the default catch-all or as one
	        // OCatch per declared catch.
	        OScope sresult = _structureStack.topScope();
	        sresult.faultHandler = new OFaultHandler (_oprocess);
	
	        // deal with the compiler convention that a default catch block reduces to an empty
	        // fault handler without any catch blocks...

	        if (fh == null) {
	            // The default catch has no fault name and no fault variable, so it matches any
	            // fault.
	            OCatch actx = new OCatch (_oprocess, sresult);
	            actx.name = "__defaultFaultHandler:" + sresult.name;
	            actx.faultName = null;
	            actx.faultVariable = null;
	            // sequence with compensate all - rethrow as the fault handler activity
	            OSequence seq = new OSequence (_oprocess, actx);
	            seq.name = "__defaultFaultHandler_sequence:" + sresult.name;
	            seq.debugInfo = createDebugInfo (fh, "Auto-generated sequence activity.");

	            // rethrow - implicit since no faults can be thrown in default catch.
	            ORethrow rethrow = new ORethrow (_oprocess, seq);
	            rethrow.name = "__defaultFaultHandler_rethrow:" + sresult.name;
	            rethrow.debugInfo = createDebugInfo (fh, "Auto-generated re-throw activity.");

	            // Order matters: compensate all completed child scopes first, then rethrow the
	            // fault to the enclosing scope.
	            seq.sequence.Add(createDefaultCompensateActivity (fh, "Default compensation handler for " + sresult));
	            seq.sequence.Add(rethrow);
	            actx.activity = seq;
	            actx.isDefault = true;
	
	            sresult.faultHandler.catchBlocks.Add(actx);
	            sresult.faultHandler.isDefault = true;
	
	            if (__log.IsDebugEnabled) __log.Debug ("Compiled default catch block " + actx + " for " + sresult);
	        }
	        else {

	            // we want to prevent recursion on compensation (fault inside fault occurs)
	            _recoveryContextStack.Push(sresult);
	            try {

	                // Counts catches to build unique names such as "__catch#0:Order",
	                // "__catch#1:Order".
	                int i = 0;
	                foreach(Catch catchSrc in fh.getCatches())
	                {
	                    OCatch ctch = new OCatch (_oprocess, sresult);
	                    ctch.debugInfo = createDebugInfo (catchSrc, catchSrc.toString());

			            ToRun toRun = delegate { 
		                    // A fault variable is optional; BPEL 2.0 declares it locally on the
		                    // catch with exactly one of message type and element type.
		                    if (catchSrc.getFaultVariable() != null) {

		                        // process <catch> declaration.
		                        //
		                        OScope.Variable rvar;
		                        switch (_processDef.getBpelVersion()) {
		                            case BOMProcess.Version.BPEL11:
		                                rvar = this.resolveVariable (catchSrc.getFaultVariable());
		                                if (!(rvar.type is OMessageVarType)) throw new CompilationException (__cmsgs.errMessageVariableRequired (catchSrc.getFaultVariable()).setSource(catchSrc));
		                                break;
		                            case BOMProcess.Version.BPEL20_DRAFT:
		                                // fallthrough
		                            case BOMProcess.Version.BPEL20:
		                                if (catchSrc.getFaultVariableMessageType() == null && catchSrc.getFaultVariableElementType() == null) throw new CompilationException (__cmsgs.errVariableDeclMissingType (catchSrc.getFaultVariable()).setSource(catchSrc));
		                                if (catchSrc.getFaultVariableMessageType() != null && catchSrc.getFaultVariableElementType() != null) throw new CompilationException (__cmsgs.errVariableDeclMissingType (catchSrc.getFaultVariable()).setSource(catchSrc));
		                                OVarType vartype = null;
		                                if (catchSrc.getFaultVariableMessageType() != null) 
		                                    vartype = this.resolveMessageType (catchSrc.getFaultVariableMessageType()); 
		                                else if (catchSrc.getFaultVariableElementType() != null) 
		                                    vartype = resolveElementType (catchSrc.getFaultVariableElementType()); 
		                                else throw new CompilationException (__cmsgs.errUnrecognizedVariableDeclaration (catchSrc.getFaultVariable()));
		                                // The fault variable belongs to the catch, so only that
		                                // catch's activity sees it.
		                                rvar = new OScope.Variable (_oprocess, vartype);
		                                rvar.name = catchSrc.getFaultVariable();
		                                rvar.declaringScope = _structureStack.topScope();
		                                ctch.addLocalVariable (rvar);
		                                break;
		                            default:
		                                throw new AssertionError ("Unexpected BPEL VERSION constatnt: " + _processDef.getBpelVersion());
		                        }
		                        ctch.faultVariable = rvar;
		                    }

		                    // A catch must have an activity; it is compiled while the catch is on
		                    // top of the stack.
		                    if (catchSrc.getActivity() == null) throw new CompilationException ( __cmsgs.errEmptyCatch().setSource(catchSrc));
		                    _structureStack.topScope().activity = compile (catchSrc.getActivity());
				        };

		                // The name uses the scope being compiled, because the catch has not been
		                // pushed yet.
		                ctch.name = "__catch#"+i+":"+_structureStack.topScope().name;
		                ctch.faultName = catchSrc.getFaultName();
		                // Compiling the catch through the stack merges its links and variable use
		                // into the catch itself.
		                compile (ctch, catchSrc, toRun);
	                    sresult.faultHandler.catchBlocks.Add (ctch);
	                    i++;
	            } // for
	  			} finally { _recoveryContextStack.Pop(); }
	        }
	    }


	    //
	    // Is the partnerLink in text used within an <assign> anywhere in the process?
	    //
	    public bool isPartnerLinkAssigned(string plink)
	    {
	        // search all activities designated for compilation.
	        foreach (OActivity act in _compiledActivities) {
	            // Only OAssign activities compiled so far are searched; a match is any copy whose
	            // target is a partner link with the given name.
	            if (act is OAssign) {
	                OAssign assign = (OAssign)act;
	                
	                foreach (OAssign.Copy copy in assign.copy)
	                {
	                    if (copy.to is OAssign.PartnerLinkRef) {
	                        if (((OAssign.PartnerLinkRef)copy.to).partnerLink.getName() == plink) return true;
	                    }
	                }
	            }
	        }
	        return false;
	    }
	
		// Returns the WSDL definitions known to the registry.
		public System.Web.Services.Description.ServiceDescription[] getWsdlDefinitions()
	    {
	    	// Copies the underlying ServiceDescription of each registered definition, in the
	    	// registry's order.
	    	System.Web.Services.Description.ServiceDescription[] wsdlDefs = new System.Web.Services.Description.ServiceDescription[ _wsdlRegistry.getDefinitions().Length ];
	    	for (int i = 0; i < _wsdlRegistry.getDefinitions().Length; ++i) {
	            Definition4BPEL wsdlDefFacade = _wsdlRegistry.getDefinitions()[i];
				
	            wsdlDefs[i] = wsdlDefFacade.Def;
            }
			return wsdlDefs;
	    }

		
	    protected void registerActivityCompiler(Type defClass, ActivityGenerator generator)
	    {
	        if (__log.IsDebugEnabled) 
				{
					__log.Debug("Adding compiler for nodes class \"" + defClass.Name + " = " + generator);
				}
			// Registration order matters because findActivityGen takes the first compatible entry
			// it enumerates.
			_actGenerators.Add(defClass, generator);
	    }

	    //
	    // Attempts to find a generator for the given activity type by checking
	    // the registered node classes for one the activity's class is
	    // assignable to.
	    //
	    private ActivityGenerator findActivityGen (Activity source)
	    {
	    	// Picks the first registered class the activity's class is assignable to, in the map's
	    	// enumeration order, so a base class can match before a more specific one.
	    	Type klazz = source.GetType();
	        foreach (KeyValuePair<Type, ActivityGenerator> kvp in _actGenerators) 
	        {
	        	Type compileClazz = kvp.Key;
	        	if(compileClazz.IsAssignableFrom(klazz))
	        	{
	        		ActivityGenerator generator = kvp.Value;
                	// The generator is rebound to this compiler on every lookup, so it can call
                	// the resolvers.
                	generator.setContext(this);
					return generator;
	        	}
	        }
			throw new CompilationException(__cmsgs.errUnknownActivity(klazz.Name).setSource(source));
	    }
	
	
	    //
	    // Registers an expression language compiler.
	    //
	    protected void registerExpressionLanguage (string expLangUri, ExpressionCompiler expressionCompiler)
	    {
	        _expLanguageCompilers.put (expLangUri, expressionCompiler);
	    }

	    
	    //
	    // Returns the ExpressionCompiler for the specified expression langauge.
	    //
	    private ExpressionCompiler findExpLangCompiler (string expLang)
	    {
	        // An unregistered language URI is an error.
	        ExpressionCompiler expComp = _expLanguageCompilers.get(expLang);
	        if (expComp == null) {
	            throw new CompilationException (__cmsgs.errUnknownExpressionLanguage (expLang));
	        }
	        return expComp;
	    }


	    //
	    // Signals that an error was encountered.
	    //
	    public void recoveredFromError(SourceLocation where, CompilationException bce)
	    {
			// Always throws the given exception, so each caller's error handling ends compilation
			// with that error.
			throw bce;
	    }
	
	
	    //
	    // Returns the expression language URI associated with the given expression.
	    // The following precedence order is applied:
	    //   1. the expression's own expression language;
	    //   2. the 'expressionLanguage' attribute of the process definition;
	    //   3. the value as defined by the concrete compiler.
	    //
	    private string getExpressionLanguage (PAT.BPEL.BPELParser.bom.Expression exp)
	    {
	        // For example, an expression with no language attribute in a process that sets one
	        // uses the process setting.
	        string result = exp.getExpressionLanguage();
	        if (result == null) result = _processDef.getExpressionLanguage();
	        if (result == null) result = this.getDefaultExpressionLanguage();
	
	        return result;
	    }


	    // unit test method...
	    public List<OActivity> getActivityStack()
	    {
	        // Copying a Stack enumerates it top first; reversing gives the outermost activity
	        // first.
	        List<OActivity> expectedStack = new List<OActivity> (_structureStack.getStack());
	        expectedStack.Reverse();
	        return expectedStack;
	    }

		public System.Xml.Schema.XmlSchemaSet getSchemaSources ()
		{
			// Only valid once compile has created the registry.
			return _wsdlRegistry.getSchemaSources ();
		}

		public System.Uri getBaseResourceURI ()
		{
			// Only valid once compile has stored the resource finder.
			return _resourceFinder.getBaseResourceURI ();
		}

	    /// <summary>
	    /// Stack of activities being compiled, with the parse-tree source of each. Enumerating a
	    /// Stack yields the top first, so iterator() lists innermost first and iteratorRev()
	    /// outermost first.
	    /// </summary>
	    public class StructureStack
	    {
	        private Stack<OActivity> _stack = new Stack<OActivity>();
	
	        //
	        // Maintains a mapping from eObject to Src to enable retrieval of the
	        // containing parse-tree node from within the dynamic extent of a call-back
	        // methods that operates on the containing object (i.e. the OBase object).
	        //
	        private Dictionary<OActivity, BpelObject> _srcMap = new Dictionary<OActivity, BpelObject>();
	
	        public Stack<OActivity> getStack() { return _stack; }
	        
	        public void push(OActivity act, BpelObject src)
	        {
	            _stack.Push (act);
	            // Dictionary.Add throws for a key already present, and pop and clear do not remove
	            // entries, so each activity object can be pushed only once.
	            _srcMap.Add (act, src);
	        }

	        public BpelObject topSource()
	        {
	            // Source element of the current top activity.
	            return _srcMap [topActivity()];
	        }

	        // In most cases top() is what we want but in some cases we want the
	        // innermost enclosing scope.
	        public OScope topScope()
	        {
	            // scopeStack lists outermost first, so the last entry is the innermost scope; null
	            // when no scope is open.
	            List<OScope> scopes = scopeStack();
	            return scopes.Count == 0 ? null : scopes [scopes.Count - 1];
	        }

	        // Returns the outermost enclosing scope.
	        public OScope rootScope()
	        {
	            // The first scope met from the bottom of the stack is the outermost one.
	            foreach (OActivity activity in iteratorRev()) {
	                if (activity is OScope) return  (OScope)activity;
	            }
	            return null;
	        }


	        public OActivity pop()
	        {
	            return _stack.Pop();
	        }

	        
	        public void clear()
	        {
	            _stack.Clear();
	        }
	
	        public int size()
	        {
	            return Enumerable.Count (_stack);
	        }
	
	        public List<OScope> oscopeIterator()
	        {
	            // Reverses the outermost-first list so lookups visit the innermost scope first;
	            // e.g. stack [process, seq, S1] yields S1, process.
	            List<OScope> scopes = scopeStack();
	            scopes.Reverse();
	            return scopes;
	        }
	        
	        //
	        // Returns all OScope elements currently on the stack, outermost first.
	        //
	        private List<OScope> scopeStack()
	        {
	            // Visits the stack from the bottom up and keeps only scopes, so the result is
	            // outermost first.
	            List<OScope> stepResult = new List<OScope>();
	            foreach (OActivity activity in iteratorRev()) {
	                if (activity is OScope) stepResult.Add ((OScope) activity);
	            }
	            return stepResult;
	        }

	        
	        public OActivity topActivity()
	        {
	            // Null on an empty stack, which the merge in compile(OActivity, ...) relies on for
	            // the root scope.
	            return _stack.Count == 0 ? null : _stack.Peek();
	        }

	        // snapshotting
	        public List<OActivity> iterator()
	        {
	            // Returns a copy, so callers can push or pop while iterating.
	            List<OActivity> result = new List<OActivity>();
	            foreach (OActivity elem in _stack) {
	                result.Add (elem);
	            }
	            return result;
	        }
	
	        public List<OActivity> iteratorRev()
	        {
	            List<OActivity> snapshot = iterator();
	            snapshot.Reverse();
	            return snapshot;
	        }
	    }

	}
}
