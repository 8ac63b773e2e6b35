/*
 * Exercises the expression evaluator over a small Valuation: evaluation and printing of nested
 * operators, runtime errors that name the faulty variable, programs run on a cloned valuation,
 * channel event IDs and StringDictionary growth. Env gives each test the same variables, with
 * ranges on count and on queue's elements.
 */
using System.Collections.Generic;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.Expressions.ExpressionClass;
using Xunit;

namespace PAT.Tests.Common
{
    public class EvaluatorTests
    {
        /// <summary>
        /// b stays null for the unary operators ! and -.
        /// </summary>
        static Expression Op(string op, Expression a, Expression b = null) => new PrimitiveApplication(op, a, b);
        static Expression I(int v) => new IntConstant(v);
        static Expression V(string name) => new Variable(name);

        static Valuation Env()
        {
            Valuation env = new Valuation();
            env.Variables.Add("x", new IntConstant(5));
            env.Variables.Add("L", new BoolConstant(true));
            env.Variables.Add("count", new IntConstant(0));
            env.Variables.Add("queue", new RecordValue(new ExpressionValue[] { new IntConstant(0), new IntConstant(0) }));
            env.VariableRanges = new Dictionary<string, int[]> { { "count", new[] { 0, 2 } }, { "queue", new[] { 0, 1 } } };
            return env;
        }

        static ExpressionValue Eval(Expression e, Valuation env) => EvaluatorDenotational.Evaluate(e, env);

        [Fact]
        public void NestedOperatorsEvaluateAndPrintWithPrecedence()
        {
            Valuation env = Env();
            // x - (2 - 1) * 3 == 2 && !(x % 2 == 0) || false
            Expression e = Op("||", Op("&&", Op("==", Op("-", V("x"), Op("*", Op("-", I(2), I(1)), I(3))), I(2)),
                Op("!", Op("==", Op("%", V("x"), I(2)), I(0)))), new BoolConstant(false));
            // With x = 5: 5 - (1 * 3) == 2 is true, 5 % 2 == 0 is false so its negation is true,
            // and the whole is true.
            Assert.True(((BoolConstant)Eval(e, env)).Value);
            Assert.Equal("x - (2 - 1) * 3 == 2 && !(x % 2 == 0) || false", e.ToString());
            // 7 / (9 - 5) is 7 / 4, which integer division makes 1.
            Assert.Equal(1, ((IntConstant)Eval(Op("/", I(7), Op("-", I(9), V("x"))), env)).Value);
            // The unary minus gives -5, which is not >= 0.
            Assert.False(((BoolConstant)Eval(Op(">=", Op("-", V("x")), I(0)), env)).Value);
            // && does not evaluate its right side when the left is false.
            Assert.False(((BoolConstant)Eval(Op("&&", Op("!", V("L")), Op("==", V("undefined"), I(0))), env)).Value);
        }

        [Fact]
        public void ModelFaultsThrowNamingTheirCause()
        {
            Valuation env = Env();
            // y is not declared in the valuation.
            Assert.Contains("y", Assert.Throws<RuntimeException>(() => Eval(new Assignment("y", I(1)), env)).Message);
            // queue has two elements, so index 2 is past its end.
            Assert.Contains("queue", Assert.Throws<RuntimeException>(() => Eval(new ArrayElement("queue", I(2)), env)).Message);
            Assert.Contains("queue", Assert.Throws<RuntimeException>(() => Eval(new ArrayAssignment("queue", I(-1), I(0)), env)).Message);
            // count - 1 is -1, below count's range 0..2.
            Assert.Contains("count", Assert.Throws<RuntimeException>(() => Eval(new Assignment("count", Op("-", V("count"), I(1))), env)).Message);
            // 2 lies above the element range 0..1.
            Assert.Contains("queue", Assert.Throws<RuntimeException>(() => Eval(new ArrayAssignment("queue", I(0), I(2)), env)).Message);
            // count is 0, so x % count divides by zero.
            Assert.Contains("zero", Assert.Throws<RuntimeException>(() => Eval(Op("%", V("x"), V("count")), env)).Message);
        }

        [Fact]
        public void ProgramChangesOnlyTheClone()
        {
            Valuation env = Env();
            string id = env.GetID("s");
            Valuation clone = env.GetVariableClone();
            Expression program = new Sequence(new LocalVariableDeclaration("t", I(1)),
                new Sequence(new ArrayAssignment("queue", V("count"), V("t")), new Assignment("count", Op("+", V("count"), V("t")))));
            Eval(program, clone);
            Assert.Equal("[1,0]", clone.Variables["queue"].ToString());
            Assert.Equal(1, ((IntConstant)clone.Variables["count"]).Value);
            // The local t stays in the clone's variables after the program ends.
            Assert.True(clone.Variables.ContainsKey("t"));
            Assert.Equal("[0,0]", env.Variables["queue"].ToString());
            Assert.False(env.Variables.ContainsKey("t"));
            // The original's ID is unchanged, while the clone's changed values give a different
            // ID.
            Assert.Equal(id, env.GetVariableClone().GetID("s"));
            Assert.NotEqual(id, clone.GetID("s"));
            Assert.Equal(new[] { "queue", "count", "t" }, program.GetVars());
        }

        [Fact]
        public void ChannelEventTakesItsIndexFromTheValuation()
        {
            Valuation env = Env();
            ChannelOutputEvent send = new ChannelOutputEvent("appr", new Expression[] { V("x") });
            ChannelInputEvent receive = new ChannelInputEvent("appr", new Expression[] { Op("+", I(4), I(1)) });
            // GetID keeps the index expression as written, while GetEventID evaluates it in the
            // valuation, so x and 4 + 1 both become 5.
            Assert.Equal("appr[x]", send.GetID());
            Assert.Equal("appr[5]", send.GetEventID(env));
            Assert.Equal(send.GetEventID(env), receive.GetEventID(env));
        }

        [Fact]
        public void StringDictionaryKeepsEntriesWhenItGrows()
        {
            StringDictionary<int> table = new StringDictionary<int>();
            for (int i = 0; i < 100; i++)
                table.Add("k" + i, i);
            table.SetValue("k7", 70);
            int slots = 0;
            // Counting filled slots shows each of the 100 keys in exactly one entry, none lost or
            // duplicated.
            foreach (StringDictionaryEntryWithKey<int> entry in table._entries)
                if (entry != null) slots++;
            Assert.Equal(100, table.Count);
            Assert.Equal(100, slots);
            Assert.Equal(70, table["k7"]);
            // For a present key, GetContainsKey returns its stored value here, 99.
            Assert.Equal(99, table.GetContainsKey("k99"));
            Assert.False(table.ContainsKey("k100"));
        }
    }
}
