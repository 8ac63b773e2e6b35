/*
 * Checks whether some configuration meeting a condition can be reached from the initial step,
 * using a state search that stops at the first such configuration. Initialize registers the
 * depth-first and breadth-first engines under the "Reachability" behaviour. RunVerification runs
 * the search and records VALID with the path as the trace, or INVALID. GetResultString splices
 * that path's event sequence into the base result text.
 */
using System;
using System.Collections.Generic;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.SemanticModels.LTS.Assertion
{
    /// <summary>
    /// VALID when a configuration satisfying ReachableStateCondition is reachable; the path to it
    /// is the trace.
    /// </summary>
    public abstract class AssertionReachability : AssertionBase
    {
        public string ReachableStateLabel;
        public Expression ReachableStateCondition;

        protected AssertionReachability(string label)
        {
            ReachableStateLabel = label;
        }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            Constants.AddSearchEngines(this, "Reachability");
        }

        public override void RunVerification()
        {
            // Configurations are told apart by GetID, so each ID is expanded at most once. The
            // callback returns true on a configuration that implies the condition without adding
            // successors, so the trace ends exactly at that configuration.
            List<ConfigurationBase> trace = new StateSearch<ConfigurationBase>(c => c.GetID()).Run(this, InitialStep, (c, next) =>
            {
                if (c.ImplyCondition(ReachableStateCondition))
                {
                    return true;
                }
                next.AddRange(c.MakeOneMove());
                return false;
            });
            // A found path makes the verdict VALID and a finished search makes it INVALID. A
            // cancelled search returns null and leaves the verdict as it was.
            Constants.SetResult(this, trace, VerificationResultType.VALID, VerificationResultType.INVALID);
        }

        public override string GetResultString()
        {
            string result = base.GetResultString();
            if (VerificationOutput.VerificationResult == VerificationResultType.VALID)
            {
                List<string> events = VerificationOutput.CounterExampleTrace.ConvertAll(c => c.Event);
                // The events go after the end of the line holding " is VALID.". For example, "P
                // reaches goal is VALID.\nMore" gets the trace lines inserted just before "More".
                // If no newline follows, IndexOf gives -1 and the text goes in at position 0.
                int at = result.IndexOf('\n', result.IndexOf(" is VALID.")) + 1;
                result = result.Insert(at, "A trace reaching " + ReachableStateLabel + " is as follows." + Environment.NewLine + "<" + string.Join(" -> ", events) + ">" + Environment.NewLine);
            }
            return result;
        }

        public override string ToString()
        {
            return StartingProcess + " reaches " + ReachableStateLabel;
        }
    }
}
