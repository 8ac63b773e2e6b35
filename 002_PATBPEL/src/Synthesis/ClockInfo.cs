/*
 * Collects timing constraints for synthesis. Each Add call appends a constraint built by
 * Constraint, and every call except AddParameterInquality also records the clock it bounds. The
 * lists are held by reference from the constructor, so additions are visible to whoever passed
 * them in.
 */
using System;
using System.Collections.Generic;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.BPEL.PPL;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.LTS.activity;

namespace PAT.BPEL.Synthesis
{
    public sealed class ClockInfo
    {
        /// <summary>
        /// Shared by all instances; GetNewAOID hands out 1, 2, 3 and so on, and because byte
        /// arithmetic is unchecked by default it wraps from 255 to 0.
        /// </summary>
        static byte AOID = 1;
        public List<byte> Clocks;
        public Valuation GlobalEnv;
        public List<Constraint> Constraints;
        
        public ClockInfo(Valuation globalEnv, List<byte> clocks, List<Constraint> constraints)
        {
            GlobalEnv = globalEnv;
            Clocks = clocks;
            Constraints = constraints;
        }

        public byte GetNewAOID()
        {
            byte aoid = ClockInfo.AOID;
            ClockInfo.AOID++;
            return aoid;
        }

        public void AddInequality(byte ClockID, DurationExpression forExpression)
        {
            AddInequality(ClockID, forExpression.GetDelay());
        }

        public void AddInequality(byte ClockID, int DelayTime)
        {
            // A clock bounded twice is listed twice, since Clocks is a plain list.
            Clocks.Add(ClockID);
            Constraints.Add(Constraint.inequality(ClockID, DelayTime));
        }

        public void AddParInequality(byte ClockID, ResponseTimeParameter parameter)
        {
            AddParInequality(ClockID, parameter.GetParamName());
        }

        public void AddParInequality(byte ClockID, String parameter)
        {
            Clocks.Add(ClockID);
            Constraints.Add(Constraint.parInequality(ClockID, parameter));
        }

        public void AddParameterInquality(ResponseTimeParameter parameter, int constant)
        {
            Constraints.Add(Constraint.parInequality(parameter.GetParamName(), constant));
        }

    }
}
