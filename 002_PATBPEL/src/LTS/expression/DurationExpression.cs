/*
 * Holds a wait duration as both its source text and a parsed TimeSpan, converting it on demand
 * into whole units of the specification's current time unit.
 */
using System;
using System.Linq;
using System.Text;
using PAT.BPEL.Environment;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.Utility;
using PAT.Common.Classes.Expressions.ExpressionClass;
using System.Xml;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.SemanticModels.LTS;
using PAT.BPEL.Synthesis;
using static PAT.BPEL.Assertions.DataStore;

namespace PAT.BPEL.LTS.expression
{
    public class DurationExpression : Expression
    {
        public string expressionStr;
        public TimeSpan timeSpan;

        public int GetDelay()
        {
            // The unit is read at each call, so one expression gives different delays if the
            // option changes. Casting truncates: PT1.5S gives 1 in Seconds and 1500 in
            // MilliSeconds.
            Specification.TimeUnitType timeType = Specification.TimeUnit;
            int delay = -1;
            if (timeType == Specification.TimeUnitType.Seconds)
                delay = (int)timeSpan.TotalSeconds;
            else if (timeType == Specification.TimeUnitType.MilliSeconds)
                delay = (int)timeSpan.TotalMilliseconds;
            else
                throw new Exception("Not possible");
            return delay;
        }
        /// <summary>
        /// Surrounding single or double quotes are stripped, then the text is parsed as an XML
        /// Schema duration, so "'PT2S'" becomes two seconds; text that is not a valid duration
        /// throws.
        /// </summary>
        public DurationExpression(string expressionStr, ExpressionLanguage expression)
            : this(expressionStr, System.Xml.XmlConvert.ToTimeSpan(expressionStr.Trim(new char[] { '"', '\'' })), expression)
        {

        }
        public DurationExpression(string expressionStr, TimeSpan timeSpan, ExpressionLanguage expression)
            : base(expression)
        {
            this.expressionStr = expressionStr;
            this.timeSpan = timeSpan;
            StringBuilder bldr = new StringBuilder(50);
            bldr.Append("`36");
            bldr.Append(BPELUtility.GetProcessID(expressionStr));
            bldr.Append("$");
            bldr.Append(this.ProcessID);

            this.ProcessID = DataManager.InitializeProcessID(bldr.ToString());
        }
    }
}
