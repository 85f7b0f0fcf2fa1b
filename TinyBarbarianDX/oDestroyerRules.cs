/*
 * Runs a scripted attract scene that turns into the title menu. The player is dropped into a
 * goblin arena while logo particles animate, and a timed schedule spawns climbers, gobbos, armored
 * goblins, giants and archers. Once the player dies or a pick skips ahead, the camera pans up and
 * a menu state machine opens. A chosen entry sets a load flag and starts a full-screen fade, and
 * when the fade is complete Update loads the matching level and flags this object for destruction.
 * The Internal_ methods are the IGameObject plumbing: Internal_Initialize calls Initialize, and
 * Internal_UpdateWithCollisions runs Update and splits any movement into collision steps.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Quail2D;
namespace TinyBarbarianDX
{
	public struct oDestroyerRules : IGameObject<oDestroyerRules>
	{
		/// <summary>
		/// Builds the scene and primes every spawn timer; Internal_Initialize calls it after
		/// ParentCollection and Layer are set, and each spawned object is added to that same Layer.
		/// </summary>
		private void Initialize()
		{
			// Every pixel position below is a tile or design coordinate times this factor, e.g.
			// 225 * 3 = 675.
			this.scale = 3;
			this.begin = true;
			this.destroyerOn = true;
			// Starts fully covered; the begin branch of Update fades this back to 0 while the
			// camera pans.
			Game1.instance.fullScreenAlpha = 1f;
			oCamera ocamera = default(oCamera);
			Core.GameObjects.AddGameObject<oCamera>(ref ocamera, this.Layer);
			this.BoundingBox = new BoundingBox2D(0f, 0f, 10000f, 10000f);
			oTinyB otinyB = default(oTinyB);
			// The player starts at (675, 750) with input frozen; Update unfreezes it once the
			// player is on screen during play.
			otinyB.Location = new Vector2((float)(225 * this.scale), (float)(250 * this.scale));
			otinyB.freezeControls = true;
			Core.GameObjects.AddGameObject<oTinyB>(ref otinyB, this.Layer);
			pParticleBehind pParticleBehind = default(pParticleBehind);
			pParticleBehind.Location = new Vector2(765f, 268f);
			pParticleBehind.sheet = Game1.instance.objects96x96;
			pParticleBehind.spriteSeq = 4;
			pParticleBehind.alpha = 0f;
			pParticleBehind.perm = true;
			// The returned value is kept and later used as an index into
			// particleBehindCollection.GameObjectsList, so Update can keep animating this
			// particle.
			this.bigStar = Core.GameObjects.AddGameObject<pParticleBehind>(ref pParticleBehind, this.Layer);
			// Zero scale keeps the star invisible until the sword lands and Update grows it.
			Game1.instance.particleBehindCollection.GameObjectsList[this.bigStar].myScale = 0f;
			pParticleBehind pParticleBehind2 = default(pParticleBehind);
			pParticleBehind2.Location = new Vector2(810f, 288f);
			pParticleBehind2.sheet = Game1.instance.objects48x48;
			pParticleBehind2.spriteSeq = 7;
			pParticleBehind2.alpha = 0f;
			pParticleBehind2.perm = true;
			this.dxShine = Core.GameObjects.AddGameObject<pParticleBehind>(ref pParticleBehind2, this.Layer);
			// The alpha starts at -200, so in the game-over pan (+80 per second) it takes (255 +
			// 200) / 80 ≈ 5.7 s to reach 255. Reaching 255 is what starts the second logo.
			pParticleBehind = new pParticleBehind { Location = new Vector2(640f, 200f), sheet = Game1.instance.logo, spriteSeq = 0, alpha = -200f, perm = true };
			this.tinyBLogo = Core.GameObjects.AddGameObject<pParticleBehind>(ref pParticleBehind, this.Layer);
			// This reuses the struct built just above without resetting it, so perm stays true for
			// the next two particles too.
			pParticleBehind.Location = new Vector2(810f, 288f);
			pParticleBehind.sheet = Game1.instance.objects48x48;
			pParticleBehind.spriteSeq = 2;
			pParticleBehind.alpha = 0f;
			this.dxLogo = Core.GameObjects.AddGameObject<pParticleBehind>(ref pParticleBehind, this.Layer);
			pParticleBehind.Location = new Vector2(1450f, 286f);
			pParticleBehind.sheet = Game1.instance.dxSword;
			pParticleBehind.spriteSeq = 0;
			pParticleBehind.alpha = 255f;
			// Starts off to the right at exactly x = 1450; Update plays the stab sound only while
			// X still equals that value.
			this.dxSword = Core.GameObjects.AddGameObject<pParticleBehind>(ref pParticleBehind, this.Layer);
			for (int i = 0; i < 4; i++)
			{
				oGobClimber ogobClimber = default(oGobClimber);
				// Columns are 7, 10, 17 and 20 (the +4 skips a gap for i >= 2), e.g. i = 2 gives
				// (7 + 6 + 4) * 48 + 24 = 1000. The row is drawn from Core.RandomFloatRange(33,
				// -5) and truncated to a whole tile.
				ogobClimber.Location = new Vector2((float)((7 + i * 3 + ((i >= 2) ? 4 : 0)) * 16 * this.scale + 8 * this.scale), (float)((int)Core.RandomFloatRange(33f, -5f) * 16 * this.scale));
				Core.GameObjects.AddGameObject<oGobClimber>(ref ogobClimber, this.Layer);
			}
			for (int j = 0; j < 10; j++)
			{
				oGobbo ogobbo = default(oGobbo);
				// Each gobbo lands on a random column from 6 to 17 and at y = 220 * 3 = 660.
				ogobbo.Location = new Vector2((float)((int)Core.RandomFloatRange(6f, 17f) * 16 * this.scale + 8 * this.scale), (float)(220 * this.scale));
				ogobbo.spawnGob = true;
				if (Core.RandomChance(30f))
				{
					ogobbo.green = true;
				}
				int num = Core.GameObjects.AddGameObject<oGobbo>(ref ogobbo, this.Layer);
				// The returned value indexes gobboCollection, and each of these gobbos is marked
				// hit with zero hp as soon as it is added.
				Game1.instance.gobboCollection.GameObjectsList[num].hit = true;
				Game1.instance.gobboCollection.GameObjectsList[num].hp = 0;
			}
			Game1.instance.ambient = Game1.SFX.PlayLooping(Game1.SFX.titleBattleSounds, 0f);
			// The camera starts low at (36, 1680 - 600 = 1080); the begin branch of Update pans it
			// up to y = 420.
			Game1.instance.mainCamera.CameraPosition = new Vector2((float)(12 * this.scale), (float)(560 * this.scale - 600));
			// After a run of the "Dest" level, the menu opens with item 1 preselected.
			if (Game1.instance.retriedDestroyerMode)
			{
				this.rememberDestroyerMode = true;
			}
			Game1.instance.xanBegin = false;
			Game1.instance.woeBegin = false;
			Game1.instance.myGameTime = 0f;
			this.giantRate = 0f;
			this.giantTime = 0f;
			this.climbGobboRate = 3f;
			this.climbGobboTime = 0f;
			// A spawner fires once its time reaches its rate. Negative start times delay the first
			// spawn: gobbos at 3 + 3 = 6 s, archers at 4 s, armor at 10 s and climbers at 3 s.
			// Giants stay off (rate 0) until the 12 s schedule step.
			this.gobboRate = 3f;
			this.gobboTime = -this.gobboRate;
			this.gobArcherRate = 3f;
			this.gobArcherTime = -1f;
			this.gobArmorRate = 6f;
			this.gobArmorTime = -4f;
		}

		/// <summary>
		/// Called once per frame. In order it handles sound, debug keys, music, the logo animation,
		/// the menus, the fade and level load, player death, the camera and the spawn schedule.
		/// Every rate is scaled by the frame's elapsed time.
		/// </summary>
		private void Update()
		{
			this.time = Core.TimeElapsed;
			// The ambient loop fades in at a quarter of full volume per second, so it reaches full
			// volume in about 4 s.
			if (!this.gameOver && Game1.instance.ambient.Volume <= 1f)
			{
				Game1.instance.ambient.Volume = MathHelper.Clamp(Game1.instance.ambient.Volume + this.time / 4f, 0f, 1f);
			}
			else if (this.gameOver && Game1.instance.ambient != null && Game1.instance.ambient.State == SoundState.Playing)
			{
				// After game over the loop fades out at 2 per second (about 0.5 s) and is stopped
				// once silent.
				Game1.instance.ambient.Volume = MathHelper.Clamp(Game1.instance.ambient.Volume - this.time * 2f, 0f, 1f);
				if (Game1.instance.ambient.Volume <= 0f)
				{
					Game1.SFX.StopLoopingSound(ref Game1.instance.ambient);
				}
			}
			KeyboardState state = Keyboard.GetState();
			// Outside release builds, M mutes all music and sound effects.
			if (state.IsKeyDown(Keys.M) && !Game1.instance.release)
			{
				XNAToMonoGameSupport.MasterVolume.MasterSongVolume = 0f;
				XNAToMonoGameSupport.MasterVolume.MasterSoundEffectVolume = 0f;
			}
			// panUp latches, so the pan track is started only once per game over, and not at all
			// if a fade-out is already running.
			if (this.gameOver && !this.panUp && Game1.Songs.CurrentSong != Game1.Songs.Title)
			{
				this.panUp = true;
				if (!this.fadeOut)
				{
					Game1.Songs.Play(Game1.Songs.TitlePan, false);
				}
			}
			if (XNAToMonoGameSupport.MediaPlayer.State == MediaState.Paused && Game1.Songs.CurrentSong == Game1.Songs.TitlePan)
			{
				this.handyTimer += this.time;
			}
			// When the pan track ends (the player reports Stopped), the Title song takes over,
			// unless a fade-out is running.
			if (this.panUp && XNAToMonoGameSupport.MediaPlayer.State == MediaState.Stopped && Game1.Songs.CurrentSong != Game1.Songs.Title && !this.fadeOut)
			{
				Game1.Songs.Play(Game1.Songs.Title, true);
			}
			// A debug shortcut that jumps straight to cliff_A. It returns at once so nothing else
			// runs on this frame.
			if (Keyboard.GetState().IsKeyDown(Keys.Space) && !Game1.instance.release)
			{
				Game1.instance.xanBegin = true;
				Game1.instance.roomNumber = 0;
				Game1.instance.xanadu = true;
				Game1.instance.LoadLevel("cliff_A");
				this.destroyerOn = false;
				this.Destroy = true;
				return;
			}
			// A pick during play (non-release builds only), or skipToTitle set from elsewhere,
			// jumps straight to the finished title state. The logo becomes opaque, the camera is
			// placed at the top, the fade is removed and the menu opens.
			if ((!this.gameOver && Game1.instance.menuPick && !Game1.instance.release) || Game1.instance.skipToTitle)
			{
				Game1.instance.playerHealthAlpha = 0f;
				Game1.instance.showHealth = false;
				Game1.Songs.Play(Game1.Songs.Title, true);
				Game1.instance.skipToTitle = false;
				this.gameOver = true;
				this.begin = false;
				Game1.instance.particleBehindCollection.GameObjectsList[this.tinyBLogo].alpha = 255f;
				Game1.instance.mainCamera.CameraPosition = new Vector2((float)(8 * this.scale), 0f);
				Game1.instance.fullScreenAlpha = 0f;
				// menuAlpha is reset only when the menu is first opened, so an open menu does not
				// flash back to transparent.
				if (!this.menu)
				{
					this.menuAlpha = 0f;
				}
				this.menu = true;
				if (this.rememberDestroyerMode)
				{
					this.menuItem = 1;
					this.rememberDestroyerMode = false;
				}
			}
			// The logo sequence is chained on alpha values. Once the first logo is opaque, dxLogo
			// fades in at 500 per second (about 0.5 s), clamped to 255.
			if (Game1.instance.particleBehindCollection.GameObjectsList[this.tinyBLogo].alpha >= 255f)
			{
				if (Game1.instance.particleBehindCollection.GameObjectsList[this.dxLogo].alpha < 255f)
				{
					Game1.instance.particleBehindCollection.GameObjectsList[this.dxLogo].alpha += 500f * this.time;
					if (Game1.instance.particleBehindCollection.GameObjectsList[this.dxLogo].alpha > 255f)
					{
						Game1.instance.particleBehindCollection.GameObjectsList[this.dxLogo].alpha = 255f;
					}
				}
				// At 100 alpha the sword moves. Above x 880 it is set to -1200 speed. Between 820
				// and 880 its hspeed gains 9000 per second, which brakes it. At or below 820 it
				// stops.
				if (Game1.instance.particleBehindCollection.GameObjectsList[this.dxLogo].alpha >= 100f)
				{
					if (Game1.instance.particleBehindCollection.GameObjectsList[this.dxSword].Location.X > 880f)
					{
						if (Game1.instance.particleBehindCollection.GameObjectsList[this.dxSword].Location.X == 1450f)
						{
							Game1.SFX.Play(Game1.SFX.titleSwordStab);
						}
						Game1.instance.particleBehindCollection.GameObjectsList[this.dxSword].hspeed = (float)(-400 * this.scale);
					}
					else if (Game1.instance.particleBehindCollection.GameObjectsList[this.dxSword].Location.X > 820f)
					{
						Game1.instance.particleBehindCollection.GameObjectsList[this.dxSword].hspeed += (float)(3000 * this.scale) * this.time;
					}
					else
					{
						Game1.instance.particleBehindCollection.GameObjectsList[this.dxSword].hspeed = 0f;
					}
					// Passing 820 snaps the sword to 820, lights the shine and star and throws 12
					// sparkles. The snap leaves X equal to 820, so this test is false afterwards
					// and the burst happens on one frame only.
					if (Game1.instance.particleBehindCollection.GameObjectsList[this.dxSword].Location.X < 820f)
					{
						Game1.instance.particleBehindCollection.GameObjectsList[this.dxSword].Location.X = 820f;
						Game1.instance.particleBehindCollection.GameObjectsList[this.dxShine].alpha = 250f;
						Game1.instance.particleBehindCollection.GameObjectsList[this.dxShine].alphaDecay = 120f;
						Game1.instance.particleBehindCollection.GameObjectsList[this.bigStar].alphaDecay = 200f;
						Game1.instance.particleBehindCollection.GameObjectsList[this.bigStar].alpha = 230f;
						int num2 = 12;
						int i = 0;
						while (i < num2)
						{
							pParticleBehind pParticleBehind = default(pParticleBehind);
							pParticleBehind.Location = new Vector2(810f, 288f);
							pParticleBehind.alphaDie = true;
							pParticleBehind.sheet = Game1.instance.objects16x16;
							// Core.RandomChance(50f) picks one of two sprite frames for each
							// sparkle; each sparkle gets a random angle, speed and alpha decay.
							pParticleBehind.spriteSeq = (Core.RandomChance(50f) ? 44 : 45);
							pParticleBehind.angle = Core.RandomFloat(0f, 359f);
							pParticleBehind.speed = Core.RandomFloat(60f, 80f) * (float)this.scale;
							pParticleBehind.alpha = 300f;
							pParticleBehind.alphaDecay = Core.RandomFloatRange(235f, 290f);
							Core.GameObjects.AddGameObject<pParticleBehind>(ref pParticleBehind, this.Layer);
							i++;
						}
					}
				}
			}
			// Once the sword has landed, the star spins by 360 * time each frame. Its scale grows
			// at 3.5 per second up to 1 (about 0.29 s), then starTrigger switches it to shrinking
			// at 1 per second while it is still positive.
			if (Game1.instance.particleBehindCollection.GameObjectsList[this.dxSword].Location.X <= 820f)
			{
				Game1.instance.particleBehindCollection.GameObjectsList[this.bigStar].sprite.SpriteTransform.Rotation = Game1.instance.particleBehindCollection.GameObjectsList[this.bigStar].sprite.SpriteTransform.Rotation + 360f * this.time;
				if (this.starTrigger && this.starScale > 0f)
				{
					this.starScale -= this.time;
					Game1.instance.particleBehindCollection.GameObjectsList[this.bigStar].myScale = this.starScale;
				}
				else
				{
					this.starScale += 3.5f * this.time;
					Game1.instance.particleBehindCollection.GameObjectsList[this.bigStar].myScale = this.starScale;
					if (this.starScale >= 1f)
					{
						this.starTrigger = true;
					}
				}
			}
			// The menu state machine runs only while no fade-out is running. fadeTime is zeroed on
			// every menu frame so the fade always starts from 0.
			if (this.menu && !this.fadeOut)
			{
				this.fadeTime = 0f;
				// After a "Dest" run, the score display and the best time stay up, and currentTime
				// is held at 0 while the menu is shown.
				if (Game1.instance.retriedDestroyerMode)
				{
					Game1.instance.ScoreDisplay(false, false, true, false);
					Game1.instance.showTopDestroyerTime = true;
					this.currentTime = 0f;
				}
				if (!this.adventureMenu && !this.continueMenu && !this.optionMenu)
				{
					this.mainMenu = true;
				}
				// The hold timer wraps to 0 each time it reaches 0.2 s. A held direction moves the
				// cursor only on frames where the timer is exactly 0, so holding repeats about
				// every 0.2 s, while a fresh press moves at once.
				if (Game1.instance.menuUpHeld || Game1.instance.menuDownHeld)
				{
					this.menuHoldButtonTimer += this.time;
				}
				else
				{
					this.menuHoldButtonTimer = 0f;
				}
				if (this.menuHoldButtonTimer >= 0.2f)
				{
					this.menuHoldButtonTimer = 0f;
				}
				// The menu fades in at 1000 per second (about 0.26 s), and input is ignored until
				// it is fully opaque.
				if (this.menuAlpha < 255f)
				{
					this.menuAlpha += 1000f * this.time;
					if (this.menuAlpha >= 255f)
					{
						this.menuAlpha = 255f;
					}
				}
				else if (this.mainMenu)
				{
					if (Game1.instance.menuDown && (!Game1.instance.menuDownHeld || this.menuHoldButtonTimer == 0f))
					{
						this.menuItem++;
						Game1.SFX.Play(Game1.SFX.menuSound);
					}
					else if (Game1.instance.menuUp && (!Game1.instance.menuUpHeld || this.menuHoldButtonTimer == 0f))
					{
						this.menuItem--;
						Game1.SFX.Play(Game1.SFX.menuSound);
					}
					// The four main items wrap both ways: pressing down from 3 goes to 0, and
					// pressing up from 0 goes to 3.
					int num3 = 4;
					if (this.menuItem >= num3)
					{
						this.menuItem = 0;
					}
					if (this.menuItem < 0)
					{
						this.menuItem = num3 - 1;
					}
					if (Game1.instance.menuPick && !Game1.instance.menuPickHeld)
					{
						Game1.SFX.Play(Game1.SFX.menuPick);
						this.mainMenu = false;
						// Item 0 opens the adventure list, 1 fades into the "Dest" level, 2 passes
						// menu control to Game1's options menu, and 3 sets quitToOs.
						if (this.menuItem == 0)
						{
							this.menuItem = 0;
							this.adventureMenu = true;
							this.menuAlpha = 0f;
						}
						if (this.menuItem == 1)
						{
							this.loadDestroyer = true;
							this.fadeOut = true;
							this.menuAlpha = 0f;
							Game1.instance.showTopDestroyerTime = false;
						}
						if (this.menuItem == 2)
						{
							this.mainMenu = false;
							this.menuAlpha = 0f;
							Game1.instance.menuAlpha = 0f;
							Game1.instance.menuItem = 0;
							this.optionMenu = true;
						}
						if (this.menuItem == 3)
						{
							Game1.instance.quitToOs = true;
						}
					}
				}
				else if (this.adventureMenu)
				{
					if (Game1.instance.menuDown && (!Game1.instance.menuDownHeld || this.menuHoldButtonTimer == 0f))
					{
						this.menuItem++;
						Game1.SFX.Play(Game1.SFX.menuSound);
					}
					else if (Game1.instance.menuUp && (!Game1.instance.menuUpHeld || this.menuHoldButtonTimer == 0f))
					{
						this.menuItem--;
						Game1.SFX.Play(Game1.SFX.menuSound);
					}
					// The adventure list has six entries, wrapping from 5 back to 0 and from 0 to
					// 5.
					int num3 = 6;
					if (this.menuItem >= num3)
					{
						this.menuItem = 0;
					}
					if (this.menuItem < 0)
					{
						this.menuItem = num3 - 1;
					}
					// Pause backs out to the main menu with the cursor reset.
					if (Game1.instance.pause && !Game1.instance.pauseHeld)
					{
						this.adventureMenu = false;
						this.mainMenu = true;
						this.menuAlpha = 0f;
						this.menuItem = 0;
					}
					if (Game1.instance.menuPick && !Game1.instance.menuPickHeld)
					{
						Game1.SFX.Play(Game1.SFX.menuPick);
						// Requires episodes >= 1. LoadSaveGame fills woeSavePoint. With no save
						// point, or with saving disabled, this fades straight into a new game;
						// otherwise it offers the continue menu.
						if (this.menuItem == 0 && Game1.instance.episodes >= 1)
						{
							this.adventureMenu = false;
							this.loadWoe = true;
							Game1.instance.LoadSaveGame();
							if (Game1.instance.woeSavePoint <= 0 || !Game1.instance.canSaveProgress)
							{
								this.fadeOut = true;
								this.menuAlpha = 0f;
								this.menuItem = 0;
								Game1.instance.showTopDestroyerTime = false;
							}
							else if (Game1.instance.canSaveProgress)
							{
								this.continueMenu = true;
							}
						}
						// Requires episodes >= 2 and fades into the level chosen by loadXan.
						if (this.menuItem == 1 && Game1.instance.episodes >= 2)
						{
							this.adventureMenu = false;
							this.loadXan = true;
							this.fadeOut = true;
							this.menuAlpha = 0f;
							this.menuItem = 0;
							Game1.instance.showTopDestroyerTime = false;
						}
						if (this.menuItem == 4)
						{
							this.adventureMenu = false;
							this.loadHall = true;
							this.fadeOut = true;
							this.menuAlpha = 0f;
							this.menuItem = 0;
							Game1.instance.showTopDestroyerTime = false;
						}
						if (this.menuItem == 5)
						{
							this.adventureMenu = false;
							this.mainMenu = true;
							this.menuAlpha = 0f;
							this.menuItem = 0;
						}
					}
				}
				else if (this.continueMenu)
				{
					if (Game1.instance.menuDown && (!Game1.instance.menuDownHeld || this.menuHoldButtonTimer == 0f))
					{
						this.menuItem++;
						Game1.SFX.Play(Game1.SFX.menuSound);
					}
					else if (Game1.instance.menuUp && (!Game1.instance.menuUpHeld || this.menuHoldButtonTimer == 0f))
					{
						this.menuItem--;
						Game1.SFX.Play(Game1.SFX.menuSound);
					}
					// The continue menu has three entries: 0 starts over (continueGame stays
					// false), 1 resumes from the save, and 2 backs out. Backing out, by pause or
					// by item 2, clears both load flags so a later fade cannot load the wrong
					// level.
					int num3 = 3;
					if (this.menuItem >= num3)
					{
						this.menuItem = 0;
					}
					if (this.menuItem < 0)
					{
						this.menuItem = num3 - 1;
					}
					if (Game1.instance.pause && !Game1.instance.pauseHeld)
					{
						this.continueMenu = false;
						this.loadWoe = false;
						this.loadXan = false;
						this.mainMenu = true;
						this.menuAlpha = 0f;
						this.menuItem = 0;
					}
					if (Game1.instance.menuPick && !Game1.instance.menuPickHeld)
					{
						Game1.SFX.Play(Game1.SFX.menuPick);
						if (this.menuItem == 0)
						{
							this.fadeOut = true;
							this.menuAlpha = 0f;
							this.menuItem = 0;
							Game1.instance.showTopDestroyerTime = false;
						}
						if (this.menuItem == 1)
						{
							this.fadeOut = true;
							this.menuAlpha = 0f;
							this.menuItem = 0;
							Game1.instance.showTopDestroyerTime = false;
							this.continueGame = true;
						}
						if (this.menuItem == 2)
						{
							this.continueMenu = false;
							this.loadWoe = false;
							this.loadXan = false;
							this.mainMenu = true;
							this.menuAlpha = 0f;
							this.menuItem = 0;
						}
					}
				}
			}
			// The fade uses sin(clamp(t / 2, 0, 1) * π / 2). At t = 1 s that is sin(π / 4) ≈ 0.71,
			// and at t = 2 s it reaches its peak and the chosen level loads.
			if (this.fadeOut)
			{
				Game1.Songs.Stop(0.5f);
				Game1.instance.ScoreDisplay(false, false, false, false);
				this.fadeTime += this.time;
				Game1.instance.fullScreenAlpha = 0f + (float)Math.Sin((double)(MathHelper.Clamp(this.fadeTime * 0.5f, 0f, 1f) * 1.57079637f));
				if (Game1.instance.fullScreenAlpha >= 1f)
				{
					this.destroyerOn = false;
					// The load flags are tested in a fixed order (loadWoe, loadXan, loadDestroyer,
					// loadHall), and each branch returns, so only the first flag set is acted on.
					if (this.loadWoe)
					{
						// Adventure modes clear retriedDestroyerMode; only the "Dest" branch sets
						// it, which makes the next title visit preselect item 1.
						Game1.instance.retriedDestroyerMode = false;
						if (!this.continueGame)
						{
							Game1.instance.woeBegin = true;
							Game1.instance.treeOfWoe = true;
							Game1.instance.roomNumber = 0;
							Game1.instance.currentBestTime = Game1.instance.bestWoeTime;
							Game1.instance.currentBestScore = Game1.instance.bestWoeScore;
							Game1.instance.LoadLevel("Woe_A");
							this.Destroy = true;
							return;
						}
						// Resuming restores the saved time, diamonds and deaths, then loads the
						// room for woeSavePoint 1 to 5, each with its own roomNumber.
						Game1.instance.roomExit = true;
						Game1.instance.playerRespawn = true;
						Game1.instance.treeOfWoe = true;
						Game1.instance.storeCat = false;
						Game1.instance.currentBestTime = Game1.instance.bestWoeTime;
						Game1.instance.currentBestScore = Game1.instance.bestWoeScore;
						Game1.instance.myGameTime = Game1.instance.woeSaveTime;
						Game1.instance.diamonds = Game1.instance.woeSaveDiamonds;
						Game1.instance.totalDiamonds = Game1.instance.woeSaveTotalDiamonds;
						Game1.instance.deaths = Game1.instance.woeSaveDeaths;
						Game1.instance.exitHeight = this.scale;
						if (Game1.instance.woeSavePoint == 1)
						{
							Game1.instance.roomNumber = 10;
							Game1.instance.LoadLevel("Court_A");
						}
						if (Game1.instance.woeSavePoint == 2)
						{
							Game1.instance.roomNumber = 15;
							Game1.instance.dunBegin = false;
							Game1.instance.LoadLevel("dun_A");
						}
						if (Game1.instance.woeSavePoint == 3)
						{
							Game1.instance.roomNumber = 20;
							Game1.instance.LoadLevel("dun_E");
						}
						if (Game1.instance.woeSavePoint == 4)
						{
							Game1.instance.roomNumber = 21;
							Game1.instance.LoadLevel("Pal_B");
						}
						if (Game1.instance.woeSavePoint == 5)
						{
							Game1.instance.roomNumber = 31;
							Game1.instance.LoadLevel("Pal_K");
						}
						this.Destroy = true;
						return;
					}
					if (this.loadXan)
					{
						Game1.instance.retriedDestroyerMode = false;
						Game1.instance.xanBegin = true;
						Game1.instance.xanadu = true;
						Game1.instance.currentBestTime = Game1.instance.bestXanTime;
						Game1.instance.currentBestScore = Game1.instance.bestXanScore;
						Game1.instance.LoadLevel("cliff_A");
						this.Destroy = true;
						return;
					}
					if (this.loadDestroyer)
					{
						Game1.instance.retriedDestroyerMode = true;
						Game1.Songs.Stop(0.25f);
						this.Destroy = true;
						Game1.instance.LoadLevel("Dest");
						return;
					}
					if (this.loadHall)
					{
						Game1.instance.retriedDestroyerMode = false;
						Game1.instance.currentScore = 0;
						Game1.instance.hall = true;
						Game1.instance.LoadLevel("hall");
						this.Destroy = true;
						return;
					}
				}
			}
			// Index 0 is read as the player added in Initialize. Its controls are released once it
			// is on screen, and only before game over.
			if (Game1.instance.tinyBCollection.GameObjectsList[0].onScreen && !this.gameOver)
			{
				Game1.instance.tinyBCollection.GameObjectsList[0].freezeControls = false;
				Game1.instance.showHealth = true;
				if (Game1.instance.retriedDestroyerMode)
				{
					Game1.instance.showTime = true;
				}
			}
			if (this.gameOver)
			{
				Game1.instance.showHealth = false;
			}
			// Once the intro pan is over, leaving the screen kills the player. The death sound
			// plays only the first time, before gameOver is set.
			if (!Game1.instance.tinyBCollection.GameObjectsList[0].onScreen && !this.begin)
			{
				Game1.instance.tinyBCollection.GameObjectsList[0].hp = 0;
				if (!this.gameOver)
				{
					Game1.SFX.Play(Game1.SFX.tinyDead);
				}
				Game1.instance.tinyBCollection.GameObjectsList[0].dead = true;
			}
			// Runs once per death because gameOver latches. A longer survival time replaces
			// bestDestroyerTime, and scores are saved.
			if (Game1.instance.tinyBCollection.GameObjectsList[0].dead && !this.gameOver)
			{
				this.gameOver = true;
				this.totalTime = this.currentTime;
				this.currentTime = 0f;
				if (this.totalTime > Game1.instance.bestDestroyerTime)
				{
					Game1.instance.bestDestroyerTime = this.totalTime;
				}
				Game1.instance.saveScores();
			}
			// Background layers 2 and 3 drift at different speeds, 40 and 30 pixels per second.
			Game1.instance.myLevel.Layers[2].LayerPosition.X += 40f * this.time;
			Game1.instance.myLevel.Layers[3].LayerPosition.X += 30f * this.time;
			// During the intro the camera climbs toward y = 140 * 3 = 420 at speed 90. Reaching it
			// ends begin, which starts the clock and the spawners. Meanwhile the cover fades as 1
			// - sin(...), so it is clear after 2 s.
			if (this.begin)
			{
				Game1.instance.cameraCollection.GameObjectsList[0].camFocus = false;
				Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(664f, (float)(140 * this.scale));
				Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = (float)(30 * this.scale);
				if (Game1.instance.mainCamera.CameraPosition.Y <= (float)(140 * this.scale))
				{
					this.begin = false;
					Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = 0f;
				}
				if (Game1.instance.fullScreenAlpha >= 0f)
				{
					this.fadeTime += this.time;
					Game1.instance.fullScreenAlpha = 1f - (float)Math.Sin((double)(MathHelper.Clamp(this.fadeTime * 0.5f, 0f, 1f) * 1.57079637f));
				}
			}
			else if (!this.gameOver)
			{
				Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(664f, (float)(140 * this.scale));
			}
			else
			{
				Game1.instance.cameraCollection.GameObjectsList[0].camTarget = new Vector2(664f, 0f);
				if (Game1.instance.cameraCollection.GameObjectsList[0].camSpeed < (float)(30 * this.scale))
				{
					Game1.instance.cameraCollection.GameObjectsList[0].camSpeed += (float)(10 * this.scale) * this.time;
					if (Game1.instance.cameraCollection.GameObjectsList[0].camSpeed > (float)(30 * this.scale))
					{
						Game1.instance.cameraCollection.GameObjectsList[0].camSpeed = (float)(30 * this.scale);
					}
				}
				Game1.instance.mainCamera.CameraPosition = new Vector2(Game1.instance.mainCamera.CameraPosition.X, Game1.instance.mainCamera.CameraPosition.Y);
				if (Game1.instance.mainCamera.CameraPosition.Y == Game1.instance.cameraCollection.GameObjectsList[0].camTarget.Y)
				{
					if (!this.menu)
					{
						this.menuAlpha = 0f;
					}
					this.menu = true;
					if (this.rememberDestroyerMode)
					{
						this.menuItem = 1;
						this.rememberDestroyerMode = false;
					}
				}
				Game1.instance.particleBehindCollection.GameObjectsList[this.tinyBLogo].alpha += 80f * this.time;
			}
			// The spawn schedule. Later thresholds are tested after earlier ones, so the last one
			// passed wins. At 100 s, for example, the 88 s row applies: giants every 11 s,
			// climbers every 3 s, gobbos every 5 s, archers every 4 s and armor every 3 s.
			if (!this.gameOver && !this.begin)
			{
				if (Game1.instance.retriedDestroyerMode)
				{
					Game1.instance.showTime = true;
				}
				this.currentTime += this.time;
				Game1.instance.myGameTime = this.currentTime;
				if (this.currentTime > 12f)
				{
					this.giantRate = 17f;
				}
				if (this.currentTime > 28f)
				{
					this.giantRate = 20f;
					this.climbGobboRate = 4f;
					this.gobboRate = 4f;
					this.gobArcherRate = 5f;
					this.gobArmorRate = 6f;
				}
				// From 70 to 76 s giants stop and climbers come every 0.3 s.
				if (this.currentTime >= 70f)
				{
					this.giantRate = 0f;
					this.climbGobboRate = 0.3f;
					this.gobboRate = 1.5f;
					this.gobArcherRate = 4f;
					this.gobArmorRate = 3f;
				}
				if (this.currentTime >= 76f)
				{
					this.climbGobboRate = 3f;
					this.gobboRate = 4f;
					this.gobArcherRate = 2.5f;
					this.gobArmorRate = 3.5f;
				}
				if (this.currentTime >= 84f)
				{
					this.giantRate = 16f;
				}
				// From 86 to 86.4 s (and again from 128 to 128.4 s) archers come every 0.05 s, a
				// burst of several in under half a second.
				if (this.currentTime >= 86f)
				{
					this.gobArcherRate = 0.05f;
				}
				if (this.currentTime >= 86.4f)
				{
					this.gobArcherRate = 4f;
				}
				if (this.currentTime >= 88f)
				{
					this.giantRate = 11f;
					this.climbGobboRate = 3f;
					this.gobboRate = 5f;
					this.gobArcherRate = 4f;
					this.gobArmorRate = 3f;
				}
				if (this.currentTime >= 128f)
				{
					this.gobArcherRate = 0.05f;
				}
				if (this.currentTime >= 128.4f)
				{
					this.gobArcherRate = 4f;
				}
				if (this.currentTime >= 132f)
				{
					this.giantRate = 12f;
					this.climbGobboRate = 0.25f;
					this.gobboRate = 1.5f;
					this.gobArcherRate = 4f;
					this.gobArmorRate = 3f;
				}
				// Each spawner follows the same pattern. The timer accumulates until it reaches
				// the rate, the next frame spawns and resets it to 0, and a rate of 0 freezes the
				// timer.
				if (this.climbGobboTime < this.climbGobboRate && this.climbGobboRate != 0f)
				{
					this.climbGobboTime += this.time;
				}
				else if (this.climbGobboRate != 0f)
				{
					oGobClimber ogobClimber = default(oGobClimber);
					// A climber appears on a random column between tiles 5 and 18, with a random
					// row.
					ogobClimber.Location = new Vector2((float)((int)Core.RandomFloatRange(5f, 18f) * 16 * this.scale + 8 * this.scale), (float)((int)Core.RandomFloatRange(23f, 3f) * 16 * this.scale));
					Core.GameObjects.AddGameObject<oGobClimber>(ref ogobClimber, this.Layer);
					this.climbGobboTime = 0f;
				}
				if (this.gobboTime < this.gobboRate && this.gobboRate != 0f)
				{
					this.gobboTime += this.time;
				}
				else if (this.gobboRate != 0f)
				{
					oGobbo ogobbo = default(oGobbo);
					// The column range starts at either tile 1 or tile 25, chosen by
					// Core.RandomChance, so gobbos enter from one side or the other at y = 352 * 3
					// = 1056.
					ogobbo.Location = new Vector2((float)((int)Core.RandomFloatRange(Core.RandomChance(50f) ? 1f : 25f, 3f) * 16 * this.scale), (float)(352 * this.scale));
					ogobbo.spawnGob = true;
					if (Core.RandomChance(30f))
					{
						ogobbo.green = true;
					}
					Core.GameObjects.AddGameObject<oGobbo>(ref ogobbo, this.Layer);
					this.gobboTime = 0f;
				}
				if (this.gobArmorTime < this.gobArmorRate && this.gobArmorRate != 0f)
				{
					this.gobArmorTime += this.time;
				}
				else if (this.gobArmorRate != 0f)
				{
					oGobArmor ogobArmor = default(oGobArmor);
					ogobArmor.Location = new Vector2((float)((int)Core.RandomFloatRange(Core.RandomChance(50f) ? 1f : 25f, 3f) * 16 * this.scale), (float)(352 * this.scale));
					ogobArmor.spawnGob = true;
					Core.GameObjects.AddGameObject<oGobArmor>(ref ogobArmor, this.Layer);
					this.gobArmorTime = 0f;
				}
				if (this.giantTime < this.giantRate && this.giantRate != 0f)
				{
					this.giantTime += this.time;
				}
				else if (this.giantRate != 0f)
				{
					oGiant ogiant = default(oGiant);
					// A giant appears at column 1 or 27 (x = 48 or 1296), at y = 1104.
					ogiant.Location = new Vector2((float)((Core.RandomChance(50f) ? 1 : 27) * 16 * this.scale), (float)(368 * this.scale));
					ogiant.spawnGiant = true;
					Core.GameObjects.AddGameObject<oGiant>(ref ogiant, this.Layer);
					this.giantTime = 0f;
				}
				// This return only ends the frame early; nothing in Update follows this block.
				if (this.gobArcherTime < this.gobArcherRate && this.gobArcherRate != 0f)
				{
					this.gobArcherTime += this.time;
					return;
				}
				if (this.gobArcherRate != 0f)
				{
					oGobSpawnArcher ogobSpawnArcher = default(oGobSpawnArcher);
					// An archer starts at x = 1.5 * 48 + 8 = 80 or 25.5 * 48 + 8 = 1232 and y =
					// 1080, with targetY = 1032.
					ogobSpawnArcher.Location = new Vector2((Core.RandomChance(50f) ? 1.5f : 25.5f) * 16f * (float)this.scale + 8f, 360f * (float)this.scale);
					ogobSpawnArcher.targetY = (float)(336 * this.scale + 8 * this.scale);
					Core.GameObjects.AddGameObject<oGobSpawnArcher>(ref ogobSpawnArcher, this.Layer);
					this.gobArcherTime = 0f;
				}
			}
		}

		/// <summary>
		/// Stops the ambient loop when the object is removed, so the loop does not outlive the
		/// scene.
		/// </summary>
		private void Kill()
		{
			Game1.SFX.StopLoopingSound(ref Game1.instance.ambient);
		}

		private void Draw()
		{
			// The gradient is drawn at absolute world coordinates (-50, 1050), stretched 32 times
			// horizontally; it ignores Display.LocalLocation. The content manager returns the
			// cached texture on repeat loads.
			Display.SpriteBatch.Draw(Game1.instance.Content.Load<Texture2D>("destroyerGradient42x657"), new Vector2(-50f, (float)(350 * this.scale)), null, Color.White, 0f, Vector2.Zero, new Vector2(32f, 1f), SpriteEffects.None, 0f);
		}

		public int Internal_GetPrevObjectIndex()
		{
			return this.PrevObjectIndex;
		}

		public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
		{
			this.PrevObjectIndex = PrevObjectIndex;
		}

		public bool Internal_GetDestroy()
		{
			return this.Destroy;
		}

		public bool Internal_GetTeleport()
		{
			return this.Teleport;
		}

		public void Internal_GetLocation(out Vector2 Location)
		{
			Location = this.Location;
		}

		public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox)
		{
			BoundingBox = this.BoundingBox;
		}

		public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox)
		{
			CollisionBox = this.CollisionBox;
		}

		public cGameObjectCollectionBase Internal_GetParentCollection()
		{
			return this.ParentCollection;
		}

		/// <summary>
		/// Teleport starts true, so the first Internal_UpdateWithCollisions treats any move from
		/// the default location as a jump and gives it no step movement.
		/// </summary>
		public void Internal_Initialize(cGameObjectCollection<oDestroyerRules> ParentCollection, cLayer Layer)
		{
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;
			this.PrevObjectIndex = -1;
			this.Teleport = true;
			this.Initialize();
			this.OldLocation = this.Location;
		}

		public void Internal_Kill()
		{
			this.Kill();
		}

		/// <summary>
		/// Internal_UpdateWithCollisions divides the frame's movement into CollisionStepMovement.
		/// Rewinding to OldLocation and adding that step NumberOfCollisionSteps times rebuilds the
		/// full move when nothing blocks it.
		/// </summary>
		public void Internal_PrepareForCollision()
		{
			this.Location = this.OldLocation;
		}

		public void Internal_DoCollisionStepMovement()
		{
			this.Location += this.CollisionStepMovement;
		}

		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
		{
			// Resolves against the tile map only when the object actually moved. The loop rescans
			// after each correction until a pass finds no solid overlap.
			BoundingBox2D boundingBox2D = new BoundingBox2D(ref this.CollisionBox, ref this.Location);
			if (this.ParentCollection.CollideWithTileMap && this.Layer.TileMap != null && this.Location != this.OldLocation)
			{
				cTileMap tileMap = this.Layer.TileMap;
				cTileSet tileSet = tileMap.TileSet;
				int tileWidth = tileSet.TileWidth;
				int tileHeight = tileSet.TileHeight;
				bool flag = false;
				while (!flag)
				{
					// Pixel bounds are converted to tile indices and clamped to the map, so a box
					// partly off the map checks only in-range tiles.
					int num = (int)boundingBox2D.X1 / tileWidth;
					int num2 = (int)boundingBox2D.Y1 / tileHeight;
					int num3 = (int)boundingBox2D.X2 / tileWidth;
					int num4 = (int)boundingBox2D.Y2 / tileHeight;
					if (num < 0)
					{
						num = 0;
					}
					if (num2 < 0)
					{
						num2 = 0;
					}
					if (num3 >= tileMap.Width)
					{
						num3 = tileMap.Width - 1;
					}
					if (num4 >= tileMap.Height)
					{
						num4 = tileMap.Height - 1;
					}
					// rows + columns is enough room, because only one leading column and one
					// leading row are gathered. The shared corner is added once.
					int num5 = num4 - num2 + 1 + (num3 - num + 1);
					if (Core.TilesToCheck.Length < num5)
					{
						Core.TilesToCheck = new Point[num5];
					}
					int num6 = 0;
					// Only the leading edges are gathered. For a move right and down over columns
					// 2–4 and rows 5–6 this gives (4,5), (4,6), (2,6) and (3,6); the row loop
					// skips column 4, which the column pass already added.
					if (this.CollisionStepMovement.X > 0f)
					{
						for (int i = num2; i <= num4; i++)
						{
							Core.TilesToCheck[num6++] = new Point(num3, i);
						}
					}
					else if (this.CollisionStepMovement.X < 0f)
					{
						for (int j = num2; j <= num4; j++)
						{
							Core.TilesToCheck[num6++] = new Point(num, j);
						}
					}
					if (this.CollisionStepMovement.Y > 0f)
					{
						int k = (this.CollisionStepMovement.X >= 0f) ? num : (num + 1);
						while (k <= ((this.CollisionStepMovement.X <= 0f) ? num3 : (num3 - 1)))
						{
							Core.TilesToCheck[num6++] = new Point(k, num4);
							k++;
						}
					}
					else if (this.CollisionStepMovement.Y < 0f)
					{
						int l = (this.CollisionStepMovement.X >= 0f) ? num : (num + 1);
						while (l <= ((this.CollisionStepMovement.X <= 0f) ? num3 : (num3 - 1)))
						{
							Core.TilesToCheck[num6++] = new Point(l, num2);
							l++;
						}
					}
					flag = true;
					for (int m = 0; m < num6; m++)
					{
						int x = Core.TilesToCheck[m].X;
						int y = Core.TilesToCheck[m].Y;
						// A TileID of ushort.MaxValue marks an empty cell.
						if (tileMap.Map[x, y].TileID != ushort.MaxValue)
						{
							eTileSolidity solidity = tileSet.TileList[(int)tileMap.Map[x, y].TileID].Solidity;
							if (solidity == eTileSolidity.Solid)
							{
								// num7 and num8 are the pushes needed to leave the tile on each
								// axis. num9 and num10 turn them into fractions of a step, and a
								// zero step on an axis gives float.MaxValue so that axis is never
								// chosen.
								float num7;
								if (this.CollisionStepMovement.X > 0f)
								{
									num7 = -(boundingBox2D.X2 - (float)(x * tileWidth));
								}
								else
								{
									num7 = (float)((x + 1) * tileWidth) - boundingBox2D.X1;
								}
								float num8;
								if (this.CollisionStepMovement.Y > 0f)
								{
									num8 = -(boundingBox2D.Y2 - (float)(y * tileHeight));
								}
								else
								{
									num8 = (float)((y + 1) * tileHeight) - boundingBox2D.Y1;
								}
								float num9 = (this.CollisionStepMovement.X == 0f) ? float.MaxValue : Math.Abs(num7 / this.CollisionStepMovement.X);
								float num10 = (this.CollisionStepMovement.Y == 0f) ? float.MaxValue : Math.Abs(num8 / this.CollisionStepMovement.Y);
								// If the neighbouring tile behind the hit face is also solid, that
								// face is inside a wall or floor. The push on that axis is ruled
								// out, so a move sliding along a floor is not pushed sideways by a
								// seam.
								if (this.CollisionStepMovement.X != 0f)
								{
									if (this.CollisionStepMovement.Y > 0f)
									{
										if (y - 1 >= 0 && tileMap.Map[x, y - 1].TileID != ushort.MaxValue)
										{
											eTileSolidity solidity2 = tileSet.TileList[(int)tileMap.Map[x, y - 1].TileID].Solidity;
											if (solidity2 == eTileSolidity.Solid)
											{
												num10 = float.MaxValue;
											}
										}
									}
									else if (this.CollisionStepMovement.Y < 0f && y + 1 < tileMap.Height && tileMap.Map[x, y + 1].TileID != ushort.MaxValue)
									{
										eTileSolidity solidity3 = tileSet.TileList[(int)tileMap.Map[x, y + 1].TileID].Solidity;
										if (solidity3 == eTileSolidity.Solid)
										{
											num10 = float.MaxValue;
										}
									}
								}
								if (this.CollisionStepMovement.Y != 0f)
								{
									if (this.CollisionStepMovement.X > 0f)
									{
										if (x - 1 >= 0 && tileMap.Map[x - 1, y].TileID != ushort.MaxValue)
										{
											eTileSolidity solidity4 = tileSet.TileList[(int)tileMap.Map[x - 1, y].TileID].Solidity;
											if (solidity4 == eTileSolidity.Solid)
											{
												num9 = float.MaxValue;
											}
										}
									}
									else if (this.CollisionStepMovement.X < 0f && x + 1 < tileMap.Width && tileMap.Map[x + 1, y].TileID != ushort.MaxValue)
									{
										eTileSolidity solidity5 = tileSet.TileList[(int)tileMap.Map[x + 1, y].TileID].Solidity;
										if (solidity5 == eTileSolidity.Solid)
										{
											num9 = float.MaxValue;
										}
									}
								}
								// The object is pushed out along the axis with the smaller
								// fraction, with CollisionResponseBias added away from the tile.
								if (num9 < num10)
								{
									this.Location.X = this.Location.X + (num7 + ((this.CollisionStepMovement.X > 0f) ? (-Core.CollisionResponseBias) : Core.CollisionResponseBias));
								}
								else
								{
									this.Location.Y = this.Location.Y + (num8 + ((this.CollisionStepMovement.Y > 0f) ? (-Core.CollisionResponseBias) : Core.CollisionResponseBias));
								}
								flag = false;
								break;
							}
							// A one-way top only catches a downward move whose box bottom, before
							// this step, was at or above the tile's top. Upward moves and moves
							// already below the top pass through.
							if (solidity == eTileSolidity.OneWayTop && this.CollisionStepMovement.Y > 0f && y == num4 && boundingBox2D.Y2 - this.CollisionStepMovement.Y <= (float)(y * tileHeight))
							{
								// Projects the X position back to the moment the bottom met the
								// tile top, so the landing test uses where the box crossed, not
								// where it ended.
								float num11 = this.Location.X - this.CollisionStepMovement.X / this.CollisionStepMovement.Y * (boundingBox2D.Y2 - (float)(y * tileHeight));
								if (num11 + this.CollisionBox.X1 < (float)((x + 1) * tileWidth) && num11 + this.CollisionBox.X2 > (float)(x * tileWidth))
								{
									this.Location.Y = (float)(y * tileHeight) - this.CollisionBox.Y2 - Core.CollisionResponseBias;
									flag = false;
								}
							}
						}
					}
					boundingBox2D.Set(ref this.CollisionBox, ref this.Location);
				}
			}
			// Each listed type's collection checks this object against its own members on the same
			// layer, passing this by reference.
			if (this.ParentCollection.CollideWithObjectTypes != null)
			{
				foreach (Type key in this.ParentCollection.CollideWithObjectTypes)
				{
					Core.GameObjects.GameObjectCollections[key].CollisionCheckOnLayer<oDestroyerRules>(ref this, ObjectIndex, LayerIndex);
				}
			}
		}

		public void Internal_Update()
		{
			this.Update();
		}

		public void Internal_LateUpdate()
		{
		}

		/// <summary>
		/// OldLocation is captured before Update so the frame's movement can be measured. For
		/// example, a move of (30, 0) with 3 collision steps gives a step of (10, 0).
		/// </summary>
		public void Internal_UpdateWithCollisions()
		{
			this.OldLocation = this.Location;
			this.Update();
			if (this.Teleport)
			{
				this.Teleport = false;
				this.OldLocation = this.Location;
			}
			this.CollisionStepMovement = ((this.Location != this.OldLocation) ? ((this.Location - this.OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero);
		}

		public void Internal_Draw()
		{
			Display.LocalLocation = this.Location;
			this.Draw();
		}

		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
		{
		}

		/// <summary>
		/// Set once in Internal_Initialize; it also decides whether tile and object collisions run.
		/// </summary>
		private cGameObjectCollection<oDestroyerRules> ParentCollection;

		/// <summary>
		/// The layer this object lives on. Initialize and Update add every spawned object to it.
		/// </summary>
		public cLayer Layer;

		private int PrevObjectIndex;

		private Vector2 OldLocation;

		public Vector2 CollisionStepMovement;

		/// <summary>
		/// Setting this flags the object for removal; it is set on every level-load path in Update.
		/// </summary>
		public bool Destroy;

		public bool Teleport;

		public Vector2 Location;

		public BoundingBox2D BoundingBox;

		public BoundingBox2D CollisionBox;

		private cSprite gradient;

		/// <summary>
		/// Set on player death or a skip, and never cleared within this object. It stops the
		/// spawners and switches the camera to the upward pan.
		/// </summary>
		private bool gameOver;

		/// <summary>
		/// True during the opening camera pan; while set, the clock and the spawners do not run.
		/// </summary>
		private bool begin;

		public bool menu;

		public bool destroyerOn;

		private bool fadeOut;

		private bool loadDestroyer;

		private bool loadWoe;

		private bool loadXan;

		private bool loadHall;

		private float camSpeed;

		/// <summary>
		/// This and the next four fields hold indices returned by AddGameObject, used to reach the
		/// logo, sword, shine and star particles in particleBehindCollection.
		/// </summary>
		private int tinyBLogo;

		private int dxLogo;

		private int dxSword;

		private int dxShine;

		private int bigStar;

		private float starAngle;

		private float starScale;

		private bool starTrigger;

		public bool mainMenu;

		public bool adventureMenu;

		public bool continueMenu;

		public bool optionMenu;

		/// <summary>
		/// The cursor index for whichever menu is active. Each menu wraps it to its own item count.
		/// </summary>
		public int menuItem;

		private float menuHoldButtonTimer;

		/// <summary>
		/// Menu opacity. Input is accepted only at 255, and every menu change resets it to 0 for a
		/// new fade-in.
		/// </summary>
		public float menuAlpha;

		/// <summary>
		/// Each rate and time pair is a spawn interval and its accumulator, both in seconds; a rate
		/// of 0 turns that spawner off.
		/// </summary>
		private float gobboRate;

		private float gobboTime;

		private float climbGobboTime;

		private float climbGobboRate;

		private float gobArcherRate;

		private float gobArcherTime;

		private float gobArmorRate;

		private float gobArmorTime;

		private float giantRate;

		private float giantTime;

		/// <summary>
		/// Shared by the intro fade-in and the menu fade-out; the menu branch zeroes it before any
		/// fade-out starts.
		/// </summary>
		private float fadeTime;

		public float totalTime;

		/// <summary>
		/// Seconds survived since the intro ended. It is copied into Game1's game time every frame
		/// and compared with bestDestroyerTime at death.
		/// </summary>
		public float currentTime;

		public float bestTime;

		private int totalKills;

		private int bestKills;

		private bool showTime;

		private bool continueGame;

		/// <summary>
		/// Elapsed seconds for the current frame, read from Core.TimeElapsed at the start of
		/// Update.
		/// </summary>
		private float time;

		private int scale;

		/// <summary>
		/// Latches so the pan song is started only once per game over.
		/// </summary>
		private bool panUp;

		private float handyTimer;

		/// <summary>
		/// Makes the menu preselect item 1 the first time it opens; it is cleared once used.
		/// </summary>
		private bool rememberDestroyerMode;
	}
}
