/*
 * Draws a text label floating above a model. Setting the text measures half its size and builds a
 * vertical offset from the model's group bounding box top. Each Draw then projects that point to
 * the screen and centres the string on it.
 */
using Galaxy.Common.Assets;
using Galaxy.Common.Assets.Modifiers;
using Galaxy.Viewer.Cameras;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.Mesh;
using Galaxy.Viewer.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer.Modifiers
{
	class Mod_HoverText : Mod_Base
	{
		private static readonly float YMargin = 0.1f;

		private string hoverText;

		private Vector3 TextPosition3D;
		private Vector2 TextPosition2D;
		private Vector2 TextCenter;

		private Matrix TagTransform;
		private Matrix TagOffsetTranslation;
		
		internal string HoverText
		{
			get => hoverText;
			// The offset uses the bounding box at the moment the text is set; for example, Max.Y
			// 2.0 gives a lift of 2.1.
			set
			{
				hoverText = value;
				TextCenter = UIGlobals.UITheme.Font_Regular.GetFont.MeasureString(this.hoverText) * 0.5f;
				this.TagOffsetTranslation = Matrix.CreateTranslation(new Vector3(0, this.Model.GroupBounding.Bounding_AABox.Max.Y + YMargin, 0));
			}
		}

		internal Mod_HoverText(BaseModel model, ISubAssetModelMod modifier) : base(model, modifier)
		{
			this.HoverText = ((ModSub_HoverText)modifier).HoverText;
		}

		internal override void Draw(CameraData camera)
		{
			this.TagTransform = TagOffsetTranslation * this.Model.WorldBaseMatrix;
			this.TextPosition3D = Program.GameCore.GraphicsDevice.Viewport.Project(Vector3.Zero, camera.Projection, camera.View, this.TagTransform);
			// If the projected X is 400 and the text is 80 wide, the label starts at 360; the int
			// cast snaps it to whole pixels.
			this.TextPosition2D.X = (int)(this.TextPosition3D.X - this.TextCenter.X);
			this.TextPosition2D.Y = (int)(this.TextPosition3D.Y) - 10;

			// The label is skipped when the projected depth reaches 1 or more, which is at or past
			// the far plane.
			if (this.TextPosition3D.Z < 1f)
			{
				UIGlobals.SpriteBatchAlpha.DrawString(UIGlobals.UITheme.Font_Regular.GetFont, this.HoverText, this.TextPosition2D, Color.CadetBlue);
			}
		}
	}
}
