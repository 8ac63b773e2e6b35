/*
 * Represents a logical conjunction as a set of sub-expressions. Adding another AndExpression
 * merges its members into this set instead of nesting it, so a chain of Ands stays one flat level.
 * The conjunction renders as text joined by " And " and converts to a Z3 boolean formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using PAT.Common;
using Microsoft.Z3;

namespace PAT.BPEL.Exp
{
    public class AndExpression:LogicExpression
    {
        /// <summary>
        /// Clones each member into a new set, so the copy shares no sub-expression objects with
        /// this one.
        /// </summary>
        public override LogicExpression GetClone()
        {
            HashSet<LogicExpression> myExps = new HashSet<LogicExpression>();
            foreach (LogicExpression myExp in Exps)
            {
                myExps.Add(myExp.GetClone());
            }
            return new AndExpression(myExps);
        }
        public HashSet<LogicExpression> Exps = new HashSet<LogicExpression>();

        /// <summary>
        /// The given set is stored by reference, so later changes to it through either holder are
        /// seen by both.
        /// </summary>
        public AndExpression(HashSet<LogicExpression> exps)
        {
            Exps = exps;
        }
        /// <summary>
        /// A null lhs is allowed and yields a conjunction of rhs alone. Debug builds assert that
        /// rhs is not null.
        /// </summary>
        public AndExpression(LogicExpression lhs, LogicExpression rhs)
        {
            Debug.Assert(!(rhs == null));
            if (lhs != null)
                AddExpression(lhs);
            AddExpression(rhs);
        }
        /// <summary>
        /// Flattens nested conjunctions: adding (x And y) to {z} gives {z, x, y}, not {z, (x And
        /// y)}.
        /// </summary>
        public void AddExpression(LogicExpression myExp)
        {
            if (myExp is AndExpression)
            {
                AndExpression andExp = (AndExpression)myExp;
                Exps.UnionWith(andExp.Exps);
            }
            else
            {
                Exps.Add(myExp);
            }
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("(");
            string link = " And ";
            foreach (LogicExpression exp in Exps)
            {
                result.Append(exp.ToString());
                result.Append(link);
            }
            // Strips the trailing separator: for {a, b} the text becomes "(a And b)". An empty set
            // gives "()".
            if (Exps.Count > 0) result = result.Remove(result.Length - link.Length, link.Length);
            result.Append(")");
            return result.ToString();
        }

        public override BoolExpr ToSMTExpression(Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            BoolExpr[] exprs = new BoolExpr[Exps.Count];
            int index = 0;
            // Z3's And is used only for two or more members. A single member is returned as it is,
            // and an empty conjunction throws.
            if (Exps.Count >1)
            {
                foreach (var exp in Exps)
                {
                     exprs[index++]= exp.ToSMTExpression(ctx, parametersDictionary);
                }
                return ctx.MkAnd(exprs);
            }
            else if (Exps.Count == 1)
            {
                return Exps.First().ToSMTExpression(ctx, parametersDictionary);
            }
            else
            {
                throw new Exception("Impossible");
            }
            
        }
    }
}
