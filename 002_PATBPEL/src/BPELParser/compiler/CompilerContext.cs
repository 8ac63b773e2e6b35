using System.Xml.Linq;
using PAT.BPEL.BPELObject;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.bom;

namespace PAT.BPEL.BPELParser.compiler
{
    /// <summary>
    /// What the generators and the WSDL registry need from the compiler; BPELCompiler implements it.
    /// </summary>
    public interface CompilerContext
    {
        bool withWSDL();
        OProcess getOProcess();
        OActivity getCurrent();
        OActivity compile(Activity source);
        OExpression compileExpr(Expression expression);
        OScope.Variable resolveVariable(string varName);
        OPartnerLink resolvePartnerLink(string name);
        System.Xml.Schema.XmlSchemaSet getSchemaSources();
        System.Uri getBaseResourceURI();
    }
}
