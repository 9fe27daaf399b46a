/*
 * Provides a blocking producer/consumer queue of work items, each pairing a delegate with the
 * event arguments it will receive. Producers call QueueTask, and consumers block in DequeueTask
 * until an item arrives. GenericCallbacks stores these same items, so TaskID is matched at trigger
 * time. PassObject is supplied when the item is stored, and RequestObject is filled in just before
 * the delegate runs.
 */
using System;
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Utils
{
    public delegate void TaskQueueDelegate(BaseTaskEventArgs e);

    public class TaskQueueWorker
    {
        private readonly object TaskLock;
        private System.Collections.Generic.Queue<TaskQueueWorkItem> TaskQueue;

        public TaskQueueWorker()
        {
            TaskLock = new object();
            TaskQueue = new System.Collections.Generic.Queue<TaskQueueWorkItem>();
        }

        public void QueueTask(TaskQueueWorkItem item)
        {
            lock (TaskLock)
            {
                TaskQueue.Enqueue(item);
                // Pulse must be called inside the lock. It wakes one thread waiting in
                // DequeueTask.
                System.Threading.Monitor.Pulse(TaskLock);
            }
        }

        public TaskQueueWorkItem DequeueTask()
        {
            lock (TaskLock)
            {
                // The check is a loop rather than an if because a woken thread must recheck the
                // count, since another consumer may already have taken the item. Wait releases the
                // lock while it blocks, so with an empty queue this call blocks until an item is
                // queued.
                while (TaskQueue.Count == 0)
                    System.Threading.Monitor.Wait(TaskLock);

                return TaskQueue.Dequeue();
            }
        }
    }

    public class TaskQueueWorkItem
    {
        public BaseTaskEventArgs EventArgs;
        public TaskQueueDelegate EventDelegate;

        public TaskQueueWorkItem(TaskQueueDelegate item)
        {
            EventDelegate = item;
            EventArgs = new BaseTaskEventArgs();
        }

        public TaskQueueWorkItem(TaskQueueDelegate item, object passObject)
        {
            EventDelegate = item;
            EventArgs = new BaseTaskEventArgs {PassObject = passObject};
        }

        public TaskQueueWorkItem(TaskQueueDelegate item, Guid taskId)
        {
            EventDelegate = item;
            EventArgs = new BaseTaskEventArgs {TaskID = taskId};
        }

        public TaskQueueWorkItem(TaskQueueDelegate item, BaseTaskEventArgs e)
        {
            EventDelegate = item;
            EventArgs = e;
        }
    }

    public class BaseTaskEventArgs
    {
        public GameTime GameTime { get; set; }
        public Guid TaskID { get; set; }

        public object PassObject { get; set; }

        public object RequestObject { get; set; }
    }
}
