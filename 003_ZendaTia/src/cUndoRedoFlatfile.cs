/*
 * Keeps undo and redo history as two stacks of arbitrary objects. cUndoData describes a single
 * cell edit and cUndoTrace a before-and-after pair of lists for one trace. SaveUndo pushes an
 * entry and discards all redo history. For example, after saving A and then B, UndoLast returns B
 * and RedoLast returns B again, while a new save empties the redo stack.
 */
using System;
using System.Collections.Generic;

namespace ZendaTia
{
    public class UndoRedo
    {
        Stack<Object> UndoStack;
        Stack<Object> RedoStack;

        public UndoRedo()
        {
            UndoStack = new Stack<Object>();
            RedoStack = new Stack<Object>();
        }

        public void SaveUndo(Object UndoData)
        {
            UndoStack.Push(UndoData);
            RedoStack.Clear();
        }

        /// <summary>
        /// Returns the same object that RedoLast would hand back, or null when the stack is empty;
        /// the caller chooses the old or the new value to apply.
        /// </summary>
        public Object UndoLast()
        {
            Object UndoData = null;

            if (UndoStack.Count > 0)
            {
                UndoData = UndoStack.Pop();
                RedoStack.Push(UndoData);
            }

            return UndoData;
        }

        public Object RedoLast()
        {
            Object UndoData = null;

            if (RedoStack.Count > 0)
            {
                UndoData = RedoStack.Pop();
                UndoStack.Push(UndoData);
            }

            return UndoData;
        }
    }

    public class cUndoData
    {
        public int Row = 0;
        public int Col = 0;
        public Object OldValue = "";
        public Object NewValue = "";

        public cUndoData(int MyRow, int MyCol, Object MyOldValue, Object MyNewValue)
        {
            Row = MyRow;
            Col = MyCol;
            OldValue = MyOldValue;
            NewValue = MyNewValue;
        }
    }

    public class cUndoTrace
    {
        public int Trace = 0;
        public Object OldList;
        public Object NewList;

        public cUndoTrace(int MyTrace, Object MyOldList, Object MyNewList)
        {
            Trace = MyTrace;
            OldList = MyOldList;
            NewList = MyNewList;
        }
    }
}
