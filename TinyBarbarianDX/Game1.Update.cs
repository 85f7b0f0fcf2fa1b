/*
 * Turns each frame's keyboard and gamepad state into pairs of flags: one says an input is down
 * now, and a matching "Held" flag says it was already down last frame, so a fresh press is X &&
 * !XHeld. After reading input, Update handles the global shortcuts and the logo screen. It then
 * drives the pause, options and control-remapping menus, which share menuItem, menuAlpha and the
 * hold-repeat timer. Last, it passes the frame to Core. ResumeSounds undoes what pausing stops,
 * and both the pause toggle and the menu's resume entry call it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Quail2D;
using GamePad = XNAToMonoGameSupport.GamePad;
using MediaPlayer = XNAToMonoGameSupport.MediaPlayer;
using MasterVolume = XNAToMonoGameSupport.MasterVolume;

namespace TinyBarbarianDX {
    public partial class Game1 : Microsoft.Xna.Framework.Game {
        /// <summary>
        /// Stays true while Alt+Enter is held, so one press toggles full screen only once instead
        /// of on every frame.
        /// </summary>
        private bool altEnterHeld;
        /// <summary>
        /// The order of steps matters: the Held flags are worked out from last frame's pressed
        /// flags before those are refreshed, and the menus read both before Core.Update runs.
        /// </summary>
        protected override void Update(GameTime gameTime) {
            // Refreshed before any GetState call below, so every pad read in this frame sees the
            // same state.
            GamePad.Update();
            float elapsedTime = Core.TimeElapsed;
            // Counts down in seconds and may end a little below zero, because it stops only once
            // it is no longer above zero.
            if (warpTime > 0f){warpTime -= elapsedTime;}
 
            // Exit only requests shutdown, so the rest of this frame's update still runs.
            if (quitToOs){Exit();}
            // The timer runs from 0 to 0.25 s. After that, if the config asks for full screen, the
            // window toggles once and the timer is set to -1, which keeps both branches from ever
            // running again.
            if (startUpTimer < 0.25f & startUpTimer > -0.5f){startUpTimer += elapsedTime;}
            else if (Core.FullScreen & Display.IsFullScreen == false & startUpTimer > -0.5f){Display.ToggleFullScreen();startUpTimer = -1f;}
 
            #region Update Controls
            // Runs before any GetState(myInput) read below.
            UpdateMyInput();

            // These blocks run before the flags are refreshed below. A Held flag is set only when
            // the input was down last frame and is still down, so the first frame of a press shows
            // down but not held.
            if(menuUp){
                if(Keyboard.GetState().IsKeyDown(Keys.Up) | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadUp) | GamePad.GetState(myInput).ThumbSticks.Left.Y>=0.3f | up){menuUpHeld = true;}
            }
            if(menuDown){
                if(Keyboard.GetState().IsKeyDown(Keys.Down) | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadDown) | GamePad.GetState(myInput).ThumbSticks.Left.Y<=-0.3f | down){menuDownHeld = true;}
            }
            if(menuLeft){
                if(Keyboard.GetState().IsKeyDown(Keys.Left) | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadLeft) | GamePad.GetState(myInput).ThumbSticks.Left.X<=-0.3f | left){menuLeftHeld = true;}
            }
            if(menuRight){
                if(Keyboard.GetState().IsKeyDown(Keys.Right) | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadRight) | GamePad.GetState(myInput).ThumbSticks.Left.X>=0.3f | right){menuRightHeld = true;}
            }
            if(menuPick){
                // Enter counts only without Alt, so the Alt+Enter full-screen shortcut is never
                // taken as a menu pick.
                if(Keyboard.GetState().IsKeyDown(Keys.X) | Keyboard.GetState().IsKeyDown(Keys.Z) | (Keyboard.GetState().IsKeyDown(Keys.Enter) & Keyboard.GetState().IsKeyDown(Keys.LeftAlt)==false & Keyboard.GetState().IsKeyDown(Keys.RightAlt)==false) | attack | jump){menuPickHeld = true;}
            }
            if(pause){
                if(Keyboard.GetState().IsKeyDown(Keys.Escape) | GamePad.GetState(myInput).IsButtonDown(pauseButton) | Keyboard.GetState().IsKeyDown(pauseKey)){pauseHeld = true;}
            }

            // Stick deflection past 0.3 on either axis, on two frames in a row, marks the stick as
            // held. The remap menu uses this to tell a new push from a continuing one.
            if (axisPressed){
                if(GamePad.GetState(myInput).ThumbSticks.Left.X>=0.3f | GamePad.GetState(myInput).ThumbSticks.Left.X<=-0.3f | GamePad.GetState(myInput).ThumbSticks.Left.Y>=0.3f | GamePad.GetState(myInput).ThumbSticks.Left.Y<=-0.3f){axisHeld=true;}
            }
            // The bound key needs up from last frame, but the bound pad button or a stick past 0.5
            // sets upHeld by itself. The same shape holds for down, left and right, with 0.3 as
            // the horizontal threshold.
            if ((up & Keyboard.GetState().IsKeyDown(upKey)) | GamePad.GetState(myInput).IsButtonDown(upButton) | GamePad.GetState(myInput).ThumbSticks.Left.Y>=0.5f){upHeld=true;}
            if ((down & Keyboard.GetState().IsKeyDown(downKey)) | GamePad.GetState(myInput).IsButtonDown(downButton) | GamePad.GetState(myInput).ThumbSticks.Left.Y<=-0.5f){downHeld=true;}
            if ((left & Keyboard.GetState().IsKeyDown(leftKey)) | GamePad.GetState(myInput).IsButtonDown(leftButton) | GamePad.GetState(myInput).ThumbSticks.Left.X<=-0.3f){leftHeld=true;}
            if ((right & Keyboard.GetState().IsKeyDown(rightKey)) | GamePad.GetState(myInput).IsButtonDown(rightButton) | GamePad.GetState(myInput).ThumbSticks.Left.X>=0.3f){rightHeld=true;}
            if (attack){
                if(Keyboard.GetState().IsKeyDown(attackKey) | GamePad.GetState(myInput).IsButtonDown(attackButton)){attackHeld=true;}
            }
            if (jump){
                if(Keyboard.GetState().IsKeyDown(jumpKey) | GamePad.GetState(myInput).IsButtonDown(jumpButton)){jumpHeld=true;}
            }



            // Each game action is down if its bound key, its bound button, the stick or the D-pad
            // is down. Releasing the input clears both the pressed flag and its Held flag.
            if(Keyboard.GetState().IsKeyDown(upKey) | GamePad.GetState(myInput).IsButtonDown(upButton) | GamePad.GetState(myInput).ThumbSticks.Left.Y > 0.5f | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadUp)){up = true;}
            else{up = false; upHeld = false;}
            if(Keyboard.GetState().IsKeyDown(downKey) | GamePad.GetState(myInput).IsButtonDown(downButton) | GamePad.GetState(myInput).ThumbSticks.Left.Y < -0.5f | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadDown)){down = true;}
            else{down = false; downHeld = false;}
            if(Keyboard.GetState().IsKeyDown(leftKey) | GamePad.GetState(myInput).IsButtonDown(leftButton) | GamePad.GetState(myInput).ThumbSticks.Left.X < -0.3f | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadLeft)){left = true;}
            else{left = false; leftHeld = false;}
            if(Keyboard.GetState().IsKeyDown(rightKey) | GamePad.GetState(myInput).IsButtonDown(rightButton) | GamePad.GetState(myInput).ThumbSticks.Left.X > 0.3f | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadRight)){right = true;}
            else{right = false; rightHeld = false;}
            if(Keyboard.GetState().IsKeyDown(jumpKey) | GamePad.GetState(myInput).IsButtonDown(jumpButton)){jump = true;}
            else{jump = false; jumpHeld = false;}
            if(Keyboard.GetState().IsKeyDown(attackKey) | GamePad.GetState(myInput).IsButtonDown(attackButton)){attack = true;}
            else{attack = false; attackHeld = false;}
            // Menu up and down take the arrow keys, not the bound keys, plus the bound pad
            // buttons. Menu left and right below also accept the bound left and right keys.
            if(Keyboard.GetState().IsKeyDown(Keys.Up) | GamePad.GetState(myInput).IsButtonDown(upButton) | GamePad.GetState(myInput).ThumbSticks.Left.Y >= 0.5f | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadUp)){menuUp = true;}
            else{menuUp = false; menuUpHeld = false;}
            if(Keyboard.GetState().IsKeyDown(Keys.Down) | GamePad.GetState(myInput).IsButtonDown(downButton) | GamePad.GetState(myInput).ThumbSticks.Left.Y <=-0.5f | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadDown)){menuDown = true;}
            else{menuDown = false; menuDownHeld = false;}
            if(Keyboard.GetState().IsKeyDown(Keys.Left) | Keyboard.GetState().IsKeyDown(leftKey) | GamePad.GetState(myInput).IsButtonDown(leftButton) | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadLeft) | GamePad.GetState(myInput).ThumbSticks.Left.X <=-0.3f){menuLeft = true;}
            else{menuLeft = false; menuLeftHeld = false;}
            if(Keyboard.GetState().IsKeyDown(Keys.Right) | Keyboard.GetState().IsKeyDown(rightKey) | GamePad.GetState(myInput).IsButtonDown(rightButton) | GamePad.GetState(myInput).IsButtonDown(Buttons.DPadRight) | GamePad.GetState(myInput).ThumbSticks.Left.X >= 0.3f){menuRight = true;}
            else{menuRight = false; menuRightHeld = false;}
            if(GamePad.GetState(myInput).ThumbSticks.Left.X>=.3f | GamePad.GetState(myInput).ThumbSticks.Left.X<=-.3f | GamePad.GetState(myInput).ThumbSticks.Left.Y>=.3f | GamePad.GetState(myInput).ThumbSticks.Left.Y<=-.3f){axisPressed=true;}
            else{axisPressed=false; axisHeld=false;}
            // Escape always pauses, on top of whatever key and button are bound to pause.
            if(Keyboard.GetState().IsKeyDown(Keys.Escape) | GamePad.GetState(myInput).IsButtonDown(pauseButton) | Keyboard.GetState().IsKeyDown(pauseKey)){pause = true;}
            else{pause = false; pauseHeld = false;}
            // Besides Enter without Alt, attack or jump act as a pick only while the title menu,
            // the pause menu or the logo menu is up.
            if((Keyboard.GetState().IsKeyDown(Keys.Enter)==true & Keyboard.GetState().IsKeyDown(Keys.LeftAlt)==false & Keyboard.GetState().IsKeyDown(Keys.RightAlt)==false) | ((destroyerRulesCollection.GameObjectsList[0].menu==true|pauseMenu==true|logoMenu==true)&(attack == true | jump == true))){menuPick = true;}
            else{menuPick = false; menuPickHeld = false;}
            #endregion

            // Losing focus drops out of full screen.
            if(!(IsActive)){if(Display.IsFullScreen){Display.ToggleFullScreen();}}

 
            #region Quick Keys
            // The altEnterHeld latch makes the toggle fire once per press and re-arm only after
            // Alt or Enter is released.
            if ((Keyboard.GetState().IsKeyDown(Keys.LeftAlt)||Keyboard.GetState().IsKeyDown(Keys.RightAlt)) && Keyboard.GetState().IsKeyDown(Keys.Enter)){if(altEnterHeld == false){Display.ToggleFullScreen(); altEnterHeld = true;}}
            else {altEnterHeld = false;}
            // The steps can all advance in one frame. With Tab, PageDown and Home all down
            // together, the steps go 0 → 1 → 2 and cheats is set on that same frame.
            if (cheatSteps == 0){if (Keyboard.GetState().IsKeyDown(Keys.Tab)){cheatSteps += 1;}}
            if (cheatSteps == 1){if (Keyboard.GetState().IsKeyDown(Keys.PageDown)){cheatSteps += 1;}}
            if (cheatSteps == 2){if (Keyboard.GetState().IsKeyDown(Keys.Home)){cheats = true; cheatTimer = 2f;}}
            // Until cheats is on, letting go of Tab resets the sequence, so Tab has to stay down
            // through every step.
            if (cheats == false){if (Keyboard.GetState().IsKeyDown(Keys.Tab)==false){cheatSteps = 0;}}


            // Left Alt, Left Shift and Delete together set resetAll and a 6-second resetAllTimer
            // on every frame the keys stay down.
            if (Keyboard.GetState().IsKeyDown(Keys.LeftAlt) && Keyboard.GetState().IsKeyDown(Keys.LeftShift) && Keyboard.GetState().IsKeyDown(Keys.Delete)){resetAll = true; resetAllTimer = 6f;}

            // triggerHeld latches F11 so each press flips the FPS display only once.
            if (Keyboard.GetState().IsKeyDown(Keys.F11) && triggerHeld == false){fpsDisplay = !fpsDisplay; triggerHeld = true;}
            if (Keyboard.GetState().IsKeyDown(Keys.F11)==false){triggerHeld = false;}

            // canRestart adds a restart entry to the pause menu. It needs a nonzero room, a level
            // other than snakeScene, and no full-screen fade in progress.
            if (roomNumber!=0 && currentLevelName != "snakeScene" && fullScreenAlpha == 0f){canRestart = true;}
            else {canRestart = false;}
            #endregion

            // Before the logo is done, Enter without Alt or a fresh attack press ends it, unless a
            // menu pick is still held or the logo's options menu is open. A fresh pause press
            // opens that options menu.
            if (logoScreen==true && logoDone==false){
                if (((Keyboard.GetState().IsKeyDown(Keys.Enter) & Keyboard.GetState().IsKeyDown(Keys.LeftAlt)==false & Keyboard.GetState().IsKeyDown(Keys.RightAlt)==false) | (attack==true && attackHeld==false)) && menuPickHeld==false && logoMenu==false){logoDone=true; fullScreenAlpha = 0f;}
                if (pause && pauseHeld==false && logoMenu==false){logoMenu = true; pauseHeld = true;}
            }
            else if (logoScreen==true){
                // logoAlpha drops by 300 per second down to 0. fullScreenAlpha follows
                // sin(fadeTime·π/2) with fadeTime clamped to 0..1, so it eases from 0 to 1 over
                // one second. For example, fadeTime 0.5 gives about 0.707. Once it reaches 1 the
                // Dest level loads.
                logoAlpha -= elapsedTime * 300f; if (logoAlpha <= 0){logoAlpha = 0;}
                fadeTime += elapsedTime; fullScreenAlpha = 0f + (float)Math.Sin(((MathHelper.Clamp(fadeTime * 1f,0f,1f) * (float)(Math.PI/2f)))); if (instance.fullScreenAlpha >= 1f){logoScreen=false; LoadLevel("Dest");}
            }


            #region Pause Menu
            // Pausing is allowed anywhere except on the Dest level while its menu is up after the
            // logo.
            if (logoScreen==true || currentLevelName!="Dest" || instance.destroyerRulesCollection.GameObjectsList[0].menu==false)
            {

                // Losing focus while unpaused forces the pause flag, so the toggle below can pause
                // the game.
                if (IsActive == false && Quail2D.Core.Paused == false){pause = true;}
                // A fresh pause press flips Core.Paused and the pause menu together. It is ignored
                // in the options menu, on the logo screen and on the pal_Z2 level.
                if (pause && pauseHeld == false && optionMenu == false && logoScreen==false && currentLevelName!="pal_Z2"){
                    SFX.Play(SFX.pauseSound);
                    // menuAlpha restarts at 0 only when the menu opens, so it fades in again.
                    if (pauseMenu == false){menuAlpha = 0f;}
                    Core.Paused = !Core.Paused;
                    pauseMenu = !pauseMenu;
                    menuItem = 0;
                    // Pausing stops the music and each looping sound instance that exists.
                    // Unpausing resumes them through ResumeSounds.
                    if (Core.Paused){
                        MediaPlayer.Pause();
                        if (ambient != null){ambient.Pause();}
                        if (door != null){door.Pause();}
                        if (chargeSFX != null){chargeSFX.Pause();}
                        if (laserSFX != null){laserSFX.Pause();}
                        if (rumbleSFX != null){rumbleSFX.Pause();}
                        if (deathBallSFX != null){deathBallSFX.Pause();}
                        if (swordSpinSFX != null){swordSpinSFX.Pause();}
                    }
                    else{ResumeSounds();}
                }
            }

            if (pauseMenu && logoScreen==false){
                if (optionMenu == false){pauseMain = true;}
                // The stored volumes follow the master volumes on every frame the pause menu is
                // open.
                if (storedSFXVolume != MasterVolume.MasterSoundEffectVolume){storedSFXVolume = MasterVolume.MasterSoundEffectVolume;}
                if (storedSongVolume != MasterVolume.MasterSongVolume){storedSongVolume = MasterVolume.MasterSongVolume;}

                // While up or down is held, the timer climbs and resets to 0 at 0.2 s. Navigation
                // treats timer == 0 as a repeat moment, so a held direction steps the menu about
                // five times a second.
                if (menuUpHeld || menuDownHeld){menuHoldButtonTimer += elapsedTime;}
                else {menuHoldButtonTimer = 0f;}
                if (menuHoldButtonTimer >= 0.2f){menuHoldButtonTimer = 0f;}

                // menuAlpha climbs by 1000 per second and is capped at 255, a fade of about a
                // quarter second. Input is ignored until the fade ends.
                if (menuAlpha < 255){menuAlpha += 1000*elapsedTime;if (menuAlpha >= 255){menuAlpha = 255;}}
                else if (pauseMain)
                {
                    if (instance.menuDown && (instance.menuDownHeld == false || menuHoldButtonTimer == 0f)) {menuItem += 1; SFX.Play(SFX.menuSound);}
                    else if (instance.menuUp) {if (instance.menuUpHeld == false || menuHoldButtonTimer == 0f){menuItem -= 1; SFX.Play(SFX.menuSound);}}
                    // The selection wraps: down from the last entry goes to 0, and up from 0 goes
                    // to maxMenu - 1. With canRestart there are 5 entries, so up from 0 lands on
                    // 4.
                    int maxMenu = 4; if (canRestart){maxMenu = 5;}
                    if (menuItem >= maxMenu){menuItem = 0;}
                    if (menuItem < 0){menuItem = maxMenu - 1;}


                    // Without canRestart the entries are 0 resume, 1 options, 2 title, 3 exit.
                    // With canRestart they are 0 resume, 1 options, 2 restart, 3 title, 4 exit.
                    if (instance.menuPick && instance.menuPickHeld == false){
                        pauseMain = false;
                        // Setting jumpHeld and attackHeld means the button that picked Resume does
                        // not also jump or attack in the game.
                        if (menuItem == 0){pauseMenu = false; ResumeSounds(); Core.Paused = false; jumpHeld = true; attackHeld = true; menuPick = false;}
                        // Options resets menuItem to 0. None of the later checks in this block
                        // match 0, so no other entry fires on the same frame.
                        if (menuItem == 1){pauseMain = false; optionMenu = true; menuAlpha = 0f; menuItem = 0;}
                        // Going to the title hides the score display, clears the treeOfWoe, xanadu
                        // and hall flags, and sets skipToTitle before loading Dest.
                        if (canRestart){if (menuItem == 3){ScoreDisplay(false, false, false, false); pauseMenu = false; Core.Paused = false; skipToTitle = true; treeOfWoe = false; xanadu=false; hall = false; LoadLevel("Dest");}}
                        else {if (menuItem == 2){ScoreDisplay(false, false, false, false); pauseMenu = false; Core.Paused = false; skipToTitle = true; treeOfWoe = false; xanadu=false; hall = false; LoadLevel("Dest");}}
                        if (canRestart){if (menuItem == 4){Exit();}}
                        else {if (menuItem == 3){Exit();}}
                        // Restart resumes only the music, not the other sounds, and sets the
                        // player's hp to 0.
                        if (canRestart){if (menuItem == 2){pauseMenu = false; MediaPlayer.Resume(); Core.Paused = false; jumpHeld = true; attackHeld = true; tinyBCollection.GameObjectsList[0].hp = 0; menuPick = false;}}
                        else {if (menuItem == 5){pauseMenu = false; MediaPlayer.Resume(); Core.Paused = false; jumpHeld = true; attackHeld = true; tinyBCollection.GameObjectsList[0].hp = 0; menuPick = false;}}
                    }
                }
            }

            // The same six-entry options menu serves three owners: the pause menu, the logo
            // screen's menu, and the title menu's object at GameObjectsList[0]. Navigation uses
            // the same fade and hold-repeat rules as the pause menu.
            if ((pauseMenu && optionMenu) || logoMenu || (destroyerRulesCollection.GameObjectsList[0].menu == true && destroyerRulesCollection.GameObjectsList[0].optionMenu == true) )
            {
                if (menuUpHeld || menuDownHeld){menuHoldButtonTimer += elapsedTime;}
                else {menuHoldButtonTimer = 0f;}
                if (menuHoldButtonTimer >= 0.2f){menuHoldButtonTimer = 0f;}

                if (menuAlpha < 255){menuAlpha += 1000*elapsedTime;if (menuAlpha >= 255){menuAlpha = 255;}}
                else if (controlMenu == false)
                {
                    if (instance.menuDown && (instance.menuDownHeld == false || menuHoldButtonTimer == 0f)) {menuItem += 1; SFX.Play(SFX.menuSound);}
                    else if (instance.menuUp) {if (instance.menuUpHeld == false || menuHoldButtonTimer == 0f){menuItem -= 1; SFX.Play(SFX.menuSound);}}
                    // The entries are 0 controls, 1 full screen, 2 music volume, 3 sound volume, 4
                    // vsync and 5 save and back.
                    int maxMenu = 6;
                    if (menuItem >= maxMenu){menuItem = 0;}
                    if (menuItem < 0){menuItem = maxMenu - 1;}

                    // A fresh pause press backs out to whichever owner is active. The pause menu
                    // returns with Options (1) selected and the title menu with its item 2. The
                    // logo menu closes and marks the inputs held, so the same press does nothing
                    // more.
                    if (pause == true && pauseHeld == false){
                        SFX.Play(SFX.menuPick);
                        if (pauseMenu){optionMenu = false; pauseMain = true; menuAlpha = 0f; menuItem = 1;}
                        if (destroyerRulesCollection.GameObjectsList[0].menu){destroyerRulesCollection.GameObjectsList[0].optionMenu = false; destroyerRulesCollection.GameObjectsList[0].mainMenu = true; destroyerRulesCollection.GameObjectsList[0].menuAlpha = 0f; destroyerRulesCollection.GameObjectsList[0].menuItem = 2;}
                        if (logoMenu){logoMenu = false; jumpHeld = true; attackHeld = true; menuPickHeld = true; pauseHeld = true;}
                    }

                    // Left and right step the volume by 0.05 per fresh press. For music, the menu
                    // sound plays at the new song volume as a preview.
                    if (menuLeft && menuLeftHeld == false)
                    {
                        if (menuItem == 2){MasterVolume.MasterSongVolume -= .05f; SFX.PlayVolume(SFX.menuSound, MasterVolume.MasterSongVolume);}
                        if (menuItem == 3){MasterVolume.MasterSoundEffectVolume -= .05f; SFX.Play(SFX.menuSound);}
                    }
                    if (menuRight && menuRightHeld == false)
                    {
                        if (menuItem == 2){MasterVolume.MasterSongVolume += .05f; SFX.PlayVolume(SFX.menuSound, MasterVolume.MasterSongVolume);}
                        if (menuItem == 3){MasterVolume.MasterSoundEffectVolume += .05f; SFX.Play(SFX.menuSound);}
                    }


                    if (menuPick && menuPickHeld == false)
                    {
                        if (menuItem !=2 && menuItem != 3){SFX.Play(SFX.menuPick);}
                        if (menuItem == 0){controlMenu = true; menuAlpha = 0f; menuItem = 0;}
                        if (menuItem == 1){Display.ToggleFullScreen();}
                        // Picking a volume entry steps it up by 0.05 and wraps to 0 once it is at
                        // 1 or above. For example, 0.5 becomes 0.55 and 1 becomes 0.
                        if (menuItem == 2){if (MasterVolume.MasterSongVolume >= 1){MasterVolume.MasterSongVolume = 0;}else{MasterVolume.MasterSongVolume+=.05f;} SFX.PlayVolume(SFX.menuSound, MasterVolume.MasterSongVolume);}
                        if (menuItem == 3){if (MasterVolume.MasterSoundEffectVolume >= 1){MasterVolume.MasterSoundEffectVolume = 0;}else{MasterVolume.MasterSoundEffectVolume+=.05f;} SFX.Play(SFX.menuSound);}
                        if (menuItem == 4){Display.ToggleVSync();}
                        // Saving returns to the owner just as the back press does. The logo case
                        // here leaves pauseHeld unchanged.
                        if (menuItem == 5){saveConfig(); if (pauseMenu){optionMenu = false; pauseMain = true; menuAlpha = 0f; menuItem = 1;}
                                       if (logoMenu){logoMenu = false; jumpHeld = true; attackHeld = true; menuPickHeld = true;}
                                       if (destroyerRulesCollection.GameObjectsList[0].menu){destroyerRulesCollection.GameObjectsList[0].optionMenu = false; destroyerRulesCollection.GameObjectsList[0].mainMenu = true; destroyerRulesCollection.GameObjectsList[0].menuAlpha = 0f; destroyerRulesCollection.GameObjectsList[0].menuItem = 2;}
                        }
                    }
                }
                else if (controlMenu)
                {
                    // Menu movement is frozen while a key is being bound.
                    if (instance.menuDown && (instance.menuDownHeld == false || menuHoldButtonTimer == 0f) && keySetMode == false && keySetModeAll == false) {menuItem += 1; SFX.Play(SFX.menuSound);}
                    else if (instance.menuUp) {if (instance.menuUpHeld == false || menuHoldButtonTimer == 0f){if (keySetMode == false && keySetModeAll == false){menuItem -= 1; SFX.Play(SFX.menuSound);}}}

                    // The entries are 0 keyboard/pad switch, 1–7 bind up, down, left, right,
                    // attack, jump and pause, 8 bind all, 9 defaults and 10 save and back.
                    int maxMenu = 11;
                    if (usePad){maxMenu = 11;}
                    if (menuItem >= maxMenu){menuItem = 0;}
                    if (menuItem < 0){menuItem = maxMenu - 1;}

                    // Backing out to the options menu with pause works here only when the pause
                    // menu owns it.
                    if (pause == true && pauseHeld == false && pauseMenu == true){controlMenu = false; optionMenu = true; menuAlpha = 0f; menuItem = 0;}

                    #region keySet
                    if (keySetMode == true)
                    {

                        #region Keyboard
                            // Binding waits until the confirm press and the key bound last are
                            // both released. A pause press cancels the binding before any key is
                            // read.
                            if (usePad == false){
                            if (menuPickHeld == false && Keyboard.GetState().IsKeyDown(lastKeySet) == false){
                            if (pause == true){keySetMode = false; keySetModeAll = false;}
                            Keys[] pressedKeys = Keyboard.GetState().GetPressedKeys();
							if (pressedKeys.Length > 0 && keySetMode == true){
							SFX.Play(SFX.menuPick);
							// The first key GetPressedKeys reports becomes the binding. Marking
							// pick, up and down as held stops that same key from also acting on
							// the menu.
							lastKeySet = pressedKeys[0];
							menuPickHeld = true;
							menuUpHeld = true;
							menuDownHeld = true;
							if (keySetModeAll == false){keySetMode = false;}
							if (menuItem == 1){upKey = pressedKeys[0];}
							if (menuItem == 2){downKey = pressedKeys[0];}
							if (menuItem == 3){leftKey = pressedKeys[0];}
							if (menuItem == 4){rightKey = pressedKeys[0];}
							if (menuItem == 5){attackKey = pressedKeys[0];}
							if (menuItem == 6){jumpKey = pressedKeys[0];}
							if (menuItem == 7){pauseKey = pressedKeys[0];  pauseHeld= true;}
							// In bind-all mode the selection moves to the next action. After pause
							// (7) it would reach 8, so it jumps to 10 and binding ends.
							if (keySetModeAll == true){menuItem += 1; if (menuItem == 8){menuItem = 10; keySetMode = false; keySetModeAll = false;}}
							}}}
						#endregion


						#region Gamepad
						else if (menuPickHeld == false && Keyboard.GetState().IsKeyDown(lastKeySet) == false)
                        {
                        // The button bound last must be released first. BigButton stands for
                        // "none", both from GetPadInput and as the starting value.
                        if (GamePad.GetState(myInput).IsButtonDown(lastButtonSet) == false)
                        {
                        // Only a pause that doesn't come from the pad's pause button cancels, so
                        // pressing the pad's pause button can still be bound.
                        if (pause == true && GamePad.GetState(myInput).IsButtonDown(pauseButton) == false){keySetMode = false; keySetModeAll = false;}
                        Buttons buttonPressed = GetPadInput(myInput);
						if (buttonPressed != Buttons.BigButton && keySetMode == true){
							SFX.Play(SFX.menuPick);
							lastButtonSet = buttonPressed;
							menuPickHeld = true;
							menuUpHeld = true;
							menuDownHeld = true;
							if (keySetModeAll == false){keySetMode = false;}
							if (menuItem == 1){upButton = buttonPressed;}
							if (menuItem == 2){downButton = buttonPressed;}
							if (menuItem == 3){leftButton = buttonPressed;}
							if (menuItem == 4){rightButton = buttonPressed;}
							if (menuItem == 5){attackButton = buttonPressed;}
							if (menuItem == 6){jumpButton = buttonPressed;}
							if (menuItem == 7){pauseButton = buttonPressed;  pauseHeld= true;}
							if (keySetModeAll == true){menuItem += 1; if (menuItem == 8){menuItem = 10; keySetMode = false; keySetModeAll = false;}}
						}
						else if (axisPressed==true && axisHeld == false)
						{
							SFX.Play(SFX.menuPick);
							menuPickHeld = true;
							menuUpHeld = true;
							menuDownHeld = true;
							axisTime = 2f;
							if (keySetModeAll == false){keySetMode = false;}
							if (keySetModeAll == true){menuItem += 1; if (menuItem == 8){menuItem = 10; keySetMode = false; keySetModeAll = false;}}
						}
						}}
						#endregion


						}
                    #endregion

                    // The keySet block runs before this one. Because menuPickHeld stays true until
                    // release, the press that starts binding is never bound itself.
                    if (menuPick)
                    {
                        if (menuPick && menuPickHeld == false){SFX.Play(SFX.menuPick);
                        if (menuItem == 0){usePad = !usePad;}

                        // lastKeySet starts at Enter and lastButtonSet at BigButton, so an Enter
                        // used to confirm must be let go before a key is taken.
                        if( menuItem >= 1){if(menuItem <= 7){keySetMode = true; lastKeySet = Keys.Enter; lastButtonSet = Buttons.BigButton;}}
                        // Bind-all starts at action 1. This runs after the 1–7 check, so it does
                        // not also start a single binding on this frame.
                        if (menuItem == 8){keySetModeAll = true; keySetMode = true; menuItem = 1; lastKeySet = Keys.Enter; lastButtonSet = Buttons.BigButton;}

                        if (menuItem == 9){DefaultKeys();}

                        if (menuItem == 10){saveConfig(); controlMenu = false; menuAlpha = 0f; menuItem = 0;}
                        }
                    }
                }
            }
            #endregion

            // Core is updated after all input and menu flags are set, so it sees this frame's
            // state.
            Core.Update(gameTime);
            HandlePlatform();
            base.Update(gameTime);
        }

        // What the pause stopped starts again, whether the pause key or the pause menu's Resume ends the pause.
        void ResumeSounds() {
            // On the Dest level the music is left paused, while looping sound instances that exist
            // still resume.
            if (currentLevelName != "Dest"){MediaPlayer.Resume();}
            if (ambient != null){ambient.Resume();}
            if (door != null){door.Resume();}
            if (chargeSFX != null){chargeSFX.Resume();}
            if (laserSFX != null){laserSFX.Resume();}
            if (rumbleSFX != null){rumbleSFX.Resume();}
            if (deathBallSFX != null){deathBallSFX.Resume();}
            if (swordSpinSFX != null){swordSpinSFX.Resume();}
        }
    }
}
