/*
 * Dispatches draw and update calls through a tree of groups. Callers subscribe a draw method under
 * one draw mode, or an update method, and get back an integer key for unsubscribing. Each group
 * keeps one multicast delegate and a subscriber count per mode. When a mode's count becomes
 * positive, the group registers its own forwarding method with its parent, and when the count
 * falls back to zero it removes it, so a parent only calls children that have something to run.
 * The DrawIndex and UpdateIndex fields hold the keys the parent returned, with 0 meaning not
 * attached.
 */
using Galaxy.Common.Utils;
using Galaxy.Viewer.Cameras;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Galaxy.Viewer.TaskEvents
{
    /// <summary>
    /// Shared signature for every draw mode; the forwarding methods pass the camera through
    /// unchanged from parent to child subscribers.
    /// </summary>
    internal delegate void Delegate_DrawCommon(CameraData camera);

    internal class Controller_DrawGroup
    {

        #region [ Fields ]

        /// <summary>
        /// One multicast delegate per draw mode. Invoking one runs every method subscribed in that
        /// mode, including the forwarders of child groups attached to this group.
        /// </summary>
        internal Delegate_DrawCommon EventDraw_Standard;
        internal Delegate_DrawCommon EventDraw_Ontop;
        internal Delegate_DrawCommon EventDraw_Wireframe;
        internal Delegate_DrawCommon EventDraw_SpriteBatch;
        internal Delegate_DrawCommon EventDraw_ClickAABB;
        internal Delegate_UpdateCommon EventUpdate;

        /// <summary>
        /// Last key handed out. It is incremented before use, so keys start at 1 and 0 can mean "no
        /// subscription"; draw and update keys are counted separately and may repeat between the
        /// two.
        /// </summary>
        private int NextDrawIndex;
        private int NextUpdateIndex;
        /// <summary>
        /// Subscriber counts per mode; they decide when this group attaches to or detaches from its
        /// parent, and Count_Ontop with Count_Wireframe also decide SecondPass.
        /// </summary>
        private int Count_Standard;
        private int Count_Ontop;
        internal int Count_Wireframe;
        internal int Count_SpriteBatch;
        private int Count_ClickAABB;
        private int Count_Updates;
        /// <summary>
        /// True while any OnTop or Wireframe subscriber exists; it is only recomputed in those two
        /// branches of UpdateDrawCalls.
        /// </summary>
        internal bool SecondPass;

        /// <summary>
        /// Maps each draw key to its mode and method, so Unsubscribe can remove the exact delegate
        /// from the right event.
        /// </summary>
        private readonly Dictionary<int, DrawGroupItem> DrawableItems;
        private readonly Dictionary<int, Delegate_UpdateCommon> UpdatableItems;
        /// <summary>
        /// Null for a root group, in which case every parent attach and detach step is skipped.
        /// </summary>
        private readonly Controller_DrawGroup ParentGroup;
        /// <summary>
        /// Draw and update subscriptions use separate locks; calls into the parent take the
        /// parent's lock while this group's lock is still held.
        /// </summary>
        private readonly object LockDraw;
        private readonly object LockUpdate;

        /// <summary>
        /// Keys this group received from its parent for its own forwarders, one per mode; 0 means
        /// this group is not subscribed to the parent in that mode.
        /// </summary>
        private int DrawIndex_Standard;
        private int DrawIndex_Ontop;
        private int DrawIndex_Wireframe;
        private int DrawIndex_SpriteBatch;
        private int DrawIndex_ClickAABB;
        private int UpdateIndex;

        #endregion

        #region [ Constructor ]

        internal Controller_DrawGroup()
            : this(null)
        { }

        internal Controller_DrawGroup(Controller_DrawGroup parent)
        {
            DrawableItems = new Dictionary<int, DrawGroupItem>();
            UpdatableItems = new Dictionary<int, Delegate_UpdateCommon>();
            ParentGroup = parent;

            LockDraw = new object();
            LockUpdate = new object();
        }

        #endregion

        #region [ Draw Subscriptions ]

        /// <summary>
        /// Registers a draw method under one mode and returns its key. None is rejected with 0,
        /// which Unsubscribe then treats as an unknown key. Example: the first Standard
        /// subscription on a fresh child returns 1 and, through UpdateDrawCalls, also subscribes
        /// Draw_Standard to the parent.
        /// </summary>
        internal int Subscribe(Delegate_DrawCommon method, Enum_DrawMode drawMode)
        {

            // Avoid if mode is none
            if (drawMode == Enum_DrawMode.None)
            {
                return 0;
            }

            lock (LockDraw)
            {
                // Increment our event index
                NextDrawIndex += 1;

                // Store the method in our dictionary
                DrawGroupItem item = new DrawGroupItem
                {
                    DrawMode = drawMode,
                    Event_DrawMethod = method,
                };
                // Each call gets a fresh key, so a method subscribed twice is stored twice and
                // must be unsubscribed twice.
                DrawableItems.Add(NextDrawIndex, item);

                // Update our own draw calls
                UpdateDrawCalls(item.DrawMode, item.Event_DrawMethod, true);

                // Return our index key for unsubscribing
                return NextDrawIndex;
            }
        }

        /// <summary>
        /// Returns 0 when the key was found and removed, otherwise the key unchanged. Callers store
        /// the result back into their key field, so a successful removal clears it to 0, while an
        /// unknown key, including 0 itself, is left as it was.
        /// </summary>
        internal int Unsubscribe(int index)
        {
            lock (LockDraw)
            {
                if (DrawableItems.ContainsKey(index))
                {
                    DrawGroupItem item = DrawableItems[index];

                    // Update our own draw calls
                    UpdateDrawCalls(item.DrawMode, item.Event_DrawMethod, false);

                    DrawableItems.Remove(index);

                    return 0;
                }
                else
                {
                    return index;
                }
            }
        }

        /// <summary>
        /// Applies one add or remove to the event and count of a single mode and keeps the parent
        /// link in step with it. Example: two Wireframe subscriptions followed by one removal leave
        /// Count_Wireframe at 1, the parent link intact and SecondPass true. Removing with -= drops
        /// the last matching entry of the invocation list.
        /// </summary>
        private void UpdateDrawCalls(Enum_DrawMode drawMode, Delegate_DrawCommon method, bool addition)
        {

            // Standard Draw Events
            if (drawMode == Enum_DrawMode.Standard)
            {
                if (addition)
                {
                    EventDraw_Standard += method;
                    Count_Standard += 1;

                    // Do we need to subscribe to our parent?
                    if (DrawIndex_Standard == 0 && Count_Standard > 0)
                    {
                        if (!(ParentGroup is null))
                        {
                            DrawIndex_Standard = ParentGroup.Subscribe(Draw_Standard, Enum_DrawMode.Standard);
                        }
                    }
                }
                else
                {
                    EventDraw_Standard -= method;
                    Count_Standard -= 1;

                    // Should we unsubscribe from our parent?
                    if (Count_Standard == 0 && !(ParentGroup is null))
                    {
                        // A successful parent Unsubscribe returns 0, which resets the key so the
                        // next addition attaches again.
                        DrawIndex_Standard = ParentGroup.Unsubscribe(DrawIndex_Standard);
                    }
                }
                return;
            }

            // Ontop Draw Events
            if (drawMode == Enum_DrawMode.OnTop)
            {
                if (addition)
                {
                    EventDraw_Ontop += method;
                    Count_Ontop += 1;

                    // Do we need to subscribe to our parent?
                    if (DrawIndex_Ontop == 0 && Count_Ontop > 0)
                    {
                        if (!(ParentGroup is null))
                        {
                            DrawIndex_Ontop = ParentGroup.Subscribe(Draw_Ontop, Enum_DrawMode.OnTop);
                        }
                    }
                }
                else
                {
                    EventDraw_Ontop -= method;
                    Count_Ontop -= 1;

                    // Should we unsubscribe from our parent?
                    if (Count_Ontop == 0 && !(ParentGroup is null))
                    {
                        DrawIndex_Ontop = ParentGroup.Unsubscribe(DrawIndex_Ontop);
                    }
                }

                // Check if we need a secondary pass
                SecondPass = Count_Ontop > 0 || Count_Wireframe > 0;

                return;
            }

            // Wireframe Draw Events
            if (drawMode == Enum_DrawMode.Wireframe)
            {
                if (addition)
                {
                    EventDraw_Wireframe += method;
                    Count_Wireframe += 1;

                    // Do we need to subscribe to our parent?
                    if (DrawIndex_Wireframe == 0 && Count_Wireframe > 0)
                    {
                        if (!(ParentGroup is null))
                        {
                            DrawIndex_Wireframe = ParentGroup.Subscribe(Draw_Wireframe, Enum_DrawMode.Wireframe);
                        }
                    }
                }
                else
                {
                    EventDraw_Wireframe -= method;
                    Count_Wireframe -= 1;

                    // Should we unsubscribe from our parent?
                    if (Count_Wireframe == 0 && !(ParentGroup is null))
                    {
                        DrawIndex_Wireframe = ParentGroup.Unsubscribe(DrawIndex_Wireframe);
                    }
                }

                // Check if we need a secondary pass
                SecondPass = Count_Ontop > 0 || Count_Wireframe > 0;

                return;
            }

            // SpriteBatch Draw Events
            if (drawMode == Enum_DrawMode.SpriteBatch)
            {
                if (addition)
                {
                    EventDraw_SpriteBatch += method;
                    Count_SpriteBatch += 1;

                    // Do we need to subscribe to our parent?
                    if (DrawIndex_SpriteBatch == 0 && Count_SpriteBatch > 0)
                    {
                        if (!(ParentGroup is null))
                        {
                            // SpriteBatch and ClickAABB follow the same attach and detach rules
                            // but do not affect SecondPass.
                            DrawIndex_SpriteBatch = ParentGroup.Subscribe(Draw_SpriteBatch, Enum_DrawMode.SpriteBatch);
                        }
                    }
                }
                else
                {
                    EventDraw_SpriteBatch -= method;
                    Count_SpriteBatch -= 1;

                    // Should we unsubscribe from our parent?
                    if (Count_SpriteBatch == 0 && !(ParentGroup is null))
                    {
                        DrawIndex_SpriteBatch = ParentGroup.Unsubscribe(DrawIndex_SpriteBatch);
                    }
                }
                return;
            }

            // ClickAABB Draw Events
            if (drawMode == Enum_DrawMode.ClickAABB)
            {
                if (addition)
                {
                    EventDraw_ClickAABB += method;
                    Count_ClickAABB += 1;

                    // Do we need to subscribe to our parent?
                    if (DrawIndex_ClickAABB == 0 && Count_ClickAABB > 0)
                    {
                        if (!(ParentGroup is null))
                        {
                            DrawIndex_ClickAABB = ParentGroup.Subscribe(Draw_ClickAABB, Enum_DrawMode.ClickAABB);
                        }
                    }
                }
                else
                {
                    EventDraw_ClickAABB -= method;
                    Count_ClickAABB -= 1;

                    // Should we unsubscribe from our parent?
                    if (Count_ClickAABB == 0 && !(ParentGroup is null))
                    {
                        DrawIndex_ClickAABB = ParentGroup.Unsubscribe(DrawIndex_ClickAABB);
                    }
                }
                return;
            }
        }

        #endregion

        #region [ Update Subscriptions ]

        /// <summary>
        /// Works like Subscribe for update methods: each call gets a new key, and the first update
        /// subscriber attaches this group's Update forwarder to the parent's update event.
        /// </summary>
        internal int SubscribeUpdate(Delegate_UpdateCommon method)
        {
            lock (LockUpdate)
            {
                // Increment our event index
                NextUpdateIndex += 1;

                // Update our own update event
                UpdatableItems.Add(NextUpdateIndex, method);
                EventUpdate += method;
                Count_Updates += 1;

                // Do we need to subscribe to our parent?
                if (UpdateIndex == 0 && Count_Updates > 0)
                {
                    if (!(ParentGroup is null))
                    {
                        UpdateIndex = ParentGroup.SubscribeUpdate(Update);
                    }
                }

                // Return our index key for unsubscribing
                return NextUpdateIndex;
            }
        }

        /// <summary>
        /// Returns 0 on success or the key unchanged when unknown, matching Unsubscribe, so
        /// UpdateIndex drops to 0 once the parent releases it.
        /// </summary>
        internal int UnsubscribeUpdate(int index)
        {
            lock (LockUpdate)
            {
                if (UpdatableItems.ContainsKey(index))
                {
                    Delegate_UpdateCommon method = UpdatableItems[index];
                    EventUpdate -= method;
                    Count_Updates -= 1;

                    // Should we unsubscribe from our parent?
                    if (Count_Updates == 0 && !(ParentGroup is null))
                    {
                        UpdateIndex = ParentGroup.UnsubscribeUpdate(UpdateIndex);
                    }

                    UpdatableItems.Remove(index);

                    return 0;
                }
                else
                {
                    return index;
                }
            }
        }

        #endregion

        #region [ Parent Methods ]

        /// <summary>
        /// Unsubscribe from our parents events to prepare for disposal
        /// </summary>
        internal void ParentDetatch()
        {
            // Each stored key goes through the parent's Unsubscribe. A key already at 0 is never
            // in the parent's dictionary, since keys start at 1, so it comes back as 0. Afterwards
            // every parent key is 0 while local counts and events stay, which is the state
            // EnsureParentAttached looks for when attaching again.
            if (ParentGroup is null)
            {
                return;
            }

            // Event methods
            lock (LockDraw)
            {
                DrawIndex_Standard = ParentGroup.Unsubscribe(DrawIndex_Standard);
                DrawIndex_Ontop = ParentGroup.Unsubscribe(DrawIndex_Ontop);
                DrawIndex_Wireframe = ParentGroup.Unsubscribe(DrawIndex_Wireframe);
                DrawIndex_SpriteBatch = ParentGroup.Unsubscribe(DrawIndex_SpriteBatch);
                DrawIndex_ClickAABB = ParentGroup.Unsubscribe(DrawIndex_ClickAABB);
            }

            // Update methods
            lock (LockUpdate)
            {
                UpdateIndex = ParentGroup.UnsubscribeUpdate(UpdateIndex);
            }
        }

        /// <summary>
        /// Subscribe to our parents events if we had unsubscribed due to reaching count before parenting
        /// </summary>
        internal void EnsureParentAttached()
        {
            // Event methods
            lock (LockDraw)
            {
                // Standard Draw Events
                if (DrawIndex_Standard == 0 && Count_Standard > 0)
                {
                    // Repeats the attach test from UpdateDrawCalls for each mode, so only modes
                    // that still have local subscribers are registered again.
                    if (!(ParentGroup is null))
                    {
                        DrawIndex_Standard = ParentGroup.Subscribe(Draw_Standard, Enum_DrawMode.Standard);
                    }
                }

                // Ontop Draw Events
                if (DrawIndex_Ontop == 0 && Count_Ontop > 0)
                {
                    if (!(ParentGroup is null))
                    {
                        DrawIndex_Ontop = ParentGroup.Subscribe(Draw_Ontop, Enum_DrawMode.OnTop);
                    }
                }

                // Wireframe Draw Events
                if (DrawIndex_Wireframe == 0 && Count_Wireframe > 0)
                {
                    if (!(ParentGroup is null))
                    {
                        DrawIndex_Wireframe = ParentGroup.Subscribe(Draw_Wireframe, Enum_DrawMode.Wireframe);
                    }
                }

                // SpriteBatch Draw Events
                if (DrawIndex_SpriteBatch == 0 && Count_SpriteBatch > 0)
                {
                    if (!(ParentGroup is null))
                    {
                        DrawIndex_SpriteBatch = ParentGroup.Subscribe(Draw_SpriteBatch, Enum_DrawMode.SpriteBatch);
                    }
                }

                // ClickAABB Draw Events
                if (DrawIndex_ClickAABB == 0 && Count_ClickAABB > 0)
                {
                    if (!(ParentGroup is null))
                    {
                        DrawIndex_ClickAABB = ParentGroup.Subscribe(Draw_ClickAABB, Enum_DrawMode.ClickAABB);
                    }
                }
            }

            // Update methods
            lock (LockUpdate)
            {
                // The update forwarder is attached again under the same rule: count above zero and
                // no parent key held.
                if (UpdateIndex == 0 && Count_Updates > 0)
                {
                    if (!(ParentGroup is null))
                    {
                        UpdateIndex = ParentGroup.SubscribeUpdate(Update);
                    }
                }
            }
        }

        #endregion

        #region [ Invoke Events ]

        /// <summary>
        /// Forwarder registered with the parent's update event; it runs this group's update
        /// subscribers with the same GameTime.
        /// </summary>
        private void Update(GameTime ellapsed)
        {
            EventUpdate?.Invoke(ellapsed);
        }

        /// <summary>
        /// Forwarders the parent calls for each mode; each is registered only while its mode's
        /// count is above zero.
        /// </summary>
        private void Draw_Standard(CameraData camera)
        {
            EventDraw_Standard.Invoke(camera);
        }

        private void Draw_Ontop(CameraData camera)
        {
            EventDraw_Ontop.Invoke(camera);
        }

        private void Draw_Wireframe(CameraData camera)
        {
            EventDraw_Wireframe.Invoke(camera);
        }

        private void Draw_SpriteBatch(CameraData camera)
        {
            EventDraw_SpriteBatch.Invoke(camera);
        }

        private void Draw_ClickAABB(CameraData camera)
        {
            EventDraw_ClickAABB.Invoke(camera);
        }

        #endregion
    }
}
