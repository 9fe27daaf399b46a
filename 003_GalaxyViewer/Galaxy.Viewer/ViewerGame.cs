/*
 * Sets up the MonoGame window and graphics device, fills the shared UI render states and starts
 * the managers. It then forwards each frame's update and draw to the task event system. Initialize
 * fixes the start-up order: render states, managers, back buffer size from the debug config,
 * settings, screen size, then ContentLoaded. Settings changes and window resizes re-apply vsync,
 * wireframe mode, and the screen size for the GUI, input and camera projection. Exiting shuts the
 * managers down.
 */
using System;
using Galaxy.Viewer.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galaxy.Viewer
{
    /// <summary>
    /// The MonoGame game: owns the device and the loop, and starts the managers
    /// </summary>
    internal class ViewerGame : Game
    {
        private readonly GraphicsDeviceManager Graphics;
        private Enum_ScreenMode _screenMode;

        internal ViewerGame()
        {
            // The HiDef profile is requested here, before the device is made.
            Graphics = new GraphicsDeviceManager(this)
            {
                GraphicsProfile = GraphicsProfile.HiDef
            };
            Content.RootDirectory = "Content";
            Window.AllowUserResizing = true;
            // The system cursor is hidden; the GUI's Controller_Cursor draws one instead.
            IsMouseVisible = false;
        }

        internal Enum_ScreenMode ScreenMode
        {
            get => _screenMode;
            set
            {
                _screenMode = value;
                // Setting the mode notifies the task events at once, so the managers must exist
                // before any set.
                Manager.TaskEvents.ScreenModeChange(value);
            }
        }

        protected override void Initialize()
        {
            // The base call runs first and also calls LoadContent, before the UI states and
            // managers are set up.
            base.Initialize();

            UIGlobals.GFXDivice = GraphicsDevice;
            UIGlobals.Rasterizer_Standard = RasterizerState.CullCounterClockwise;
            UIGlobals.Rasterizer_RevserseCull = RasterizerState.CullClockwise;
            UIGlobals.Rasterizer_Wire = new RasterizerState { FillMode = FillMode.WireFrame, CullMode = CullMode.None };
            // A negative depth bias pulls overlays toward the camera, so they pass the depth test
            // against the surface they lie on.
            UIGlobals.Rasterizer_Overlay = new RasterizerState { CullMode = CullMode.None, DepthBias = -0.00001f };
            UIGlobals.Rasterizer_WireOverlay = new RasterizerState { FillMode = FillMode.WireFrame, CullMode = CullMode.None, DepthBias = -0.00001f };
            UIGlobals.Rasterizer_Current = UIGlobals.Rasterizer_Standard;
            UIGlobals.Blend_Alpha = BlendState.AlphaBlend;
            UIGlobals.Blend_Text = BlendState.AlphaBlend;
            UIGlobals.Sampler_Point = SamplerState.PointClamp;
            UIGlobals.DepthState_SelTri = new DepthStencilState { DepthBufferEnable = true, DepthBufferFunction = CompareFunction.LessEqual };

            // The managers are created after the UI states above exist and before anything below
            // reads Manager.Settings.
            Manager.Create(this, SettingsChanged);
            // Falls back to 1280 x 800 when the config has no entry. The size takes effect through
            // ApplyChanges in SettingsChanged just below.
            Graphics.PreferredBackBufferWidth = Manager.Settings.DebugConfig.GetInteger("General", "ScreenWidth", 1280);
            Graphics.PreferredBackBufferHeight = Manager.Settings.DebugConfig.GetInteger("General", "ScreenHeight", 800);
            SettingsChanged();
            ScreenSizeChanged();
            // Runs last, after ScreenSizeChanged has given the GUI its size.
            Manager.ContentLoaded();

            // Hooked only once start-up has finished.
            Window.ClientSizeChanged += (sender, e) => ScreenSizeChanged();
        }

        private void SettingsChanged()
        {
            Graphics.SynchronizeWithVerticalRetrace = Manager.Settings.Set_General.EnableVSync;
            // ApplyChanges also applies any pending back buffer size.
            Graphics.ApplyChanges();
            UIGlobals.Rasterizer_Current = Manager.Settings.Set_Debug.DrawWireframe ? UIGlobals.Rasterizer_Wire : UIGlobals.Rasterizer_Standard;
        }

        private void ScreenSizeChanged()
        {
            Rectangle bounds = Window.ClientBounds;
            // A zero width or height is skipped, which also keeps the aspect ratio from dividing
            // by zero.
            if (bounds.Width <= 0 || bounds.Height <= 0) { return; }

            Manager.GUI.UpdateScreenSize(bounds.Width, bounds.Height);
            Manager.Input.SetScreenSize(new Rectangle(0, 0, bounds.Width, bounds.Height));
            // A window of 1280 x 800 gives an aspect ratio of 1.6.
            Manager.Cameras.CreateProjectionMatrix((float)bounds.Width / bounds.Height);
        }

        protected override void Update(GameTime gameTime)
        {
            Manager.TaskEvents.TriggerUpdateEvents(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Cleared to black each frame before the draw events run.
            GraphicsDevice.Clear(Color.Black);
            Manager.TaskEvents.TriggerMasterDrawEvents();
            base.Draw(gameTime);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            Manager.Shutdown();
            base.OnExiting(sender, args);
        }
    }
}
