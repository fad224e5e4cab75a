/*
 * Keeps one shared pair of stacks of undo records, reached through Instance. The most recently
 * pushed record sits on top of each stack.
 */
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoManagement
    {
        private static UndoRedoManagement instance;

        /// <summary>
        /// The instance is created on first access and reused afterwards. The constructor is
        /// private, so this is the only way to obtain one.
        /// </summary>
        public static UndoRedoManagement Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UndoRedoManagement();
                }

                return instance;
            }
        }

        public Stack<UndoRedoDataItemBase> UndoList
        {
            get;
        }

        public Stack<UndoRedoDataItemBase> RedoList
        {
            get;
        }

        private UndoRedoManagement()
        {
            UndoList = new Stack<UndoRedoDataItemBase>();
            RedoList = new Stack<UndoRedoDataItemBase>();
        }

        /// <summary>
        /// Pushes only onto UndoList and leaves RedoList unchanged. Both stacks are exposed, so
        /// popping and moving records between them is left to callers.
        /// </summary>
        public void Add(UndoRedoDataItemBase di)
        {
            UndoList.Push(di);            
        }
    }
}
