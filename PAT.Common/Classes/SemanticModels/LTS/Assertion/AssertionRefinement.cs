/*
 * Checks trace refinement by searching pairs of an implementation configuration and a state of a
 * lazily determinised automaton for the specification. RunVerification first explores the whole
 * specification state space with BuildAutomata and wraps it in DeterministicAutomata. It then
 * walks the pairs: a τ step leaves the specification side unchanged, and a visible event the
 * specification cannot take is a witness. The Refuses hook lets subclasses also treat a
 * configuration as a witness before its steps are paired. A witness makes the verdict INVALID,
 * with the implementation side of the path as the counterexample.
 */
using System.Collections.Generic;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.SemanticModels.LTS.Assertion
{
    /// <summary>
    /// Trace refinement: every trace of the implementation (from InitialStep) is a trace of the
    /// specification (from InitSpecStep), τ steps not counted. The counterexample is the
    /// implementation's path ending in the event the specification cannot do.
    /// </summary>
    public abstract class AssertionRefinement : AssertionBase
    {
        /// <summary>
        /// Must be set before RunVerification, which explores every configuration reachable from it
        /// to build the specification automaton.
        /// </summary>
        public ConfigurationBase InitSpecStep;

        public abstract string SpecProcess { get; }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            Constants.AddSearchEngines(this, "Trace Refinement");
        }

        public override void RunVerification()
        {
            DeterministicAutomata spec = BuildDeterministicAutomata(InitSpecStep);
            // A pair is identified by both IDs, for example "12|3". The same implementation
            // configuration is therefore explored again for each distinct specification subset it
            // meets.
            StateSearch<ProductState> search = new StateSearch<ProductState>(p => p.Impl.GetID() + "|" + p.Spec.GetID());
            List<ProductState> trace = search.Run(this, new ProductState(InitialStep, spec.InitialState), (p, next) =>
            {
                // The successors are materialised once, so Refuses and the loop below read the
                // same steps.
                List<ConfigurationBase> steps = new List<ConfigurationBase>(p.Impl.MakeOneMove());
                if (Refuses(steps, p.Spec))
                {
                    // Nothing was added to next, so the witness path ends at the refusing
                    // configuration itself.
                    return true;
                }
                foreach (ConfigurationBase step in steps)
                {
                    DeterministicFAState specNext = step.Event == Constants.TAU ? p.Spec : p.Spec.Next(step.Event);
                    if (specNext == null)
                    {
                        // Clearing drops pairs already added for earlier steps, so the path ends
                        // in the step whose event the specification cannot follow. That pair's
                        // Spec is null because no subset state exists for it.
                        next.Clear();
                        next.Add(new ProductState(step, null));
                        return true;
                    }
                    next.Add(new ProductState(step, specNext));
                }
                return false;
            });
            // Only the implementation configurations go into the reported trace. A witness here
            // means INVALID, and a search that ends without one means VALID.
            Constants.SetResult(this, trace == null ? null : trace.ConvertAll(p => p.Impl), VerificationResultType.INVALID, VerificationResultType.VALID);
        }

        /// <summary>Whether the implementation, with these successors, refuses more than the specification allows.</summary>
        protected virtual bool Refuses(List<ConfigurationBase> implSteps, DeterministicFAState spec)
        {
            // Plain trace refinement never reports a refusal; only subclasses overriding this can.
            return false;
        }

        /// <summary>The automaton of all configurations reachable from init, labelled by their events.</summary>
        protected Automata BuildAutomata(ConfigurationBase init)
        {
            // Maps configuration ID to automaton state. States are numbered in discovery order, so
            // the initial configuration gets 0.
            Dictionary<string, FAState> states = new Dictionary<string, FAState>();
            Stack<ConfigurationBase> working = new Stack<ConfigurationBase>();
            Automata automata = new Automata { InitialState = new FAState(0) };
            states.Add(init.GetID(), automata.InitialState);
            working.Push(init);
            while (working.Count > 0)
            {
                ConfigurationBase current = working.Pop();
                FAState source = states[current.GetID()];
                foreach (ConfigurationBase step in current.MakeOneMove())
                {
                    FAState target;
                    if (!states.TryGetValue(step.GetID(), out target))
                    {
                        // Taking states.Count before the Add gives consecutive IDs 1, 2, 3 and so
                        // on.
                        target = new FAState(states.Count);
                        states.Add(step.GetID(), target);
                        working.Push(step);
                    }
                    List<FAState> targets;
                    // Edges are grouped by event label. τ steps are stored under the τ label like
                    // any other event, and TauReachable later closes over them.
                    if (!source.Post.TryGetValue(step.Event, out targets))
                    {
                        targets = new List<FAState>();
                        source.Post.Add(step.Event, targets);
                    }
                    // Two steps with the same event to the same configuration ID give one edge,
                    // not two.
                    if (!targets.Contains(target))
                    {
                        targets.Add(target);
                    }
                }
            }
            return automata;
        }

        protected DeterministicAutomata BuildDeterministicAutomata(ConfigurationBase init)
        {
            // The full nondeterministic automaton is built eagerly here; only its subset states
            // are created lazily.
            return new DeterministicAutomata(BuildAutomata(init));
        }

        public override string ToString()
        {
            return StartingProcess + " refines " + SpecProcess;
        }

        private class ProductState
        {
            public readonly ConfigurationBase Impl;
            public readonly DeterministicFAState Spec;

            public ProductState(ConfigurationBase impl, DeterministicFAState spec)
            {
                Impl = impl;
                Spec = spec;
            }
        }
    }
}
