/*
 * Turns an LTL formula string into a Büchi automaton and steps it along a model's run. The
 * constructor tokenizes and parses the text into a raw tree, rewrites that into negation normal
 * form with shared subformulas, expands it into tableau nodes, and then numbers the states as a
 * node id plus an acceptance counter. While DeclarationDatabase is empty, every atom is matched
 * against the step's event; Initialize fills it from the model's declarations. A caller starts
 * from InitialStates, feeds each step to MakeOneMove and asks IsAccepting of the states reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.BA
{
    /// <summary>
    /// The Büchi automaton accepting the runs of an LTL formula: a tableau of the formula in
    /// negation normal form gives a generalised automaton, which one counter per until-formula
    /// degeneralises. A state's literals are checked on the step that enters it. An atom holds on
    /// a step when it names a declaration that the step's valuation satisfies, or else when it
    /// equals the step's event.
    /// </summary>
    public class BuchiAutomata
    {
        /// <summary>
        /// The single start state carries no literals; its successors are the tableau nodes whose
        /// Incoming holds -1, each at counter 0.
        /// </summary>
        public List<string> InitialStates = new List<string> { "init" };
        /// <summary>
        /// Maps an atom name to the declaration that decides it; an atom without an entry is
        /// compared with the step's event.
        /// </summary>
        public Dictionary<string, Expression> DeclarationDatabase = new Dictionary<string, Expression>();

        /// <summary>
        /// Maps a state name to the names of its successors; besides "init", a name is the node id
        /// and the counter joined by '_', e.g. "3_1".
        /// </summary>
        private readonly Dictionary<string, List<string>> transitions = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps a state name to the literals (Op "p" or "!") that a step must satisfy to enter that
        /// state.
        /// </summary>
        private readonly Dictionary<string, List<Formula>> labels = new Dictionary<string, List<Formula>>();
        /// <summary>
        /// Holds the states with counter 0 whose node lies in the first acceptance set.
        /// </summary>
        private readonly HashSet<string> accepting = new HashSet<string>();
        /// <summary>
        /// Holds every atom name met by the parser; Initialize uses it to filter declarations.
        /// </summary>
        private readonly HashSet<string> atoms = new HashSet<string>();
        /// <summary>
        /// Hash-consing table with one Formula per Key, so equal subformulas are the same object
        /// and the Node sets, which compare by reference, in effect compare by structure.
        /// </summary>
        private readonly Dictionary<string, Formula> formulas = new Dictionary<string, Formula>();
        /// <summary>
        /// Holds the registered tableau nodes; a node's Id is its index in this list.
        /// </summary>
        private readonly List<Node> nodes = new List<Node>();
        /// <summary>
        /// The token list and cursor used by the parser; they are used only while the constructor
        /// runs.
        /// </summary>
        private List<string> tokens;
        private int pos;

        public BuchiAutomata(string formula)
        {
            tokens = Tokenize(formula);
            pos = 0;
            Formula raw = ParseImplication();
            // Tokens left after a complete parse, e.g. the 'q' of "p q", mean that the text is not
            // one formula.
            if (pos != tokens.Count)
            {
                throw new FormatException("Unexpected '" + tokens[pos] + "' in LTL formula " + formula);
            }
            // Only the normal form reaches the tableau; the raw tree is not kept.
            Build(Nnf(raw, false));
        }

        /// <summary>Keeps the declarations that the formula's atoms name.</summary>
        public void Initialize(Dictionary<string, Expression> declarations)
        {
            // A new dictionary is built, so entries from an earlier call are dropped and the
            // caller's dictionary is only read.
            DeclarationDatabase = new Dictionary<string, Expression>();
            foreach (KeyValuePair<string, Expression> pair in declarations)
            {
                if (atoms.Contains(pair.Key))
                {
                    DeclarationDatabase.Add(pair.Key, pair.Value);
                }
            }
        }

        public bool IsAccepting(string state)
        {
            return accepting.Contains(state);
        }

        public List<string> MakeOneMove(string baState, ConfigurationBase step)
        {
            List<string> result = new List<string>();
            // A name that is not a state here makes the dictionary indexer throw
            // KeyNotFoundException.
            foreach (string next in transitions[baState])
            {
                // A successor is entered only if each positive literal holds and each negated one
                // fails on this step; a successor without literals accepts any step.
                if (labels[next].All(l => Holds(l.Name, step) == (l.Op == "p")))
                {
                    result.Add(next);
                }
            }
            return result;
        }

        private bool Holds(string atom, ConfigurationBase step)
        {
            Expression condition;
            // A declared atom is judged by the step's ImplyCondition; an undeclared one must equal
            // the event name exactly.
            return DeclarationDatabase.TryGetValue(atom, out condition) ? step.ImplyCondition(condition) : step.Event == atom;
        }

        /// <summary>
        /// Op is the operator, or "p" for an atom; Name is set for atoms and literals; Key is set
        /// only on formulas built by Make.
        /// </summary>
        private class Formula
        {
            public string Op, Name, Key;
            public Formula L, R;
        }

        /// <summary>
        /// New holds formulas still to process, Old those already taken on this node, and Next
        /// those the successor must satisfy; Incoming lists predecessor ids, and -1 marks an
        /// initial node.
        /// </summary>
        private class Node
        {
            public int Id;
            public HashSet<int> Incoming = new HashSet<int>();
            public HashSet<Formula> New = new HashSet<Formula>(), Old = new HashSet<Formula>(), Next = new HashSet<Formula>();

            public Node Copy()
            {
                // Id is not copied; the copy gets its own Id when Expand registers it.
                return new Node { Incoming = new HashSet<int>(Incoming), New = new HashSet<Formula>(New), Old = new HashSet<Formula>(Old), Next = new HashSet<Formula>(Next) };
            }
        }

        /// <summary>
        /// A word is a run of letters, digits, '_' and '.', with any "[...]" taken whole, so
        /// "a.b[i+1]" is one token; U, R, X, true and false are words too, so "pUq" is a single
        /// atom and these operators need spaces or parentheses around them.
        /// </summary>
        private static List<string> Tokenize(string text)
        {
            List<string> result = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                int start = i;
                if (char.IsLetterOrDigit(c) || c == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.' || text[i] == '['))
                    {
                        if (text[i] == '[')
                        {
                            // Jumps to the closing bracket, so an index may contain spaces and
                            // operators; the i++ below steps past it.
                            i = text.IndexOf(']', i);
                            if (i < 0)
                            {
                                throw new FormatException("Missing ']' in LTL formula " + text);
                            }
                        }
                        i++;
                    }
                    result.Add(text.Substring(start, i - start));
                    continue;
                }
                // Two-character operators are tried first; a lone '[', '<', '&', '|' or '-' is
                // rejected.
                string two = i + 1 < text.Length ? text.Substring(i, 2) : "";
                if (two == "[]" || two == "<>" || two == "&&" || two == "||" || two == "->")
                {
                    result.Add(two);
                    i += 2;
                }
                else if (c == '!' || c == '(' || c == ')')
                {
                    result.Add(c.ToString());
                    i++;
                }
                else
                {
                    throw new FormatException("Unexpected '" + c + "' in LTL formula " + text);
                }
            }
            return result;
        }

        private string Peek()
        {
            return pos < tokens.Count ? tokens[pos] : null;
        }

        private Formula Raw(string op, Formula l, Formula r)
        {
            return new Formula { Op = op, L = l, R = r };
        }

        /// <summary>
        /// Lowest precedence and right-associative: "a -&gt; b -&gt; c" is a -&gt; (b -&gt; c).
        /// </summary>
        private Formula ParseImplication()
        {
            Formula left = ParseBinary(0);
            if (Peek() == "->")
            {
                pos++;
                return Raw("->", left, ParseImplication());
            }
            return left;
        }

        /// <summary>
        /// The index is the precedence level: || binds looser than &amp;&amp;, and both are
        /// left-associative, so "a || b &amp;&amp; c" is a || (b &amp;&amp; c).
        /// </summary>
        private static readonly string[] BinaryOperators = { "||", "&&" };

        private Formula ParseBinary(int level)
        {
            Formula left = level < BinaryOperators.Length ? ParseBinary(level + 1) : ParseUntil();
            while (level < BinaryOperators.Length && Peek() == BinaryOperators[level])
            {
                pos++;
                left = Raw(BinaryOperators[level], left, ParseBinary(level + 1));
            }
            return left;
        }

        /// <summary>
        /// U and R bind tighter than &amp;&amp; and associate to the right: "a U b U c" is a U (b U
        /// c).
        /// </summary>
        private Formula ParseUntil()
        {
            Formula left = ParseUnary();
            if (Peek() == "U" || Peek() == "R")
            {
                return Raw(tokens[pos++], left, ParseUntil());
            }
            return left;
        }

        /// <summary>
        /// A prefix operator takes only a unary operand, so "[] p -&gt; q" is ([] p) -&gt; q and "!
        /// p U q" is (! p) U q.
        /// </summary>
        private Formula ParseUnary()
        {
            string token = Peek();
            if (token == null)
            {
                throw new FormatException("Unexpected end of LTL formula");
            }
            pos++;
            switch (token)
            {
                case "!":
                case "[]":
                case "<>":
                case "X":
                    return Raw(token, ParseUnary(), null);
                case "(":
                    Formula inner = ParseImplication();
                    if (Peek() != ")")
                    {
                        throw new FormatException("Missing ')' in LTL formula");
                    }
                    pos++;
                    return inner;
                case "true":
                case "false":
                    return Raw(token, null, null);
            }
            // U and R cannot be atoms; X, true and false never reach here because the cases above
            // take them.
            if (token == ")" || token == "U" || token == "R" || !(char.IsLetterOrDigit(token[0]) || token[0] == '_'))
            {
                throw new FormatException("Unexpected '" + token + "' in LTL formula");
            }
            atoms.Add(token);
            return new Formula { Op = "p", Name = token };
        }

        private Formula Make(string op, Formula l, Formula r, string name)
        {
            // Keys follow structure: atom "p", literal "!p", a constant by its name, "X(p)", and
            // binary "(p U q)"; a "!" key comes only from literals, because Nnf pushes negation
            // down to the atoms.
            string key = op == "p" ? name : op == "!" ? "!" + name : l == null ? op : op == "X" ? "X(" + l.Key + ")" : "(" + l.Key + " " + op + " " + r.Key + ")";
            Formula f;
            if (!formulas.TryGetValue(key, out f))
            {
                f = new Formula { Op = op, Name = name, Key = key, L = l, R = r };
                formulas.Add(key, f);
            }
            return f;
        }

        /// <summary>The negation normal form of f (of !f when neg), over literals, true, false, &amp;&amp;, ||, X, U and R.</summary>
        private Formula Nnf(Formula f, bool neg)
        {
            switch (f.Op)
            {
                case "p":
                    return Make(neg ? "!" : "p", null, null, f.Name);
                case "true":
                case "false":
                    return Make((f.Op == "true") != neg ? "true" : "false", null, null, null);
                case "!":
                    return Nnf(f.L, !neg);
                case "&&":
                    return Make(neg ? "||" : "&&", Nnf(f.L, neg), Nnf(f.R, neg), null);
                case "||":
                    return Make(neg ? "&&" : "||", Nnf(f.L, neg), Nnf(f.R, neg), null);
                case "->":
                    // a -> b becomes !a || b, and its negation becomes a && !b.
                    return Make(neg ? "&&" : "||", Nnf(f.L, !neg), Nnf(f.R, neg), null);
                case "X":
                    // Negation moves inside X: !X f becomes X !f.
                    return Make("X", Nnf(f.L, neg), null, null);
                case "U":
                    return Make(neg ? "R" : "U", Nnf(f.L, neg), Nnf(f.R, neg), null);
                case "R":
                    return Make(neg ? "U" : "R", Nnf(f.L, neg), Nnf(f.R, neg), null);
                case "[]":
                    // [] f becomes false R f; negated, it becomes true U !f.
                    return Make(neg ? "U" : "R", Make(neg ? "true" : "false", null, null, null), Nnf(f.L, neg), null);
                default:
                    // Only <> is left here: <> f becomes true U f, and negated it becomes false R
                    // !f.
                    return Make(neg ? "R" : "U", Make(neg ? "false" : "true", null, null, null), Nnf(f.L, neg), null);
            }
        }

        private static void Add(Node n, Formula f)
        {
            // A formula already processed on this node is not queued again.
            if (!n.Old.Contains(f))
            {
                n.New.Add(f);
            }
        }

        private void Expand(Node n)
        {
            // A fully processed node is merged into an existing node with the same Old and Next by
            // joining predecessors; otherwise it is registered and a successor is expanded that
            // must satisfy its Next.
            if (n.New.Count == 0)
            {
                Node same = nodes.Find(m => m.Old.SetEquals(n.Old) && m.Next.SetEquals(n.Next));
                if (same != null)
                {
                    same.Incoming.UnionWith(n.Incoming);
                    return;
                }
                n.Id = nodes.Count;
                nodes.Add(n);
                Node next = new Node { New = new HashSet<Formula>(n.Next) };
                next.Incoming.Add(n.Id);
                Expand(next);
                return;
            }
            Formula f = n.New.First();
            n.New.Remove(f);
            n.Old.Add(f);
            Formula opposite;
            switch (f.Op)
            {
                // A false obligation cannot be met, so the node is dropped without being
                // registered.
                case "false":
                    return;
                case "p":
                case "!":
                    // A literal whose complement is already in Old makes the node contradictory,
                    // so the node is dropped; for "p" the complement key is "!p", and for "!p" it
                    // is the atom's Name. A true formula falls through and is simply kept in Old.
                    if (formulas.TryGetValue(f.Op == "p" ? "!" + f.Name : f.Name, out opposite) && n.Old.Contains(opposite))
                    {
                        return;
                    }
                    break;
                case "&&":
                    Add(n, f.L);
                    Add(n, f.R);
                    break;
                case "X":
                    // The operand becomes an obligation of the successor node.
                    n.Next.Add(f.L);
                    break;
                // Splits in two. For a || b, n takes a and the copy takes b. For a U b, n takes a
                // and carries the until to the next step, while the copy takes b. For a R b, n
                // takes b and carries the release to the next step, while the copy takes both a
                // and b.
                case "||":
                case "U":
                case "R":
                    // The copy is taken after f entered Old, so both branches record f as
                    // processed.
                    Node other = n.Copy();
                    Add(n, f.Op == "R" ? f.R : f.L);
                    if (f.Op != "||")
                    {
                        n.Next.Add(f);
                    }
                    Add(other, f.R);
                    if (f.Op == "R")
                    {
                        Add(other, f.L);
                    }
                    Expand(other);
                    break;
            }
            // Continues on the same node until New is empty.
            Expand(n);
        }

        private void Build(Formula formula)
        {
            Node first = new Node();
            first.Incoming.Add(-1);
            first.New.Add(formula);
            Expand(first);

            // Each distinct until subformula defines one acceptance set; with none, k is 1 and
            // every node is in the only set.
            List<Formula> untils = formulas.Values.Where(f => f.Op == "U").ToList();
            int k = Math.Max(1, untils.Count);
            // A node is in set i unless it promises untils[i] without meeting its right side, e.g.
            // it holds p U q in Old but not q.
            Func<Node, int, bool> inSet = (n, i) => untils.Count == 0 || !n.Old.Contains(untils[i]) || n.Old.Contains(untils[i].R);

            Queue<KeyValuePair<int, int>> todo = new Queue<KeyValuePair<int, int>>();
            transitions.Add("init", new List<string>());
            labels.Add("init", new List<Formula>());
            foreach (Node m in nodes.Where(m => m.Incoming.Contains(-1)))
            {
                transitions["init"].Add(Visit(m, 0, todo));
            }
            while (todo.Count > 0)
            {
                KeyValuePair<int, int> state = todo.Dequeue();
                Node n = nodes[state.Key];
                string name = n.Id + "_" + state.Value;
                // The counter moves from i to (i+1) mod k only when the node is in set i; with k =
                // 2, a run returns to counter 0 only after meeting set 0 and then set 1.
                int j = inSet(n, state.Value) ? (state.Value + 1) % k : state.Value;
                // A run visits these counter-0 states infinitely often only if it meets every
                // acceptance set infinitely often.
                if (state.Value == 0 && inSet(n, 0))
                {
                    accepting.Add(name);
                }
                // The successors are the nodes that list this node as a predecessor, each reached
                // with the new counter j.
                foreach (Node m in nodes.Where(m => m.Incoming.Contains(n.Id)))
                {
                    transitions[name].Add(Visit(m, j, todo));
                }
            }
        }

        private string Visit(Node n, int counter, Queue<KeyValuePair<int, int>> todo)
        {
            // Each (node, counter) state is created once, with the node's literals as its labels,
            // and is queued so that its own successors get built; later calls just return the
            // name.
            string name = n.Id + "_" + counter;
            if (!transitions.ContainsKey(name))
            {
                transitions.Add(name, new List<string>());
                labels.Add(name, n.Old.Where(f => f.Op == "p" || f.Op == "!").ToList());
                todo.Enqueue(new KeyValuePair<int, int>(n.Id, counter));
            }
            return name;
        }
    }
}
