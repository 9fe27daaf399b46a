/*
 * Stores callbacks under a request ID and later fires every callback registered for that ID. Each
 * stored callback passes the triggering request object into its own event arguments and is then
 * dropped. A single lock guards the store, so storing and triggering from different threads are
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Common.Utils
{
    public class GenericCallbacks
    {
        private readonly Dictionary<Guid, TaskQueueWorkItem> CallbackStore;
        private readonly object Lock_Job;

        public GenericCallbacks()
        {
            CallbackStore = new Dictionary<Guid, TaskQueueWorkItem>();
            Lock_Job = new object();
        }

        public void StoreCallback(Guid requestID, TaskQueueDelegate callback, object passBack = null)
        {
            var eargs = new BaseTaskEventArgs {TaskID = requestID, PassObject = passBack};
            lock (Lock_Job)
            {
                // A new random key is used for each entry, so any number of callbacks can wait on
                // the same request ID without a duplicate-key error.
                CallbackStore.Add(Guid.NewGuid(), new TaskQueueWorkItem(callback, eargs));
            }
        }

        public void StoreCallback(TaskQueueDelegate callback, BaseTaskEventArgs e)
        {
            lock (Lock_Job)
            {
                CallbackStore.Add(Guid.NewGuid(), new TaskQueueWorkItem(callback, e));
            }
        }

        public virtual void TriggerCallbacks(Guid requestID, object requestObject)
        {
            var e = new BaseTaskEventArgs {TaskID = requestID, RequestObject = requestObject};
            TriggerCallbacks(e);
        }

        protected void TriggerCallbacks(BaseTaskEventArgs e)
        {
            lock (Lock_Job)
            {
                // The keys are copied to an array first because entries are removed inside the
                // loop. Callbacks run while the lock is held, so other threads that store a
                // callback wait until every matching callback has finished. Entries added by a
                // callback during this pass are not triggered in it.
                foreach (var key in CallbackStore.Keys.ToArray())
                    if (CallbackStore[key].EventArgs.TaskID == e.TaskID)
                    {
                        var temp_item = CallbackStore[key];

                        temp_item.EventArgs.RequestObject = e.RequestObject;
                        temp_item.EventDelegate(temp_item.EventArgs);
                        CallbackStore.Remove(key);
                    }
            }
        }
    }
}
