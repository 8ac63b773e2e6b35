/*
 * Holds the model state used during exploration: scope variables in ScopesVar and message queues
 * in MsgQueDic, with most variable methods forwarding to ScopesVar. The three clone methods choose
 * which part gets GetClone and which is shared by reference with the new valuation. GetID joins
 * both parts' ID strings and maps each distinct string to a short number in ValutionHashTable, so
 * equal states share an ID. GetVariableClone exposes global variables as int or bool constants to
 * the common Valuation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.DataStructure;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.BPELParser.utility;

using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;
using PAT.BPEL.Utility;

namespace PAT.BPEL.Environment
{
    public class BPELValuation : Valuation
    {
        public ScopesVariable ScopesVar;
        public MessageQueueDic MsgQueDic;

        Dictionary<String, ChannelQueue> Channels;
        private StringDictionaryWithKey<ExpressionValue> Variables;

        public BPELValuation()
        {
            ScopesVar = new ScopesVariable();
            MsgQueDic = new MessageQueueDic();
        }

        /// <summary>
        /// Stores the given references as they are; cloning is done by the callers below.
        /// </summary>
        public BPELValuation(ScopesVariable scopesVar, MessageQueueDic msgQueDic)
        {
            ScopesVar = scopesVar;
            MsgQueDic = msgQueDic;
        }


        //------------------Variable--------------------------------------------//
        public SortedDictionary<string, BPELValue> GetGlobalVarDic()
        {
            return ScopesVar.GetGlobalVarDic();
        }

        public bool HasGlobalVars()
        {
            return ScopesVar.HasGlobalVars();
        }

        public List<string> GetGlobalVars()
        {
            return ScopesVar.GetGlobalVars();
        }

        public BPELValue resolveVariable(String s, ConfigInfo ci)
        {
            return ScopesVar.resolveVariable(s, ci);
        }

        public XMLValue resolveMessagePart(String variable, String part, ConfigInfo ci)
        {
            return ScopesVar.resolveMessagePart(variable, part, ci);
        }

        /// <summary>
        /// Only the scope variables are cloned; the new valuation holds the same MsgQueDic
        /// reference as this one.
        /// </summary>
        public BPELValuation GetBPELVariableClone()
        {
            return new BPELValuation(ScopesVar.GetClone(), MsgQueDic);
        }

        /// <summary>
        /// Only the queues are cloned; the same ScopesVar reference is shared with this valuation.
        /// </summary>
        public BPELValuation GetBPELChannelClone()
        {
            return new BPELValuation(ScopesVar, MsgQueDic.GetClone());
        }

        public BPELValuation GetBPELClone()
        {
            return new BPELValuation(ScopesVar.GetClone(), MsgQueDic.GetClone());
        }


        /// <summary>
        /// The assertion variables as int or bool values, so that conditions over them can be
        /// evaluated; one whose text is neither is left out.
        /// </summary>
        public override Valuation GetVariableClone()
        {
            Valuation valuation = new Valuation();
            foreach (KeyValuePair<string, BPELValue> pair in GetGlobalVarDic())
            {
                int i;
                bool b;
                // The cast throws InvalidCastException if a global value is not a SimpleTypeValue.
                SimpleTypeValue value = (SimpleTypeValue)pair.Value;
                // The int test runs first, so a value that passes both tests is stored as an int.
                if (value.isWeakInt(out i))
                    valuation.Variables.Add(pair.Key, new IntConstant(i));
                else if (value.isWeakBoolean(out b))
                    valuation.Variables.Add(pair.Key, new BoolConstant(b));
            }
            return valuation;
        }

        public void AddAssertVariable(string var, string value)
        {
            ScopesVar.AddAssertVariable(var, value);
        }

        public string InitScopeVariables(MyDictionary<String, Scope.Variable> scopeVar, BPELValuation GlobalEnv, ConfigInfo ci)
        {
            return ScopesVar.InitScopeVariables(scopeVar, GlobalEnv, ci);

        }

        /* Removes all of the scope variables and channels from the environment. */
        public void RemoveScopeVariables(ConfigInfo ci)
        {
            ScopesVar.RemoveScopeVariables(ci);
        }


        //------------------Valuation----------------------------------------------//


        public override string GetID()
        {
            // The full key joins the two parts with "$", e.g. "a" and "b" give "a$b".
            ID = ScopesVar.GetIDString() + "$" + MsgQueDic.GetIDString();

            String ValutionId = ValutionHashTable.GetContainsKey(ID);
            // A key seen for the first time gets the current table count as its number, so the
            // first state is "0" and the next new one "1".
            if (ValutionId == null)
            {
                //add to hash table
                ValutionId = ValutionHashTable.Count.ToString();
                ValutionHashTable.Add(ID, ValutionId);
            }
            // ID is overwritten with the short number, so after this call the field no longer
            // holds the long key.
            ID = ValutionId;
            return ID;
        }

        public string GetID(string prefix)
        {
            // E.g. prefix "P" and number 3 give "P$3".
            return prefix + "$" + GetID();
        }


        public override bool IsEmpty()
        {

            // Empty only when both the variables and the queues are empty.
            return (ScopesVar.IsEmpty() && MsgQueDic.IsEmpty());
        }

        public bool IsVariableEmpty()
        {
            return ScopesVar.IsEmpty();
        }

        public bool IsQueueEmpty()
        {
            return (MsgQueDic.IsEmpty());
        }

        //------------------Object----------------------------------------------//
        public override string ToString()
        {
            // Writes the queue section, then the variable section; each is left out when empty, so
            // a fully empty valuation gives an empty string.
            StringBuilder sb = new StringBuilder();

            if (!MsgQueDic.IsEmpty())
            {
                sb.AppendLine("------------");
                sb.AppendLine("Queue");
                sb.AppendLine("------------");
                sb.AppendLine(MsgQueDic.ToString());
                sb.AppendLine("");
            }

            if (!ScopesVar.IsEmpty())
            {
                sb.AppendLine("------------");
                sb.AppendLine("Variable");
                sb.AppendLine("------------");
                sb.AppendLine(ScopesVar.ToString());
            }
            return sb.ToString();

        }


    }
}
