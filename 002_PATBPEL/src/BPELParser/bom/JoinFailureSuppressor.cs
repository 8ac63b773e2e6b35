/*
 * Turns the suppressJoinFailure attribute into a three-valued enum by looking it up in a static
 * string table.
 */
using System;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.utility;

namespace PAT.BPEL.BPELParser.bom
{
    public class JoinFailureSuppressor : BpelObject
    {
        public JoinFailureSuppressor(System.Xml.Linq.XElement el) : base(el) { }

        public enum SuppressJoinFailure
        {
            NOTSET, NO, YES
        }

        public static MyDictionary<String, SuppressJoinFailure> __suppressJoinFailure = new MyDictionary<String, SuppressJoinFailure>();

        /// <summary>
        /// The "" entry is never reached through getSuppressJoinFailure, because an empty attribute
        /// already yields the NOTSET default.
        /// </summary>
        static JoinFailureSuppressor()
        {
            __suppressJoinFailure.Add("yes", SuppressJoinFailure.YES);
            __suppressJoinFailure.Add("no", SuppressJoinFailure.NO);
            __suppressJoinFailure.Add("", SuppressJoinFailure.NOTSET);
        }

        public SuppressJoinFailure getSuppressJoinFailure()
        {
            // A missing attribute gives NOTSET, while "yes" and "no" map to YES and NO.
            return this.getAttribute<SuppressJoinFailure>("suppressJoinFailure", __suppressJoinFailure,
                   SuppressJoinFailure.NOTSET);
        }
    }
}
