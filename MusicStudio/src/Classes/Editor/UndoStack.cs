/*
 * Keeps a list of states and a position into it. PushState appends a state after dropping any
 * states past the position, Undo and Redo move the position and return the state there, and
 * Current reads that state. Undo and Redo return default(T) when they cannot move.
 */
using System.Collections.Generic;

namespace MusicStudio.Classes.Editor
{
    /// <summary>
    /// Generic data structure that maintains a history of a data structure. Used for Undo-Management
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class UndoStack<T>
    {
        /// <summary>
        /// Index of the current state; it is 0 both for an empty stack and for a stack with a
        /// single state.
        /// </summary>
        public int m_nPosition = 0;
        public List<T> m_stack = new List<T>();

        //----------------------------------------------------------------------
        public UndoStack()
        {
        }
        //----------------------------------------------------------------------
        public void PushState(T obj)
        {
            // undo was used before ?
            if (m_stack.Count > 0)
            {
                // Drops the states that Undo stepped back over: with A, B, C at position 0,
                // pushing D leaves A, D at position 1.
                while (m_nPosition + 1 < m_stack.Count)
                {
                    // remove all entries after position
                    m_stack.RemoveAt(m_stack.Count - 1);
                }
            }

            m_stack.Add(obj);
            m_nPosition = m_stack.Count - 1;
        }
        //----------------------------------------------------------------------
        public bool CanDoUndo { get { return m_nPosition > 0 && m_stack.Count > 1; } }
        //----------------------------------------------------------------------
        public bool CanDoRedo { get { return m_nPosition < m_stack.Count - 1; } }
        //----------------------------------------------------------------------
        public T Redo()
        {
            if (CanDoRedo)
            {
                m_nPosition++;
                return Current;
            }
            // For reference types this is null; check CanDoRedo first to tell a failed move from a
            // stored default.
            return default(T);
        }
        //----------------------------------------------------------------------
        public T Undo()
        {
            // CanDoUndo needs at least two states and a position above 0, so the first pushed
            // state is never undone past.
            if (CanDoUndo)
            {
                m_nPosition--;
                return Current;
            }
            return default(T);
        }
        //----------------------------------------------------------------------
        public void Clear()
        {
            m_nPosition = 0;
            m_stack.Clear();
        }
        //----------------------------------------------------------------------
        public bool IsEmpty { get { return m_stack.Count == 0; } }
        //----------------------------------------------------------------------
        public T Current
        {
            get
            {
                // Guards the index because m_nPosition and m_stack are public and can be changed
                // from outside.
                if (m_stack.Count > 0 && m_nPosition >= 0 && m_nPosition < m_stack.Count)
                    return m_stack[m_nPosition];
                return default(T);
            }

        }
        //----------------------------------------------------------------------
    }
}
