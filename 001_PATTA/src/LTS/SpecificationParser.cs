/*
 * Turns model text into tokens and then into PAT expressions, statements, events and clock
 * constraints. Tokenize produces one flat token list that ends in an eof token. A Parser walks
 * such a list with Peek, Accept, Expect and Next, and UpTo cuts out a sub-list ending at a
 * separator so that another Parser can read it alone. Expressions are parsed by precedence levels,
 * and every operator whose operands are already values is evaluated at once, so constant
 * arithmetic reaches the model as a single value. Names are looked up in Locals, then Values, then
 * the specification's constant and declaration databases, then Clocks, then declared variables;
 * clocks are accepted only while ClocksAllowed is set.
 */
using System.Collections.Generic;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;
using PAT.Common.Classes.Ultility;

namespace PAT.TA.LTS
{
    /// <summary>A token of the model text: "id", "int", "op" or "eof", with its place.</summary>
    internal class Token
    {
        public string Kind;
        public string Text;
        public int Line;
        public int Column;
        /// <summary>
        /// Start and End are character offsets into the tokenized text, with End exclusive; the eof
        /// token added by UpTo leaves both at zero.
        /// </summary>
        public int Start;
        public int End;
    }

    /// <summary>
    /// Recursive-descent parser over the tokens of one piece of the model (the declaration, or one
    /// attribute of a state or link). Names are resolved while parsing: parameters and #define
    /// constants become values, #define conditions are inlined, variables and clocks stay names.
    /// </summary>
    internal class Parser
    {
        /// <summary>
        /// Matched in array order by Array.Find, so "|||" must stay ahead of "||"; any other
        /// character, including "&lt;", "!" and "=", becomes a one-character token.
        /// </summary>
        private static readonly string[] Operators = { "|||", "||", "&&", "==", "!=", "<=", ">=", "++", "--", "+=", "-=", "..", "|=", "->" };

        private readonly List<Token> tokens;
        private readonly string where;
        private readonly Specification spec;
        private int index;

        /// <summary>
        /// Names that stand for fixed values; Resolve returns the stored value object itself in
        /// place of the name.
        /// </summary>
        public Dictionary<string, ExpressionValue> Values = new Dictionary<string, ExpressionValue>();
        /// <summary>
        /// Clock names mapped to the clock ID that Split stores in each ClockConstraint.
        /// </summary>
        public Dictionary<string, short> Clocks = new Dictionary<string, short>();
        /// <summary>
        /// Names declared by var statements; they shadow every other kind of name in Resolve and
        /// pass CheckVariable.
        /// </summary>
        public HashSet<string> Locals = new HashSet<string>();
        /// <summary>
        /// While true, clock names resolve to variables instead of raising an error, and unknown
        /// names are reported as unknown clocks.
        /// </summary>
        public bool ClocksAllowed;
        /// <summary>
        /// Set once any var statement has been parsed and never cleared here.
        /// </summary>
        public bool HasLocalVar;

        public Parser(List<Token> tokens, string where, Specification spec)
        {
            this.tokens = tokens;
            this.where = where;
            this.spec = spec;
        }

        public static List<Token> Tokenize(string text)
        {
            List<Token> result = new List<Token>();
            // line counts from 1, and lineStart is the offset of the current line's first
            // character, so Column is 1-based.
            int line = 1, lineStart = 0, i = 0;
            while (true)
            {
                // Skips whitespace and "//" comments together; a single '/' is left to become an
                // operator token.
                while (i < text.Length && (char.IsWhiteSpace(text[i]) || (text[i] == '/' && i + 1 < text.Length && text[i + 1] == '/')))
                {
                    if (text[i] == '/')
                    {
                        // Stops on the newline without consuming it, so the whitespace branch
                        // below still counts that line.
                        while (i < text.Length && text[i] != '\n')
                        {
                            i++;
                        }
                        continue;
                    }
                    if (text[i] == '\n')
                    {
                        line++;
                        lineStart = i + 1;
                    }
                    i++;
                }
                // Column and Start are taken after skipping, so they point at the token's first
                // character.
                Token token = new Token { Line = line, Column = i - lineStart + 1, Start = i };
                // At the end of the text the eof token has an empty span at text.Length and is the
                // last token returned.
                if (i >= text.Length)
                {
                    token.Kind = "eof";
                    token.Text = "end of text";
                }
                else if (char.IsLetter(text[i]) || text[i] == '_')
                {
                    token.Kind = "id";
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                    {
                        i++;
                    }
                }
                else if (char.IsDigit(text[i]))
                {
                    token.Kind = "int";
                    while (i < text.Length && char.IsDigit(text[i]))
                    {
                        i++;
                    }
                }
                else
                {
                    token.Kind = "op";
                    // Example: in "x<=5" the text at "<" matches "<=", so i moves by 2 and the
                    // tokens are "x", "<=", "5", then eof.
                    string op = System.Array.Find(Operators, o => string.CompareOrdinal(text, i, o, 0, o.Length) == 0);
                    i += op == null ? 1 : op.Length;
                }
                token.End = i;
                // Only the eof token already has its text set.
                if (token.Text == null)
                {
                    token.Text = text.Substring(token.Start, i - token.Start);
                }
                result.Add(token);
                if (token.Kind == "eof")
                {
                    return result;
                }
            }
        }

        public Token Peek
        {
            get { return tokens[index]; }
        }

        public Token PeekAt(int offset)
        {
            // Offsets past the end are clamped to the final eof token.
            return tokens[System.Math.Min(index + offset, tokens.Count - 1)];
        }

        public bool AtEnd
        {
            get { return Peek.Kind == "eof"; }
        }

        public int Position
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// Next stays on eof, so calling it repeatedly at the end keeps returning the eof token.
        /// </summary>
        public Token Next()
        {
            Token token = tokens[index];
            if (token.Kind != "eof")
            {
                index++;
            }
            return token;
        }

        public bool Is(string text)
        {
            // The eof check keeps a text such as "end of text" from matching the eof token.
            return Peek.Kind != "eof" && Peek.Text == text;
        }

        public bool Accept(string text)
        {
            if (Is(text))
            {
                index++;
                return true;
            }
            return false;
        }

        public Token Expect(string text)
        {
            if (!Is(text))
            {
                throw Error("'" + text + "' expected, not '" + Peek.Text + "'");
            }
            return Next();
        }

        public string Ident()
        {
            if (Peek.Kind != "id")
            {
                throw Error("A name expected, not '" + Peek.Text + "'");
            }
            return Next().Text;
        }

        public void ExpectEnd()
        {
            if (!AtEnd)
            {
                throw Error("Unexpected '" + Peek.Text + "'");
            }
        }

        public ParsingException Error(string message)
        {
            return Error(message, Peek);
        }

        public ParsingException Error(string message, Token at)
        {
            return new ParsingException(message + " at line " + at.Line + ", column " + at.Column + " of " + where + ".");
        }

        /// <summary>Tokens up to (not including) the next ';', which is consumed.</summary>
        public List<Token> UpTo(string end)
        {
            List<Token> part = new List<Token>();
            while (!Is(end))
            {
                if (AtEnd)
                {
                    throw Error("'" + end + "' expected");
                }
                part.Add(Next());
            }
            // Consumes the terminator itself.
            Next();
            // The added eof takes the position of the token after the terminator, so errors at the
            // end of the piece point just past it.
            part.Add(new Token { Kind = "eof", Text = "end of text", Line = Peek.Line, Column = Peek.Column });
            return part;
        }

        public Expression Expr()
        {
            return Binary(0);
        }

        /// <summary>
        /// Precedence from lowest to highest; operators not listed here, such as "|||" or "-&gt;",
        /// end an expression.
        /// </summary>
        private static readonly string[][] Levels =
        {
            new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<", "<=", ">", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "%" }
        };

        private Expression Binary(int level)
        {
            if (level == Levels.Length)
            {
                return Unary();
            }
            // Left-associative: each further operator at this level combines the result so far
            // with the next higher-level operand. Example "1+2*3": the "*" level folds 2*3 to 6
            // first, then "+" folds 1+6 to the IntConstant 7.
            Expression left = Binary(level + 1);
            while (Peek.Kind == "op" && System.Array.IndexOf(Levels[level], Peek.Text) >= 0)
            {
                Token op = Next();
                left = Fold(new PrimitiveApplication(op.Text, left, Binary(level + 1)), op);
            }
            return left;
        }

        private Expression Unary()
        {
            // A prefix "!" or "-" applies to the following unary term, so "- -3" parses as two
            // negations and folds to 3.
            if (Is("!") || Is("-"))
            {
                Token op = Next();
                return Fold(new PrimitiveApplication(op.Text, Unary()), op);
            }
            if (Accept("("))
            {
                Expression inner = Expr();
                Expect(")");
                return inner;
            }
            if (Peek.Kind == "int")
            {
                return new IntConstant(int.Parse(Next().Text));
            }
            if (Accept("true"))
            {
                return new BoolConstant(true);
            }
            if (Accept("false"))
            {
                return new BoolConstant(false);
            }
            // The name token is kept so that errors point at the name, not at what follows it.
            Token name = Peek;
            string id = Ident();
            if (Is("["))
            {
                // Indexed names must be locals or declared variables; constants and clocks cannot
                // be indexed here.
                CheckVariable(id, name);
                Next();
                Expression element = new ArrayElement(id, Expr());
                Expect("]");
                return element;
            }
            return Resolve(id, name);
        }

        private Expression Resolve(string id, Token at)
        {
            ExpressionValue value;
            Expression condition;
            // The lookup order decides which meaning wins when a name is in several places: local,
            // value, global constant or declaration, clock, then variable.
            if (Locals.Contains(id))
            {
                return new Variable(id);
            }
            if (Values.TryGetValue(id, out value))
            {
                return value;
            }
            // The stored expression is returned as is, so a condition is inlined at each use.
            if (spec.GlobalConstantDatabase.TryGetValue(id, out condition) || spec.DeclarationDatabase.TryGetValue(id, out condition))
            {
                return condition;
            }
            if (Clocks.ContainsKey(id))
            {
                if (!ClocksAllowed)
                {
                    throw Error("Clock " + id + " is used outside a clock guard, invariant or reset", at);
                }
                return new Variable(id);
            }
            // Any other name must be a declared variable, otherwise this throws.
            CheckVariable(id, at);
            return new Variable(id);
        }

        private void CheckVariable(string id, Token at)
        {
            if (!Locals.Contains(id) && !spec.SpecValuation.Variables.ContainsKey(id))
            {
                throw Error((ClocksAllowed ? "Unknown clock '" : "Unknown variable or constant '") + id + "'", at);
            }
        }

        /// <summary>An operation on values is computed now.</summary>
        private Expression Fold(PrimitiveApplication application, Token at)
        {
            // Only unary applications (Argument2 null) or binary ones with two value operands are
            // folded; anything involving a variable stays symbolic.
            if (application.Argument1 is ExpressionValue && (application.Argument2 == null || application.Argument2 is ExpressionValue))
            {
                try
                {
                    // An empty Valuation is enough because the operands contain no names.
                    return EvaluatorDenotational.Evaluate(application, new Valuation());
                }
                catch (RuntimeException e)
                {
                    // Evaluation failures are reported as parse errors at the operator's token.
                    throw Error(e.Message.TrimEnd('.'), at);
                }
            }
            return application;
        }

        public ExpressionValue Constant()
        {
            Token at = Peek;
            // Succeeds only if the whole expression folded to a value.
            ExpressionValue value = Expr() as ExpressionValue;
            if (value == null)
            {
                throw Error("A constant is expected", at);
            }
            return value;
        }

        public int IntValue()
        {
            Token at = Peek;
            IntConstant value = Constant() as IntConstant;
            if (value == null)
            {
                throw Error("An integer constant is expected", at);
            }
            return value.Value;
        }

        /// <summary>Statements separated by ';' up to the end or a '}'; null when there are none.</summary>
        public Expression Statements()
        {
            Expression program = null;
            while (!AtEnd && !Is("}"))
            {
                if (Accept(";"))
                {
                    continue;
                }
                Expression statement = Statement();
                // Builds a left-nested Sequence: "a=1; b=2; c=3" gives Sequence(Sequence(a=1,
                // b=2), c=3); a closing "}" is left for the caller.
                program = program == null ? statement : new Sequence(program, statement);
            }
            return program;
        }

        private Expression Statement()
        {
            if (Accept("var"))
            {
                string local = Ident();
                // Without "=", a local starts at 0.
                Expression init = Accept("=") ? Expr() : new IntConstant(0);
                // Added after the initializer is parsed, so the initializer cannot refer to the
                // new local.
                Locals.Add(local);
                HasLocalVar = true;
                return new LocalVariableDeclaration(local, init);
            }
            Token at = Peek;
            string name = Ident();
            // The target must be a local or a declared variable.
            CheckVariable(name, at);
            Expression index = null;
            if (Accept("["))
            {
                index = Expr();
                Expect("]");
            }
            Expression target = index == null ? (Expression)new Variable(name) : new ArrayElement(name, index);
            Expression value;
            if (Accept("++") || Accept("--"))
            {
                // tokens[Position - 1] is the "++" or "--" just accepted; dropping its first
                // character gives "+" or "-", so "x++" becomes x = x + 1.
                value = new PrimitiveApplication(tokens[Position - 1].Text.Substring(1), target, new IntConstant(1));
            }
            else if (Is("+=") || Is("-="))
            {
                // "+=" and "-=" keep their first character as the operator, so "x -= y" becomes x
                // = x - y.
                value = new PrimitiveApplication(Next().Text.Substring(0, 1), target, Expr());
            }
            else
            {
                Expect("=");
                value = Expr();
            }
            // The same index expression object appears both in the target read by ++, --, += and
            // -= and in the ArrayAssignment.
            return index == null ? (Expression)new Assignment(name, value) : new ArrayAssignment(name, index, value);
        }

        /// <summary>
        /// An event: nothing (τ), a name, or a channel end ch! / ch?; each may carry indices [e].
        /// </summary>
        public Event Event()
        {
            // An empty piece is the τ event.
            if (AtEnd)
            {
                return new Event("τ");
            }
            Token at = Peek;
            string name = Ident();
            List<Expression> indices = new List<Expression>();
            while (Accept("["))
            {
                indices.Add(Expr());
                Expect("]");
            }
            // ExpressionList is null, not empty, when there are no indices.
            Expression[] list = indices.Count == 0 ? null : indices.ToArray();
            Event result;
            if (Is("!") || Is("?"))
            {
                // Only channel ends are checked against the declared channels; plain event names
                // are accepted as they are.
                if (!spec.Channels.ContainsKey(name))
                {
                    throw Error("Unknown channel '" + name + "'", at);
                }
                result = Next().Text == "!" ? (Event)new ChannelOutputEvent(name, list) : new ChannelInputEvent(name, list);
            }
            else
            {
                result = new Event(name);
                result.ExpressionList = list;
            }
            return result;
        }

        /// <summary>A conjunction of comparisons of one clock with a constant.</summary>
        public ClockConstraint[] ClockConstraints()
        {
            List<ClockConstraint> result = new List<ClockConstraint>();
            if (!AtEnd)
            {
                // Clock names are allowed only while the guard is being parsed.
                ClocksAllowed = true;
                Token at = Peek;
                // Errors for every clause are reported at the guard's first token.
                Split(Expr(), result, at);
                ClocksAllowed = false;
            }
            return result.ToArray();
        }

        private void Split(Expression e, List<ClockConstraint> result, Token at)
        {
            PrimitiveApplication application = e as PrimitiveApplication;
            BoolConstant truth = e as BoolConstant;
            // A constant true yields no constraint, so a guard written as true, or "x<5 && true",
            // adds nothing for that part.
            if (truth != null && truth.Value)
            {
                return;
            }
            // A conjunction is split into its sides recursively; "||" and "!" are not handled and
            // end in the error below.
            if (application != null && application.Operator == "&&")
            {
                Split(application.Argument1, result, at);
                Split(application.Argument2, result, at);
                return;
            }
            // flipped[i] is ops[i] with its sides exchanged, and the position in ops is cast
            // directly to TimerOperationType.
            string[] ops = { "==", "<", "<=", ">", ">=" };
            string[] flipped = { "==", ">", ">=", "<", "<=" };
            int op = application == null ? -1 : System.Array.IndexOf(ops, application.Operator);
            if (op >= 0)
            {
                Variable clock = application.Argument1 as Variable;
                IntConstant bound = application.Argument2 as IntConstant;
                // Example "5 > x": Argument1 is not a Variable, so clock and bound swap and ">"
                // (index 3) becomes "<", giving x < 5.
                if (clock == null)
                {
                    clock = application.Argument2 as Variable;
                    bound = application.Argument1 as IntConstant;
                    op = System.Array.IndexOf(ops, flipped[op]);
                }
                // Variables that are not in Clocks, and bounds that are not integer constants,
                // fall through to the error.
                if (clock != null && bound != null && Clocks.ContainsKey(clock.VarName))
                {
                    result.Add(new ClockConstraint(clock, Clocks[clock.VarName], (TimerOperationType)op, bound.Value));
                    return;
                }
            }
            throw Error("'" + e + "' is not a clock compared with a constant", at);
        }

        /// <summary>A comma list of clocks.</summary>
        public List<string> ClockList()
        {
            List<string> clocks = new List<string>();
            // Stops at ";" without consuming it; a trailing comma ends the list at the end of the
            // text, and duplicate names are kept.
            while (!AtEnd && !Is(";"))
            {
                Token at = Peek;
                string clock = Ident();
                if (!Clocks.ContainsKey(clock))
                {
                    throw Error("Unknown clock '" + clock + "'", at);
                }
                clocks.Add(clock);
                if (!Accept(","))
                {
                    break;
                }
            }
            return clocks;
        }
    }
}
