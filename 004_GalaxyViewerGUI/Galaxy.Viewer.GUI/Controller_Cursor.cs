using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.GUI
{
	/// <summary>
	/// The mouse cursor drawn by the GUI: the wait cursor spins while any job holds a wait token,
	/// the drag-drop cursor shows while a control is dragged.
	/// </summary>
	public class Controller_Cursor
	{
		private const float SpinPerMs = MathHelper.TwoPi / 1000f; //one turn a second

		private readonly HashSet<Guid> WaitTokens;
		private Vector2 Position;
		private float SpinAngle;

		public bool DragOn { get; set; }

		public Controller_Cursor()
		{
			WaitTokens = new HashSet<Guid>();
		}

		public Guid AddWaitCursorToken()
		{
			return AddWaitCursorToken(Guid.NewGuid());
		}

		public Guid AddWaitCursorToken(Guid token)
		{
			lock (WaitTokens) { WaitTokens.Add(token); }
			return token;
		}

		public void RemoveWaitCursorToken(Guid token)
		{
			lock (WaitTokens) { WaitTokens.Remove(token); }
		}

		private CursorType Current
		{
			get
			{
				if (DragOn) { return CursorType.CursorDragDrop; }
				lock (WaitTokens) { return WaitTokens.Count > 0 ? CursorType.CursorWait : CursorType.CursorDefault; }
			}
		}

		public void UpdateCursor_Spin(float elapsedMs)
		{
			SpinAngle = (SpinAngle + elapsedMs * SpinPerMs) % MathHelper.TwoPi;
		}

		public void UpdateCursor_Position(Point position)
		{
			Position = position.ToVector2();
		}

		/// <summary>
		/// Draws the cursor; call between UIGlobals.SpriteBatch_Begin and SpriteBatch_End.
		/// </summary>
		public void DrawCursor()
		{
			Texture2D texture = UIGlobals.UITheme.Texture_GUI.GetTexture;

			switch (Current)
			{
				case CursorType.CursorWait:
					Rectangle clip = UIGlobals.UITheme.ClipManager.cursor_wait;
					Vector2 centre = new Vector2(clip.Width / 2f, clip.Height / 2f);
					UIGlobals.SpriteBatchAlpha.Draw(texture, Position, clip, Color.White, SpinAngle, centre, 1f, SpriteEffects.None, 0f);
					break;

				case CursorType.CursorDragDrop:
					UIGlobals.SpriteBatchAlpha.Draw(texture, Position, UIGlobals.UITheme.ClipManager.cursor_dragdrop, Color.White);
					break;

				default:
					UIGlobals.SpriteBatchAlpha.Draw(texture, Position, UIGlobals.UITheme.ClipManager.cursor_default, Color.White);
					break;
			}
		}
	}
}
