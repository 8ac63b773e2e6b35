namespace PAT.BPEL.Z3
{
    using PAT.BPEL.Exp;
    using Microsoft.Z3;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Z3
    {
        public static string Simplify(List<string> parameters, LogicExpression resultExpression)
        {
            string text1 = "";
            Dictionary<string, string> dictionary1 = new Dictionary<string, string>();
            dictionary1.Add("MODEL", "true");
            Context context = new Context(dictionary1);
            Dictionary<string, RealExpr> dictionary2 = new Dictionary<string, RealExpr>();
            foreach (string text2 in parameters)
            {
                // Every parameter is constrained to be >= 0. A duplicate name in parameters throws
                // on Add.
                resultExpression = new AndExpression(resultExpression, new ConstraintExpression(text2 + ">=0"));
                dictionary2.Add(text2, context.MkRealConst(text2));
            }
            // Repeated split-clause breaks disjunctions into separate subgoals. Each subgoal in
            // the result is then one case.
            Tactic[] tacticArray1 = new Tactic[] { context.MkTactic("propagate-values"), context.MkTactic("ctx-solver-simplify"), context.ParAndThen(context.Repeat(context.OrElse(context.MkTactic("split-clause"), context.Skip()), uint.MaxValue), context.MkTactic("propagate-ineqs")), context.MkTactic("tseitin-cnf") };
            Params parameters1 = context.MkParams();
            parameters1.Add("elim_and", true);
            Tactic tactic1 = context.Then(context.With(context.MkTactic("simplify"), parameters1), context.MkTactic("simplify"), tacticArray1);
            // The goal keeps models and produces neither unsat cores nor proofs.
            Goal goal1 = context.MkGoal(true, false, false);
            BoolExpr expr1 = resultExpression.ToSMTExpression(context, dictionary2);
            goal1.Assert(new BoolExpr[] { expr1 });
            ApplyResult result1 = tactic1.Apply(goal1, null);
            Status status1 = Status.UNKNOWN;
            // The final status comes from the last subgoal that is decided. Undecided subgoals
            // leave it unchanged.
            foreach (Goal goal2 in result1.Subgoals)
            {
                if (goal2.IsDecidedSat)
                {
                    status1 = Status.SATISFIABLE;
                    continue;
                }
                if (goal2.IsDecidedUnsat)
                {
                    status1 = Status.UNSATISFIABLE;
                }
            }
            switch (status1)
            {
                case Status.UNSATISFIABLE:
                    text1 = "false";
                    break;

                case Status.SATISFIABLE:
                    text1 = ApplyResultToString(result1);
                    break;

                case Status.UNKNOWN:
                    text1 = ApplyResultToString(result1);
                    break;
            }           

            return text1;
        }

        /// <summary>
        /// This uses the caller's context, so the returned expression belongs to that context.
        /// </summary>
        public static BoolExpr Simplify1(Context ctx, List<string> parameters, LogicExpression resultExpression)
        {
            BoolExpr expr1 = null;
            Dictionary<string, RealExpr> dictionary1 = new Dictionary<string, RealExpr>();
            foreach (string text1 in parameters)
            {
                resultExpression = new AndExpression(resultExpression, new ConstraintExpression(text1 + ">=0"));
                dictionary1.Add(text1, ctx.MkRealConst(text1));
            }
            Tactic[] tacticArray1 = new Tactic[] { ctx.MkTactic("propagate-values"), ctx.MkTactic("ctx-solver-simplify"), ctx.ParAndThen(ctx.Repeat(ctx.OrElse(ctx.MkTactic("split-clause"), ctx.Skip()), uint.MaxValue), ctx.MkTactic("propagate-ineqs")), ctx.MkTactic("tseitin-cnf") };
            Params parameters1 = ctx.MkParams();
            parameters1.Add("elim_and", true);
            Tactic tactic1 = ctx.Then(ctx.With(ctx.MkTactic("simplify"), parameters1), ctx.MkTactic("simplify"), tacticArray1);
            Goal goal1 = ctx.MkGoal(true, false, false);
            BoolExpr expr2 = resultExpression.ToSMTExpression(ctx, dictionary1);
            goal1.Assert(new BoolExpr[] { expr2 });
            ApplyResult result1 = tactic1.Apply(goal1, null);
            Status status1 = Status.UNKNOWN;
            foreach (Goal goal2 in result1.Subgoals)
            {
                if (goal2.IsDecidedSat)
                {
                    status1 = Status.SATISFIABLE;
                    continue;
                }
                if (goal2.IsDecidedUnsat)
                {
                    status1 = Status.UNSATISFIABLE;
                }
            }
            switch (status1)
            {
                case Status.UNSATISFIABLE:
                    expr1 = ctx.MkBool(false);
                    break;

                case Status.SATISFIABLE:
                    expr1 = ApplyResult(parameters, ctx, result1, dictionary1);
                    break;

                case Status.UNKNOWN:
                    expr1 = ctx.MkBool(true);
                    break;
            }
            return expr1;
        }

        /// <summary>
        /// Returns true when setA contains every element of setB. An empty setB always gives true.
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

        public static BoolExpr ApplyResult(List<string> parameters, Context ctx, ApplyResult rs, Dictionary<string, RealExpr> parametersDictionary)
        {
            List<BoolExpr> list1 = new List<BoolExpr>();
            Dictionary<string, RealExpr>.Enumerator enumerator1 = parametersDictionary.GetEnumerator();
            while (enumerator1.MoveNext())
            {
                list1.Add(ctx.MkGe(enumerator1.Current.Value, ctx.MkReal(0)));
            }
            // The dictionary must contain the keys "d" and "r", otherwise a KeyNotFoundException
            // is thrown.
            list1.Add(ctx.MkEq(parametersDictionary["d"], ctx.MkReal(0)));
            list1.Add(ctx.MkEq(parametersDictionary["r"], ctx.MkReal(0)));
            BoolExpr expr1 = ctx.MkAnd(list1.ToArray());
            List<List<BoolExpr>> list2 = new List<List<BoolExpr>>();
            List<List<string>> list3 = new List<List<string>>();
            List<string> list4 = new List<string>();
            foreach (string text1 in parameters)
            {
                // These strings must match the solver's printed form of each formula exactly. The
                // same nonnegativity facts and d = 0, r = 0 are re-added to every result below, so
                // they are skipped here as literals.
                list4.Add(string.Format("(>= {0} 0.0)", text1));
            }
            list4.Add("(= d 0.0)");
            list4.Add("(= r 0.0)");
            foreach (Goal goal1 in rs.Subgoals)
            {
                List<BoolExpr> list5 = new List<BoolExpr>();
                List<string> list6 = new List<string>();
                foreach (BoolExpr expr2 in goal1.Formulas)
                {
                    if (!list4.Contains(string.Concat(expr2)))
                    {
                        list5.Add(expr2);
                        list6.Add(string.Concat(expr2));
                    }
                }
                bool flag1 = true;
                List<int> list7 = new List<int>();
                // This keeps only the most general cases. An earlier case whose literals include
                // all of the current ones is stronger, so it is removed. If the current case
                // includes all literals of an earlier one, the current case is dropped. For
                // example, with {x<=3} kept, a new {x<=3, y>=1} is dropped. An identical set
                // replaces the earlier copy, so only one stays.
                foreach (List<string> list8 in list3)
                {
                    if (IsSuperSet(list8, list6))
                    {
                        int num1 = list3.IndexOf(list8);
                        list7.Add(num1);
                        continue;
                    }
                    if (IsSuperSet(list6, list8))
                    {
                        flag1 = false;
                        break;
                    }
                }
                // Removal runs from the highest index down so that the earlier indices still point
                // at the right entries.
                list7.Sort();
                list7.Reverse();
                foreach (int num2 in list7)
                {
                    int num3 = num2;
                    list2.RemoveAt(num3);
                    list3.RemoveAt(num3);
                }
                if (flag1)
                {
                    list2.Add(list5);
                    list3.Add(list6);
                }
            }
            List<BoolExpr> list9 = new List<BoolExpr>();
            foreach (List<BoolExpr> list10 in list2)
            {
                list9.Add(ctx.MkAnd(list10.ToArray()));
            }
            BoolExpr expr3 = ctx.MkOr(list9.ToArray());
            // The result is the OR of the kept cases, each an AND of its literals, joined by AND
            // with nonnegativity and d = r = 0.
            return ctx.MkAnd(new BoolExpr[] { expr3, expr1 });
        }

        public static bool CheckSatisfiability(Context ctx, LogicExpression pRLTC, Dictionary<string, int> pParameterConstraints, bool UsePercentageForWorstCase)
        {
            Dictionary<string, RealExpr> dictionary1 = new Dictionary<string, RealExpr>();
            Dictionary<RealExpr, int> dictionary2 = new Dictionary<RealExpr, int>();
            double num1 = 1.0;
            // With UsePercentageForWorstCase set, every parameter bound shrinks to 90% of its
            // given value.
            bool flag2 = !UsePercentageForWorstCase;
            if (!flag2)
            {
                num1 = 0.9;
            }
            Dictionary<string, int>.KeyCollection.Enumerator enumerator1 = pParameterConstraints.Keys.GetEnumerator();
            while (enumerator1.MoveNext())
            {
                string text1 = enumerator1.Current;
                dictionary1.Add(text1, ctx.MkRealConst(text1));
                // Each bound is scaled and then truncated toward zero by the int cast. For
                // example, 15 * 0.9 = 13.5 becomes 13, and 7 * 1.0 stays 7.
                dictionary2.Add(ctx.MkRealConst(text1), (int)(pParameterConstraints[text1] * num1));
            }
            dictionary1.Add("r", ctx.MkRealConst("r"));
            dictionary1.Add("d", ctx.MkRealConst("d"));
            BoolExpr expr1 = pRLTC.ToSMTExpression(ctx, dictionary1);
            // The array holds two bounds per parameter (<= bound and >= 0) plus r = 0 and d = 0.
            // With three parameters that is 3 * 2 + 2 = 8 slots.
            BoolExpr[] boolArray1 = new BoolExpr[dictionary2.Count * 2 + 2];
            RealExpr[] exprArray1 = new RealExpr[dictionary2.Count + 2];
            int num2 = 0;
            int num3 = 0;
            Dictionary<RealExpr, int>.Enumerator enumerator2 = dictionary2.GetEnumerator();
            while (enumerator2.MoveNext())
            {
                KeyValuePair<RealExpr, int> pair1 = enumerator2.Current;
                boolArray1[num2] = ctx.MkLe(pair1.Key, ctx.MkReal(pair1.Value));
                num2++;
                boolArray1[num2] = ctx.MkGe(pair1.Key, ctx.MkReal(0));
                // Non-negativity is also added to the consequent, so the constraint must hold
                // together with each parameter being >= 0.
                expr1 = ctx.MkAnd(new BoolExpr[] { expr1, ctx.MkGe(pair1.Key, ctx.MkReal(0)) });
                num2++;
                exprArray1[num3] = pair1.Key;
                num3++;
            }
            boolArray1[num2++] = ctx.MkEq(dictionary1["r"], ctx.MkReal(0));
            boolArray1[num2] = ctx.MkEq(dictionary1["d"], ctx.MkReal(0));
            exprArray1[num3++] = dictionary1["r"];
            exprArray1[num3] = dictionary1["d"];
            BoolExpr expr2 = ctx.MkAnd(boolArray1);
            // The check asks whether, for every value of the parameters and r and d, being inside
            // the bounds implies the constraint. A satisfiable answer therefore means the
            // constraint holds across the whole bounded box, not just at one point.
            BoolExpr expr3 = ctx.MkForall(exprArray1, ctx.MkImplies(expr2, expr1), 1, null, null, null, null);
            Solver solver1 = ctx.MkSolver((Symbol)null);
            solver1.Assert(new BoolExpr[] { expr3 });
            // No assumptions are passed. Both UNKNOWN and UNSATISFIABLE yield false, so only a
            // proven result returns true.
            Status status1 = solver1.Check(new Expr[0]);
            bool flag1 = false;
            switch (status1)
            {
                case Status.UNSATISFIABLE:
                    flag1 = false;
                    break;

                case Status.UNKNOWN:
                    flag1 = false;
                    break;

                case Status.SATISFIABLE:
                    flag1 = true;
                    break;
            }
            return flag1;
        }

        public static BoolExpr ConvertToSMTBoolExpr(string expr, Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            BoolExpr expr1 = null;
            List<string> list1 = new List<string>();
            bool flag1 = true;
            // A '|' anywhere splits the text first, so '&' binds tighter. For example, "x>=1 &
            // y<=2 | z>0" becomes (x>=1 and y<=2) or z>0. Each part is parsed again recursively.
            if (expr.Contains("|"))
            {
                list1 = expr.Split(new char[] { '|' }).ToList<string>();
                flag1 = false;
            }
            else
            {
                list1 = expr.Split(new char[] { '&' }).ToList<string>();
                flag1 = true;
            }
            if (list1.Count() <= 1)
            {
                // Two-character operators are tested before '<' and '>' so that "<=" is not cut at
                // '<'. '=' comes last. If no operator is found, null is returned.
                if (expr.Contains("<="))
                {
                    int num2 = expr.IndexOf("<=");
                    expr1 = ctx.MkLe(ConvertToSMTRealExpr(expr.Substring(0, num2).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(num2 + 2), ctx, parametersDictionary));
                }
                else if (expr.Contains(">="))
                {
                    int num3 = expr.IndexOf(">=");
                    expr1 = ctx.MkGe(ConvertToSMTRealExpr(expr.Substring(0, num3).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(num3 + 2), ctx, parametersDictionary));
                }
                else if (expr.Contains("<"))
                {
                    int num4 = expr.IndexOf('<');
                    expr1 = ctx.MkLt(ConvertToSMTRealExpr(expr.Substring(0, num4).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(num4 + 1), ctx, parametersDictionary));
                }
                else if (expr.Contains(">"))
                {
                    int num5 = expr.IndexOf('>');
                    expr1 = ctx.MkGt(ConvertToSMTRealExpr(expr.Substring(0, num5).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(num5 + 1), ctx, parametersDictionary));
                }
                else if (expr.Contains("="))
                {
                    int num6 = expr.IndexOf('=');
                    expr1 = ctx.MkEq(ConvertToSMTRealExpr(expr.Substring(0, num6).Trim(), ctx, parametersDictionary), ConvertToSMTRealExpr(expr.Substring(num6 + 1), ctx, parametersDictionary));
                }
            }
            else
            {
                expr1 = ConvertToSMTBoolExpr(list1[0].Trim(), ctx, parametersDictionary);
                if (flag1)
                {
                    for (int num1 = 1; num1 < list1.Count; num1++)
                    {
                        expr1 = ctx.MkAnd(new BoolExpr[] { expr1, ConvertToSMTBoolExpr(list1[num1].Trim(), ctx, parametersDictionary) });
                    }
                }
                else
                {
                    for (int num1 = 1; num1 < list1.Count; num1++)
                    {
                        expr1 = ctx.MkOr(new BoolExpr[] { expr1, ConvertToSMTBoolExpr(list1[num1].Trim(), ctx, parametersDictionary) });
                    }
                }
            }
            return expr1;
        }

        public static ArithExpr ConvertToSMTRealExpr(string expr, Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            ArithExpr expr1 = null;
            // Only '+' is understood between terms. A term is a whole-number constant, a name, or
            // a coefficient followed by a name. For example, "2x + y" becomes 2*x + y.
            List<string> list1 = expr.Split(new char[] { '+' }).ToList<string>();
            if (list1.Count <= 1)
            {
                string str1 = expr.Trim();
                int num1 = GetFirstVariableIndex(str1);
                if (num1 == -1)
                {
                    // int.Parse accepts only an integer here, so decimals or a leading '-' throw
                    // FormatException.
                    expr1 = ctx.MkReal(int.Parse(str1));
                }
                else if (num1 == 0)
                {
                    // A name that is not in parametersDictionary throws KeyNotFoundException.
                    expr1 = parametersDictionary[str1];
                }
                else
                {
                    // The text before the first non-digit is the coefficient, and the trimmed rest
                    // is the name. For example, "12 y" gives 12 * y.
                    ArithExpr[] exprArray1 = new ArithExpr[] { ctx.MkReal(int.Parse(str1.Substring(0, num1).Trim())), parametersDictionary[str1.Substring(num1).Trim()] };
                    expr1 = ctx.MkMul(exprArray1);
                }
            }
            else
            {
                ArithExpr[] exprArray2 = new ArithExpr[list1.Count];
                for (int num2 = 0; num2 < list1.Count; num2++)
                {
                    exprArray2[num2] = ConvertToSMTRealExpr(list1[num2].Trim(), ctx, parametersDictionary);
                }
                expr1 = ctx.MkAdd(exprArray2);
            }
            return expr1;
        }

        /// <summary>
        /// This returns the index of the first character that is not a digit, or -1 when all
        /// characters are digits or the string is empty. For example, "2x" gives 1, "x" gives 0 and
        /// "42" gives -1.
        /// </summary>
        public static int GetFirstVariableIndex(string expr)
        {
            int num1 = -1;
            for (int num2 = 0; num2 < expr.Length; num2++)
            {
                if ((expr[num2] < '0') || (expr[num2] > '9'))
                {
                    num1 = num2;
                    break;
                }
            }
            return num1;
        }

        public static string ApplyResultToString(ApplyResult rs)
        {
            return rs.ToString();
        }
    }
}
