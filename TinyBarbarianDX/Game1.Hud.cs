/*
 * Draws the on-screen overlay each time DrawAfter runs: logo and mask images, a heart row for
 * health, the score, a play-time clock, a best-time panel, a timed end-of-game tally and a black
 * full-screen fade. The health and score/time panels fade in and out through alpha fields that
 * persist between calls, and added points count upward gradually instead of appearing at once.
 * Numbers are drawn one digit at a time from a sprite sheet, right-aligned against the screen's
 * right edge. ScoreDisplay sets the show flags that DrawAfter reads and can snap the fades
 * instantly. GetStarLoc and AngleDifference are standalone geometry helpers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Quail2D;

namespace TinyBarbarianDX
{	///	<summary>
	///	This is the main type for your game.
	///	</summary>
	public partial class Game1 : Game 
	{	private void DrawAfter(cTransform Transform, object Item)
		{	float deltaTime = Core.TimeElapsed;

			// ContentManager caches a loaded asset, so calling Load on every frame returns the
			// same texture after the first time.
			if (logoScreen)
			{	Display.SpriteBatch.Draw(instance.Content.Load<Texture2D>("logoScreen1280"), new Vector2(0,0), Color.White);
			}
			// On this level the first xanadu object's handyTimer doubles as the mask's alpha, and
			// a timer of zero skips the mask entirely.
			if (currentLevelName == "cliff_A")
			{	if (xanaduRulesCollection.GameObjectsList[0].handyTimer != 0)
				{	Display.SpriteBatch.Draw(instance.Content.Load<Texture2D>("xanMask1230x900"), new Vector2(0,-148),
						new Color(Color.White,(int)(byte)xanaduRulesCollection.GameObjectsList[0].handyTimer));
				}
			}

			// A fade speed of 250 per second takes the hearts from 0 to 255 in about 1.02 s; the
			// clamp stops overshoot when the last frame's step is large.
			if (showHealth)
			{	if (playerHealthAlpha < 255)
				{	playerHealthAlpha += 250 * deltaTime;
					if (playerHealthAlpha > 255)
					{	playerHealthAlpha = 255;	}
				}
			}
			else
			{	if (playerHealthAlpha > 0)
				{	playerHealthAlpha -= 250 * deltaTime;
					if (playerHealthAlpha < 0)
					{	playerHealthAlpha = 0;	}
				}
			}
			// The base frame 3 is drawn in every one of the playerHpMax slots, and frame 4 is
			// drawn over it only in slots below playerHp. With scale 2 the slots sit at x = 32,
			// 52, 72 and so on, 10*scale apart.
			if (playerHealthAlpha > 0)
			{	Display.Transform = cTransform.Default.Move(0,0);
				cSprite heart = new cSprite();
				cSprite emptyHeart = new cSprite();
				emptyHeart.Init(instance.objects16x16,0,0,4);
				heart.Init(instance.objects16x16,0,0,3);
				emptyHeart.TintColor.A = (byte)playerHealthAlpha;
				heart.TintColor.A = (byte)playerHealthAlpha;

				for (int i=0; i<playerHpMax;i++)
				{	heart.SpriteTransform.Origin = new Vector2(16*scale + 10*scale*i,16*scale);
					heart.Draw();
					emptyHeart.SpriteTransform.Origin = new Vector2(16*scale + 10*scale*i,16*scale);
					if (i < playerHp)
					{	emptyHeart.Draw();	}
				}
			}
			// While cheats are on, every score counter is forced to zero each frame, so nothing
			// earned is shown or kept.
			if (cheats)
			{	currentScore = 0;
				pointsToAddToScore = 0;
				bossPoints = 0;
			}

			cSprite fontSprite = new cSprite();

			fontSprite.Init(scoreFont,0,0,0);

			// Score, time and best-time panels share one alpha, which fades in at 250 per second
			// but out at 500, twice as fast.
			if ((showScore || showTime || showTopDestroyerTime))
			{	if (scoreAlpha < 255)
				{	scoreAlpha += 250 * deltaTime;
					if (scoreAlpha > 255)
					{	scoreAlpha = 255;	}
				}
			}
			else
			{	if (scoreAlpha > 0)
				{	scoreAlpha -= 500 * deltaTime;
					if (scoreAlpha < 0)
					{	scoreAlpha = 0;	}
				}
			}

			fontSprite.TintColor.A = (byte)scoreAlpha;

			// pointsToAddToScore is the part of currentScore not yet shown. The timer builds up
			// until at least 0.05 s has passed, then releases 400 points per second of that time;
			// for example, a timer of 0.06 releases 24 points, capped at what remains.
			if (pointsToAddToScore > 0)
			{	scoreTimer += deltaTime;
			}
			if (pointsToAddToScore > 0 && scoreTimer >= 0.05f)
			{	int digitsAdded = (int)(400*scoreTimer);
				if (digitsAdded > pointsToAddToScore)
				{	digitsAdded = pointsToAddToScore;
				}
				pointsToAddToScore -= digitsAdded;
				scoreTimer = 0;
			}

			// Digits go left to right, with digitDist shrinking by one 8*scale cell each time, so
			// the last digit ends 16*scale from the right edge. For "305" at scale 2, the offsets
			// are 48, 32 and 16 left of W-32.
			if (showScore)
			{	int showPoints = currentScore - pointsToAddToScore;
				string scoreStr = showPoints.ToString();
				int scoreLen = scoreStr.Length;
				float digitDist = scoreLen * 8 * scale;

				// Dropping blue tints the digits yellow on the end screen when the run beats the
				// best score.
				if (currentScore > currentBestScore && drawEnd)
				{	fontSprite.TintColor.B = 0;
				}
				else
				{	fontSprite.TintColor.B = 255;
				}
				foreach (char number in showPoints.ToString())
				{	int digit = (int)number - '0';
					fontSprite.ForceAnimationFrame(digit);
					fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-(digitDist),15*scale);
					fontSprite.Draw();
					digitDist -= 8*scale;
				}
				// The label's right edge sits one cell left of the first digit.
				if (currentScore > currentBestScore && drawEnd)
				{	Display.DrawText("New Top Score!", mainFont, new Vector2(Core.TargetWidth-16*scale-((scoreLen+1)*8*scale),21*scale), fontSprite.TintColor,
						eHorzTextAlign.Right, eVertTextAlign.Middle, new Vector2(0.5f));
				}

				// Blue is restored so the time panel starts from an unchanged tint.
				fontSprite.TintColor.B = 255;
			}
			// The truncated seconds split into hours, minutes and seconds; for example, 3725
			// becomes 1, 2 and 5.
			if (showTime)
			{	int showSeconds = (int)myGameTime;
				int showMinutes = showSeconds/(60);
				int showHours = showSeconds/(60*60);
				string hoursStr;
				
				showSeconds = showSeconds%60;
				string secondsStr = showSeconds.ToString();
				
				showMinutes = showMinutes%60;
				string minutesStr = showMinutes.ToString();
				hoursStr = showHours.ToString();

				int scoreLen = secondsStr.Length;
				float digitDist = scoreLen * 8 * scale;

				// The clock turns yellow while a destroyer run's current time is above
				// bestDestroyerTime, or on the end screen when the run beat the best time.
				if ((bestDestroyerTime<destroyerRulesCollection.GameObjectsList[0].currentTime
					&& destroyerRulesCollection.GameObjectsList[0].destroyerOn)|| (drawEnd && currentBestTime > myGameTime))
				{	fontSprite.TintColor.B = 0;
				}
				else
				{	fontSprite.TintColor.B = 255;
				}
				foreach (char number in showSeconds.ToString())
				{	int digit = (int)number - '0';
					fontSprite.ForceAnimationFrame(digit);
					fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-(digitDist),25*scale);
					fontSprite.Draw();
					digitDist -= 8*scale;
				}
				// A one-digit seconds value gets a leading zero in the left cell, 16*scale from
				// the margin, so 5 reads as 05.
				if (scoreLen == 1)	//extra space for second digit.
				{	fontSprite.ForceAnimationFrame(0);
					fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-16*scale,25*scale);
					fontSprite.Draw();
					digitDist -= 8*scale;					
				}
				// Frame 10 is the colon, placed 22*scale from the margin between seconds and
				// minutes.
				fontSprite.ForceAnimationFrame(10);	//colon:
				fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-22*scale,25*scale);
				fontSprite.Draw();

				// Minutes are right-aligned like the seconds but shifted a further 20*scale left.
				scoreLen = minutesStr.Length;
				digitDist = scoreLen * 8*scale;
				foreach (char number in showMinutes.ToString())
				{	int digit = (int)number - '0';
					fontSprite.ForceAnimationFrame(digit);
					fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-20*scale-(digitDist),25*scale);
					fontSprite.Draw();
					digitDist -= 8*scale;
				}
				
				// Minutes get a leading zero only when an hours field will appear in front of
				// them.
				if (showHours>0)
				{	if (scoreLen == 1)	//extra space for second digit.
					{	fontSprite.ForceAnimationFrame(0);
						fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-20*scale-16*scale,25*scale);
						fontSprite.Draw();
						digitDist -= 8*scale;					
					}
				}
				
				// scoreLen now holds the length of the hours string, and the "New Best Time!"
				// position below reads this value.
				scoreLen = hoursStr.Length;
				digitDist = scoreLen * 8*scale;
				
				if (showHours>0 && scoreLen>0)
				{	fontSprite.ForceAnimationFrame(10);	//colon:
					fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-42*scale,25*scale);
					fontSprite.Draw();
					foreach (char number in showHours.ToString())
					{	int digit = (int)number - '0';
						fontSprite.ForceAnimationFrame(digit);
						fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-41*scale-(digitDist),25*scale);
						fontSprite.Draw();
						digitDist -= 8*scale;
					}
				}

				// The label is placed left of the clock using the hours length plus one cell, and
				// a further 48 unscaled pixels.
				if (myGameTime < currentBestTime && drawEnd)
				{	Display.DrawText("New Best Time!", mainFont, new Vector2(Core.TargetWidth-16*scale-20*scale-((scoreLen+1)*8*scale)-48,31*scale), fontSprite.TintColor,
						eHorzTextAlign.Right, eVertTextAlign.Middle, new Vector2(0.5f));
				}

				fontSprite.TintColor.B = 255;
			}

			// Only minutes and seconds of bestDestroyerTime are drawn, on the score's row at
			// 15*scale, always in yellow.
			if (showTopDestroyerTime)
			{	int showSeconds = (int)bestDestroyerTime;
				int showMinutes = showSeconds/(60);

				string minutesStr;
				
				showSeconds = showSeconds%60;
				string secondsStr = showSeconds.ToString();
				
				showMinutes = showMinutes%60;
				minutesStr = showMinutes.ToString();

				int scoreLen = secondsStr.Length;
				float digitDist = scoreLen * 8 * scale;

				fontSprite.TintColor.B = 0;
				foreach (char number in showSeconds.ToString())
				{	int digit = (int)number - '0';
					fontSprite.ForceAnimationFrame(digit);
					fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-(digitDist),15*scale);
					fontSprite.Draw();
					digitDist -= 8*scale;
				}
				if (scoreLen == 1)	//extra space for second digit.
				{	fontSprite.ForceAnimationFrame(0);
					fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-16*scale,15*scale);
					fontSprite.Draw();
					digitDist -= 8*scale;					
				}
				fontSprite.ForceAnimationFrame(10);	//colon:
				fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-22*scale,15*scale);
				fontSprite.Draw();

				scoreLen = minutesStr.Length;
				digitDist = scoreLen * 8*scale;
				foreach (char number in showMinutes.ToString())
				{	int digit = (int)number - '0';
					fontSprite.ForceAnimationFrame(digit);
					fontSprite.SpriteTransform.Origin = new Vector2(Core.TargetWidth-16*scale-20*scale-(digitDist),15*scale);
					fontSprite.Draw();
					digitDist -= 8*scale;
				}

				// "BEST:" sits one cell left of the minutes digits.
				Display.DrawText("BEST:", mainFont, new Vector2(Core.TargetWidth-16*scale-20*scale-((scoreLen+1)*8*scale),21*scale), fontSprite.TintColor,
					eHorzTextAlign.Right, eVertTextAlign.Middle, new Vector2(0.5f));

			}
			
			// row restarts at 0 on every call while endTime keeps growing, so each line appears
			// 0.5 s after the one before it. Thresholds: title at 0, Diamonds at 1.0, Died at 1.5,
			// the life bonus at 2.0, the time bonus at 2.5, Final Score at 3.0, and the closing
			// line at 5.0 s. Lines sit 30 pixels apart from y = 150.
			if (drawEnd)
			{	Color drawColor = Color.White;
				float column1 = 660;
				float startRow = 150;
				float rowDist = 30;
				int row = 0;

				endTime += deltaTime;
				if (endTime > 0.5f*row)
				{	Display.DrawText("Congratulations!", mainFont, new Vector2(640,startRow),
						drawColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(0.5f));
					row += 2;
				}
				if (endTime > 0.5f*row)
				{	Display.DrawText("Diamonds:", mainFont, new Vector2(column1,startRow + rowDist*row),
						drawColor, eHorzTextAlign.Right, eVertTextAlign.Middle, new Vector2(0.5f));
					Display.DrawText(diamonds.ToString()+"/"+totalDiamonds.ToString(), mainFont, new Vector2(column1+24, startRow + rowDist*row),
						drawColor, eHorzTextAlign.Left, eVertTextAlign.Middle, new Vector2(0.5f));
					row++;
				}
				if (endTime > 0.5f*row)
				{	Display.DrawText("Died:", mainFont, new Vector2(column1,startRow + rowDist*row),
						drawColor, eHorzTextAlign.Right, eVertTextAlign.Middle, new Vector2(0.5f));
					Display.DrawText(deaths.ToString(), mainFont, new Vector2(column1+24, startRow + rowDist*row),
						drawColor, eHorzTextAlign.Left, eVertTextAlign.Middle, new Vector2(0.5f));
					row++;
				}
				if (endTime > 0.5f*row)
				{	Display.DrawText(deaths==0 ? "Perfect Bonus:" : "Life Bonus:", mainFont, new Vector2(column1,startRow + rowDist*row),
						drawColor, eHorzTextAlign.Right, eVertTextAlign.Middle, new Vector2(0.5f));
					Display.DrawText(deathPoints.ToString(), mainFont, new Vector2(column1+24, startRow + rowDist*row),
						drawColor, eHorzTextAlign.Left, eVertTextAlign.Middle, new Vector2(0.5f));
					row++;
				}
				if (endTime > 0.5f*row)
				{	Display.DrawText("Time Bonus:", mainFont, new Vector2(column1,startRow + rowDist*row),
						drawColor, eHorzTextAlign.Right, eVertTextAlign.Middle, new Vector2(0.5f));
					Display.DrawText(timePoints.ToString(), mainFont, new Vector2(column1+24, startRow + rowDist*row),
						drawColor, eHorzTextAlign.Left, eVertTextAlign.Middle, new Vector2(0.5f));
					row++;
				}
				if (endTime > 0.5f*row)
				{	if (finalPointsToAddToScore>0)
					{	endScoreTimer += deltaTime;
					}					
					// This tally steps by 300000*deltaTime rather than by accumulated time; at 60
					// fps that is about 5000 points, released about every third frame.
					if (finalPointsToAddToScore>0 && endScoreTimer>= 0.05f)
					{	int digitsAdded = (int)(300000*deltaTime);
						if (digitsAdded > finalPointsToAddToScore)
						{	digitsAdded = finalPointsToAddToScore;
						}
						finalPointsToAddToScore-= digitsAdded;
						endScoreTimer = 0;
					}
					// Once the tally finishes, currentScore takes finalScore so the HUD score
					// matches the end screen.
					if (finalPointsToAddToScore == 0)
					{	currentScore = finalScore;
					}

					Display.DrawText("Final Score:", mainFont, new Vector2(column1,startRow + rowDist*row),
						drawColor, eHorzTextAlign.Right, eVertTextAlign.Middle, new Vector2(0.5f));
	
					Display.DrawText((finalScore - finalPointsToAddToScore).ToString(), mainFont, new Vector2(column1+24, startRow + rowDist*row),
						drawColor, eHorzTextAlign.Left, eVertTextAlign.Middle, new Vector2(0.5f));
					row += 2;
				}
				if (endTime > 0.5f*(row+2))
				{	Display.DrawText("...To Be Continued...", mainFont, new Vector2(640,startRow + rowDist*row),
						drawColor, eHorzTextAlign.Center, eVertTextAlign.Middle, new Vector2(0.5f));					
					// endDone is raised once the last line is visible.
					endDone = true;
				}
			}
			// The black overlay covers 1280 by 600 pixels at fullScreenAlpha, drawn last so it
			// sits above everything else.
			if (fullScreenAlpha != 0)
			{	Display.DrawSolidRectangle(0,0,1280,600, new Color(Color.Black,fullScreenAlpha));
			}
		}
		//Send it already adjusted.
		public Microsoft.Xna.Framework.Vector2 GetStarLoc (Vector2 otherLoc, Vector2 myLoc, BoundingBox2D otherBox, BoundingBox2D myBox)
		{	float y1,x1;
			// Both boxes are moved into world space by adding their locations, and then each box's
			// height, width and centre are taken.
			float otherY1, otherY2, otherX1, otherX2;
			float otherHeight, otherMidY, otherWidth, otherMidX;
			
			float myY1, myY2, myX1, myX2;
			float myHeight, myMidY, myWidth, myMidX;

			otherY1 = otherLoc.Y + otherBox.Y1;
			otherY2 = otherLoc.Y + otherBox.Y2;
			otherX1 = otherLoc.X + otherBox.X1;
			otherX2 = otherLoc.X + otherBox.X2;

			otherHeight = otherY2 - otherY1;
			otherMidY = otherY2 - otherHeight/2;
			otherWidth = otherX2 - otherX1;
			otherMidX = otherX2 - otherWidth/2;

			myY1 = myLoc.Y + myBox.Y1;
			myY2 = myLoc.Y + myBox.Y2;
			myX1 = myLoc.X + myBox.X1;
			myX2 = myLoc.X + myBox.X2;

			myHeight = myY2 - myY1;
			myMidY = myY2 - myHeight/2;
			myWidth = myX2 - myX1;
			myMidX = myX2 - myWidth/2;

			// If my top edge lies inside the other's vertical span, the other's bottom edge is
			// used; if my bottom edge lies inside it, the other's top edge is used. Otherwise the
			// centre of the shorter box is used.
			if (myY1<otherY2 && myY1>otherY1)
			{	y1 = otherY2;
			}
			else if (myY2 < otherY2 && myY2 > otherY1)
			{	y1 = otherY1;
			}
			else
			{	if (myHeight > otherHeight)
				{	y1 = otherMidY;
				}
				else
				{	y1 = myMidY;
				}
			}

			// If my left edge is inside the other, the result is the midpoint between myX1 and
			// otherX2. For example, myX1 = 10 and otherX2 = 20 gives 15. The right-edge case
			// mirrors this, and with no edge inside, the centre of the narrower box is used.
			if (myX1 < otherX2 && myX1 > otherX1)
			{	x1 = myX1 + (Math.Abs(myX1-otherX2)/2);
			}
			else if (myX2 > otherX1 && myX2 < otherX2)
			{	x1 = myX2 - (Math.Abs(myX2-otherX1)/2);
			}
			else
			{	if (myWidth > otherWidth)
				{	x1 = otherMidX;
				}
				else
				{	x1 = myMidX;
				}
			}
			return new Microsoft.Xna.Framework.Vector2(x1,y1);
		}
		//Pass in current angle and want angle to see difference. Result will be within -180 and 180.. +90 is clockwise, -90 is counterclockwise
		public float AngleDifference(float angle, float wantAngle)
		{	float difference = angle - wantAngle;
			// goAround is the same turn measured the other way round the circle, with its sign
			// flipped to match.
			float goAround = 360 - Math.Abs(difference);
			if (difference > 0)
			{	goAround = -goAround;			
			}
			// The shorter way wins. For angle 350 and wantAngle 10, the difference is 340 and
			// goAround is -20, so -20 is returned; for 10 and 350, 20 is returned.
			if (Math.Abs(difference) < Math.Abs(goAround))
			{	return difference;
			}		
			else
			{	return goAround;
			}
		}
		/// <summary>
		/// Score and time share scoreAlpha and time is applied last, so ScoreDisplay(h, true,
		/// false, true) leaves scoreAlpha at 0. The score then fades back in at 250 per second
		/// because showScore is true.
		/// </summary>
		public void ScoreDisplay(bool health, bool score, bool time, bool instantChange)
		{	if (health)
			{	showHealth = true;
				if (instantChange)
				{	playerHealthAlpha = 255;	}
			}
			else
			{	showHealth = false;
				if (instantChange)
				{	playerHealthAlpha = 0;	}
			}
			if (score)
			{	showScore = true;
				if (instantChange)
				{	scoreAlpha = 255;	}
			}
			else
			{	showScore = false;
				if (instantChange)
				{	scoreAlpha = 0;	}
			}
			if (time)
			{	showTime = true;
				if (instantChange)
				{	scoreAlpha = 255;	}
			}
			else
			{	showTime = false;
				if (instantChange)
				{	scoreAlpha = 0;	}
			}
		}
	}
}
