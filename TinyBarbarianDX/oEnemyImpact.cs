/*
 * Implements an enemy attack hit marker as a game-object struct that jumps to `target` every
 * update and keeps an attack counter. Each new stretch of `hurtful` frames gets its own counter
 * value. The collection drives it through the `Internal_` methods. `Internal_Initialize` must run
 * first, because the collision check dereferences `ParentCollection` and `Layer`. In the collision
 * pass, the box is pushed out of solid and one-way tiles, and then every listed object collection
 * tests against it. `Update` always sets `Teleport`, so `Internal_UpdateWithCollisions` resets
 * `OldLocation` and leaves `CollisionStepMovement` at zero.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX {
    #region StructDefinition
    public struct oEnemyImpact :IGameObject<oEnemyImpact>{
        public cSprite sprite;
        public bool hurtful;
        public int attackNum;
        int oldAttackNum;
        public int id;
        public Vector2 target;
        public Vector2 power;
        public int sDamage;
        public bool hitSomething;

		// Extra cGameObject variables go here.
		private cGameObjectCollection<oEnemyImpact> ParentCollection;
		public cLayer Layer;
		int PrevObjectIndex;
		Vector2 OldLocation;
		public Vector2 CollisionStepMovement;
		public bool Destroy;
		public bool Teleport;
		public Vector2 Location;
		public BoundingBox2D BoundingBox;
		public BoundingBox2D CollisionBox;
		#endregion END_STRUCT_DEFINITION

		#region GameObjectFunctions

		void Initialize()
		{
			// Starting at -1 means the first hurtful update keeps the current `attackNum` unless
			// it equals -1.
			oldAttackNum = -1;
			CollisionBox = new BoundingBox2D(0, 0, 0, 0); 
		}

		void Update()
		{
			Teleport = true;
			Location = target;

			// While not hurtful, `oldAttackNum` follows `attackNum`, so the first hurtful frame
			// bumps it once. For example, 5 becomes 6 and then stays 6 while still hurtful.
			if ( hurtful && attackNum == oldAttackNum ) {
				attackNum++;
			} else if ( !hurtful ) {
				oldAttackNum = attackNum;
			}

			// Wraps the counter back to zero, so 999999 plus one becomes 0.
			if ( attackNum > 999999 ) {
				attackNum = 0;
			}
		}

		void Draw()
		{
			BoundingBox2D Box = CollisionBox + Display.LocalLocation.Value;
		}
		#endregion END_GAME_OBJECT_FUNCTIONS

		#region IGameObjectFunctions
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

		public void Internal_Initialize(cGameObjectCollection<oEnemyImpact> ParentCollection, cLayer Layer)
		{
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;
			// -1 marks that no previous index has been recorded yet.
			PrevObjectIndex = -1;
			// Makes the first collision update treat the current position as the baseline rather
			// than sweeping from the default location.
			Teleport = true;
			
			Initialize();

			OldLocation = Location;
		}

		public void Internal_Kill()
		{

		}

		public void Internal_PrepareForCollision()
		{
			// Rewinds to the pre-update position so the collision steps can replay the movement
			// one `CollisionStepMovement` at a time.
			Location = OldLocation;
		}

		public void Internal_DoCollisionStepMovement()
		{
			Location += CollisionStepMovement;
		}

		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
		{
			// Collision box translated to the object's world position.
			var CombBox = new BoundingBox2D(ref CollisionBox, ref Location);
			// The tile sweep runs only when the object has moved since `OldLocation`.
			if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
			{
				var Map = Layer.TileMap;
				var TileSet = Map.TileSet;
				var TileWidth = TileSet.TileWidth;
				var TileHeight = TileSet.TileHeight;
				bool Done = false;
				while (!Done)
				{
					// Converts the box to a tile range, then clamps it to the map bounds.
					int MinX = (int)CombBox.X1 / TileWidth;
					int MinY = (int)CombBox.Y1 / TileHeight;
					int MaxX = (int)CombBox.X2 / TileWidth;
					int MaxY = (int)CombBox.Y2 / TileHeight;

					if (MinX < 0) { MinX = 0; }
					if (MinY < 0) { MinY = 0; }
					if (MaxX >= Map.Width) { MaxX = Map.Width - 1; }
					if (MaxY >= Map.Height) { MaxY = Map.Height - 1; }

					// One slot per row for the leading column plus one per column for the leading
					// row. A box spanning 3x2 tiles needs 5 slots. The shared buffer only ever
					// grows.
					int TilesToCheckSize = (MaxY - MinY + 1) + (MaxX - MinX + 1);
					if (Core.TilesToCheck.Length < TilesToCheckSize)
						Core.TilesToCheck = new Point[TilesToCheckSize];

					int TilesToCheckIndex = 0;


					if (CollisionStepMovement.X > 0)
					{
						for (int Y = MinY; Y <= MaxY; Y++)
						{
							Core.TilesToCheck[TilesToCheckIndex++] = new Point(MaxX, Y);
						}
					}
					else if (CollisionStepMovement.X < 0)
					{
						for (int Y = MinY; Y <= MaxY; Y++)
						{
							Core.TilesToCheck[TilesToCheckIndex++] = new Point(MinX, Y);
						}
					}

					if (CollisionStepMovement.Y > 0)
					{
						// When both axes move, the corner tile was already added by the column
						// pass, so it is skipped here.
						for (int X = (CollisionStepMovement.X >= 0 ? MinX : MinX + 1); X <= (CollisionStepMovement.X <= 0 ? MaxX : MaxX - 1); X++)
						{
							Core.TilesToCheck[TilesToCheckIndex++] = new Point(X, MaxY);
						}
					}
					else if (CollisionStepMovement.Y < 0)
					{
						for (int X = (CollisionStepMovement.X >= 0 ? MinX : MinX + 1); X <= (CollisionStepMovement.X <= 0 ? MaxX : MaxX - 1); X++)
						{
							Core.TilesToCheck[TilesToCheckIndex++] = new Point(X, MinY);
						}
					}

					// Stays true unless a tile pushes the box, in which case the loop recomputes
					// the range and rechecks.
					Done = true;
					for (int TileIndex = 0; TileIndex < TilesToCheckIndex && Done != false; TileIndex++)
					{
						int TileX = Core.TilesToCheck[TileIndex].X;
						int TileY = Core.TilesToCheck[TileIndex].Y;
						var TileID = Map.Map[TileX, TileY].TileID;

						if (TileID == cTileMap.BLANK_TILE)
							continue;

						var Solidity = TileSet.TileList[(int)TileID].Solidity;
						if (Solidity == eTileSolidity.Solid)
						{
							// Signed distance needed to clear the tile on each axis. With a tile
							// width of 16 and `TileX` of 3, moving right with X2 at 50 gives
							// -(50-48) = -2.
							float XCheck;
							if (CollisionStepMovement.X > 0)
								XCheck = -(CombBox.X2 - TileX * TileWidth);
							else
								XCheck = (TileX + 1) * TileWidth - CombBox.X1;
							float YCheck;
							if (CollisionStepMovement.Y > 0)
								YCheck = -(CombBox.Y2 - TileY * TileHeight);
							else
								YCheck = (TileY + 1) * TileHeight - CombBox.Y1;

							// Number of step movements needed to back out along each axis. An axis
							// with no movement gets `MaxValue`, so it is never picked.
							float XSteps = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(XCheck / CollisionStepMovement.X);
							float YSteps = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(YCheck / CollisionStepMovement.Y);

							// If the tile on the side the object came from vertically is solid, a
							// vertical push would land inside it, so the X push is forced.
							if (CollisionStepMovement.X != 0)
							{
								if (CollisionStepMovement.Y > 0 && TileY - 1 >= 0 && Map.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
								{
									var otherSolidity = TileSet.TileList[(int)Map.Map[TileX, TileY - 1].TileID].Solidity;
									if (otherSolidity == eTileSolidity.Solid)
										YSteps = float.MaxValue;
								}
								else if (CollisionStepMovement.Y < 0 && TileY + 1 < Map.Height && Map.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
								{
									var otherSolidity = TileSet.TileList[(int)Map.Map[TileX, TileY + 1].TileID].Solidity;
									if (otherSolidity == eTileSolidity.Solid)
										YSteps = float.MaxValue;
								}
							}

							// Same check horizontally: a solid neighbour on the entry side rules
							// out the X push.
							if (CollisionStepMovement.Y != 0)
							{
								if (CollisionStepMovement.X > 0 && TileX - 1 >= 0 && Map.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
								{
									var otherSolidity = TileSet.TileList[(int)Map.Map[TileX - 1, TileY].TileID].Solidity;
									if (otherSolidity == eTileSolidity.Solid)
										XSteps = float.MaxValue;
								}
								else if (CollisionStepMovement.X < 0 && TileX + 1 < Map.Width && Map.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
								{
									var otherSolidity = TileSet.TileList[(int)Map.Map[TileX + 1, TileY].TileID].Solidity;
									if (otherSolidity == eTileSolidity.Solid)
										XSteps = float.MaxValue;
								}
							}


							// Pushes along the axis that needs fewer steps, plus a bias that moves
							// the box slightly clear of the tile edge.
							if (XSteps < YSteps)
							{
								Location.X += XCheck + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
							}
							else
							{
								Location.Y += YCheck + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
							}

							Done = false; 
							break;
						}
						else if (Solidity == eTileSolidity.OneWayTop
						        && CollisionStepMovement.Y > 0 && TileY == MaxY &&
						        CombBox.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
						{
							// Interpolates X back to where the box bottom crossed the tile top.
							// The landing counts only if the box overlapped the tile horizontally
							// at that point.
							float X = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (CombBox.Y2 - TileY * TileHeight);
							if (X + CollisionBox.X1 < (TileX + 1) * TileWidth && X + CollisionBox.X2 > TileX * TileWidth)
							{
								// Rests the box bottom on top of the platform, raised by the bias.
								Location.Y = TileY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
								Done = false;
								break;
							}
						}
					}

                    // Refreshes the world box after any push before the next pass.
                    CombBox.Set(ref CollisionBox, ref Location);
				}
			}

			if (ParentCollection.CollideWithObjectTypes != null)
			{
				foreach (var ObjectType in ParentCollection.CollideWithObjectTypes)
				{
					// Passes this struct by ref, so the other collection can change it directly.
					Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
				}
			}
		}

		public void Internal_Update()
		{
			Update();
		}

		public void Internal_LateUpdate()
		{
			/* No Late Update */
		}

		public void Internal_UpdateWithCollisions()
		{
			OldLocation = Location;
			Update();
			if (Teleport)
			{
				Teleport = false;
				OldLocation = Location;
			}
			// Spreads the total movement evenly over the collision steps, or zero if the object
			// did not move.
			CollisionStepMovement = (Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero);
		}

		public void Internal_Draw()
		{
			// Sets the display offset before drawing.
			Display.LocalLocation = Location;
			Draw();
		}

		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
		{
			/* No collisions defined */
		}
		#endregion END_IGAMEOBJECT_FUNCTIONS
	}
}
