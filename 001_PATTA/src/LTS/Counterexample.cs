using System.Collections.Generic;
using PAT.TA.Assertions;

namespace PAT.TA.LTS
{
    /// <summary>
    /// The search stack that led to a violation; the entry on top is the last step.
    /// </summary>
    public class Counterexample
    {
        public Stack<StackEntry> ErrorStack = new Stack<StackEntry>();
    }

    /// <summary>
    /// A configuration on the search stack, the event that led to it and, once generated, its
    /// successors grouped by event.
    /// </summary>
    public class StackEntry
    {
        public TAConfiguration State;
        public string curevent;
        public Dictionary<string, List<TAConfiguration>> eventDic;

        public void GenerateSuccessors(StubbonSupport ss)
        {
            HashSet<string> stub, keys;
            eventDic = State.PorMakeOneMove(ss, out stub, out keys);
        }
    }
}
