/*
 * Collects update and draw callbacks from other parts of the viewer, then, once content is loaded,
 * combines them in sort order into multicast delegates per loop target. Subscriptions are held in
 * lists only until ContentLoaded; after that the lists are set to null and later Subscribe calls
 * would throw. TriggerUpdateEvents and TriggerMasterDrawEvents run whichever delegates
 * ScreenModeChange has made active: the world set for RenderWorld, the screen set for any other
 * mode. Movement and screenshot callbacks have their own trigger methods and do not depend on the
 * screen mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Galaxy.Viewer.TaskEvents
{
    #region "Event Subscription and Execution - Managment Class"

    internal class Manager_TaskEvents : ManagerBase
    {
        /// <summary>
        /// Sums elapsed ticks across frames, so the once-per-second delegates fire on accumulated
        /// time rather than on frame count.
        /// </summary>
        private long UpdateTicksAggregate;

        private Delegate_UpdateCommon EventUpdate_FrameWorld;
        private Delegate_UpdateCommon EventUpdate_FrameScreen;
        private Delegate_UpdateCommon EventUpdate_FrameActive;
        private Delegate_UpdateCommon EventUpdate_SecondWorld;
        private Delegate_UpdateCommon EventUpdate_SecondScreen;
        private Delegate_UpdateCommon EventUpdate_SecondActive;
        /// <summary>
        /// A single movement delegate serves every target; the target given at subscription is
        /// ignored for this update type.
        /// </summary>
        private Delegate_UpdateCommon EventUpdate_SigMove;

        private List<UpdateEventTask> UpdateTaskList_Frame;
        private List<UpdateEventTask> UpdateTaskList_Second;
        private List<UpdateEventTask> UpdateTaskList_SigMovement;

        private Delegate_DrawMaster EventDraw_World;
        private Delegate_DrawMaster EventDraw_Screen;
        private Delegate_DrawMaster EventDraw_Screenshots;
        private Delegate_DrawMaster EventDraw_Active;

        private List<MasterDrawEventTask> DrawTaskList;

        internal Manager_TaskEvents()
        {
            UpdateTaskList_Frame = new List<UpdateEventTask>();
            UpdateTaskList_Second = new List<UpdateEventTask>();
            UpdateTaskList_SigMovement = new List<UpdateEventTask>();

            DrawTaskList = new List<MasterDrawEventTask>();
        }

        /// <summary>
        /// Only swaps references to delegates built in ContentLoaded; calling it earlier would
        /// point the active fields at null delegates, and the later build resets them to the screen
        /// set.
        /// </summary>
        internal void ScreenModeChange(Enum_ScreenMode scrMode)
        {
            if (scrMode == Enum_ScreenMode.RenderWorld)
            {
                EventUpdate_FrameActive = this.EventUpdate_FrameWorld;
                EventUpdate_SecondActive = this.EventUpdate_SecondWorld;
                EventDraw_Active = this.EventDraw_World;
            }
            else
            {
                EventUpdate_FrameActive = this.EventUpdate_FrameScreen;
                EventUpdate_SecondActive = this.EventUpdate_SecondScreen;
                EventDraw_Active = this.EventDraw_Screen;
            }
        }

        #region "Manager Loop Methods"

        internal override void ContentLoaded()
        {
            BuildUpdateDelegateArrays();
            BuildDrawDelegateArrays();
        }

        #endregion

        #region "Update Events"

        internal void SubscribeUpdate(Enum_UpdateType enUpdateType, Enum_UpdateEventSort sortOrder, Delegate_UpdateCommon updateMethod)
        {
            // Defaults the target to World, so these callbacks do not run while a non-world screen
            // mode is active.
            SubscribeUpdate(enUpdateType, sortOrder, Enum_LoopEventTarget.World, updateMethod);
        }

        internal void SubscribeUpdate(Enum_UpdateType enUpdateType, Enum_UpdateEventSort sortOrder, Enum_LoopEventTarget eventTarget, Delegate_UpdateCommon updateMethod)
        {
            UpdateEventTask _ = new UpdateEventTask(sortOrder, eventTarget, updateMethod);

            // An update type outside these three cases is dropped without being stored.
            switch (enUpdateType)
            {
                case Enum_UpdateType.TimeSecond:
                    UpdateTaskList_Second.Add(_);
                    break;
                case Enum_UpdateType.SigMovement:
                    UpdateTaskList_SigMovement.Add(_);
                    break;
                case Enum_UpdateType.Frame:
                    UpdateTaskList_Frame.Add(_);
                    break;
            }
        }

        private void BuildUpdateDelegateArrays()
        {

            // LINQ orderby is a stable sort, so callbacks with equal sort values keep their
            // subscription order, and the combined delegate invokes them in that order.
            foreach (UpdateEventTask _ in from o in UpdateTaskList_Frame orderby o.EventOrder select o)
            {
                if (_.EventTarget == Enum_LoopEventTarget.Screen)
                    EventUpdate_FrameScreen += _.EventMethod;
                else if (_.EventTarget == Enum_LoopEventTarget.World)
                    EventUpdate_FrameWorld += _.EventMethod;
                else
                {
                    // Any target other than Screen or World, such as All, is added to both chains.
                    EventUpdate_FrameScreen += _.EventMethod;
                    EventUpdate_FrameWorld += _.EventMethod;
                }
            }

            foreach (UpdateEventTask _ in from o in UpdateTaskList_Second orderby o.EventOrder select o)
            {
                if (_.EventTarget == Enum_LoopEventTarget.Screen)
                    EventUpdate_SecondScreen += _.EventMethod;
                else if (_.EventTarget == Enum_LoopEventTarget.World)
                    EventUpdate_SecondWorld += _.EventMethod;
                else
                {
                    EventUpdate_SecondScreen += _.EventMethod;
                    EventUpdate_SecondWorld += _.EventMethod;
                }
            }

            foreach (UpdateEventTask _ in from o in UpdateTaskList_SigMovement orderby o.EventOrder select o)
                EventUpdate_SigMove += _.EventMethod;

            // Releases the lists; from here on the delegates hold every callback.
            UpdateTaskList_Frame = null;
            UpdateTaskList_Second = null;
            UpdateTaskList_SigMovement = null;

            // The screen set stays active until ScreenModeChange selects the world set.
            EventUpdate_FrameActive = EventUpdate_FrameScreen;
            EventUpdate_SecondActive = EventUpdate_SecondScreen;
        }

        #endregion

        #region "Draw Events"

        internal void SubscribeDraw(Enum_MasterDrawSort sortOrder, bool incScreenshots, Delegate_DrawMaster drawMethod)
        {
            SubscribeDraw(sortOrder, Enum_LoopEventTarget.World, incScreenshots, drawMethod);
        }

        internal void SubscribeDraw(Enum_MasterDrawSort sortOrder, Enum_LoopEventTarget eventTarget, bool incScreenshots, Delegate_DrawMaster drawMethod)
        {
            DrawTaskList.Add(new MasterDrawEventTask(sortOrder, eventTarget, incScreenshots, drawMethod));
        }

        private void BuildDrawDelegateArrays()
        {
            foreach (MasterDrawEventTask _ in from o in DrawTaskList orderby o.DrawOrder select o)
            {
                if (_.DrawTarget == Enum_LoopEventTarget.Screen)
                {
                    // Screen-only draws never reach the screenshot chain, even with
                    // IncludeScreenShots set.
                    EventDraw_Screen += _.DrawMethod;
                }
                else
                {
                    EventDraw_World += _.DrawMethod;

                    // All adds the method to both chains; World adds it to the world chain only.
                    if (_.DrawTarget
                        == Enum_LoopEventTarget.All)
                        EventDraw_Screen += _.DrawMethod;

                    if (_.IncludeScreenShots)
                        EventDraw_Screenshots += _.DrawMethod;
                }
            }

            DrawTaskList = null;
            // As with updates, the screen draw chain starts out active.
            EventDraw_Active = EventDraw_Screen;
        }

        #endregion

        #region "Execute Events, for calling each update loop"

        internal void TriggerUpdateEvents(GameTime elapsed)
        {
            // Example: at 60 frames per second each frame adds about 166,667 ticks, so after about
            // 60 frames the total passes 10,000,000 and the per-second delegates run.
            UpdateTicksAggregate += elapsed.ElapsedGameTime.Ticks;
            EventUpdate_FrameActive?.Invoke(elapsed);

            // 10million ticks = 1 second
            if (UpdateTicksAggregate > 10000000)
            {
                // Subtracting rather than zeroing carries the overshoot into the next second so
                // the rate does not drift; only one per-second call happens per frame, even if
                // more than a second has built up.
                UpdateTicksAggregate = UpdateTicksAggregate - 10000000;
                EventUpdate_SecondActive?.Invoke(elapsed);
            }
        }

        /// <summary>
        /// Runs regardless of screen mode.
        /// </summary>
        internal void TriggerSigMoveEvents(GameTime elapsed) => EventUpdate_SigMove?.Invoke(elapsed);

        #endregion

        #region "Execute Draw Events"

        internal void TriggerMasterDrawEvents() => EventDraw_Active?.Invoke();

        /// <summary>
        /// Skips the active-mode switch and runs only callbacks subscribed with incScreenshots on a
        /// World or All target.
        /// </summary>
        internal void TriggerScreenShotDrawEvents() => EventDraw_Screenshots?.Invoke();

        #endregion
    }

    #endregion

    #region "Task ToDo Object Structs"

    /// <summary>
    /// The sort value is stored as an int, so orderby compares the enum's numeric values.
    /// </summary>
    internal struct UpdateEventTask
    {
        internal int EventOrder;
        internal Delegate_UpdateCommon EventMethod;
        internal Enum_LoopEventTarget EventTarget;

        internal UpdateEventTask(Enum_UpdateEventSort sortOrder, Enum_LoopEventTarget eventTarget, Delegate_UpdateCommon updateMethod)
        {
            EventOrder = (int)sortOrder;
            EventTarget = eventTarget;
            EventMethod = updateMethod;
        }
    }

    internal struct MasterDrawEventTask
    {
        internal int DrawOrder;
        internal Enum_LoopEventTarget DrawTarget;
        internal Delegate_DrawMaster DrawMethod;
        internal bool IncludeScreenShots;
        
        internal MasterDrawEventTask(Enum_MasterDrawSort sortOrder, Enum_LoopEventTarget drawTarget, bool incScreenshots, Delegate_DrawMaster drawMethod)
        {
            DrawOrder = (int)sortOrder;
            DrawTarget = drawTarget;
            DrawMethod = drawMethod;
            IncludeScreenShots = incScreenshots;
        }
    }
    #endregion
}
