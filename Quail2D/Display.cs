/*
 * Owns the game's graphics device setup, display-mode switching and the static sprite batch that
 * every draw helper goes through. Setup must run before the device exists: it builds the list of
 * usable resolutions, creates the device manager and sizes the back buffer. Load then takes the
 * created device, makes the batch and a white pixel, and runs GDM_DeviceChanged, which also runs
 * after each mode change to rebuild the viewports and both render targets. A frame binds the
 * primary target in BeginFrame, draws between BeginDrawing and EndDrawing, and copies the target
 * to the screen in EndFrame. A logical target size is scaled into a letterboxed viewport in
 * fullscreen.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Quail2D
{
    /// <summary>
    /// Manages display modes and resolution independence
    /// </summary>
    public class Display
    {
        /// <summary>
        /// List Valid Screen Resolutions
        /// </summary>
        public static List<Point> ValidScreenResolutions = new List<Point>();

        #region Variables

        /// <summary>
        /// Device manager, device and batch, shared by every member; the batch is created in Load,
        /// so drawing members need Load to have run first.
        /// </summary>
        private static GraphicsDeviceManager GDM;
        private static GraphicsDevice GD;
        private static SpriteBatch SB;
        private static Effect LastRenderEffect = null;
        /// <summary>
        /// Matrix last passed to SB.Begin: camera translation followed by the combined transform
        /// and target scale.
        /// </summary>
        private static Matrix TransformMatrix;

        private static int _DesiredWindowWidth;
        private static int _DesiredWindowHeight;
        private static int _DesiredFullscreenWidth;
        private static int _DesiredFullscreenHeight;
        private static int DesktopWidth;
        private static int DesktopHeight;

        /// <summary>
        /// Logical resolution the game is drawn at, copied from Core in Setup; the batch matrix
        /// scales it up to the size of TargetViewport.
        /// </summary>
        private static int TargetWidth;
        private static int TargetHeight;
        /// <summary>
        /// TargetViewport is the area the logical image is drawn into (letterboxed in fullscreen);
        /// FullViewport always covers the whole back buffer from 0,0.
        /// </summary>
        public static Viewport TargetViewport;
        public static Viewport FullViewport;
        private static Rectangle fClipRect;
        private static cTransform fTransform;
        private static SpriteBlendMode fBlendMode;

        /// <summary>
        /// Off-screen target sized to TargetViewport plus fSecondaryRenderTargetBufferSize pixels
        /// of padding on every side, rebuilt on each device change.
        /// </summary>
        private static RenderTarget2D fSecondRenderTarget = null;
        private static int fSecondaryRenderTargetBufferSize = 0;
        private static bool fIgnoreTargetScaling = false;
        private static Texture2D LineTexture;
        /// <summary>
        /// When set, DrawQuad draws at this point and treats the transform's origin as a pivot
        /// instead of a position.
        /// </summary>
        public static Vector2? LocalLocation = null;
        /// <summary>
        /// Countdown in BeginDrawing calls; at zero the device settings are applied again.
        /// </summary>
        private static int ForceApplyChanges = 0;
        private static bool MultiSampling = Environment.GetEnvironmentVariable("QUAIL2D_NO_MULTISAMPLING") == null; // a screen with no multisampled GL visuals (Xvfb) sets QUAIL2D_NO_MULTISAMPLING

        /// <summary>
        /// PrimaryRenderTarget receives each frame's drawing at back buffer size. OldRenderTarget
        /// holds whichever target SwapRenderTargets will bind next.
        /// </summary>
        private static RenderTarget2D PrimaryRenderTarget = null;
        private static RenderTarget2D OldRenderTarget = null;

        #endregion

        #region Properties

        public static bool IsFullScreen
        {
            get { return GDM.IsFullScreen; }
        }

        public static bool IsVSync
        {
            get { return GDM.SynchronizeWithVerticalRetrace; }
        }

        public static int ClientWidth
        {
            get { return GD.PresentationParameters.BackBufferWidth; }
        }

        public static int ClientHeight
        {
            get { return GD.PresentationParameters.BackBufferHeight; }
        }

        public static int DesiredWindowWidth
        {
            get { return _DesiredWindowWidth; }
        }

        public static int DesiredWindowHeight
        {
            get { return _DesiredWindowHeight; }
        }

        public static int DesiredFullscreenWidth
        {
            get { return _DesiredFullscreenWidth; }
        }

        public static int DesiredFullscreenHeight
        {
            get { return _DesiredFullscreenHeight; }
        }

        public static GraphicsDevice Device
        {
            get { return GD; }
        }

        /// <summary>
        /// Only stored and returned here; setting it does not restart the batch.
        /// </summary>
        public static Rectangle ClipRect
        {
            get { return fClipRect; }
            set
            {
                if (value == fClipRect) return;
                fClipRect = value;
            }
        }

        public static Rectangle BackBufferRect
        {
            get { return new Rectangle(0, 0, GD.PresentationParameters.BackBufferWidth, GD.PresentationParameters.BackBufferHeight); }
        }

        /// <summary>
        /// Changing the transform ends and restarts the batch, so it may only be set while a batch
        /// is open, between BeginDrawing and EndDrawing; equal values are ignored and do not
        /// restart it.
        /// </summary>
        public static cTransform Transform
        {
            get { return fTransform; }
            set
            {
                if (value == fTransform) return;
                fTransform = value;
                StartNewSpriteBatch(true);
            }
        }

        public static SpriteBlendMode BlendMode
        {
            get { return fBlendMode; }
            set
            {
                if (value == BlendMode) return;
                fBlendMode = value;
                StartNewSpriteBatch(true);
            }
        }

        public static SpriteBatch SpriteBatch
        {
            get { return SB; }
        }

        public static RenderTarget2D SecondRenderTarget
        {
            get { return fSecondRenderTarget; }
        }

        public static int SecondaryRenderTargetBufferSize
        {
            get { return fSecondaryRenderTargetBufferSize; }
        }

        public static Texture2D WhitePixelTexture
        {
            get { return LineTexture; }
        }

        /// <summary>
        /// Same restart rule as Transform; while true the batch matrix uses only the transform's
        /// own scale.
        /// </summary>
        public static bool IgnoreTargetScaling
        {
            get { return fIgnoreTargetScaling; }
            set
            {
                if (value == fIgnoreTargetScaling) return;
                fIgnoreTargetScaling = value;
                StartNewSpriteBatch(true);
            }
        }

        /// <summary>
        /// Inverse of the target part of the batch scale, times the transform scale; for an
        /// 800-wide target shown in a 1440-wide viewport with scale 1 this gives 800/1440, about
        /// 0.56, which turns screen distances back into logical units.
        /// </summary>
        public static float TargetScaleX
        {
            get { return ((float)TargetWidth / TargetViewport.Width) * Transform.ScaleX; }
        }

        public static float TargetScaleY
        {
            get { return ((float)TargetHeight / TargetViewport.Height) * Transform.ScaleY; }
        }

        #endregion

        #region Function Declarations

        /// <summary>
        /// Maps the engine's blend enum to a state; AlphaBlend means straight (non-premultiplied)
        /// alpha, while any value not listed falls back to premultiplied alpha blending.
        /// </summary>
        public static BlendState SpriteBlendModeToBlendState(SpriteBlendMode Mode)
        {
            switch (Mode)
            {
                case SpriteBlendMode.Additive:
                    return BlendState.Additive;
                case SpriteBlendMode.AlphaBlend:
                    return BlendState.NonPremultiplied;
                case SpriteBlendMode.None:
                    return BlendState.Opaque;
                default:
                    return BlendState.AlphaBlend;
            }
        }

        /// <summary>
        /// Rebuilds the batch from the current transform, blend mode and effect. Pass true only
        /// when a batch is open, because End is called first.
        /// </summary>
        private static void StartNewSpriteBatch(bool EndOldSpriteBatch)
        {
            if (EndOldSpriteBatch) SB.End();

            float ScaleX = Transform.ScaleX;
            float ScaleY = Transform.ScaleY;

            // Multiplies in the ratio of viewport to logical size on each axis; for an 800x600
            // target in a 1440x1080 viewport, a transform scale of 1 becomes 1.8 on both axes.
            if (!IgnoreTargetScaling)
            {
                if (TargetViewport.Width != TargetWidth) ScaleX *= ((float)TargetViewport.Width / TargetWidth);
                if (TargetViewport.Height != TargetHeight) ScaleY *= ((float)TargetViewport.Height / TargetHeight);
            }

            // Translation comes before scale, so the camera offset is in logical units and is
            // scaled together with the scene.
            TransformMatrix = Matrix.CreateTranslation(-Transform.X, -Transform.Y, 0) * Matrix.CreateScale(ScaleX, ScaleY, 1);
            // Immediate sort mode sends each draw at once, which lets effect, blend and transform
            // changes restart the batch in mid-frame without reordering earlier draws.
            SB.Begin(SpriteSortMode.Immediate, SpriteBlendModeToBlendState(BlendMode), SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, LastRenderEffect, TransformMatrix);
        }

        /// <summary>
        /// Must run before the graphics device is created, because it constructs the
        /// GraphicsDeviceManager; Load is then called once the device exists.
        /// </summary>
        public static void Setup()
        {
            //Setup Desktop Environment
            Core.TheGame.IsFixedTimeStep = false;

            //Set paramters
            fSecondaryRenderTargetBufferSize = Core.SecondaryRenderTargetBufferSize;

            //Setup valid screen resolutions
            DesktopWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            // The desktop's aspect ratio decides which adapter modes are offered in fullscreen.
            DesktopHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

            // Keeps Color-format modes whose aspect ratio is within 0.01 of the desktop's, plus
            // four fixed sizes kept whatever their ratio; with a 1920x1080 desktop, 1280x720 and
            // 1280x1024 are kept but 1440x900 (ratio 1.6) is skipped.
            foreach (DisplayMode AdapterDisplayMode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                if (AdapterDisplayMode.Format != SurfaceFormat.Color) continue;
                if (Math.Abs((float)AdapterDisplayMode.Width / AdapterDisplayMode.Height - (float)DesktopWidth / DesktopHeight) > 0.01f)
                {
                    if (!(AdapterDisplayMode.Width == 640 && AdapterDisplayMode.Height == 480)
                        && !(AdapterDisplayMode.Width == 800 && AdapterDisplayMode.Height == 600)
                        && !(AdapterDisplayMode.Width == 1024 && AdapterDisplayMode.Height == 768)
                        && !(AdapterDisplayMode.Width == 1280 && AdapterDisplayMode.Height == 1024)) continue;
                }

                // Skips sizes already listed, since an adapter can report the same size more than
                // once; the list is then sorted by width and then by height, so index 0 is the
                // smallest.
                var FoundPoint = false;
                foreach (Point P in ValidScreenResolutions) if (P.X == AdapterDisplayMode.Width && P.Y == AdapterDisplayMode.Height) FoundPoint = true;
                if (!FoundPoint) ValidScreenResolutions.Add(new Point(AdapterDisplayMode.Width, AdapterDisplayMode.Height));
            }

            //Sort Screen Resolutions
            ValidScreenResolutions.Sort(delegate(Point P1, Point P2) { return (P1.X == P2.X) ? (P1.Y == P2.Y ? 0 : (P1.Y < P2.Y) ? -1 : 1) : P1.X.CompareTo(P2.X); });

            // Size settings come from Core and are fixed here before the back buffer size is
            // chosen.
            TargetWidth = Core.TargetWidth;
            TargetHeight = Core.TargetHeight;
            _DesiredWindowWidth = Core.DesiredWindowWidth;
            _DesiredWindowHeight = Core.DesiredWindowHeight;
            _DesiredFullscreenWidth = Core.DesiredFullscreenWidth;
            _DesiredFullscreenHeight = Core.DesiredFullscreenHeight;

            Core.TheGame.Window.AllowUserResizing = false;

            //Get Client Form and set position on Desktop
            {
                // Reads a private field of the window class through reflection to centre the
                // window on the desktop at the logical size; if the field or its value is missing,
                // the window keeps its position.
                Type openTK = typeof(Microsoft.Xna.Framework.OpenTKGameWindow);

                // Get the field information from type, but specify that we want a field that
                // IS NOT public and IS an instance variable
                System.Reflection.FieldInfo fieldInfo =
                    openTK.GetField("window",
                                    System.Reflection.BindingFlags.NonPublic |
                                    System.Reflection.BindingFlags.Instance);

                if (null != fieldInfo)
                {
                    OpenTK.GameWindow gameWindow = fieldInfo.GetValue(Core.TheGame.Window) as OpenTK.GameWindow;

                    if (null != gameWindow)
                    {
                        gameWindow.X = (DesktopWidth - TargetWidth) / 2;
                        gameWindow.Y = (DesktopHeight - TargetHeight) / 2;
                    }
                }

                //Setup Settings
                GDM = new GraphicsDeviceManager(Core.TheGame);

                GDM.IsFullScreen = false;
                GDM.SynchronizeWithVerticalRetrace = Core.DesiredVSync;
                GDM.PreferredDepthStencilFormat = DepthFormat.None;
                GDM.PreferMultiSampling = MultiSampling;
                // IsFullScreen was just set to false, so these pick the window sizes;
                // PrepareScreenResolution(false) then replaces them with the logical target size.
                GDM.PreferredBackBufferWidth = GDM.IsFullScreen ? DesiredFullscreenWidth : DesiredWindowWidth;
                GDM.PreferredBackBufferHeight = GDM.IsFullScreen ? DesiredFullscreenHeight : DesiredWindowHeight;
                PrepareScreenResolution(GDM.IsFullScreen);
            }
        }

        /// <summary>
        /// Rebuilds all size-dependent state from the current back buffer and saves the engine
        /// settings; it is called directly after every successful mode change as well as from Load.
        /// </summary>
        private static void GDM_DeviceChanged(object sender, EventArgs e)
        {
            TargetViewport = GD.Viewport;
            FullViewport = GD.Viewport;

            FullViewport.Width = ClientWidth;
            FullViewport.Height = ClientHeight;
            FullViewport.X = 0;
            FullViewport.Y = 0;

            // In fullscreen the actual back buffer size becomes the saved fullscreen size, and the
            // logical image is letterboxed only when that size differs from the target.
            if (IsFullScreen)
            {
                _DesiredFullscreenWidth = ClientWidth;
                _DesiredFullscreenHeight = ClientHeight;

                if (ClientWidth != TargetWidth || ClientHeight != TargetHeight) TargetViewport = CalculateViewport(FullViewport);
                else TargetViewport = FullViewport;
            }
            else
            {
                // Windowed mode uses the full client area, because the window is sized to the
                // target resolution.
                _DesiredWindowWidth = ClientWidth;
                _DesiredWindowHeight = ClientHeight;
                TargetViewport = FullViewport;
            }

            GD.Viewport = FullViewport;
            GD.Clear(Color.Black);

            // Old targets are disposed before being replaced because their sizes depend on the new
            // back buffer.
            if (PrimaryRenderTarget != null) PrimaryRenderTarget.Dispose();
            PrimaryRenderTarget = CloneRenderTarget(Device, Device.PresentationParameters.BackBufferWidth, Device.PresentationParameters.BackBufferHeight, true);

            if (fSecondRenderTarget != null) fSecondRenderTarget.Dispose();
            // With a padding of 16 and an 800x600 viewport, the second target is 832x632.
            fSecondRenderTarget = CloneRenderTarget(GDM.GraphicsDevice, TargetViewport.Width + SecondaryRenderTargetBufferSize * 2, TargetViewport.Height + SecondaryRenderTargetBufferSize * 2, false);

            // Resets the swap partner, so the next SwapRenderTargets call binds the second target.
            OldRenderTarget = SecondRenderTarget;

            //Save Engine Settings
            Core.SaveEngineSettings();
        }

        /// <summary>
        /// Returns 60 if any Color-format mode matches the size, else 59 if one matches at 59, else
        /// the best other rate: the highest up to 60, or the lowest above 60. With the rate fixed
        /// at 60 here, any match gives 60 and no match gives 0.
        /// </summary>
        private static int GetPreferredRefreshRate(int Width, int Height)
        {
            var PreferredRate = 0;
            var Found59 = false;
            var Found60 = false;

            foreach (DisplayMode AdapterDisplayMode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                if (AdapterDisplayMode.Width != Width) continue;
                if (AdapterDisplayMode.Height != Height) continue;
                if (AdapterDisplayMode.Format != SurfaceFormat.Color) continue;
                var RefreshRate = 60; // MonoGame 3.8's DisplayMode has no RefreshRate; SDL runs each mode at the desktop's rate

                if (RefreshRate == 60) Found60 = true;
                else if (RefreshRate == 59) Found59 = true;

                // Once a rate above 60 is chosen, later rates only replace it if they are lower
                // but still above 60.
                if (PreferredRate <= 60)
                {
                    if (RefreshRate > PreferredRate) PreferredRate = RefreshRate;
                }
                else
                {
                    if (RefreshRate < PreferredRate && RefreshRate > 60) PreferredRate = RefreshRate;
                }
            }

            if (Found60) return 60;
            if (Found59) return 59;
            return PreferredRate;
        }

        /// <summary>
        /// Handler for the device manager's settings event: the back buffer discards its contents
        /// and has no depth buffer, and the MultiSampling flag picks 4 samples or none.
        /// </summary>
        private static void GDM_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            PresentationParameters PP = e.GraphicsDeviceInformation.PresentationParameters;

            PP.RenderTargetUsage = RenderTargetUsage.DiscardContents;
            PP.DepthStencilFormat = DepthFormat.None;
            PP.MultiSampleCount = MultiSampling ? 4 : 0;
        }

        /// <summary>
        /// Applies the opposite fullscreen state and rebuilds the viewports and targets; returns
        /// false when applying throws, after setting the flag back.
        /// </summary>
        public static bool ToggleFullScreen()
        {
            var NewFullScreen = !IsFullScreen;

            try
            {
                PrepareScreenResolution(NewFullScreen);
                GDM.IsFullScreen = NewFullScreen;
                GDM.ApplyChanges();
                GDM_DeviceChanged(null, EventArgs.Empty);

                // The window size is applied again after the fifth following BeginDrawing call.
                if (!NewFullScreen) ForceApplyChanges = 5; //Wait a moment and query the window size again...

                return true;
            }
            catch
            {
                //Revert Back
                GDM.IsFullScreen = !NewFullScreen;
                return false;
            }
        }

        /// <summary>
        /// Flips vertical sync and saves the settings on success; on an exception the flag is set
        /// back and false is returned.
        /// </summary>
        public static bool ToggleVSync()
        {
            var NewVSync = !IsVSync;

            try
            {
                GDM.SynchronizeWithVerticalRetrace = NewVSync;
                GDM.ApplyChanges();
                Core.SaveEngineSettings();
                return true;
            }
            catch
            {
                //Revert Back
                GDM.SynchronizeWithVerticalRetrace = !NewVSync;
                return false;
            }
        }

        /// <summary>
        /// Has an effect only in fullscreen; in windowed mode it returns false at once. An unlisted
        /// size is replaced by PrepareScreenResolution before it is applied.
        /// </summary>
        public static bool ChangeScreenResolution(int ScreenWidth, int ScreenHeight)
        {
            if (!IsFullScreen) return false;
            GDM.PreferredBackBufferWidth = ScreenWidth;
            GDM.PreferredBackBufferHeight = ScreenHeight;
            PrepareScreenResolution(true);

            try
            {
                GDM.ApplyChanges();
                GDM_DeviceChanged(null, EventArgs.Empty);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fits the logical aspect ratio inside the container and centres it. For an 800x600 target
        /// in 1920x1080, the full width would need 1440 rows, which is too tall, so the height
        /// becomes 1080 and the width 1440, giving X = 240 and Y = 0.
        /// </summary>
        private static Viewport CalculateViewport(Viewport Container)
        {
            Viewport Output = Container;

            // First tries the container's full width, with the height that keeps the target's
            // ratio.
            var NewSize = new Point(Container.Width, (int)(Container.Width * ((float)TargetHeight / TargetWidth)));
            // Too tall, so the size is limited by height instead and the width is derived from it.
            if (NewSize.Y > Container.Height)
            {
                NewSize.Y = Container.Height;
                NewSize.X = (int)(NewSize.Y * ((float)TargetWidth / TargetHeight));
            }

            // Integer division splits any odd remainder, leaving one pixel more on the right or
            // bottom.
            Output.X = (Container.Width - NewSize.X) / 2;
            Output.Y = (Container.Height - NewSize.Y) / 2;
            Output.Width = NewSize.X;
            Output.Height = NewSize.Y;

            return Output;
        }

        /// <summary>
        /// Exact width and height match against the list built in Setup.
        /// </summary>
        private static bool IsResolutionValid(int Width, int Height)
        {
            foreach (Point P in ValidScreenResolutions) if (P.X == Width && P.Y == Height) return true;
            return false;
        }

        /// <summary>
        /// Windowed mode always uses the logical size. Fullscreen keeps the preferred size if it is
        /// listed, otherwise uses the desktop size if listed, otherwise the smallest listed
        /// resolution.
        /// </summary>
        private static void PrepareScreenResolution(bool FullScreen)
        {
            if (!FullScreen)
            {
                GDM.PreferredBackBufferWidth = TargetWidth;
                GDM.PreferredBackBufferHeight = TargetHeight;
                return;
            }

            //Check if the resolution cannot be matched
            if (!IsResolutionValid(GDM.PreferredBackBufferWidth, GDM.PreferredBackBufferHeight))
            {
                if (IsResolutionValid(DesktopWidth, DesktopHeight))
                {
                    //Switch to the desktop resolution
                    GDM.PreferredBackBufferWidth = DesktopWidth;
                    GDM.PreferredBackBufferHeight = DesktopHeight;
                }
                else
                {
                    // After sorting, index 0 is the entry with the smallest width.
                    GDM.PreferredBackBufferWidth = ValidScreenResolutions[0].X;
                    GDM.PreferredBackBufferHeight = ValidScreenResolutions[0].Y;
                }
            }
        }

        /// <summary>
        /// New target sized as given, without mipmaps, that copies the back buffer's format, depth
        /// format and sample count; Preserve chooses whether contents survive rebinding.
        /// </summary>
        private static RenderTarget2D CloneRenderTarget(GraphicsDevice device, int Width, int Height, bool Preserve = false)
        {
            return new RenderTarget2D(device, Width, Height, false,

            device.PresentationParameters.BackBufferFormat,
                device.PresentationParameters.DepthStencilFormat,
                device.PresentationParameters.MultiSampleCount,
            Preserve ? RenderTargetUsage.PreserveContents : RenderTargetUsage.DiscardContents);
        }
        #endregion

        #region Management

        /// <summary>
        /// Runs once after the device exists; the batch, the white pixel and the first viewport and
        /// target build all depend on it.
        /// </summary>
        public static void Load()
        {
            GD = Core.TheGame.GraphicsDevice;
            SB = new SpriteBatch(GD);

            // A single white pixel, tinted and stretched by the line and rectangle helpers.
            LineTexture = new Texture2D(GD, 1, 1, false, SurfaceFormat.Color);
            LineTexture.SetData(new[] { Color.White });

            GDM_DeviceChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Routes all of the frame's drawing into the primary target instead of the back buffer.
        /// </summary>
        public static void BeginFrame()
        {
            Device.SetRenderTarget(PrimaryRenderTarget);
        }

        /// <summary>
        /// Unbinds the target, draws it 1:1 over the whole back buffer with opaque blending and
        /// point sampling, then leaves TargetViewport set for the next frame's drawing.
        /// </summary>
        public static void EndFrame()
        {
            Device.SetRenderTarget(null);
            Device.Viewport = FullViewport;

            SB.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            SB.Draw(PrimaryRenderTarget, Vector2.Zero, Color.White);
            SB.End();

            Device.Viewport = TargetViewport;
        }

        /// <summary>
        /// Opens the frame's batch; when the countdown set by ToggleFullScreen reaches zero it
        /// first applies the device settings again and rebuilds the size-dependent state.
        /// </summary>
        public static void BeginDrawing()
        {
            if (ForceApplyChanges > 0)
            {
                ForceApplyChanges--;
                if (ForceApplyChanges == 0)
                {
                    GDM.ApplyChanges();
                    GDM_DeviceChanged(null, EventArgs.Empty);
                }
            }

            // Passes false because no batch is open at this point.
            StartNewSpriteBatch(false);
        }

        /// <summary>
        /// Clears the remembered effect so the next batch begins without one.
        /// </summary>
        public static void EndDrawing()
        {
            LastRenderEffect = null;
            SB.End();
        }

        /// <summary>
        /// Closes and reopens the batch, which also drops any active effect.
        /// </summary>
        public static void Reset()
        {
            EndDrawing();
            StartNewSpriteBatch(false);
        }

        /// <summary>
        /// Transparent is treated as "do not clear", leaving the target's contents as they are.
        /// </summary>
        public static void Clear(Color ClearColor)
        {
            if (ClearColor != Color.Transparent) GD.Clear(ClearColor);
        }

        /// <summary>
        /// Toggles between the active target and OldRenderTarget: from the primary target the first
        /// call binds the second target and the next call binds the primary again.
        /// </summary>
        public static void SwapRenderTargets()
        {
            // The currently bound target becomes the partner for the next swap.
            var NewRenderTarget = OldRenderTarget;
            OldRenderTarget = GetActiveRenderTarget();
            GD.SetRenderTarget(NewRenderTarget);

            // The second target gets a viewport over its whole padded area at 0,0; any other
            // target gets the letterboxed TargetViewport.
            if (NewRenderTarget == SecondRenderTarget)
            {
                Viewport NewViewport = TargetViewport;
                NewViewport.X = 0;
                NewViewport.Y = 0;
                NewViewport.Width = SecondRenderTarget.Width;
                NewViewport.Height = SecondRenderTarget.Height;

                GD.Viewport = NewViewport;
            }
            else GD.Viewport = TargetViewport;
        }

        /// <summary>
        /// Restarts the batch only when the effect differs from the one it was begun with; the draw
        /// helpers pass null to return to plain drawing.
        /// </summary>
        private static void HandleEffectChanges(Effect RenderEffect)
        {
            if (RenderEffect != LastRenderEffect)
            {
                LastRenderEffect = RenderEffect;
                StartNewSpriteBatch(true);
            }
        }

        /// <summary>
        /// Returns null when the back buffer is bound or the first binding is not a 2D target.
        /// </summary>
        private static RenderTarget2D GetActiveRenderTarget()
        {
            RenderTargetBinding[] Items = Device.GetRenderTargets();
            if (Items == null || Items.Length < 1) return null;

            return Items[0].RenderTarget as RenderTarget2D;
        }

        /// <summary>
        /// Writes Color pixels as a 24-bit RGB PNG through WPF imaging, so alpha is dropped; ".png"
        /// is added to the file name.
        /// </summary>
        private static void SaveToPng(string FileName, Color[] Data, int Width, int Height)
        {
            // Three bytes per pixel, and a stride of Width times 3 when the bitmap is built.
            byte[] UnscaledBytes = new byte[Data.Length * 3];

            var I = 0;
            var ByteIndex = 0;
            while (I < Data.Length)
            {
                var C = Data[I];

                UnscaledBytes[ByteIndex] = C.R;
                UnscaledBytes[ByteIndex + 1] = C.G;
                UnscaledBytes[ByteIndex + 2] = C.B;

                I++;
                ByteIndex += 3;
            }

            using (FileStream FS = new FileStream(FileName + ".png", FileMode.OpenOrCreate))
            {
                // 96 DPI on both axes.
                var TempSource = BitmapSource.Create(Width, Height, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null, UnscaledBytes, Width * 3);

                PngBitmapEncoder PNG = new PngBitmapEncoder();
                PNG.Interlace = PngInterlaceOption.Off;
                PNG.Frames.Add(BitmapFrame.Create(TempSource));

                PNG.Save(FS);
            }
        }

        /// <summary>
        /// Copies the primary target's contents, meaning the last finished frame, since that target
        /// preserves its contents; the previously bound target is bound again afterwards.
        /// </summary>
        public static void SaveScreenShot(string FileName)
        {
            RenderTarget2D OldRenderTarget = GetActiveRenderTarget();

            Device.SetRenderTarget(null);

            Color[] BackBufferData = new Color[PrimaryRenderTarget.Width * PrimaryRenderTarget.Height];
            PrimaryRenderTarget.GetData(BackBufferData);

            SaveToPng(FileName, BackBufferData, PrimaryRenderTarget.Width, PrimaryRenderTarget.Height);

            Device.SetRenderTarget(OldRenderTarget);
        }
        #endregion

        #region Drawing Functions

        /// <summary>
        /// Stretches the white pixel to |X1 - X2| + 1 pixels, counting both end points: X1 = 10 and
        /// X2 = 20 gives 11 pixels, starting at X1.
        /// </summary>
        public static void DrawHorizontalLine(float Y, float X1, float X2, Color LineColor)
        {
            HandleEffectChanges(null);
            SB.Draw(LineTexture, new Vector2(X1, Y), null, LineColor, 0, Vector2.Zero, new Vector2(System.Math.Abs(X1 - X2) + 1, 1), SpriteEffects.None, 0);
        }

        public static void DrawVerticalLine(float X, float Y1, float Y2, Color LineColor)
        {
            HandleEffectChanges(null);
            SB.Draw(LineTexture, new Vector2(X, Y1), null, LineColor, 0, Vector2.Zero, new Vector2(1, System.Math.Abs(Y1 - Y2) + 1), SpriteEffects.None, 0);
        }

        /// <summary>
        /// Lines go at X and X + W, so the outline spans W + 1 pixels across, and the same holds
        /// for the height.
        /// </summary>
        public static void DrawRectangle(float X, float Y, float W, float H, Color LineColor)
        {
            DrawHorizontalLine(Y, X, X + W, LineColor);
            DrawHorizontalLine(Y + H, X, X + W, LineColor);
            DrawVerticalLine(X, Y, Y + H, LineColor);
            DrawVerticalLine(X + W, Y, Y + H, LineColor);
        }

        public static void DrawBoundingBox(ref BoundingBox2D BoundingBox, Color LineColor)
        {
            DrawRectangle(BoundingBox.X1, BoundingBox.Y1, BoundingBox.W, BoundingBox.H, LineColor);
        }

        /// <summary>
        /// Fills the rectangle by stretching the white pixel over it; the batch is restarted first
        /// if an effect was active.
        /// </summary>
        public static void DrawSolidRectangle(int X, int Y, int W, int H, Color FillColor)
        {
            HandleEffectChanges(null);
            SB.Draw(LineTexture, new Rectangle(X, Y, W, H), FillColor);
        }

        /// <summary>
        /// Shifts the origin by the measured text size so Position becomes the chosen anchor;
        /// centre uses half the width, right uses the full width, and the same holds vertically.
        /// </summary>
        public static void DrawText(string Text, SpriteFont Font, Vector2 Position, Color TextColor, eHorzTextAlign HAlign, eVertTextAlign VAlign, Vector2 Scale)
        {
            HandleEffectChanges(null);
            Vector2 TextSize = Font.MeasureString(Text);
            Vector2 Origin = Vector2.Zero;

            switch (HAlign)
            {
                case eHorzTextAlign.Center:
                    Origin.X = TextSize.X / 2;
                    break;
                case eHorzTextAlign.Right:
                    Origin.X = TextSize.X;
                    break;
            }

            switch (VAlign)
            {
                case eVertTextAlign.Middle:
                    Origin.Y = TextSize.Y / 2;
                    break;
                case eVertTextAlign.Bottom:
                    Origin.Y = TextSize.Y;
                    break;
            }

            SB.DrawString(Font, Text, Position, TextColor, 0, Origin, Scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Unscaled and unrotated text drawn with its top-left corner at Position.
        /// </summary>
        public static void DrawText(string Text, SpriteFont Font, Vector2 Position, Color TextColor)
        {
            HandleEffectChanges(null);
            SB.DrawString(Font, Text, Position, TextColor);
        }

        /// <summary>
        /// Saves the second target, padding included, as "RT" plus the number with a .png
        /// extension.
        /// </summary>
        public static void SecondRenderTargetToFile(int Number)
        {
            using (FileStream Stream = File.Create("RT" + Number + ".png")) SecondRenderTarget.SaveAsPng(Stream, SecondRenderTarget.Width, SecondRenderTarget.Height);
        }

        /// <summary>
        /// Draws the padded second target back with no camera and no target scaling, shifted up and
        /// left by the padding so its inner area lines up with 0,0; each property change restarts
        /// the batch, and the transform is restored at the end.
        /// </summary>
        public static void MergeSecondRenderTarget(Effect CustomEffect)
        {
            cTransform HoldTransform = Transform;
            Transform = cTransform.Default;

            IgnoreTargetScaling = true;
            DrawQuad(cTransform.Default.Move(-SecondaryRenderTargetBufferSize, -SecondaryRenderTargetBufferSize), false, false, SecondRenderTarget, new Rectangle(0, 0, SecondRenderTarget.Width, SecondRenderTarget.Height), CustomEffect);
            IgnoreTargetScaling = false;

            Transform = HoldTransform;
        }

        /// <summary>
        /// Rotation is given in degrees. Without LocalLocation, the transform's origin is the draw
        /// position and the sprite rotates about its top-left corner.
        /// </summary>
        public static void DrawQuad(cTransform LocalTransform, bool HorzFlip, bool VertFlip, Color TintColor, Texture2D Texture, Rectangle TextureRect, Effect RenderEffect)
        {
            HandleEffectChanges(RenderEffect);

            // With LocalLocation, the sprite is placed at that point and the negated origin is the
            // pivot.
            if (LocalLocation.HasValue)
            {
                LocalTransform.Origin = -LocalTransform.Origin;
                // Mirrors the pivot about the centre of the source rectangle so a flipped sprite
                // turns about the same visual point: width 32 and pivot X 4 become 16 - (4 - 16) =
                // 28.
                if (HorzFlip) LocalTransform.Origin.X = (TextureRect.Width / 2f) - (LocalTransform.Origin.X - (TextureRect.Width / 2f));
                if (VertFlip) LocalTransform.Origin.Y = (TextureRect.Height / 2f) - (LocalTransform.Origin.Y - (TextureRect.Height / 2f));

                SB.Draw(Texture, LocalLocation.Value, TextureRect, TintColor, MathHelper.ToRadians(LocalTransform.Rotation), LocalTransform.Origin, LocalTransform.Scale, (HorzFlip ? SpriteEffects.FlipHorizontally : SpriteEffects.None) | (VertFlip ? SpriteEffects.FlipVertically : SpriteEffects.None), 0);
            }
            else SB.Draw(Texture, LocalTransform.Origin, TextureRect, TintColor, MathHelper.ToRadians(LocalTransform.Rotation), Vector2.Zero, LocalTransform.Scale, (HorzFlip ? SpriteEffects.FlipHorizontally : SpriteEffects.None) | (VertFlip ? SpriteEffects.FlipVertically : SpriteEffects.None), 0);
        }

        /// <summary>
        /// Same as the tinted overload with a white tint, which leaves texture colours unchanged.
        /// </summary>
        public static void DrawQuad(cTransform LocalTransform, bool HorzFlip, bool VertFlip, Texture2D Texture, Rectangle TextureRect, Effect RenderEffect)
        {
            DrawQuad(LocalTransform, HorzFlip, VertFlip, Color.White, Texture, TextureRect, RenderEffect);
        }
        #endregion
    }
}
