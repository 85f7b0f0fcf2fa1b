/*
 * Draws an animated banner sprite that loops one of three wind animations, and otherwise follows
 * the same Quail2D game object lifecycle. Internal_Initialize binds the collection and layer, then
 * Initialize loads the banner sprite and shifts its starting frame by frameOffset. Each Update
 * restarts an animation whenever the current one has finished, then copies the sprite's bounds
 * into BoundingBox. Internal_Draw sets the draw origin to Location before the sprite draws. The
 * tile-map collision hooks act only on frames where Location has changed.
 */
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;
namespace TinyBarbarianDX
{
	public struct oBanner : Quail2D.IGameObject<oBanner>
	{
		Quail2D.cSprite sprite;

		int scale;

		/// <summary>
		/// Public so the creator can set it before Internal_Initialize; Initialize reads it only
		/// once, so banners can start on different frames.
		/// </summary>
		public int frameOffset;

		/// <summary>
		/// Picks the animation Update loops: 0 gives animation 2, 1 gives animation 1, and any
		/// other value gives animation 0. Initialize sets it to 1, and no shown code changes it
		/// afterward.
		/// </summary>
		int windSpeed;
		#region Quail2D.IGameObject Stuff
		Quail2D.cGameObjectCollection<oBanner> ParentCollection;
		public Quail2D.cLayer Layer;
		int PrevObjectIndex;
		Vector2 OldLocation;
		public Vector2 CollisionStepMovement;
		public bool Destroy;
		public bool Teleport;
		public Vector2 Location;
		public Quail2D.BoundingBox2D BoundingBox;
		public Quail2D.BoundingBox2D CollisionBox;
		#endregion

		/// <summary>
		/// Must run after Internal_Initialize has assigned the framework fields; a fresh sprite is
		/// created here, so each banner owns its own animation state.
		/// </summary>
		void Initialize()
		{
			sprite = new Quail2D.cSprite();

			scale = 3;

			windSpeed = 1;

			sprite.Init(Game1.instance.banner, 0, 0, 1);
			// frameOffset is added to the frame Init leaves the sprite on, so a banner with offset
			// 2 starts two frames further along.
			sprite.ForceAnimationFrame(sprite.AnimationFrame + frameOffset);
		}
		void Update()
		{
			
			// With windSpeed 0, this starts animation 2; the else branch below then finds the
			// sprite already animating and leaves it alone.
			if (windSpeed == 0)
			{
				if (!sprite.IsAnimating())
					sprite.RunAnimation(2);
			}
			// An animation is started only once the previous one has ended, so each one plays
			// through before it is restarted or replaced.
			if (windSpeed == 1 && !sprite.IsAnimating())
			{
				sprite.RunAnimation(1);
			}
			else
			{
				if (!sprite.IsAnimating())
					sprite.RunAnimation(0);
			}
			
			// The sprite is advanced before its bounds are copied, so BoundingBox matches the
			// frame just reached.
			sprite.Update();
			sprite.SetBoundingBox(ref BoundingBox);
		}
		void Draw()
		{
			sprite.Draw();
		}
		#region Quail2D Methods
		#region IGameObject Members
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
		public void Internal_GetBoundingBox(out Quail2D.BoundingBox2D BoundingBox)
		{
			BoundingBox = this.BoundingBox;
		}
		public void Internal_GetCollisionBox(out Quail2D.BoundingBox2D CollisionBox)
		{
			CollisionBox = this.CollisionBox;
		}
		public Quail2D.cGameObjectCollectionBase Internal_GetParentCollection()
		{
			return ParentCollection;
		}
		#endregion
		/// <summary>
		/// Sets Teleport so the first frame's placement is not swept, and takes OldLocation only
		/// after Initialize has run.
		/// </summary>
		public void Internal_Initialize(Quail2D.cGameObjectCollection<oBanner> ParentCollection, Quail2D.cLayer Layer)
		{
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;
			PrevObjectIndex = -1;
			Teleport = true;
			Initialize();
			OldLocation = Location;
		}
		public void Internal_Kill() { }
		#region Collision Methods
		/// <summary>
		/// Puts the banner back at its frame-start position; the stepped movement is then
		/// re-applied one CollisionStepMovement at a time.
		/// </summary>
		public void Internal_PrepareForCollision()
		{
			Location = OldLocation;
		}
		public void Internal_DoCollisionStepMovement()
		{
			Location += CollisionStepMovement;
		}
		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
		{
			// Box in world coordinates, rebuilt after every pass from the adjusted Location.
			Quail2D.BoundingBox2D CollisionBox2D = new Quail2D.BoundingBox2D(ref CollisionBox, ref Location);
			if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
			{
				Quail2D.cTileMap tileMap = Layer.TileMap;
				Quail2D.cTileSet tileSet = tileMap.TileSet;
				int tileWidth = tileSet.TileWidth, tileHeight = tileSet.TileHeight;
				bool NoTilesCollided = false;
				// Repeats until a whole pass resolves no tile, moving the banner out of one tile
				// per pass.
				while (NoTilesCollided == false)
				{
					int cbLeftIndex = (int)(CollisionBox2D.X1 / (float)tileWidth), cbTopIndex = (int)(CollisionBox2D.Y1 / (float)tileHeight), cbRightIndex = (int)(CollisionBox2D.X2 / (float)tileWidth), cbBottomIndex = (int)(CollisionBox2D.Y2 / (float)tileHeight);
					if (cbLeftIndex < 0)
						cbLeftIndex = 0;
					if (cbTopIndex < 0)
						cbTopIndex = 0;
					if (cbRightIndex >= tileMap.Width)
						cbRightIndex = tileMap.Width - 1;
					if (cbBottomIndex >= tileMap.Height)
						cbBottomIndex = tileMap.Height - 1;
					// Covers one column and one row of the box's tile span; the shared buffer is
					// enlarged only when it is too short.
					int NumberOfTilesToCheck = ((cbBottomIndex - cbTopIndex) + 1) + ((cbRightIndex - cbLeftIndex) + 1);
					if (Quail2D.Core.TilesToCheck.Length < NumberOfTilesToCheck)
						Quail2D.Core.TilesToCheck = new Point[NumberOfTilesToCheck];
					int TileIndex = 0;
					// Gathers the cells at the front of the movement: one column for X, one row
					// for Y, without taking the shared corner twice.
					if (CollisionStepMovement.X > 0)
					{
						for (int y = cbTopIndex; y <= cbBottomIndex; y++)
							Quail2D.Core.TilesToCheck[TileIndex++] = new Point(cbRightIndex, y);
					}
					else if (CollisionStepMovement.X < 0)
					{
						for (int y = cbTopIndex; y <= cbBottomIndex; y++)
							Quail2D.Core.TilesToCheck[TileIndex++] = new Point(cbLeftIndex, y);
					}
					if (CollisionStepMovement.Y > 0)
					{
						for (int x = CollisionStepMovement.X >= 0 ? cbLeftIndex : cbLeftIndex + 1; x <= (CollisionStepMovement.X <= 0 ? cbRightIndex : cbRightIndex - 1); x++)
							Quail2D.Core.TilesToCheck[TileIndex++] = new Point(x, cbBottomIndex);
					}
					else if (CollisionStepMovement.Y < 0)
					{
						for (int x=CollisionStepMovement.X >= 0 ? cbLeftIndex : cbLeftIndex + 1; x <= (CollisionStepMovement.X <= 0 ? cbRightIndex : cbRightIndex - 1); x++)
							Quail2D.Core.TilesToCheck[TileIndex++] = new Point(x, cbTopIndex);
					}
					NoTilesCollided = true;
					for (int i = 0; i < TileIndex && NoTilesCollided != false; i++)
					{
						int tileIndexX = Quail2D.Core.TilesToCheck[i].X, tileIndexY = Quail2D.Core.TilesToCheck[i].Y;
						if (tileMap.Map[tileIndexX, tileIndexY].TileID != ushort.MaxValue)
						{
							Quail2D.eTileSolidity TileSolidity = tileSet.TileList[tileMap.Map[tileIndexX, tileIndexY].TileID].Solidity;
							if (TileSolidity == Quail2D.eTileSolidity.Solid)
							{
								// Negative when moving right or down: the amount needed to move
								// back to the near tile edge; otherwise, the amount to reach the
								// far edge.
								float DistanceToOtherXSide;
								if (CollisionStepMovement.X > 0)
									DistanceToOtherXSide = -(CollisionBox2D.X2 - (float)(tileIndexX * tileWidth));
								else
									DistanceToOtherXSide = (float)((tileIndexX + 1) * tileWidth) - CollisionBox2D.X1;
								float DistanceToOtherYSide;
								if (CollisionStepMovement.Y > 0)
									DistanceToOtherYSide = -(CollisionBox2D.Y2 - (float)(tileIndexY * tileHeight));
								else
									DistanceToOtherYSide = (float)((tileIndexY + 1) * tileHeight) - CollisionBox2D.Y1;
								// set temporary x and y times to max value
								float HorizTime = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(DistanceToOtherXSide / CollisionStepMovement.X);
								float VertTime = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(DistanceToOtherYSide / CollisionStepMovement.Y);
								// If the adjoining cell behind this one is solid, the face between
								// them is internal, so resolving along that axis is disabled.
								if (CollisionStepMovement.X != 0)
								{
									// See if there is a tile directly above or below the current tile
									if (CollisionStepMovement.Y > 0)
									{
										if (tileIndexY - 1 >= 0)
										{
											if (tileMap.Map[tileIndexX, tileIndexY - 1].TileID != ushort.MaxValue)
											{
												Quail2D.eTileSolidity CollidedTileSolidity = tileSet.TileList[tileMap.Map[tileIndexX, tileIndexY - 1].TileID].Solidity;
												if (CollidedTileSolidity == Quail2D.eTileSolidity.Solid)
													VertTime = float.MaxValue;
											}
										}
									}
									else if (CollisionStepMovement.Y < 0)
									{
										if (tileIndexY + 1 < tileMap.Height)
										{
											if (tileMap.Map[tileIndexX, tileIndexY + 1].TileID != ushort.MaxValue)
											{
												Quail2D.eTileSolidity CollidedTileSolidity = tileSet.TileList[tileMap.Map[tileIndexX, tileIndexY + 1].TileID].Solidity;
												if (CollidedTileSolidity == Quail2D.eTileSolidity.Solid)
													VertTime = float.MaxValue;
											}
										}
									}
								}
								if (CollisionStepMovement.Y != 0)
								{
									// See if there is a tile directly left to or right the current tile
									if (CollisionStepMovement.X > 0)
									{
										if (tileIndexX - 1 >= 0)
										{
											if (tileMap.Map[tileIndexX - 1, tileIndexY].TileID != ushort.MaxValue)
											{
												Quail2D.eTileSolidity CollidedTileSolidity = tileSet.TileList[tileMap.Map[tileIndexX - 1, tileIndexY].TileID].Solidity;
												if (CollidedTileSolidity == Quail2D.eTileSolidity.Solid)
													HorizTime = float.MaxValue;
											}
										}
									}
									else if (CollisionStepMovement.X < 0)
									{
										if (tileIndexX + 1 < tileMap.Width)
										{
											if (tileMap.Map[tileIndexX + 1, tileIndexY].TileID != ushort.MaxValue)
											{
												Quail2D.eTileSolidity CollidedTileSolidity = tileSet.TileList[tileMap.Map[tileIndexX + 1, tileIndexY].TileID].Solidity;
												if (CollidedTileSolidity == Quail2D.eTileSolidity.Solid)
													HorizTime = float.MaxValue;
											}
										}
									}
								}
								// Whichever axis needs fewer steps of travel to undo is the one
								// adjusted, with the bias keeping the edges apart.
								if (HorizTime < VertTime)
									Location.X += DistanceToOtherXSide + (CollisionStepMovement.X > 0 ? -Quail2D.Core.CollisionResponseBias : Quail2D.Core.CollisionResponseBias);
								else
									Location.Y += DistanceToOtherYSide + (CollisionStepMovement.Y > 0 ? -Quail2D.Core.CollisionResponseBias : Quail2D.Core.CollisionResponseBias);
								NoTilesCollided = false;
								break;
							}
							else if (TileSolidity == Quail2D.eTileSolidity.OneWayTop)
							{
								// Skipped unless moving down, in the bottom row of the span, and
								// starting this step at or above the tile's top.
								if (CollisionStepMovement.Y <= 0 || tileIndexY != cbBottomIndex || CollisionBox2D.Y2 - CollisionStepMovement.Y > (tileIndexY * tileHeight))
									continue;
								// Traces the step back to where the bottom edge crossed the tile
								// top; the banner is placed on the tile only if its X span
								// overlapped the tile at that point.
								float Offset = (Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y * (CollisionBox2D.Y2 - (tileIndexY * tileHeight))));
								if (Offset + CollisionBox.X1 < (tileIndexX + 1) * tileWidth && Offset + CollisionBox.X2 > tileIndexX * tileWidth)
								{
									Location.Y = (tileIndexY * tileHeight) - CollisionBox.Y2 - Quail2D.Core.CollisionResponseBias;
									NoTilesCollided = false;
								}
							}
						}
					}
					CollisionBox2D.Set(ref CollisionBox, ref Location);
				}
			}
			// Object-versus-object checks run after the tile response, once per type in the
			// collection's list.
			if (ParentCollection.CollideWithObjectTypes != null)
			{
				foreach (Type ColType in ParentCollection.CollideWithObjectTypes)
					Quail2D.Core.GameObjects.GameObjectCollections[ColType].CollisionCheckOnLayer<oBanner>(ref this, ObjectIndex, LayerIndex);
			}
		}
		#endregion
		public void Internal_Update()
		{
			Update();
		}
		public void Internal_LateUpdate()
		{
		}
		/// <summary>
		/// Records the start position, runs Update, then divides any movement into
		/// NumberOfCollisionSteps parts; a teleport zeroes the movement so the jump is not swept.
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
			CollisionStepMovement = (Location != OldLocation) ? ((Location - OldLocation) / (float)Quail2D.Core.NumberOfCollisionSteps) : Vector2.Zero;
		}
		/// <summary>
		/// LocalLocation must be set before Draw so the sprite is placed at the banner's position.
		/// </summary>
		public void Internal_Draw()
		{
			Quail2D.Display.LocalLocation = Location;
			Draw();
		}
		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
			where U : struct, Quail2D.IGameObject<U>
		{
		}
		#endregion
	}
}
