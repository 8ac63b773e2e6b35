/*
 * Turns a parsed BPEL XML element into a compiled OProcess. The public Compile parses the element
 * into a BOMProcess and passes it to the private overload. That overload roots a ResourceFinder at
 * the BPEL file's folder for WSDL lookup, picks a compiler by the declared BPEL version and
 * compiles. The result is then serialized back to XML and written to the debug output between
 * markers that depend on Specification.IsDataAbstracted. MyXmlResolver is a URL resolver that
 * redirects listed relative URIs to paths under a cache location.
 */
using System;
using System.Collections.Generic;
using PAT.BPEL.BPELObject;
using PAT.BPEL.BPELParser.bom;
using System.Xml.Linq;
using PAT.BPEL.Utility;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Xml.Xsl;
using PAT.BPEL.BPELParser.utility;

namespace PAT.BPEL.BPELParser.compiler {
public class BPELCompilerDriver
{
	private PAT.BPEL.BPELParser.utility.ResourceFinder _wsdlFinder;
 	private FileInfo _bpelFile;

    public OProcess Compile(XElement xe, Uri path,Specification spec)
    {
        BOMProcess bomProcess = BpelObjectFactory.getInstance().parse(xe, path);
        return Compile(bomProcess, path,spec);
    }

    private OProcess Compile(BOMProcess bomProcess, Uri path,Specification spec)
    {
        _bpelFile = new FileInfo(path.LocalPath);
        // Both directories are the BPEL file's own folder, so WSDL references are looked up
        // relative to it; ResourceFinder throws if that folder does not exist.
        _wsdlFinder = new ResourceFinder(new DirectoryInfo(_bpelFile.Directory.FullName), new DirectoryInfo(_bpelFile.Directory.FullName));

        BPELCompiler myBPELCompiler = null;

        // Only BPEL20 and BPEL20_DRAFT have compilers; any other version throws before compilation
        // starts.
        switch (bomProcess.getBpelVersion())
        {
            case BOMProcess.Version.BPEL20:
                {
                    myBPELCompiler = new BPELCompiler20();
                    break;
                }
            case BOMProcess.Version.BPEL20_DRAFT:
                {
                    myBPELCompiler = new BpelCompiler20Draft();
                    break;
                }
            default:
                {
                    throw new NotSupportedException("This BPEL Version is not supported");
                }
        }
        
        OProcess compiledProcess = myBPELCompiler.compile(bomProcess, _wsdlFinder, spec);
        
        // The XML text is produced only for the debug trace below; the compiled process is
        // returned unchanged.
        string lFormattedXML = compiledProcess.ToXML(new BPELParser.formatter.XMLFormatterInfo(true)).ToString();
        if(!Specification.IsDataAbstracted)
            System.Diagnostics.Debug.WriteLine( "=====WithData====");
        else
            System.Diagnostics.Debug.WriteLine( "=====WithoutData====");
         
        System.Diagnostics.Debug.WriteLine( lFormattedXML );
         if(!Specification.IsDataAbstracted)
             System.Diagnostics.Debug.WriteLine( "=====End WithData====");
         else
             System.Diagnostics.Debug.WriteLine( "=====End WithoutData====");    
        return compiledProcess;    
    }

    public class MyXmlResolver : System.Xml.XmlUrlResolver {
        private Uri ap = null;

        /// <summary>
        /// Returns the rule that the resolver uses for resolving URIs.
        /// </summary>
        /// <value>
        /// The URI specifying a path to a local cache of frequently accessed DTDs and schemas.
        /// </value>
        public Uri CacheUri
        {
            //Returns a System.Uri that specifies the path to a local cache of 
            //frequently accessed DTDs and schemas.
            get
            {
                return ap;
            }
            //Sets the System.Uri that specifies the path to a local cache of 
            //frequently accessed DTDs and schemas.
            set
            {
                ap = value;
            }
        }

        public Dictionary<String, String> UriMap = new Dictionary<String,String>();

        public MyXmlResolver(Uri cacheUri) : base(){
            CacheUri = cacheUri;
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            if (UriMap.ContainsKey(relativeUri))
            {
                Uri uri = new Uri(CacheUri, UriMap[relativeUri]);
                return uri;
            }
            else
            {
                Uri uri = base.ResolveUri(baseUri, relativeUri);
                return uri;
            }
        }
    }
}}
