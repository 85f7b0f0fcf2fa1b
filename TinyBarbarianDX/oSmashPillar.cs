/*
 * A breakable pillar object that the engine's generic game-object collections drive. Collide
 * reacts to hurtful sword boxes, enemy impacts or pillar impacts by setting hit, which starts
 * smashTimer; Update advances that timer, and at 0.25 seconds it bursts into debris and spawns its
 * own hurtful oPillarImpact, whose index it keeps in myImpact. On the next Update the negative
 * timer destroys both the pillar and that impact. The Internal_ members connect the struct to the
 * collection: they save and rewind locations, split movement into collision steps, and resolve
 * overlaps with the tile map.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
  public struct oSmashPillar : IGameObject<oSmashPillar>
  {
    // Fields
    private cSprite sprite;
    /// <summary>
    /// Multiplier for sizes and speeds; at 3 the 6-unit half-extent in Initialize becomes 18.
    /// </summary>
    private int scale;
    private bool handled;
    private float time;

    private int hitNum;
    private int impactNum;
    private float hitTimer;
    private int hp;
    private float gravity;
    public bool hit;
    /// <summary>
    /// Zero until hit, then counts up in seconds; it is set to -5 once the pillar has smashed, and
    /// Update reads any negative value as the signal to destroy.
    /// </summary>
    private float smashTimer;
    /// <summary>
    /// Index of the spawned oPillarImpact in pillarImpactCollection; it stays -1 until the smash,
    /// which keeps the impact from being spawned twice.
    /// </summary>
    private int myImpact;

    /// <summary>
    /// Owning collection, set in Internal_Initialize; its CollideWithTileMap and
    /// CollideWithObjectTypes settings decide which checks Internal_CheckForCollisions runs.
    /// </summary>
    private cGameObjectCollection<oSmashPillar> ParentCollection;
    public cLayer Layer;
    private int PrevObjectIndex;
    /// <summary>
    /// Position before the latest Update, kept so collision resolution can rewind and replay the
    /// move in steps.
    /// </summary>
    private Vector2 OldLocation;
    public Vector2 CollisionStepMovement;
    public bool Destroy;
    public bool Teleport;
    public Vector2 Location;
    public BoundingBox2D BoundingBox;
    public BoundingBox2D CollisionBox;


    private void Initialize()
    {
      sprite = new cSprite();
      // Picks sprite sequence 32 or 33 with equal chance, so pillars vary in look.
      sprite.Init(Game1.instance.objects16x16, 0, 0, (Core.RandomChance(50)) ? 32 : 33);
      scale = 3;
      hp = 4;
      hitNum = -1;
      hitTimer = 0.01f;
      gravity = 500 * (float)scale;
      myImpact = -1;
      // With scale 3 this gives a box from -18 to 18 on both axes, centred on Location.
      CollisionBox = new BoundingBox2D(-3 * scale * 2, -3 * scale * 2, 3 * scale * 2, 3 * scale * 2);
    }

    private void Update()
    {
      time = Core.TimeElapsed;
      handled = false;

      if (hitTimer > 0)
      {
        hitTimer -= time;
      }
      // Each frame starts from frame 0, so frame 1 from the hit branch below shows only while hit
      // stays set.
      sprite.ForceAnimationFrame(0);
      // Only negative after the smash below set -5, so this runs on the Update after the smash,
      // and myImpact is valid by then.
      if (smashTimer < 0)
      {
        Destroy = true;
        Game1.instance.pillarImpactCollection.GameObjectsList[myImpact].Destroy = true;
      }

      if (hit)
      {        
        // Counts in real elapsed time; a sword or enemy hit starts at 0 and smashes after 0.25
        // seconds.
        smashTimer += time;
          sprite.ForceAnimationFrame(1);
      }
      if (smashTimer >= (0.25f))
      {
        Game1.SFX.PlayVolume(Game1.SFX.smashBlock, 0.5f);
        // Spawns four debris particles (i from 0 to 3).
        for (int i = 0; i <= 3; i++)
        {
          pParticle smash = new pParticle();
          smash.Location = Location;
          smash.sheet = Game1.instance.objects16x16;
          // The cast truncates, so sequence 46 or 47 is used.
          smash.spriteSeq = (int)Core.RandomFloat(46, 47.99f);
          // The random sign doubles the spread; with scale 3, speeds fall between -180 and 180.
          smash.hspeed = Core.RandomFloat(-60, 60) * scale * ((Core.RandomChance(50)) ? 1 : -1);
          // Always negative, giving an initial speed between -300 and -210 once scaled.
          smash.vspeed = Core.RandomFloat(-100, -70) * scale;
          smash.gravity = 500 * scale;
          smash.alpha = 300;
          smash.alphaDecay = Core.RandomFloatRange(300, 400);
          // AddGameObject returns the particle's index in particleCollection, and the flips are
          // set through that index.
          int pIndex = Core.GameObjects.AddGameObject(ref smash, Layer);
          Game1.instance.particleCollection.GameObjectsList[pIndex].sprite.HorzFlip = Core.RandomChance(50);
          Game1.instance.particleCollection.GameObjectsList[pIndex].sprite.VertFlip = Core.RandomChance(50);
        }
        // Resets the timer so this block runs once; the negative value triggers destruction on the
        // next Update.
        smashTimer = -5;
        if (myImpact == -1)
        {
          oPillarImpact myImpactTemp = new oPillarImpact();
          myImpactTemp.Location = Location;
          myImpactTemp.target = Location;
          myImpactTemp.hurtful = true;
          myImpact = Core.GameObjects.AddGameObject(ref myImpactTemp, Layer);
          // Twice as tall as the pillar's own box: X from -18 to 18 and Y from -36 to 36 at scale
          // 3, so the impact reaches the pillars above and below.
          Game1.instance.pillarImpactCollection.GameObjectsList[myImpact].CollisionBox = new BoundingBox2D(-3 * scale * 2, -3 * scale * 2 * 2, 3 * scale * 2, 3 * scale * 2 * 2);
          // Stores the impact's own index on it.
          Game1.instance.pillarImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }
      }

      // On level Pal_Z, pillars more than 600 units left of the camera are removed.
      if (Game1.instance.currentLevelName == "Pal_Z" && Location.X <= Game1.instance.mainCamera.CameraPosition.X - 600)
      {
         Destroy = true;
      }
      // Keeps BoundingBox matched to the sprite, for the Internal_GetBoundingBox accessor.
      sprite.SetBoundingBox(ref BoundingBox);
    }

    private void Draw()
    {     
      sprite.Draw();
    }

    /// <summary>
    /// Collide is called once per overlapping object. Each branch reads the other object through
    /// its global collection at ObjectIndex, not through the ref parameter, and the hit == false
    /// checks let only the first qualifying contact start the smash.
    /// </summary>
    private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
    {
      if (!handled)
      {
        // Skips contacts when the pillar is more than 48 units (16 * scale) beyond either edge of
        // the 1280-wide camera view.
        if (Location.X < Game1.instance.mainCamera.CameraPosition.X - 16*scale || Location.X > Game1.instance.mainCamera.CameraPosition.X + 1280 + 16*scale)
        {
          return;
        }
        if (GameObject.GetType() == typeof(oSwordBox))
        {
          // A sword box counts only when it is both hurtful and canBreak.
          if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].canBreak && hit == false)
          {
            // The star is placed by GetStarLoc from both locations and collision boxes.
            Vector2 loc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
            oHitStar star = new oHitStar();
            star.Location = loc;
            Core.GameObjects.AddGameObject(ref star, Layer);
            Game1.SFX.Play(Game1.SFX.smashBlock);
            // Three particles here (i from 0 to 2), one fewer than the other bursts.
            for (int i = 0; i <= 2; i++)
            {
              pParticle smash = new pParticle();
              smash.Location = Location;
              smash.sheet = Game1.instance.objects16x16;
              smash.spriteSeq = (int)Core.RandomFloat(46, 47.99f);
              smash.hspeed = Core.RandomFloat(-60, 60) * scale * ((Core.RandomChance(50)) ? 1 : -1);
              smash.vspeed = Core.RandomFloat(-100, -70) * scale;
              smash.gravity = 500 * scale;
              smash.alpha = 300;
              smash.alphaDecay = Core.RandomFloatRange(300, 400);
              int pIndex = Core.GameObjects.AddGameObject(ref smash, Layer);
              Game1.instance.particleCollection.GameObjectsList[pIndex].sprite.HorzFlip = Core.RandomChance(50);
              Game1.instance.particleCollection.GameObjectsList[pIndex].sprite.VertFlip = Core.RandomChance(50);
            }
            hit = true;
            hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
            // Tells the sword box that it connected.
            Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
          }
        }
        if (GameObject.GetType() == typeof(oEnemyImpact))
        {
          if(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && hit == false)
          {
            // Records which enemy attack caused the hit.
            hitNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
            Vector2 loc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
            oHitStar star = new oHitStar();
            star.Location = loc;
            Core.GameObjects.AddGameObject(ref star, Layer);
            Game1.SFX.Play(Game1.SFX.smashBlock);
            for (int i = 0; i <= 3; i++)
            {
              pParticle smash = new pParticle();
              smash.Location = Location;
              smash.sheet = Game1.instance.objects16x16;
              smash.spriteSeq = (int)Core.RandomFloat(46, 47.99f);
              smash.hspeed = Core.RandomFloat(-60, 60) * scale * ((Core.RandomChance(50)) ? 1 : -1);
              smash.vspeed = Core.RandomFloat(-100, -70) * scale;
              smash.gravity = 500 * scale;
              smash.alpha = 300;
              smash.alphaDecay = Core.RandomFloatRange(300, 400);
              int pIndex = Core.GameObjects.AddGameObject(ref smash, Layer);
              Game1.instance.particleCollection.GameObjectsList[pIndex].sprite.HorzFlip = Core.RandomChance(50);
              Game1.instance.particleCollection.GameObjectsList[pIndex].sprite.VertFlip = Core.RandomChance(50);
            }
            hit = true;
          }
        }
        // A neighbouring pillar's impact needs no hurtful flag, and the pillar touching it jumps
        // straight to 0.15.
        if (GameObject.GetType() == typeof(oPillarImpact))
        {
          if(hit == false)
          {
            for (int i = 0; i <= 3; i++)
            {
              pParticle smash = new pParticle();
              smash.Location = Location;
              smash.sheet = Game1.instance.objects16x16;
              smash.spriteSeq = (int)Core.RandomFloat(46, 47.99f);
              smash.hspeed = Core.RandomFloat(-60, 60) * scale * ((Core.RandomChance(50)) ? 1 : -1);
              smash.vspeed = Core.RandomFloat(-100, -70) * scale;
              smash.gravity = 500 * scale;
              smash.alpha = 300;
              smash.alphaDecay = Core.RandomFloatRange(300, 400);
              int pIndex = Core.GameObjects.AddGameObject(ref smash, Layer);
              Game1.instance.particleCollection.GameObjectsList[pIndex].sprite.HorzFlip = Core.RandomChance(50);
              Game1.instance.particleCollection.GameObjectsList[pIndex].sprite.VertFlip = Core.RandomChance(50);
            }
            // Starting at 0.15 leaves only 0.1 seconds until the 0.25 threshold in Update, so
            // pillars hit by an impact break sooner than pillars hit directly.
            smashTimer = .15f;
            hit = true;
          }
        }
      }
    }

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

    public void Internal_Initialize(cGameObjectCollection<oSmashPillar> ParentCollection, cLayer Layer)
    {
      this.ParentCollection = ParentCollection;
      this.Layer = Layer;
      // -1 marks that no previous index has been recorded yet.
      PrevObjectIndex = -1;
      // Teleport makes the first Internal_UpdateWithCollisions treat the start position as already
      // reached, so there is no sweep from wherever Location stood before.
      Teleport = true;
      Initialize();
      // Location must already be set by the creator before the object is added, as this file does
      // for the particles and impacts it spawns.
      OldLocation = Location;
    }

    public void Internal_Kill()
    {
    }

    public void Internal_PrepareForCollision()
    {
      // Rewinds to the pre-Update position. Adding CollisionStepMovement
      // Core.NumberOfCollisionSteps times then reaches the updated position again, and each step
      // can be checked.
      Location = OldLocation;
    }

    public void Internal_DoCollisionStepMovement()
    {
      Location += CollisionStepMovement;
    }

    public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
    {
      // World-space box: the local CollisionBox offset by Location; it is rebuilt after every
      // push.
      BoundingBox2D box = new BoundingBox2D(ref CollisionBox, ref Location);
      if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
      {
        cTileMap tileMap = Layer.TileMap;
        cTileSet tileSet = tileMap.TileSet;
        int tileWidth = tileSet.TileWidth;
        int tileHeight = tileSet.TileHeight;
        bool resolved = false;
        // Repeats until one pass over the tiles makes no correction, since one push can move the
        // box into another tile.
        while (!resolved)
        {
          int left = (int)box.X1 / tileWidth;
          int top = (int)box.Y1 / tileHeight;
          int right = (int)box.X2 / tileWidth;
          int bottom = (int)box.Y2 / tileHeight;
          if (left < 0)
          {
            left = 0;
          }
          if (top < 0)
          {
            top = 0;
          }
          if (right >= tileMap.Width)
          {
            right = tileMap.Width - 1;
          }
          if (bottom >= tileMap.Height)
          {
            bottom = tileMap.Height - 1;
          }

          // The column and the row each add one tile; the shared scratch array Core.TilesToCheck
          // only grows, never shrinks.
          int maxTiles = bottom - top + 1 + right - left + 1;
          if (Core.TilesToCheck.Length < maxTiles)
          {
            Core.TilesToCheck = new Point[maxTiles];
          }

          int count = 0;
          if (CollisionStepMovement.X != 0)
          {
            // Only the leading column in the direction of movement is tested.
            int column = (CollisionStepMovement.X > 0) ? right : left;
            for (int y = top; y <= bottom; y++)
            {
              Core.TilesToCheck[count++] = new Point(column, y);
            }
          }
          if (CollisionStepMovement.Y != 0)
          {
            int row = (CollisionStepMovement.Y > 0) ? bottom : top;
            // When moving on both axes, the corner tile is already in the column list, so the row
            // skips it.
            int firstX = (CollisionStepMovement.X >= 0) ? left : left + 1;
            int lastX = (CollisionStepMovement.X <= 0) ? right : right - 1;
            for (int x = firstX; x <= lastX; x++)
            {
              Core.TilesToCheck[count++] = new Point(x, row);
            }
          }

          resolved = true;
          for (int t = 0; t < count && resolved; t++)
          {
            int tileX = Core.TilesToCheck[t].X;
            int tileY = Core.TilesToCheck[t].Y;
            if (tileMap.Map[tileX, tileY].TileID == cTileMap.BLANK_TILE)
            {
              continue;
            }
            eTileSolidity solidity = tileSet.TileList[tileMap.Map[tileX, tileY].TileID].Solidity;
            if (solidity == eTileSolidity.Solid)
            {
              // Distance needed to move the box out of the tile against the direction of movement.
              // For example, with 16-unit tiles, moving right, box.X2 = 37 and tileX = 2: -(37 -
              // 32) = -5.
              float pushX = (CollisionStepMovement.X > 0) ? -(box.X2 - tileX * tileWidth) : (tileX + 1) * tileWidth - box.X1;
              float pushY = (CollisionStepMovement.Y > 0) ? -(box.Y2 - tileY * tileHeight) : (tileY + 1) * tileHeight - box.Y1;
              // How many collision steps deep the overlap is on each axis; the shallower axis is
              // the one entered last and is resolved.
              float stepsX = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(pushX / CollisionStepMovement.X);
              float stepsY = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(pushY / CollisionStepMovement.Y);

              if (CollisionStepMovement.X != 0)
              {
                if (CollisionStepMovement.Y > 0)
                {
                  // If a solid tile lies on the side the box came from, pushing vertically would
                  // land inside it, so that axis is ruled out; this stops snagging on seams
                  // between adjacent tiles.
                  if (tileY - 1 >= 0 && tileMap.Map[tileX, tileY - 1].TileID != cTileMap.BLANK_TILE
                    && tileSet.TileList[tileMap.Map[tileX, tileY - 1].TileID].Solidity == eTileSolidity.Solid)
                  {
                    stepsY = float.MaxValue;
                  }
                }
                else if (CollisionStepMovement.Y < 0)
                {
                  if (tileY + 1 < tileMap.Height && tileMap.Map[tileX, tileY + 1].TileID != cTileMap.BLANK_TILE
                    && tileSet.TileList[tileMap.Map[tileX, tileY + 1].TileID].Solidity == eTileSolidity.Solid)
                  {
                    stepsY = float.MaxValue;
                  }
                }
              }
              if (CollisionStepMovement.Y != 0)
              {
                if (CollisionStepMovement.X > 0)
                {
                  if (tileX - 1 >= 0 && tileMap.Map[tileX - 1, tileY].TileID != cTileMap.BLANK_TILE
                    && tileSet.TileList[tileMap.Map[tileX - 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                  {
                    stepsX = float.MaxValue;
                  }
                }
                else if (CollisionStepMovement.X < 0)
                {
                  if (tileX + 1 < tileMap.Width && tileMap.Map[tileX + 1, tileY].TileID != cTileMap.BLANK_TILE
                    && tileSet.TileList[tileMap.Map[tileX + 1, tileY].TileID].Solidity == eTileSolidity.Solid)
                  {
                    stepsX = float.MaxValue;
                  }
                }
              }

              if (stepsX < stepsY)
              {
                // The bias pushes the box slightly past the edge, so it no longer touches the tile
                // on the next pass.
                Location.X += pushX + ((CollisionStepMovement.X > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
              }
              else
              {
                Location.Y += pushY + ((CollisionStepMovement.Y > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
              }
              resolved = false;
              // Restarts the scan with the moved box, since the tile list is now out of date.
              break;
            }
            // A one-way tile only blocks from above: when moving down, in the bottom row, and with
            // the previous step's bottom at or above the tile's top.
            if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && tileY == bottom && box.Y2 - CollisionStepMovement.Y <= tileY * tileHeight)
            {
              // Traces the move back to where the box crossed the tile's top edge, to check
              // whether it was over the tile at that moment.
              float entryX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (box.Y2 - tileY * tileHeight);
              if (entryX + CollisionBox.X1 < (tileX + 1) * tileWidth && entryX + CollisionBox.X2 > tileX * tileWidth)
              {
                Location.Y = tileY * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                resolved = false;
              }
            }
          }
          box.Set(ref CollisionBox, ref Location);
        }
      }
      if (ParentCollection.CollideWithObjectTypes != null)
      {
        foreach (Type type in ParentCollection.CollideWithObjectTypes)
        {
          // Each listed object collection tests this object against its members on the same layer
          // and calls back through Internal_Collide.
          Core.GameObjects.GameObjectCollections[type].CollisionCheckOnLayer<oSmashPillar>(ref this, ObjectIndex, LayerIndex);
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
      // Saved before Update so the move Update makes can be measured.
      OldLocation = Location;
      Update();
      if (Teleport)
      {
        Teleport = false;
        OldLocation = Location;
      }
      // Splits this frame's move into equal parts; for example, a 30-unit move with 3 steps gives
      // 10 units per step.
      CollisionStepMovement = (Location != OldLocation) ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
    }

    public void Internal_Draw()
    {
      // Sets the draw origin that the sprite draws from.
      Display.LocalLocation = Location;
      Draw();
    }

    public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
    {
      Collide(ref GameObject, ObjectIndex);
    }
  }
}
