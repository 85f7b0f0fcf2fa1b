/*
 * Drives a small flying enemy ship built from three sprites: a body, an ape rider and a turret.
 * Once the camera nears its spawn point it enters the screen and glides to its spawn height. It
 * then drifts with the scrolling camera, swings its turret toward the player within clamped arcs,
 * and fires a three-shot burst after each three-second wait. At zero hp it trails smoke and
 * explosions for two seconds, then bursts into a ring of particles and destroys itself. The engine
 * drives it through the Internal_ members: Initialize, then Update, then tile and object collision
 * resolution that calls Collide. Initialize also registers a companion oEnemyImpact whose index is
 * kept in myImpact.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
	/// <summary>
	/// The Internal_ members at the end implement IGameObject over this struct and forward to the
	/// private Initialize, Update, Draw and Collide.
	/// </summary>
	public struct oMiniShip : IGameObject<oMiniShip>
	{
		Quail2D.cSprite body;
		Quail2D.cSprite ape;
		Quail2D.cSprite turret;
		/// <summary>
		/// The spawner sets these public flags. fromTop makes the ship enter from the camera's top
		/// edge. fromLeft makes it spawn behind the camera and fly right. upSideDown flips the
		/// sprites and mirrors the turret arcs. stationary skips position integration.
		/// </summary>
		public bool fromTop;
		public bool fromLeft;
		public bool upSideDown;
		public bool stationary;
		int scale;
		/// <summary>
		/// Set to 3 in Initialize. Collide subtracts damage from it, and Update starts the death
		/// sequence once it is zero or less.
		/// </summary>
		public int hp;
		bool playerDead;
		/// <summary>
		/// Update clears this each frame, and Collide returns immediately while it is true.
		/// </summary>
		bool handled;
		/// <summary>
		/// Holds this frame's Core.TimeElapsed, which scales every timer, acceleration and movement
		/// in Update.
		/// </summary>
		float time;
		/// <summary>
		/// The sword attackNum that last damaged the ship; it starts at -1. Because of this, each
		/// sword attack can land at most once.
		/// </summary>
		int hitNum;
		/// <summary>
		/// Does the same job as hitNum, but for attacks from oEnemyImpact objects.
		/// </summary>
		int impactNum;
		public bool hit;
		/// <summary>
		/// Used as the alpha value of every sprite's tint colour.
		/// </summary>
		float alpha;
		/// <summary>
		/// Knockback passed to GetHit when the ship touches the player, cat or bee. Initialize also
		/// copies it to the companion impact.
		/// </summary>
		Vector2 power;
		public float vspeed;
		public float hspeed;
		float gravity;
		/// <summary>
		/// Brief sword cooldown. Collide sets it to 0.1 after a sword hit, and Update counts it
		/// down.
		/// </summary>
		float hitTime;
		public int points;
		float resistX;
		float resistY;
		/// <summary>
		/// -1 when the player is to the left and 1 otherwise. It is 0 only until Initialize chooses
		/// a side.
		/// </summary>
		int facing;
		/// <summary>
		/// Index of this ship's own oEnemyImpact in enemyImpactCollection.
		/// </summary>
		int myImpact;
		/// <summary>
		/// Current turret angle in degrees, kept in [0,360) and turned gradually toward the player.
		/// </summary>
		float shotAngle;
		bool dead;
		/// <summary>
		/// Becomes true once the camera reaches the spawn point, and never turns false again.
		/// </summary>
		bool active;
		float hitTimer;
		/// <summary>
		/// Hides ships that enter from the left until they activate. Collide also ignores all
		/// contacts while it is false.
		/// </summary>
		bool drawMe;
		/// <summary>
		/// The spawn height, captured when the ship activates. The ship then eases vertically back
		/// to it.
		/// </summary>
		float targY;
		/// <summary>
		/// Counts up only while no attack is running. Past 3 it starts an attack; below 1.5 it also
		/// picks the ape's idle animation.
		/// </summary>
		float attackTimer;
		bool attack;
		float burstTimer;
		float burstDelay;
		float shotTimer;
		float shotDelay;
		int shotsFired;
		int burstsFired;
		int howManyBursts;
		int howManyShots;
		float smokeTimer;
		float deathTimer;
		float explosionTimer;
		/// <summary>
		/// Reads Location and fromLeft, so the spawner must set them before the object is added.
		/// </summary>
		private void Initialize()
		{
			body = default(cSprite);
			body.Init(Game1.instance.miniShip, 0, 0, 2);
			ape = default(cSprite);
			ape.Init(Game1.instance.miniShip, 0, 0, 4);
			turret = default(cSprite);
			turret.Init(Game1.instance.miniShip, 0, 0, 3);

			// alpha is 3 here and never changes in this struct.
			alpha = 3;
			scale = Game1.instance.scale;
			hitNum = -1;
			impactNum = -1;
			gravity = (500 * scale);
			resistX = (-10 * scale);
			resistY = (-30 * scale);
			power.Y = -80 * scale;
			power.X = 70 * scale;
			gravity = 400 * scale;
			
			// A preset facing is kept. When it is 0, the ship faces the player, who is read as
			// entry 0 of tinyBCollection.
			if (facing == 0)
			{
				if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
				{
					facing = -1;
				}
				else { facing = 1; }
			}
			points = 150;
			hp = 3;
			
			// Ships that do not come from the left are visible right away. fromLeft ships stay
			// hidden until Update activates them.
			if (!fromLeft)
			{
				drawMe = true;
			}
		

			

			// The local collision box, measured around Location and scaled by scale.
			CollisionBox = new BoundingBox2D(-14 * scale, -9 * scale, 15 * scale, 12 * scale);
			
			// The companion impact starts at the ship's position. Layer must already be set here,
			// which Internal_Initialize does before calling this method.
			oEnemyImpact temp1 = new oEnemyImpact();
			temp1.Location = new Vector2(Location.X, Location.Y);
			
			myImpact = Core.GameObjects.AddGameObject(ref temp1, Layer);
			
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
			// Storing its own index as id lets Collide recognise the ship's own impact and skip
			// it.
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
		}

		/// <summary>
		/// Runs once per frame. It handles timers, facing, activation, vertical easing, sprite
		/// flips, turret aim, attacks, hit recovery, death, off-screen removal, movement, and
		/// finally sprite updates, which also rebuild BoundingBox.
		/// </summary>
		private void Update()
		{
			
			time = Core.TimeElapsed;
			handled = false;
			// One tile of 16 pixels times scale, used as a screen margin. With scale 2 it is 32.
			float tileSize = scale * 16;
			if (hitTime > 0)
			{
				hitTime -= time;
			}
			
			if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
			{
				playerDead = true;
			}
			Vector2 playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
			// Facing follows the player only while the ship is alive, so a dying ship keeps its
			// last orientation.
			if (!dead)
			{
				if (playerLoc.X < Location.X)
				{
					facing = -1;
				}
				else
				{
					facing = 1;
				}
			}
			
			if (!active)
			{
				
				// Activates when the ship is within 1280 plus two tiles of the camera's X. With
				// scale 2 that means Location.X <= camera X + 1344. The ship then moves to the
				// camera's top edge or 600 below the camera Y, unless it is stationary, and glides
				// back to targY.
				if (!fromLeft && Location.X <= Game1.instance.mainCamera.CameraPosition.X + 1280 + 2 * tileSize)
				{
					
					active = true;
					targY = Location.Y;
					if (fromTop)
					{
						Location.Y = Game1.instance.mainCamera.CameraPosition.Y;
					}
					else if (!stationary)
					{
						Location.Y = Game1.instance.mainCamera.CameraPosition.Y + 600;
					}
				}
				else if (fromLeft && Location.X <= Game1.instance.mainCamera.CameraPosition.X - 3 * tileSize)
				{
					
					active = true;
					drawMe = true;
					targY = Location.Y;
					Location.Y = Game1.instance.mainCamera.CameraPosition.Y;
				}
			}

			
			if (active)
			{
				// The base speed is scaled twice and the camera's camSpeed is added. With scale 2:
				// -10*2 = -20, then *2 = -40, then plus camSpeed. A fromLeft ship uses +15, which
				// gives +60 before camSpeed.
				float hSpeed = -10 * scale;
				if (fromLeft)
				{
					hSpeed = 15 * scale;
				}
				this.hspeed = hSpeed * scale;
				this.hspeed += Game1.instance.cameraCollection.GameObjectsList[0].camSpeed;
				float accel = 40 * scale;
				float yAdjSpeed = 30 * scale;
				
				// While alive, vspeed accelerates toward targY at accel, up to yAdjSpeed. If the
				// next step would pass targY, the ship snaps to it and stops. With scale 2 that is
				// 80 acceleration and a cap of 60.
				if (!dead)
				{
					if (Location.Y > targY)
					{
						if (vspeed > -yAdjSpeed)
						{
							vspeed -= accel * time;
						}
						if (Location.Y + vspeed * time < targY)
						{
							Location.Y = targY;
							vspeed = 0;
						}
					}
					if (Location.Y < targY)
					{
						if (vspeed < yAdjSpeed)
						{
							vspeed += accel * time;
						}
						if (Location.Y + vspeed * time > targY)
						{
							Location.Y = targY;
							vspeed = 0;
						}
					}
				}
			}
			// Facing right mirrors the body and ape. The turret is always mirrored horizontally,
			// and its vertical flip depends on the facing.
			if (facing == 1)
			{
				body.HorzFlip = true;
				ape.HorzFlip = true;
				turret.HorzFlip = true;
				turret.VertFlip = false;
			}
			else
			{
				body.HorzFlip = false;
				ape.HorzFlip = false;
				turret.HorzFlip = true;
				turret.VertFlip = true;
			}
			// Upside-down ships flip the body and ape vertically and invert whichever vertical
			// flip the turret already has.
			if (upSideDown)
			{
				body.VertFlip = true;
				ape.VertFlip = true;
				turret.VertFlip = !turret.VertFlip;
			}

			//targetting/movement
			turret.SpriteTransform.Origin.X = 12 * scale * facing;
			// The turret pivot sits 12*scale toward the facing side and 4*scale up. Both aiming
			// and shot spawning offset from this pivot.
			turret.SpriteTransform.Origin.Y = -4 * scale;
			// Angle in degrees from the turret pivot toward the player. With Y pointing down, a
			// player straight left gives 180 and one straight below gives 90. The next line folds
			// it into [0,360).
			float targetAngle = MathHelper.ToDegrees((float)Math.Atan2((playerLoc.Y - Location.Y + turret.SpriteTransform.Origin.Y),
			                                                           (playerLoc.X - Location.X + turret.SpriteTransform.Origin.X)));
			targetAngle = (targetAngle + 360) % 360;
			// Clamps aim to an arc. Upright: 170–260 facing left, or 280–360 and 0–10 facing
			// right. Upside down: 100–190 facing left, or 350–360 and 0–80 facing right. Upright
			// facing right, a target of 200 becomes 280 and one of 90 becomes 10.
			if (upSideDown)
			{
				if (facing == -1)
				{
					if (targetAngle > 190)
					{
						targetAngle = 190;
					}
					if (targetAngle < 100)
					{
						targetAngle = 100;
					}
				}
				else
				{
					if (targetAngle > 80 && targetAngle < 180)
					{
						targetAngle = 80;
					}
					if (targetAngle < 350 && targetAngle >= 180)
					{
						targetAngle = 350;
					}
				}
			}
			else
			{
				if (facing == -1)
				{
					if (targetAngle > 260)
					{
						targetAngle = 260;
					}
					if (targetAngle < 170)
					{
						targetAngle = 170;
					}
				}
				else
				{
					if (targetAngle < 280 && targetAngle > 180)
					{
						targetAngle = 280;
					}
					if (targetAngle > 10 && targetAngle <= 180)
					{
						targetAngle = 10;
					}
				}
			}


			// The turret turns at 180 degrees times time, in the direction opposite the sign of
			// AngleDifference. If a step flips that sign, it snaps to targetAngle rather than
			// overshoot.
			float angleDiff = Helper.AngleDifference(targetAngle, shotAngle);
			float turnSpeed = 180;
			if (angleDiff != 0 && !dead)
			{
				float newAngle = (shotAngle + turnSpeed * (angleDiff > 0 ? -1 : 1) * time);
				
				newAngle = (newAngle + 360) % 360;
				
				
				var newAngleDiff = Helper.AngleDifference(targetAngle, newAngle);
				if ((angleDiff > 0 && newAngleDiff < 0) || (angleDiff < 0 && newAngleDiff > 0))
				{
					newAngle = targetAngle;
				}
				shotAngle = newAngle;
			}
			
			// After more than 3 of accumulated time, it schedules one burst of three shots, 0.2
			// apart, with no delay before the burst.
			if (!attack && active && !dead)
			{
				
				attackTimer += time;
				if (attackTimer > 3)
				{
					attackTimer = 0;
					attack = true;
					howManyBursts = 1;
					howManyShots = 3;
					burstDelay = 0;
					shotDelay = 0.2F;

				}
				
			}
			
			//set up attack
			if (attack)
			{
				// burstTimer gates each burst and shotTimer spaces the shots. When shotsFired
				// reaches howManyShots, one burst is counted. When burstsFired reaches
				// howManyBursts, the attack ends and attackTimer resumes. Here the three shots
				// land about 0.2, 0.4 and 0.6 after the start.
				burstTimer += time;
				if (burstTimer >= burstDelay)
				{
					shotTimer += time;
					if (shotTimer >= shotDelay)
					{
						oShot temp1 = new oShot();
						// The muzzle sits 16*scale from the turret pivot along shotAngle. It uses
						// the positive offset when the turret is mirrored, which Update always
						// sets.
						temp1.Location = new Vector2(Location.X + turret.SpriteTransform.Origin.X + (float)Math.Cos(MathHelper.ToRadians(shotAngle)) * (turret.HorzFlip ? 16 * scale : -16 * scale),
						                             Location.Y + turret.SpriteTransform.Origin.Y + (float)Math.Sin(MathHelper.ToRadians(shotAngle)) * (turret.HorzFlip ? 16 * scale : -16 * scale));
						temp1.angle = shotAngle;
						temp1.CollisionBox = new BoundingBox2D(-3 * scale, -3 * scale, 3 * scale, 3 * scale);
						temp1.sheet = Game1.instance.objects16x16;
						temp1.spriteSeq = 65;
						temp1.power = new Vector2(40 * scale, -60 * scale);
						// Shot speed is 135*scale. The camera speed is added only when facing
						// right.
						temp1.speed = 135 * scale + (facing == 1 ? Game1.instance.cameraCollection.GameObjectsList[0].camSpeed : 0);
														   
						Core.GameObjects.AddGameObject(ref temp1, Layer);
						
						shotTimer = 0;
						shotsFired++;
					}
					if (shotsFired >= howManyShots)
					{
						burstTimer = 0;
						shotsFired = 0;
						burstsFired++;
					}
					if (burstsFired >= howManyBursts)
					{
						attack = false;
						burstsFired = 0;
					}
				}
				
			}			
			// hit lasts 0.75 while alive. During that time Collide does no contact damage to the
			// player, cat or bee.
			if (hit) hitTimer += time;
			if (hitTimer >= 0.75F && !dead)
				{
					hit = false;
					hitTimer = 0;
				}
			// On the first frame at zero hp, one debris particle (sheet miniShip, sequence 5) is
			// thrown up and away from the facing side. After that the ship sinks, emits smoke
			// every 0.2 and explosions every 0.1 inside its collision box, and after 2 releases
			// rings of particles and sets Destroy.
			if (hp <= 0)
			{
				if (!dead)
				{
					pParticle temp1 = new pParticle();
					temp1.sheet = Game1.instance.miniShip;
					temp1.spriteSeq = 5;
					temp1.vspeed = -160 * scale;
					temp1.hspeed = -70 * scale * facing;
					temp1.gravity = 500 * scale;
					temp1.Location = new Vector2(Location.X, Location.Y);
					temp1.alpha = 255F;
					int newP = Core.GameObjects.AddGameObject(ref temp1, Layer);
					Game1.instance.particleCollection.GameObjectsList[newP].sprite.HorzFlip = Core.RandomChance(50);
					Game1.instance.particleCollection.GameObjectsList[newP].sprite.VertFlip = Core.RandomChance(50);
				}

				dead = true;
				// Vertical easing is skipped once dead, so this keeps adding downward speed every
				// frame.
				vspeed += 60 * time;
				smokeTimer -= time;
				explosionTimer -= time;
				deathTimer += time;
				// smokeTimer and explosionTimer start at 0, so the first smoke puff and explosion
				// appear on the first dying frame.
				if (smokeTimer <= 0)
				{
					pParticle temp1 = new pParticle();
					temp1.sheet = Game1.instance.objects16x16;
					temp1.spriteSeq = 11;
					temp1.vspeed = -25 * scale;
					temp1.hspeed = Core.RandomFloat(12, 30) * scale;
					temp1.Location = new Vector2(Location.X - 10 * scale * facing, Location.Y);
					temp1.alpha = 225F;
					temp1.alphaDecay = Core.RandomFloatRange(200, 220);
					int newP = Core.GameObjects.AddGameObject(ref temp1, Layer);
					Game1.instance.particleCollection.GameObjectsList[newP].sprite.HorzFlip = Core.RandomChance(50);
					Game1.instance.particleCollection.GameObjectsList[newP].sprite.VertFlip = Core.RandomChance(50);
					smokeTimer = 0.2F;
				}
				if (explosionTimer <= 0)
				{
					pParticle temp1 = new pParticle();
					temp1.sheet = Game1.instance.objects16x16;
					temp1.spriteSeq = 34;
					temp1.Location = new Vector2(Location.X + Core.RandomFloat(CollisionBox.X1, CollisionBox.X2), Location.Y + Core.RandomFloat(CollisionBox.Y1, CollisionBox.Y2));
					temp1.alpha = 255F;
					temp1.dieAfterAnimating = true;
					int newP = Core.GameObjects.AddGameObject(ref temp1, Layer);
					Game1.instance.particleCollection.GameObjectsList[newP].sprite.HorzFlip = Core.RandomChance(50);
					Game1.instance.particleCollection.GameObjectsList[newP].sprite.VertFlip = Core.RandomChance(50);
					explosionTimer = 0.1F;
				}
				if (deathTimer > 2)
				{
					int numParts = 6;
					for (int C = 0; C < numParts; C++)
					{

						float offset = Core.RandomFloat(0, (float)(numParts / 360));
						pParticle temp2 = new pParticle();
						temp2.sheet = Game1.instance.objects16x16;
						temp2.spriteSeq = 34;
						// Particles are spread evenly by index. For 6 particles the angles are 0,
						// 60, 120, 180, 240 and 300.
						temp2.angle = ((360 / numParts) * C) + offset;
						temp2.speed = 110 * scale;
						// The last particle starts at the ship's centre. The others start 5–18
						// pixels out along their own angle.
						if (C == numParts - 1)
						{
							temp2.Location = Location;
						}
						else
						{
							temp2.Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(temp2.angle)) * Core.RandomFloat(5, 18),
							                             Location.Y + (float)Math.Sin(MathHelper.ToRadians(temp2.angle)) * Core.RandomFloat(5, 18));
						}
						temp2.alpha = 255F;
						temp2.dieAfterAnimating = true;
						int newP = Core.GameObjects.AddGameObject(ref temp2, Layer);
						Game1.instance.particleCollection.GameObjectsList[newP].sprite.HorzFlip = Core.RandomChance(50);
						Game1.instance.particleCollection.GameObjectsList[newP].sprite.VertFlip = Core.RandomChance(50);
					}
					numParts = 16;
					for (int C = 0; C < numParts; C++)
					{

						float offset = Core.RandomFloat(0, (float)(numParts / 360));
						pParticle temp2 = new pParticle();
						temp2.sheet = Game1.instance.objects16x16;
						temp2.spriteSeq = 11;
						temp2.angle = ((360 / numParts) * C) + offset;
						temp2.speed = 70 * scale;
						temp2.gravity = -50 * scale;
						if (C == numParts - 1)
						{
							temp2.Location = Location;
						}
						else
						{
							temp2.Location = new Vector2(Location.X + (float)Math.Cos(MathHelper.ToRadians(temp2.angle)) * Core.RandomFloat(5, 18),
							                             Location.Y + (float)Math.Sin(MathHelper.ToRadians(temp2.angle)) * Core.RandomFloat(5, 18));
						}
						temp2.alpha = 255F;
						temp2.alphaDecay = Core.RandomFloatRange(180, 200);
						int newP = Core.GameObjects.AddGameObject(ref temp2, Layer);
						Game1.instance.particleCollection.GameObjectsList[newP].sprite.HorzFlip = Core.RandomChance(50);
						Game1.instance.particleCollection.GameObjectsList[newP].sprite.VertFlip = Core.RandomChance(50);
					}
					Destroy = true;
				}
			}

			
			// Removes the ship once it is two tiles past the camera's left edge, or for fromLeft
			// ships two tiles past the right edge at 1280.
			if (active)
			{
				if (Location.X < Game1.instance.mainCamera.CameraPosition.X - 2 * tileSize && !fromLeft)
				{
					Destroy = true;
				}
				if (Location.X > Game1.instance.mainCamera.CameraPosition.X + 2 * tileSize + 1280 && fromLeft)
				{
					Destroy = true;
				}
			}
			//acceleration/movement

			if (!stationary)
			{
				Location.X += hspeed * time;
				Location.Y += vspeed * time;
			}
			// The ape plays animation 0 while attacking, 1 during the first 1.5 of the wait, and 4
			// for the rest of the wait.
			if (attack)
			{
				ape.RunAnimation(0);
			}
			else if (attackTimer < 1.5F)
			{
				ape.RunAnimation(1);
			}
			else
			{
				ape.RunAnimation(4);
			}
			// The body sets BoundingBox and the ape and turret expand it, so the body must come
			// first for the box to cover all three sprites.
			body.TintColor = new Color(1, 1, 1, alpha);
			body.Update();
			body.SetBoundingBox(ref BoundingBox);
			ape.TintColor = new Color(1, 1, 1, alpha);
			ape.Update();
			ape.ExpandBoundingBox(ref BoundingBox);
			turret.SpriteTransform.Rotation = shotAngle;
			turret.TintColor = new Color(1, 1, 1, alpha);
			turret.Update();
			turret.ExpandBoundingBox(ref BoundingBox);
		}

		/// <summary>
		/// The turret is drawn before the body, so the body is drawn over it. The ape is not drawn
		/// once the ship is dead.
		/// </summary>
		private void Draw()
		{
			if (drawMe)
			{
				turret.Draw();
				body.Draw();


				if (!dead)
				{
					ape.Draw();
				}
				
			}
		}
		/// <summary>
		/// Called for each overlapping object. It applies sword hits and other enemies' impact
		/// hits, and deals contact damage to the player, cat and bee.
		/// </summary>
		private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
		{
			if (handled || !drawMe)
			{
				return;
			}
			// A sword hit needs a hurtful sword box with a new attackNum, a living ship and an
			// expired hitTime. It subtracts sDamage, flags the sword box's hitSomething and starts
			// a 0.1 cooldown.
			if (GameObject.GetType() == typeof(oSwordBox) && (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful) && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead && hitTime <= 0)
			{
				hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
				Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
				oHitStar temp = new oHitStar();
				temp.Location = starLoc;
				Core.GameObjects.AddGameObject(ref temp, Layer);
				Game1.SFX.Play(Game1.SFX.enemyHit);
				hit = true;
				hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
				Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
				hitTime = 0.1F;
				// Points go to the current score, the pending score and the boss points, and a
				// score popup appears at the hit star. Zeroing points stops a second award.
				if (points > 0 && hp <= 0)
				{
					Game1.instance.currentScore += points;
					Game1.instance.pointsToAddToScore += points;
					Game1.instance.bossPoints += points;
					pScoreItem temp3 = new pScoreItem();
					temp3.points = points;
					temp3.Location = starLoc;
					Core.GameObjects.AddGameObject(ref temp3, Layer);
					points = 0; //so we don't gain multiple times should all 3 hit
				}
			}
			// Contact hurts the player only while the ship is alive and not in hit recovery, and
			// the player is not invincible, hit or dead.
			if (GameObject.GetType() == typeof(oTinyB) && !hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
			{
				Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
			}
			// Cats and bees are hit only while ride is true.
			if (GameObject.GetType() == typeof(oCat) && !hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
			{
				Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
			}
			if (GameObject.GetType() == typeof(oBee) && !hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
			{
				Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
			}
			// Impacts from other enemies count only if they are hurtful, carry a new attackNum,
			// are not this ship's own impact, and this ship's own impact is not hurtful. A zero
			// sDamage still deals 1. No hitTime cooldown applies.
			if (GameObject.GetType() == typeof(oEnemyImpact) && (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful) && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
			{
				impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
				Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
				oHitStar temp = new oHitStar();
				temp.Location = starLoc;
				Core.GameObjects.AddGameObject(ref temp, Layer);
				Game1.SFX.Play(Game1.SFX.enemyHit);
				hp -= Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage != 0 ? Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage : 1;
				hit = true;
				
				if (points > 0 && hp <= 0)
				{
					Game1.instance.currentScore += points;
					Game1.instance.pointsToAddToScore += points;
					Game1.instance.bossPoints += points;
					pScoreItem temp3 = new pScoreItem();
					temp3.points = points;
					temp3.Location = starLoc;
					Core.GameObjects.AddGameObject(ref temp3, Layer);
					points = 0; //so we don't gain multiple times should all 3 hit
				}
			}
		}

		#region IGameObject

		#region Fields





		#endregion Fields



		#region Default Values









		/// <summary>
		/// World position. CollisionBox and the sprites are placed relative to it.
		/// </summary>
		public Vector2 Location;
		/// <summary>
		/// Rebuilt from the three sprites at the end of every Update.
		/// </summary>
		public BoundingBox2D BoundingBox;
		public BoundingBox2D CollisionBox;

		#endregion Default Values


		cGameObjectCollection<oMiniShip> ParentCollection;
		public cLayer Layer;
		int PrevObjectIndex;
		/// <summary>
		/// Position before this frame's Update. Collision resolution replays movement from here.
		/// </summary>
		Vector2 OldLocation;
		/// <summary>
		/// One collision step's share of this frame's displacement.
		/// </summary>
		public Vector2 CollisionStepMovement;

		public bool Destroy;
		/// <summary>
		/// True after initialization, so the first UpdateWithCollisions treats the spawn as a jump
		/// with no movement to sweep.
		/// </summary>
		public bool Teleport;

		#region Interface

		#region Internal

		public int Internal_GetPrevObjectIndex()
		{
			return PrevObjectIndex;
		}

		public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
		{
			this.PrevObjectIndex = PrevObjectIndex;
		}

		public bool Internal_GetDestroy()
		{
			return Destroy;
		}

		public bool Internal_GetTeleport()
		{
			return Teleport;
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
			return ParentCollection;
		}

		/// <summary>
		/// Sets the parent collection and Layer before Initialize, which adds the companion impact
		/// to Layer. It copies OldLocation afterwards, so the first frame starts from the spawn
		/// position.
		/// </summary>
		public void Internal_Initialize(cGameObjectCollection<oMiniShip> ParentCollection, cLayer Layer)
		{
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;

			PrevObjectIndex = -1;
			Teleport = true;

			Initialize();

			OldLocation = Location;
		}

		public void Internal_Kill()
		{
		}

		/// <summary>
		/// Rewinds to the start-of-frame position, so movement can be reapplied in
		/// CollisionStepMovement increments.
		/// </summary>
		public void Internal_PrepareForCollision()
		{
			Location = OldLocation;
		}

		public void Internal_DoCollisionStepMovement()
		{
			Location += CollisionStepMovement;
		}

		/// <summary>
		/// Pushes the collision box out of solid and one-way tiles, then asks each listed object
		/// collection to test this ship on the same layer.
		/// </summary>
		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
		{
			BoundingBox2D CollisionBoxWorld = new BoundingBox2D(ref CollisionBox, ref Location);

			#region Check Collisions With Tile Map
			if (ParentCollection.CollideWithTileMap)
			{
				if (Layer.TileMap != null)
				{
					// A ship that has not moved this frame skips the tile checks.
					if (Location != OldLocation)
					{
						#region Setup
						cTileMap TileMap = Layer.TileMap;
						cTileSet TileSet = TileMap.TileSet;

						int TileWidth = TileSet.TileWidth;
						int TileHeight = TileSet.TileHeight;

						bool Resolved = false;
						#endregion Setup

						while (!Resolved)
						{
							// Converts the world box to tile indices, which are then clamped to
							// the map.
							int FirstHorzGridLocation = (int)CollisionBoxWorld.X1 / TileWidth;
							int FirstVertGridLocation = (int)CollisionBoxWorld.Y1 / TileHeight;
							int LastHorzGridLocation = (int)CollisionBoxWorld.X2 / TileWidth;
							int LastVertGridLocation = (int)CollisionBoxWorld.Y2 / TileHeight;

							#region Check ( -=- ~=~ -=- ~=~ -=- ) - - - =~= - - - ( -=- ~=~ -=- ~=~ -=- )
							if (FirstHorzGridLocation < 0)
							{
								FirstHorzGridLocation = 0;
							}
							if (FirstVertGridLocation < 0)
							{
								FirstVertGridLocation = 0;
							}

							if (LastHorzGridLocation >= TileMap.Width)
							{
								LastHorzGridLocation = TileMap.Width - 1;
							}
							if (LastVertGridLocation >= TileMap.Height)
							{
								LastVertGridLocation = TileMap.Height - 1;
							}
							#endregion Check [` - - | - - | - - `] [` - - | - - | - - `] [` - - | - - | - - `]

							#region Determine Tiles To Check

							#region Determine Bottom And Right Tiles
							// The leading column plus the leading row is at most rows + columns
							// tiles. The shared Core.TilesToCheck buffer grows only when it is too
							// small.
							int HowManyTilesToCheck = (LastVertGridLocation - FirstVertGridLocation + 1)
								+ (LastHorzGridLocation - FirstHorzGridLocation + 1);

							if (Core.TilesToCheck.Length < HowManyTilesToCheck)
							{
								Core.TilesToCheck = new Point[HowManyTilesToCheck];
							}

							int TilesToCheckIndex = 0;

							// Only the leading edge is scanned: the right column when moving
							// right, the left column when moving left.
							if (CollisionStepMovement.X > 0)
							{
								for (int TileY = FirstVertGridLocation; TileY <= LastVertGridLocation; TileY++)
								{
									Core.TilesToCheck[TilesToCheckIndex++] = new Point(LastHorzGridLocation, TileY);
								}
							}
							else if (CollisionStepMovement.X < 0)
							{
								for (int TileY = FirstVertGridLocation; TileY <= LastVertGridLocation; TileY++)
								{
									Core.TilesToCheck[TilesToCheckIndex++] = new Point(FirstHorzGridLocation, TileY);
								}
							}

							if (CollisionStepMovement.Y > 0)
							{
								// When the ship also moves horizontally, the row skips the corner
								// tile the column already listed. Moving right and down, the row
								// runs from FirstHorz to LastHorz-1.
								int StartX = CollisionStepMovement.X >= 0 ? FirstHorzGridLocation : FirstHorzGridLocation + 1;
								int EndX = CollisionStepMovement.X <= 0 ? LastHorzGridLocation : LastHorzGridLocation - 1;

								for (int TileX = StartX; TileX <= EndX; TileX++)
								{
									Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX, LastVertGridLocation);
								}
							}
							else if (CollisionStepMovement.Y < 0)
							{
								int StartX = CollisionStepMovement.X >= 0 ? FirstHorzGridLocation : FirstHorzGridLocation + 1;
								int EndX = CollisionStepMovement.X <= 0 ? LastHorzGridLocation : LastHorzGridLocation - 1;

								for (int TileX = StartX; TileX <= EndX; TileX++)
								{
									Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX, FirstVertGridLocation);
								}
							}
							#endregion Determine Bottom And Right Tiles
							#endregion Determine Tiles To Check

							Resolved = true;
							for (int C = 0; C < TilesToCheckIndex && Resolved != false; C++)
							{
								int TileX = Core.TilesToCheck[C].X;
								int TileY = Core.TilesToCheck[C].Y;

								if (TileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
								{
									eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;

									if (TileSolidity == eTileSolidity.Solid)
									{
										// Penetration depth needed to back out along each axis. If
										// the box's right edge is at 70 and it enters tile 4 of
										// width 16 moving right, diffX = -(70-64) = -6.
										float diffX;
										if (CollisionStepMovement.X > 0)
										{
											diffX = -(CollisionBoxWorld.X2 - TileX * TileWidth);
										}
										else
										{
											diffX = ((TileX + 1) * TileWidth) - CollisionBoxWorld.X1;
										}

										float diffY;
										if (CollisionStepMovement.Y > 0)
										{
											diffY = -(CollisionBoxWorld.Y2 - TileY * TileHeight);
										}
										else
										{
											diffY = ((TileY + 1) * TileHeight) - CollisionBoxWorld.Y1;
										}

										// The fraction of this step's movement needed to back out
										// on each axis. An axis without movement can never be
										// chosen.
										float dtX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(diffX / CollisionStepMovement.X);
										float dtY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(diffY / CollisionStepMovement.Y);

										// If the tile behind this one on the other axis is also
										// solid, the hit is treated as a flat wall face, and
										// pushing along that axis is ruled out.
										if (CollisionStepMovement.X != 0)
										{
											if (CollisionStepMovement.Y > 0)
											{
												if (TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
												{
													eTileSolidity TileSolidity2 = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;
													if (TileSolidity2 == eTileSolidity.Solid)
													{
														dtY = float.MaxValue;
													}
												}
											}
											else if (CollisionStepMovement.Y < 0)
											{
												if (TileY + 1 < TileMap.Height)
												{
													if (TileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
													{
														eTileSolidity TileSolidity2 = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;
														if (TileSolidity2 == eTileSolidity.Solid)
														{
															dtY = float.MaxValue;
														}
													}
												}
											}
										}

										if (CollisionStepMovement.Y != 0)
										{
											if (CollisionStepMovement.X > 0)
											{
												if (TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
												{
													eTileSolidity TileSolidity2 = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;
													if (TileSolidity2 == eTileSolidity.Solid)
													{
														dtX = float.MaxValue;
													}
												}
											}
											else if (CollisionStepMovement.X < 0)
											{
												if (TileX + 1 < TileMap.Width)
												{
													if (TileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
													{
														eTileSolidity TileSolidity2 = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;
														if (TileSolidity2 == eTileSolidity.Solid)
														{
															dtX = float.MaxValue;
														}
													}
												}
											}
										}

										// Resolves along the axis needing the smaller backtrack.
										// The bias pushes slightly past the edge so the box does
										// not stay touching the tile.
										if (dtX < dtY)
										{
											Location.X += diffX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
										}
										else
										{
											Location.Y += diffY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
										}

										Resolved = false;
										break;
									}
									else if (TileSolidity == eTileSolidity.OneWayTop)
									{
										// A one-way tile blocks only downward movement, only in
										// the bottom row, and only if the box's bottom was at or
										// above the tile's top before this step.
										if (CollisionStepMovement.Y > 0 && TileY == LastVertGridLocation && CollisionBoxWorld.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
										{
											// Interpolates back along the step to find X at the
											// moment the box bottom crossed the tile top. The ship
											// lands only if the box overlapped the tile
											// horizontally at that moment.
											float x = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * ((CollisionBoxWorld.Y2 - (TileY * TileHeight)));
											if (x + CollisionBox.X1 < (TileX + 1) * (TileWidth) && x + CollisionBox.X2 > TileX * TileWidth)
											{
												Location.Y = TileY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
												Resolved = false;
											}
										}
									}
								}
							}
							CollisionBoxWorld.Set(ref CollisionBox, ref Location);
						}
					}
				}
			}
			#endregion Check Collisions With Tile Map

			#region Check Collisions With Game Objects
			if (ParentCollection.CollideWithObjectTypes != null)
			{
				foreach (Type OtherObjectType in ParentCollection.CollideWithObjectTypes)
				{
					Core.GameObjects.GameObjectCollections[OtherObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
				}
			}
			#endregion Check Collisions With Game Objects
		}

		public void Internal_Update()
		{
			Update();
		}

		public void Internal_LateUpdate()
		{
		}

		/// <summary>
		/// Runs Update, then splits the frame's displacement into equal steps. Moving (12,-6) with
		/// 3 steps gives (4,-2) per step. While Teleport is set, the move counts as zero.
		/// </summary>
		public void Internal_UpdateWithCollisions()
		{
			OldLocation = Location;

			Update();

			if (Teleport)
			{
				Teleport = false;
				OldLocation = Location;
			}

			CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
		}

		public void Internal_Draw()
		{
			// Sets the draw origin to the ship's position before its sprites draw.
			Display.LocalLocation = Location;

			Draw();
		}

		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
		{
			#region Collide
			{
				this.Collide(ref GameObject, ObjectIndex);
			}
			#endregion Collide
		}

		#endregion Internal



		#endregion Interface

		#endregion IGameObject
	}
}
