using Galaxy.Common.Utils;
using System;

namespace Galaxy.Viewer.TaskQueue
{
    internal class Controller_Callbacks : GenericCallbacks
    {

        /// <summary>
        /// Run each callback with our request ID and object with concurrency on loop
        /// </summary>
        public override void TriggerCallbacks(Guid requestID, object requestObject)
        {

            // Place callbacks on to our loop's task queue
            BaseTaskEventArgs args = new BaseTaskEventArgs
            {
                TaskID = requestID,
                RequestObject = requestObject
            };
            // Callbacks are deferred to the loop thread and run on the next frame update, with
            // GameTime set when dequeued.
            Manager.TaskQueue.QueueTask_LoopUpdate(new TaskQueueWorkItem(base.TriggerCallbacks, args));
        }
    }
}
