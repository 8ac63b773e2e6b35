/*
 * Defines the expression tree nodes for variable and array reads, operator applications,
 * assignments, sequences and local declarations. Each constructor stores its fields first and then
 * sets ExpressionID from ToString, so the ID is the node's printed text. Because the fields are
 * public, changing one later leaves that ID describing the old text. GetVars gathers the names a
 * node reads or writes through the base VarsOf, which drops duplicates. PrimitiveApplication
 * prints with only the parentheses its operator precedence requires.
 */
using System.Collections.Generic;

namespace PAT.Common.Classes.Expressions.ExpressionClass
{
    /// <summary>A variable read: <c>x</c>.</summary>
    public class Variable : Expression
    {
        public string VarName;

        public Variable(string varName)
        {
            VarName = varName;
            ExpressionID = varName;
        }

        public override List<string> GetVars()
        {
            return new List<string> { VarName };
        }

        public override string ToString()
        {
            return VarName;
        }
    }

    /// <summary>An array element read: <c>queue[i]</c>.</summary>
    public class ArrayElement : Expression
    {
        public string ArrayName;
        public Expression Index;

        public ArrayElement(string arrayName, Expression index)
        {
            ArrayName = arrayName;
            Index = index;
            // Must come after the fields are set, because ToString reads ArrayName and Index.
            ExpressionID = ToString();
        }

        public override List<string> GetVars()
        {
            // The array name is wrapped in a Variable so it is counted as a variable and merged
            // without duplicates with the index's variables: queue[i] gives [queue, i], and
            // queue[queue] gives [queue].
            return VarsOf(new Variable(ArrayName), Index);
        }

        public override string ToString()
        {
            return ArrayName + "[" + Index + "]";
        }
    }

    /// <summary>
    /// An operator applied to one or two arguments: + - * / % == != &lt; &lt;= &gt; &gt;= &amp;&amp; ||,
    /// and the unary ! and - (Argument2 null).
    /// </summary>
    public class PrimitiveApplication : Expression
    {
        public string Operator;
        public Expression Argument1;
        /// <summary>
        /// Null marks a unary application such as !x or -x.
        /// </summary>
        public Expression Argument2;

        public PrimitiveApplication(string op, Expression argument1, Expression argument2)
        {
            Operator = op;
            Argument1 = argument1;
            Argument2 = argument2;
            ExpressionID = ToString();
        }

        public PrimitiveApplication(string op, Expression argument1) : this(op, argument1, null)
        {
        }

        public override List<string> GetVars()
        {
            return VarsOf(Argument1, Argument2);
        }

        public override string ToString()
        {
            if (Argument2 == null)
            {
                // A unary operand is wrapped at level 7, above every binary level (at most 6), so
                // any binary operand gets parentheses, as in -(a + b), while an atom or unary
                // operand prints bare, as in !!x.
                return Operator + Wrap(Argument1, 7, false);
            }
            int precedence = Precedence(Operator);
            // Both sides use the operator's own level, e.g. (a + b) * c: * is 6 and + is 5, so the
            // left side becomes "(a + b)".
            return Wrap(Argument1, precedence, false) + " " + Operator + " " + Wrap(Argument2, precedence, true);
        }

        private static string Wrap(Expression argument, int precedence, bool right)
        {
            PrimitiveApplication application = argument as PrimitiveApplication;
            if (application != null && application.Argument2 != null)
            {
                int inner = Precedence(application.Operator);
                // A looser inner operator always needs parentheses; an equal one needs them only
                // on the right, which reads chains as left-associative: (a - b) - c prints as a -
                // b - c, while a - (b - c) keeps its parentheses.
                if (inner < precedence || (right && inner == precedence))
                {
                    return "(" + argument + ")";
                }
            }
            return argument.ToString();
        }

        private static int Precedence(string op)
        {
            switch (op)
            {
                case "||": return 1;
                case "&&": return 2;
                case "==": case "!=": return 3;
                case "<": case "<=": case ">": case ">=": return 4;
                case "+": case "-": return 5;
                // Covers *, / and %, and any operator not listed above.
                default: return 6;
            }
        }
    }

    /// <summary>An assignment to a variable: <c>x = x + 1</c>.</summary>
    public class Assignment : Expression
    {
        public string LeftHandSide;
        public Expression RightHandSide;

        public Assignment(string leftHandSide, Expression rightHandSide)
        {
            LeftHandSide = leftHandSide;
            RightHandSide = rightHandSide;
            ExpressionID = ToString();
        }

        public override List<string> GetVars()
        {
            // The assigned name counts as a variable, so x = y + 1 gives [x, y].
            return VarsOf(new Variable(LeftHandSide), RightHandSide);
        }

        public override string ToString()
        {
            return LeftHandSide + " = " + RightHandSide;
        }
    }

    /// <summary>An assignment to an array element: <c>queue[count] = 3</c>.</summary>
    public class ArrayAssignment : Expression
    {
        public string ArrayName;
        public Expression Index;
        public Expression RightHandSide;

        public ArrayAssignment(string arrayName, Expression index, Expression rightHandSide)
        {
            ArrayName = arrayName;
            Index = index;
            RightHandSide = rightHandSide;
            ExpressionID = ToString();
        }

        public override List<string> GetVars()
        {
            // Gives the array name, then the index's variables, then the right side's, each once.
            return VarsOf(new Variable(ArrayName), Index, RightHandSide);
        }

        public override string ToString()
        {
            return ArrayName + "[" + Index + "] = " + RightHandSide;
        }
    }

    /// <summary>Two statements run in order: <c>a; b</c>.</summary>
    public class Sequence : Expression
    {
        public Expression FirstPart;
        public Expression SecondPart;

        public Sequence(Expression firstPart, Expression secondPart)
        {
            FirstPart = firstPart;
            SecondPart = secondPart;
            ExpressionID = ToString();
        }

        public override List<string> GetVars()
        {
            return VarsOf(FirstPart, SecondPart);
        }

        public override string ToString()
        {
            return FirstPart + "; " + SecondPart;
        }
    }

    /// <summary>
    /// A block-local variable, <c>var t = e</c>: running it adds t to the valuation; the
    /// transition (HasLocalVar) drops it after the program.
    /// </summary>
    public class LocalVariableDeclaration : Expression
    {
        public string VarName;
        public Expression Initializer;

        public LocalVariableDeclaration(string varName, Expression initializer)
        {
            VarName = varName;
            Initializer = initializer;
            ExpressionID = ToString();
        }

        public override List<string> GetVars()
        {
            // Only the initializer's variables; the declared name itself is not included. VarsOf
            // skips a null initializer, so the result is then empty.
            return VarsOf(Initializer);
        }

        public override string ToString()
        {
            return "var " + VarName + " = " + Initializer;
        }
    }
}
