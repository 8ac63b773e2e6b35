using System.Collections.Generic;
using System.Linq;
using PAT.BPEL.Exp;
using PAT.BPEL.PPL;
using PAT.BPEL.Utility;

namespace PAT.BPEL.Synthesis
{
    /// <summary>
    /// The delay accumulated along a path: a sum of response-time parameters (with their
    /// multiplicities) plus a fixed integer part. The placeholders r (the time measured at run time
    /// so far) and d (the time of the step in progress) stand for what is only known at run time.
    /// </summary>
    public class ResponseTimeDelay
    {
        public SortedDictionary<string, int> Parameters = new SortedDictionary<string, int>();
        public int Integer;

        public ResponseTimeDelay Clone()
        {
            return new ResponseTimeDelay() { Parameters = new SortedDictionary<string, int>(Parameters), Integer = Integer };
        }

        public void AddParameter(ResponseTimeParameter parameter)
        {
            string name = parameter.GetParamName();
            int coef;
            Parameters.TryGetValue(name, out coef);
            Parameters[name] = coef + 1;
        }

        public void AddInteger(int i)
        {
            Integer += i;
        }

        /// <summary>
        /// delay &lt;= limit.
        /// </summary>
        public Constraint ToResponseTimeConstraint(int limit)
        {
            Constraint c = Constraint.NewConstraints();
            c.AddAdditionInequality(TimerOperationType.LessThanOrEqualTo, Parameters.Keys.ToArray(), Parameters.Values.ToArray(), limit - Integer);
            return c;
        }

        /// <summary>
        /// delay &lt;= r + d, over the placeholders' parameter ids.
        /// </summary>
        public Constraint ToPlaceholderConstraint()
        {
            List<string> names = new List<string>(Parameters.Keys) { BPELConstant.PlaceHolder_Runtime, BPELConstant.PlaceHolder_Delay };
            List<int> coefs = new List<int>(Parameters.Values) { -1, -1 };
            Constraint c = Constraint.NewConstraints();
            c.AddAdditionInequality(TimerOperationType.LessThanOrEqualTo, names.ToArray(), coefs.ToArray(), -Integer);
            return c;
        }

        /// <summary>
        /// At a state on the way: while the time spent so far (r + d) is within this delay, the
        /// constraint of the rest of the paths (exp) still gives the limit.
        /// </summary>
        public LogicExpression ToNonTerminalLogicExp(LogicExpression exp)
        {
            return new ImpExpression(new ConstraintExpression(PlaceHolders() + " <= " + ToString()), exp);
        }

        /// <summary>
        /// At a good state: where the state is reachable, the time spent (r + d) is within the limit.
        /// </summary>
        public LogicExpression ToGoodStateLogicExp(Constraint rtConstraint, int limit)
        {
            return new ImpExpression(new ConstraintExpression(rtConstraint), new ConstraintExpression(PlaceHolders() + " <= " + limit));
        }

        private static string PlaceHolders()
        {
            return BPELConstant.PlaceHolder_Runtime + " + " + BPELConstant.PlaceHolder_Delay;
        }

        /// <summary>
        /// The sum in the form Z3.ConvertToSMTRealExpr reads, e.g. "2t_a + t_b + 5"; "0" when empty.
        /// </summary>
        public override string ToString()
        {
            List<string> terms = new List<string>();
            foreach (KeyValuePair<string, int> kv in Parameters)
            {
                terms.Add(kv.Value == 1 ? kv.Key : kv.Value + kv.Key);
            }
            if (Integer != 0 || terms.Count == 0)
            {
                terms.Add(Integer.ToString());
            }
            return string.Join(" + ", terms.ToArray());
        }
    }
}
