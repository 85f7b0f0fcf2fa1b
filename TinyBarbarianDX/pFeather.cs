using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quail2D;
using QL = Quail2D.cLayer;

namespace TinyBarbarianDX
{
	/// <summary>
	/// A feather that first flies out along startAngle while slowing down. It then swings like a
	/// pendulum on a circle whose centre drifts by hspeed and falls at a fixed speed.
	/// </summary>
	public struct pFeather : IGameObject<pFeather>
	{
		//vars for all feathers
		public cSprite sprite;
		int scale;
		bool handled;
		float time;
		public float vspeed;
		public float hspeed;
		float gravity;
		float cx;
		float cy;
		float circleAngle;
		float circleAngleSpeed;
		float radius;
		float angleAccel;
		float maxAngleSpeed;
		public float startAngle;
		public float startSpeed;
		public bool lotus;

		int myAnim;

	
		// These are required for all structs that implement IGameObject
		cGameObjectCollection<pFeather> ParentCollection;
		public cLayer Layer;
		int PrevObjectIndex;
		Vector2 OldLocation;
		public Vector2 CollisionStepMovement;
		public bool Destroy;
		public bool Teleport;

		// These are the required attributes for determining collision
		public Vector2 Location;
		public BoundingBox2D BoundingBox;
		public BoundingBox2D CollisionBox;

		// Called from Internal_Initialize once the object has been added to its collection.
		private void Initialize()
		{
			// Lotus feathers use animation 60 and others use 10. Update replays the same value
			// through RunAnimation every frame.
			if(lotus)
			{
				myAnim = 60;
			}
			else
			{
				myAnim = 10;
			}
			
			
			sprite = new cSprite();
			sprite.Init(Game1.instance.objects16x16, 0, 0, myAnim);

			scale = Game1.instance.scale;
			// Speeds and the radius are multiplied by the display scale, so a scale of 2 gives a
			// 48-unit swing radius.
			gravity = 25*scale; 
			circleAngleSpeed = 10 * scale;
			angleAccel = 110 * scale;
			maxAngleSpeed = 25 * scale;

			radius = 24*scale;

			// A square 16*scale units on a side, centred on Location.
			CollisionBox = new BoundingBox2D(-8*scale, -8*scale, 8*scale, 8*scale);
				

		}

		// This is the function that gets called every frame

		private void Update()
		{
			
			time = Core.TimeElapsed;

			handled = false;

			// Launch phase: move in a straight line until startSpeed runs out, losing 250 units of
			// speed per unit of elapsed time.
			if(startSpeed > 0)
			{
				float sspd = startSpeed;
				Location.X += (float)Math.Cos( (double)startAngle ) * sspd * time;
				Location.Y += (float)Math.Sin( (double)startAngle ) * sspd * time;

				startSpeed -= 250 * time;

				// On the frame the launch ends, the centre is placed so that the current Location
				// already lies on the circle at circleAngle. The position formula at the end of
				// the swing branch then gives the same point, so the feather doesn't jump.
				if(startSpeed <= 0)
				{
					circleAngle = startAngle;
					cx = Location.X - radius * (float)Math.Cos(MathHelper.ToRadians(circleAngle));
					cy = Location.Y - radius * (float)Math.Sin(MathHelper.ToRadians(circleAngle));
				}
			}
			else
			{
				// This is assigned, not accumulated, so the centre falls at a constant speed
				// instead of accelerating.
				vspeed = gravity;

				Vector2 DrawLocation = new Vector2(cx,cy);
				// The off-screen test uses the swing centre rather than Location, with a 50-unit
				// margin. Destroy is only flagged here, so the feather still moves this frame.
				if( Helper.IsOffScreen ( Layer, ref DrawLocation, ref BoundingBox, 50 ) == true )
				{
					Destroy = true;
				}


				// Pendulum: on the left half of the circle (90..270) the angular speed is pushed
				// down, and on the right half it is pushed up. Either way the angle is drawn back
				// toward 90, which is straight below the centre when y grows downward. At exactly
				// 90 or 270 the speed is left as it is.
				if(circleAngle > 90 && circleAngle < 270)
				{
					circleAngleSpeed -= angleAccel * time;
					if(circleAngleSpeed < -maxAngleSpeed*scale)
						circleAngleSpeed = (-maxAngleSpeed*scale);
				}

				if(circleAngle < 90 || circleAngle > 270)
				{
					circleAngleSpeed += angleAccel * time;
					if(circleAngleSpeed > maxAngleSpeed*scale)
						circleAngleSpeed = (maxAngleSpeed*scale);
				}
			
	
				circleAngle += circleAngleSpeed * time;
				// This keeps the angle in [0,360) for the range tests. C# % keeps the sign of the
				// left operand, so adding 360 first turns -5 into 355. It relies on one step never
				// going below -360.
				circleAngle = (circleAngle + 360) % 360;


				// Between 60 and 120 degrees is the bottom of the swing and uses frame 1. Either
				// side uses frame 0 or 2, swapped when the sprite is flipped. Every angle above
				// 120, including the whole upper half, takes the left-side frame.
				if(circleAngle > 120)
				{
					sprite.ForceAnimationFrame(sprite.HorzFlip ? 0 : 2);
	
				}
				else if( circleAngle < 60)
				{
					sprite.ForceAnimationFrame(sprite.HorzFlip ? 2 : 0);
				}
				else
				{
					sprite.ForceAnimationFrame(1);
				}
			
				cx += hspeed * time;
				cy += vspeed * time;

				// Location is always rebuilt from the centre, radius and angle. For example, at
				// scale 2 and angle 90, Location is (cx, cy + 48).
				Location.X = cx + radius * (float)Math.Cos(MathHelper.ToRadians(circleAngle));
				Location.Y = cy + radius * (float)Math.Sin(MathHelper.ToRadians(circleAngle));

			}



			sprite.RunAnimation(myAnim);
			// The box is refreshed only after animating, so the off-screen test above used the
			// previous frame's box.
			sprite.SetBoundingBox(ref BoundingBox);
		}

		
		// This is the function that gets called every frame that draws this object
		private void Draw()
		{
			sprite.Draw();

			// The CollisionBox moved relative to this object's draw location
			BoundingBox2D debugBox = CollisionBox + Display.LocalLocation.Value;
		}
		
		// These are function passthroughs required by the IGameObject interface.
		// In structs, we have to pass through to our actual functions, because
		// we can't rename our own ones the way a derived class could
		public int Internal_GetPrevObjectIndex(){ return PrevObjectIndex; }
		public void Internal_SetPrevObjectIndex(int PrevObjectIndex){ this.PrevObjectIndex = PrevObjectIndex;  }
		public bool Internal_GetDestroy() { return Destroy; }
		public bool Internal_GetTeleport() { return Teleport; }
		public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
		public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
		public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }
		public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }
		/// <summary>
		/// Initialize runs before OldLocation is captured, so a Location set by the spawner before
		/// adding is kept as the start.
		/// </summary>
		public void Internal_Initialize( cGameObjectCollection<pFeather> ParentCollection, cLayer Layer )
		{
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;
			this.PrevObjectIndex = -1;
			// With Teleport set, the first collision update starts from the current position with
			// zero step movement.
			Teleport = true;
			Initialize();
			OldLocation = Location;
		}
		public void Internal_Kill(){}
		public void Internal_PrepareForCollision()
		{
			// Rewinds to where this frame's move began, so the per-step movement can be reapplied
			// in increments.
			Location = OldLocation;
		}
		public void Internal_DoCollisionStepMovement()
		{
			Location += CollisionStepMovement;
		}
		// This function is the big one. It handles collisions with the tilemap and with other
		// game objects. If you don't want collisions, it doesn't get called at all.
		// Of course if you don't want solids, why use this struct instead of cParticle? ;)
		public void Internal_CheckForCollisions( int ObjectIndex, int LayerIndex )
		{
			// A shortcut pointed to our collision box, and adjusted it with the current location.
			// The offset of the collision box is taken care of inside the constructor.
			BoundingBox2D objTruePosition = new BoundingBox2D( ref CollisionBox, ref Location );

			// First we need to collide with the tilemap, and for that we need a tilemap,
			// so check if the parent collection wants to collide with the tilemap and if the
			// layer we're on actually has one, while we make sure we actually moved, of course.

			if (ParentCollection.CollideWithTileMap == true && Layer.TileMap != null && Location != OldLocation)
			{
				// A little shorthand for cTileMap, which is pretty big
				cTileMap myTileMap = Layer.TileMap;
				cTileSet myTileSet = myTileMap.TileSet;

				// X and Y distance of one tile
				int TileWidth = myTileSet.TileWidth;
				int TileHeight = myTileSet.TileHeight;

				// A workhorse. This becomes false when the collision has been resolved, so
				// we can escape this loop.

				bool NoMoreCollision = false;

				// Repeat until there aren't any more collisions

				while( NoMoreCollision == false )
				{
					// Calculate which tiles we need to check. In a godly perfect world this would
					// be two or three tiles max, but in an imperfect and variable timestep world
					// like ours, it could be more. For starters we check the four corners. This
					// would fail with an extremely fast game object, moving faster than an entire
					// tile per frame (or worse, more than the size of the object). For that you'd
					// have to check all the tiles in between the corners too, depending on which
					// direction it was moving.

					int TileX1 = (int)objTruePosition.X1 / TileWidth;
					// The cast and the integer division both truncate toward zero. An edge between
					// minus one tile and 0 therefore still lands on index 0, and the clamps below
					// handle anything further out.
					int TileY1 = (int)objTruePosition.Y1 / TileHeight;
					int TileX2 = (int)objTruePosition.X2 / TileWidth;
					int TileY2 = (int)objTruePosition.Y2 / TileHeight;

					// We have to make sure these fall within the boundaries of the layer's tilemap.
					// (i.e., not ( -1, -1 ) etc.)

					if( TileX1 < 0 ) TileX1 = 0;
					if( TileY1 < 0 ) TileY1 = 0;
					// Clamping the far edges keeps every Map index inside the tilemap.
					if( TileX2 >= myTileMap.Width ) TileX2 = myTileMap.Width - 1;
					if( TileY2 >= myTileMap.Height ) TileY2 = myTileMap.Height - 1;

					// Again, this should only be 4 points, but we first need to know how many
					// tiles we might be checking in this instance before we make that decision.
					// Note that it should stay consistent with the code below - taking the same
					// tiles in each. For example, if we're moving right, you need to make a count
					// of the tiles on the right side first.

					int TileCheckCount = 
					( ( ( ( TileY2 - TileY1 ) + 1 ) +
						( TileX2 - TileX1 ) + 1
					) );

					// Apparently we encountered a fast-moving object, so we have to redim the
					// static array to fit the needs of the larger object.

					if( Core.TilesToCheck.Length <  TileCheckCount ) Core.TilesToCheck = new Point[ TileCheckCount ];

					// Room is reserved for one full column plus one full row; 3 rows and 2 columns
					// give 5. TilesToCheck is a shared buffer that only grows, so TileCounter, not
					// its length, bounds the scan.
					int TileCounter = 0;

					#region Fill TilesToCheck with tiles surrounding box

					// Filling in the tiles on the right side, for RIGHT movement

					if( CollisionStepMovement.X > 0 )
					{
						for( int y = TileY1; y <= TileY2; y++ )
						{
							Core.TilesToCheck[ TileCounter++ ] = new Point( TileX2, y );
						}
					}

					// ...or on the left side, for LEFT movement

					else if( CollisionStepMovement.X < 0 )
					{
						for( int y = TileY1; y <= TileY2; y++ )
						{
							Core.TilesToCheck[ TileCounter++ ] = new Point( TileX1, y );
						}
					}

					// ...or on the bottom, for DOWN movement

					if( CollisionStepMovement.Y > 0 )
					{
						// When moving diagonally, the row skips the column the side loop already
						// added: the first column when moving left, the last when moving right.
						// This way the corner tile is checked once.
						for( int x = ( CollisionStepMovement.X >= 0 ) ? TileX1 : TileX1 + 1; x <= ( ( CollisionStepMovement.X <= 0 ) ? TileX2 : TileX2 - 1 ); x++ )
						{
							Core.TilesToCheck[ TileCounter++ ] = new Point( x, TileY2 );
						}
					}

					// ...or on the top, for UP movement

					else if( CollisionStepMovement.Y < 0 )
					{
						for( int x = ( CollisionStepMovement.X >= 0 ) ? TileX1 : TileX1 + 1; x <= ( ( CollisionStepMovement.X <= 0 ) ? TileX2 : TileX2 - 1 ); x++ )
						{
							Core.TilesToCheck[ TileCounter++ ] = new Point( x, TileY1 );
						}
					}

					#endregion

					// Assume we're done with collision detection. As soon as we encounter one
					// collision, this will be unset, and the loop will pass through another
					// time to double check if the movement we added to the bounding box caused
					// any more collisions.

					NoMoreCollision = true;

					// The scan stops at the first resolved hit. The outer loop then recomputes the
					// box and scans again until a pass finds nothing.
					for( int i = 0; ( i < TileCounter ) && ( NoMoreCollision != false ); i++ )
					{
						int TheTileX = Core.TilesToCheck[ i ].X;
						int TheTileY = Core.TilesToCheck[ i ].Y;

						// Check if there's a tile at the current x and y
						if (myTileMap.Map[TheTileX, TheTileY].TileID != cTileMap.BLANK_TILE)
						{
							// Now we'll decide how to deal with the collision based on the
							// tile's solidity, which boils down to what category it falls in.
							// Some tiles are solid, some are background, some are solid only
							// from the top.

							eTileSolidity thisTileSolidity = myTileSet.TileList[ myTileMap.Map[TheTileX, TheTileY].TileID ].Solidity;

							// Our basic solid tile collision

							if( thisTileSolidity == eTileSolidity.Solid )
							{
							
								// First find the shortest distance for resolving a collision, when
								// both horizontal and vertical collisions might be at work.
								// We only have to do this for solid tiles - the other types don't
								// use this method.

								// The collision distance in X and Y is the same for every time 
								// this is the case - there's only one point of misalignment
								// because our object's bounding box is aligned with the grid
								// of the tilemap

								float CollisionDistanceX;

								if( CollisionStepMovement.X > 0 )
								{
									// Moving right gives a negative distance back to the tile's
									// left edge. With 16-wide tiles, column 3 and X2 = 50, that is
									// -(50 - 48) = -2. Zero horizontal movement falls to the
									// right-edge case.
									CollisionDistanceX = -( objTruePosition.X2 - ( TheTileX * TileWidth ) );
								}
								else
								{
									CollisionDistanceX = ( ( TheTileX + 1 ) * TileWidth ) - objTruePosition.X1;
								}

								float CollisionDistanceY;

								if( CollisionStepMovement.Y > 0 )
								{
									CollisionDistanceY = -( objTruePosition.Y2 - ( TheTileY * TileHeight ) );
								}
								else
								{
									CollisionDistanceY = ( ( TheTileY + 1 ) * TileHeight ) - objTruePosition.Y1;
								}

								// Now we know how far it is to the outside of the tile giving
								// us the collision in both horizontal and vertical directions.
								// Which to resolve first? The one that requires less movement

								float CollisionDistanceXTime = ( CollisionStepMovement.X == 0 ) ? float.MaxValue : Math.Abs( CollisionDistanceX / CollisionStepMovement.X );
								// Distance divided by step movement is how many steps of travel
								// would undo the overlap. An axis with no movement is never
								// chosen. For example, X at -2 over 4 per step is 0.5, and Y at -6
								// over 3 per step is 2, so X is resolved.
								float CollisionDistanceYTime = ( CollisionStepMovement.Y == 0 ) ? float.MaxValue : Math.Abs( CollisionDistanceY / CollisionStepMovement.Y );

								// Now a special case check. This tests for a case where a hole
								// has been dug into the side of the map (vertical and horizontal
								// movement in one frame) and the object has also moved downward
								// one tile exactly. The result is that the horizontal collision
								// distance can be zero and the vertical can be small, and the
								// result is that the diagonal direction is treated as being solid.
								// This will result in a collision on the diagonal, which absolutely
								// should NOT happen. Here we'll test for that by checking if the
								// tiles above and below are solid before we blindly plunge forward,
								// and if we're moving diagonal DOWN and RIGHT and there's a solid
								// tile in one of the tiles next to us, ignore the vertical direction

								if( CollisionStepMovement.X != 0 )
								{
									// A solid tile directly above the hit tile (or below it, when
									// moving up) means this is a wall face. A vertical push there
									// would catch a false corner, so only horizontal resolution
									// remains.
									if( CollisionStepMovement.Y > 0 )
									{
										if( TheTileY - 1 >= 0 && myTileMap.Map[TheTileX,TheTileY-1].TileID != cTileMap.BLANK_TILE )
										{
											eTileSolidity otherTileSolidity = myTileSet.TileList[ myTileMap.Map[TheTileX,TheTileY-1].TileID ].Solidity;
										
											if( otherTileSolidity == eTileSolidity.Solid )
											{
												CollisionDistanceYTime = float.MaxValue;
											}
										}
									}
									else if( CollisionStepMovement.Y < 0 )
									{
										if( TheTileY + 1 < myTileMap.Height && myTileMap.Map[TheTileX,TheTileY+1].TileID != cTileMap.BLANK_TILE )
										{
											eTileSolidity otherTileSolidity = myTileSet.TileList[ myTileMap.Map[TheTileX,TheTileY+1].TileID ].Solidity;
										
											if( otherTileSolidity == eTileSolidity.Solid )
											{
												CollisionDistanceYTime = float.MaxValue;
											}
										}
									}
								}

								// Now to check the inverse case. This time we're moving
								// vertically and diagonally, but to the left or right we have a
								// solid tile where there is no motion. We end up with the same
								// effect, only now the horizontal movement is jammed because the
								// tile to the left or right is solid

								if( CollisionStepMovement.Y != 0 )
								{
									// In the same way, a solid tile behind the hit tile on the
									// near side means this is a floor or ceiling, so only vertical
									// resolution remains.
									if( CollisionStepMovement.X > 0 )
									{
										if( TheTileX - 1 >= 0 && myTileMap.Map[TheTileX-1,TheTileY].TileID != cTileMap.BLANK_TILE )
										{
											eTileSolidity otherTileSolidity = myTileSet.TileList[ myTileMap.Map[TheTileX-1,TheTileY].TileID ].Solidity;
										
											if( otherTileSolidity == eTileSolidity.Solid )
											{
												CollisionDistanceXTime = float.MaxValue;
											}
										}
									}
									else if( CollisionStepMovement.X < 0 )
									{
										if( TheTileX + 1 < myTileMap.Width && myTileMap.Map[TheTileX+1,TheTileY].TileID != cTileMap.BLANK_TILE )
										{
											eTileSolidity otherTileSolidity = myTileSet.TileList[ myTileMap.Map[TheTileX+1,TheTileY].TileID ].Solidity;
										
											if( otherTileSolidity == eTileSolidity.Solid )
											{
												CollisionDistanceXTime = float.MaxValue;
											}
										}
									}
								}

								// Move object by the distance calculated earlier, give or take
								// a smidgen to make sure we aren't still within the wall we
								// just collided with.
								if( CollisionDistanceXTime < CollisionDistanceYTime )
								{
									// Ties go to the vertical axis. CollisionResponseBias pushes
									// just past the edge against the movement, so the next pass
									// doesn't find the same overlap again.
									Location.X += CollisionDistanceX + ( ( CollisionStepMovement.X > 0 ) ? -Core.CollisionResponseBias : Core.CollisionResponseBias );
								}
								else
								{
									Location.Y += CollisionDistanceY + ( ( CollisionStepMovement.Y > 0 ) ? -Core.CollisionResponseBias : Core.CollisionResponseBias );
								}

								// Tell our terminating condition to stop this loop and check
								// the new, corrected bounding boxes for collisions

								NoMoreCollision = false;
								// NoMoreCollision being false sends the outer loop round again
								// with the moved box.
								break;
							}

							// For the collision, we'll do our own type of cap tile collisions:
							// it will count for solid movement ONLY when we're moving down
							// and the top edge of our bounding box passes the top edge of the
							// tile if we weren't still moving.

							else if( thisTileSolidity == eTileSolidity.OneWayTop )
							{
								// Only bother if we're moving down

								if( CollisionStepMovement.Y <= 0 ) continue;

								// Only bother if this is the bottom row of tiles (our function
								// doesn't work if the movement is faster than a tile, but then
								// again, neither does the rest of this code!)

								if( TheTileY != TileY2 ) continue;

								// Only bother if the top edge of our bounding box passed the
								// top edge of the tile

								if( ( objTruePosition.Y2 - CollisionStepMovement.Y ) > ( TheTileY * TileHeight ) ) continue;
								
								// Now we've found an edge coming into cap range. But is this
								// position in x correct? We need to check for this

								float TileBarX = Location.X - ( ( CollisionStepMovement.X / CollisionStepMovement.Y ) * ( objTruePosition.Y2 - ( TheTileY * TileHeight ) ) );
								// TileBarX is Location.X traced back along the step to where the
								// bottom edge met the tile top. A step of (2,4) with the bottom
								// edge 6 past the top moves it back 3. The platform only catches
								// the box if its span at that point overlaps this tile's column.
								if( ( TileBarX + CollisionBox.X1 >= ( TheTileX + 1 ) * TileWidth ) || ( TileBarX + CollisionBox.X2 <= TheTileX * TileWidth ) )
								{
									continue;
								}									
								
								// We've passed the cap! Move the object up, and that's our resolution...
								Location.Y = ( TheTileY * TileHeight ) - CollisionBox.Y2 - Core.CollisionResponseBias;

								// Now we're done, so set the termination condition
								NoMoreCollision = false;
							}
						}

					}

					// Prepare the next run-through for the number of collisions we had previously, which
					// means recalculate everything to the new location calculated by collision detection...

					objTruePosition.Set( ref CollisionBox, ref Location );

				} // Collision resolution loop

			} // Tilemap collision available check

			// Now collide with other game objects.

			if( ParentCollection.CollideWithObjectTypes != null )
			{
				foreach( Type AnotherType in ParentCollection.CollideWithObjectTypes )
				{
					// The box is passed by ref, so changes made by the other collection land on
					// this feather.
					Core.GameObjects.GameObjectCollections[ AnotherType ].CollisionCheckOnLayer<pFeather>( ref this, ObjectIndex, LayerIndex );
				}
			}
		}
		// Called from cGameObjectCollection instead of Update
		public void Internal_Update()
		{
			// Unlike the collision path, this leaves OldLocation and CollisionStepMovement
			// untouched.
			Update();
		}
		// Called from cGameObjectCollection instead of LateUpdate
		public void Internal_LateUpdate()
		{
		}
		// Called from cGameObjectCollection when using collisions instead of Update
		public void Internal_UpdateWithCollisions()
		{
			// Captured before Update, so the difference afterwards is this frame's movement.
			OldLocation = Location;
			Update();

			// Check teleport now. Needed for objects that use the Teleport boolean
			// in their Initialize function, but ended up having to use CollisionStepMovement,
			// which by that time in cGameObjectCollection.ApplyMovementAndCollision was
			// already applied. OldLocation should be set to Location if true, so that it
			// seemlessly warps. Note - CollisionStepMovement will be (0,0) by default the
			// first frame, so this is also used to setup the other code that relies on it.
			if (Teleport == true)
			{
				Teleport = false;
				OldLocation = Location;
			}

			// The frame's movement is split into equal steps: (10,-4) over 4 steps gives (2.5,-1)
			// each. No movement gives zero, and the tile sweep is skipped.
			CollisionStepMovement = ( Location != OldLocation ) ? ( Location - OldLocation ) / Core.NumberOfCollisionSteps : Vector2.Zero;
		}
		// Called from cGameObjectCollection instead of Draw.
		public void Internal_Draw()
		{
			// Draw reads Display.LocalLocation, so it has to be set first.
			Display.LocalLocation = Location;
			Draw();
		}
		// Called from cGameObjectCollection::ApplyMovementAndCollision and passed the type
		// U, the other object, by ref.
		public void Internal_Collide<U>( ref U GameObject, int ObjectIndex ) where U : struct, IGameObject<U>
		{
		}
	}
}
