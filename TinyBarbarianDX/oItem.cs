/*
 * Coins, meat, diamonds and warps are all handled by one pickup object, whose kind is set by
 * boolean flags before it is initialized. Initialize reads those flags to pick the sprite,
 * collision box, bounce tuning and points. Each frame, Update bobs diamonds and warps and spawns
 * their particles, applies gravity, and bounces items off tile rows and columns probed one pixel
 * beyond the box. Collide runs when the player, the cat or a ridden bee touches the item, or when
 * a gnome does. It applies score, healing or warp state. The handled flag, which Update clears,
 * limits this to one pickup per frame. The Internal_ members connect the object to the
 * collection's update, tile-collision and draw cycle.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Text; using Microsoft.Xna.Framework; using Quail2D; namespace TinyBarbarianDX { public struct oItem : IGameObject<oItem> {

	cSprite sprite;
	/// <summary>
	/// Copied from Game1 in Initialize; every distance, speed and gravity below is multiplied by
	/// it.
	/// </summary>
	int scale;
	/// <summary>
	/// Initialize checks these flags in order, so if several are set the later block overwrites
	/// sprite and box; diamond and warp share one sprite.
	/// </summary>
	public bool bigCoin, smallCoin, bigMeat, smallMeat, diamond, warp;
	/// <summary>
	/// Cleared at the start of each Update, so Collide acts at most once per frame until then.
	/// </summary>
	bool handled;
	float time;
	public int points;
	public float vspeed, hspeed, gravity;
	/// <summary>
	/// A landing speed above limit × scale is reflected and multiplied by the decay; at or below
	/// the limit it becomes zero.
	/// </summary>
	float vBounceLimit, vBounceDecay, hBounceLimit, hBounceDecay;
	float particleTime;
	/// <summary>
	/// cy is the centre height for bobbing, and circleAngle is in degrees, advanced by
	/// circleAngleSpeed degrees per second.
	/// </summary>
	float circleAngleSpeed, cy, radius, circleAngle;

	/// <summary>
	/// Initialize reads Location.Y for cy, so Location must already be set when Internal_Initialize
	/// calls it.
	/// </summary>
	cGameObjectCollection<oItem> ParentCollection; public cLayer Layer; private int PrevObjectIndex; private Vector2 OldLocation; public Vector2 CollisionStepMovement; public bool Destroy; public bool Teleport; public Vector2 Location; public BoundingBox2D BoundingBox; public BoundingBox2D CollisionBox; void Initialize()
	{
		sprite = default(cSprite);
		scale = Game1.instance.scale;
		gravity = 500 * scale;

		int sheetcenter = 0;
		// A 16×16 box used when no kind flag is set.
		CollisionBox = new BoundingBox2D(-8 * scale, -8 * scale, 8 * scale, 8 * scale);

		if (bigCoin)
		{
			sprite.Init(Game1.instance.objects16x16, 0, sheetcenter, 6);
			CollisionBox = new BoundingBox2D(-3 * scale, -3 * scale, 3 * scale, 3 * scale);
			// With scale 2, a big coin landing at vspeed 100 exceeds the limit of 60 and leaves at
			// -70; a landing at 50 stops dead.
			vBounceDecay = 0.7f; vBounceLimit = 30; hBounceDecay = 0.7f; hBounceLimit = 10;
			points = 50;
		}
		if (smallCoin)
		{
			sprite.Init(Game1.instance.objects16x16, 0, sheetcenter, 7);
			CollisionBox = new BoundingBox2D(-2 * scale, -2 * scale, 2 * scale, 2 * scale);
			vBounceDecay = 0.7f; vBounceLimit = 30; hBounceDecay = 0.7f; hBounceLimit = 10;
			points = 10;
		}
		if (bigMeat)
		{
			sprite.Init(Game1.instance.objects16x16, 0, sheetcenter, 8);
			CollisionBox = new BoundingBox2D(-7 * scale, -5 * scale, 7 * scale, 5 * scale);
			vBounceDecay = 0.5f; vBounceLimit = 100; hBounceDecay = 0.5f; hBounceLimit = 30;
		}
		if (smallMeat)
		{
			sprite.Init(Game1.instance.objects16x16, 0, sheetcenter, 9);
			// The box is not symmetric: it reaches 3 units above the centre and 5 below.
			CollisionBox = new BoundingBox2D(-4 * scale, -3 * scale, 4 * scale, 5 * scale);
			vBounceDecay = 0.5f; vBounceLimit = 80; hBounceDecay = 0.4f; hBounceLimit = 30;
		}
		if (diamond || warp)
		{
			sprite.Init(Game1.instance.objects16x16, 0, sheetcenter, 55);
			CollisionBox = new BoundingBox2D(-4 * scale, -3 * scale, 4 * scale, 3 * scale);
			cy = Location.Y;
			radius = 2 * scale;
			circleAngleSpeed = 90;
			// Without gravity the item only moves by the sine bob; its points apply to warps as
			// well as diamonds.
			gravity = 0;
			points = 500;
		}
	}
	
	void Update()
	{
		// Cached so that gravity, bobbing and integration all use the same frame time.
		time = Core.TimeElapsed;
		handled = false;

		if (diamond || warp)
		{
			// Set every frame so that Internal_UpdateWithCollisions resets OldLocation and the
			// bobbing movement is never replayed through tile resolution.
			Teleport = true;
			circleAngle = circleAngle + circleAngleSpeed * time;
			// At 90°/s one bob cycle takes 4 s, with an amplitude of 2 × scale above and below cy.
			Location.Y = cy + radius * (float)Math.Sin(MathHelper.ToRadians(circleAngle));
			particleTime = particleTime - time;
			// The countdown is reset to 0.1 s, so a floating item emits roughly ten rising
			// particles per second.
			if (particleTime <= 0)
			{
				pParticleBehind g = new pParticleBehind();
				g.Location = new Vector2(Location.X + Core.RandomFloat(-5, 5) * scale, Location.Y + Core.RandomFloat(0, 1.5f) * scale); g.alphaDie = true; g.sheet = Game1.instance.objects16x16; g.spriteSeq = 66;
				g.angle = 90; g.speed = Core.RandomFloat(20, 30) * scale; g.alpha = 260; g.aliveTime = 0.3f; g.alphaDecay = Core.RandomFloatRange(300, 300);
				Core.GameObjects.AddGameObject(ref g, Layer);
				particleTime = 0.1f;
			}
		}

		// Probes one pixel below the box and counts as ground only while falling or resting, so an
		// item moving upward passes through.
		if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && vspeed >= 0) 
		{ 
			if (vspeed > vBounceLimit * scale) 
			{ 
				vspeed = -vspeed * vBounceDecay; 
			} 
			else 
			{ 
				vspeed = 0;
			}
			// Each ground contact damps sliding: with decay 0.7 and limit 10, an hspeed of 40 at
			// scale 1 becomes 28, then 19.6, then 13.72, then 0.
			if (hspeed > hBounceLimit * scale || hspeed < (-hBounceLimit * scale)) 
			{
				hspeed = hspeed * hBounceDecay;
			}
			else
			{
				hspeed = 0;
			}
		}
		else
		{
			// The airborne branch is the only place gravity accumulates, so a grounded item keeps
			// vspeed at zero.
			vspeed = vspeed + gravity * time;
		}

		// A ceiling hit reverses upward speed at full strength, with no decay.
		if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, vspeed > 0) && vspeed < 0) { vspeed = -vspeed; }
		// Probes one pixel beyond the side the item is moving toward; a hit reflects and damps
		// hspeed.
		if ((Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2)) && hspeed > 0
		    || (Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2)) && hspeed < 0)
		{ hspeed = -hspeed * hBounceDecay; vspeed = vspeed - Math.Abs(hspeed); }
		// Speeds are updated before the position, so this frame's bounce or gravity applies
		// immediately.
		Location.X = Location.X + hspeed * time;
		Location.Y = Location.Y + vspeed * time;
		
		sprite.Update();
		sprite.SetBoundingBox(ref BoundingBox);
	}

	void Draw()
	{
		// A warp is never drawn but still emits particles in Update.
		if (!warp)
		{
			sprite.Draw();
		}
	}

	void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
	{
		if (handled) { return; }

		// A bee counts only while its entry at ObjectIndex in beeCollection has ride set.
		if (GameObject.GetType() == typeof(oTinyB) || GameObject.GetType() == typeof(oCat) ||
			(GameObject.GetType() == typeof(oBee) && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride == true)
			)
		{
			// Entry 0 of tinyBCollection is treated as the player; while it is dead nothing
			// happens and handled stays false.
			if (!Game1.instance.tinyBCollection.GameObjectsList[0].dead)
			{
				handled = true;
				if (smallCoin) { Game1.SFX.Play(Game1.SFX.coin); }
				if (bigCoin) { Game1.SFX.Play(Game1.SFX.coin); }

				if (diamond)
				{
					Game1.instance.gotDiamond = true;
					Game1.instance.diamonds++;
					Game1.SFX.Play(Game1.SFX.diamond);
					int num = 8;
					float deg = 0;
					for (int i = 0; i < num; i++)
					{
						pParticleBehind g = new pParticleBehind(); g.Location = Location;
						g.alphaDie = true; g.sheet = Game1.instance.objects16x16; g.spriteSeq = Core.RandomChance(30) ? 44 : 66;
						// Integer 360/8 spaces the eight particles 45° apart, starting from deg.
						g.angle = (360/num) * i + deg; g.speed = Core.RandomFloat(60, 80) * scale; g.alpha = 300; g.aliveTime = 0.45f; g.alphaDecay = Core.RandomFloatRange(500, 500);
						Core.GameObjects.AddGameObject(ref g, Layer);
					}
				}
				
				if (smallMeat)
				{
                    Game1.SFX.Play(Game1.SFX.food);
                    // At full hp the meat scores 200 instead; otherwise it heals 2 and points
                    // stays 0. For example, hp 9 with max 10 becomes 11, then is clamped to 10.
                    if (Game1.instance.tinyBCollection.GameObjectsList[0].hp >= Game1.instance.tinyBCollection.GameObjectsList[0].hpMax) { points = 200; }
					else
					{
						Game1.instance.tinyBCollection.GameObjectsList[0].hp = Game1.instance.tinyBCollection.GameObjectsList[0].hp + 2;
						if (Game1.instance.tinyBCollection.GameObjectsList[0].hp > Game1.instance.tinyBCollection.GameObjectsList[0].hpMax) { Game1.instance.tinyBCollection.GameObjectsList[0].hp = Game1.instance.tinyBCollection.GameObjectsList[0].hpMax; }
					}
				}

				if (bigMeat)
				{
                    Game1.SFX.Play(Game1.SFX.food);
                    // Same rule as small meat, with a heal of 6 or 600 points at full hp.
                    if (Game1.instance.tinyBCollection.GameObjectsList[0].hp >= Game1.instance.tinyBCollection.GameObjectsList[0].hpMax) { points = 600; }
					else
					{
						Game1.instance.tinyBCollection.GameObjectsList[0].hp = Game1.instance.tinyBCollection.GameObjectsList[0].hp + 6;
						if (Game1.instance.tinyBCollection.GameObjectsList[0].hp > Game1.instance.tinyBCollection.GameObjectsList[0].hpMax) { Game1.instance.tinyBCollection.GameObjectsList[0].hp = Game1.instance.tinyBCollection.GameObjectsList[0].hpMax; }
					}
				}

				if (warp)
				{
					// Uses the most recent warp entry; adding 0.05 before truncation keeps a
					// stored Y of 4.0 from truncating to 3, and the room number is then 3.
					Game1.instance.roomNumber = (int)(Game1.instance.warpList[Game1.instance.warps - 1].Y + 0.05f) - 1;
					Game1.instance.storeVspeed = 0;
					Game1.instance.exitHeight = 5;
					// Stores the player's hp and clears cat and bee carry-over before the active
					// rules object moves to the next level.
					Game1.instance.storeHp = Game1.instance.tinyBCollection.GameObjectsList[0].hp;
					if (Game1.instance.treeOfWoe) { Game1.instance.treeOfWoeRulesCollection.GameObjectsList[0].nextLevel = true; }
					if (Game1.instance.xanadu) { Game1.instance.xanaduRulesCollection.GameObjectsList[0].nextLevel = true; }
					Game1.instance.storeCat = false; Game1.instance.storeBee = false;
				}

				// Meat that healed has zero points, so it skips score and the floating score
				// popup.
				if (points > 0)
				{
					Game1.instance.currentScore = Game1.instance.currentScore + points; Game1.instance.pointsToAddToScore = Game1.instance.pointsToAddToScore + points;
					// Diamond points reach the score but not bossPoints.
					if (!diamond) { Game1.instance.bossPoints = Game1.instance.bossPoints + points; }
					pScoreItem p = new pScoreItem(); p.points = points; p.Location = new Vector2(Location.X, Location.Y + 8 * scale);
					Core.GameObjects.AddGameObject(ref p, Layer);

				}
				Destroy = true;
			}
				
			
		}

		// A gnome marks the item handled even when its hit flag stops collection, so nothing else
		// can take the item that frame.
		if (GameObject.GetType() == typeof(oGnome))
		{
			handled = true;
			if (Game1.instance.gnomeCollection.GameObjectsList[ObjectIndex].hit) { return; }
			// Coins and meat add 1, 5, 1 or 3 to the gnome's counters; the item is destroyed
			// whatever its kind.
			if (smallCoin) { Game1.instance.gnomeCollection.GameObjectsList[ObjectIndex].coins = Game1.instance.gnomeCollection.GameObjectsList[ObjectIndex].coins + 1; }
			if (bigCoin) { Game1.instance.gnomeCollection.GameObjectsList[ObjectIndex].coins = Game1.instance.gnomeCollection.GameObjectsList[ObjectIndex].coins + 5; }
			if (smallMeat) { Game1.instance.gnomeCollection.GameObjectsList[ObjectIndex].meat = Game1.instance.gnomeCollection.GameObjectsList[ObjectIndex].meat + 1; }
			if (bigMeat) { Game1.instance.gnomeCollection.GameObjectsList[ObjectIndex].meat = Game1.instance.gnomeCollection.GameObjectsList[ObjectIndex].meat + 3; }
			Destroy = true;
		}
	}

/// <summary>
/// UpdateWithCollisions records OldLocation, runs Update and splits the movement into
/// NumberOfCollisionSteps equal CollisionStepMovement steps. PrepareForCollision rewinds to
/// OldLocation, and DoCollisionStepMovement adds one step. CheckForCollisions gathers the tiles on
/// the leading edges, leaving out the shared corner tile from the row. For the first Solid tile, it
/// pushes the box out along the axis whose penetration divided by the step is smaller. An axis is
/// ignored when the adjacent tile behind it is solid, so seams do not snag. It then repeats until
/// no tile blocks. OneWayTop tiles stop only downward steps that started above the tile.
/// </summary>
public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; } public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; } public bool Internal_GetDestroy() { return Destroy; } public bool Internal_GetTeleport() { return Teleport; } public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; } public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; } public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; } public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; } public void Internal_Initialize(cGameObjectCollection<oItem> ParentCollection, cLayer Layer) { this.ParentCollection = ParentCollection; this.Layer = Layer; PrevObjectIndex = -1; Teleport = true; Initialize(); OldLocation = Location; } public void Internal_Kill() {  } public void Internal_PrepareForCollision() { Location = OldLocation; } public void Internal_DoCollisionStepMovement() { Location = Location + CollisionStepMovement; } public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex) { BoundingBox2D CollisionBoxAABB = new BoundingBox2D(ref CollisionBox, ref Location); if (ParentCollection.CollideWithTileMap && (Layer.TileMap != null) && (Location != OldLocation)) { cTileMap TileMap = Layer.TileMap; cTileSet TileSet = TileMap.TileSet; int TileWidth = TileSet.TileWidth; int TileHeight = TileSet.TileHeight; bool Resolved = false; while (!Resolved) { int Fx = (int)(CollisionBoxAABB.X1 / TileWidth); int Ty = (int)(CollisionBoxAABB.Y1 / TileHeight); int Cx = (int)(CollisionBoxAABB.X2 / TileWidth); int By = (int)(CollisionBoxAABB.Y2 / TileHeight); if (Fx < 0) { Fx = 0; } if (Ty < 0) { Ty = 0; } if (Cx >= TileMap.Width) { Cx = TileMap.Width - 1; } if (By >= TileMap.Height) { By = TileMap.Height - 1; } int TileCount = (By - Ty + 1) + (Cx - Fx + 1); if (Core.TilesToCheck.Length < TileCount) { Core.TilesToCheck = new Point[TileCount]; } int TilesToCheckIndex = 0; if (CollisionStepMovement.X > 0) { for (int y = Ty; y <= By; y++) { Core.TilesToCheck[TilesToCheckIndex++] = new Point(Cx, y); } } else if (CollisionStepMovement.X < 0) { for (int y = Ty; y <= By; y++) { Core.TilesToCheck[TilesToCheckIndex++] = new Point(Fx, y); } } if (CollisionStepMovement.Y > 0) { for (int x = (CollisionStepMovement.X >= 0) ? Fx : Fx + 1; x <= ((CollisionStepMovement.X <= 0) ? Cx : Cx - 1); x++) { Core.TilesToCheck[TilesToCheckIndex++] = new Point(x, By); } } else if (CollisionStepMovement.Y < 0) { for (int x = (CollisionStepMovement.X >= 0) ? Fx : Fx + 1; x <= ((CollisionStepMovement.X <= 0) ? Cx : Cx - 1); x++) { Core.TilesToCheck[TilesToCheckIndex++] = new Point(x, Ty); } } Resolved = true; for (int index = 0; index < TilesToCheckIndex && Resolved != false; index++) { int x = Core.TilesToCheck[index].X; int y = Core.TilesToCheck[index].Y; if (TileMap.Map[x, y].TileID != cTileMap.BLANK_TILE) { eTileSolidity Solidity = TileSet.TileList[TileMap.Map[x, y].TileID].Solidity; if (Solidity == eTileSolidity.Solid) { float PenX; if (CollisionStepMovement.X > 0) { PenX = -(CollisionBoxAABB.X2 - (x * TileWidth)); } else { PenX = ((x + 1) * TileWidth) - CollisionBoxAABB.X1; } float PenY; if (CollisionStepMovement.Y > 0) { PenY = -(CollisionBoxAABB.Y2 - (y * TileHeight)); } else { PenY = ((y + 1) * TileHeight) - CollisionBoxAABB.Y1; } float TimeX = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(PenX / CollisionStepMovement.X); float TimeY = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(PenY / CollisionStepMovement.Y); if (CollisionStepMovement.X != 0) { if (CollisionStepMovement.Y > 0) { if ((y - 1) >= 0) { if (TileMap.Map[x, y - 1].TileID != cTileMap.BLANK_TILE) { eTileSolidity UpSolidity = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity; if (UpSolidity == eTileSolidity.Solid) { TimeY = float.MaxValue; } } } } else if (CollisionStepMovement.Y < 0) { if ((y + 1) < TileMap.Height) { if (TileMap.Map[x, y + 1].TileID != cTileMap.BLANK_TILE) { eTileSolidity DownSolidity = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity; if (DownSolidity == eTileSolidity.Solid) { TimeY = float.MaxValue; } } } } } if (CollisionStepMovement.Y != 0) { if (CollisionStepMovement.X > 0) { if ((x - 1) >= 0) { if (TileMap.Map[x - 1, y].TileID != cTileMap.BLANK_TILE) { eTileSolidity LeftSolidity = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity; if (LeftSolidity == eTileSolidity.Solid) { TimeX = float.MaxValue; } } } } else if (CollisionStepMovement.X < 0) { if ((x + 1) < TileMap.Width) { if (TileMap.Map[x + 1, y].TileID != cTileMap.BLANK_TILE) { eTileSolidity RightSolidity = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity; if (RightSolidity == eTileSolidity.Solid) { TimeX = float.MaxValue; } } } } } if (TimeX < TimeY) { Location.X += PenX + ((CollisionStepMovement.X > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias); } else { Location.Y += PenY + ((CollisionStepMovement.Y > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias); } Resolved = false; break; } else if (Solidity == eTileSolidity.OneWayTop) { if (CollisionStepMovement.Y > 0) { if (y == By && CollisionBoxAABB.Y2 - CollisionStepMovement.Y <= (y * TileHeight)) { float AtX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (CollisionBoxAABB.Y2 - (y * TileHeight)); if ((AtX + CollisionBox.X1 < ((x + 1) * TileWidth)) && (AtX + CollisionBox.X2 > (x * TileWidth))) { Location.Y = (y * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias; Resolved = false; } } } } } } CollisionBoxAABB.Set(ref CollisionBox, ref Location); } } if (ParentCollection.CollideWithObjectTypes != null) { foreach (Type ObjectType in ParentCollection.CollideWithObjectTypes) { Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex); } } } public void Internal_Update() { Update(); } public void Internal_LateUpdate() {  } public void Internal_UpdateWithCollisions() { OldLocation = Location; Update(); if (Teleport) { Teleport = false; OldLocation = Location; } CollisionStepMovement = (Location != OldLocation) ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero; } public void Internal_Draw() { Display.LocalLocation = Location; Draw(); } public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U> { Collide<U>(ref GameObject, ObjectIndex); } } }
