/*
 * A short-lived gas projectile. It grows as it flies along its angle, then bursts into three
 * particles once it has travelled maxDist, touched a solid tile at its center or hit a vulnerable
 * target. After the burst it lingers 0.15 seconds with an enlarged hit box, then flags itself for
 * removal. Internal_UpdateWithCollisions runs Update and splits the frame's displacement into
 * equal steps. Internal_PrepareForCollision rewinds to OldLocation and
 * Internal_DoCollisionStepMovement replays one step, so Internal_CheckForCollisions can push the
 * box out of solid and one-way tiles and then have other object types test against it.
 */
using System;
using Quail2D;
using Microsoft.Xna.Framework;

namespace TinyBarbarianDX
{
    public struct oGasShot : IGameObject<oGasShot>
    {
        /// <summary>
        /// Called from Internal_Initialize before OldLocation is copied, so sheet and spriteSeq
        /// must already be set on the value being added; flips are randomized per shot and the
        /// drawn scale starts at 0.75.
        /// </summary>
        private void Initialize()
        {
            sprite = new cSprite();
            scale = Game1.instance.scale;
            sprite.Init(sheet, 0f, 0f, spriteSeq);
            sprite.HorzFlip = Core.RandomChance(50f);
            sprite.VertFlip = Core.RandomChance(50f);
            myScale = 0.75f;
        }
        private void Update()
        {
            time = Core.TimeElapsed;
            totalTime += time;
            // Cleared every frame; Collide returns at once while it is true.
            handled = false;
            // Grows 2 per second of elapsed time from 0.75, so it passes 1.5 after about 0.375
            // seconds; the last step can overshoot, e.g. 1.49 plus 2 × 0.016 gives 1.522.
            if (myScale < 1.5f)
            {
                myScale += 2f * time;
            }
            // A shot spawned off screen is not culled straight away: it must first come within the
            // 50-pixel margin, and only after that does leaving it set Destroy.
            if (!active && !Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                active = true;
            }
            if (active && Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                Destroy = true;
            }
            // Touching a solid tile at the center point uses up the whole distance budget, so the
            // burst below fires this same frame.
            if (Layer.IsTileSolid((int)Location.X, (int)Location.Y, false))
            {
                dist = maxDist;
            }
            // With speed 120 and maxDist 60, dist reaches the budget after about half a time unit.
            dist += speed * time;
            // The speed check makes the burst happen once, since speed is zeroed right after and
            // later frames add nothing to dist.
            if (dist >= maxDist && speed != 0)
            {
                // Three particles scattered within 2 pixels of the center, each with a random
                // direction and a speed multiplied by the game scale.
                for (int i = 0; i < 3; i++)
                {
                    pParticle particle = new pParticle();
                    particle.Location = new Vector2(Location.X + Core.RandomFloat(-2, 2), Location.Y + Core.RandomFloat(-2, 2));
                    particle.sheet = Game1.instance.objects16x16;
                    particle.spriteSeq = (int)Game1.Objects16x16spriteDefinition.smallBlurPop;
                    particle.angle = Core.RandomFloat(0, 359);
                    particle.speed = Core.RandomFloat(4, 30) * scale;
                    particle.alpha = 200;
                    particle.alphaDecay = Core.RandomFloatRange(250, 250);
                    // The returned index addresses the new entry in particleCollection, and scale
                    // and flips are set on that entry after insertion rather than on the local
                    // value.
                    int objIndex = Core.GameObjects.AddGameObject(ref particle, Layer);
                    Game1.instance.particleCollection.GameObjectsList[objIndex].myScale = 1.25f;
                    Game1.instance.particleCollection.GameObjectsList[objIndex].sprite.HorzFlip = Core.RandomChance(50f);
                    Game1.instance.particleCollection.GameObjectsList[objIndex].sprite.VertFlip = Core.RandomChance(50f);
                }
                // Zero speed is the burst state: it stops movement along angle, hides the sprite
                // in Draw and starts the removal timer below, all from this same frame.
                speed = 0;
            }
            if (speed == 0)
            {
                // After the burst the hit box becomes a square of 16 × scale centered on Location,
                // e.g. ±16 at scale 2, so the cloud can still hit things for its last 0.15
                // seconds.
                CollisionBox = new BoundingBox2D(-8 * scale, -8 * scale, 8 * scale, 8 * scale);
                timer += time;
                if (timer >= 0.15f)
                {
                    Destroy = true;
                }
            }
            // Gravity and hspeed apply whatever speed is, so a shot given them keeps drifting
            // after it bursts; hspeed is multiplied by facing unless hit is set.
            vspeed += gravity * time;

            Location.X += hspeed * time * (hit ? 1 : facing);



            Location.Y += vspeed * time;

            // angle is in degrees and converted every frame; at 0 the shot moves toward +X, at 90
            // toward +Y.
            Location.X += (float)Math.Cos(MathHelper.ToRadians(angle)) * speed * time;
            Location.Y += (float)Math.Sin(MathHelper.ToRadians(angle)) * speed * time;
            sprite.SpriteTransform.Scale = new Vector2(myScale);
            sprite.SpriteTransform.Rotation = angle;
            sprite.Update();
            // In this struct BoundingBox feeds only the off-screen tests, while tile collision
            // uses CollisionBox.
            sprite.SetBoundingBox(ref BoundingBox);

        }
        private void Draw()
        {
            // Once burst, only the particles are visible.
            if (speed != 0)
            {
                sprite.Draw();
            }
            BoundingBox2D TestBox = CollisionBox + Display.LocalLocation.Value;
        }
        /// <summary>
        /// The other object's state is read and changed through the matching collection's list at
        /// ObjectIndex, chosen by comparing the runtime type. Each landing hit sets dist to
        /// maxDist, so the next Update bursts.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled == true)
            {
                return;
            }
            if (GameObject.GetType() == typeof(oTinyB))
            {
                if (hit == false)
                {
                    // The player is only damaged when not invincible, not already hit and not
                    // dead, so repeated overlaps during recovery do nothing.
                    if (Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible == false && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit == false && Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead == false)
                    {
                        Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                        dist = maxDist;
                    }
                }
            }
            if (GameObject.GetType() == typeof(oCat))
            {
                if (hit == false)
                {
                    // A cat or bee takes the hit only while ride is true; the bee branch does not
                    // look at this shot's hit flag.
                    if (Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride == true)
                    {
                        Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                        dist = maxDist;
                    }
                }
            }
            if (GameObject.GetType() == typeof(oBee))
            {
                if (Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride == true)
                {
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    dist = maxDist;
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
        public void Internal_GetLocation(out Microsoft.Xna.Framework.Vector2 Location)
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
        /// Teleport starts true so the first Internal_UpdateWithCollisions treats the spawn
        /// position as a jump rather than movement to sweep; OldLocation is seeded from whatever
        /// Location holds.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oGasShot> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;
            Teleport = true;

            this.Initialize();

            OldLocation = Location;
        }
        public void Internal_Kill()
        {
        }
        /// <summary>
        /// Rewinds to the frame's starting position so the step-wise replay begins where the update
        /// began.
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }
        /// <summary>
        /// Adds one slice of this frame's displacement; NumberOfCollisionSteps calls bring Location
        /// back to the post-update position.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// Tile collision runs only when enabled, a map exists and the shot has moved; it repeats
        /// until a pass moves nothing, pushing Location out of at most one tile per pass.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D CollBox = new BoundingBox2D(ref CollisionBox, ref Location);
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;
                
                bool Resolved = false;
                while (!Resolved)
                {
                    // Tile indices covered by the box; right and bottom are clamped to the map
                    // size and left and top to zero, so out-of-map cells are never indexed.
                    int LeftTile = (int)CollBox.X1 / TileWidth;
                    int TopTile = (int)CollBox.Y1 / TileHeight;
                    int RightTile = (int)CollBox.X2 / TileWidth;
                    int BottomTile = (int)CollBox.Y2 / TileHeight;
                    if (LeftTile < 0)
                        LeftTile = 0;
                    if (TopTile < 0)
                        TopTile = 0;
                    if (RightTile >= TileMap.Width)
                        RightTile = TileMap.Width - 1;
                    if (BottomTile >= TileMap.Height)
                        BottomTile = TileMap.Height - 1;

                    // Room for one full column plus one full row, the most the leading edges can
                    // need, e.g. 3 + 2 = 5 for a box over 2 × 3 tiles; the shared Core buffer only
                    // ever grows.
                    int NumberOfTilesToCheck = (BottomTile - TopTile + 1) + (RightTile - LeftTile + 1);
                    if (Core.TilesToCheck.Length < NumberOfTilesToCheck)
                        Core.TilesToCheck = new Point[NumberOfTilesToCheck];
                    int Index = 0;
                    // Only the leading column in the direction of horizontal travel is queued;
                    // with zero X movement none is.
                    if (CollisionStepMovement.X > 0) //right
                        for (int y = TopTile; y <= BottomTile; y++)
                            Core.TilesToCheck[Index++] = new Point(RightTile, y);
                    else if (CollisionStepMovement.X < 0) //left
                        for (int y = TopTile; y <= BottomTile; y++)
                            Core.TilesToCheck[Index++] = new Point(LeftTile, y);
                    // The leading row skips the corner cell already queued as part of the column
                    // by narrowing the x range on the side being moved toward, e.g. moving right
                    // and down takes LeftTile to RightTile − 1 of the bottom row.
                    if (CollisionStepMovement.Y > 0) //down
                        for (int x = (CollisionStepMovement.X >= 0 ? LeftTile : LeftTile + 1); x <= (CollisionStepMovement.X <= 0 ? RightTile : RightTile - 1); x++)
                            Core.TilesToCheck[Index++] = new Point(x, BottomTile);
                    else if (CollisionStepMovement.Y < 0) //up
                        for (int x = (CollisionStepMovement.X >= 0 ? LeftTile : LeftTile + 1); x <= (CollisionStepMovement.X <= 0 ? RightTile : RightTile - 1); x++)
                            Core.TilesToCheck[Index++] = new Point(x, TopTile);

                    Resolved = true;
                    // Stops at the first tile that changes Location, because the box must be
                    // rebuilt before further tests.
                    for (int j = 0; j < Index && Resolved != false; j++)
                    {
                        int CellX = Core.TilesToCheck[j].X;
                        int CellY = Core.TilesToCheck[j].Y;
                        if (TileMap.Map[CellX, CellY].TileID != cTileMap.BLANK_TILE)
                        {
                            eTileSolidity Solidity = TileSet.TileList[TileMap.Map[CellX, CellY].TileID].Solidity;
                            if (Solidity == eTileSolidity.Solid)
                            {
                                // Penetration on each axis as the signed move that puts the box
                                // edge back on the tile edge; e.g. 16-pixel tiles, moving right,
                                // X2 = 35 and CellX = 2 give HorzMove = −(35 − 32) = −3.
                                float HorzMove;
                                if (CollisionStepMovement.X > 0) //right
                                    HorzMove = -(CollBox.X2 - (CellX * TileWidth));
                                else //left
                                    HorzMove = ((CellX + 1) * TileWidth) - CollBox.X1;
                                float VertMove;
                                if (CollisionStepMovement.Y > 0) //down
                                    VertMove = -(CollBox.Y2 - (CellY * TileHeight));
                                else //up
                                    VertMove = ((CellY + 1) * TileHeight) - CollBox.Y1;
                                // How many steps of movement each penetration amounts to; the
                                // smaller one picks the axis to resolve, e.g. XTime 1.5 against
                                // YTime 2 resolves horizontally. A zero step rules that axis out.
                                float XTime = (CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(HorzMove / CollisionStepMovement.X));
                                float YTime = (CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(VertMove / CollisionStepMovement.Y));
                                // If the cell on the side the box approached from vertically is
                                // also solid, the face between them is internal, so vertical
                                // resolution is ruled out.
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0) //down
                                    {
                                        if (CellY - 1 >= 0 && TileMap.Map[CellX, CellY - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity TopSolidity = TileSet.TileList[TileMap.Map[CellX, CellY - 1].TileID].Solidity;
                                            if (TopSolidity == eTileSolidity.Solid)
                                                YTime = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0) //up
                                    {
                                        if (CellY + 1 < TileMap.Height && TileMap.Map[CellX, CellY + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity BottomSolidity = TileSet.TileList[TileMap.Map[CellX, CellY + 1].TileID].Solidity;
                                            if (BottomSolidity == eTileSolidity.Solid)
                                                YTime = float.MaxValue;
                                        }
                                    }
                                }
                                // Same rule for horizontal: a solid neighbor on the side the box
                                // came from rules out horizontal resolution.
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0) //right
                                    {
                                        if (CellX - 1 >= 0 && TileMap.Map[CellX - 1, CellY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity LeftSolidity = TileSet.TileList[TileMap.Map[CellX - 1, CellY].TileID].Solidity;
                                            if (LeftSolidity == eTileSolidity.Solid)
                                                XTime = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0) //left
                                    {
                                        if (CellX + 1 < TileMap.Width && TileMap.Map[CellX + 1, CellY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity RightSolidity = TileSet.TileList[TileMap.Map[CellX + 1, CellY].TileID].Solidity;
                                            if (RightSolidity == eTileSolidity.Solid)
                                                XTime = float.MaxValue;
                                        }
                                    }
                                }

                                // Ties, including both axes ruled out, resolve vertically; the
                                // bias leaves the box just clear of the tile edge so the next pass
                                // does not see the same tile.
                                if (XTime < YTime)
                                {
                                    Location.X += HorzMove + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                else
                                {
                                    Location.Y += VertMove + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                }
                                Resolved = false;
                                break;
                            }
                            else if (Solidity == eTileSolidity.OneWayTop)
                            {
                                // A one-way platform blocks only a box that is moving down, has
                                // the tile in its bottom row, and whose bottom was at or above the
                                // tile's top before this step.
                                if (CollisionStepMovement.Y > 0 && CellY == BottomTile && CollBox.Y2 - CollisionStepMovement.Y <= CellY * TileHeight)
                                {
                                    // Back-projects along the step to the X the object had when
                                    // its bottom crossed the tile top, so a diagonal fall is
                                    // tested against where it actually crossed.
                                    float Offset = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y * (CollBox.Y2 - (CellY * TileHeight)));
                                    if (Offset + CollisionBox.X1 < ((CellX + 1) * TileWidth) && Offset + CollisionBox.X2 > (CellX * TileWidth))
                                    {
                                        // Puts the bottom edge CollisionResponseBias above the
                                        // tile's top.
                                        Location.Y = (CellY * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        Resolved = false;
                                    }
                                }
                            }
                        }
                    }

                    // Rebuilds the world-space box from the possibly moved Location before the
                    // next pass.
                    CollBox.Set(ref CollisionBox, ref Location);
                }
            }
            // After tiles, each listed type's collection tests this object against its members on
            // the same layer.
            if (ParentCollection.CollideWithObjectTypes != null)
                foreach (Type CollideType in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[CollideType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
        }
        public void Internal_Update()
        {
            Update();
        }
        public void Internal_LateUpdate()
        {
        }
        /// <summary>
        /// Records the frame start, runs Update and turns the whole displacement into equal
        /// collision steps; e.g. a move of (8, −4) with 4 steps gives (2, −1).
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;
            Update();
            // A teleporting frame counts as no movement, so the step is zero and the tile pass
            // finds no change in Location; the flag clears after one frame.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }
            CollisionStepMovement = (Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero);
        }
        public void Internal_Draw()
        {
            // Set just before Draw because Draw offsets CollisionBox by Display.LocalLocation.
            Display.LocalLocation = Location;
            Draw();
        }
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U: struct, IGameObject<U>
        {
            this.Collide<U>(ref GameObject, ObjectIndex);
        }

        public cSprite sprite;
        public float gravity;
        public float hspeed;
        public float vspeed;
        /// <summary>
        /// Integer game scale captured at spawn; it multiplies particle speed and the burst hit
        /// box.
        /// </summary>
        private int scale;
        public float angle;
        public float speed;
        public float facing;
        public cSpriteSheet sheet;
        public int spriteSeq;
        private bool hit;
        public Vector2 power;
        public float resistX;
        public float resistY;
        public Vector2 breakLoc;
        private float totalTime;
        private float time;
        private bool handled;
        public bool goesThruWalls;
        /// <summary>
        /// False until the shot first comes within the screen margin.
        /// </summary>
        private bool active;
        public bool canDeflect;
        public bool dust;
        /// <summary>
        /// Distance budget along angle before bursting; Collide and solid tiles jump dist straight
        /// to it.
        /// </summary>
        public float maxDist;
        float dist;
        /// <summary>
        /// Time since the burst; removal happens at 0.15.
        /// </summary>
        float timer;
        /// <summary>
        /// Sprite scale, growing from 0.75 toward 1.5.
        /// </summary>
        float myScale;
        private cGameObjectCollection<oGasShot> ParentCollection;
        public cLayer Layer;
        /// <summary>
        /// Set to −1 at initialization; here it is only stored and returned.
        /// </summary>
        private int PrevObjectIndex;
        /// <summary>
        /// Position at the start of the frame's update, used for rewinding and for detecting
        /// movement.
        /// </summary>
        private Vector2 OldLocation;
        /// <summary>
        /// One of NumberOfCollisionSteps equal slices of the frame's displacement; its signs pick
        /// the leading tile edges.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// True from initialization until the end of the first update with collisions.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;
    }
}
