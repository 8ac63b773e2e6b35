/*
 * Parses the textual declaration in one pass over its tokens, storing constants, variables,
 * channels, text processes, definitions and assertion positions. Once every name is known, it
 * builds the property automata and then the assertions. Definitions and assertions are kept as
 * tokens or token positions during the pass and are parsed again afterwards, so they may refer to
 * names declared later. Errors are raised as ParsingException, with the parser's token position
 * where one is given.
 */
using System;
using System.Collections.Generic;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Ultility;

namespace PAT.TA.LTS
{
    public partial class Specification
    {
        /// <summary>
        /// The allowed kind words after the process of an #assert, also listed in the error message
        /// when none is found.
        /// </summary>
        private static readonly string[] AssertionKinds = { "deadlockfree", "reaches", "|=", "refines", "deterministic", "satisfies" };

        private class AssertionDef
        {
            public string Text, Kind, Argument;
            /// <summary>
            /// Process and Target are token positions in the declaration parser, reread when the
            /// assertion is built; Target stays -1 unless the kind is "refines".
            /// </summary>
            public int Process, Target = -1;
            public Token At;
        }

        /// <summary>
        /// The declaration: #define, var, channel, process, Name = composition; and #assert, each
        /// ended by ';'. Then the property automata and the assertions are built.
        /// </summary>
        private void ParseDeclaration(string text)
        {
            declaration = text;
            Parser p = new Parser(Parser.Tokenize(text), "the declaration", this);
            List<AssertionDef> assertions = new List<AssertionDef>();
            while (!p.AtEnd)
            {
                if (p.Accept("#"))
                {
                    Token directive = p.Peek;
                    string name = p.Ident();
                    if (name == "define")
                    {
                        Token at = p.Peek;
                        string constant = p.Ident();
                        CheckNew(p, constant, at);
                        // An integer literal goes to GlobalConstantDatabase and any other
                        // expression to DeclarationDatabase, which is where a "reaches" condition
                        // is looked up.
                        Expression value = p.Expr();
                        (value is IntConstant ? GlobalConstantDatabase : DeclarationDatabase).Add(constant, value);
                    }
                    else if (name == "assert")
                    {
                        assertions.Add(ReadAssertion(p, directive));
                        // Skips the shared ';' check because ReadAssertion consumes its own ';'.
                        continue;
                    }
                    else
                    {
                        throw p.Error("Unknown directive #" + name, directive);
                    }
                }
                else if (p.Accept("var"))
                {
                    ReadVariable(p);
                }
                else if (p.Accept("channel"))
                {
                    Token at = p.Peek;
                    string channel = p.Ident();
                    CheckNew(p, channel, at);
                    int size = 0;
                    if (p.Accept("["))
                    {
                        size = p.IntValue();
                        p.Expect("]");
                    }
                    Channels.Add(channel, size);
                }
                else if (p.Is("process"))
                {
                    // Text process blocks end at their closing brace and have no ';', so the loop
                    // continues directly.
                    ReadTextProcess(p);
                    continue;
                }
                else if (p.Peek.Kind == "id" && p.PeekAt(1).Text == "=")
                {
                    Token at = p.Peek;
                    string name = p.Ident();
                    p.Next();
                    if (processes.ContainsKey(name) || properties.ContainsKey(name) || definitions.ContainsKey(name))
                    {
                        throw p.Error("The name " + name + " is defined twice", at);
                    }
                    // Only the raw tokens are stored, taken up to ';'; they are parsed when the
                    // definition is expanded.
                    definitions.Add(name, p.UpTo(";"));
                    continue;
                }
                else
                {
                    throw p.Error("Unexpected '" + p.Peek.Text + "'");
                }
                p.Expect(";");
            }

            // The largest clock count over all networks buildable without arguments. Building each
            // one here also reports errors in every definition and parameterless process.
            short clocks = 0;
            foreach (string name in GetProcessNames())
            {
                Parser term = new Parser(Parser.Tokenize(name), "the definition of " + name, this);
                clocks = (short)Math.Max(clocks, BuildNetwork(term).ClockMapping.Count);
            }
            foreach (ProcessDef property in properties.Values)
            {
                // Property automata clocks are numbered after the largest network's, and each
                // property starts again at that same ID: with 3 network clocks every property's
                // clocks start at 4.
                short next = (short)(clocks + 1);
                if (property.Parameters.Count > 0)
                {
                    throw new ParsingException("The property automaton " + property.Name + " cannot have parameters.");
                }
                PropertyDefinitionDatabase.Add(property.Name, Instantiate(property, new ExpressionValue[0], property.Name + "()", ref next));
            }
            // Assertions are built after the property automata because "satisfies" checks
            // PropertyDefinitionDatabase.
            foreach (AssertionDef def in assertions)
            {
                AddAssertion(p, def);
            }
            foreach (KeyValuePair<string, AssertionBase> pair in AssertionDatabase)
            {
                // Each assertion is initialized against the finished specification; a failure
                // becomes a ParsingException naming the assertion.
                Guard(pair.Key, () => pair.Value.Initialize(this));
            }
        }

        private void CheckNew(Parser p, string name, Token at)
        {
            // Checks only constants, variables and channels, not process or definition names.
            if (GlobalConstantDatabase.ContainsKey(name) || DeclarationDatabase.ContainsKey(name) || SpecValuation.Variables.ContainsKey(name) || Channels.ContainsKey(name))
            {
                throw p.Error("The name " + name + " is declared twice", at);
            }
        }

        /// <summary>var x [= e]; var a[n] [= [e, ...]]; either may have a range :{lo..hi}.</summary>
        private void ReadVariable(Parser p)
        {
            Token at = p.Peek;
            string name = p.Ident();
            CheckNew(p, name, at);
            // -1 marks a scalar; any value from 0 up marks an array of that size.
            int size = -1;
            if (p.Accept("["))
            {
                size = p.IntValue();
                p.Expect("]");
            }
            ExpressionValue initial = new IntConstant(0);
            if (p.Accept(":"))
            {
                p.Expect("{");
                int low = p.IntValue();
                p.Expect("..");
                int high = p.IntValue();
                p.Expect("}");
                if (SpecValuation.VariableRanges == null)
                {
                    SpecValuation.VariableRanges = new Dictionary<string, int[]>();
                }
                SpecValuation.VariableRanges.Add(name, new[] { low, high });
                // A range makes its lower end the default initial value, which "= value" still
                // overrides.
                initial = new IntConstant(low);
            }
            List<ExpressionValue> elements = new List<ExpressionValue>();
            if (p.Accept("="))
            {
                if (p.Accept("["))
                {
                    do
                    {
                        elements.Add(p.Constant());
                    }
                    while (p.Accept(","));
                    p.Expect("]");
                    // Without [n], a list initializer sets the size: var a = [1, 2]; is an array
                    // of 2.
                    size = size < 0 ? elements.Count : size;
                }
                else
                {
                    initial = p.Constant();
                }
            }
            // A list that does not match the given size is an error, e.g. var a[3] = [1, 2]; with
            // no list, the array is filled with the initial value, so var a[3]:{2..5}; gives three
            // 2s.
            if (size >= 0 && elements.Count != size)
            {
                if (elements.Count > 0)
                {
                    throw p.Error("Array " + name + " has " + size + " elements, not " + elements.Count, at);
                }
                for (int i = 0; i < size; i++)
                {
                    elements.Add(initial);
                }
            }
            SpecValuation.Variables.Add(name, size >= 0 ? new RecordValue(elements.ToArray()) : initial);
            varNames.Add(name);
        }

        /// <summary>
        /// process P(params)$(clocks) { state s [init] [urgent] [committed] [error] [inv(c &lt;= 5)];
        /// trans s -> t { select ..; event ..; clockguard ..; guard ..; program { .. } reset ..; } }
        /// </summary>
        private void ReadTextProcess(Parser p)
        {
            // Consumes the "process" keyword the caller checked with Is.
            p.Next();
            ProcessDef process = new ProcessDef { Name = p.Ident() };
            process.Where = "process " + process.Name + " in the declaration";
            if (p.Accept("("))
            {
                process.Parameters = NameList(p, ")");
            }
            if (p.Accept("$"))
            {
                p.Expect("(");
                process.Clocks = NameList(p, ")");
            }
            p.Expect("{");
            while (!p.Accept("}"))
            {
                if (p.Accept("state"))
                {
                    // A state without inv(...) gets an empty invariant field.
                    StateDef state = new StateDef { Name = p.Ident(), Invariant = Part(new List<Token>()) };
                    while (!p.Accept(";"))
                    {
                        if (p.Accept("inv"))
                        {
                            p.Expect("(");
                            state.Invariant = Part(Balanced(p, "(", ")"));
                        }
                        else if (p.Accept("init") || p.Accept("urgent") || p.Accept("committed") || p.Accept("error"))
                        {
                            // The flag token was just accepted, so it is read back one position
                            // before the current one.
                            string flag = p.PeekAt(-1).Text;
                            state.Init |= flag == "init";
                            state.Urgent |= flag == "urgent";
                            state.Committed |= flag == "committed";
                            state.Error |= flag == "error";
                        }
                        else
                        {
                            throw p.Error("Unexpected '" + p.Peek.Text + "' in state " + state.Name);
                        }
                    }
                    process.States.Add(state);
                }
                else
                {
                    p.Expect("trans");
                    LinkDef link = new LinkDef { From = p.Ident() };
                    p.Expect("->");
                    link.To = p.Ident();
                    // A transition written "trans s -> t;" has every part empty; all parts then
                    // share one empty field.
                    link.Select = link.Event = link.ClockGuard = link.Guard = link.Program = link.Reset = Part(new List<Token>());
                    if (!p.Accept(";"))
                    {
                        p.Expect("{");
                        while (!p.Accept("}"))
                        {
                            Token at = p.Peek;
                            string item = p.Ident();
                            if (item == "program")
                            {
                                p.Expect("{");
                                // A program block is taken up to its matching brace and needs no
                                // ';' after it.
                                link.Program = Part(Balanced(p, "{", "}"));
                                continue;
                            }
                            // Every other part runs up to ';' before its name is checked, so an
                            // unknown name is reported at the name's token.
                            Field field = Part(p.UpTo(";"));
                            switch (item)
                            {
                                case "select": link.Select = field; break;
                                case "event": link.Event = field; break;
                                case "clockguard": link.ClockGuard = field; break;
                                case "guard": link.Guard = field; break;
                                case "reset": link.Reset = field; break;
                                default: throw p.Error("Unknown part '" + item + "' of a transition", at);
                            }
                        }
                    }
                    process.Links.Add(link);
                }
            }
            AddProcess(process, processes, p);
        }

        private static Field Part(List<Token> tokens)
        {
            // Adds an end-of-text token when missing, placed just after the last token (its column
            // plus its length), so parsers of the field stop and report errors there.
            if (tokens.Count == 0 || tokens[tokens.Count - 1].Kind != "eof")
            {
                Token last = tokens.Count > 0 ? tokens[tokens.Count - 1] : new Token();
                tokens.Add(new Token { Kind = "eof", Text = "end of text", Line = last.Line, Column = last.Column + last.End - last.Start });
            }
            return new Field { Tokens = tokens, Where = "the declaration" };
        }

        private static List<string> NameList(Parser p, string close)
        {
            List<string> names = new List<string>();
            // Commas between names are optional, and the closing token is consumed.
            while (!p.Accept(close))
            {
                names.Add(p.Ident());
                p.Accept(",");
            }
            return names;
        }

        /// <summary>The tokens up to the close that matches an open already read; the close is consumed.</summary>
        private static List<Token> Balanced(Parser p, string open, string close)
        {
            List<Token> tokens = new List<Token>();
            // Depth starts at 1 because the opening token was already read; nested opens add 1, so
            // for "(a (b)) c" after the first '(' the tokens a ( b ) are returned and the second
            // ')' is consumed.
            for (int depth = 1; ; )
            {
                if (p.AtEnd)
                {
                    throw p.Error("'" + close + "' expected");
                }
                depth += p.Is(open) ? 1 : p.Is(close) ? -1 : 0;
                if (depth == 0)
                {
                    p.Next();
                    return tokens;
                }
                tokens.Add(p.Next());
            }
        }

        /// <summary>#assert P kind [argument]; the process and target are read again when the assertion is built.</summary>
        private AssertionDef ReadAssertion(Parser p, Token directive)
        {
            // The start position is kept because the network is built in AddAssertion, after every
            // process and definition is known.
            AssertionDef def = new AssertionDef { Process = p.Position, At = p.Peek };
            p.Ident();
            if (p.Accept("("))
            {
                // Arguments of the process are skipped here and parsed again later.
                Balanced(p, "(", ")");
            }
            if (Array.IndexOf(AssertionKinds, p.Peek.Text) < 0)
            {
                throw p.Error("An assertion (" + string.Join(", ", AssertionKinds) + ") expected");
            }
            def.Kind = p.Next().Text;
            if (def.Kind == "|=")
            {
                // The LTL formula is the raw declaration text between the end of "|=" and the
                // start of the ';', trimmed.
                int start = p.PeekAt(-1).End;
                p.UpTo(";");
                def.Argument = declaration.Substring(start, p.PeekAt(-1).Start - start).Trim();
            }
            else
            {
                if (def.Kind == "refines")
                {
                    def.Target = p.Position;
                    p.UpTo(";");
                }
                else
                {
                    if (def.Kind == "reaches" || def.Kind == "satisfies")
                    {
                        def.Argument = p.Ident();
                    }
                    p.Expect(";");
                }
            }
            // The assertion text runs from the process's first token to the start of the last
            // token read, the ';': "#assert P() reaches goal;" gives "P() reaches goal".
            def.Text = declaration.Substring(def.At.Start, p.PeekAt(-1).Start - def.At.Start).Trim();
            return def;
        }

        private void AddAssertion(Parser p, AssertionDef def)
        {
            // Reuses the declaration parser, rewound to the saved position; Expect then consumes
            // the kind word again after the term.
            p.Position = def.Process;
            TimedAutomata process = BuildNetwork(p), target = null;
            p.Expect(def.Kind);
            if (def.Target >= 0)
            {
                p.Position = def.Target;
                target = BuildNetwork(p);
                p.Expect(";");
            }
            // A "reaches" condition must be a non-integer #define.
            if (def.Kind == "reaches" && !DeclarationDatabase.ContainsKey(def.Argument))
            {
                throw p.Error("Unknown condition '" + def.Argument + "'", def.At);
            }
            if (def.Kind == "satisfies" && !PropertyDefinitionDatabase.ContainsKey(def.Argument))
            {
                throw p.Error("Unknown property automaton '" + def.Argument + "'", def.At);
            }
            AssertionBase assertion = null;
            Guard(def.Text, () => CreateAssertion(def.Kind, process, target, def.Argument, ref assertion));
            if (assertion != null)
            {
                // Keyed by assertion text, so an assertion with the same text as an earlier one
                // replaces it.
                AssertionDatabase[def.Text] = assertion;
            }
        }

        /// <summary>Creates the assertion of one #assert (SpecificationAssertions.cs); null if its class is out of the build.</summary>
        partial void CreateAssertion(string kind, TimedAutomata process, TimedAutomata target, string argument, ref AssertionBase assertion);

        private static void Guard(string assertion, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // A ParsingException passes through unchanged and keeps its position; any other
                // exception is wrapped with the assertion text.
                if (e is ParsingException)
                {
                    throw;
                }
                throw new ParsingException("The assertion " + assertion + " is not valid: " + e.Message);
            }
        }
    }
}
