using System.Collections.Generic;

namespace EB.Collections
{
    /// <summary>
    /// A list used as a stack: the top is the last entry, and it stays indexable from the bottom
    /// (index 0) up.
    /// </summary>
    public class Stack<T> : List<T>
    {
        /// <summary>The top entry; throws on an empty stack.</summary>
        public T Peek()
        {
            if (Count == 0)
            {
                throw new System.InvalidOperationException("Stack is empty");
            }
            return this[Count - 1];
        }
    }
}
