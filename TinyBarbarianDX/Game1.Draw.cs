/*
 * Draws the frame's on-screen overlay after Core.Draw has run. The overlay covers F12 screenshots,
 * an FPS counter, timed status messages, the reset-all-data prompt, and the title, intro, pause,
 * options and control-config menus. Each section is switched on by a flag or timer field that
 * other code in the class sets. Draw also counts several of those timers down by Core.TimeElapsed,
 * so they only advance while frames are being drawn. Title-menu state is read from the first
 * object in destroyerRulesCollection, while the pause and options menus use fields of this class.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Game
    {
        /// <summary>
        /// Runs once per frame. It calls Core.Draw, then opens a Display drawing pass, then draws
        /// each overlay section in a fixed order, so later sections are drawn over earlier ones
        /// where they overlap. It closes the pass with Display.EndDrawing and calls base.Draw last.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {

            // Core.Draw is called before Display.BeginDrawing, so everything drawn below comes
            // after it within this frame.
            Core.Draw(gameTime);
			
            Display.BeginDrawing();
			
            // Every countdown in this method subtracts this same per-frame elapsed value, so all
            // the timers run in seconds of drawn time.
            float elapsedTime = Core.TimeElapsed;
            
            // This block and the one below form a key-edge detector for F12. The held flag is
            // cleared only once F12 is seen released, so holding the key down produces one
            // screenshot, not one per frame.
            if (printScreenHeld)
            {
                KeyboardState ks = Keyboard.GetState();
                if (!ks.IsKeyDown(Keys.F12))
                {
                    printScreenHeld = false;
                }
            }

            // The keyboard is sampled again rather than reusing the earlier state, because the
            // earlier sample only exists inside the held branch.
            KeyboardState ks2 = Keyboard.GetState();

            // Fires only on a frame where F12 is down and the held flag is clear. For example,
            // with screenCaps at 0 the capture is saved under the name tinyBcap0, the counter
            // moves to 1, and the confirmation message is shown for three seconds.
            if (ks2.IsKeyDown(Keys.F12) && !printScreenHeld)
            {
                // The file name is the fixed prefix plus the running counter. The counter is a
                // field of the class and is not reset anywhere in this method.
                Display.SaveScreenShot("tinyBcap" + screenCaps);
                screenCaps++;
                capTime = 3f;
                printScreenHeld = true;
            }

			// Frame counter: elapsed time and the frame count build up until more than one second
			// has passed. The tally then becomes the displayed value and both are zeroed. Time
			// beyond one second is dropped rather than carried into the next window.
			fpsTimer += elapsedTime;
			tallyFps++;
			
			if (fpsTimer > 1)
			{
				// Example: if 61 frames are drawn before fpsTimer passes 1.0, currentFps becomes
				// 61. That value stays on screen until the next window closes.
				currentFps = tallyFps;
				fpsTimer = 0;
				tallyFps = 0;
			}
			
			if (fpsDisplay)
			{
				// The counter is drawn centred at x 640 with half-size text. It shows the last
				// completed window, so right after start it reads whatever currentFps was
				// initialised to.
				Display.DrawText("FPS: " +  currentFps, mainFont, new Vector2(640, 50), Color.White, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One*.5f);
			}

            // The screenshot confirmation counts down by the frame time and is drawn only while
            // its timer is positive. It rebuilds the file name from screenCaps minus one, because
            // the counter was already advanced when the capture was taken.
            if (capTime > 0)
            {
                capTime -= elapsedTime;
                Display.DrawText("Saved tinyBcap" + (screenCaps - 1) + ".png", mainFont, new Vector2(100, 500), Color.White, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One*.5f);
            }

			// Same countdown pattern for the cheat notice. It draws at the same position as the
			// screenshot message, so if both timers are running the two texts are drawn on top of
			// each other.
			if (cheatTimer > 0)
			{
				cheatTimer -= elapsedTime;
				Display.DrawText("Cheats on -- Scores off", mainFont, new Vector2(100, 500), Color.White, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One*.5f);
			}

            // Fades the checkpoint message by its remaining time. Above 2 seconds the alpha rises
            // as (3 − saveTimer) × 200. From 2 down to just above 1 it holds at 200. At or below 1
            // it falls as saveTimer × 200.
            if (saveTimer > 0)
            {
                saveTimer -= elapsedTime;
                Color fadeWhite = Color.White;
                fadeWhite.A = 200;
                // Example: saveTimer 2.5 gives alpha (3 − 2.5) × 200 = 100. At 1.5 it stays 200,
                // and at 0.25 it becomes 50, so the text fades in, holds, then fades out.
                if (saveTimer > 2)
                    fadeWhite.A = (byte)(0 + ((3 - saveTimer) *200));
                if (saveTimer <= 1)
                    fadeWhite.A = (byte)(0 + (saveTimer * 200));
                Display.DrawText("Checkpoint Saved", mainFont, new Vector2(100, 550), fadeWhite, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
            }

            // The reset prompt stays up while resetAll is set and its timer runs down. Either
            // pressing N or the timer reaching zero cancels it quietly.
            if (resetAll)
            {
                resetAllTimer -= elapsedTime;
                Display.DrawText("Reset All Data? Press Y/N", mainFont, new Vector2(100, 450), Color.White, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                // A fresh keyboard sample is taken for each check. The Y check below still runs in
                // the same frame after a cancel, because it does not re-test resetAll.
                KeyboardState ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.N) || resetAllTimer <= 0)
                {
                    resetAllTimer = 0;
                    resetAll = false;
                }

                KeyboardState keyState = Keyboard.GetState();
                // Confirming with Y clears the stored records and restores the default key
                // bindings through DefaultKeys. The best time is set to a very large number
                // instead of zero, unlike the other two records.
                if (keyState.IsKeyDown(Keys.Y))
                {
                    resetAllTimer = 0;
                    resetAll = false;
                    bestDestroyerTime = 0;
                    bestWoeScore = 0;
                    bestWoeTime = 1000000000000f;
                    woeAllDiamondsCollected = false;
                    DefaultKeys();
                }
            }

            #region Destroyer Menus
            // The title menus are driven by the first object in destroyerRulesCollection, so that
            // list must hold at least one object whenever Draw runs. Its menu, mainMenu,
            // adventureMenu, continueMenu, menuItem and menuAlpha fields pick what is drawn.
            if (destroyerRulesCollection.GameObjectsList[0].menu)
            {
                Color tinyDX = Color.White;
                // menuAlpha is cast straight to a byte for the text and cursor colour, so it is
                // expected to stay within 0–255.
                tinyDX.A = (byte)destroyerRulesCollection.GameObjectsList[0].menuAlpha;
                if (destroyerRulesCollection.GameObjectsList[0].mainMenu)
                {
                    // Menu rows start at y 370 and sit 30 pixels apart. Labels begin at x 500, and
                    // the cursor icon is drawn 100 pixels to their left.
                    float xx = 500;
                    float yy = 370;
                    float spacing = 30;

                    // The cursor's y comes from the selected row: yy − 27 + 30 × menuItem. For
                    // example, menuItem 2 puts the icon's top at 403, beside the third row centred
                    // at 430. menuItem is therefore a zero-based row index.
                    Display.SpriteBatch.Draw(menuIcon, new Vector2(xx - 100, yy - 27 + spacing * destroyerRulesCollection.GameObjectsList[0].menuItem), tinyDX);
                    // The transform is reset to default after the cursor sprite and before the
                    // text, in every menu branch of this method.
                    Display.Transform = cTransform.Default;

                    Display.DrawText("Adventure Mode", mainFont, new Vector2(xx, yy + spacing * 0), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("vs The Horde", mainFont, new Vector2(xx, yy + spacing * 1), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Options", mainFont, new Vector2(xx, yy + spacing * 2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Quit", mainFont, new Vector2(xx, yy + spacing * 3), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);

                }
                else if (destroyerRulesCollection.GameObjectsList[0].adventureMenu)
                {
                    float xx = 500;
                    float yy = 370;
                    float spacing = 30;

                    // A fresh crown sprite is built every time this menu is drawn, from a fixed
                    // frame of the shared 16×16 object sheet. It is only drawn when every diamond
                    // has been collected.
                    cSprite crown = new cSprite();
                    crown.Init(instance.objects16x16, 0, 0, 72);

                    Display.SpriteBatch.Draw(menuIcon, new Vector2(xx - 100, yy - 27 + spacing * destroyerRulesCollection.GameObjectsList[0].menuItem), tinyDX);
                    Display.Transform = cTransform.Default;

                    Display.DrawText("1. The Serpent Lord", mainFont, new Vector2(xx, yy + spacing * 0), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    if (woeAllDiamondsCollected)
                    {
                        // The crown's position uses the scale field. The intro section below sets
                        // that field to 3, so the crown's offset from the first row depends on
                        // whatever scale holds at this point.
                        crown.SpriteTransform.Origin = new Vector2(xx - 5 * scale, yy + spacing * 0 - 6.5f * scale);
                        crown.Draw();
                    }

                    // Rows two to four show an episode title only once the episodes count reaches
                    // that row's number. Otherwise they show a placeholder. The rows are drawn
                    // either way, so menuItem indexing stays the same.
                    Display.DrawText("2. " + (episodes >= 2 ? "Episode 2" : "Coming Soon"), mainFont, new Vector2(xx, yy + spacing * 1), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("3. " + (episodes >= 3 ? "Sinister Tower" : "Coming Soon"), mainFont, new Vector2(xx, yy + spacing * 2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("4. " + (episodes >= 4 ? "Threat from Beyond" : "Coming Soon"), mainFont, new Vector2(xx, yy + spacing * 3), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);

                    Display.DrawText("Hall of Heroes", mainFont, new Vector2(xx, yy + spacing * 4), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Back", mainFont, new Vector2(xx, yy + spacing * 5), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                }
                else if (destroyerRulesCollection.GameObjectsList[0].continueMenu)
                {
                    // The continue menu uses the same layout and cursor formula as the main menu,
                    // with three rows indexed 0–2.
                    float xx = 500;
                    float yy = 370;
                    float spacing = 30;

                    Display.SpriteBatch.Draw(menuIcon, new Vector2(xx - 100, yy - 27 + spacing * destroyerRulesCollection.GameObjectsList[0].menuItem), tinyDX);
                    Display.Transform = cTransform.Default;

                    Display.DrawText("New Game", mainFont, new Vector2(xx, yy + spacing * 0), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Continue", mainFont, new Vector2(xx, yy + spacing * 1), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Back", mainFont, new Vector2(xx, yy + spacing * 2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                }
                
            }
            #endregion

            #region Intro Screen

            // The intro text is laid out as a column centred at x 510 (170 × 3). It starts at y
            // 150 and each unit of spot adds 24 pixels, so half-step increments of spot leave
            // wider gaps between groups.
            if (logoScreen)
            {
                // The intro writes the shared scale field to 3 on every frame it is shown. Any
                // other code that reads scale sees that value afterwards.
                scale = 3;
                float mX = 170 * scale;
                float yStart = 50 * scale;
                float yOffset = 8 * 3;
                float spot = 0;
                Color tinyDX = Color.White;
                // The release flag picks one of two fixed text layouts. Both pass logoAlpha to
                // SetTextColor for every line, so the whole block fades together.
                if (release)
                {
                    #region release
                    tinyDX = SetTextColor(144, 175, 178, logoAlpha);
                    Display.DrawText("Presents", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    // Example: after this step spot is 1.5, so the next line is centred at y 150 +
                    // 24 × 1.5 = 186.
                    spot += 1.5f;

                    tinyDX = SetTextColor(255, 255, 255, logoAlpha);
                    Display.DrawText("Tiny Barbarian DX", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot += 1.5f;

                    tinyDX = SetTextColor(144, 175, 178, logoAlpha);
                    Display.DrawText("Version 1.03", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot += 1.5f;
                    spot += 2;

                    tinyDX = SetTextColor(255, 255, 255, logoAlpha);
                    Display.DrawText("- Press Attack Button to Begin -", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;

                    tinyDX = SetTextColor(144, 175, 178, logoAlpha);
                    Display.DrawText("(Press Esc to Configure)", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    spot += 2;
                    tinyDX = SetTextColor(144, 175, 178, logoAlpha);
                    Display.DrawText("Controls:", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;

                    //Red
                    tinyDX = SetTextColor(246, 46, 0, logoAlpha);
                    // The attack and jump labels share one row. Attack is right-aligned and jump
                    // is left-aligned at the same x, so they sit on either side of the centre. The
                    // trailing and leading spaces keep a gap between them.
                    Display.DrawText((usePad ? attackButton.ToString() : attackKey.ToString()) + " - Attack  ", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Right, eVertTextAlign.Middle, Vector2.One * .5f);
                    //Blue
                    tinyDX = SetTextColor(42, 162, 254, logoAlpha);
                    // usePad chooses between the gamepad button name and the keyboard key name.
                    // Each binding is shown through its ToString text.
                    Display.DrawText("  " + (usePad ? jumpButton.ToString() : jumpKey.ToString()) + " - Jump", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;

                    //Green
                    tinyDX = SetTextColor(8, 132, 11, logoAlpha);
                    // On keyboard the pause label is the fixed text Esc, not the pauseKey binding
                    // shown in the control menu.
                    Display.DrawText((usePad ? pauseButton.ToString() : "Esc") + " - Pause", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    spot += 2;

                    tinyDX = SetTextColor(144, 175, 178, logoAlpha);
                    Display.DrawText("Game by Alex Morgan", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    Display.DrawText("Sound by Sam Rivers", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    Display.DrawText("Engine by Chris Lane", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    #endregion
                }
                else
                {
                    #region cl
                    // This branch repeats the release layout with different wording, extra notice
                    // lines and a warp hint. Its spot steps differ, so lines do not line up with
                    // the release branch.
                    tinyDX = SetTextColor(144, 175, 178, logoAlpha);
                    Display.DrawText("Presents", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot += 1.5f;

                    tinyDX = SetTextColor(255, 255, 255, logoAlpha);
                    Display.DrawText("Tiny Barbarian DX", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot += 1.5f;

                    tinyDX = SetTextColor(144, 175, 178, logoAlpha);
                    Display.DrawText("by Alex Morgan", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    Display.DrawText("Sound by Sam Rivers", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    spot++;
                    Display.DrawText("Secret Preview Build", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    Display.DrawText("Do Not Redistribute", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    spot++;

                    tinyDX = SetTextColor(255, 255, 255, logoAlpha);
                    Display.DrawText("- Press Enter to Begin -", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;

                    tinyDX = SetTextColor(144, 175, 178, logoAlpha);
                    Display.DrawText("(Press Esc to Configure)", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;

                    spot++;

                    //Red
                    tinyDX = SetTextColor(246, 46, 0, logoAlpha);
                    // Same split attack/jump row as in the release branch: one row, right- and
                    // left-aligned at x 510.
                    Display.DrawText((usePad ? attackButton.ToString() : attackKey.ToString()) + " - Attack  ", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Right, eVertTextAlign.Middle, Vector2.One * .5f);
                    //Blue
                    tinyDX = SetTextColor(42, 162, 254, logoAlpha);
                    Display.DrawText("  " + (usePad ? jumpButton.ToString() : jumpKey.ToString()) + " - Jump", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;

                    //Green
                    tinyDX = SetTextColor(8, 132, 11, logoAlpha);
                    Display.DrawText((usePad ? pauseButton.ToString() : "Esc") + " - Pause", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    spot++;

                    tinyDX = SetTextColor(144, 175, 178, logoAlpha);
                    Display.DrawText("Press W to Warp ahead one stage", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    Display.DrawText("(Caution: may cause errors)", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    Display.DrawText("Visit www.studio.example or email", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    Display.DrawText("info@studio.example for more information", mainFont, new Vector2(mX, yStart + yOffset * spot), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                    spot++;
                    #endregion
                }
            }
            #endregion

            #region PauseMenu
            // The pause overlay is drawn only when both pauseMenu and pauseMain are set. Its fade
            // comes from this class's own menuAlpha field, not the title-menu object's.
            if (pauseMenu)
            {
                Color tinyDX = Color.White;
                tinyDX.A = (byte)menuAlpha;
                if (pauseMain)
                {
                    //Options/Quit
                    float xx = 500;
                    float yy = 250;
                    float spacing = 30;

                    Color tinyDX2 = Color.Navy;
                    // The panel fill is navy at two-thirds of the menu alpha. The frame lines use
                    // the full alpha, so the border stays stronger than the fill.
                    tinyDX2.A = (byte)(menuAlpha / 1.5f);

                    // optCount sets the panel height through yy + 30 × optCount. With restart
                    // available that is 250 − 60 = 190, covering five rows from y 250 to 370.
                    // Without it the height is 250 − 90 = 160, covering four rows.
                    int optCount = canRestart ? -2 : -3;

                    // The panel's top edge is yy − 60 = 190. The fill is 510 wide, and the next
                    // two calls draw 3-pixel left and right strips inside that width.
                    Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 2), 510, (int)(yy + spacing * optCount), tinyDX2);
                    Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 2), 3, (int)(yy + spacing * optCount), tinyDX);
                    Display.DrawSolidRectangle((int)(xx - 120 + 510 - 3), (int)(yy - spacing * 2), 3, (int)(yy + spacing * optCount), tinyDX);

                    Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 2), 510, 3, tinyDX);
                    // The bottom strip sits at top + height, so it moves with optCount along with
                    // the fill.
                    Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 2) + (int)(yy + spacing * optCount), 510, 3, tinyDX);

                    Display.SpriteBatch.Draw(menuIcon, new Vector2(xx - 100, yy - 27 + spacing * menuItem), tinyDX);

                    // iter uses a post-increment, so rows are packed one after another. When
                    // Restart Level is hidden, Quit to Title and Quit to OS move up one row, and
                    // menuItem then maps to the shown row.
                    int iter = 0;
                    Display.Transform = cTransform.Default;
                    Display.DrawText("Resume (Esc)", mainFont, new Vector2(xx, yy + spacing * iter++), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Options", mainFont, new Vector2(xx, yy + spacing * iter++), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    if (canRestart)
                    {
                        Display.DrawText("Restart Level", mainFont, new Vector2(xx, yy + spacing * iter++), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    }
                    Display.DrawText("Quit to Title", mainFont, new Vector2(xx, yy + spacing * iter++), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Quit to OS", mainFont, new Vector2(xx, yy + spacing * iter++), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);

                }
            }
            #endregion

            if (axisTime > 0) //Timer for Axis/Analog Input needed
            {
                // axisTime counts down here on every frame, whether or not any menu is open. The
                // control menu below shows its notice only while the timer is still positive.
                axisTime -= elapsedTime;
            }
            #region Option Menu
            // One options layout serves three callers: the pause options flag, the title object's
            // options flag and logoMenu. The control-config screen replaces it whenever
            // controlMenu is set.
            if (optionMenu || destroyerRulesCollection.GameObjectsList[0].optionMenu || logoMenu)
            {
                if (!controlMenu)
                {
                    Color tinyDX = Color.White;
                    tinyDX.A = (byte)menuAlpha;
                    float xx = 500;
                    float yy = 300;
                    float spacing = 30;
                    // Outside the title object's options menu, a framed panel is drawn with its
                    // top at 300 − 120 = 180 and height 300. Inside the title menu no panel is
                    // drawn, and the rows drop to start at y 420 instead.
                    if (!destroyerRulesCollection.GameObjectsList[0].optionMenu)
                    {
                        Color tinyDX2 = Color.Navy;
                        tinyDX2.A = (byte)(menuAlpha / 1.5f);
                        Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 4), 510, (int)(yy + spacing * (0)), tinyDX2);

                        Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 4), 3, (int)(yy + spacing * (0)), tinyDX);
                        Display.DrawSolidRectangle((int)(xx - 120 + 510 - 3), (int)(yy - spacing * 4), 3, (int)(yy + spacing * (0)), tinyDX);

                        Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 4), 510, 3, tinyDX);
                        Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 4) + (int)(yy + spacing * (0)), 510, 3, tinyDX);
                    }
                    else
                    {
                        yy = 420;
                    }

                    // Same cursor formula as the other menus. Row 0 is Control Config and row 5 is
                    // Back. The Options heading sits at row −2, above the cursor's range of 0–5.
                    Display.SpriteBatch.Draw(menuIcon, new Vector2(xx - 100, yy - 27 + spacing * menuItem), tinyDX);

                    // Master volumes are shown as percentages rounded to two decimals. For
                    // example, a sound-effect volume of 0.8 shows as 80%.
                    float volEffect = (float)Math.Round((XNAToMonoGameSupport.MasterVolume.MasterSoundEffectVolume * 100), 2);
                    float volSong = (float)Math.Round((XNAToMonoGameSupport.MasterVolume.MasterSongVolume * 100), 2);

                    
                    Display.Transform = cTransform.Default;
                    Display.DrawText("Options", mainFont, new Vector2(xx, yy + spacing * -2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Control Config", mainFont, new Vector2(xx, yy + spacing * 0), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Toggle Full Screen", mainFont, new Vector2(xx, yy + spacing * 1), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Music Volume", mainFont, new Vector2(xx, yy + spacing * 2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText(volSong.ToString() + "%", mainFont, new Vector2(xx + 210, yy + spacing * 2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Sound Volume", mainFont, new Vector2(xx, yy + spacing * 3), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText(volEffect.ToString() + "%", mainFont, new Vector2(xx + 210, yy + spacing * 3), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("vSync", mainFont, new Vector2(xx, yy + spacing * 4), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    // The vSync value is read from Display each frame, so it always shows the
                    // current setting rather than a stored copy.
                    Display.DrawText(Display.IsVSync ? "on" : "off", mainFont, new Vector2(xx + 210, yy + spacing * 4), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Back", mainFont, new Vector2(xx, yy + spacing * 5), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                }
                else //Control Menu
                {
                    Color tinyDX = Color.White;
                    tinyDX.A = (byte)menuAlpha;
                    float xx = 500;
                    float yy = 250;
                    float spacing = 30;

                    Color tinyDX2 = Color.Navy;
                    tinyDX2.A = (byte)(menuAlpha / 1.5f);
                    // The control-config panel's top is at 250 − 120 = 130 and its height is 250 +
                    // 180 = 430, ending at y 560. That encloses rows 1 to 10, from y 280 to 550.
                    Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 4), 510, (int)(yy + spacing * (6)), tinyDX2);

                    Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 4), 3, (int)(yy + spacing * (6)), tinyDX);
                    Display.DrawSolidRectangle((int)(xx - 120 + 510 - 3), (int)(yy - spacing * 4), 3, (int)(yy + spacing * (6)), tinyDX);

                    Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 4), 510, 3, tinyDX);
                    Display.DrawSolidRectangle((int)(xx - 120), (int)(yy - spacing * 4) + (int)(yy + spacing * (6)), 510, 3, tinyDX);

                    // While a key is being set, the cursor moves to x 600, next to the value
                    // column at x 710. Otherwise it sits left of the labels, in the same place as
                    // the other menus.
                    if (keySetMode)
                    {
                        Display.SpriteBatch.Draw(menuIcon, new Vector2(xx + 100, yy - 27 + spacing * menuItem), tinyDX);
                    }
                    else
                    {
                        Display.SpriteBatch.Draw(menuIcon, new Vector2(xx - 100, yy - 27 + spacing * menuItem), tinyDX);
                    }

                    Display.Transform = cTransform.Default;
                    Display.DrawText("Key Config", mainFont, new Vector2(xx, yy + spacing * -2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText("Input Device", mainFont, new Vector2(xx, yy + spacing * 0), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    Display.DrawText(usePad ? "GamePad" : "Keyboard", mainFont, new Vector2(xx + 210, yy + spacing * 0), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    // The rows are the same for both devices. Only the value column changes,
                    // showing key bindings or gamepad button bindings as chosen by usePad.
                    if (!usePad)
                    {
                        Display.DrawText("Up", mainFont, new Vector2(xx, yy + spacing * 1), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(upKey.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 1), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Down", mainFont, new Vector2(xx, yy + spacing * 2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(downKey.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Left", mainFont, new Vector2(xx, yy + spacing * 3), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(leftKey.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 3), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Right", mainFont, new Vector2(xx, yy + spacing * 4), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(rightKey.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 4), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Attack", mainFont, new Vector2(xx, yy + spacing * 5), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(attackKey.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 5), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Jump", mainFont, new Vector2(xx, yy + spacing * 6), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(jumpKey.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 6), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Pause", mainFont, new Vector2(xx, yy + spacing * 7), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        // Unlike the intro screen, this row shows the actual pauseKey binding.
                        Display.DrawText(pauseKey.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 7), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Set All", mainFont, new Vector2(xx, yy + spacing * 8), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Default", mainFont, new Vector2(xx, yy + spacing * 9), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Back", mainFont, new Vector2(xx, yy + spacing * 10), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                    }
                    else
                    {
                        Display.DrawText("Up", mainFont, new Vector2(xx, yy + spacing * 1), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(upButton.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 1), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Down", mainFont, new Vector2(xx, yy + spacing * 2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(downButton.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 2), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Left", mainFont, new Vector2(xx, yy + spacing * 3), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(leftButton.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 3), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Right", mainFont, new Vector2(xx, yy + spacing * 4), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(rightButton.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 4), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Attack", mainFont, new Vector2(xx, yy + spacing * 5), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(attackButton.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 5), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Jump", mainFont, new Vector2(xx, yy + spacing * 6), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(jumpButton.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 6), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Pause", mainFont, new Vector2(xx, yy + spacing * 7), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText(pauseButton.ToString(), mainFont, new Vector2(xx + 210, yy + spacing * 7), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Set All", mainFont, new Vector2(xx, yy + spacing * 8), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Default", mainFont, new Vector2(xx, yy + spacing * 9), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        Display.DrawText("Back", mainFont, new Vector2(xx, yy + spacing * 10), tinyDX, eHorzTextAlign.Left, eVertTextAlign.Middle, Vector2.One * .5f);
                        // The axis notice appears only in gamepad mode, centred at x 640 and y 250
                        // + 30 × 11.5 = 595, which is below the panel's bottom edge at 560.
                        if (axisTime > 0) //Timer for Axis/Analog Input needed
                        {
                            Display.DrawText("Axis/Analog Input OK", mainFont, new Vector2(640, yy + spacing * 11.5f), tinyDX, eHorzTextAlign.Center, eVertTextAlign.Middle, Vector2.One * .5f);
                        }
                    }
                }
            }
            #endregion

            // Closes the overlay pass opened at the top of Draw. Every Display call above must
            // come before this line.
            Display.EndDrawing();
            base.Draw(gameTime);
        }
    }
}
