/*
 * A brief hit effect: on creation it throws six fading particles around its location, then flags
 * itself for removal once its accumulated elapsed time exceeds 0.075 seconds. It is a struct
 * driven by a generic object collection through the Internal_ methods. Internal_Initialize stores
 * the collection and layer before running Initialize, so Location must already be set. Each frame
 * Internal_UpdateWithCollisions records OldLocation, updates, and splits the frame's movement into
 * CollisionStepMovement. The collision pass rewinds to OldLocation, replays those steps and pushes
 * the box out of solid or one-way tiles before handing it to the collections listed in
 * CollideWithObjectTypes.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;
using Microsoft.Xna.Framework.Audio;

namespace TinyBarbarianDX
{
	public struct oHitStar : IGameObject<oHitStar>
	{
		private cSprite sprite;
		/// <summary>
		/// Seconds accumulated by Update since creation; it drives the self-destruct.
		/// </summary>
		private float time;
		private int scale;

		private cGameObjectCollection<oHitStar> ParentCollection;
		public cLayer Layer;
		private int PrevObjectIndex;
		/// <summary>
		/// Position at the start of the frame; Internal_PrepareForCollision rewinds to it so
		/// stepped movement restarts there.
		/// </summary>
		private Vector2 OldLocation;
		/// <summary>
		/// One collision step: the frame's total movement divided by Core.NumberOfCollisionSteps,
		/// or zero when nothing moved.
		/// </summary>
		public Vector2 CollisionStepMovement;
		public bool Destroy;
		/// <summary>
		/// While true, the next Internal_UpdateWithCollisions treats the move as a jump:
		/// OldLocation catches up to Location, giving zero step movement.
		/// </summary>
		public bool Teleport;
		
		public Vector2 Location;
		public BoundingBox2D BoundingBox;
		public BoundingBox2D CollisionBox;

		void Initialize()
		{
			scale = Game1.instance.scale;
			sprite = new cSprite();
			sprite.Init(Game1.instance.objects16x16, 0, 0, 0);

			var particleCount = 6;

			for (int i = 0, l = particleCount; i < l; i++)
			{
				var p = new pParticle();
				// Particles are scattered up to 12 units on each axis around Location, so Location
				// must be set before initialization.
				p.Location = new Vector2(Location.X + Core.RandomFloat(-12, 12), Location.Y + Core.RandomFloat(-12, 12));
				p.alphaDie = true;
				p.sheet = Game1.instance.objects16x16;
				p.spriteSeq = Core.RandomChance(30) ? 44 : 66;
				float rotation = Core.RandomFloat(0, 90);
				// 360 / particleCount is integer division (60 for six), so particle i starts at
				// 60*i degrees plus its own random 0 to 90 offset; for example i = 2 with rotation
				// 10 gives 130.
				p.angle = 360 / particleCount * i + rotation;
				p.speed = Core.RandomFloat(80, 100) * scale;
				p.alpha = 300;
				p.aliveTime = 0.15f;
				p.alphaDecay = Core.RandomFloatRange(500, 500);

				// Particles go on this object's Layer, which Internal_Initialize assigns just
				// before calling Initialize.
				Core.GameObjects.AddGameObject<pParticle>(ref p, Layer);
			}
		}

		void Update()
		{
			time += Core.TimeElapsed;

			// The flag is only set here; the sprite is still updated for the rest of this frame.
			if (time > 0.075f)
			{
				this.Destroy = true;
			}

			sprite.Update();
			sprite.SetBoundingBox(ref BoundingBox);
		}

		void Draw()
		{
			sprite.Draw();
		}

		#region IGameObject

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

		public void Internal_Initialize(cGameObjectCollection<oHitStar> ParentCollection, cLayer Layer)
		{
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;
			// Teleport starts true so the first frame produces no sweep from the default
			// OldLocation.
			PrevObjectIndex = -1;
			Teleport = true;

			Initialize();

			OldLocation = Location;
		}

		public void Internal_Kill()
		{
		}

		public void Internal_PrepareForCollision()
		{
			Location = OldLocation;
		}

		public void Internal_DoCollisionStepMovement()
		{
			Location = Location + CollisionStepMovement;
		}

		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
		{
			// World-space box: the local CollisionBox offset by the current Location.
			BoundingBox2D BoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);

			if (ParentCollection.CollideWithTileMap)
			{
				// With no movement this frame, the tile pass is skipped.
				if (Layer.TileMap != null && Location != OldLocation)
				{
					cTileMap TileMap = Layer.TileMap;
					cTileSet TileSet = TileMap.TileSet;
					int TileWidth = TileSet.TileWidth;
					int TileHeight = TileSet.TileHeight;

					bool CheckTilesAgain = true;

					while (CheckTilesAgain)
					{
						// The int cast truncates toward zero, so negative coordinates give tile 0
						// and are clamped with the upper ends below; X1 = 20 and X2 = 35 with
						// 16-wide tiles cover columns 1 to 2.
						int TileX1 = (int) BoundingBox.X1 / TileWidth;
						int TileY1 = (int) BoundingBox.Y1 / TileHeight;
						int TileX2 = (int) BoundingBox.X2 / TileWidth;
						int TileY2 = (int) BoundingBox.Y2 / TileHeight;

						if (TileX1 < 0) TileX1 = 0;
						if (TileY1 < 0) TileY1 = 0;
						if (TileX2 >= TileMap.Width) TileX2 = TileMap.Width - 1;
						if (TileY2 >= TileMap.Height) TileY2 = TileMap.Height - 1;

						// The shared buffer needs one leading column plus one leading row; it only
						// ever grows.
						int TilesToCheckNeeded = TileY2 - TileY1 + 1 + TileX2 - TileX1 + 1;

						if (Core.TilesToCheck.Length < TilesToCheckNeeded)
							Core.TilesToCheck = new Point[TilesToCheckNeeded];

						int TilesToCheckIndex = 0;

						if (CollisionStepMovement.X > 0)
						{
							for (int y = TileY1; y <= TileY2; y++)
								Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX2, y);
						}
						else if (CollisionStepMovement.X < 0)
						{
							for (int y = TileY1; y <= TileY2; y++)
								Core.TilesToCheck[TilesToCheckIndex++] = new Point(TileX1, y);
						}

						if (CollisionStepMovement.Y > 0)
						{
							// When moving horizontally as well, the corner tile is already in the
							// column list, so this row skips that end; moving right it runs from
							// TileX1 to TileX2 - 1.
							for (int x = CollisionStepMovement.X >= 0 ? TileX1 : TileX1 + 1; x <= (CollisionStepMovement.X <= 0 ? TileX2 : TileX2 - 1); x++)
								Core.TilesToCheck[TilesToCheckIndex++] = new Point(x, TileY2);
						}
						else if (CollisionStepMovement.Y < 0)
						{
							for (int x = CollisionStepMovement.X >= 0 ? TileX1 : TileX1 + 1; x <= (CollisionStepMovement.X <= 0 ? TileX2 : TileX2 - 1); x++)
								Core.TilesToCheck[TilesToCheckIndex++] = new Point(x, TileY1);
						}


						CheckTilesAgain = false;

						for (int i = 0; (i < TilesToCheckIndex) && (CheckTilesAgain == false); i++)
						{
							int TileX = Core.TilesToCheck[i].X;
							int TileY = Core.TilesToCheck[i].Y;

							if (TileMap.Map[TileX, TileY].TileID != ushort.MaxValue)
							{
								eTileSolidity Solidity = TileSet.TileList[TileMap.Map[TileX, TileY].TileID].Solidity;

								if (Solidity == eTileSolidity.Solid)
								{
									float XDelta;
									float YDelta;

									// Penetration depth along each axis, signed to push back
									// against the motion; with 16-wide tiles, TileX 3 and X2 = 50
									// give XDelta = -(50 - 48) = -2.
									if (CollisionStepMovement.X > 0)
										XDelta = -(BoundingBox.X2 - TileX * TileWidth);
									else
										XDelta = (TileX + 1) * TileWidth - BoundingBox.X1;

									if (CollisionStepMovement.Y > 0)
										YDelta = -(BoundingBox.Y2 - TileY * TileHeight);
									else
										YDelta = (TileY + 1) * TileHeight - BoundingBox.Y1;

									// How many steps of movement each penetration equals; the axis
									// with the smaller value is resolved. XDelta -2 with step X 4
									// gives 0.5, YDelta 6 with step Y 3 gives 2, so X is pushed.
									float XCollisionScale = (CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(XDelta / CollisionStepMovement.X));
									float YCollisionScale = (CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(YDelta / CollisionStepMovement.Y));


									// If the neighbouring tile on the approach side is also solid,
									// this tile's face on that axis is covered, so that axis is
									// ruled out and the box cannot snag on seams between stacked
									// tiles.
									if (CollisionStepMovement.X != 0f)
									{
										if (CollisionStepMovement.Y > 0)
										{
											if ((TileY - 1 >= 0) && (TileMap.Map[TileX, TileY - 1].TileID != ushort.MaxValue))
											{
												eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX, TileY - 1].TileID].Solidity;

												if (Solidity2 == eTileSolidity.Solid)
													YCollisionScale = float.MaxValue;
											}
										}
										else if (CollisionStepMovement.Y < 0)
										{
											if ((TileY + 1 < TileMap.Height) && (TileMap.Map[TileX, TileY + 1].TileID != ushort.MaxValue))
											{
												eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX, TileY + 1].TileID].Solidity;

												if (Solidity2 == eTileSolidity.Solid)
													YCollisionScale = float.MaxValue;
											}
										}
									}


									if (CollisionStepMovement.Y != 0)
									{
										if (CollisionStepMovement.X > 0)
										{
											if ((TileX - 1 >= 0) && (TileMap.Map[TileX - 1, TileY].TileID != ushort.MaxValue))
											{
												eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX - 1, TileY].TileID].Solidity;

												if (Solidity2 == eTileSolidity.Solid)
													XCollisionScale = float.MaxValue;
											}
										}
										else if (CollisionStepMovement.X < 0)
										{
											if ((TileX + 1 < TileMap.Width) && (TileMap.Map[TileX + 1, TileY].TileID != ushort.MaxValue))
											{
												eTileSolidity Solidity2 = TileSet.TileList[TileMap.Map[TileX + 1, TileY].TileID].Solidity;

												if (Solidity2 == eTileSolidity.Solid)
													XCollisionScale = float.MaxValue;
											}
										}
									}

									// The bias leaves a small gap so the box does not rest exactly
									// on the tile edge.
									if (XCollisionScale < YCollisionScale)
										Location.X = Location.X + XDelta + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
									else
										Location.Y = Location.Y + YDelta + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

									// The push changed Location, so the tile range is rebuilt and
									// scanned again; break leaves the scan immediately.
									CheckTilesAgain = true;
									break;
								}
								else if (Solidity == eTileSolidity.OneWayTop)
								{
									// One-way platforms only stop downward movement, and only in
									// the bottom row of the box.
									if (CollisionStepMovement.Y > 0 && TileY == TileY2)
									{
										// Lands only if the box bottom was at or above the tile
										// top before this step.
										if (BoundingBox.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
										{
											// Interpolates X back to where the box bottom crossed
											// the tile top, using the step's X per Y ratio.
											float FeetX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y * (BoundingBox.Y2 - (TileY * TileHeight)));


											if (((FeetX + CollisionBox.X1) < ((TileX + 1) * TileWidth)) &&
											    ((FeetX + CollisionBox.X2) > (TileX * TileWidth)))
											{
												// The bottom is placed on the tile top minus the
												// bias; the loop condition then ends the scan and
												// the outer loop repeats.
												Location.Y = (TileY * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
												CheckTilesAgain = true;
											}
										}
									}
								}
							}
						}

						// Refreshes the world box from the adjusted Location for the next pass.
						BoundingBox.Set(ref CollisionBox, ref Location);
					}
				}
			}

			if (ParentCollection.CollideWithObjectTypes != null)
			{
				foreach (Type GameObjectType in ParentCollection.CollideWithObjectTypes)
					Core.GameObjects.GameObjectCollections[GameObjectType].CollisionCheckOnLayer<oHitStar>(ref this, ObjectIndex, LayerIndex);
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
			OldLocation = Location;
			Update();
			if (Teleport == true)
			{
				Teleport = false;
				OldLocation = Location;
			}

			// If NumberOfCollisionSteps were 4, a frame move of (12, 0) gives steps of (3, 0).
			CollisionStepMovement = ((Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero);
		}

		public void Internal_Draw()
		{
			// Draw reads its position from Display.LocalLocation, so it is set first.
			Display.LocalLocation = Location;
			Draw();
		}

		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
			where U : struct, IGameObject<U>
		{
		}

		#endregion
	}
}
