/*
 * The constructor builds the Büchi automaton of the negated formula. RunVerification runs an
 * iterative outer depth first search over pairs of configuration and automaton state. Successors
 * are made lazily and cached in each ProductState. When the outer search finishes an accepting
 * state, FindCycle runs an inner search, and the inner set is shared by every inner search. A hit
 * reports the outer stack followed by the cycle path. NoOfStates is the number of outer-visited
 * states, and Transitions counts outer edges only.
 */
using System.Collections.Generic;
using PAT.Common.Classes.BA;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.SemanticModels.LTS.Assertion
{
    /// <summary>
    /// P |= formula: valid when no run of P is accepted by the Büchi automaton of the negated
    /// formula. A configuration without successors stutters with "τ" steps, so finite runs count.
    /// </summary>
    public abstract class AssertionLTL : AssertionBase
    {
        public string LTLString;
        public BuchiAutomata BA;

        protected AssertionLTL(string ltl)
        {
            LTLString = ltl;
            // Negating the formula makes any accepted run a counterexample.
            BA = new BuchiAutomata("!(" + ltl + ")");
        }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            ModelCheckingOptions.AddAddimissibleBehavior("All", new List<string> { "Nested Depth First Search" });
        }

        public override string ToString()
        {
            return StartingProcess + " |= " + LTLString;
        }

        private class ProductState
        {
            public ConfigurationBase Step;
            public string State;
            /// <summary>
            /// The configuration ID and the automaton state joined by "$"; the visited, inner and
            /// onStack sets use it.
            /// </summary>
            public string ID;
            /// <summary>
            /// Null until the state is first expanded.
            /// </summary>
            public List<ProductState> Successors;
            /// <summary>
            /// The position of the next successor to try. It belongs to this object, so a separate
            /// copy is needed to search the same state again.
            /// </summary>
            public int Index;
        }

        /// <summary>A deadlocked configuration repeated by an event no atom names.</summary>
        private class StutterStep : ConfigurationBase
        {
            private readonly ConfigurationBase step;

            public StutterStep(ConfigurationBase step)
            {
                this.step = step;
                // The stutter step keeps the wrapped valuation, and its GetID equals the wrapped
                // configuration's. With an unchanged automaton state the stutter therefore has the
                // same product ID, and it closes a cycle.
                Event = "τ";
                GlobalEnv = step.GlobalEnv;
            }

            public override string GetID()
            {
                return step.GetID();
            }

            public override IEnumerable<ConfigurationBase> MakeOneMove()
            {
                // Having no successors, a stutter step is itself wrapped again by Successors, so a
                // deadlock repeats forever.
                return new List<ConfigurationBase>();
            }
        }

        private ProductState Create(ConfigurationBase step, string state)
        {
            return new ProductState { Step = step, State = state, ID = step.GetID() + "$" + state };
        }

        private List<ProductState> Successors(ProductState s)
        {
            List<ConfigurationBase> steps = new List<ConfigurationBase>(s.Step.MakeOneMove());
            if (steps.Count == 0)
            {
                steps.Add(new StutterStep(s.Step));
            }
            List<ProductState> result = new List<ProductState>();
            foreach (ConfigurationBase step in steps)
            {
                // Each automaton state reachable by reading this step pairs with the step to form
                // one product successor.
                foreach (string state in BA.MakeOneMove(s.State, step))
                {
                    result.Add(Create(step, state));
                }
            }
            return result;
        }

        /// <summary>
        /// Nested depth first search: each accepting state, when the outer search leaves it, starts
        /// an inner search that succeeds on reaching a state of the outer stack.
        /// </summary>
        public override void RunVerification()
        {
            HashSet<string> visited = new HashSet<string>();
            HashSet<string> inner = new HashSet<string>();
            HashSet<string> onStack = new HashSet<string>();
            List<ProductState> stack = new List<ProductState>();
            // Set up front and lowered to INVALID only when a cycle is found.
            VerificationOutput.VerificationResult = VerificationResultType.VALID;
            foreach (string init in BA.InitialStates)
            {
                ProductState start = Create(InitialStep, init);
                // visited is shared across initial automaton states, so a start already reached
                // from an earlier one is skipped.
                if (!visited.Add(start.ID))
                {
                    continue;
                }
                stack.Add(start);
                onStack.Add(start.ID);
                while (stack.Count > 0)
                {
                    if (CancelRequested) { VerificationOutput.NoOfStates = visited.Count; return; }
                    ProductState top = stack[stack.Count - 1];
                    if (top.Successors == null)
                    {
                        // Computed once, when the state first reaches the top of the stack.
                        top.Successors = Successors(top);
                    }
                    if (top.Index < top.Successors.Count)
                    {
                        ProductState next = top.Successors[top.Index++];
                        // Counts every edge tried, including those leading to visited states.
                        VerificationOutput.Transitions++;
                        // Only states not seen before are pushed; revisited ones are skipped
                        // without exploring them again.
                        if (visited.Add(next.ID))
                        {
                            stack.Add(next);
                            onStack.Add(next.ID);
                        }
                        continue;
                    }
                    // Checked in post-order, while the state is still in onStack, so an edge from
                    // the seed back to itself counts as a cycle.
                    if (BA.IsAccepting(top.State))
                    {
                        List<ProductState> cycle = FindCycle(top, inner, onStack);
                        if (cycle != null)
                        {
                            VerificationOutput.VerificationResult = VerificationResultType.INVALID;
                            VerificationOutput.CounterExampleTrace = new List<ConfigurationBase>();
                            // The stack runs from the start to the seed, and the cycle runs on
                            // from the seed to a stacked state. For example, stack [S0, S1, S2]
                            // with cycle [S3, S1] gives S0, S1, S2, S3, S1.
                            foreach (ProductState s in stack)
                            {
                                VerificationOutput.CounterExampleTrace.Add(s.Step);
                            }
                            foreach (ProductState s in cycle)
                            {
                                VerificationOutput.CounterExampleTrace.Add(s.Step);
                            }
                            VerificationOutput.NoOfStates = visited.Count;
                            return;
                        }
                    }
                    stack.RemoveAt(stack.Count - 1);
                    onStack.Remove(top.ID);
                }
            }
            VerificationOutput.NoOfStates = visited.Count;
        }

        /// <summary>The path from seed (excluded) to a state of the outer stack, or null.</summary>
        private List<ProductState> FindCycle(ProductState seed, HashSet<string> inner, HashSet<string> onStack)
        {
            // A fresh copy of the seed starts with Index 0 and its own Successors, because the
            // outer copy's Index is already at its end.
            List<ProductState> path = new List<ProductState> { Create(seed.Step, seed.State) };
            while (path.Count > 0)
            {
                ProductState top = path[path.Count - 1];
                if (top.Successors == null)
                {
                    top.Successors = Successors(top);
                }
                // All successors of this state have been tried, so the search backtracks.
                if (top.Index == top.Successors.Count)
                {
                    path.RemoveAt(path.Count - 1);
                    continue;
                }
                ProductState next = top.Successors[top.Index++];
                // Every state on the outer stack leads to the seed, so reaching one closes a cycle
                // through the seed.
                if (onStack.Contains(next.ID))
                {
                    // The seed copy is dropped because the outer stack already ends with the seed;
                    // the hit state is appended to close the cycle.
                    path.RemoveAt(0);
                    path.Add(next);
                    return path;
                }
                // Shared across seeds, so each product state is entered by an inner search at most
                // once in the whole run. The seed copy itself is never added.
                if (inner.Add(next.ID))
                {
                    path.Add(next);
                }
            }
            return null;
        }
    }
}
