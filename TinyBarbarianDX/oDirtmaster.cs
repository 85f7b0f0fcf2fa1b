/*
 * Runs a boss enemy as a Quail2D game object, a struct that the framework keeps in a collection
 * and drives through the Internal_ callbacks, which pass on to the private Initialize, Update,
 * Draw and Collide. Initialize spawns three companion objects (an enemy impact box, an attack box
 * and a boss meter) and keeps their indices, and Update rewrites their fields every frame so they
 * follow the boss's position, hp and whether they hurt. Each frame Update takes one of three
 * branches: knocked back, dying, or a state-driven cycle of laughing, whipping, standing and
 * jumping bomb throws, switching sides and an escape phase spent hanging from a hook while goblins
 * spawn. After that branch it moves Location by its speeds. Tile collisions push the box out with
 * a sliding step loop, and Collide applies damage and knockback from the player's sword box and
 * from other enemies' impact boxes.
 */
namespace TinyBarbarianDX
{
	using System;
	using Quail2D;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

    // this is a huge object, taken straight from the
	// Quail2D platform game demo
	public struct oDirtmaster : IGameObject<oDirtmaster>
	{

		// Quail2D stuff

		// all objects should have these
		#region Quail2D Basic Stuff
		private int PrevObjectIndex;
		/// <summary>
		/// Location before the latest Update; PrepareForCollision rewinds to it, and
		/// UpdateWithCollisions compares against it to find how far the object moved this frame.
		/// </summary>
		private Vector2 OldLocation;
		/// <summary>
		/// This frame's displacement split into Core.NumberOfCollisionSteps equal parts, or zero if
		/// nothing moved; its signs decide which edge tiles the tile check scans.
		/// </summary>
		public Vector2 CollisionStepMovement;
		public bool Destroy;
		/// <summary>
		/// Set during initialization so that the first UpdateWithCollisions treats the spawn
		/// position as a jump rather than movement; it is cleared right after.
		/// </summary>
		public bool Teleport;

		public Vector2 Location;
		public BoundingBox2D BoundingBox;
		public BoundingBox2D CollisionBox;
		/// <summary>
		/// Arena centre used for the patrol borders, the side-switch direction, the hook height and
		/// the goblin spawn points; it must be set before Initialize, because the borders are
		/// computed from it there.
		/// </summary>
		public Vector2 origin;

		public cLayer Layer;

		#endregion


		private cSprite sprite;
		private cSprite whip;
		/// <summary>
		/// Multiplier on every distance, speed and box size below (set to 3), so a value written as
		/// 64 * scale is 192 pixels.
		/// </summary>
		private int scale;

		/// <summary>
		/// Score given once, on the killing blow; it is zeroed after payout so a second hit cannot
		/// pay again.
		/// </summary>
		private int points;

		/// <summary>
		/// Starts at 45 and is copied to the boss meter at the end of every Update.
		/// </summary>
		public int hp;
		/// <summary>
		/// Once hp is at or below this value (21), finishing a four-step ground cycle starts the
		/// escape phase instead of a new cycle.
		/// </summary>
		private int escapeHp;
		private bool playerDead;
		/// <summary>
		/// Cleared at the start of each Update; while it is true Collide returns without doing
		/// anything.
		/// </summary>
		private bool handled;
		private float time;
		/// <summary>
		/// attackNum of the last sword swing that did damage, so a single swing that overlaps over
		/// several frames only damages once.
		/// </summary>
		private int hitNum;
		private int impactNum;
		/// <summary>
		/// Set by Collide when a blow is strong enough or fatal; while hp &gt; 0 it puts Update
		/// into the knockback branch until the boss lands or slows down.
		/// </summary>
		public bool hit;
		/// <summary>
		/// Alpha passed to the tint colour. XNA clamps colour components to 1, so starting at 3
		/// keeps the boss opaque after death until the value drops below 1 at 0.1 per second; the
		/// boss is destroyed when it reaches 0.
		/// </summary>
		private float alpha;
		/// <summary>
		/// Knockback handed to whatever the boss touches (120, -180 at scale 3) and shared with the
		/// impact box; X rises with his speed during knockback.
		/// </summary>
		private Vector2 power;
		/// <summary>
		/// -1 when the player is to the left, 1 when to the right; a value of 1 flips the sprite
		/// horizontally.
		/// </summary>
		public int facing;
		private float jumpSpeed;
		private float jumpPower;
		/// <summary>
		/// Cap on downward speed (1200 px/s); positive vspeed means falling.
		/// </summary>
		private float maxFall;
		/// <summary>
		/// Added to a blow's horizontal push in the direction of travel, so a negative value (-90)
		/// weakens it: a 400 push becomes 310.
		/// </summary>
		private float resistX;
		/// <summary>
		/// Added to a blow's vertical push; since negative Y is up, this -105 makes every launch
		/// higher.
		/// </summary>
		private float resistY;
		/// <summary>
		/// Recoil (120) given to the sword box that hit the boss, signed away from him, while he
		/// survives.
		/// </summary>
		private float pushback;
		/// <summary>
		/// Speeds are in pixels per second and are multiplied by frame time at the end of Update.
		/// </summary>
		private float vspeed;
		private float hspeed;
		private float gravity;

		/// <summary>
		/// Index of the companion impact box in enemyImpactCollection; it follows Location and
		/// hurts others only while the boss is flung fast.
		/// </summary>
		public int myImpact;
		/// <summary>
		/// Index of the companion attack box in attackCollection, used as the whip's hitbox.
		/// </summary>
		private int myAttack;
		private float attackX;
		/// <summary>
		/// Cooldown after being damaged by another enemy's impact box, so one overlap cannot drain
		/// several hp in consecutive frames.
		/// </summary>
		private float impactTime;

		/// <summary>
		/// Index of the boss meter whose hp is kept in sync.
		/// </summary>
		private int myMeter;

		/// <summary>
		/// The player's location (player object at index 0), refreshed each Update; bomb throws aim
		/// at it.
		/// </summary>
		private Vector2 playerLoc;

		/// <summary>
		/// Patrol limits at origin.X ± 336 px; a side switch stops once it passes the one it is
		/// heading for.
		/// </summary>
		private float leftBorder;
		private float rightBorder;
		/// <summary>
		/// False during the intro laugh; becomes true after the laugh or when first hit.
		/// </summary>
		private bool active;
		private int phase;

		private bool jump;
		private bool dead;
		private bool impact;
		private bool onGround;
		private bool gotHit;
		/// <summary>
		/// Enables the ground attack cycle; it is turned off for the escape phase and back on when
		/// the hook phase ends or the boss is hit.
		/// </summary>
		private bool guardBombs;
		private bool escape;
		/// <summary>
		/// True while hanging at hook height, where speeds are held at zero and bombs are thrown
		/// from above.
		/// </summary>
		private bool onHook;
		private bool whistle;
		private float phaseTime;

		/// <summary>
		/// Countdown between ground cycle steps; reset to 2.4 s after each step.
		/// </summary>
		private float groundStepTime;
		/// <summary>
		/// Index into the ground cycle (0 stand bomb, 1 jump bombs, 2 stand bomb, 3 switch sides);
		/// during the intro it also counts the finished laugh.
		/// </summary>
		private int groundSteps;
		private float jumpDelay;
		private bool switchSides;
		private float switchDelay;

		/// <summary>
		/// Whip attack state: whipDelay builds up while the player is in range, instaWhip skips
		/// that wait, and whipStar ensures one hit star per swing.
		/// </summary>
		private bool whipping;
		private float whipDelay;
		private bool whipStar;
		private bool instaWhip;
		/// <summary>
		/// Stand bomb state: needBomb makes the wind-up throw exactly one bomb.
		/// </summary>
		private bool standBomb;
		private float standBombDelay;
		private bool needBomb;
		
		/// <summary>
		/// Airborne throws: needJumpBombs is how many remain and bombDelay counts down to the next
		/// throw.
		/// </summary>
		private bool jumpBombs;
		private int needJumpBombs;
		private float bombDelay;

		private bool laugh;
		private float laughTime;

		/// <summary>
		/// Each spawner holds a remaining count, an elapsed timer and a rate in seconds; the counts
		/// are set when the whistle is blown on the hook.
		/// </summary>
		private int gobbos;
		private float gobboRate;
		private float gobboTime;
		private int armorGobbos;
		private float armorGobboTime;
		private float armorGobboRate;
		private int giants;
		private float giantTime;
		private float giantRate;
		private int climbGobbos;
		private float climbGobboTime;
		private float climbGobboRate;

		/// <summary>
		/// Death bounce stages: the first ground contact sets secondDeadBounce, the second sets
		/// deadForReal, and deathBombs makes the death explosion spawn only once.
		/// </summary>
		private bool secondDeadBounce;
		private bool deadForReal;
		public bool deathBombs;

		#region Internal Functions
		// These are called by the framework (just like the custom ones below - Initialize(), Update(), and Draw())
		// If you need/want to override their default behavior you can implement these in the same way as the custom functions below
		// In that case you should *not* call the equivalent function in the base class
		// Unless you know what you are doing

		public bool Internal_GetDestroy()
		{
			return this.Destroy; // must be implemented
		}

		public bool Internal_GetTeleport()
		{
			return this.Teleport; // must be implemented
		}

		public void Internal_GetLocation(out Vector2 Location)
		{
			Location = this.Location; // must be implemented (or use the Location public member)
		}

		public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox)
		{
			BoundingBox = this.BoundingBox; // must be implemented (or use the BoundingBox public member)
		}

		public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox)
		{
			CollisionBox = this.CollisionBox; // must be implemented (or use the CollisionBox public member)
		}

		public int Internal_GetPrevObjectIndex()
		{
			return this.PrevObjectIndex; // must be implemented
		}

		public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
		{
			this.PrevObjectIndex = PrevObjectIndex; // must be implemented
		}

		private cGameObjectCollection<oDirtmaster> ParentCollection;
		public cGameObjectCollectionBase Internal_GetParentCollection()
		{
			// must be implemented
			return this.ParentCollection;
		}

		/// <summary>
		/// ParentCollection and Layer must be assigned before Initialize, because Initialize adds
		/// companion objects to Layer; OldLocation is copied afterwards so that the first frame
		/// starts from the spawn position.
		/// </summary>
		public void Internal_Initialize(cGameObjectCollection<oDirtmaster> ParentCollection, cLayer Layer)
		{
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;
			this.PrevObjectIndex = -1;
			this.Teleport = true;
			Initialize();
			OldLocation = Location;
        }

		public void Internal_Kill()
		{
		}

		/// <summary>
		/// Rewinds to the pre-update position so the collision steps can replay the frame's
		/// movement a slice at a time through Internal_DoCollisionStepMovement.
		/// </summary>
		public void Internal_PrepareForCollision()
		{
			// must be implemented
			this.Location = this.OldLocation;
		}

		public void Internal_DoCollisionStepMovement()
		{
			// must be implemented
			this.Location += this.CollisionStepMovement;
		}

		/// <summary>
		/// BB is the collision box moved to Location. The loop scans the tiles along the leading
		/// edges, pushes the box out of the first solid tile it finds, rebuilds BB and scans again,
		/// until a pass makes no push.
		/// </summary>
		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
		{
			// must be implemented
			BoundingBox2D BB = new BoundingBox2D(ref CollisionBox, ref Location);
			// collide with the tilemap (if we are meant to)
			if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
			{
				// get some variables (for convenience)
				cTileMap TileMap = Layer.TileMap;
				// The tile check only runs when the object actually moved since the last update.
				cTileSet TileSet = TileMap.TileSet;
				int TileWidth = TileSet.TileWidth;
				int TileHeight = TileSet.TileHeight;
				// collide using a "sliding method"
				bool Finished = false;
				while (!Finished)
				{
					// Pixel edges become tile indices by integer division: with 16-pixel tiles, X1
					// = 40 gives column 2 and X2 = 70 gives column 4; the clamps below keep
					// indices inside the map.
					int LeftColumnToCheck = (int)BB.X1 / TileWidth;
					int TopRowToCheck = (int)BB.Y1 / TileHeight;
					int RightColumnToCheck = (int)BB.X2 / TileWidth;
					int BottomRowToCheck = (int)BB.Y2 / TileHeight;
					if (LeftColumnToCheck < 0)
					{
						LeftColumnToCheck = 0;
					}
					if (TopRowToCheck < 0)
					{
						TopRowToCheck = 0;
					}
					if (RightColumnToCheck >= TileMap.Width)
					{
						RightColumnToCheck = TileMap.Width - 1;
					}
					if (BottomRowToCheck >= TileMap.Height)
					{
						BottomRowToCheck = TileMap.Height - 1;
					}
					// accounting for duplicates at corners...
					int MaxTilesToCheck = (BottomRowToCheck - TopRowToCheck + 1) + (RightColumnToCheck - LeftColumnToCheck + 1);
					// enlarge the stored array if the current one isn't big enough
					if (Core.TilesToCheck.Length < MaxTilesToCheck)
					{
						Core.TilesToCheck = new Point[MaxTilesToCheck];
					}
					int TilesToCheckCounter = 0;
					// instead of checking every single tile in the bounding box
					// we can add slightly faster checking by only checking the tiles along the edge of the movement
					if (CollisionStepMovement.X > 0f)
					{
						// moving right so only check column on right
						for (int YCounter = TopRowToCheck; YCounter <= BottomRowToCheck; YCounter++)
						{
							// Only the leading edge is scanned; tiles behind it were already
							// outside the box before this step.
							Core.TilesToCheck[TilesToCheckCounter++] = new Point(RightColumnToCheck, YCounter);
						}
					}
					else if (CollisionStepMovement.X < 0f)
					{
						// moving left so only check column on left
						for (int YCounter = TopRowToCheck; YCounter <= BottomRowToCheck; YCounter++)
						{
							Core.TilesToCheck[TilesToCheckCounter++] = new Point(LeftColumnToCheck, YCounter);
						}
					}
					if (CollisionStepMovement.Y > 0f)
					{
						// moving down so only check row on bottom
						// note: if moving left or right don't check corners
						for (int XCounter = (CollisionStepMovement.X >= 0f ? LeftColumnToCheck : LeftColumnToCheck + 1);
							XCounter <= (CollisionStepMovement.X <= 0f ? RightColumnToCheck : RightColumnToCheck - 1); XCounter++)
						{
							Core.TilesToCheck[TilesToCheckCounter++] = new Point(XCounter, BottomRowToCheck);
						}
					}
					else if (CollisionStepMovement.Y < 0f)
					{
						// moving up so only check row on top
						// note: if moving left or right don't check corners
						for (int XCounter = (CollisionStepMovement.X >= 0f ? LeftColumnToCheck : LeftColumnToCheck + 1);
							XCounter <= (CollisionStepMovement.X <= 0f ? RightColumnToCheck : RightColumnToCheck - 1); XCounter++)
						{
							Core.TilesToCheck[TilesToCheckCounter++] = new Point(XCounter, TopRowToCheck);
						}
					}
					// Each pass handles at most one solid tile; any push clears this so the scan
					// repeats from the new position.
					Finished = true; // assume we are done and set this to false if we move the box
					// check the appropriate tiles
					for (int ChecksLeft = 0; ChecksLeft < TilesToCheckCounter && Finished != false; ChecksLeft++)
					{
						int XCounter = Core.TilesToCheck[ChecksLeft].X;
						int YCounter = Core.TilesToCheck[ChecksLeft].Y;
						if (TileMap.Map[XCounter, YCounter].TileID != cTileMap.BLANK_TILE)
						{
							eTileSolidity TileSolidity = TileSet.TileList[(int)TileMap.Map[XCounter, YCounter].TileID].Solidity;
							if (TileSolidity == eTileSolidity.Solid)
							{
								// distance to X is how far we can travel before colliding with the nearest vertical wall in the direction we are moving
								float DistanceX;
								// Negative when moving right: for a wall tile at column 5 (left
								// edge 80) and BB.X2 = 83, DistanceX = -3, moving the box back to
								// touch the wall.
								if (CollisionStepMovement.X > 0f)
								{
									DistanceX = -(BB.X2 - XCounter * TileWidth);
								}
								else
								{
									// Moving left, or not moving in X: tile 2's right edge is 48,
									// so BB.X1 = 45 gives +3. With no X movement this value is not
									// used, because TimeX becomes float.MaxValue.
									DistanceX = ((XCounter + 1) * TileWidth) - BB.X1;
								}
								// distance to Y is how far we can travel before colliding with the nearest horizontal wall in the direction we are moving
								float DistanceY;
								if (CollisionStepMovement.Y > 0f)
								{
									DistanceY = -(BB.Y2 - YCounter * TileHeight);
								}
								else
								{
									DistanceY = ((YCounter + 1) * TileHeight) - BB.Y1;
								}
								// time to X is how long it will take (at the current speed) before colliding with the nearest vertical wall in the direction we are moving
								float TimeX = (CollisionStepMovement.X == 0f ? float.MaxValue : System.Math.Abs(DistanceX / CollisionStepMovement.X));
								// time to Y is how long it will take (at the current speed) before colliding with the nearest horizontal wall in the direction we are moving
								float TimeY = (CollisionStepMovement.Y == 0f ? float.MaxValue : System.Math.Abs(DistanceY / CollisionStepMovement.Y));
								// test if the wall we will collide with first is also blocked
								// we check for solid tiles, because if the next tile is blocked we would never want to slide into it at an angle
								if (CollisionStepMovement.X != 0f)
								{
									if (CollisionStepMovement.Y > 0f)
									{ // if collide with floor
										// Moving down onto a tile that has a solid tile above it
										// means this is a wall face, not a floor, so the vertical
										// push is ruled out.
										if (YCounter - 1 >= 0 && TileMap.Map[XCounter, YCounter - 1].TileID != cTileMap.BLANK_TILE)
										{
											eTileSolidity BlockedSolidity = TileSet.TileList[(int)TileMap.Map[XCounter, YCounter - 1].TileID].Solidity;
											if (BlockedSolidity == eTileSolidity.Solid)
											{ // if blocked only collide with X
												TimeY = float.MaxValue;
											}
										}
									}
									else if (CollisionStepMovement.Y < 0f)
									{
										if (YCounter + 1 < TileMap.Height && TileMap.Map[XCounter, YCounter + 1].TileID != cTileMap.BLANK_TILE)
										{
											eTileSolidity BlockedSolidity = TileSet.TileList[(int)TileMap.Map[XCounter, YCounter + 1].TileID].Solidity;
											if (BlockedSolidity == eTileSolidity.Solid)
											{ // if blocked only collide with X
												TimeY = float.MaxValue;
											}
										}
									}
								}
								if (CollisionStepMovement.Y != 0f)
								{
									if (CollisionStepMovement.X > 0f)
									{ // if collide with left
										// Moving right into a tile that has a solid tile to its
										// left means this is a floor or ceiling face, so the
										// horizontal push is ruled out.
										if (XCounter - 1 >= 0 && TileMap.Map[XCounter - 1, YCounter].TileID != cTileMap.BLANK_TILE)
										{
											eTileSolidity BlockedSolidity = TileSet.TileList[(int)TileMap.Map[XCounter - 1, YCounter].TileID].Solidity;
											if (BlockedSolidity == eTileSolidity.Solid)
											{ // if blocked only collide with Y
												TimeX = float.MaxValue;
											}
										}
									}
									else if (CollisionStepMovement.X < 0f)
									{
										if (XCounter + 1 < TileMap.Width && TileMap.Map[XCounter + 1, YCounter].TileID != cTileMap.BLANK_TILE)
										{
											eTileSolidity BlockedSolidity = TileSet.TileList[(int)TileMap.Map[XCounter + 1, YCounter].TileID].Solidity;
											if (BlockedSolidity == eTileSolidity.Solid)
											{ // if blocked only collide with Y
												TimeX = float.MaxValue;
											}
										}
									}
								}
								// Ties go to Y. Core.CollisionResponseBias pushes slightly past
								// the edge, so the next pass no longer sees an overlap with this
								// tile.
								if (TimeX < TimeY)
								{
									// collide on X
									Location.X += (DistanceX + (CollisionStepMovement.X > 0f ? -Core.CollisionResponseBias : +Core.CollisionResponseBias));
								}
								else
								{
									// collide on Y
									Location.Y += (DistanceY + (CollisionStepMovement.Y > 0f ? -Core.CollisionResponseBias : +Core.CollisionResponseBias));
								}
								Finished = false;
								// Stop after one push; the outer loop rebuilds BB and rescans from
								// the corrected position.
								break;
							}
							else if (TileSolidity == eTileSolidity.OneWayTop
								// only collide if the movement is down
								 && CollisionStepMovement.Y > 0f
								// only collide if the tile is the current targeted row
								 && YCounter == BottomRowToCheck
								// and make sure the bottom of the bounding box is going to intersect the platform
								 && BB.Y2 - CollisionStepMovement.Y <= YCounter * TileHeight)
							{
								// use the assumption that movement is linear to check what X would have caused a collision
								float CollideX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y * (BB.Y2 - YCounter * TileHeight));
								// Only lands if the box overlapped the platform tile horizontally
								// at the moment it crossed the top.
								if (CollideX + CollisionBox.X1 < (XCounter + 1) * TileWidth && CollideX + CollisionBox.X2 > XCounter * TileWidth)
								{
									// the platform never moves vertically so the above formula will calculate where the object's X needs to be to be on top of the platform
									Location.Y = YCounter * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;

									Finished = false;
								}
							}
							// else nothing
						}
					}
					BB.Set(ref CollisionBox, ref Location);
				}
			}
			// collide with other niche game objects (if we are meant to)
			if (ParentCollection.CollideWithObjectTypes != null)
			{
				// Each listed type's collection tests this object against its own members on this
				// layer; overlaps come back through Internal_Collide.
				foreach (Type CollideWithType in ParentCollection.CollideWithObjectTypes)
				{
					Core.GameObjects.GameObjectCollections[CollideWithType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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

		public void Internal_UpdateWithCollisions()
		{
			// will be equal if no collsions occured
			// because of that we don't have to convert OldLocation to localspace
			OldLocation = Location;

			Update();

			if (Teleport)
			{
				Teleport = false;
				OldLocation = Location;
			}

			// update collision step movement
			CollisionStepMovement = (Location != OldLocation
				// in step distrabution movement
				? ((Location - OldLocation) / Core.NumberOfCollisionSteps)
				// no movement on a collision
				: (Vector2.Zero)); // same as new Vector2(0f, 0f)
		}

		public void Internal_Draw()
		{
			// Sets the framework's local draw location to this object's Location before the sprite
			// and whip are drawn.
			Display.LocalLocation = Location;

			Draw();
		}

		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
			where U : struct, IGameObject<U>
		{
			Collide<U>(ref GameObject, ObjectIndex);
		}

		#endregion

		#region Custom Functions

		private void Initialize()
		{
			// set variables
			sprite = new cSprite();
			// Sprite graphics come from Game1.instance; the whip is a separate sprite drawn over
			// the body frames during a swing.
			sprite.Init(Game1.instance.dirtmaster, 0f, 0f, 0);
			whip = new cSprite();
			whip.Init(Game1.instance.dirtWhip, 0f, 0f, 0);

			alpha = 3f;

			scale = 3;
			hitNum = -1;
			impactNum = -1;
			points = 1000;
			hp = 45;
			escapeHp = 21;
			// Example: origin.X = 1000 gives borders 664 and 1336.
			leftBorder = origin.X - 112 * scale;
			rightBorder = origin.X + 112 * scale;

			power.Y = (-60 * scale);
			power.X = (40 * scale);

			resistX = -30 * scale;
			resistY = -35 * scale;

			gravity = 500 * scale;
			maxFall = 400 * scale;

			pushback = 40 * scale;

			jumpPower = 150 * scale;
			jumpSpeed = 40 * scale;

			// Reads the player as entry 0 of tinyBCollection, so the player must already exist
			// when the boss is created.
			facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
				? (-1) : (1);

			// A 54 by 72 px box whose bottom edge is at Location.Y, so Location is the boss's
			// feet.
			CollisionBox = new BoundingBox2D(-9 * scale, -24 * scale, 9 * scale, 0);

			// The companion impact box starts at the boss, shares his collision box and knockback,
			// and stores its own index in id, which Collide uses to ignore the boss's own box.
			oEnemyImpact e = new oEnemyImpact();
			e.Location = new Vector2(Location.X, Location.Y);
			myImpact = Quail2D.Core.GameObjects.AddGameObject<oEnemyImpact>(ref e, Layer);
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = (CollisionBox);
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

			oAttack a = new oAttack();
			a.Location = new Vector2(Location.X, Location.Y);
			myAttack = Quail2D.Core.GameObjects.AddGameObject<oAttack>(ref a, Layer);
			// Whip knockback given to whatever the attack box hits: (510, -360) at scale 3.
			Game1.instance.attackCollection.GameObjectsList[myAttack].power = new Vector2(170 * scale, -120 * scale);
			Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;

			// The meter starts with the boss's full hp and is updated from hp every frame.
			oBossMeter b = new oBossMeter();
			b.hp = hp;
			myMeter = Quail2D.Core.GameObjects.AddGameObject<oBossMeter>(ref b, Layer);
        }

		private void Update()
		{
			// Frame time in seconds; all timers and speed integration below use it.
			time = Core.TimeElapsed;
			handled = false;

			// The whip box is switched off every frame and only switched back on during active
			// whip frames further down.
			Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = false; //attack is off
			

			if (impactTime > 0f) { impactTime -= time; }

			// Once seen dead, the player stays recorded as dead for the rest of this object's
			// life.
			if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
			{
				playerDead = true;
			}

			playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;

			// Knockback branch: runs while a non-fatal blow has the boss flying.
			if (hit && hp > 0)
			{
				//hit
				needBomb = false;
				jumpBombs = false;
				standBomb = false;
				whipping = false;
				whip.StopAnimation();
				switchSides = false;
				laugh = false;
				
				// A hit during the escape or hook phase drops him back into the ground cycle from
				// step 0.
				if (onHook || escape) { groundSteps = 0; }

				onHook = false;
				escape = false;
				whistle = false;

				guardBombs = true;

				if (!active)
				{
					active = true;
				}

				// Raising whipDelay to its 0.5 s threshold lets the whip fire right away once he
				// recovers near the player.
				if (standBombDelay <= 0.5f) { standBombDelay = 0.5f; }
				if (whipDelay <= 0.5f) { whipDelay = 0.5f; }

				//ground or roof
				if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
					(vspeed > 0f)) && vspeed >= 0f)
				{

					// Lands hard enough to bounce above 390 px/s: 500 becomes -250. Slower contact
					// stops him and clears hit.
					if (vspeed > 130 * scale) { vspeed = -vspeed * .5f; }
					else { vspeed = 0; hit = false; onGround = true; jump = false; }

					// Horizontal speed halves on each contact above 120 px/s and otherwise stops;
					// either of these two checks can end the knockback.
					if (hspeed > 40 * scale || hspeed < -40 * scale) { hspeed *= .5f; }
					else { hspeed = 0; hit = false; onGround = true; jump = false; }
				} else
				{
					vspeed += gravity * time;
				}

				// His impact knockback grows with his flight speed, never below 120.
				if (hspeed > 40 * scale) { power.X = hspeed; }
				else { power.X = 40 * scale; }

				//hit roof
				if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
					(vspeed > 0f)) && vspeed < 0f)
				{

					vspeed = -vspeed;

				}

				//walls
				//hit wall
				if (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0f || Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0f)
				{

					// A wall hit at 40 px/s or more rebounds at half speed and adds an upward pop
					// of the same size: hspeed 300 becomes -150 with vspeed lowered by 150.
					if (Math.Abs(hspeed) >= 40f) { hspeed = (-hspeed * 0.5f); vspeed -= Math.Abs(hspeed); }
					else { hspeed = 0; }
				}

				//adjust facing
				if (hspeed < 0f) { facing = 1; }
				else { facing = -1; }

				Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;

				// Flying faster than 300 px/s makes his impact box hurtful, so other objects he is
				// thrown into take damage.
				if (Math.Abs(hspeed) > 100 * scale)
				{
					Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;

					if (Math.Abs(vspeed) < Math.Abs(hspeed))
					{
						sprite.RunAnimation(10);
						if (hspeed < 0f) { facing = 1; }
						else { facing = -1; }
					}
				} else
				{
					sprite.RunAnimation(10);
				}

				// Once landed, he faces the player again and his impact box stops hurting.
				if (!hit)
				{
					vspeed = 0;
					facing = ((Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
						? (-1) : (1));
					Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
				}

				
			}
			else if ((hit && hp <= 0) || hp <= 0)
			{
				dead = true;
				whipping = false;

				//ground or roof
				if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
					(vspeed > 0f)) && vspeed >= 0f)
				{
					// The first ground contact reverses and halves vspeed and halves hspeed; the
					// second sets deadForReal and stops all motion.
					if (!deadForReal)
					{
						vspeed = -vspeed * .5f;
						if (secondDeadBounce) { deadForReal = true; hspeed = 0; vspeed = 0; hit = false;
							onGround = true; }
						if (!secondDeadBounce)
						{
							secondDeadBounce = true;
							hspeed *= .5f;
						}
					} else
					{
						vspeed = 0; hit = false; onGround = true;
					}
				}
				else
				{
					vspeed += gravity * time;
				}

				//hit roof
				if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
					(vspeed > 0f)) && vspeed < 0f)
				{

					vspeed = -vspeed;

				}

				//walls
				//hit wall
				if (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0f || Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0f)
				{

					if (Math.Abs(hspeed) >= 40f) { hspeed = (-hspeed * 0.5f); vspeed -= Math.Abs(hspeed); }
					else { hspeed = 0; }
				}

				//adjust facing
				if (hspeed < 0f) { facing = 1; }
				else if (hspeed > 0f) { facing = -1; }

				// Runs once he lies still after the second bounce: six bombs fan out, then the
				// fade starts.
				if (deadForReal && vspeed == 0)
				{
					//bomb death
					if (!deathBombs)
					{
						Game1.SFX.Play(Game1.SFX.dirtBomb);

						deathBombs = true;
						for (int i = 0; i < 6; i++)
						{
							oBomb c = new oBomb();
							c.dirtmasterDeathType = true;
							// The first three bombs go off after 0.75–1.25 s and the other three
							// after 1.35–2.5 s, so the explosions come in two waves.
							if (i < 3) { c.detonationTime = Core.RandomFloat(.75f, 1.25f); }
							else { c.detonationTime = Core.RandomFloat(1.35f, 2.5f); }
							c.Location.X = Location.X;
							c.Location.Y = Location.Y - 16 * scale;
							c.gravity = 500 * scale;
							c.vspeed = -120 * scale;

							// Horizontal speeds step by 180 px/s: i = 0 gives -540 and i = 5 gives
							// 360.
							c.hspeed = ((-180 + (60 * i)) * scale);
							needJumpBombs--;
							Core.GameObjects.AddGameObject<oBomb>(ref c, Layer);
						}
					}

					// With alpha at 3 this takes 30 s, the last 10 s being the visible fade.
					alpha -= .1f * time;

					if (alpha <= 0) { Destroy = true; }
				}

			}
			else
			{
				// Faces the player except while a whip swing is running, so the swing keeps its
				// direction.
				if (!whipping && !hit && !dead)
				{
					facing = ((Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X)
						? (-1) : (1));
				}

				if (!active)
				{
					//not active
					if (!laugh && onGround && groundSteps == 0)
					{
						//start laugh
						Game1.SFX.Play(Game1.SFX.dirtLaugh);
						sprite.RunAnimation(1);
						laugh = true;
						laughTime = 1.25f;
					}

					if (onGround && groundSteps == 1)
					{
						//done laughing
						active = true;
						standBombDelay = 2f;
						groundSteps = 0;
						guardBombs = true;
					}
				}

				//weight
				//ground or roof
				if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2,
					(vspeed >= 0f)) && vspeed >= 0f)
				{

					vspeed = 0;
					hspeed = 0;
					if (jump)
					{
						impact = true;
						sprite.RunAnimation(9);
					}
					jump = false;


				}
				else
				{
					vspeed += gravity * time;
					jump = true;
					onGround = false;
				}

				//jump and place bombs if need to
				if (jumpBombs)
				{
					if (onGround || needJumpBombs <= 0)
					{
						jumpBombs = false;
						needJumpBombs = 0;
					}
					else
					{
						bombDelay -= time;
						if (needJumpBombs > 0 && bombDelay <= 0 && sprite.AnimationSequence != 5)
						{
							//bomb!
							sprite.RunAnimation(5);

							oBomb b = new oBomb();
							b.directType = true;
							b.Location.X = Location.X + 20 * scale * facing;
							b.Location.Y = Location.Y - 32 * scale;
							b.gravity = 500 * scale;
							// Aims at a point 42 px above the player's feet; atan2 works in screen
							// space, where positive Y is down, and the result is converted to
							// degrees.
							b.angle =
								MathHelper.ToDegrees((float)Math.Atan2(playerLoc.Y - 14 * scale - b.Location.Y,
								playerLoc.X - b.Location.X));
							b.speed = 170 * scale;

							Core.GameObjects.AddGameObject<oBomb>(ref b, Layer);
							needJumpBombs--;

							bombDelay = 1.25f;
						}
					}
				}


				// Ground attack cycle; it is paused while he laughs.
				if (guardBombs && !laugh)
				{

					//guard bombs, check if hit and jump away or bomb in
					if (gotHit && onGround && !switchSides && !whipping && !standBomb)
					{
						//hit and on the ground, jump away
						if (Math.Abs(Location.X - playerLoc.X) <= (100 * scale))
						{
							vspeed = -225 * scale;
							switchSides = true;
							hspeed = ((Location.X < origin.X)
								? (1) : (-1)) * 250 * scale;
							gotHit = false;
							standBomb = false;
						}

						groundStepTime = 0f;
					}

					//check proximity, whip if close, step if far
					if (Math.Abs(Location.X - playerLoc.X) <= (64 * scale) && !jump && !standBomb && !switchSides)
					{
						whipDelay += time;
						if ((whipDelay >= .5f || instaWhip) && !whipping)
						{
							Game1.SFX.Play(Game1.SFX.dirtWhip);
							whipping = true;
							sprite.RunAnimation(2);
							whip.RunAnimation(0);
							whipDelay = 0f;
							whipStar = false;
							instaWhip = false;
						}
					} else
					{
						whipDelay = 0f;
					}

					groundStepTime -= time;
					// Every 2.4 s on the ground he takes the next step. If the player is within
					// 144 px he always jumps with bombs. Otherwise, far from the player, the cycle
					// goes stand bomb (0 to 1), jump bombs (1 to 2), stand bomb (2 to 3), switch
					// sides (3 to 4).
					if (onGround && !whipping && !standBomb && !switchSides && groundStepTime <= 0f)
					{
						if (Math.Abs(Location.X - playerLoc.X) <= (48 * scale) || groundSteps == 1)
						{
							vspeed = -275 * scale;//-275
							jumpDelay = 5f;
							jumpBombs = true;
							needJumpBombs = 2;
							bombDelay = .25f;

							groundSteps++;
						}
						else if (groundSteps == 0 || groundSteps == 2)
						{
							//stand bomb
							needBomb = true;
							sprite.RunAnimation(3);
							standBomb = true;

							groundSteps++;
						}
						else if (groundSteps == 3)
						{
							vspeed = -225 * scale;
							switchSides = true;
							hspeed = ((Location.X < origin.X)
								? (1) : (-1)) * 250 * scale;
							gotHit = false;
							groundSteps++;
						}

						// Past step 3 the cycle restarts, unless hp is at or below escapeHp; then
						// escape starts once no other action is running, and otherwise waits for a
						// later step.
						if (groundSteps > 3 && hp <= escapeHp)
						{
							//escape
							if (!whipping && !standBomb && !switchSides && !jumpBombs)
							{
								guardBombs = false;
								escape = true;
							}

						} else if (groundSteps > 3)
						{
							groundSteps = 0;
						}

						groundStepTime = 2.4f;
						
					}
				}

				//phase 2
				if (escape)
				{
					if (!onHook)
					{
						whistle = true;

						if (onGround)
						{
							vspeed = - 290 * scale;
						}

						if (Location.Y < origin.Y - 68 * scale)
						{
							if (Location.Y < origin.Y - 68 * scale)
							{
								Location.Y = origin.Y - 68 * scale;
							}
							onHook = true;
						}

						if (vspeed != 0)
						{
							hspeed = 180 * scale * ((Location.X < origin.X)
								? (1) : (-1));
						}
					}
					else
					{
						vspeed = 0f;
						hspeed = 0f;

						// The whistle plays once on arrival and loads the spawners: 3 climbers
						// every 1.2 s and 3 goblins every 1.6 s.
						if (whistle && sprite.AnimationSequence != 13)
						{
							Game1.SFX.Play(Game1.SFX.dirtWhistle);
							sprite.RunAnimation(13);
							climbGobbos = 3;
							climbGobboRate = 1.2f;
							gobbos = 3; gobboRate = 1.6f;
							armorGobbos = 4;
							armorGobboRate = 1.2f;
							giants = 1;
							giantRate = 4f;
						}

						// After the whistle animation ends he throws three bombs, the first 2.5 s
						// later and then 2.5 s apart.
						if (whistle && !sprite.IsAnimating())
						{
							whistle = false;
							bombDelay = 2.5f;
							needJumpBombs = 3;
						}

						//bombs
						if (!whistle)
						{
							bombDelay -= time;

							// Two seconds after the last bomb (bombDelay down to 0.5) he leaves
							// the hook and the ground cycle restarts at step 0; gravity then
							// brings him down.
							if (needJumpBombs <= 0 && bombDelay <= .5f)
							{
								onHook = false;
								escape = false;
								guardBombs = true;
								groundSteps = 0;
							}

							if (bombDelay <= 0 && !whistle)
							{
								sprite.RunAnimation(14);

								oBomb b = new oBomb();
								b.directType = true;
								b.Location.X = Location.X + 20 * scale * facing;
								b.Location.Y = Location.Y - 32 * scale;
								b.gravity = 500 * scale;
								b.angle =
									MathHelper.ToDegrees((float)Math.Atan2(playerLoc.Y - 14 * scale - b.Location.Y,
									playerLoc.X - b.Location.X));
								b.speed = 170 * scale;
								
								needJumpBombs--;

								Core.GameObjects.AddGameObject<oBomb>(ref b, Layer);

								bombDelay = 2.5f;
							}

						}
						

					}
				}

				//whip
				if (whipping)
				{
					// The whip sprite runs one frame behind the body, so its frame is forced from
					// the body's frame.
					if (sprite.AnimationFrame >= 1)
					{
						whip.ForceAnimationFrame(sprite.AnimationFrame - 1);
					}

					// Frames 3 to 5 are the active part of the swing; the box reaches 138 px to
					// the facing side, and 168 px on frames 4 and 5.
					if (sprite.AnimationFrame >= 3 && sprite.AnimationFrame <= 5)
					{
						Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = true;
						Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox =
							new BoundingBox2D(((facing == 1) ? (46) : (0)) * scale, -4 * scale,
							((facing == 1) ? (0) : ((-46))) * scale, 14 * scale);
						attackX = 0;
					}

					if (sprite.AnimationFrame == 4)
					{
						Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox =
							new BoundingBox2D(((facing == 1) ? (56) : (0)) * scale, 4 * scale,
							((facing == 1) ? (0) : ((-56))) * scale, 14 * scale);
						attackX = 0;

						// One hit star per swing, 132 px ahead of the boss.
						if (!whipStar)
						{
							oHitStar s = new oHitStar();
							s.Location = new Vector2(Location.X + 44 * scale * facing, Location.Y);
							Core.GameObjects.AddGameObject<oHitStar>(ref s, Layer);
                            whipStar = true;
						}
                    }

					if (sprite.AnimationFrame == 5)
					{
						Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox =
							new BoundingBox2D(((facing == 1) ? (56) : (0)) * scale, 8 * scale,
							((facing == 1) ? (0) : ((-56))) * scale, 14 * scale);
						attackX = 0;
					}

					if ((!sprite.IsAnimating()))
					{
						whipping = false;
					}

				}

				//stand bomb
				if (standBomb)
				{
					if (sprite.AnimationSequence == 3 && !sprite.IsAnimating())
					{
						sprite.RunAnimation(4);
					}
					if (sprite.AnimationSequence == 4 && sprite.AnimationFrame == 1)
					{
						if (needBomb)
						{
							//spawn bomb

							oBomb b = new oBomb();
							b.directType = true;
							b.Location.X = Location.X + 20 * scale * facing;
							b.Location.Y = Location.Y - 32 * scale;
							b.gravity = 500 * scale;
							b.angle =
								MathHelper.ToDegrees((float)Math.Atan2(playerLoc.Y - 14 * scale - b.Location.Y,
								playerLoc.X - b.Location.X));
							b.speed = 180 * scale;

							Core.GameObjects.AddGameObject<oBomb>(ref b, Layer);

							needBomb = false;
						}
					}
					if (sprite.AnimationSequence == 4 && !sprite.IsAnimating())
					{
						standBomb = false;
					}
				}

				//impact end
				if (impact && !sprite.IsAnimating())
				{
					impact = false;
					onGround = true;
				}

				//laugh
				if (laugh)
				{
					sprite.RunAnimation(1);
					laughTime -= time;
					whip.StopAnimation();

					if (laughTime <= 0f)
					{
						//end laugh
						laugh = false;
						groundSteps++;
					}
				}

				//switch sides
				if (switchSides)
				{
					if (((vspeed >= 0f && hspeed > 0f && Location.X >= rightBorder) || (hspeed < 0f
						&& Location.X <= leftBorder)) || (impact || hit))
					{
						hspeed = 0;
						switchSides = false;
					}
				}

				// While the player is dead he keeps laughing on the ground; the sound plays only
				// when a laugh starts.
				if (playerDead && onGround)
				{
					if (!laugh) { Game1.SFX.Play(Game1.SFX.dirtLaugh); }
					laugh = true;
					laughTime = 10f;
					whipping = false;
				}

			}

			// Goblins drop in at the top of the camera, 576 px left or right of centre at random,
			// and 30% of them are green.
			if (gobbos > 0)
			{
                gobboTime += time;
				if (gobboTime >= gobboRate)
				{
					oGobbo g = new oGobbo();
					g.Location = new Vector2(origin.X +
						(((Core.RandomChance(50f)) ? (12) : (-12)) * 16 * scale),
						Game1.instance.mainCamera.CameraPosition.Y);
					g.spawnGob = true;
					if (Core.RandomChance(30f)) { g.green = true; }
					g.jump = true;
					Core.GameObjects.AddGameObject<oGobbo>(ref g, Layer);

					gobboTime = 0;
					gobbos--;
				}
            }

			// Climbers appear at a random X between the borders, 648 px below the top of the
			// camera.
			if (climbGobbos > 0)
			{
                climbGobboTime += time;
				if (climbGobboTime >= climbGobboRate)
				{
					oGobClimber g = new oGobClimber();
					g.Location = new Vector2(Core.RandomFloat(leftBorder, rightBorder),
						Game1.instance.mainCamera.CameraPosition.Y + 648);

					Core.GameObjects.AddGameObject<oGobClimber>(ref g, Layer);

					climbGobboTime = 0;
					climbGobbos--;

				}
            }
			

			//animations
			if (onGround && !jump && !impact && !whipping && !laugh && !hit && !standBomb && !dead)
			{
				sprite.RunAnimation(0);
			} else if (onHook && !dead)
			{
				if ((!hit && (sprite.AnimationSequence == 13 && !sprite.IsAnimating()) || (sprite.AnimationSequence == 14 && !sprite.IsAnimating()) || (sprite.AnimationSequence != 14 && sprite.AnimationSequence != 13)))
				{ sprite.RunAnimation(12); }
			}else
			{
				if (jump && !hit && (sprite.AnimationSequence != 5 || !sprite.IsAnimating()) && !dead)
				{
					// Near the top of an arc (|vspeed| < 50) shows the apex pose, otherwise rising
					// or falling.
					if (vspeed > -50f && vspeed < 50f)
					{
						sprite.RunAnimation(7);
					} else if (vspeed < 0f)
					{
						sprite.RunAnimation(6);
					} else if (vspeed > 0f)
					{
						sprite.RunAnimation(8);
					}
				}
				else if (dead || hp <= 0)
				{
					if (!secondDeadBounce)
					{
						if (vspeed < 0) { sprite.RunAnimation(10); }
						else if (vspeed >= 0) { sprite.RunAnimation(15); }
					} else
					{
						if (!deadForReal)
						{
							if (vspeed < 0 && sprite.AnimationSequence != 16) { sprite.RunAnimation(16); }
							else if (vspeed >= 0) { sprite.RunAnimation(17); }
						} else
						{
							if (sprite.AnimationSequence != 18) { sprite.RunAnimation(18); }
						}
                    }
				}

			}


			if (facing == 1)
			{
				sprite.HorzFlip = true;
			} else
			{
				sprite.HorzFlip = false;
			}

			whip.HorzFlip = sprite.HorzFlip;

			// Only downward speed is capped; upward launches can exceed maxFall.
			if (vspeed > maxFall) { vspeed = maxFall; }

			Location.X += hspeed * time;
			Location.Y += vspeed * time;

			// Companions are destroyed together with the boss so no hitboxes are left behind.
			if (Destroy)
			{
				Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
				Game1.instance.attackCollection.GameObjectsList[myAttack].Destroy = true;
			}
			
			// Companions are moved to the boss after his movement, so they line up with this
			// frame's position.
			Game1.instance.bossMeterCollection.GameObjectsList[myMeter].hp = hp;
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
			Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = Location;
			Game1.instance.attackCollection.GameObjectsList[myAttack].target = new Vector2(Location.X +
				((sprite.HorzFlip) ? (attackX) : (-attackX)), Location.Y - (16 * scale));
			
			sprite.TintColor = new Color(1f, 1f, 1f, alpha);
			// The bounding box is taken from the body sprite and then widened to include the whip.
			sprite.Update(); sprite.SetBoundingBox(ref BoundingBox);
			whip.TintColor = new Color(1f, 1f, 1f, alpha);
			whip.Update(); whip.ExpandBoundingBox(ref BoundingBox);
			
		}

		
		private void Draw()
		{
			// The whip is drawn first so the body is drawn over it, and only from frame 1 of a
			// swing.
			if (whipping && sprite.AnimationFrame >= 1)
			{ whip.Draw(); }
			sprite.Draw();
		}

		/// <summary>
		/// Called for each overlapping object the framework reports: the player's sword box damages
		/// the boss, his body hurts the player or ridden mounts, and other enemies' impact boxes
		/// damage him.
		/// </summary>
		private void Collide<U>(ref U GameObject, int ObjectIndex)
			where U : struct, IGameObject<U>
		{
			// is it really the player
			// or could this be duplicate collisions from the result of moving away from another object like lava
			// (the player hasn't stopped colliding with the lava on the next step of movement)
			// if it could be a duplicate collision than this "if statement" should be true
			if (handled)
			{
				return;
			}

			// A sword box hurts only while it is hurtful and has a new attackNum, and never once
			// the boss is dead.
			if (GameObject.GetType() == typeof(oSwordBox) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful
				&& hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum
				&& !dead)
			{
                hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
				Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
				// Only strong blows (power.X of at least 300) or a killing blow launch him away
				// from the player: power.X 400 gives hspeed 310 away from the player.
				if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X >= 100 * scale || hp <= 0) {
					hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X *
						((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ?
						(1) : (-1)) + resistX * ((Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ?
						(1) : (-1));
					vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;

					hit = true;
					gotHit = true;
				}

				if (hp > 0)
				{
					// The sword box recoils away from the boss, but only if he survives the hit.
					Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].pushback = pushback *
						((Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X) ? (1) : (-1));
				}

				hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

				Game1.SFX.Play(Game1.SFX.enemyHit);

				Vector2 s = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,
					this.Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

				oHitStar h = new oHitStar();
				h.Location = s;

				Core.GameObjects.AddGameObject<oHitStar>(ref h, Layer);

				// The kill's points go to the score and the boss tally, and a score popup appears
				// at the hit star.
				if (points > 0 && hp <= 0)
				{
                    Game1.instance.currentScore += points;
					Game1.instance.pointsToAddToScore += points;
					Game1.instance.bossPoints += points;

					pScoreItem sc = new pScoreItem();
					sc.points = points;
					sc.Location = s;

					Core.GameObjects.AddGameObject<pScoreItem>(ref sc, Layer);

					points = 0;
				}

			} else if (GameObject.GetType() == typeof(oTinyB) && !hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
			{
				// Touch damage to the player, unless the player is invincible, already hit or
				// dead, or the boss is being knocked back.
				Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
			} else if (GameObject.GetType() == typeof(oCat) && !hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
			{
				Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
			} else if (GameObject.GetType() == typeof(oBee) && !hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
			{
				Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
			}

			// Another enemy's hurtful impact box damages him, but not his own box, not while his
			// own box is hurtful, and not during the 0.2 s cooldown.
			if (GameObject.GetType() == typeof(oEnemyImpact) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful
				&& impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum
				&& Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact
				&& !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful
				&& !dead
				&& impactTime <= 0f)
			{
				Game1.SFX.Play(Game1.SFX.enemyHit);
				// An impact box with sDamage 0 still does 1 damage.
				hp -= ((Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage != 0) ? (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage) : 1);
				if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X >= 100 * scale || hp <= 0) {
					hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X *
						((Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ?
						(1) : (-1)) + resistX * ((Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X) ?
						(1) : (-1));
					vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
					hit = true;
					gotHit = true;
				}
				impactNum = -2;
				impactTime = .2f;

				Vector2 s = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location,
					this.Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

				oHitStar h = new oHitStar();
				h.Location = s;

				Core.GameObjects.AddGameObject<oHitStar>(ref h, Layer);

				if (points > 0 && hp <= 0)
				{
                    Game1.instance.currentScore += points;
					Game1.instance.pointsToAddToScore += points;
					Game1.instance.bossPoints += points;

					pScoreItem sc = new pScoreItem();
					sc.points = points;
					sc.Location = s;

					Core.GameObjects.AddGameObject<pScoreItem>(ref sc, Layer);

					points = 0;
				}

			}
			
		}

		#endregion
	}
}
