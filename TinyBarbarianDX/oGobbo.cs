/*
 * A walking, hopping enemy object for the Quail2D engine. Internal_Initialize sets its tuning,
 * spawns a companion oEnemyImpact and keeps that object's index in myImpact. Each frame,
 * Internal_UpdateWithCollisions saves OldLocation, runs Update and splits the move into
 * CollisionStepMovement slices. Internal_CheckForCollisions then pushes the box out of solid tiles
 * and sends object contacts to Collide. Update runs either knockback physics (while hit) or the
 * walk-and-hop chase of tinyBCollection index 0, then moves by hspeed/vspeed and copies target and
 * hurtful state to the companion impact.
 */
namespace TinyBarbarianDX {
	using System;
	using Microsoft.Xna.Framework;
	using Quail2D;
	public struct oGobbo : IGameObject<oGobbo> {
		cSprite sprite;
		/// <summary>
		/// Chooses the texture in Initialize, so it must be set before the object is added.
		/// </summary>
		public bool green;
		/// <summary>
		/// Multiplier for every distance and speed constant; set to 3, so walkSpeed becomes 90 and
		/// gravity 1500.
		/// </summary>
		int scale;
		public int hp;
		/// <summary>
		/// Latched true once the tracked oTinyB is dead and never cleared here; it stops turning
		/// toward it and standing walks.
		/// </summary>
		bool playerDead;
		bool handled;
		/// <summary>
		/// Seconds elapsed this frame, taken from Core.TimeElapsed at the start of Update.
		/// </summary>
		float time;
		/// <summary>
		/// attackNum of the last sword box / enemy impact that landed, so one attack is applied
		/// only once; both start at -1.
		/// </summary>
		int hitNum, impactNum;
		/// <summary>
		/// True while in knockback; Update then runs bounce physics instead of walking.
		/// </summary>
		public bool hit;
		/// <summary>
		/// Starts at 3 and drops 0.1 per second once dead; Color clamps alpha to 1, so the sprite
		/// stays opaque for 20 s and is destroyed after 30 s.
		/// </summary>
		float alpha;

		/// <summary>
		/// Knockback handed to whatever this touches and shared with the companion impact; with
		/// scale 3 it is (120, -180).
		/// </summary>
		Vector2 power;
		float walkSpeed, jumpSpeed;
		/// <summary>
		/// -1 moves left, +1 moves right and flips the sprite horizontally.
		/// </summary>
		public int facing;
		float jumpPower;
		/// <summary>
		/// Countdown before a hop; while positive the object stands still.
		/// </summary>
		float pauseTime;
		/// <summary>
		/// turnTime is a 0.25 s cooldown after turning toward the target; maxFall caps vspeed at
		/// 1200.
		/// </summary>
		float turnTime, maxFall;
		bool jumpPause;
		/// <summary>
		/// Added to incoming knockback, -30 horizontally and -90 vertically with scale 3.
		/// </summary>
		float resistX, resistY;
		/// <summary>
		/// jump means airborne; spawnGob gives one entry hop and exempts the object from off-screen
		/// removal until it is visible.
		/// </summary>
		public bool jump, spawnGob;
		bool dead;
		public float vspeed;
		float hspeed;
		float gravity;
		/// <summary>
		/// Index of the companion oEnemyImpact in enemyImpactCollection; used every frame to drive
		/// it.
		/// </summary>
		int myImpact;

		/// <summary>
		/// Lockout after a sword hit (0.1 s) during which further sword hits are ignored.
		/// </summary>
		float hitTime;

		cGameObjectCollection<oGobbo> ParentCollection;
		public cLayer Layer;
		int PrevObjectIndex;
		/// <summary>
		/// Position before this frame's Update; collision steps rewind to it and replay the move.
		/// </summary>
		Vector2 OldLocation;
		public Vector2 CollisionStepMovement;
		public bool Destroy;
		public bool Teleport;
		public Vector2 Location;
		public BoundingBox2D BoundingBox;
		public BoundingBox2D CollisionBox;

		/// <summary>
		/// Runs once from Internal_Initialize after Layer is set; Location must already be
		/// assigned, and tinyBCollection must hold an object at index 0.
		/// </summary>
		void Initialize() {
			sprite = new cSprite();
			if (green)
				sprite.Init(Game1.instance.gobboGreen, 0,0);
			else
				sprite.Init(Game1.instance.gobbo, 0,0);
			alpha = 3;

			scale = 3;
			hitNum = impactNum = -1;
			hp = 3;
			power.Y = -60*scale;
			power.X = 40*scale;
			resistX = -10*scale;
			resistY = -30*scale;

			gravity = 500*scale;
			maxFall = 400*scale;
			walkSpeed = 30*scale;
			jumpPower = 150*scale;
			jumpSpeed = 40*scale;
			
			// Starts out facing the tracked oTinyB.
			facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ?-1:
				1;
			// With scale 3 the box spans x -18..21 and y -45..0 around Location, so Location is
			// the feet.
			CollisionBox=new BoundingBox2D(-6*scale,-15*scale, 7*scale, 0);
			// The companion impact damages others on this object's behalf; its box, knockback and
			// id are set through the collection at the returned index.
			oEnemyImpact e =new oEnemyImpact();
			e.Location=new Vector2(Location.X,Location.Y);
			myImpact=Core.GameObjects.AddGameObject(ref e, Layer);

			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power=power;
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id=myImpact;

			
		}

    void Update() {
		// All per-frame integration below uses this one time value.
		time=Core.TimeElapsed;
			handled=false;
			if (hitTime > 0)
				hitTime-= time;
			if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
				playerDead=true;
    		// Removes this object and its impact once off-screen with Y past the camera position's
    		// Y, unless it is still entering.
    		if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox)&&!spawnGob&& Location.Y> Game1.instance.mainCamera.CameraPosition.Y) {
				Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy=true;
				Destroy=true;
				
			}
			// Knockback state: bounce off floor, ceiling and walls until the motion settles.
			if (hit) {
				// Landing while moving down: above 390 it bounces at half speed (600 becomes
				// -300); slower stops and ends the hit. Horizontal speed above 120 is halved,
				// otherwise zeroed, which also ends the hit.
				if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed>0) && vspeed>=0) {

					if (vspeed>130*scale) {
						vspeed=-vspeed*0.5f;
					} else {
						vspeed=0;
						hit=false;
					}
					if (hspeed>40*scale||hspeed<-40*scale) {
					hspeed*=0.5f;
					} else {
						hspeed=0;
						hit=false;
					}
				} else {
					vspeed+= gravity * time;
				}
				// A rightward fling faster than 120 passes its own speed as knockback; otherwise
				// 120 is used.
				if (hspeed>40*scale) {
				power.X=hspeed;
				} else {
					power.X=40*scale;
				}
				if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed>0) && vspeed<0) {
					vspeed=-vspeed;
				}
				// A wall hit at 40 or more reverses and halves hspeed and adds that much upward
				// speed, e.g. 300 becomes -150 with vspeed reduced by 150.
				if (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1,  Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2)&& hspeed>0 ||
					 Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1,  Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed<0) {
						 if (Math.Abs(hspeed)>=40) {
						hspeed=-hspeed*0.5f;
						vspeed-=Math.Abs(hspeed);
						} else {
						hspeed=0;

						}


				}
				// The companion only hurts others while flung faster than 300 horizontally; the
				// spin animation plays when sideways speed dominates.
				Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful=false;
				if (Math.Abs(hspeed)>100*scale) {
				Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful=true;
				if (Math.Abs( vspeed)<Math.Abs(hspeed)) {
					sprite.RunAnimation(5);
					if (hspeed<0) {
						facing=1;
					} else {
						facing=-1;
					}
				}

				} else {
				sprite.RunAnimation(4);
				}
				// Knockback ended this frame: clear vertical speed and pause, and face the tracked
				// oTinyB again.
				if (!hit) {
					vspeed=0;
					pauseTime=0;

					facing=Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ?-1:
				1;
				Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful=false;
				}
			} else {


				// Dying: pick animation 7 or 8 once (the cast truncates the random value) and
				// remove the impact at that moment, then stop and fade.
				if (hp<=0) {
					dead=true;
					if (sprite.AnimationSequence!=7&&sprite.AnimationSequence!=8) {
			sprite.RunAnimation((int)Core.RandomFloat(7.4f, 9));
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy=true;
					}
					hspeed=0;
					alpha-=0.1f*time;
					if (alpha<=0) {
						Destroy=true;
					}
				}
				// Entry hop on the first frame only: 585 upward and 240 along facing; jump stays
				// true so it is not repeated.
				if (spawnGob) {
					if (!jump) {
					vspeed-=585;
					hspeed=120*facing*2;
					jump=true;
					}
					if (!Quail2D.Helper.IsOffScreen(Layer, ref Location, ref BoundingBox)) {
						spawnGob=false;
					}
				}
				power.X=40*scale;
				
				if (turnTime>0) {
			turnTime-= time;
				}
				// jumpPause reflects the countdown before this frame's decrement, so the hop below
				// fires on the frame it crosses zero.
				if (pauseTime >0) {
					pauseTime-= time;
					jumpPause=true;
				} else {
					jumpPause=false;
				}

				// On ground: stop falling and walk at walkSpeed along facing; in the air: apply
				// gravity.
				if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed>=0) && vspeed>=0) {

					vspeed=0;
					if (!dead) {
					hspeed=walkSpeed*facing;
					}
					jump=false;
				} else {
					vspeed+= gravity * time;
					jump=true;
				}
				if (!dead) {
					// Stand still while paused, then hop with 450 upward and 120 along facing.
					if (jumpPause) {
						hspeed=0;
						if (pauseTime<=0) {
							jump=true;
							vspeed-=jumpPower;
							hspeed= jumpSpeed*facing;
						jumpPause=false;
						}
					}

					// Probes 6 px ahead of the leading edge; if the tile 48 px ahead and 48 px up
					// is solid, or the target is behind, it turns around, otherwise it waits 0.2
					// to 0.45 s and then hops the obstacle.
					if (Layer.IsTileColumnSolid(Location.X+((facing==1?CollisionBox.X2:CollisionBox.X1)+2*scale*facing), Location.Y+CollisionBox.Y1, Location.Y+CollisionBox.Y2-3)) {
						if (Layer.IsTileSolid((int)Location.X+facing*16*scale, (int)Location.Y - 16 * scale, false) ||  
							(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X <Location.X&&facing==1|| 
						Game1.instance.tinyBCollection.GameObjectsList[0].Location.X >Location.X&&facing==-1)) {
							facing=-facing;
						} else {
							if (!jump && !jumpPause)
							pauseTime=Core.RandomFloat(0.2f, 0.45f);
						}
					}
					// Where no solid tile is just under the feet 6 px ahead, it turns to a target
					// that is behind it and more than 12 px away, at most once per 0.25 s.
					if (!Layer.IsTileSolid((int)Location.X+facing*2*scale, (int)Location.Y + 1, true)&&  turnTime<=0  &&
					 Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X -Location.X)>4*scale
					 ) {
						if (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X <Location.X && facing==1 ||
						Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing==-1) {
							if (!playerDead) {
						facing =Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1;
						turnTime=0.25f;
							}
						}
						}

						if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed>0) && vspeed<0) {
							vspeed=-vspeed;
						}
						if (playerDead && !jump) {
							hspeed=0;
						}

					// Animations: 0 standing, 1 walking, 2 rising, 3 falling.
					if (hspeed == 0 && !jump) {
						sprite.RunAnimation(0);
					} else if (!jump && !hit) {
						sprite.RunAnimation(1);
					} else if (jump && !hit) {
						if (vspeed <= 0) {
							sprite.RunAnimation(2);
						} else {
							sprite.RunAnimation(3);
						}
					}

				}
			}

			if (facing == 1) {
				sprite.HorzFlip = true;
			} else {
				sprite.HorzFlip = false;
			}
			// The fall cap is applied after both branches, so it also limits knockback falls.
			if (vspeed > maxFall)
				vspeed = maxFall;
			Location.X += hspeed * time;
			Location.Y += vspeed * time;
			if (Destroy) {
				Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy=true;
			}
			// The impact keeps following while alive; after death it keeps its last target.
			if (!dead)
			Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
			sprite.TintColor=new Color(1, 1,1, alpha);
			sprite.Update();
			// The sprite's bounding box is what the off-screen tests use.
			sprite.SetBoundingBox(ref BoundingBox);
		}

		void Draw() {
			sprite.Draw();
			BoundingBox2D i =CollisionBox + Display.LocalLocation.Value;
		}
		/// <summary>
		/// Dispatches on the other object's runtime type and reads it back from its collection by
		/// ObjectIndex.
		/// </summary>
		void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> {
			if (handled)
				return;
			// Sword hit: needs a hurtful box, a new attackNum, a living object and no lockout.
			if (typeof(oSwordBox) == GameObject.GetType() &&
				Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful &&
				hitNum !=Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead && hitTime<=0) {
				// Knockback points away from the tracked oTinyB, reduced by resistX; e.g. power.X
				// 200 to the right gives 200 - 30 = 170.
				hspeed=Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X*
				(Location.X >Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ?1:-1) +
				(resistX * (Location.X >Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ?1:-1));
				vspeed=Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y+resistY;
				hitNum=Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
				Vector2 hitloc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location,Location,
				Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox,CollisionBox);
				oHitStar star =new oHitStar();
				star.Location=hitloc;
				Core.GameObjects.AddGameObject(ref star, Layer);
				Game1.SFX.Play(Game1.SFX.enemyHit);
				hit=true;
				hp-=Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
				// Tells the sword box it landed, and starts the 0.1 s lockout.
				Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething=true;
				hitTime=0.1f;
			}
			// Contact damage to the tracked oTinyB only while this object is alive, not in
			// knockback, and the target can be hit.
			if (typeof(oTinyB) == GameObject.GetType() && !hit && hp>0 &&
				!Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible
				 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit &&
				 ! Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead) {
				Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
			}
			// Cats and bees are only struck while their ride flag is set.
			if (typeof(oCat) == GameObject.GetType() && !hit && hp>0 && 
				 Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride) {
				Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
			}
			if (typeof(oBee) == GameObject.GetType() && !hit && hp>0 && 
				 Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride) {
				Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
			}
			// Struck by another enemy's impact: must be hurtful, new, not its own, and not while
			// its own impact is hurtful, so a flung body is not knocked again mid-flight.
			if (typeof(oEnemyImpact) == GameObject.GetType() &&
				Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful &&
				impactNum !=Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum &&
				Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact&&
				!Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful &&
				!dead) {
				hspeed=Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X*
				(Location.X >Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ?1:-1) +
				(resistX * (Location.X >Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ?1:-1));
				vspeed=Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y+resistY;
				impactNum=Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
				Vector2 hitloc =Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location,Location,
				Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox,CollisionBox);
				oHitStar star=new oHitStar();
				star.Location=hitloc;
				Core.GameObjects.AddGameObject(ref star, Layer);
				Game1.SFX.Play(Game1.SFX.enemyHit);
				// An impact with zero sDamage still costs 1 hp.
				hp-=Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage!=0?
				Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage:1;
				hit=true;
			}

			}

		public int Internal_GetPrevObjectIndex() {
			return PrevObjectIndex;
		}

		public void Internal_SetPrevObjectIndex(int PrevObjectIndex) {
			this.PrevObjectIndex = PrevObjectIndex;
		}

		public bool Internal_GetDestroy() {
			return Destroy;
		}

		public bool Internal_GetTeleport() {
			return Teleport;
		}

		public void Internal_GetLocation(out Vector2 Location) {
			Location = this.Location;
		}

		public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) {
			BoundingBox = this.BoundingBox;
		}

		public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) {
			CollisionBox = this.CollisionBox;
		}

		public cGameObjectCollectionBase Internal_GetParentCollection() {
			return ParentCollection;
		}

		/// <summary>
		/// Parent and Layer are set before Initialize because Initialize adds the impact on Layer;
		/// Teleport keeps the first update from sweeping a move from the origin.
		/// </summary>
		public void Internal_Initialize(cGameObjectCollection<oGobbo> ParentCollection, cLayer Layer) {
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;
			PrevObjectIndex = -1;
			Teleport = true;
			Initialize();
			OldLocation = Location;
		}

		public void Internal_Kill() {
		}

		/// <summary>
		/// Rewinds so the collision steps can replay this frame's move slice by slice.
		/// </summary>
		public void Internal_PrepareForCollision() {
			Location = OldLocation;
		}

		public void Internal_DoCollisionStepMovement() {
			Location += CollisionStepMovement;
		}

		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex) {
			BoundingBox2D box = new BoundingBox2D(ref CollisionBox, ref Location);
			if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation) {
				cTileMap map = Layer.TileMap;
				cTileSet tileSet = map.TileSet;
				int tileWidth = tileSet.TileWidth;
				int tileHeight = tileSet.TileHeight;
				bool settled = false;
				while (!settled) {
					// Tile range under the box, clamped to the map.
					int left = (int)box.X1 / tileWidth;
					int top = (int)box.Y1 / tileHeight;
					int right = (int)box.X2 / tileWidth;
					int bottom = (int)box.Y2 / tileHeight;
					if (left < 0)
						left = 0;
					if (top < 0)
						top = 0;
					if (right >= map.Width)
						right = map.Width - 1;
					if (bottom >= map.Height)
						bottom = map.Height - 1;

					// At most one leading column plus one leading row; the shared buffer grows to
					// fit.
					int needed = bottom - top + 1 + right - left + 1;
					if (Core.TilesToCheck.Length < needed)
						Core.TilesToCheck = new Point[needed];

					int count = 0;
					if (CollisionStepMovement.X > 0) {
						for (int y = top; y <= bottom; y++)
							Core.TilesToCheck[count++] = new Point(right, y);
					} else if (CollisionStepMovement.X < 0) {
						for (int y = top; y <= bottom; y++)
							Core.TilesToCheck[count++] = new Point(left, y);
					}
					if (CollisionStepMovement.Y != 0) {
						int row = CollisionStepMovement.Y > 0 ? bottom : top;
						// The row skips the corner tile already taken by the column.
						int fromX = CollisionStepMovement.X >= 0 ? left : left + 1;
						int toX = CollisionStepMovement.X <= 0 ? right : right - 1;
						for (int x = fromX; x <= toX; x++)
							Core.TilesToCheck[count++] = new Point(x, row);
					}

					settled = true;
					for (int n = 0; n < count && settled; n++) {
						int tileX = Core.TilesToCheck[n].X;
						int tileY = Core.TilesToCheck[n].Y;
						if (map.Map[tileX, tileY].TileID == cTileMap.BLANK_TILE)
							continue;
						eTileSolidity solidity = tileSet.TileList[map.Map[tileX, tileY].TileID].Solidity;
						if (solidity == eTileSolidity.Solid) {
							// Distance to push the box out of the tile on each axis, and how many
							// step slices that equals; e.g. box right edge 100 against a 16 px
							// tile at 96 gives pushX -4, which is 2 steps at 2 px per step.
							float pushX = CollisionStepMovement.X > 0 ? -(box.X2 - tileX * tileWidth) : (tileX + 1) * tileWidth - box.X1;
							float pushY = CollisionStepMovement.Y > 0 ? -(box.Y2 - tileY * tileHeight) : (tileY + 1) * tileHeight - box.Y1;
							float stepsX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(pushX / CollisionStepMovement.X);
							float stepsY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(pushY / CollisionStepMovement.Y);

							// If the neighbouring tile on the push side is solid, pushing on that
							// axis would land in another solid tile, so that axis is ruled out.
							if (CollisionStepMovement.X != 0) {
								if (CollisionStepMovement.Y > 0) {
									if (IsSolidTile(map, tileSet, tileX, tileY - 1))
										stepsY = float.MaxValue;
								} else if (CollisionStepMovement.Y < 0) {
									if (IsSolidTile(map, tileSet, tileX, tileY + 1))
										stepsY = float.MaxValue;
								}
							}
							if (CollisionStepMovement.Y != 0) {
								if (CollisionStepMovement.X > 0) {
									if (IsSolidTile(map, tileSet, tileX - 1, tileY))
										stepsX = float.MaxValue;
								} else if (CollisionStepMovement.X < 0) {
									if (IsSolidTile(map, tileSet, tileX + 1, tileY))
										stepsX = float.MaxValue;
								}
							}

							// Resolves along the axis needing fewer steps, plus the bias, then
							// restarts the scan because the box moved.
							if (stepsX < stepsY)
								Location.X += pushX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
							else
								Location.Y += pushY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
							settled = false;
							break;
						}
						// One-way platforms only catch a downward move whose bottom was at or
						// above the tile top one step earlier.
						if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && tileY == bottom &&
							box.Y2 - CollisionStepMovement.Y <= tileY * tileHeight) {
							// Back-projects the x where the bottom crossed the tile top and lands
							// only if the box overlapped the tile there.
							float crossX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (box.Y2 - tileY * tileHeight);
							if (crossX + CollisionBox.X1 < (tileX + 1) * tileWidth && crossX + CollisionBox.X2 > tileX * tileWidth) {
								Location.Y = tileY * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
								settled = false;
							}
						}
					}
					box.Set(ref CollisionBox, ref Location);
				}
			}
			if (ParentCollection.CollideWithObjectTypes != null) {
				foreach (Type type in ParentCollection.CollideWithObjectTypes)
					Core.GameObjects.GameObjectCollections[type].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
			}
		}

		/// <summary>
		/// Tiles outside the map count as not solid.
		/// </summary>
		static bool IsSolidTile(cTileMap map, cTileSet tileSet, int x, int y) {
			if (x < 0 || y < 0 || x >= map.Width || y >= map.Height)
				return false;
			if (map.Map[x, y].TileID == cTileMap.BLANK_TILE)
				return false;
			return tileSet.TileList[map.Map[x, y].TileID].Solidity == eTileSolidity.Solid;
		}

		public void Internal_Update() {
			Update();
		}

		public void Internal_LateUpdate() {
		}

		public void Internal_UpdateWithCollisions() {
			OldLocation = Location;
			Update();
			if (Teleport) {
				Teleport = false;
				OldLocation = Location;
			}
			// The frame's move is split into NumberOfCollisionSteps equal slices; a teleport or no
			// move gives zero.
			CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
		}

		public void Internal_Draw() {
			// Draw and the sprite use this as the local origin.
			Display.LocalLocation = Location;
			Draw();
		}

		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> {
			Collide(ref GameObject, ObjectIndex);
		}
		}
	}
