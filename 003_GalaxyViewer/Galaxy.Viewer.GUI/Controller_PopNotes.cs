/*
 * Shows small notification windows that stack downward from the top of the screen area. Each note
 * has an OK button, a wrapped text label and an optional icon cut from the theme's GUI texture.
 * Controller_PopNotes keeps the open notes in a dictionary keyed by each note's Guid. Create
 * places a new note below the summed heights of the open ones, and Close removes a note and
 * re-targets the remaining ones so they close the gap. Setting Top_Target starts a timed slide
 * that PopNote_Message.Update advances each frame, and Manager.GUI.Form_Open and Form_Close do the
 * actual window adding and removing.
 */
namespace Galaxy.Viewer.GUI
{
    using System;
    using System.Collections.Generic;
    using Galaxy.Common.Utils;
    using Galaxy.Viewer.GUI.Controls;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    internal class PopNote_Message : UIWindow
    {
        internal Guid PopNoteID;

        /// <summary>
        /// Slide duration in milliseconds, compared against the summed
        /// ElapsedGameTime.TotalMilliseconds in Update.
        /// </summary>
        private const float SlideTime = 250;
        private float _TopTarget;
        private float EndTime;
        private float CurrentTime;
        private bool IsSliding;
        /// <summary>
        /// Y where the current slide begins; when a slide finishes it becomes the reached target,
        /// so the next slide starts from the note's resting place.
        /// </summary>
        private float Top_Start;

        /// <summary>
        /// Write-only: each assignment restarts the clock and begins a new full 250 ms slide from
        /// Top_Start toward the new value, even if a slide is already running.
        /// </summary>
        internal float Top_Target
        {
            set
            {
                _TopTarget = value;
                IsSliding = true;
                CurrentTime = 0;
                EndTime = SlideTime;
            }
        }

        internal PopNote_Message(float targetY, string message, Rectangle IcoClip) : base(false)
        {
            PopNoteID = Guid.NewGuid();

            // Right / Top Positions
            cAnchorRight = cAnchorTop = true;
            cWidth = 300;
            cHeight = 100;
            // Starts 2 px in from the right edge and 2 px above the usable top; e.g. a 1280 px
            // wide screen gives cLeft 1280 - 302 = 978.
            cLeft = (UIGlobals.ScreenWidth - (cWidth + 2));
            cTop = (UIGlobals.scr_y_min - (cHeight + 2));
            WinShowTitleBar = false;

            WinZType = GUI_WinZType.win_pop_note;

            // OK Button
            GUI_Button btnOK = new GUI_Button("OK", ButtonType.standard, Button_OK);
            btnOK.SetAnchorRight(10, 64);
            btnOK.SetAnchorBottom(10, 32);
            Controls_AddChild(btnOK);

            int intLabelPosition = 20;
            int intLabelHeight = 32;

            // Text Label
            GUI_Label lblGroup = new GUI_Label(message);
            // Text starts 62 px in and runs to the note's right edge, leaving room on the left.
            lblGroup.SetAnchorDefault(62, intLabelPosition, cWidth - 62, intLabelHeight);
            lblGroup.cEnableTextWrap = true;
            Controls_AddChild(lblGroup);

            // Icon if we have one
            if (IcoClip != Rectangle.Empty)
            {
                // Move and Resize the label
                lblGroup.cLeft = 75;
                // With an icon, the label moves to x 75 and keeps a 10 px right margin: 300 - 75 -
                // 10 = 215 px wide.
                lblGroup.cWidth = cWidth - lblGroup.cLeft - 10;

                GUI_ImageBox imgMessage = new GUI_ImageBox(UIGlobals.UITheme.Texture_GUI.GetTexture, IcoClip, false, false);
                imgMessage.SetAnchorDefault(25, intLabelPosition, 32, 32);
                Controls_AddChild(imgMessage);
            }

            // Force the render area to be calculated first
            CalculateRenderArea(true);

            // Force a initial update to the render cache
            RenderTiles_Generate();

            // Start just above the top of the screen area and slide it down to its target location
            Top_Start = (UIGlobals.scr_y_min - cHeight);
            // Assigning the property rather than the field arms the slide, so the first Update
            // starts moving the note from Top_Start down to targetY.
            Top_Target = targetY;
        }

        private void Button_OK(IUIControl source)
        {
            // Closing goes through the shared controller so the other notes are restacked, not
            // just this window removed.
            Manager.GUI.PopNotes.Close(this);
        }

        public override void Update(GameTime elapsed)
        {
            // Make sure we finish the slide at the designated time
            if (IsSliding)
            {
                // Accumulates real frame time, so the slide lasts 250 ms whatever the frame rate.
                CurrentTime += Convert.ToSingle(elapsed.ElapsedGameTime.TotalMilliseconds);

                if (CurrentTime < EndTime)
                {
                    // Interpolate the slide towards the target
                    float newTop = MathHelper.Lerp(Top_Start, _TopTarget, CurrentTime / EndTime);
                    // The fraction CurrentTime / EndTime drives the move; e.g. 125 of 250 ms with
                    // Top_Start 0 and target 200 gives cTop 100.
                    cTop = Convert.ToInt32(newTop);

                    // The render area and then the tile cache are rebuilt after cTop changes, in
                    // the same order the constructor uses.
                    CalculateRenderArea(true);
                    RenderTiles_Update();
                }
                else
                {
                    // Snaps exactly onto the target, since the last frame rarely lands on fraction
                    // 1, and records it as the start of any later slide.
                    Top_Start = _TopTarget;
                    cTop = Convert.ToInt32(_TopTarget);

                    IsSliding = false;
                    CurrentTime = 0;
                    EndTime = SlideTime;

                    CalculateRenderArea(true);
                    RenderTiles_Update();
                }
            }
        }
    }

    internal class Controller_PopNotes
    {
        /// <summary>
        /// Open notes keyed by PopNoteID; the dictionary is also the lock object shared by Create
        /// and Close.
        /// </summary>
        private readonly Dictionary<Guid, PopNote_Message> MessageArray;

        internal Controller_PopNotes()
        {
            MessageArray = new Dictionary<Guid, PopNote_Message>();
        }

        internal void Create(string message)
        {
            Create(message, Rectangle.Empty);
        }

        internal void Create(string message, Rectangle icoClip)
        {
            // The new note's Y is scr_y_min plus the heights of all open notes; e.g. scr_y_min 64
            // with two 100 px notes open gives 264.
            int intTargetY = UIGlobals.scr_y_min;

            lock (MessageArray)
            {
                // Need to calculate the new postion of the message
                foreach (PopNote_Message popNote in MessageArray.Values)
                {
                    intTargetY += popNote.cHeight;
                }

                PopNote_Message newPopNote = new PopNote_Message(intTargetY, message, icoClip);
                MessageArray.Add(newPopNote.PopNoteID, newPopNote);
                // Form_Open only queues the add for the loop update thread, so the window appears
                // on a later update.
                Manager.GUI.Form_Open(newPopNote);
            }
        }

        internal void Close(PopNote_Message popNote)
        {
            lock (MessageArray)
            {
                // Remove from the list first
                if (MessageArray.ContainsKey(popNote.PopNoteID))
                {
                    MessageArray.Remove(popNote.PopNoteID);
                }

                // Reset the target Y, as we now need to move up
                int intTargetY = UIGlobals.scr_y_min;

                // Slide the position of the message upwards, this should look smooth
                foreach (PopNote_Message popNoteRef in MessageArray.Values)
                {
                    // Each remaining note gets a fresh packed target; a note already at its target
                    // runs a slide that stays in place.
                    popNoteRef.Top_Target = intTargetY;
                    intTargetY += popNoteRef.cHeight;
                }
            }

            // Called after the lock is released; the window itself is removed later on the loop
            // update thread.
            Manager.GUI.Form_Close(popNote);
        }
    }
}
