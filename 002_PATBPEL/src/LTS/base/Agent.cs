/*
 * Describes a process step by the links entering and leaving it, the variables it reads and
 * writes, and the agents nested in it. It derives a ProcessID from those five sets. The copy
 * constructor takes over the other agent's sets and then computes the ID, so agents with equal set
 * contents pass the same key to DataManager.InitializeProcessID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.Environment;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.Utility;
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.LTS.scope;
using Variable = PAT.BPEL.LTS.activity.Scope.Variable;



namespace PAT.BPEL.LTS.@base
{
    public class Agent : BProcess
    {
        // 此BExpr对应的Process上所有的Incoming和Outgoing Links
        public HashSet<Link> incomingLinks = new HashSet<Link>();
        public HashSet<Link> outgoingLinks = new HashSet<Link>();
        public HashSet<Variable> variableRd = new HashSet<Variable>();
        public HashSet<Variable> variableWr = new HashSet<Variable>();
        public HashSet<Agent> nested = new HashSet<Agent>();

        public Agent(Agent agt)
        {
            // With a null argument the sets stay empty and no ID is generated.
            if (agt != null)
            {
                // The sets are assigned by reference, so this agent and agt share them; a later
                // change through either affects both, and the ID is not recomputed.
                this.incomingLinks = agt.incomingLinks;
                this.outgoingLinks = agt.outgoingLinks;
                this.variableRd = agt.variableRd;
                this.variableWr = agt.variableWr;
                this.nested = agt.nested;
                generateID();
            }
        }

        /// <summary>
        /// Builds a fixed prefix, then each group's IDs, each followed by $. One extra $ closes
        /// each of the first four groups, so the same ID in different groups gives a different key;
        /// e.g. incoming IDs L1 and L2 with all else empty give `03L1$L2$$$$$.
        /// </summary>
        private void generateID()
        {
            // Assertion: Agent对象只要各项的属性相同，生成一个新的ID的结果就是完全相同的
            StringBuilder sb = new StringBuilder(50);
            sb.Append("`03");
            // HashSet order is not defined, so each group is taken in order of its IDs to give
            // equal contents one key.
            foreach (Link lin in incomingLinks.OrderBy(l => BPELUtility.GetProcessID(l).ToString(), StringComparer.Ordinal))
            {
                sb.Append(BPELUtility.GetProcessID(lin));
                sb.Append("$");
            }
            sb.Append("$");
            foreach (Link lin in outgoingLinks.OrderBy(l => BPELUtility.GetProcessID(l).ToString(), StringComparer.Ordinal))
            {
                sb.Append(BPELUtility.GetProcessID(lin));
                sb.Append("$");
            }
            sb.Append("$");
            foreach (Variable var in variableRd.OrderBy(v => BPELUtility.GetProcessID(v).ToString(), StringComparer.Ordinal))
            {
                sb.Append(BPELUtility.GetProcessID(var));
                sb.Append("$");
            }
            sb.Append("$");
            foreach (Variable var in variableWr.OrderBy(v => BPELUtility.GetProcessID(v).ToString(), StringComparer.Ordinal))
            {
                sb.Append(BPELUtility.GetProcessID(var));
                sb.Append("$");
            }
            sb.Append("$");
            foreach (Agent agt in nested.OrderBy(a => BPELUtility.GetProcessID(a).ToString(), StringComparer.Ordinal))
            {
                sb.Append(BPELUtility.GetProcessID(agt));
                sb.Append("$");
            }

            ProcessID = DataManager.InitializeProcessID(sb.ToString());
        }

        public Agent(OAgent agt, LTSFormatterInfo info)
        {
            this.generateID();
        }

    }
}
