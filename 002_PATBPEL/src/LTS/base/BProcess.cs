using System;
using System.Collections.Generic;
using PAT.BPEL.LTS.activity;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.Environment;
using static PAT.BPEL.LTS.activity.PickReceive;
using PAT.BPEL.Synthesis;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;

namespace PAT.BPEL.LTS.@base
{
    /// <summary>
    /// Base of every LTS process node. Many members throw NotImplementedException, so subclasses
    /// must override whatever they use, ToString included.
    /// </summary>
    public class BProcess
    {
        /// <summary>
        /// Each process has its own unique process ID which used to identify a location in a process graph.
        /// </summary>
        public string ProcessID;

        public string GetProcessID()
        {
            return ProcessID;
        }

        public virtual void Execute()
        {
            throw new NotImplementedException();
        }

        public static bool IsStopProcess(BProcess act)
        {
            // A process stops only at a GoodState or a BadState.
            return act is GoodState || act is BadState;             
        }

        /// <summary>Get all start activities of a process</summary>
        /// <returns></returns>
        public virtual List<OnMessage> GetStartActivities()
        {
            return new List<OnMessage>();
        }

        public virtual BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            throw new NotImplementedException();
        }
        
        public virtual XElement ToXML(XMLFormatterInfo info)
        {
            // The default is null, so a subclass without an override contributes nothing to the
            // XML that Verify compares.
            return null;
        }

        public virtual string ToString(XMLFormatterInfo info)
        {
            throw new NotImplementedException();
        }      

        public override string ToString()
        {
            throw new NotImplementedException();
        }

        public virtual List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            throw new NotImplementedException();
        }

        public virtual List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            throw new NotImplementedException();
        }

        public virtual List<string> GetGlobalVariables()
        {
            return new List<string>(0);
        }

        public virtual List<string> GetChannels()
        {
            return new List<string>(0);
        }

        public virtual bool IsBDDEncodable()
        {
            return true;
        }

        /// <summary>Statically collect alphabets for all defined processes. The return value represents events actually used by the definition.</summary>
        public virtual HashSet<string> GetAlphabets(Dictionary<string, string> visitedDefinitionRefs)
        {
            return new HashSet<string>();
        }

        /// <summary>If the system contains multiple processes in one level of interleaving concurrency,
        /// we need to abstract their interaction</summary>
        public virtual bool MustBeAbstracted()
        {
            return false;
        }

        /// <summary>During template instantiation, process parameter will be replaced by values, and hence 
        /// constants will be substituted by values.</summary>
        public virtual BProcess ClearConstant(Dictionary<string, Expression> constMapping)
        {
            // The default returns null rather than this, so a subclass without an override loses
            // its node when constants are substituted.
            return null;
        }

        public virtual void SyncInput(ConfigurationWithChannelData eStep, List<SynthesizeConfiguration> list)
        {
        }

        public virtual void SyncOutput(Valuation GlobalEnv, List<ConfigurationWithChannelData> list)
        {
        }

        public virtual BProcess GetTopLevelConcurrency(List<String> visitedDef)
        {
            return null;
        }

        public virtual bool IsSkipProcess()
        {
            return false;
        }
    }
}
