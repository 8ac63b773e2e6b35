/*
 * Holds the context for evaluating one step: a stack of enclosing LTS activities and helpers that
 * read it. PeekScopeName returns the name of the first Scope found while enumerating the stack, or
 * an empty string if there is none. JoinScopeNamesOrLocalAddr walks the stack from oldest to
 * newest and builds a path of scope local addresses or names, joined by
 * BPELConstant.ScopeNamesDelimiter and optionally followed by a counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAT.BPEL.LTS.@base;
using System.Xml.Linq;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.Utility;



namespace PAT.BPEL
{
    public class ConfigInfo
    {
        //These two term cannot refer to any WSDL nor its methods.
        public Boolean withWSDL()
        {
            // True when the specification is not data-abstracted. While.MoveOneStep evaluates its
            // condition only in this case and throws otherwise.
            return !Specification.IsDataAbstracted;
        }

        //This method return the name of the latest Scope
        public String PeekScopeName()
        {
            return PeekName(Type.Scope);
        }

        private String PeekName(Type type)
        {
            // Returns at the first match in the enumeration order of Activities, or an empty
            // string if no activity of the requested kind is found.
            foreach (PAT.BPEL.LTS.@base.Activity activity in this.Activities)
            {
                if (type == ConfigInfo.Type.Scope && activity is PAT.BPEL.LTS.activity.Scope)
                {
                    return ((PAT.BPEL.LTS.activity.Scope)activity).name;
                }
                else if (type == ConfigInfo.Type.Flow && activity is PAT.BPEL.LTS.activity.Flow)
                {
                    return ((PAT.BPEL.LTS.activity.Flow)activity).name;
                }
            }
            return "";
        }

        /// <summary>
        /// Stack of the activities that the current configuration is nested in. Both PeekName and
        /// JoinNamesOrLocalAddr read this stack.
        /// </summary>
        public PAT.BPEL.BPELParser.utility.MyStack<PAT.BPEL.LTS.@base.Activity> Activities = new PAT.BPEL.BPELParser.utility.MyStack<PAT.BPEL.LTS.@base.Activity>();

        public enum Type
        {
            Scope, Flow
        }

        public String JoinScopeNamesOrLocalAddr()
        {
            return JoinNamesOrLocalAddr(Type.Scope, "");
        }

        public String JoinScopeNamesOrLocalAddr(String counter)
        {
            return JoinNamesOrLocalAddr(Type.Scope, counter);
        }

        private String JoinNamesOrLocalAddr(Type type, String counter)
        {
            StringBuilder sb = new StringBuilder();

            // Walks the list from oldest to newest, so the path starts from the outermost recorded
            // scope.
            List<PAT.BPEL.LTS.@base.Activity> list = Activities.GetOldtoNewList();
            foreach (PAT.BPEL.LTS.@base.Activity activity in list)
            {
                if (type == ConfigInfo.Type.Scope && activity is PAT.BPEL.LTS.activity.Scope)
                {
                    Scope tempScope = (PAT.BPEL.LTS.activity.Scope)activity;
                    // A scope that has a local address contributes that address and the walk
                    // continues. A scope without one contributes its name and ends the walk, and
                    // it must be the last Scope in the list or an exception is thrown. Example:
                    // scope A with address X, then scope B without one, gives X, delimiter, B,
                    // delimiter.
                    if (!String.IsNullOrEmpty(tempScope.scopeLocalAddress))
                    {
                        sb.Append(tempScope.scopeLocalAddress);
                        sb.Append(BPELConstant.ScopeNamesDelimiter);
                    }
                    else
                    {
                        sb.Append(tempScope.name);
                        sb.Append(BPELConstant.ScopeNamesDelimiter);
                        // IndexOf returns the first position equal to this activity, and only
                        // later entries are checked for another Scope.
                        int indexOfCurPosition = list.IndexOf(activity);

                        for (int i = indexOfCurPosition + 1; i < list.Count; i++)
                        {
                            if (list[i] is Scope)
                            {
                                throw new Exception("Not Possible");
                            }
                        }
                        break;
                    }
                }
                else if (type == ConfigInfo.Type.Flow && activity is PAT.BPEL.LTS.activity.Flow)
                {
                    // Mirrors the scope branch, using flowLocalAddress and a check for any later
                    // Flow.
                    PAT.BPEL.LTS.activity.Flow tempFlow = (PAT.BPEL.LTS.activity.Flow)activity;
                    if (!String.IsNullOrEmpty(tempFlow.flowLocalAddress))
                    {
                        sb.Append(tempFlow.flowLocalAddress);
                        sb.Append(BPELConstant.ScopeNamesDelimiter);
                    }
                    else
                    {
                        sb.Append(tempFlow.name);
                        sb.Append(BPELConstant.ScopeNamesDelimiter);
                        int indexOfCurPosition = list.IndexOf(activity);

                        for (int i = indexOfCurPosition + 1; i < list.Count; i++)
                        {
                            if (list[i] is PAT.BPEL.LTS.activity.Flow)
                            {
                                throw new Exception("Not Possible");
                            }
                        }
                        break;
                    }
                }
            }

            // Removes the final character so the path does not end with the delimiter that every
            // part leaves after itself. An empty builder stays empty.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            // The counter is appended directly with no delimiter in between, so a path X,B with
            // counter 3 ends in B3.
            if (!String.IsNullOrEmpty(counter))
            {
                sb.Append(counter);
            }

            return sb.ToString();
        }
    }
}
