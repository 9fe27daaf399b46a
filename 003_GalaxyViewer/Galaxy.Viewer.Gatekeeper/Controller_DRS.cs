/*
 * Keeps a list of callbacks, each with a progress share and a run order, and runs one per RunNext
 * call. Callers subscribe tasks, order them by RunOrder with SortList, and sum the shares with
 * GetProgressMax for a progress bar total.
 */
using System;
using System.Collections.Generic;

namespace Galaxy.Viewer.Gatekeeper
{
    internal class Controller_DRS
    {
        /// <summary>
        /// -1 means no task has run yet or the list has been finished.
        /// </summary>
        internal int CurrentIndex;
        internal bool Active;

        internal float CurrentTaskProgChunk { get { return Convert.ToSingle(DRSTaskList[CurrentIndex].ProgressChunk); } }

        readonly List<DRS_Task> DRSTaskList;

        internal Controller_DRS() 
        {
            DRSTaskList = new List<DRS_Task>();
            CurrentIndex = -1;
        }

        /// <summary>
        /// Sums every task's share; shares of 10 and 30 give 40.
        /// </summary>
        internal int GetProgressMax()
        {
            int temp = 0;

            foreach (DRS_Task dRS in DRSTaskList)
            {
                temp += dRS.ProgressChunk;
            }

            return temp;
        }
        internal void SortList()
        {
            DRSTaskList.Sort();
        }
        internal void Subscribe(int progChunk, Enum_DRSOrder order, Delegate_GenericCallback method)
        {
            DRSTaskList.Add(new DRS_Task(progChunk, order, method));
        }
        /// <summary>
        /// Returns false after invoking the next task, and true once past the end, after resetting
        /// to -1. With two tasks, calls one and two run them and call three returns true.
        /// </summary>
        internal bool RunNext()
        {
            CurrentIndex++;
            Active = CurrentIndex < DRSTaskList.Count;

            if(Active)
            {
                DRSTaskList[CurrentIndex].Event.Invoke();
                return false;
            }
            else
            {
                CurrentIndex = -1;
                return true;
            }
        }
    }
    internal struct DRS_Task : IComparable<DRS_Task>
    {
        internal int ProgressChunk;
        internal Enum_DRSOrder RunOrder;
        internal Delegate_GenericCallback Event;

        internal DRS_Task(int progChunk, Enum_DRSOrder order, Delegate_GenericCallback method)
        {
            ProgressChunk = progChunk;
            RunOrder = order;
            Event = method;
        }

        /// <summary>
        /// Compares RunOrder only; List.Sort is not stable, so tasks with equal order can run in
        /// either order.
        /// </summary>
        public int CompareTo(DRS_Task other)
        {
            return RunOrder.CompareTo(other.RunOrder);
        }
    }
}
