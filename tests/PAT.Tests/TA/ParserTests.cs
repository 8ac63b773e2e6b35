/*
 * Parses models from several sources and checks the networks, declarations, valuations, channels,
 * clock bounds, assertion classes and parse error messages. The sources are example generators,
 * facade templates, hand-built XML and textual declarations. Dump renders an automaton as text, so
 * whole networks can be compared as strings. Process, St, Link and Model assemble the XML process
 * form, which lets one test compare it against the equivalent textual process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.Ultility;
using PAT.TA;
using PAT.TA.LTS;
using PAT.TA.Ultility.Examples;
using Xunit;

namespace PAT.Tests.TA
{
    public class ParserTests
    {
        static TimedAutomata Net(Specification spec, string name)
        {
            return ((TAConfiguration)spec.SimulationInitialization(name)).Automata;
        }

        // States (ID, initial, invariants) and transitions (event kind, guards, program, resets).
        static string Dump(TimedAutomaton ta)
        {
            // Each constraint prints as clock ID, operator name and value, joined by &; for
            // example, clock 3 with <= 11 gives "3LessThanOrEqualTo11".
            Func<ClockConstraint[], string> cc = cs => string.Join("&", cs.Select(c => c.ClockID + "" + c.Operator + c.IntValue));
            // Each state prints as its ID, then * if initial and u if urgent, then its invariants
            // in brackets. After " | ", each transition prints as from>to:, its event type name,
            // the transition's own text, and & with its clock guards.
            return string.Join(" ", ta.States.Select(s => s.ID + (s.IsInitial ? "*" : "") + (s.IsUrgent ? "u" : "") + "[" + cc(s.Invariants) + "]"))
                + " | " + string.Join(" ", ta.Transitions.Select(t => t.FromState.Name + ">" + t.ToState.Name + ":" + t.Event.GetType().Name + " " + t + "&" + cc(t.ClockGuardCondition)));
        }

        static string Process(string name, string parameter, string states, string links)
        {
            // In the twin test the Parameter attribute carries "i$c,d", matching the text header
            // P(i)$(c, d).
            return "<Process Name=\"" + name + "\" Parameter=\"" + parameter + "\"><States>" + states + "</States><Links>" + links + "</Links></Process>";
        }

        static string St(string name, bool init = false, string inv = "")
        {
            // Init prints through bool.ToString as True or False, and the urgent and committed
            // flags are always False here.
            return "<State Name=\"" + name + "\" Init=\"" + init + "\" Invariant=\"" + inv + "\" IsUrgent=\"False\" IsCommitted=\"False\" />";
        }

        static string Link(string from, string to, string evt = "", string clockGuard = "", string guard = "", string program = "", string reset = "")
        {
            // Select stays empty and every field is inserted raw, so callers escape <, > and &
            // themselves, as with &lt; below.
            return "<Link><From>" + from + "</From><To>" + to + "</To><Select></Select><Event>" + evt + "</Event><ClockGuard>" + clockGuard
                + "</ClockGuard><Guard>" + guard + "</Guard><Program>" + program + "</Program><ClockReset>" + reset + "</ClockReset></Link>";
        }

        static string Model(string declaration, string processes, string root = "TA")
        {
            // The root name is a parameter so that a wrong root element can be tested.
            return "<" + root + "><Declaration>" + declaration + "</Declaration><Processes>" + processes + "</Processes></" + root + ">";
        }

        [Fact]
        public void ExamplesParseIntoTheirNetworks()
        {
            Specification two = new Specification(ExamplesForBDD.TwoStates(3, 9, 12), "", "");
            // TwoStates(3, 9, 12) gives three automata with clocks keyed "1" to "3".
            TimedAutomata system = Net(two, "System");
            Assert.Equal(3, system.ListOfAutomata.Count);
            Assert.Equal(new[] { "1", "2", "3" }, system.ClockMapping.Keys);
            // The third automaton uses clock 3: both states carry the invariant <= 11, and both τ
            // transitions need >= 9 and reset clock 3.
            Assert.Equal("P()#2.State 2[3LessThanOrEqualTo11] P()#2.State 1*[3LessThanOrEqualTo11] | State 2>State 1:Event τ<3GreaterThanOrEqualTo9>/3&3GreaterThanOrEqualTo9 State 1>State 2:Event τ<3GreaterThanOrEqualTo9>/3&3GreaterThanOrEqualTo9",
                Dump(system.ListOfAutomata[2]));
            Assert.Equal("false", two.DeclarationDatabase["goal"].ToString());

            Specification viking = new Specification(ExamplesForBDD.Viking(2, 5), "", "");
            // The two Viking instances share a name and are told apart only by position.
            Assert.Equal(new[] { "Torch", "Viking", "Viking" }, Net(viking, "System").ListOfAutomata.Select(a => a.Name));
            Assert.Equal("true", viking.SpecValuation.Variables["L"].ToString());
            // The take output is guarded by the shared boolean L.
            Assert.Contains("Unsafe>State 2:ChannelOutputEvent take[L]/2&", Dump(Net(viking, "System").ListOfAutomata[2]));

            Specification rail = new Specification(ExamplesForBDD.Railways(2), "", "");
            TimedAutomata railways = Net(rail, "System()");
            // Instances print with their arguments, so the two trains appear as Train(0) and
            // Train(1).
            Assert.Equal("Gate(), Train(0), Train(1)", string.Join(", ", railways.ListOfAutomata.Select(a => a.Name + "(" + Ultility.PPStringList(a.Args) + ")")));
            string train1 = Dump(railways.ListOfAutomata[2]);
            Assert.Contains("Train(1).Appr[3LessThanOrEqualTo80]", train1);
            Assert.Contains("Appr>Stop:ChannelInputEvent stop[1]<3LessThanOrEqualTo40>&3LessThanOrEqualTo40", train1);
            // Gate's leave takes the train's index, is guarded on the queue head, shifts the queue
            // and lowers count by one.
            Assert.Contains("Occ>Free:ChannelInputEvent leave[1][queue[0] == 1]{queue[0] = queue[1]; count = count - 1}&", Dump(railways.ListOfAutomata[0]));
            Assert.Equal("[0,0]", rail.SpecValuation.Variables["queue"].ToString());
            // VariableRanges holds the declared range of count as its lower and upper bound.
            Assert.Equal(new[] { 0, 2 }, rail.SpecValuation.VariableRanges["count"]);
            Assert.Equal(new[] { "appr", "go", "leave", "stop" }, rail.GetChannelNames());
            // Local bounds: Safe resets c on its only way out, Appr meets 80 (invariant) and 40.
            Assert.Equal(0, railways.dbmInfo.LocalMaxValues["Train(1).Safe"][3]);
            // The arrays are indexed by clock ID, with 0 as the reference clock, so only the
            // train's clock 3 has a bound at Appr.
            Assert.Equal(new[] { 0, 0, 0, 80 }, railways.dbmInfo.LocalMaxValues["Train(1).Appr"]);
            Assert.Equal(40, railways.dbmInfo.LocalLowerValues["Train(1).Appr"][3]);
            // The global maximum for clock 3 matches Appr's invariant bound of 80.
            Assert.Equal(80, railways.dbmInfo.ClockMaxValues[3]);
        }

        [Fact]
        public void TemplatesParse()
        {
            ModuleFacade facade = new ModuleFacade();
            // Each template is parsed as a full model, and the keys of AssertionDatabase are the
            // assertion texts.
            Specification deadlock = new Specification(facade.GetTemplateModel("Deadlock Checking"), "", "");
            Assert.Equal(new[] { "System() deadlockfree:TAAssertionDeadLock" }, deadlock.AssertionDatabase.Select(a => a.Key + ":" + a.Value.GetType().Name));
            Assert.Equal("P().State 1*[] P().State 2[] | State 1>State 2:Event a&", Dump(Net(deadlock, "System").ListOfAutomata[0]));
            Specification ltl = new Specification(facade.GetTemplateModel("LTL Checking"), "", "");
            Assert.Equal("System() |= []<>b", ltl.AssertionDatabase.Values.Single().ToString());

            Specification reach = new Specification(facade.GetTemplateModel("Reachability Checking"), "", "");
            Assert.Equal("x == 10", reach.DeclarationDatabase["goal"].ToString());
            Assert.Equal(new[] { "System", "P", "Q" }, reach.GetProcessNames());
            Assert.Equal("System() reaches goal", reach.AssertionDatabase.Values.Single().ToString());
            TimedAutomata system = Net(reach, "System");
            // Splitting on '|' keeps the transition half of Q's dump, where b increments x with no
            // clock guard.
            Assert.Equal("State 1>State 1:Event b{x = x + 1}&", Dump(system.ListOfAutomata[1]).Split('|')[1].Trim());
            // The template declares no clocks, so ClockMapping stays empty.
            Assert.Empty(system.ClockMapping);

            // The Refinement Checking template parses with no assertion and a single process, P1.
            Specification empty = new Specification(facade.GetTemplateModel("Refinement Checking"), "", "");
            Assert.Empty(empty.AssertionDatabase);
            Assert.Equal(new[] { "P1" }, empty.GetProcessNames());
        }

        [Fact]
        public void TextualProcessEqualsItsXmlTwin()
        {
            // Declares the constant K, the bounded variable x, the array a and the channel array
            // ch. It prefixes both the XML and the text version.
            const string head = "#define K 2; var x:{0..3} = 1; var a[2]; channel ch[2];\n";
            // The guard, clock guard and invariant texts are already escaped, because Model places
            // them inside the XML unchanged.
            string xml = Process("P", "i$c,d", St("s0", true, "c &lt;= 5 &amp;&amp; d &lt; K") + St("s1"),
                Link("s0", "s1", "ch[i]!", "K &lt;= c &amp;&amp; d == 1", "x != i", "var t = x; a[i] = t; x++;", "c, d") + Link("s1", "s0", "go"));
            string text = "process P(i)$(c, d) {\n state s0 init inv(c &lt;= 5 &amp;&amp; d &lt; K);\n state s1;\n"
                + " trans s0 -> s1 { event ch[i]!; clockguard K &lt;= c &amp;&amp; d == 1; guard x != i; program { var t = x; a[i] = t; x++; } reset c, d; }\n trans s1 -> s0 { event go; }\n}\n";
            Specification fromXml = new Specification(Model(head + "S = P(1) || P(0);", xml), "", "");
            // The text version puts the composition in parentheses, and both forms must give the
            // same network.
            Specification fromText = new Specification(Model(head + text + "S = (P(1) || P(0));", ""), "", "");
            TimedAutomata a = Net(fromXml, "S"), b = Net(fromText, "S");
            Assert.Equal(a.ListOfAutomata.Select(Dump), b.ListOfAutomata.Select(Dump));
            // In the parsed form K is replaced by 2 and i by 1, the clocks c and d become IDs 1
            // and 2, and x++ prints as x = x + 1.
            Assert.Equal("P(1).s0*[1LessThanOrEqualTo5&2LessThan2] P(1).s1[] | s0>s1:ChannelOutputEvent ch[1][x != 1]<1GreaterThanOrEqualTo2><2Equals1>/1,2{var t = x; a[1] = t; x = x + 1}&1GreaterThanOrEqualTo2&2Equals1 s1>s0:Event go&",
                Dump(b.ListOfAutomata[0]));
            // The program declares var t, so the transition is marked as having a local variable.
            Assert.True(b.ListOfAutomata[0].Transitions[0].HasLocalVar);
            Assert.Equal(new[] { "i" }, fromText.GetParameterNames("P"));
        }

        [Fact]
        public void EachAssertionFormCreatesItsClass()
        {
            string p = Process("P", "$c", St("A", true) + St("B"), Link("A", "B", "a", reset: "c"));
            // Replace inserts a Property_Automata section before the closing root tag, holding
            // Prop with clock d and one initial state.
            string model = Model("var x;\n#define goal x == 1;\nS = P() ||| P();\n#assert S() deadlockfree;\n#assert S reaches goal;\n#assert S |= []&lt;&gt;a;\n"
                + "#assert P() refines S;\n#assert S deterministic;", p).Replace("</TA>", "<Property_Automata>" + Process("Prop", "$d", St("E", true), "") + "</Property_Automata></TA>");
            Specification spec = new Specification(model, "", "");
            // Each assertion form maps to its own class, and the keys keep the text as written,
            // with or without parentheses.
            Assert.Equal(new[] { "S() deadlockfree:TAAssertionDeadLock", "S reaches goal:TAAssertionReachability", "S |= []<>a:TAAssertionLTL",
                "P() refines S:TAAssertionRefinement", "S deterministic:TAAssertionDeterminism" },
                spec.AssertionDatabase.Select(a => a.Key + ":" + a.Value.GetType().Name));
            // Prop's clock d receives ID 3.
            Assert.Equal(new short[] { 3 }, spec.PropertyDefinitionDatabase["Prop"].ClockIDs);
            // Parsing also sets the initial step of the deadlock assertion.
            Assert.NotNull(spec.AssertionDatabase["S() deadlockfree"].InitialStep);
        }

        [Fact]
        public void FaultsAreNamed()
        {
            // Each pair holds a model and a text that its ParsingException message must contain.
            // Positions are 1-based line and column within the declaration or within the named
            // field of a link. For example, in "System = P() ||| R();" the unknown R starts at
            // column 18.
            var cases = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("<TA><Declaration>", "Malformed XML"),
                new KeyValuePair<string, string>("<Model />", "root element must be <TA> or <LTS>, not <Model>"),
                new KeyValuePair<string, string>(Model("System = P() ||| R();", Process("P", "", St("A", true), "")), "Unknown process 'R' at line 1, column 18 of the declaration"),
                new KeyValuePair<string, string>(Model("#assert Q deadlockfree;", ""), "Unknown process 'Q' at line 1, column 9 of the declaration"),
                new KeyValuePair<string, string>(Model("", Process("P", "$c", St("A", true), Link("A", "A", reset: "c, e"))), "Unknown clock 'e' at line 1, column 4 of the ClockReset of link A -> A of process P"),
                new KeyValuePair<string, string>(Model("", Process("P", "$c", St("A", true), Link("A", "A", "", "d &gt;= 1"))), "Unknown clock 'd' at line 1, column 1 of the ClockGuard"),
                new KeyValuePair<string, string>(Model("", Process("P", "", St("A", true), Link("A", "A", "ch!"))), "Unknown channel 'ch' at line 1, column 1 of the Event of link A -> A of process P"),
                new KeyValuePair<string, string>(Model("", Process("P", "", St("A", true), Link("A", "A", guard: "y &gt; 1"))), "Unknown variable or constant 'y' at line 1, column 1 of the Guard"),
                new KeyValuePair<string, string>(Model("var x = N;", ""), "Unknown variable or constant 'N' at line 1, column 9 of the declaration"),
                new KeyValuePair<string, string>(Model("var x;", Process("P", "$c", St("A", true), Link("A", "A", guard: "c &gt; 1"))), "Clock c is used outside a clock guard"),
                new KeyValuePair<string, string>(Model("var x;", Process("P", "$c", St("A", true), Link("A", "A", "", "c &gt; x"))), "'c > x' is not a clock compared with a constant"),
                new KeyValuePair<string, string>(Model("var x;", Process("P", "", St("A", true), Link("A", "A", program: "x = ;"))), "A name expected, not ';' at line 1, column 5 of the Program"),
                new KeyValuePair<string, string>(Model("var x = 1\nvar y;", ""), "';' expected, not 'var' at line 2, column 1 of the declaration"),
                new KeyValuePair<string, string>(Model("", Process("P", "", St("A"), "")), "Process P has no initial state"),
                new KeyValuePair<string, string>(Model("", Process("P", "", St("A", true), Link("A", "B"))), "Unknown state B in the link A -> B of process P"),
                new KeyValuePair<string, string>(Model("#assert P reaches goal;", Process("P", "", St("A", true), "")), "Unknown condition 'goal' at line 1, column 9"),
                new KeyValuePair<string, string>(Model("#assert P() satisfies Prop;", Process("P", "", St("A", true), "")), "Unknown property automaton 'Prop'"),
                new KeyValuePair<string, string>(Model("#assert P() is fine;", Process("P", "", St("A", true), "")), "An assertion (deadlockfree, reaches, |=, refines, deterministic, satisfies) expected at line 1, column 13"),
                new KeyValuePair<string, string>(Model("S = P(1);", Process("P", "", St("A", true), "")), "Process P takes 0 argument(s), not 1 at line 1, column 5 of the declaration"),
            };
            foreach (KeyValuePair<string, string> c in cases)
            {
                ParsingException e = Assert.Throws<ParsingException>(() => new Specification(c.Key, "", ""));
                // The actual message is passed as the failure text, so a mismatch shows what the
                // parser reported.
                Assert.True(e.Message.Contains(c.Value), e.Message);
            }
        }
    }
}
