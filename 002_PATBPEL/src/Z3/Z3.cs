/*
 * Turns linear constraint expressions over real parameters into Z3 formulas, then either
 * simplifies them with a fixed tactic chain or checks whether they hold for every parameter value
 * within given bounds. Simplify and SimplifyInContext add a non-negativity constraint per
 * parameter, run the same tactics and classify the resulting subgoals. SimplifyInContext then
 * rebuilds a formula from those subgoals through ApplyResult, which drops redundant cases using
 * IsSuperSet. CheckSatisfiability wraps the constraint in a universal quantifier over the bounded
 * parameters plus r and d. ConvertToSMTBoolExpr and ConvertToSMTRealExpr parse a small text syntax
 * of comparisons and sums, using GetFirstVariableIndex to split a coefficient from a variable
 * name.
 */
namespace PAT.BPEL.Z3
{
    using PAT.BPEL.Exp;
    using Microsoft.Z3;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Z3
    {
        /// <summary>
        /// Returns "false" when the tactics decide the goal unsatisfiable, and otherwise the
        /// printed apply result, so satisfiable and undecided outcomes give the same kind of
        /// string. It builds its own Context with model generation on, and the returned text is its
        /// only output.
        /// </summary>
        public static string Simplify(List<string> parameters, LogicExpression resultExpression)
        {
            string result = "";
            Dictionary<string, string> settings = new Dictionary<string, string>();
            settings.Add("MODEL", "true");
            Context context = new Context(settings);
            Dictionary<string, RealExpr> variables = new Dictionary<string, RealExpr>();
            foreach (string parameter in parameters)
            {
                // Each parameter is conjoined with a non-negativity constraint before conversion:
                // parameters [x, y] turn E into ((E and x>=0) and y>=0). A repeated parameter name
                // makes variables.Add throw ArgumentException.
                resultExpression = new AndExpression(resultExpression, new ConstraintExpression(parameter + ">=0"));
                variables.Add(parameter, context.MkRealConst(parameter));
            }
            // These run after the two simplify passes: value propagation, contextual
            // simplification, then clause splitting repeated with OrElse and Skip so a split that
            // cannot apply does not fail the chain, then inequality propagation and CNF
            // conversion. split-clause turns a disjunction into separate subgoals, which is why
            // the result is read subgoal by subgoal.
            Tactic[] tactics = new Tactic[] { context.MkTactic("propagate-values"), context.MkTactic("ctx-solver-simplify"), context.ParAndThen(context.Repeat(context.OrElse(context.MkTactic("split-clause"), context.Skip()), uint.MaxValue), context.MkTactic("propagate-ineqs")), context.MkTactic("tseitin-cnf") };
            Params simplifyParams = context.MkParams();
            simplifyParams.Add("elim_and", true);
            Tactic tactic = context.Then(context.With(context.MkTactic("simplify"), simplifyParams), context.MkTactic("simplify"), tactics);
            // Model generation on, no unsat cores, no proofs.
            Goal goal = context.MkGoal(true, false, false);
            BoolExpr formula = resultExpression.ToSMTExpression(context, variables);
            goal.Assert(new BoolExpr[] { formula });
            ApplyResult applyResult = tactic.Apply(goal, null);
            Status status = Status.UNKNOWN;
            // One subgoal decided satisfiable makes the whole satisfiable; otherwise the status
            // comes from the last subgoal that is decided. Undecided subgoals leave it unchanged.
            foreach (Goal subgoal in applyResult.Subgoals)
            {
                if (subgoal.IsDecidedSat)
                {
                    status = Status.SATISFIABLE;
                    break;
                }
                if (subgoal.IsDecidedUnsat)
                {
                    status = Status.UNSATISFIABLE;
                }
            }
            switch (status)
            {
                case Status.UNSATISFIABLE:
                    result = "false";
                    break;

                case Status.SATISFIABLE:
                    result = ApplyResultToString(applyResult);
                    break;

                case Status.UNKNOWN:
                    result = ApplyResultToString(applyResult);
                    break;
            }           

            return result;
        }

        /// <summary>
        /// Same parameter handling and tactic chain as Simplify, but built in the caller's context
        /// and returning a formula: false when decided unsatisfiable, true when undecided, and the
        /// case disjunction from ApplyResult when satisfiable. On the satisfiable path ApplyResult
        /// indexes the variable map by "d" and "r", so parameters must include both names.
        /// </summary>
        public static BoolExpr SimplifyInContext(Context ctx, List<string> parameters, LogicExpression resultExpression)
        {
            BoolExpr result = null;
            Dictionary<string, RealExpr> variables = new Dictionary<string, RealExpr>();
            foreach (string parameter in parameters)
            {
                resultExpression = new AndExpression(resultExpression, new ConstraintExpression(parameter + ">=0"));
                variables.Add(parameter, ctx.MkRealConst(parameter));
            }
            Tactic[] tactics = new Tactic[] { ctx.MkTactic("propagate-values"), ctx.MkTactic("ctx-solver-simplify"), ctx.ParAndThen(ctx.Repeat(ctx.OrElse(ctx.MkTactic("split-clause"), ctx.Skip()), uint.MaxValue), ctx.MkTactic("propagate-ineqs")), ctx.MkTactic("tseitin-cnf") };
            Params simplifyParams = ctx.MkParams();
            simplifyParams.Add("elim_and", true);
            Tactic tactic = ctx.Then(ctx.With(ctx.MkTactic("simplify"), simplifyParams), ctx.MkTactic("simplify"), tactics);
            Goal goal = ctx.MkGoal(true, false, false);
            BoolExpr formula = resultExpression.ToSMTExpression(ctx, variables);
            goal.Assert(new BoolExpr[] { formula });
            ApplyResult applyResult = tactic.Apply(goal, null);
            Status status = Status.UNKNOWN;
            foreach (Goal subgoal in applyResult.Subgoals)
            {
                if (subgoal.IsDecidedSat)
                {
                    status = Status.SATISFIABLE;
                    break;
                }
                if (subgoal.IsDecidedUnsat)
                {
                    status = Status.UNSATISFIABLE;
                }
            }
            switch (status)
            {
                case Status.UNSATISFIABLE:
                    result = ctx.MkBool(false);
                    break;

                case Status.SATISFIABLE:
                    result = ApplyResult(parameters, ctx, applyResult, variables);
                    break;

                case Status.UNKNOWN:
                    // An undecided result is widened to true instead of passing the subgoals on.
                    result = ctx.MkBool(true);
                    break;
            }
            return result;
        }

        /// <summary>
        /// True when every element of setB occurs in setA, compared with List.Contains; duplicates
        /// are ignored and an empty setB always gives true. With setA [a, b], setB [b] gives true
        /// and setB [b, c] gives false at c.
        /// </summary>
        public static bool IsSuperSet(List<string> setA, List<string> setB)
        {
            foreach (string element in setB)
            {
                if (!setA.Contains(element))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the result as (case1 or case2 or ...) and facts, where facts re-asserts that
        /// every mapped variable is non-negative and that d and r are zero. Literals whose text
        /// equals one of these facts are stripped from each case, so the cases hold only the other
        /// constraints.
        /// </summary>
        public static BoolExpr ApplyResult(List<string> parameters, Context ctx, ApplyResult rs, Dictionary<string, RealExpr> parametersDictionary)
        {
            List<BoolExpr> facts = new List<BoolExpr>();
            Dictionary<string, RealExpr>.Enumerator enumerator = parametersDictionary.GetEnumerator();
            while (enumerator.MoveNext())
            {
                facts.Add(ctx.MkGe(enumerator.Current.Value, ctx.MkReal(0)));
            }
            // The indexer throws KeyNotFoundException if d or r is not in the map.
            facts.Add(ctx.MkEq(parametersDictionary["d"], ctx.MkReal(0)));
            facts.Add(ctx.MkEq(parametersDictionary["r"], ctx.MkReal(0)));
            BoolExpr allFacts = ctx.MkAnd(facts.ToArray());
            List<List<BoolExpr>> cases = new List<List<BoolExpr>>();
            List<List<string>> caseTexts = new List<List<string>>();
            List<string> factTexts = new List<string>();
            foreach (string parameter in parameters)
            {
                // These strings must match how Z3 prints the facts, such as "(>= x 0.0)"; a fact
                // printed in any other form is not filtered and stays in its case.
                factTexts.Add(string.Format("(>= {0} 0.0)", parameter));
            }
            factTexts.Add("(= d 0.0)");
            factTexts.Add("(= r 0.0)");
            foreach (Goal subgoal in rs.Subgoals)
            {
                List<BoolExpr> literals = new List<BoolExpr>();
                List<string> literalTexts = new List<string>();
                foreach (BoolExpr formula in subgoal.Formulas)
                {
                    if (!factTexts.Contains(string.Concat(formula)))
                    {
                        literals.Add(formula);
                        literalTexts.Add(string.Concat(formula));
                    }
                }
                // A case whose literal set contains an earlier case's set is a stronger
                // conjunction that adds nothing to the disjunction, so it is dropped; earlier
                // cases that contain the new set are removed instead. Earlier {A,B} with new {A}
                // removes {A,B} and keeps {A}; earlier {A} with new {A,B} keeps only {A}. Equal
                // sets pass the first test, so the earlier copy is replaced by the new one.
                bool isNew = true;
                List<int> replaced = new List<int>();
                foreach (List<string> earlier in caseTexts)
                {
                    if (IsSuperSet(earlier, literalTexts))
                    {
                        // IndexOf finds this very list, since List<string> compares by reference.
                        int index = caseTexts.IndexOf(earlier);
                        replaced.Add(index);
                        continue;
                    }
                    if (IsSuperSet(literalTexts, earlier))
                    {
                        isNew = false;
                        break;
                    }
                }
                // Removing from the highest index down keeps the lower indices valid for the next
                // RemoveAt.
                replaced.Sort();
                replaced.Reverse();
                foreach (int index in replaced)
                {
                    cases.RemoveAt(index);
                    caseTexts.RemoveAt(index);
                }
                if (isNew)
                {
                    cases.Add(literals);
                    caseTexts.Add(literalTexts);
                }
            }
            List<BoolExpr> disjuncts = new List<BoolExpr>();
            foreach (List<BoolExpr> caseLiterals in cases)
            {
                disjuncts.Add(ctx.MkAnd(caseLiterals.ToArray()));
            }
            BoolExpr disjunction = ctx.MkOr(disjuncts.ToArray());
            return ctx.MkAnd(new BoolExpr[] { disjunction, allFacts });
        }

        /// <summary>
        /// True only when the solver reports satisfiable for: for all parameters, r and d, if each
        /// parameter lies in [0, bound] and r = d = 0, then the converted constraint holds and each
        /// parameter is non-negative. An undecided result counts as false.
        /// </summary>
        public static bool CheckSatisfiability(Context ctx, LogicExpression pRLTC, Dictionary<string, int> pParameterConstraints, bool UsePercentageForWorstCase)
        {
            Dictionary<string, RealExpr> variables = new Dictionary<string, RealExpr>();
            Dictionary<RealExpr, int> bounds = new Dictionary<RealExpr, int>();
            double scale = 1.0;
            if (UsePercentageForWorstCase)
            {
                // Bounds are scaled, then truncated toward zero: a limit of 15 becomes (int)13.5 =
                // 13, and 10 becomes 9.
                scale = 0.9;
            }
            Dictionary<string, int>.KeyCollection.Enumerator enumerator = pParameterConstraints.Keys.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string parameter = enumerator.Current;
                variables.Add(parameter, ctx.MkRealConst(parameter));
                bounds.Add(ctx.MkRealConst(parameter), (int)(pParameterConstraints[parameter] * scale));
            }
            // r and d are added after the parameters, so a parameter named r or d makes Add throw
            // ArgumentException.
            variables.Add("r", ctx.MkRealConst("r"));
            variables.Add("d", ctx.MkRealConst("d"));
            BoolExpr constraint = pRLTC.ToSMTExpression(ctx, variables);
            // Two premises per bounded parameter (upper bound and non-negativity) plus r = 0 and d
            // = 0, and one bound constant per parameter plus r and d. Three parameters give 8
            // premises and 5 quantified constants.
            BoolExpr[] premises = new BoolExpr[bounds.Count * 2 + 2];
            RealExpr[] quantified = new RealExpr[bounds.Count + 2];
            int premiseIndex = 0;
            int quantifiedIndex = 0;
            Dictionary<RealExpr, int>.Enumerator boundEnumerator = bounds.GetEnumerator();
            while (boundEnumerator.MoveNext())
            {
                KeyValuePair<RealExpr, int> bound = boundEnumerator.Current;
                premises[premiseIndex] = ctx.MkLe(bound.Key, ctx.MkReal(bound.Value));
                premiseIndex++;
                premises[premiseIndex] = ctx.MkGe(bound.Key, ctx.MkReal(0));
                // Non-negativity is also conjoined to the conclusion, so the implication must
                // prove it as well as assume it.
                constraint = ctx.MkAnd(new BoolExpr[] { constraint, ctx.MkGe(bound.Key, ctx.MkReal(0)) });
                premiseIndex++;
                quantified[quantifiedIndex] = bound.Key;
                quantifiedIndex++;
            }
            premises[premiseIndex++] = ctx.MkEq(variables["r"], ctx.MkReal(0));
            premises[premiseIndex] = ctx.MkEq(variables["d"], ctx.MkReal(0));
            quantified[quantifiedIndex++] = variables["r"];
            quantified[quantifiedIndex] = variables["d"];
            BoolExpr premise = ctx.MkAnd(premises);
            // Weight 1, with no patterns, no no-pattern terms, and no quantifier or skolem ids.
            BoolExpr forall = ctx.MkForall(quantified, ctx.MkImplies(premise, constraint), 1, null, null, null, null);
            Solver solver = ctx.MkSolver((Symbol)null);
            solver.Assert(new BoolExpr[] { forall });
            Status status = solver.Check(new Expr[0]);
            bool result = false;
            switch (status)
            {
                case Status.UNSATISFIABLE:
                    result = false;
                    break;

                case Status.UNKNOWN:
                    result = false;
                    break;

                case Status.SATISFIABLE:
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// '|' is checked first, so '&amp;' binds tighter: "x&gt;=1 &amp; y&lt;2 | z=0" splits into
        /// "x&gt;=1 &amp; y&lt;2" and "z=0", and the first part recurses into an and. The parts are
        /// folded left into nested binary And or Or terms.
        /// </summary>
        public static BoolExpr ConvertToSMTBoolExpr(string expr, Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            BoolExpr result = null;
            List<string> parts = new List<string>();
            bool isConjunction = true;
            if (expr.Contains("|"))
            {
                parts = expr.Split(new char[] { '|' }).ToList<string>();
                isConjunction = false;
            }
            else
            {
                parts = expr.Split(new char[] { '&' }).ToList<string>();
                isConjunction = true;
            }
            // Two-character operators are tested before '<' and '>' so "x<=3" is not split at '<',
            // and '=' comes last because "<=" and ">=" contain it. A single part with none of
            // these operators leaves the result null.
            if (parts.Count() <= 1)
            {
                if (expr.Contains("<="))
                {
                    int index = expr.IndexOf("<=");
                    // Only the left side is trimmed here; ConvertToSMTRealExpr trims each term
                    // itself.
                    result = ctx.MkLe(ConvertToSMTRealExpr(expr.Substring(0, index).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(index + 2), ctx, parametersDictionary));
                }
                else if (expr.Contains(">="))
                {
                    int index = expr.IndexOf(">=");
                    result = ctx.MkGe(ConvertToSMTRealExpr(expr.Substring(0, index).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(index + 2), ctx, parametersDictionary));
                }
                else if (expr.Contains("<"))
                {
                    int index = expr.IndexOf('<');
                    result = ctx.MkLt(ConvertToSMTRealExpr(expr.Substring(0, index).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(index + 1), ctx, parametersDictionary));
                }
                else if (expr.Contains(">"))
                {
                    int index = expr.IndexOf('>');
                    result = ctx.MkGt(ConvertToSMTRealExpr(expr.Substring(0, index).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(index + 1), ctx, parametersDictionary));
                }
                else if (expr.Contains("="))
                {
                    int index = expr.IndexOf('=');
                    result = ctx.MkEq(ConvertToSMTRealExpr(expr.Substring(0, index).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(index + 1), ctx, parametersDictionary));
                }
            }
            else
            {
                result = ConvertToSMTBoolExpr(parts[0].Trim(), ctx, parametersDictionary);
                if (isConjunction)
                {
                    for (int i = 1; i < parts.Count; i++)
                    {
                        result = ctx.MkAnd(new BoolExpr[] { result, ConvertToSMTBoolExpr(parts[i].Trim(), ctx, parametersDictionary) });
                    }
                }
                else
                {
                    for (int i = 1; i < parts.Count; i++)
                    {
                        result = ctx.MkOr(new BoolExpr[] { result, ConvertToSMTBoolExpr(parts[i].Trim(), ctx, parametersDictionary) });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Parses a sum of terms separated by '+'. Each term is an integer literal, a variable
        /// name, or an integer coefficient followed by a name, so "2x + y + 5" gives 2*x + y + 5.
        /// GetFirstVariableIndex picks the case: -1 means all digits and 0 means the term starts
        /// with a name. An empty term reaches int.Parse and throws FormatException, and an unmapped
        /// name throws KeyNotFoundException.
        /// </summary>
        public static ArithExpr ConvertToSMTRealExpr(string expr, Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            ArithExpr result = null;
            List<string> terms = expr.Split(new char[] { '+' }).ToList<string>();
            if (terms.Count <= 1)
            {
                string term = expr.Trim();
                int variableIndex = GetFirstVariableIndex(term);
                if (variableIndex == -1)
                {
                    result = ctx.MkReal(int.Parse(term));
                }
                else if (variableIndex == 0)
                {
                    result = parametersDictionary[term];
                }
                else
                {
                    // For "12 y" the first non-digit is the space at index 2, so the coefficient
                    // is "12" and the trimmed remainder "y" is looked up.
                    ArithExpr[] factors = new ArithExpr[] { ctx.MkReal(int.Parse(term.Substring(0, variableIndex).Trim())), parametersDictionary[term.Substring(variableIndex).Trim()] };
                    result = ctx.MkMul(factors);
                }
            }
            else
            {
                ArithExpr[] summands = new ArithExpr[terms.Count];
                for (int i = 0; i < terms.Count; i++)
                {
                    summands[i] = ConvertToSMTRealExpr(terms[i].Trim(), ctx, parametersDictionary);
                }
                result = ctx.MkAdd(summands);
            }
            return result;
        }

        /// <summary>
        /// Index of the first character outside '0' to '9', or -1 when the string is empty or all
        /// digits: "25x" gives 2, "x1" gives 0, "40" gives -1.
        /// </summary>
        public static int GetFirstVariableIndex(string expr)
        {
            int index = -1;
            for (int i = 0; i < expr.Length; i++)
            {
                if ((expr[i] < '0') || (expr[i] > '9'))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns the Z3 library's text for the apply result, which is what Simplify hands back.
        /// </summary>
        public static string ApplyResultToString(ApplyResult rs)
        {
            return rs.ToString();
        }
    }
}
