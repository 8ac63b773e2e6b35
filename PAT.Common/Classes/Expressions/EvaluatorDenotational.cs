/*
 * Interprets expression trees against a valuation by recursive pattern matching: values evaluate
 * to themselves, variables and array elements are read from env.Variables, operators go through
 * Apply, and assignments and declarations write back into env. Failed reads, index checks, range
 * checks and type checks raise RuntimeException with a message that names the variable or
 * expression. The order within an expression is fixed: an array index is evaluated before the
 * right-hand side, and an operator's left operand before its right one.
 */
using PAT.Common.Classes.Expressions.ExpressionClass;

namespace PAT.Common.Classes.Expressions
{
    /// <summary>
    /// Evaluates expressions and runs programs in a valuation. A program changes the valuation it
    /// is given, so callers pass a clone. Faults of the model throw RuntimeException.
    /// </summary>
    public static class EvaluatorDenotational
    {
        public static ExpressionValue Evaluate(Expression exp, Valuation env)
        {
            switch (exp)
            {
                case ExpressionValue value:
                    return value;
                case Variable variable:
                    return Lookup(variable.VarName, env);
                case ArrayElement element:
                {
                    RecordValue array = LookupArray(element.ArrayName, env);
                    return array.Associations[IndexOf(element.ArrayName, array, element.Index, env)];
                }
                case PrimitiveApplication application:
                    return Apply(application, env);
                case Assignment assignment:
                {
                    // The variable is read first, so assigning to an undefined name throws instead
                    // of creating the variable.
                    Lookup(assignment.LeftHandSide, env);
                    ExpressionValue value = Evaluate(assignment.RightHandSide, env);
                    // The range check comes before the write, so a failed assignment leaves the
                    // variable unchanged.
                    CheckRange(assignment.LeftHandSide, value, env);
                    env.Variables.SetValue(assignment.LeftHandSide, value);
                    return value;
                }
                case ArrayAssignment assignment:
                {
                    RecordValue array = LookupArray(assignment.ArrayName, env);
                    int index = IndexOf(assignment.ArrayName, array, assignment.Index, env);
                    ExpressionValue value = Evaluate(assignment.RightHandSide, env);
                    // The range is looked up under the array's name, so it bounds every element of
                    // the array.
                    CheckRange(assignment.ArrayName, value, env);
                    // The element array is cloned and a new RecordValue is stored, so the old
                    // RecordValue object keeps its contents.
                    ExpressionValue[] values = (ExpressionValue[])array.Associations.Clone();
                    values[index] = value;
                    env.Variables.SetValue(assignment.ArrayName, new RecordValue(values));
                    return value;
                }
                case Sequence sequence:
                    // Runs the first part only for its effects; the sequence yields the value of
                    // the second part.
                    Evaluate(sequence.FirstPart, env);
                    return Evaluate(sequence.SecondPart, env);
                case LocalVariableDeclaration declaration:
                {
                    // Writes with no prior lookup or range check, so it can add a new variable or
                    // overwrite an existing one.
                    ExpressionValue value = Evaluate(declaration.Initializer, env);
                    env.Variables.SetValue(declaration.VarName, value);
                    return value;
                }
            }
            throw new RuntimeException("Cannot evaluate " + exp);
        }

        private static ExpressionValue Lookup(string name, Valuation env)
        {
            ExpressionValue value = env.Variables.GetContainsKey(name);
            // A null result is reported as an undefined variable.
            if (value == null)
            {
                throw new RuntimeException("Variable " + name + " is not defined.");
            }
            return value;
        }

        private static RecordValue LookupArray(string name, Valuation env)
        {
            RecordValue array = Lookup(name, env) as RecordValue;
            if (array == null)
            {
                throw new RuntimeException("Variable " + name + " is not an array.");
            }
            return array;
        }

        private static int IndexOf(string name, RecordValue array, Expression index, Valuation env)
        {
            int i = ToInt(Evaluate(index, env), name + "[" + index + "]");
            // An array of length 3 accepts indexes 0 to 2; index 3 throws with the message "out of
            // bounds 0..2".
            if (i < 0 || i >= array.Associations.Length)
            {
                throw new RuntimeException("Index " + i + " of array " + name + " is out of bounds 0.." + (array.Associations.Length - 1) + ".");
            }
            return i;
        }

        private static void CheckRange(string name, ExpressionValue value, Valuation env)
        {
            int[] range;
            IntConstant number = value as IntConstant;
            // Only integer values are checked, and only when a range is recorded for the name;
            // both bounds are inclusive, so with {0..5} the value 6 throws.
            if (number != null && env.VariableRanges != null && env.VariableRanges.TryGetValue(name, out range)
                && (number.Value < range[0] || number.Value > range[1]))
            {
                throw new RuntimeException("Value " + number.Value + " of variable " + name + " is out of its range {" + range[0] + ".." + range[1] + "}.");
            }
        }

        private static int ToInt(ExpressionValue value, object where)
        {
            IntConstant number = value as IntConstant;
            if (number == null)
            {
                throw new RuntimeException("An integer is expected in " + where + ", not " + value + ".");
            }
            return number.Value;
        }

        private static bool ToBool(ExpressionValue value, object where)
        {
            BoolConstant truth = value as BoolConstant;
            if (truth == null)
            {
                throw new RuntimeException("A boolean is expected in " + where + ", not " + value + ".");
            }
            return truth.Value;
        }

        private static ExpressionValue Apply(PrimitiveApplication application, Valuation env)
        {
            string op = application.Operator;
            // The left operand is evaluated first, even when the operator turns out to be unknown.
            ExpressionValue left = Evaluate(application.Argument1, env);
            if (application.Argument2 == null)
            {
                if (op == "!")
                {
                    return new BoolConstant(!ToBool(left, application));
                }
                if (op == "-")
                {
                    return new IntConstant(-ToInt(left, application));
                }
                throw new RuntimeException("Unknown operator " + op + " in " + application + ".");
            }

            if (op == "&&" || op == "||")
            {
                bool first = ToBool(left, application);
                // Short-circuit: true for || or false for && decides the result, and Argument2 is
                // never evaluated, so "false && a[99]" does not throw.
                if (first == (op == "||"))
                {
                    return new BoolConstant(first);
                }
                return new BoolConstant(ToBool(Evaluate(application.Argument2, env), application));
            }

            ExpressionValue right = Evaluate(application.Argument2, env);
            // Equality compares ExpressionID, so it applies to values of any kind, not only to
            // integers.
            if (op == "==")
            {
                return new BoolConstant(left.ExpressionID == right.ExpressionID);
            }
            if (op == "!=")
            {
                return new BoolConstant(left.ExpressionID != right.ExpressionID);
            }

            // Every remaining operator needs two integers; a boolean operand throws here.
            int a = ToInt(left, application);
            int b = ToInt(right, application);
            switch (op)
            {
                case "+": return new IntConstant(a + b);
                case "-": return new IntConstant(a - b);
                case "*": return new IntConstant(a * b);
                case "/":
                case "%":
                    if (b == 0)
                    {
                        throw new RuntimeException("Division by zero in " + application + ".");
                    }
                    // C# integer division truncates toward zero, and % takes the sign of the
                    // dividend: -7 / 2 is -3 and -7 % 2 is -1.
                    return new IntConstant(op == "/" ? a / b : a % b);
                case "<": return new BoolConstant(a < b);
                case "<=": return new BoolConstant(a <= b);
                case ">": return new BoolConstant(a > b);
                case ">=": return new BoolConstant(a >= b);
            }
            // Reached by any binary operator not listed above.
            throw new RuntimeException("Unknown operator " + op + " in " + application + ".");
        }
    }
}
