/*
 * Helper methods for the partial Game1 class, covering gamepad and keyboard input, level bounds,
 * keeping the player on moving platforms, turning an angle toward a target, and end-of-game
 * scoring. Saving works in two steps: GameSave snapshots progress into the woe fields before
 * calling saveGameData, and EndScores updates the woe records before calling saveScores.
 * HandlePlatform shares state with the platform collision code through the player's gotOnPlat,
 * platNum, platOffsetX and canGrabPlat fields, with platNum set to -1 when the player is not on a
 * platform.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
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
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// The woe* snapshot fields are filled only in Tree of Woe mode; in that mode they are
        /// copied before saveGameData runs, so that call sees the new values. The save itself
        /// happens in both modes.
        /// </summary>
        public void GameSave(int savePoint)
        {
            if (treeOfWoe)
            {
                woeSavePoint = savePoint;
                woeSaveTime = myGameTime;
                woeSaveDiamonds = diamonds;
                woeSaveDeaths = deaths;
                woeSaveTotalDiamonds = totalDiamonds;
            }

            this.saveGameData();
            saveTimer = 3;
        }

        void UpdateMyInput()
        {
			// The button set is built once, on the first call, and then reused, so this enum scan
			// does not run every frame.
			if (ButtonsEnumValues == null)
			{
				ButtonsEnumValues = new HashSet<Buttons>((Buttons[])Enum.GetValues(typeof(Buttons)));
				// Thumbstick directions and triggers come from analog input, so they are removed
				// here; otherwise a drifting stick or a lightly pressed trigger could claim the
				// active controller.
				ButtonsEnumValues.ExceptWith(new Buttons[] { Buttons.LeftThumbstickDown, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight, Buttons.LeftThumbstickUp, Buttons.RightThumbstickDown, Buttons.RightThumbstickLeft, Buttons.RightThumbstickRight, Buttons.RightThumbstickUp, Buttons.LeftTrigger, Buttons.RightTrigger });
			}
			PlayerIndex? myNewInput = null; // next input value
			// Every listed player index is checked and later indices overwrite earlier ones. If
			// pads One and Three both have a button down, myNewInput ends as Three.
			foreach (PlayerIndex i in PlayerIndexEnumValues)
			{
				var padState = XNAToMonoGameSupport.GamePad.GetState(i);
				foreach(Buttons butt in ButtonsEnumValues)
				{
					if (padState.IsButtonDown(butt))
					{
						myNewInput = i;
					}
				}
			}
			// If no pad has a button down, myInput keeps its previous value instead of being
			// cleared.
			if (myNewInput != null)
			{
				myInput = (PlayerIndex)myNewInput;
			}
        }

        Buttons GetPadInput(PlayerIndex myIndex)
        {
            // BigButton means no button was found, because it is never tested below.
            Buttons myResult = Buttons.BigButton;
            // Each test overwrites the result, so when several buttons are held the one tested
            // last wins. Start has the highest priority and DPadUp the lowest. For example,
            // holding A and Start returns Start.
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.DPadUp))
            {
                myResult = Buttons.DPadUp;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.DPadDown))
            {
                myResult = Buttons.DPadDown;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.DPadLeft))
            {
                myResult = Buttons.DPadLeft;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.DPadRight))
            {
                myResult = Buttons.DPadRight;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.A))
            {
                myResult = Buttons.A;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.B))
            {
                myResult = Buttons.B;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.Y))
            {
                myResult = Buttons.Y;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.X))
            {
                myResult = Buttons.X;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.LeftShoulder))
            {
                myResult = Buttons.LeftShoulder;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.LeftTrigger))
            {
                myResult = Buttons.LeftTrigger;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.RightTrigger))
            {
                myResult = Buttons.RightTrigger;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.RightShoulder))
            {
                myResult = Buttons.RightShoulder;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.LeftStick))
            {
                myResult = Buttons.LeftStick;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.RightStick))
            {
                myResult = Buttons.RightStick;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.Back))
            {
                myResult = Buttons.Back;
            }
            if (XNAToMonoGameSupport.GamePad.GetState(myIndex).IsButtonDown(Buttons.Start))
            {
                myResult = Buttons.Start;
            }
            return myResult;
        }

        /// <summary>
        /// Restores the built-in bindings for the seven keyboard keys and seven gamepad buttons.
        /// The keyboard and pad bindings are reset together.
        /// </summary>
        void DefaultKeys()
        {
            leftKey = Keys.Left;
            rightKey = Keys.Right;
            upKey = Keys.Up;
            downKey = Keys.Down;
            attackKey = Keys.X;
            jumpKey = Keys.Z;
            pauseKey = Keys.Escape;
            jumpButton = Buttons.A;
            attackButton = Buttons.X;
            pauseButton = Buttons.Start;
            upButton = Buttons.DPadUp;
            downButton = Buttons.DPadDown;
            leftButton = Buttons.DPadLeft;
            rightButton = Buttons.DPadRight;
        }

        /// <summary>
        /// determines if a location is out of the level bounds
        /// </summary>
        /// <returns>true if the loc is within the level</returns>
        public bool OutOfLevel(Vector2 myLoc)
        {
            // The result starts as inside and any failed edge test turns it false. The edges
            // themselves count as inside.
            bool result = true;
            if (myLoc.X < 0)
            {
                result = false;
            }
            // The level width in pixels is the tile count of layer 1 times 16 times scale. For
            // example, 100 tiles at scale 2 gives 3200, so X = 3200 is inside and X = 3200.5 is
            // outside.
            if (myLoc.X > Game1.instance.myLevel.Layers[1].TileMap.Width * 16 * scale)
            {
                result = false;
            }
            if (myLoc.Y > Game1.instance.myLevel.Layers[1].TileMap.Height * 16 * scale)
            {
                result = false;
            }
            if (myLoc.Y < 0)
            {
                result = false;
            }
            return result;
        }

        void HandlePlatform()
        {
            // The player is always element 0 of tinyBCollection.
            oTinyB myTinyB = tinyBCollection.GameObjectsList[0];

            //test if we got on plat this frame
            if (myTinyB.gotOnPlat)
            {
                // This branch runs on the frame the player lands on a platform. It places the
                // player at the platform's position plus the stored horizontal offset.
                oPlatform myPlat = platCollection.GameObjectsList[myTinyB.platNum];

                Vector2 platLoc = new Vector2(myPlat.Location.X + myTinyB.platOffsetX, myPlat.Location.Y);
                //if we're not hitting anything
                if (!myTinyB.Layer.AreOverlappedTilesSolid
                    (platLoc.X + myTinyB.CollisionBox.X1, platLoc.Y + myTinyB.CollisionBox.Y1,
                     platLoc.X + myTinyB.CollisionBox.X2, platLoc.Y + myTinyB.CollisionBox.Y2, false))
                {
                    tinyBCollection.GameObjectsList[0].Location = platLoc;
                }
                else
                {
                    //find a new position on the plat we're not hitting a wall
                    float startPos = myTinyB.platOffsetX;
                    bool foundClearSpot = false;
                    // The search tries offsets startPos+i and then startPos-i for i from 0 to 4,
                    // so it moves at most 4 units either way. When i is 0, the same spot is tested
                    // twice.
                    float add = 5;
                    for (int i = 0; i < add; i++)
                    {
                        myTinyB.platOffsetX = startPos + i;
                        platLoc = new Vector2(myPlat.Location.X + myTinyB.platOffsetX, myPlat.Location.Y);
                        if (!myTinyB.Layer.AreOverlappedTilesSolid
                            (platLoc.X + myTinyB.CollisionBox.X1, platLoc.Y + myTinyB.CollisionBox.Y1,
                             platLoc.X + myTinyB.CollisionBox.X2, platLoc.Y + myTinyB.CollisionBox.Y2, false))
                        {
                            foundClearSpot = true;
                            break;
                        }
                        myTinyB.platOffsetX = startPos - i;
                        platLoc = new Vector2(myPlat.Location.X + myTinyB.platOffsetX, myPlat.Location.Y);
                        if (!myTinyB.Layer.AreOverlappedTilesSolid
                            (platLoc.X + myTinyB.CollisionBox.X1, platLoc.Y + myTinyB.CollisionBox.Y1,
                             platLoc.X + myTinyB.CollisionBox.X2, platLoc.Y + myTinyB.CollisionBox.Y2, false))
                        {
                            foundClearSpot = true;
                            break;
                        }
                    }

                    if (foundClearSpot)
                    {
                        // The adjusted platOffsetX is written back to the list entry.
                        tinyBCollection.GameObjectsList[0] = myTinyB;
                    }
                    else
                    {
                        // If no clear spot is found within the search range, the player is
                        // detached from the platform.
                        tinyBCollection.GameObjectsList[0].platNum = -1;
                    }
                }

                // gotOnPlat is cleared in every case, so this landing branch runs only once for
                // each landing.
                tinyBCollection.GameObjectsList[0].gotOnPlat = false;
            }
            else
            {
                if (myTinyB.platNum != -1)
                {
                    oPlatform myPlat = platCollection.GameObjectsList[myTinyB.platNum];
                    // The offset is recalculated every frame from the current positions, so a
                    // landing on a later frame starts from where the player last stood.
                    tinyBCollection.GameObjectsList[0].platOffsetX = myTinyB.Location.X - myPlat.Location.X;

                    //test if we're still on plat
                    bool onPlat =
                        myTinyB.Location.Y >= myPlat.Location.Y - 0.01f && myTinyB.Location.Y <= myPlat.Location.Y + 0.01f &&
                        myTinyB.Location.X + myTinyB.CollisionBox.X2 >= myPlat.Location.X + myPlat.CollisionBox.X1 &&
                        myTinyB.Location.X + myTinyB.CollisionBox.X1 <= myPlat.Location.X + myPlat.CollisionBox.X2;
                    // The player counts as still on the platform if they are within 0.01 of the
                    // platform's Y and their collision box overlaps the platform's box
                    // horizontally, edges included.
                    if (!onPlat)
                    {
                        tinyBCollection.GameObjectsList[0].platNum = -1;
                    }
                    else
                    {
                        // canGrabPlat is refreshed only while the player stays on the platform.
                        tinyBCollection.GameObjectsList[0].canGrabPlat = myPlat.canGrab;
                    }
                }
            }
        }

        public float AimAngle(float myAngle, float targetAngle, float turnRate)
        {
            float result = myAngle;
            // The sign of the difference chooses the turn direction. A positive difference turns
            // by a negative amount.
            float difference = Helper.AngleDifference(targetAngle, myAngle);
            float elapsed = Core.TimeElapsed;

            if (difference != 0)
            {
                // The step scales with frame time. For example, a turnRate of 90 with 0.5 s
                // elapsed moves the angle 45 degrees.
                result = myAngle + (turnRate * (difference > 0 ? -1 : 1) * elapsed);

                // Adding 360 before the modulo wraps the angle into the range 0 to 360. For
                // example, -5 becomes 355 and 365 becomes 5.
                result = (result + 360) % 360;

                float testDifference = Helper.AngleDifference(targetAngle, result);

                //rotated too fast so snap the angle
                if ((difference > 0 && testDifference < 0) || (difference < 0 && testDifference > 0))
                {
                    result = targetAngle;
                }
            }

            return result;
        }

        public Color SetTextColor(float red, float green, float blue, float alpha)
        {
            Color result = Color.White;
            // Each component is cut to a byte, and fractional parts are dropped, so 127.9 becomes
            // 127. Callers pass values on a 0 to 255 scale.
            result.R = (byte)red;
            result.G = (byte)green;
            result.B = (byte)blue;
            result.A = (byte)alpha;

            return result;
        }

        public void EndScores()
        {
            // The death bonus loses 2000 for each death, so 3 deaths give 14000. Ten or more
            // deaths give 0.
            deathPoints = (deaths < 10) ? 20000 - 2000 * deaths : 0;

            // The time bonus is 5 points for each second under 3600. For example, 3000 seconds
            // gives 600 × 5 = 3000. At 3600 seconds or more, timePoints is left unchanged.
            if (myGameTime < 3600)
            {
                timePoints = (3600 - (int)myGameTime) * 5;
            }

            finalScore = currentScore + deathPoints + timePoints;
            // The bonus total is kept separate from finalScore so that the display can add it to
            // the score.
            finalPointsToAddToScore = deathPoints + timePoints;

            ScoreDisplay(false, true, true, false);
            drawEnd = true;

            // The Tree of Woe records are updated only in that mode. They are compared against
            // currentBestTime and currentBestScore, not against the woe fields themselves.
            if (myGameTime < currentBestTime && treeOfWoe)
            {
                bestWoeTime = myGameTime;
            }
            if (finalScore > currentBestScore && treeOfWoe)
            {
                bestWoeScore = finalScore;
            }
            if (diamonds >= totalDiamonds && treeOfWoe)
            {
                woeAllDiamondsCollected = true;
            }

            // Scores are saved only after all the records above have been updated, so the save
            // includes them.
            this.saveScores();
        }
    }
}
