/*
 * Translate a parsed from-spec into an r-value of the compiled process by trying its forms in a
 * fixed order: literal, partner-link reference, property or variable reference, then expression,
 * with an error when none fits. Names, parts and expressions are resolved through the BPELCompiler
 * passed in, which also supplies the OProcess that owns each new node. compileReference is public
 * so that a to-spec, which can only be a property or variable reference, compiles the same way.
 */
using System.Linq;
using PAT.BPEL.BPELObject;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELParser.objgenerator;

namespace PAT.BPEL.BPELParser.compiler
{
    /// <summary>
    /// Compiles a from-spec (of a copy, or of a variable's inline initializer) into an r-value.
    /// </summary>
    public class BPELVarInitCompiler
    {
        /// <summary>
        /// The error messages are shared by every instance.
        /// </summary>
        private static AssignGeneratorMessages __cmsgs = new AssignGeneratorMessages();
        private readonly BPELCompiler _context;

        public BPELVarInitCompiler(BPELCompiler context)
        {
            _context = context;
        }

        /// <summary>
        /// Null for no from-spec (a variable without initializer).
        /// </summary>
        public OAssign.RValue compileFrom(ToFrom from)
        {
            if (from == null)
                return null;
            OProcess owner = _context.getOProcess();
            // Tested first, so a from with a literal child counts as a literal regardless of its
            // attributes.
            LiteralVal literal = from.getFirstChild<LiteralVal>();
            if (literal != null)
                return new OAssign.Literal(owner) { xmlLiteral = literal.getLiteral().Nodes().FirstOrDefault() };
            if (from.isPartnerLinkVal())
            {
                PartnerLinkVal plv = from.getAsPartnerLinkVal();
                OPartnerLink plink = _context.resolvePartnerLink(plv.getPartnerLink());
                // Any endpointReference other than exactly "myRole", an absent one included,
                // selects the partner role.
                bool myRole = plv.getEndpointReference() == "myRole";
                // The role check runs only when the partner link resolves; a missing role name on
                // that link is a compilation error that points back at the from-spec.
                if (plink != null && (myRole ? plink.myRoleName : plink.partnerRoleName) == null)
                    throw new CompilationException(__cmsgs.errCopyFromUndeclaredPartnerRole(plv.getPartnerLink(), plv.getEndpointReference()).setSource(from));
                return new OAssign.PartnerLinkRef(owner) { partnerLink = plink, isMyEndpointReference = myRole };
            }
            // Property and variable references are tried before the expression form.
            OAssign.RValue reference = compileReference(from);
            if (reference != null)
                return reference;
            // Needs both an expression wrapper and its text; otherwise the spec matched no form
            // and compilation fails.
            if (from.getAsExpression() != null && from.getAsExpression().getExpression() != null)
                return new OAssign.Expression(owner) { expression = _context.compileExpr(from.getAsExpression()) };
            throw new CompilationException(__cmsgs.errUnkownFromSpec().setSource(from));
        }

        /// <summary>
        /// A property or variable reference, which is an l-value too (a to-spec compiles it the
        /// same way); null for any other spec.
        /// </summary>
        public OAssign.RValue compileReference(ToFrom spec)
        {
            OProcess owner = _context.getOProcess();
            if (spec.isPropertyVal())
            {
                PropertyVal pv = spec.getAsPropertyVal();
                OScope.Variable var = _context.resolveVariable(pv.getVariable());
                // The alias is resolved against the variable just resolved, so the property lookup
                // depends on that variable's type.
                return new OAssign.PropertyRef(owner) { variable = var, propertyAlias = _context.resolvePropertyAlias(var, pv.getProperty()) };
            }
            if (spec.isVariableVal())
            {
                VariableVal vv = spec.getAsVariableVal();
                OScope.Variable var = _context.resolveVariable(vv.getVariable());
                // part, header and location are each resolved only when the spec carries them and
                // stay null otherwise.
                return new OAssign.VariableRef(owner)
                {
                    variable = var,
                    part = vv.getPart() == null ? null : _context.resolvePart(var, vv.getPart()),
                    headerPart = vv.getHeader() == null ? null : _context.resolveHeaderPart(var, vv.getHeader()),
                    location = vv.getLocation() == null ? null : _context.compileExpr(vv.getLocation())
                };
            }
            // Lets compileFrom move on to the expression form.
            return null;
        }
    }
}
