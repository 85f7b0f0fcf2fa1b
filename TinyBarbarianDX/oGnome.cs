/*
 * A collectable-carrying enemy that runs away from the player, pauses, turns and jumps walls, and
 * spills coin and meat items when struck by the sword. Update runs one of three branches each
 * frame: knock-back physics while hit, a dead pose while hp is zero, or patrol AI once the object
 * has been on screen. It then integrates speed into Location. Initialize creates a companion
 * oEnemyImpact at index myImpact; Update keeps its target and hurtful flag current, so a gnome
 * knocked back fast enough hits other enemies. The collision methods rely on OldLocation being
 * saved before Update and on the per-step movement derived from it.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;
namespace TinyBarbarianDX
{
public struct oGnome : IGameObject<oGnome>
{
	cSprite sprite;
	/// <summary>
	/// Multiplier for every distance and speed set in Initialize; it is 3, so a 16-pixel tile
	/// measures 48 world units.
	/// </summary>
	int scale;
	public int hp;
	/// <summary>
	/// Latched once the player at index 0 reports dead and never cleared here. While set,
	/// horizontal motion stops whenever the gnome is on the ground.
	/// </summary>
	bool playerDead;
	bool handled;
	/// <summary>
	/// Seconds elapsed this frame, used to integrate speeds, gravity and timers.
	/// </summary>
	float time;
	/// <summary>
	/// attackNum of the last sword swing that landed, so one swing counts only once; -1 means none
	/// yet.
	/// </summary>
	int hitNum;
	/// <summary>
	/// Same guard as hitNum, for impacts from other enemies.
	/// </summary>
	int impactNum;
	/// <summary>
	/// True while knocked back. Update then runs bounce physics instead of the AI until the gnome
	/// settles on the ground.
	/// </summary>
	public bool hit;
	float alpha;
	
	/// <summary>
	/// Knock-back handed to the player on contact and copied to the companion impact; X is
	/// rewritten while hit.
	/// </summary>
	Vector2 power;
	float walkSpeed;
	float jumpSpeed;
	public int facing;
	float jumpPower;
	/// <summary>
	/// Seconds left in the standing pause; when it drops to 0.5 the gnome turns around once.
	/// </summary>
	float pauseTime;
	/// <summary>
	/// Seconds since the last turn; the jump-over-player test needs more than 1, and it is set to
	/// -60 after such a jump.
	/// </summary>
	float turnTime;
	float maxFall;
	bool jumpPause;
	/// <summary>
	/// Added to incoming knock-back, pointing the same way as the push, so it weakens hits
	/// horizontally and lifts them vertically.
	/// </summary>
	float resistX;
	float resistY;
	bool jump;
	bool dead;
	/// <summary>
	/// Set for good once coins and meat are both gone; the gnome is then destroyed after leaving
	/// the screen.
	/// </summary>
	bool escape;
	bool running;
	/// <summary>
	/// Distance covered in the current run phase; past 600 the gnome pauses.
	/// </summary>
	float distanceRun;
	bool active;
	/// <summary>
	/// Makes the mid-pause turn happen only once per pause.
	/// </summary>
	bool doOnce;
	/// <summary>
	/// Extra run speed that decays by 30 per second down to zero.
	/// </summary>
	float fleeBoost;
	/// <summary>
	/// Countdown between item drops while hit.
	/// </summary>
	float coinTime;
	public int coins;
	public int meat;
	public float vspeed;
	float hspeed;
	float gravity;
	
	/// <summary>
	/// Index of the companion object in enemyImpactCollection; its id is set to this value so
	/// Collide can skip it.
	/// </summary>
	int myImpact;
	
	/// <summary>
	/// With scale 3 this yields power (120,-180), gravity 1500, maxFall 1200, walkSpeed 210 and
	/// jumpPower 600. The collision box spans -18..18 in X and -36..0 in Y, so Location sits at the
	/// feet centre. Layer must already be set because the companion is added to it.
	/// </summary>
	void Initialize()
	{
		sprite = default(cSprite);
		sprite.Init(Game1.instance.gnome,0f,0f,0);
		alpha = 3f;
		scale =3;
		hitNum = -1;
		impactNum = -1;
		hp = 24;
		coins = 18;
		meat = 3;
		running = true;
		power.Y = -60*scale;
		power.X = 40*scale;
		resistX = -10*scale;
		resistY = -40*scale;
		gravity = 500*scale;
		maxFall = 400*scale;
		walkSpeed = 70*scale;
		jumpPower= 200*scale;
		jumpSpeed = 60*scale;
		CollisionBox = new BoundingBox2D(-6*scale,-12*scale,6*scale,0);
		
		oEnemyImpact impactStats = new oEnemyImpact();
		impactStats.Location = new Vector2(Location.X,Location.Y);
		myImpact = Core.GameObjects.AddGameObject(ref impactStats,Layer);
		Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
		Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
		Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;


	}
	void Update()
	{
		
		time = Core.TimeElapsed;
		handled = false;
		// The player is always read from element 0 of tinyBCollection; difference holds absolute
		// distances to it.
		Vector2 tinyLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
		Vector2 difference = new Vector2(Math.Abs(tinyLoc.X-Location.X),Math.Abs(tinyLoc.Y-Location.Y));
		if(Game1.instance.tinyBCollection.GameObjectsList[0].dead)
		{
			playerDead = true;
		}
		// Map bounds are width or height times 16 times scale; for a 100-tile-wide map that is
		// 4800. The companion impact is destroyed together with the gnome.
		if((Helper.IsOffScreen(Layer,ref Location,ref BoundingBox,50) && escape)||(Location.X<0||Location.X>Layer.TileMap.Width*16*scale||Location.Y>(Layer.TileMap.Height*16*scale)))
		{
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
			
			Destroy = true;
		}
		// The AI stays idle until the gnome first comes within 50 units of the screen.
		if(!active)
		{
			if(!Helper.IsOffScreen(Layer,ref Location,ref BoundingBox,50))
			{
				active = true;
			}
		}

		// This runs every frame after the loot is gone. It resets distanceRun, so with ordinary
		// frame times the 200 and 600 thresholds are never reached while escaping: no pauses and
		// no jump-over-player checks.
		if(coins <= 0 && meat <= 0)
		{
			escape = true;
			fleeBoost = 60f;
			distanceRun = 0f;
			jumpPower = 250*scale;
		}


		if(hit)
		{
		
			coinTime -= time;
		
			// While hit, one item drops every 0.25 s until both counts are zero.
			if(coinTime <= 0f)
			{
				if(coins > 0 || meat > 0)
				{
				int total = coins + meat;
				
				Core.RandomChance((((float)coins / (float)total) * 100f));
				
				// The chance of a coin is the coin share of the remaining loot. With 18 coins and
				// 3 meat it is 18/21, about 85.7%.
				if(Core.RandomChance((((float)coins / (float)total) * 100f)))
				{
					oItem coin2 = default(oItem);
					coin2.Location = new Vector2(Location.X,Location.Y-(5*scale));
					coin2.hspeed = 40*scale*facing;
					coinTime = .25f;
					
					// A big coin costs 5 coins and needs more than 10 left; otherwise a small coin
					// costs 1.
					if(coins > 10 && Core.RandomChance(25f))
					{
						
						coin2.bigCoin = true;
						coins-=5;
					}
					else
					{
						
						coin2.smallCoin = true;
						coins--;
					}
					
					Core.GameObjects.AddGameObject(ref coin2,Layer);
				}
				else
				{
					oItem meat2 = default(oItem);
					meat2.Location = new Vector2(Location.X,Location.Y-(5*scale));
					meat2.smallMeat = true;
					meat2.hspeed = 30*scale*facing;
					Core.GameObjects.AddGameObject(ref meat2,Layer);
					coinTime = .25f;
					meat--;
					
				}
				}
			}
			// Landing faster than 240 bounces back at 60% speed, so 500 becomes -300. Slower
			// landings stop the fall and end the hit.
			if(Layer.IsTileRowSolid(Location.Y+CollisionBox.Y2 + 1,Location.X+CollisionBox.X1,Location.X+CollisionBox.X2,(vspeed > 0f)) && vspeed >= 0f)
			{
				if(vspeed > 80*scale)
				{
					vspeed = -vspeed*.6f;
				}
				else
				{
					vspeed = 0f;
					hit = false;
				}
				// Horizontal speed above 90 is damped by 40% on each ground contact; below that it
				// stops and also ends the hit.
				if(hspeed > 30*scale || hspeed < -30*scale)
				{
				hspeed*=.6f;
				}
				else
				{
					hspeed = 0f;
					hit = false;
				}
				
			}
			else
			{
			vspeed += gravity * time;
			}
			// Impact knock-back follows the gnome's own speed once it exceeds 90.
			if(hspeed > 30*scale)
			{
				power.X = hspeed;
			}
			else
			{
				power.X = 30*scale;
			}
			if(Layer.IsTileRowSolid(Location.Y+CollisionBox.Y1 - 1,Location.X+CollisionBox.X1,Location.X+CollisionBox.X2,(vspeed > 0f)) && vspeed < 0f)
			{
				vspeed = -vspeed;
			}
			// A wall hit at 30 or more rebounds at 70% and kicks upward by the new speed. For
			// example, 400 becomes -280, and vspeed drops by 280.
			if((Layer.IsTileColumnSolid(Location.X+CollisionBox.X2 + 1,Location.Y+CollisionBox.Y1,Location.Y+CollisionBox.Y2 ) && hspeed>0f) || (Layer.IsTileColumnSolid(Location.X+CollisionBox.X1 - 1,Location.Y+CollisionBox.Y1,Location.Y+CollisionBox.Y2 ) && hspeed < 0f))
			{
				if(Math.Abs(hspeed)>=30f)
				{
					hspeed =-hspeed*.7f;
					vspeed -= Math.Abs(hspeed);
				}
				else
				{
					hspeed = 0f;
				}
			}
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
			// The companion only hurts other enemies while horizontal speed exceeds 300. Facing is
			// set opposite to the direction of travel.
			if(Math.Abs(hspeed) > 100*scale)
			{
				Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
				if(Math.Abs(vspeed) < Math.Abs(hspeed))
				{
					sprite.RunAnimation(4);
				
					if(hspeed < 0f)
					{
						facing = 1;
					}
					else
					{	
						facing = -1;
					}
				}
			}
			else
			{
				sprite.RunAnimation(4);
			}
			// Once settled, the AI state is reset and the gnome faces away from the player,
			// starting a fresh run with a 30 boost.
			if(!hit)
			{
				vspeed = 0f;
				pauseTime = 0f;
				facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X) ? 1 : -1;
				Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
				running = true;
				distanceRun = 0f;
				doOnce = false;
				fleeBoost = 30f;
				turnTime = 0f;
			}

		}
		else if(hp <= 0)
		{
			dead = true;
			if(sprite.AnimationSequence != 5)
			{
				sprite.RunAnimation(5);
			}
			hspeed = 0f;
			// The dead gnome revives with 3 hp and an upward hop of -240 once the player is more
			// than 192 units away vertically or more than 240 horizontally.
			if(difference.Y > 64*scale || difference.X > 80*scale)
			{
				dead = false; 
				hp = 3;
				vspeed = -80*scale;
			}
		}
		else if(active)
		{
		// Restores the contact knock-back that the hit branch may have changed.
		power.X = 40*scale;
			turnTime += time;
			if(distanceRun > 600f)
			{
				running = false;
				distanceRun = 0f;
				pauseTime = 1f;
				doOnce = false;
			}
				
		if(running)
		{
			
			// Facing 1 moves toward +X. For example, boost 30 gives (210+30) = 240 units per
			// second.
			hspeed = (walkSpeed + fleeBoost) * facing;
			if(fleeBoost > 0f)
			{
				fleeBoost-=30f*time;
				if(fleeBoost<0f)
				{
					fleeBoost = 0f;
				}
			}
			// After 200 units of running and a second since the last turn, the gnome looks for the
			// player ahead within reach.
			if(distanceRun > 200f && turnTime > 1f)
			{
			Vector2 tLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
			float maxJump = 48*scale;
			// Scans up to three tiles ahead at foot height. maxJump shrinks to the distance of the
			// first solid tile, and x = 100 ends the loop.
			for(int x = 0;x<3;x++)
			{
				if(Layer.IsTileSolid((int)Location.X+(x*facing*16*scale),(int)(Location.Y),false))
				{
					maxJump = (x*16)*scale;
					x = 100;
				}
			}
			// The vertical window is half the horizontal distance measured at the start of the
			// frame, so a player farther away may be higher or lower.
			float maxY = difference.X / 2;
			if(((facing == 1 && tLoc.X < Location.X+maxJump && tLoc.X > Location.X)||
				(facing == -1 && tLoc.X > Location.X-maxJump && tLoc.X < Location.X)) &&
				(tLoc.Y > Location.Y-maxY && tLoc.Y < Location.Y+maxY))
			{
				
				
				
				// 75% of the time, or always if escaping, it jumps over the player when grounded;
				// otherwise it turns away. turnTime -60 delays the next check by about a minute
				// unless something resets it.
				if(Core.RandomChance(75f) && !escape)
				{
				
					running = true;
					facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X) ? 1 : -1;
					fleeBoost = 30f;
					turnTime = 0f;
					
				}
				else if(!jump)
				{
					vspeed-=jumpPower;
					turnTime = -60f;
				}
			}
			}
		}
		else if(!jump)
		{
			hspeed = 0f;
			turnTime = 0f;
			pauseTime-=time;
			if(pauseTime<=0)
			{
				running = true;
				
			}
			
			if(pauseTime <= .5 && !doOnce)
			{
				facing = -facing;
				doOnce = true;
			}


			Vector2 tLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
			float maxJump = (8*16)*scale;
			// Scans up to eight tiles ahead. A player inside that reach and inside the vertical
			// window ends the pause early and sends the gnome running away.
			for(int x = 0;x<8;x++)
			{
				if(Layer.IsTileSolid((int)Location.X+(x*facing*16*scale),(int)(Location.Y),false))
				{
					maxJump = (x*16)*scale;
					x = 100;
				}
			}
			difference.X = Math.Abs(tLoc.X - Location.X);
			float maxY = difference.X / 2;
			if((facing == 1 && tLoc.X < Location.X+maxJump && tLoc.X > Location.X)||
				(facing == -1 && tLoc.X > Location.X-maxJump && tLoc.X < Location.X) )
				{
				if(tLoc.Y > Location.Y-maxY && tLoc.Y < Location.Y+maxY)
				{
					running = true;
					facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X) ? 1 : -1;
					fleeBoost = 30f;
					turnTime = 0f;
				}
			}
		}
		
		
		// jump means airborne for the rest of this frame and the next.
		if(Layer.IsTileRowSolid(Location.Y+CollisionBox.Y2 + 1,Location.X+CollisionBox.X1,Location.X+CollisionBox.X2,(vspeed >= 0f)) && vspeed >= 0f)
		{
			vspeed = 0f;
			jump = false;
		}
		else
		{
			vspeed += gravity * time;
			jump = true;
		}
		// Probes 18 units past the leading edge and stops 3 units above the feet, so the floor
		// tile does not count as a wall.
		if(Layer.IsTileColumnSolid(Location.X+((facing == 1) ? CollisionBox.X2 : CollisionBox.X1)+(6*scale*facing),Location.Y+CollisionBox.Y1,Location.Y+CollisionBox.Y2 - 3))
		{
			
			
			// A wall tile 96 units up, or 192 when escaping, makes the wall too tall, so the gnome
			// turns. Otherwise it jumps if grounded and running; jumpPower is 750 while escaping.
			if((escape) ? Layer.IsTileSolid((int)Location.X+(facing*16*scale),(int)Location.Y-64*scale,false) :
			Layer.IsTileSolid((int)Location.X+(facing*16*scale),(int)Location.Y-32*scale,false) )
			{
				facing = -facing;
			}
			else if(!jump && running)
			{
				vspeed -= jumpPower;
			}
		}
		if(Layer.IsTileRowSolid(Location.Y+CollisionBox.Y1 - 1,Location.X+CollisionBox.X1,Location.X+CollisionBox.X2,(vspeed > 0f)) && vspeed < 0f)
		{
			vspeed = -vspeed;
		}
		if(playerDead && !jump)
		{
			hspeed = 0f;
		}
		// Animation sequences: 0 idle, 1 running, 2 rising, 3 falling; 4 is knock-back and 5 is
		// dead.
		if(hspeed == 0f && !jump)
		{
			sprite.RunAnimation(0);
		}
		else if(!jump && !hit)
		{
			sprite.RunAnimation(1);
		}
		else if(jump && !hit)
		{
			if(vspeed <= 0f)
			{
			sprite.RunAnimation(2);
			}
			else
			{
			sprite.RunAnimation(3);
			}

		}
		}
		// The sprite art faces left, so it is flipped when facing +X.
		if(facing == 1)
		{
			sprite.HorzFlip = true;
		}
		else
		{
			sprite.HorzFlip = false;
		}
		if(vspeed>maxFall)
		vspeed = maxFall;
		// Movement here is unchecked; tile overlap is resolved afterwards by the collision steps
		// starting from OldLocation.
		Location.X += hspeed * time;
		Location.Y += vspeed * time;
		// Only distance covered while in the run phase counts toward the pause threshold.
		if(running)
		distanceRun += Math.Abs(hspeed*time);
		
		if(Destroy)
		Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
		// Keeps the companion impact following this gnome.
		Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
		sprite.TintColor = new Color(1f,1f,1f,alpha);
		sprite.Update();
		// Refreshes BoundingBox from the sprite; the off-screen tests read it.
		sprite.SetBoundingBox(ref BoundingBox);
	}
	void Draw()
	{
		
		sprite.Draw();
		
	}
	/// <summary>
	/// Handles three kinds of contact: sword swings, touching the player, and another enemy's
	/// impact.
	/// </summary>
	void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
	{
		if(handled)
		return;
		if(GameObject.GetType()==typeof(oSwordBox) &&
					Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful &&
					hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && 
					!dead && 
					hp > 0)
				{
					// Knock-back points away from the player, not from the sword: the sign is +1
					// when the gnome is right of the player. For example, sword power.X 300 gives
					// (300-30) = 270 outward.
					hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1) + resistX * ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? 1 : -1);
					vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
					hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
					Game1.SFX.Play(Game1.SFX.enemyHit);
					
					Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,Location,Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox,CollisionBox);
					oHitStar star = new oHitStar();
					star.Location = starLoc;
					Core.GameObjects.AddGameObject(ref star,Layer);
					// Only the first hit of a knock-back sequence sprays up to three items in
					// random directions. Drops after that come from the timed loop in Update.
					if(!this.hit)
					{
						for(int x = 0;x<3;x++)
						{
						int total = coins + meat;
						
						Core.RandomChance((((float)coins / (float)total) * 100f));
						
						if(Core.RandomChance((((float)coins / (float)total) * 100f)))
						{
							oItem coin2 = default(oItem);
							coin2.Location = new Vector2(Location.X,Location.Y-(5*scale));
							coin2.hspeed = Core.RandomFloat(-40f,40f)*scale;
							coin2.vspeed = Core.RandomFloat(-80f,-50f)*scale;
							coinTime = .25f;
							if(coins > 10 && Core.RandomChance(25f))
							{
								coin2.bigCoin = true;
								coins-=5;
							}
							else
							{
								coin2.smallCoin = true;
								coins--;
							}
							
							Core.GameObjects.AddGameObject(ref coin2,Layer);
						}
						else if(meat > 0)
						{
							oItem meat2 = default(oItem);
							meat2.Location = new Vector2(Location.X,Location.Y-(5*scale));
							meat2.smallMeat = true;
							meat2.hspeed = Core.RandomFloat(-40f,40f)*scale;
							meat2.vspeed = Core.RandomFloat(-80f,-50f)*scale;
							Core.GameObjects.AddGameObject(ref meat2,Layer);
							coinTime = .25f;
							meat--;
						}
							
						}
					}
					// hp only drops once all loot has been knocked out.
					if(coins <= 0 && meat <= 0)
					{
					hp-=Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
					}
					hit = true;
					
					// Overrides the 0.25 set by any drop, so the first timed drop waits 0.4 s.
					coinTime = .4f;
					
					
					Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
				
				}
				// Contact damages the player only while the gnome is alive, not being knocked
				// back, and the player is vulnerable.
				if(GameObject.GetType()==typeof(oTinyB) && 
					!hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
				{
					Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power,Location);
				}
				// Another enemy's flying impact knocks this gnome back with no loot loss and no
				// damage. It is ignored while the gnome's own impact is hurtful, so two fast
				// gnomes do not trade hits.
				if(GameObject.GetType()==typeof(oEnemyImpact) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && 
					impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum &&
					Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && 
					!Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && 
					!dead)
				{
					hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * ((Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ? 1 : -1) + resistX * ((Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ? 1 : -1);
					vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
					impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
					Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location,Location,Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox,CollisionBox);
					oHitStar star = new oHitStar();
					star.Location = starLoc;
					Core.GameObjects.AddGameObject(ref star,Layer);
					Game1.SFX.Play(Game1.SFX.enemyHit);
					hit = true;
					
				}
	}
	
	#region GAME FRAMEWORK
		
		#region IGameObject<oGnome> Members

		int PrevObjectIndex;
		
	public int Internal_GetPrevObjectIndex()
	{
		return PrevObjectIndex;
	}

	public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
	{
		this.PrevObjectIndex = PrevObjectIndex;
	}

		/// <summary>
		/// Set by Update when the gnome leaves the map or escapes off screen; Internal_GetDestroy
		/// exposes it.
		/// </summary>
		public bool Destroy;

		public bool Internal_GetDestroy()
		{
			return Destroy;
		}

		/// <summary>
		/// True after initialisation so the first collision update treats the spawn position as the
		/// start, not as movement from the default location.
		/// </summary>
		public bool Teleport;
		public bool Internal_GetTeleport()
		{
			return Teleport;
		}

		public Vector2 Location;
		public void Internal_GetLocation(out Vector2 Location)
		{
			Location = this.Location;
		}

		public BoundingBox2D BoundingBox;
		public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox)
		{
			BoundingBox = this.BoundingBox;
		}

		public BoundingBox2D CollisionBox;
		public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox)
		{
			CollisionBox = this.CollisionBox;
		}

		cGameObjectCollection<oGnome> ParentCollection;
		public cGameObjectCollectionBase Internal_GetParentCollection()
		{
			return ParentCollection;
		}

		public cLayer Layer;

		/// <summary>
		/// ParentCollection and Layer must be assigned before Initialize, which adds the companion
		/// to Layer. OldLocation is copied afterwards from whatever Location was set before the
		/// object was added.
		/// </summary>
		public void Internal_Initialize(cGameObjectCollection<oGnome> ParentCollection, cLayer Layer)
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


		Vector2 OldLocation;

		public Vector2 CollisionStepMovement;

		/// <summary>
		/// Rewinds to the pre-update position so the collision steps replay the frame's movement in
		/// increments.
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
		/// Builds the world-space box. While the gnome has moved, it repeatedly gathers the tiles
		/// on the leading edges, pushes out of the first solid one along the axis reached first,
		/// and rescans until no push happens. It then forwards object collisions for each
		/// configured type.
		/// </summary>
		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
		{
			BoundingBox2D BoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);

			// tile map collision?
			if (ParentCollection.CollideWithTileMap && Layer.TileMap != null)
			{
				if (Location != OldLocation)
				{
					cTileMap TileMap = Layer.TileMap;
					cTileSet TileSet = TileMap.TileSet;

					int TileWidth = TileSet.TileWidth;
					int TileHeight = TileSet.TileHeight;

					bool finished = false;
					while (!finished)
					{
						// bounding box of tiles to check against
						int StartX = ((int)BoundingBox.X1) / TileWidth;
						int StartY = ((int)BoundingBox.Y1) / TileHeight;
						int EndX = ((int)BoundingBox.X2) / TileWidth;
						int EndY = ((int)BoundingBox.Y2) / TileHeight;

						// keep things in bounds
						if (StartX < 0) StartX = 0;
						if (StartY < 0) StartY = 0;
						if (EndX >= TileMap.Width) EndX = TileMap.Width - 1;
						if (EndY >= TileMap.Height) EndY = TileMap.Height - 1;


						// the cache array may be too small for a collision box of
						// arbitrary size. Check for this here.
						int MaxTiles = (EndY - StartY + 1) + (EndX - StartX + 1);

						if (Core.TilesToCheck.Length < MaxTiles)
						{
							// it is insufficent, resize the array, done
							Core.TilesToCheck = new Point[MaxTiles];
						}

						int Count = 0;

						// add to array
						if (CollisionStepMovement.X > 0)
						{
							for (int y = StartY; y <= EndY; y++)
							{
								Core.TilesToCheck[Count++] = new Point(EndX, y);
							}
						}
						else if (CollisionStepMovement.X < 0)
						{
							for (int y = StartY; y <= EndY; y++)
							{
								Core.TilesToCheck[Count++] = new Point(StartX, y);
							}
						}

						if (CollisionStepMovement.Y > 0)
						{
							// Starting one column in, or stopping one short, skips the corner cell
							// the column loop already added.
							for (int x = (CollisionStepMovement.X >= 0 ? StartX : StartX + 1); x <= (CollisionStepMovement.X <= 0 ? EndX : EndX - 1); x++)
							{
								Core.TilesToCheck[Count++] = new Point(x, EndY);
							}
						}
						else if (CollisionStepMovement.Y < 0)
						{
							for (int x = (CollisionStepMovement.X >= 0 ? StartX : StartX + 1); x <= (CollisionStepMovement.X <= 0 ? EndX : EndX - 1); x++)
							{
								Core.TilesToCheck[Count++] = new Point(x, StartY);
							}
						}

						finished = true;
						for (int i = 0; i < Count && (finished != false); i++)
						{
							int x = Core.TilesToCheck[i].X;
							int y = Core.TilesToCheck[i].Y;

							if (TileMap.Map[x, y].TileID != cTileMap.BLANK_TILE)
							{
								eTileSolidity TileSolidity = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity;

								if (TileSolidity == eTileSolidity.Solid)
								{
									// Distance back to the tile face. For example, moving right
									// with X2 = 100 into tile column 6 of width 16 gives 96 - 100
									// = -4.
									float xDist;

									if (CollisionStepMovement.X > 0) // moving right
									{
										xDist = -((BoundingBox.X2 - (x * TileWidth)));
									}
									else // moving left
									{
										xDist = (((x + 1) * TileWidth) - BoundingBox.X1);
									}

									float yDist;

									if (CollisionStepMovement.Y > 0) // moving down
									{
										yDist = -((BoundingBox.Y2 - (y * TileHeight)));
									}
									else // moving up
									{
										yDist = (((y + 1) * TileHeight) - BoundingBox.Y1);
									}

									// The number of steps back to the contact on each axis; the
									// smaller one was crossed first. A zero step on an axis gives
									// MaxValue, so that axis is never chosen.
									float xCollTime = (CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(xDist / CollisionStepMovement.X));
									float yCollTime = (CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(yDist / CollisionStepMovement.Y));


									// so, we've hit something. check if there's a neighbor above or below us and disregard y distance if so.
									if (CollisionStepMovement.X != 0)
									{
										if (CollisionStepMovement.Y > 0)
										{
											if ((y - 1) >= 0 && TileMap.Map[x, y - 1].TileID != cTileMap.BLANK_TILE)
											{
												eTileSolidity NeighborSolidity = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;
												if (NeighborSolidity == eTileSolidity.Solid)
												{
													yCollTime = float.MaxValue;
												}
											}
										}
										else if (CollisionStepMovement.Y < 0)
										{
											if ((y + 1) < TileMap.Height && TileMap.Map[x, y + 1].TileID != cTileMap.BLANK_TILE)
											{
												eTileSolidity NeighborSolidity = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;
												if (NeighborSolidity == eTileSolidity.Solid)
												{
													yCollTime = float.MaxValue;
												}
											}
										}
									}


									// so, we've hit something. check if there's a neighbor in the right or left direction and disregard x distance if so.
									if (CollisionStepMovement.Y != 0)
									{
										if (CollisionStepMovement.X > 0)
										{
											if ((x - 1) >= 0 && TileMap.Map[x - 1, y].TileID != cTileMap.BLANK_TILE)
											{
												eTileSolidity NeighborSolidity = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;
												if (NeighborSolidity == eTileSolidity.Solid)
												{
													xCollTime = float.MaxValue;
												}
											}
										}
										else if (CollisionStepMovement.X < 0)
										{
											if ((x + 1) < TileMap.Width && TileMap.Map[x + 1, y].TileID != cTileMap.BLANK_TILE)
											{
												eTileSolidity NeighborSolidity = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;
												if (NeighborSolidity == eTileSolidity.Solid)
												{
													xCollTime = float.MaxValue;
												}
											}
										}
									}


									// The bias leaves a small gap so the box no longer overlaps
									// the tile on the rescan.
									if (xCollTime < yCollTime)
									{
										// x side
										this.Location.X += xDist + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
									}
									else
									{
										// y side
										this.Location.Y += yDist + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
									}

									// The box is rebuilt and the tiles are rescanned, since the
									// push may expose other overlaps.
									finished = false;

									break;
								}
								else
								{
									if (TileSolidity == eTileSolidity.OneWayTop &&
										CollisionStepMovement.Y > 0 &&
										y == EndY)
									{
										// Estimates the X position at the moment the feet reached
										// the tile top, by backing off along the step's slope. The
										// gnome lands only if it overlapped the tile horizontally
										// at that moment.
										float xRateOfMovement = this.Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (BoundingBox.Y2 - (y * TileHeight));

										if ((xRateOfMovement + CollisionBox.X1) < ((x + 1) * TileWidth) &&
											(xRateOfMovement + CollisionBox.X2) > ((x) * TileWidth))
										{

											this.Location.Y = (y * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;

											finished = false;
										}
									}
								}
							}
						}

						BoundingBox.Set(ref CollisionBox, ref Location);
					}
				}
			}

			// object collision?

			if (ParentCollection.CollideWithObjectTypes != null)
			{
				foreach (Type t in ParentCollection.CollideWithObjectTypes)
				{
					Core.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer<oGnome>(ref this, ObjectIndex, LayerIndex);
				}
			}
		}

		public void Internal_Update()
		{
			Update();
		}

		public void Internal_LateUpdate()
		{
		}

		/// <summary>
		/// Saves the start position, runs Update, then splits the displacement into equal steps.
		/// For example, (12,-6) over 3 steps gives (4,-2) per step.
		/// </summary>
		public void Internal_UpdateWithCollisions()
		{
			OldLocation = Location;

			Update();

			// Clearing Teleport makes the spawn frame produce zero step movement.
			if (Teleport)
			{
				Teleport = false;
				OldLocation = Location;
			}

			CollisionStepMovement = (Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero);
		}

		public void Internal_Draw()
		{
			// Sets the draw origin so the sprite renders at this object's position.
			Display.LocalLocation = Location;

			Draw();
		}


		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
		{
			Collide(ref GameObject, ObjectIndex);
		}

		#endregion
		
    #endregion
}
}
