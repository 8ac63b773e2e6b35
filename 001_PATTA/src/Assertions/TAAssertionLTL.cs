using System;
using System.Collections.Generic;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using PAT.TA.LTS;

namespace PAT.TA.Assertions
{
    /// <summary>
    /// System |= formula on a network: the product of its guessing zone graph with the Büchi
    /// automaton of the negated formula must have no non-Zeno accepting run.
    /// </summary>
    public class TAAssertionLTL : AssertionLTL
    {
        private TimedAutomata Process;

        public TAAssertionLTL(TimedAutomata process, string ltl) : base(ltl)
        {
            Process = process;
        }

        public override string StartingProcess
        {
            get { return Process.Name; }
        }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines = new List<string> { "Zone-based Buchi Emptiness Checking" };
            BA.Initialize(spec.DeclarationDatabase);
            InitialStep = TAAssertion.Initialize(Process, (spec as Specification).SpecValuation);
        }

        public override void RunVerification()
        {
            GZGConfiguration.Property = BA;
            new TimedAutomatonEmptiness(this).EmptinessCheck((TAConfiguration)InitialStep, BA.InitialStates[0]);
        }
    }

    /// <summary>
    /// A node of the guessing zone graph paired with a state of the property automaton; the
    /// clocks in potentiallyBeZero may still be 0.
    /// </summary>
    public class GZGConfiguration
    {
        [ThreadStatic]
        internal static PAT.Common.Classes.BA.BuchiAutomata Property;

        public TAConfiguration model;
        public string ltl;
        public HashSet<short> potentiallyBeZero;

        public GZGConfiguration(TAConfiguration model, string ltl, HashSet<short> potentiallyBeZero)
        {
            this.model = model;
            this.ltl = ltl;
            this.potentiallyBeZero = potentiallyBeZero;
        }

        public string GetID()
        {
            List<short> zero = new List<short>(potentiallyBeZero);
            zero.Sort();
            return model.GetID() + "#" + ltl + "#" + string.Join(",", zero);
        }

        /// <summary>0 when the property state is accepting, 1 when no clock may still be 0 (time
        /// progresses); a cycle must meet both.</summary>
        public HashSet<byte> GetBuchiConds()
        {
            HashSet<byte> conds = new HashSet<byte>();
            if (Property.IsAccepting(ltl))
            {
                conds.Add(0);
            }

            if (potentiallyBeZero.Count == 0)
            {
                conds.Add(1);
            }

            return conds;
        }
    }

    public class TransitionInfo
    {
        public HashSet<short> upperBounds;
        public HashSet<short> resets;

        public TransitionInfo(HashSet<short> upperBounds, HashSet<short> resets)
        {
            this.upperBounds = upperBounds;
            this.resets = resets;
        }
    }

    public class SCCInfo
    {
        public GZGConfiguration s;
        public HashSet<byte> buchiConditions;
        public HashSet<short> upperBounds;
        public HashSet<short> resets;
        public HashSet<short> inUpperBounds;
        public HashSet<short> inResets;

        public SCCInfo(GZGConfiguration s, HashSet<byte> buchiConditions, HashSet<short> upperBounds, HashSet<short> resets, HashSet<short> inUpperBounds, HashSet<short> inResets)
        {
            this.s = s;
            this.buchiConditions = buchiConditions;
            this.upperBounds = upperBounds;
            this.resets = resets;
            this.inUpperBounds = inUpperBounds;
            this.inResets = inResets;
        }
    }

    public class StateInfo
    {
        public int dfsnum;
        public bool opened;
        public bool explore;
    }
}
