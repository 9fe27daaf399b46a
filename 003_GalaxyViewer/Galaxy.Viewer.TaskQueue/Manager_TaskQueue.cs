using Galaxy.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Galaxy.Viewer.TaskQueue
{
    internal class Manager_TaskQueue : ManagerBase
    {

        #region [ Fields ]

        internal bool IsRunning { get; set; }

        private readonly object Lock_Queue;
        private readonly Queue<TaskQueueWorkItem> UpdateTaskQueue;
        private readonly Thread Thread_Background;
        private readonly TaskQueueWorker TaskQueue_Background;
        private readonly int ThreadID_Loop;
        private readonly int ThreadID_Background;

        #endregion

        #region [ Thread Events ]

        /// <summary>
        /// Retrieve our calling thread ID type so events backgound threads can avoid conflicts
        /// </summary>
        internal Enum_Thread CallingThreadID
        {
            get
            {
                // Check loop first and network threads are the extreme
                if (Thread.CurrentThread.ManagedThreadId == ThreadID_Loop)
                {
                    return Enum_Thread.Loop;
                }
                else if (Thread.CurrentThread.ManagedThreadId == ThreadID_Background)
                {
                    return Enum_Thread.Background;
                }
                else
                {
                    // Any thread other than the loop and background threads, including unrelated
                    // ones, reports as NetworkPool.
                    return Enum_Thread.NetworkPool;
                }
            }
        }

        #endregion

        #region [ Constructor ]

        /// <summary>
        /// Construct on the loop thread: ThreadID_Loop records the constructing thread, and
        /// CallingThreadID compares against it.
        /// </summary>
        internal Manager_TaskQueue()
        {
            Lock_Queue = new object();
            UpdateTaskQueue = new Queue<TaskQueueWorkItem>();

            // Create our background queue worker
            TaskQueue_Background = new TaskQueueWorker();

            // Set before Start so the worker's while loop does not exit at once.
            IsRunning = true;
            // The background thread does not keep the process alive on exit.
            Thread_Background = new Thread(ProcessTask_Background)
            {
                IsBackground = true,
            };
            Thread_Background.Start();

            // Store our thread IDs to check against later
            ThreadID_Loop = Thread.CurrentThread.ManagedThreadId;
            ThreadID_Background = Thread_Background.ManagedThreadId;

            // Subscribe to loop's frame update event
            Manager.TaskEvents.SubscribeUpdate(
                Enum_UpdateType.Frame,
                Enum_UpdateEventSort.TaskQueue,
                Enum_LoopEventTarget.All,
                LoopUpdate_Frame);
        }

        #endregion

        #region [ Initialize ]

        internal override void Initialize()
        {
            // Subscribe to console commands
            Manager.Chat.Command_Add("taskqueue report", Console_PrintReport);
        }

        #endregion

        #region [ Loop Update ]

        internal void QueueTask_LoopUpdate(TaskQueueWorkItem item)
        {
            lock (Lock_Queue)
            {
                // Enqueue a task to process on next update frame
                UpdateTaskQueue.Enqueue(item);
            }
        }

        private void LoopUpdate_Frame(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (UpdateTaskQueue.Count == 0)
            {
                return;
            }

            // NOTE: This allows us to continue to execute events that are placed on the queue during event is being processed
            TaskQueueWorkItem item = null;
            // Items that invoked delegates enqueue are run in this same frame, so a delegate that
            // always re-enqueues keeps this loop from ending.
            while (UpdateTaskQueue.Count > 0)
            {

                // Lock each dequeue to ensure
                lock (Lock_Queue)
                {
                    item = UpdateTaskQueue.Dequeue();
                    // GameTime is stamped at dequeue, so every item gets the current frame's time,
                    // not its enqueue time.
                    item.EventArgs.GameTime = gameTime;
                }

                // Invoke our event delegate
                item.EventDelegate.Invoke(item.EventArgs);
            }
        }

        #endregion

        #region [ Background Thread ]

        internal void QueueTask_Background(TaskQueueWorkItem item)
        {
            TaskQueue_Background.QueueTask(item);
        }

        private void ProcessTask_Background()
        {

            // IsRunning is checked only between items, so clearing it stops the thread after the
            // next dequeued item runs.
            while (IsRunning)
            {
                TaskQueueWorkItem item = TaskQueue_Background.DequeueTask();
                item.EventDelegate.Invoke(item.EventArgs);
            }
        }

        #endregion

        #region [ Console Commands ]

        private void Console_PrintReport(string[] cmd)
        {
            Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Standard, "TaskQueue Report");
            // "#,##0" groups thousands, e.g. 1234 prints as "1,234".
            Manager.Chat.PrintChatMessage(Enum_ChatMsgType.Standard, string.Format("TaskQueue contains {0} items", UpdateTaskQueue.Count.ToString("#,##0")));
        }

        #endregion
    }
}
