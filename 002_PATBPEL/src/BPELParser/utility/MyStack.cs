/*
 * Generic stack backed by a List whose last element is the top. Push appends, Pop and Peek read
 * the last index and throw on an empty stack, and enumeration runs from top to bottom. Example:
 * after pushing 1, 2 and 3, foreach yields 3, 2, 1, GetOldtoNewList gives [1, 2, 3] and
 * GetNewtoOldList gives [3, 2, 1].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace PAT.BPEL.BPELParser.utility
{
    public class MyStack<V>
    {
        private List<V> myStack = null;
        /// <summary>
        /// Copies the list, so later pushes and pops on either stack do not affect the other; the
        /// elements themselves are shared.
        /// </summary>
        public MyStack(MyStack<V> m)
        {
            myStack = new List<V>(m.getStackList());
        }
        public MyStack()
        {
            myStack = new List<V>();
        }

        /// <summary>
        /// Returns the live backing list, not a copy.
        /// </summary>
        public List<V> getStackList()
        {
            return myStack;
        }

        public int Count()
        {
            return myStack.Count;
        }

        public void Push(V value)
        {
            myStack.Add(value);
        }

        public V Pop()
        {
            V v = myStack[myStack.Count - 1];
            myStack.RemoveAt(myStack.Count - 1);
            return v;
        }

        public V Peek()
        {
            return myStack[myStack.Count - 1];
        }

        public bool isEmpty()
        {
            return myStack.Count == 0;
        }

        /// <summary>
        /// Reverses in place, so the old bottom becomes the top.
        /// </summary>
        public void reverse()
        {
            myStack.Reverse();
        }


        public List<V> GetOldtoNewList()
        {
            List<V> list = new List<V>(myStack);
            return list;
        }
        public List<V> GetNewtoOldList()
        {
            List<V> list = new List<V>(myStack);
            list.Reverse();
            return list;
        }

        //magic enumerator

        public IEnumerator GetEnumerator()
        {
            for (int i = myStack.Count - 1; i >= 0; i--)
                yield return myStack[i];
        }
    }
}
