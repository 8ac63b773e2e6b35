/*
 * Builds a timed automata model from an XML document. Processes, property automata and a textual
 * declaration are first read into definitions and are turned into networks only when needed. The
 * constructor reads the XML processes and property automata, then parses the declaration. That
 * step may add text processes, definitions, variables and channels, and it finishes by building
 * the property automata and the assertions. BuildNetwork parses one process term and flattens it
 * into process instances through Term, Composition and Expand. It then instantiates each instance
 * with clock IDs counted from 1 and computes per-location clock bounds. Simulation and each
 * assertion build their own network this way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Ultility;
using PAT.TA.Assertions;

namespace PAT.TA.LTS
{
    /// <summary>
    /// A timed automata model: the XML envelope (&lt;TA&gt; or &lt;LTS&gt;) with its declaration,
    /// processes and property automata. Each assertion and each simulation gets its own network
    /// built from the definition it names; clocks are numbered 1.. in each network and named by
    /// their number, property automata clocks follow the largest network's.
    /// </summary>
    public partial class Specification : SpecificationBase
    {
        /// <summary>
        /// Global variables with their initial values, plus their ranges where declared; every
        /// simulation start gets this valuation.
        /// </summary>
        public Valuation SpecValuation = new Valuation();
        /// <summary>
        /// Property automata instantiated by name once the declaration is parsed; a "satisfies"
        /// assertion must name one of these.
        /// </summary>
        public Dictionary<string, TimedAutomaton> PropertyDefinitionDatabase = new Dictionary<string, TimedAutomaton>();

        /// <summary>
        /// Channel name to buffer size; 0 when the declaration gave no [n].
        /// </summary>
        internal Dictionary<string, int> Channels = new Dictionary<string, int>();
        /// <summary>
        /// Processes from XML &lt;Processes&gt; and from text process blocks in the declaration,
        /// keyed by name.
        /// </summary>
        private readonly Dictionary<string, ProcessDef> processes = new Dictionary<string, ProcessDef>();
        /// <summary>
        /// Processes from XML &lt;Property_Automata&gt;; these are instantiated only as property
        /// automata, never inside a network.
        /// </summary>
        private readonly Dictionary<string, ProcessDef> properties = new Dictionary<string, ProcessDef>();
        /// <summary>
        /// Right-hand side tokens of each "Name = ...;" definition, parsed only when expanded, so a
        /// definition may name processes or definitions declared after it.
        /// </summary>
        private readonly Dictionary<string, List<Token>> definitions = new Dictionary<string, List<Token>>();
        /// <summary>
        /// Variable names in declaration order, used to list the variables back.
        /// </summary>
        private readonly List<string> varNames = new List<string>();
        /// <summary>
        /// Declaration text kept so that assertion texts and LTL formulas can be cut out of it by
        /// token offsets.
        /// </summary>
        private string declaration = "";

        /// <summary>
        /// Unparsed tokens of one attribute or text part, plus a description of where they came
        /// from for error messages.
        /// </summary>
        private class Field
        {
            public List<Token> Tokens;
            public string Where;
        }

        private class StateDef
        {
            public string Name;
            public bool Init, Urgent, Committed, Error;
            public Field Invariant;
        }

        /// <summary>
        /// Every part of a link stays as tokens until instantiation, because parameter values and
        /// clock IDs differ per instance.
        /// </summary>
        private class LinkDef
        {
            public string From, To;
            public Field Select, Event, ClockGuard, Guard, Program, Reset;
        }

        private class ProcessDef
        {
            public string Name, Where;
            public List<string> Parameters = new List<string>(), Clocks = new List<string>();
            public List<StateDef> States = new List<StateDef>();
            public List<LinkDef> Links = new List<LinkDef>();
        }

        /// <summary>
        /// One occurrence of a process in a composition, with its constant argument values; the
        /// same process and arguments may occur more than once.
        /// </summary>
        private class Instance
        {
            public ProcessDef Process;
            public ExpressionValue[] Args;
        }

        /// <summary>
        /// XML processes and property automata are read before the declaration, because the
        /// declaration's last steps build networks and assertions that refer to them by name.
        /// </summary>
        public Specification(string text, string options, string filePath) : base(text, filePath)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(text);
            }
            catch (XmlException e)
            {
                // Malformed XML is reported as a ParsingException, the same exception type as
                // every other model error here.
                throw new ParsingException("Malformed XML: " + e.Message);
            }
            XmlElement root = document.DocumentElement;
            if (root.Name != "TA" && root.Name != "LTS")
            {
                throw new ParsingException("The model's root element must be <TA> or <LTS>, not <" + root.Name + ">.");
            }
            foreach (XmlElement process in root.SelectNodes("Processes/Process"))
            {
                ReadProcess(process, processes);
            }
            foreach (XmlElement process in root.SelectNodes("Property_Automata/Process"))
            {
                ReadProcess(process, properties);
            }
            XmlNode node = root.SelectSingleNode("Declaration");
            // A missing <Declaration> element is parsed as empty text.
            ParseDeclaration(node == null ? "" : node.InnerText);
        }

        private static string Attribute(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : "";
        }

        private static bool Flag(XmlElement element, string name)
        {
            // True only for "True" in any letter case, ignoring surrounding spaces; a missing
            // attribute or any other text gives false.
            return string.Equals(Attribute(element, name).Trim(), "True", StringComparison.OrdinalIgnoreCase);
        }

        private static Field MakeField(string text, string where)
        {
            // Null text is tokenized as the empty string.
            return new Field { Tokens = Parser.Tokenize(text ?? ""), Where = where };
        }

        private void ReadProcess(XmlElement element, Dictionary<string, ProcessDef> into)
        {
            ProcessDef process = new ProcessDef { Name = Attribute(element, "Name").Trim() };
            process.Where = "process " + process.Name;
            // Parameters come before '$' and clocks after it, so "i, n$x, y" gives parameters i
            // and n and clocks x and y; with no '$' there are no clocks, and pieces after a second
            // '$' are not read.
            string[] parameter = Attribute(element, "Parameter").Split('$');
            process.Parameters = Names(parameter[0]);
            process.Clocks = parameter.Length > 1 ? Names(parameter[1]) : new List<string>();
            foreach (XmlElement state in element.SelectNodes("States/State"))
            {
                string name = Attribute(state, "Name").Trim();
                process.States.Add(new StateDef
                {
                    Name = name, Init = Flag(state, "Init"), Urgent = Flag(state, "IsUrgent"), Committed = Flag(state, "IsCommitted"), Error = Flag(state, "IsError"),
                    Invariant = MakeField(Attribute(state, "Invariant"), "the Invariant of state " + name + " of " + process.Where)
                });
            }
            foreach (XmlElement link in element.SelectNodes("Links/Link"))
            {
                // A missing child element gives empty text, so an absent part becomes an empty
                // field.
                LinkDef def = new LinkDef { From = Child(link, "From"), To = Child(link, "To") };
                string where = " of link " + def.From + " -> " + def.To + " of " + process.Where;
                def.Select = MakeField(Child(link, "Select"), "the Select" + where);
                def.Event = MakeField(Child(link, "Event"), "the Event" + where);
                def.ClockGuard = MakeField(Child(link, "ClockGuard"), "the ClockGuard" + where);
                def.Guard = MakeField(Child(link, "Guard"), "the Guard" + where);
                def.Program = MakeField(Child(link, "Program"), "the Program" + where);
                def.Reset = MakeField(Child(link, "ClockReset"), "the ClockReset" + where);
                process.Links.Add(def);
            }
            // With no parser given, a duplicate name is reported without a position.
            AddProcess(process, into, null);
        }

        private static string Child(XmlElement element, string name)
        {
            XmlNode child = element.SelectSingleNode(name);
            return child == null ? "" : child.InnerText.Trim();
        }

        /// <summary>
        /// Splits on commas, trims, and drops empty entries, so "a, ,b" gives a and b, and "" gives
        /// no names.
        /// </summary>
        private static List<string> Names(string list)
        {
            List<string> names = new List<string>();
            foreach (string name in list.Split(','))
            {
                if (name.Trim().Length > 0)
                {
                    names.Add(name.Trim());
                }
            }
            return names;
        }

        private void AddProcess(ProcessDef process, Dictionary<string, ProcessDef> into, Parser at)
        {
            // A name must be unique across XML processes, property automata and definitions; the
            // message gets a position only when a parser is passed.
            if (processes.ContainsKey(process.Name) || properties.ContainsKey(process.Name) || definitions.ContainsKey(process.Name))
            {
                string message = "The name " + process.Name + " is defined twice";
                throw at == null ? new ParsingException(message + ".") : at.Error(message);
            }
            into.Add(process.Name, process);
        }

        /// <summary>
        /// The automaton of one process instance: parameters take the argument values, the clocks
        /// take IDs from nextClock on, and state IDs are key + "." + state name.
        /// </summary>
        private TimedAutomaton Instantiate(ProcessDef process, ExpressionValue[] args, string key, ref short nextClock)
        {
            Dictionary<string, ExpressionValue> values = new Dictionary<string, ExpressionValue>();
            // args must hold a value for each parameter; Expand checks the count for processes,
            // and property automata are checked to have no parameters.
            for (int i = 0; i < process.Parameters.Count; i++)
            {
                values[process.Parameters[i]] = args[i];
            }
            Dictionary<string, short> clocks = new Dictionary<string, short>();
            List<string> clockNames = new List<string>();
            List<short> clockIDs = new List<short>();
            // nextClock is shared by the caller, so one instance's clocks continue after the
            // previous one's; each clock is named by its ID, e.g. ID 3 is named "3".
            foreach (string clock in process.Clocks)
            {
                clocks[clock] = nextClock;
                clockIDs.Add(nextClock);
                clockNames.Add(nextClock.ToString());
                nextClock++;
            }
            // Each field gets its own parser that shares this instance's parameter values and
            // clock map, so parameter names evaluate to the arguments and clock names resolve to
            // this instance's IDs.
            Func<Field, Parser> parser = field => new Parser(field.Tokens, field.Where, this) { Values = values, Clocks = clocks };

            List<State> states = new List<State>();
            Dictionary<string, State> byName = new Dictionary<string, State>();
            foreach (StateDef def in process.States)
            {
                Parser p = parser(def.Invariant);
                // The state ID joins the instance key and state name, e.g. "P(1).s0"; the
                // invariant text must be consumed fully.
                State state = new State(def.Name, key + "." + def.Name, p.ClockConstraints(), def.Urgent, def.Committed, def.Error);
                p.ExpectEnd();
                state.IsInitial = def.Init;
                states.Add(state);
                byName[def.Name] = state;
            }
            if (!states.Exists(s => s.IsInitial))
            {
                throw new ParsingException("Process " + process.Name + " has no initial state (Init=\"True\").");
            }
            foreach (LinkDef link in process.Links)
            {
                State from, to;
                // Both ends of a link must name states of this same process.
                if (!byName.TryGetValue(link.From, out from) || !byName.TryGetValue(link.To, out to))
                {
                    throw new ParsingException("Unknown state " + (from == null ? link.From : link.To) + " in the link " + link.From + " -> " + link.To + " of " + process.Where + ".");
                }
                Parser p = parser(link.Event);
                PAT.Common.Classes.LTS.Event e = p.Event();
                p.ExpectEnd();
                p = parser(link.ClockGuard);
                ClockConstraint[] clockGuard = p.ClockConstraints();
                p.ExpectEnd();
                p = parser(link.Guard);
                // An empty Guard field gives a null guard.
                Expression guard = p.AtEnd ? null : p.Expr();
                p.ExpectEnd();
                p = parser(link.Program);
                // The Program parser is kept in p, so its HasLocalVar is what the transition
                // receives.
                Expression program = p.Statements();
                p.ExpectEnd();
                Parser reset = parser(link.Reset);
                List<string> resets = reset.ClockList();
                reset.ExpectEnd();
                List<string> selects = new List<string>();
                // Select tokens are taken as written; the end-of-text token is mapped to null and
                // removed, so an empty Select gives null instead of an empty array.
                foreach (Token token in link.Select.Tokens)
                {
                    selects.Add(token.Kind == "eof" ? null : token.Text);
                }
                selects.Remove(null);
                // Each reset clock is passed both as a variable named by the clock and as this
                // instance's clock ID.
                Transition transition = new Transition(e, selects.Count == 0 ? null : selects.ToArray(), clockGuard, guard, program, p.HasLocalVar, from, to,
                    resets.ConvertAll(c => (Expression)new Variable(c)).ToArray(), resets.ConvertAll(c => clocks[c]).ToArray());
                from.OutgoingTransitions.Add(transition);
            }
            TimedAutomaton automaton = new TimedAutomaton(process.Name, process.Parameters, clockNames, states);
            automaton.ClockIDs = clockIDs;
            // The prefix is empty because clock names are already the network-wide IDs.
            automaton.ClockPreFix = "";
            automaton.Args = args;
            return automaton;
        }

        /// <summary>
        /// The network of the term at the parser (a definition or process, maybe with arguments),
        /// with its own automata and clocks; it is named by the term as written.
        /// </summary>
        internal TimedAutomata BuildNetwork(Parser p)
        {
            List<Instance> instances = new List<Instance>();
            // The start position is kept so the network name can be rebuilt from exactly the
            // tokens the term consumed.
            int start = p.Position;
            // Only one term is read; a top-level composition needs parentheses or a definition,
            // and the caller checks what follows.
            Term(p, instances, new List<string>());
            StringBuilder name = new StringBuilder();
            // Token texts are joined without spaces, so "P ( 1 )" names the network "P(1)"; PeekAt
            // takes an offset back from the current position.
            for (int i = start; i < p.Position; i++)
            {
                name.Append(p.PeekAt(i - p.Position).Text);
            }
            List<TimedAutomaton> automata = new List<TimedAutomaton>();
            // Counts instances per process and arguments so repeats get distinct state IDs: the
            // first P(1) is keyed "P(1)", the second "P(1)#1", the third "P(1)#2".
            Dictionary<string, int> keys = new Dictionary<string, int>();
            // Starting at 1 and shared by all instances numbers the network's clocks 1..n in
            // instance order, e.g. two instances with two clocks each get 1, 2 and 3, 4.
            short nextClock = 1;
            foreach (Instance instance in instances)
            {
                string key = instance.Process.Name + "(" + PAT.Common.Classes.Ultility.Ultility.PPStringList(instance.Args) + ")";
                int count;
                keys.TryGetValue(key, out count);
                keys[key] = count + 1;
                automata.Add(Instantiate(instance.Process, instance.Args, count == 0 ? key : key + "#" + count, ref nextClock));
            }
            TimedAutomata network = new TimedAutomata(automata);
            network.Name = name.ToString();
            // Bounds are computed only after the network exists, because they are stored in its
            // dbmInfo.
            SetLocalBounds(network);
            return network;
        }

        private void Expand(string name, ExpressionValue[] args, Parser p, Token at, List<Instance> into, List<string> open)
        {
            ProcessDef process;
            List<Token> definition;
            if (processes.TryGetValue(name, out process))
            {
                // A process must get exactly as many arguments as it has parameters; a definition
                // is matched only with no arguments, so D(1) on a definition D falls through to
                // the unknown-name error.
                if (args.Length != process.Parameters.Count)
                {
                    throw p.Error("Process " + name + " takes " + process.Parameters.Count + " argument(s), not " + args.Length, at);
                }
                into.Add(new Instance { Process = process, Args = args });
            }
            else if (definitions.TryGetValue(name, out definition) && args.Length == 0)
            {
                // open holds the definitions being expanded, so a cycle such as A = B; B = A; is
                // reported when B refers back to A.
                if (open.Contains(name))
                {
                    throw p.Error("The definition of " + name + " refers to itself", at);
                }
                open.Add(name);
                // The body is parsed again from its stored tokens on each use, so each use adds
                // fresh instances.
                Parser body = new Parser(definition, "the declaration", this);
                Composition(body, into, open);
                body.ExpectEnd();
                // Removed after expansion so the same definition can appear again in a sibling
                // term, e.g. A = B ||| B.
                open.Remove(name);
            }
            else
            {
                throw p.Error("Unknown process '" + name + "'", at);
            }
        }

        /// <summary>term (('|||' | '||') term)*, where a term is P, P(args), (composition) or ||| x:{lo..hi}@term.</summary>
        private void Composition(Parser p, List<Instance> into, List<string> open)
        {
            Term(p, into, open);
            // ||| and || are both accepted, and each just adds the next term's instances to the
            // same flat list.
            while (p.Accept("|||") || p.Accept("||"))
            {
                Term(p, into, open);
            }
        }

        private void Term(Parser p, List<Instance> into, List<string> open)
        {
            if (p.Accept("("))
            {
                Composition(p, into, open);
                p.Expect(")");
            }
            else if (p.Accept("|||") || p.Accept("||"))
            {
                // The indexed form ||| i:{lo..hi}@term repeats the body once per value, rewinding
                // to the body each time with i bound in the parser's values.
                string index = p.Ident();
                p.Expect(":");
                p.Expect("{");
                int low = p.IntValue();
                p.Expect("..");
                int high = p.IntValue();
                p.Expect("}");
                p.Expect("@");
                int body = p.Position;
                // The loop runs at least once so the parser always moves past the body; with hi
                // below lo, one pass with i = lo goes into a discarded list. {1..3} adds three
                // bodies, {3..1} adds none.
                for (int i = low; i <= Math.Max(high, low); i++)
                {
                    p.Position = body;
                    p.Values[index] = new IntConstant(i);
                    Term(p, i <= high ? into : new List<Instance>(), open);
                }
                // The index is unbound after the loop, so it is visible only inside the body.
                p.Values.Remove(index);
            }
            else
            {
                Token at = p.Peek;
                string name = p.Ident();
                List<ExpressionValue> args = new List<ExpressionValue>();
                // "P" and "P()" both give no arguments; arguments are constants evaluated now, so
                // an index in scope contributes its current value.
                if (p.Accept("(") && !p.Accept(")"))
                {
                    do
                    {
                        args.Add(p.Constant());
                    }
                    while (p.Accept(","));
                    p.Expect(")");
                }
                Expand(name, args.ToArray(), p, at, into, open);
            }
        }

        /// <summary>
        /// Per-location clock bounds: the constants a clock meets in the location's invariant and
        /// outgoing guards, and in any location reachable without resetting it.
        /// </summary>
        private static void SetLocalBounds(TimedAutomata network)
        {
            DBMInfo info = network.dbmInfo;
            Dictionary<State, int[][]> bounds = new Dictionary<State, int[][]>();
            foreach (TimedAutomaton automaton in network.ListOfAutomata)
            {
                foreach (State state in automaton.States)
                {
                    // Three rows per location, indexed by clock ID: row 0 is the largest constant
                    // in any constraint, row 1 the largest lower bound (operator neither < nor
                    // <=), row 2 the largest upper bound (neither > nor >=). x > 3 raises rows 0
                    // and 1 to 3; x <= 5 raises rows 0 and 2 to 5.
                    int[][] b = { new int[info.dim], new int[info.dim], new int[info.dim] };
                    List<ClockConstraint> constraints = new List<ClockConstraint>(state.Invariants);
                    state.OutgoingTransitions.ForEach(t => constraints.AddRange(t.ClockGuardCondition));
                    foreach (ClockConstraint c in constraints)
                    {
                        b[0][c.ClockID] = Math.Max(b[0][c.ClockID], c.IntValue);
                        if (c.Operator != Common.Classes.DataStructure.TimerOperationType.LessThan && c.Operator != Common.Classes.DataStructure.TimerOperationType.LessThanOrEqualTo)
                        {
                            b[1][c.ClockID] = Math.Max(b[1][c.ClockID], c.IntValue);
                        }
                        if (c.Operator != Common.Classes.DataStructure.TimerOperationType.GreaterThan && c.Operator != Common.Classes.DataStructure.TimerOperationType.GreaterThanOrEqualTo)
                        {
                            b[2][c.ClockID] = Math.Max(b[2][c.ClockID], c.IntValue);
                        }
                    }
                    bounds[state] = b;
                }
            }
            // Fixpoint: each location takes a successor's bound for every clock its transition
            // does not reset. A --x>3--> B with B's invariant x<=5 gives A an upper bound of 5 for
            // x, unless the transition resets x. Values only grow and never exceed the largest
            // constant, so the loop ends.
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (KeyValuePair<State, int[][]> entry in bounds)
                {
                    foreach (Transition t in entry.Key.OutgoingTransitions)
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            // Clock 0 is skipped; real clocks are numbered from 1.
                            for (short clock = 1; clock < info.dim; clock++)
                            {
                                int next = bounds[t.ToState][k][clock];
                                if (next > entry.Value[k][clock] && Array.IndexOf(t.ResetClockIDs, clock) < 0)
                                {
                                    entry.Value[k][clock] = next;
                                    changed = true;
                                }
                            }
                        }
                    }
                }
            }
            foreach (KeyValuePair<State, int[][]> entry in bounds)
            {
                // Results are stored by location ID in the network's DBM info.
                info.LocalMaxValues[entry.Key.ID] = entry.Value[0];
                info.LocalLowerValues[entry.Key.ID] = entry.Value[1];
                info.LocalUpperValues[entry.Key.ID] = entry.Value[2];
            }
        }

        public override ConfigurationBase SimulationInitialization(string startingProcess)
        {
            // The whole string must be one term, e.g. "P(1)" or a definition name; trailing text
            // is rejected by ExpectEnd.
            Parser p = new Parser(Parser.Tokenize(startingProcess), "the process name", this);
            TimedAutomata network = BuildNetwork(p);
            p.ExpectEnd();
            return TAAssertion.Initialize(network, SpecValuation);
        }

        public override string GetSpecification()
        {
            // Rebuilt from the parsed data, not the source text: integer constants, variables with
            // current values, channels with a size only when above 0, other defines, process and
            // definition names, then assertion texts.
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, Expression> pair in GlobalConstantDatabase)
            {
                sb.AppendLine("#define " + pair.Key + " " + pair.Value + ";");
            }
            foreach (string var in varNames)
            {
                sb.AppendLine("var " + var + " = " + SpecValuation.Variables[var] + ";");
            }
            foreach (KeyValuePair<string, int> channel in Channels)
            {
                sb.AppendLine("channel " + channel.Key + (channel.Value > 0 ? "[" + channel.Value + "]" : "") + ";");
            }
            foreach (KeyValuePair<string, Expression> pair in DeclarationDatabase)
            {
                sb.AppendLine("#define " + pair.Key + " " + pair.Value + ";");
            }
            foreach (string name in GetAllProcessNames())
            {
                // Definitions are listed first, as GetAllProcessNames returns them.
                sb.AppendLine((definitions.ContainsKey(name) ? "definition " : "process ") + name);
            }
            foreach (string assertion in AssertionDatabase.Keys)
            {
                sb.AppendLine("#assert " + assertion + ";");
            }
            return sb.ToString();
        }

        /// <summary>The definitions, then the processes without parameters.</summary>
        public override List<string> GetProcessNames()
        {
            // Only these names can become a network without arguments; parameterized processes
            // need arguments and are left out.
            List<string> names = new List<string>(definitions.Keys);
            foreach (ProcessDef process in processes.Values)
            {
                if (process.Parameters.Count == 0)
                {
                    names.Add(process.Name);
                }
            }
            return names;
        }

        public override List<string> GetAllProcessNames()
        {
            List<string> names = new List<string>(definitions.Keys);
            names.AddRange(processes.Keys);
            return names;
        }

        public override List<string> GetGlobalVarNames()
        {
            return new List<string>(varNames);
        }

        public override List<string> GetChannelNames()
        {
            return new List<string>(Channels.Keys);
        }

        public override string[] GetParameterNames(string process)
        {
            ProcessDef def;
            // An unknown name or a definition gives an empty array.
            return processes.TryGetValue(process, out def) ? def.Parameters.ToArray() : new string[0];
        }

        public override void LockSpecificationData()
        {
        }
    }
}
