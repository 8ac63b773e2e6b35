/*
 * Collects the nodes of a built automaton in a dictionary keyed by integer ID, together with a
 * list of initial nodes and clock data. It adds edges to those nodes by event name.
 */
using System;
using System.Collections.Generic;
using PAT.TA.LTS;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.TA.Assertions
{
    public class TimedAutomataBuilded
    {
        //states
        public Dictionary<int, StateTA> States;
        /// <summary>
        /// This is a list, so more than one initial node can be registered.
        /// </summary>
        public List<StateTA> InitialState;

        //clocks
        public int[] ClockMaxValues;
        public int[] ClockLowerValues;
        public int[] ClockUpperValues;

        public Dictionary<String,short> ClockMapping;

        
        public TimedAutomataBuilded()
        {
            States = new Dictionary<int, StateTA>();
            InitialState = new List<StateTA>();
        }

        

        public void SetInitialState(StateTA init)
        {
            InitialState.Add(init);
        }


        //this state is always new, no need to check old
        public StateTA AddState(List<State> states)
        {
            // IDs come from the current count, so they run 0, 1, 2 as states are added; a key that
            // is already taken makes Dictionary.Add throw.
            int newID = States.Count;
            StateTA sta = new StateTA(states, newID);
            States.Add(newID, sta);
            return sta;
        }

        /// <summary>
        /// Stores the node under the current count without writing that number into the node's ID
        /// field.
        /// </summary>
        public void AddState(StateTA state)
        {
            int newID = States.Count;
            States.Add(newID, state);
           
        }

        /// <summary>
        /// Works like StateTA.AddTransition, but takes its arguments in a different order.
        /// </summary>
        public void AddTransition(StateTA currentState, string evt, StateTA target, Transition trans)
        {
            if(!(currentState.OutgoingTrans.ContainsKey(evt)))
            {
                currentState.OutgoingTrans.Add(evt, new List<KeyValuePair<Transition, StateTA>>());
            }
            currentState.OutgoingTrans[evt].Add(new KeyValuePair<Transition,StateTA>(trans, target));
        }

    }
}
