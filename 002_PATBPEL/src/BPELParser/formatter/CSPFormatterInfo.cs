/*
 * Generates numbered names for constructs during CSP generation, keeping one counter per Construct
 * value, and converts block rates to float, switching them to an infinite block rate when
 * goInfinite is set. It also carries a list of definitions.
 */
using System;
using System.Collections.Generic;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.Utility;

namespace PAT.BPEL.BPELParser.formatter
{
    #region SummaryCSPFormatter
    /* An additional class */
    public class CSPFormatterInfo
    {

        /// <summary>
        /// Indexed by each Construct's integer value; the constructor adds one zero per enum
        /// member, so the list length matches the enum.
        /// </summary>
        private List<int> constructCounter = new List<int>();

        /// <summary>
        /// Member order fixes each construct's index into constructCounter.
        /// </summary>
        public enum Construct { Process, Scope, Flow, Sequence, Invoke, Receive, Reply, OnAlarm, If, While };


        public CSPFormatterInfo()
        {
            Type classType = typeof(Construct);
            int length = Enum.GetValues(classType).Length;

            for (int i = 0; i < length; i++)
            {
                constructCounter.Add(0);
            }
        }


        //this is for the system code to generate all possible CSP Process between functions 
        public List<Definition> defs = new List<Definition>();

        public bool goInfinite = false;
        /// <summary>
        /// Converts the rate to float; when goInfinite is set, the float is passed through
        /// BPELUtility.GetInfiniteBlockRate first.
        /// </summary>
        public float GetRealBlockRate(double rate)
        {
            if (!goInfinite)
                return System.Convert.ToSingle(rate);
            else return BPELUtility.GetInfiniteBlockRate(System.Convert.ToSingle(rate));
        }

        /// <summary>
        /// The counter is read before it is incremented, so the first Invoke gives "Invoke0" and
        /// the next "Invoke1"; each construct counts on its own.
        /// </summary>
        public string getNewConstructName(Construct constructName)
        {
            int intConsName = (int)constructName;
            String name;
            name = constructName.ToString() + constructCounter[intConsName];
            constructCounter[intConsName]++;
            return name;
        }
    }
    #endregion
}
