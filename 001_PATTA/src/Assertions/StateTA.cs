/*
 * Represents one node of a built automaton as a group of underlying LTS states, an integer ID and
 * outgoing edges grouped by event name. Each event maps to a list of (transition, target) pairs,
 * so one event can lead to several targets. Edges are added through AddTransition, and
 * TauReachable then walks the τ edges from a node to collect the nodes that offer something other
 * than only τ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.TA.LTS;

namespace PAT.TA.Assertions
{
    public class StateTA
    {
        public List<State> BasicStates;

        public int ID;

        public Dictionary<string, List<KeyValuePair<Transition, StateTA>>> OutgoingTrans;

       

        /// <summary>
        /// With this constructor the ID stays 0, and TauReachable tells states apart by ID, so
        /// nodes it visits need distinct IDs.
        /// </summary>
        public StateTA(List<State> states)
        {
            BasicStates = states;
            OutgoingTrans = new Dictionary<string, List<KeyValuePair<Transition, StateTA>>>();
        }

        public StateTA(List<State> states, int id)
        {
            BasicStates = states;
            OutgoingTrans = new Dictionary<string, List<KeyValuePair<Transition, StateTA>>>();
            ID = id;
        }

        public override string ToString()
        {

            // With ID 3 and basic states named A and B, this yields "3(A)(B)".
            string ret = ID.ToString();
            foreach (State st in BasicStates)
            {
                ret += "(" + st.Name + ")";
            }
            return ret;
        }

        public void AddTransition(string evt, Transition trans, StateTA to)
        {
            if (!OutgoingTrans.ContainsKey(evt))
            {
                OutgoingTrans.Add(evt, new List<KeyValuePair<Transition, StateTA>>());
            }

            OutgoingTrans[evt].Add(new KeyValuePair<Transition, StateTA>(trans, to));

        }

        public bool ContainsTauTransition()
        {
            
            // Only the event keys are checked; a τ key counts even if its list is empty.
            foreach (KeyValuePair<string, List<KeyValuePair<Transition, StateTA>>> kvp in OutgoingTrans)
            {
                if (kvp.Key == "τ")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does a depth-first search over τ edges from this node and marks each node by ID before
        /// pushing it, so each node is expanded once. It returns nodes with no τ edge and nodes
        /// that have τ plus at least one other event. Nodes that offer only τ are passed through
        /// but not returned. For S0 -τ-&gt; S1, where S1 offers only a, the result is [S1].
        /// </summary>
        public List<StateTA> TauReachable()
        {
            List<StateTA> desiredStates = new List<StateTA>();

            Stack<StateTA> visiting = new Stack<StateTA>();
            List<int> alreadyVisited = new List<int>();

            visiting.Push(this);
            alreadyVisited.Add(ID);

            while (visiting.Count > 0)
            {

                StateTA activeNode = visiting.Pop();
                bool containsTau = activeNode.ContainsTauTransition();

                //firstly, the current state must contain tau transition
                if (containsTau)
                {

                    //secondly, stable determination
                    if (activeNode.OutgoingTrans.Count > 1)
                    {
                        desiredStates.Add(activeNode);
                    }

                    //even non-stable node must be visited for tau transition
                    foreach (KeyValuePair<Transition, StateTA> st in activeNode.OutgoingTrans["τ"])
                    {
                        if (!alreadyVisited.Contains(st.Value.ID))
                        {
                            alreadyVisited.Add(st.Value.ID);
                            visiting.Push(st.Value);
                            
                        }

                    }

                }
                else
                {
                    desiredStates.Add(activeNode);
                }

            }

            return desiredStates;

        }

    }
}
