/*
 * A bat enemy that flies sideways at moveSpeed in its facing direction while bobbing on a vertical
 * sine wave around its spawn height. It is paired with a separate oEnemyImpact object that carries
 * its damage box. Initialize spawns that object, and Update keeps it at the bat's location, makes
 * it hurtful only during a fast knockback, and destroys it with the bat. Collide knocks the bat
 * back when a sword box or another enemy's hurtful impact hits it, and calls GetHit on the player
 * or on a ridden cat or bee that it touches. The region at the end replays each frame's movement
 * in NumberOfCollisionSteps slices and pushes the bat out of solid and one-way tiles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// The engine only calls the Internal_ members in the Collision Code region, and these forward
    /// to the private Initialize, Update, Draw and Collide.
    /// </summary>
    public struct oBat : IGameObject<oBat>
    {
        Quail2D.cSprite sprite;
        int scale;
        public int hp;
        bool playerDead;
        bool handled;
        float time;

        int hitNum;//what attack has last hit this
        /// <summary>
        /// Set to the attackNum of the last enemy impact that knocked this bat back, so one impact
        /// attack counts only once, as hitNum does for sword attacks.
        /// </summary>
        int impactNum;
        public bool hit;

        /// <summary>
        /// Starts at 3 and drops 0.1 per second once the bat is fading out, so Destroy is set after
        /// 30 seconds, when it reaches 0.
        /// </summary>
        float alpha;

        /// <summary>
        /// Knockback handed to GetHit on whatever the bat touches, and copied to the paired impact
        /// object; with scale 2 it is (80, -120).
        /// </summary>
        Vector2 power;
        int points;

        float cx;
        float cy;
        /// <summary>
        /// Phase of the vertical bob, in degrees; it grows without wrapping and goes through
        /// MathHelper.ToRadians before Math.Sin.
        /// </summary>
        float circleAngle;
        public float circleAngleSpeed;//in degrees per second
        /// <summary>
        /// Amplitude of the bob: Location.Y swings between cy - radius and cy + radius.
        /// </summary>
        public float radius;

        float angleAccel;
        float maxAngleSpeed;

        public float startAngle;
        public float startSpeed;
        /// <summary>
        /// Horizontal flight speed; multiplied by facing, so facing 1 moves toward positive X.
        /// </summary>
        public float moveSpeed;

        /// <summary>
        /// Seconds spent in the current knocked-back state; the knockback ends at 0.55.
        /// </summary>
        float hitTime;

        /// <summary>
        /// 1 or -1; facing 1 also flips the sprite horizontally.
        /// </summary>
        public int facing;
        float maxFall;
        /// <summary>
        /// Added to a hit's power in Collide: resistX along the knockback direction and resistY to
        /// the vertical launch.
        /// </summary>
        float resistX, resistY;

        bool dead;

        public float vspeed;
        float hspeed;
        float gravity;

        /// <summary>
        /// Index of the paired oEnemyImpact in enemyImpactCollection.GameObjectsList. It is also
        /// stored as that object's id so Collide can ignore the bat's own impact.
        /// </summary>
        int myImpact;
        /// <summary>
        /// Runs from Internal_Initialize after Layer is assigned, which AddGameObject needs.
        /// Location must already hold the spawn point, because cx, cy and the impact's position
        /// copy it.
        /// </summary>
        void Initialize()
        {
            sprite = default(cSprite);
            sprite.Init(Game1.instance.bat, 0, 0, 0);
            alpha = 3;
            scale = Game1.instance.scale;
            hitNum = -1;
            impactNum = -1;
            points = 0;
            hp = 1;

            power.Y = -60 * scale;
            power.X = 40*scale;
            resistX = -10 * scale;
            resistY = -30*scale;

            gravity = 500 * scale;
            maxFall = 400 * scale;

            cx = Location.X;
            cy = Location.Y;

            // A 10 by 6 box centred on Location, times scale; the impact object gets the same box.
            CollisionBox = new BoundingBox2D(-5*scale, -3*scale, 5*scale, 3*scale);

            oEnemyImpact e = new oEnemyImpact();
            e.Location = new Vector2(Location.X, Location.Y);

            // The box, power and id are written through the collection at the returned index after
            // the add, instead of on the local e.
            myImpact = Core.GameObjects.AddGameObject(ref e, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

        }

        void Update()
        {
            // Frame time in seconds, matching circleAngleSpeed's degrees per second; every speed
            // below is multiplied by it.
            time = Core.TimeElapsed;
            // Collide returns at once while this is set.
            handled = false;

            // Entry 0 of tinyBCollection is read as the player here, in the off-screen test below
            // and in the sword knockback direction.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            // An off-screen bat (50 margin) is removed only once it has passed the player in its
            // facing direction. For example, facing 1 with X 500 against a player at 300 is
            // removed, but a bat still off-screen ahead of the player is kept.
            if (Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
            {
                if (facing == 1 ? Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X : Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                    Destroy = true;
                }
            }

            // Knockback state: gravity pulls the bat down, and the horizontal speed set by Collide
            // carries on unchanged.
            if (hit)
            {
                hitTime += time;
                vspeed += gravity * time;

                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                // Above 100 * scale of horizontal speed the bat becomes a projectile whose impact
                // can knock back other enemies. While mostly horizontal, it turns to face opposite
                // its travel, so hspeed < 0 gives facing 1.
                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;

                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(1);
                        if (hspeed < 0)
                        {
                            facing = 1;
                        }
                        else
                        {
                            facing = -1;
                        }
                    }
                }
                else sprite.RunAnimation(1);

                // After 0.55 seconds a bat with hp left returns to flight. One with hp at or below
                // zero keeps hit set and goes on falling under gravity.
                if (hitTime >= 0.550f)
                {
                    if (hp > 0)
                    {
                        hspeed = 0;
                        hit = false;
                    }
                }

                // Leaving knockback clears the vertical speed and makes the impact harmless again.
                if (!hit)
                {
                    vspeed = 0;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else
            {
                // Fade-out for a bat with no hp that is not in knockback: it stops moving sideways
                // and alpha counts down to Destroy.
                if (hp <= 0)
                {
                    dead = true;

                    if (sprite.AnimationSequence != 1)
                    {
                        sprite.RunAnimation(1);
                    }
                    hspeed = 0;
                    alpha -= 0.1f * time;
                    if (alpha <= 0)
                    {
                        Destroy = true;
                        
                    }
                }
            }

            if(facing == 1)
            {
                sprite.HorzFlip = true;
            }
            else
            {
                sprite.HorzFlip = false;
            }

            // Caps the downward speed at 400 * scale.
            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            // This comes after the branches above, so their sequence choice holds only while hit;
            // otherwise flight sequence 0 is set.
            if (hit)
            {
                sprite.RunAnimation(1);
            }
            else
            {
                sprite.RunAnimation(0);
            }

            // In flight, Y is computed straight from the sine instead of integrated, and vspeed is
            // zeroed so the move below adds nothing vertically. Example: cy 100, radius 20, angle
            // 90 gives Y 120; circleAngleSpeed 180 completes one cycle every 2 seconds.
            if (!hit && dead == false)
            {
                vspeed = 0;
                hspeed = moveSpeed * facing;

                circleAngle += circleAngleSpeed * time;

                Location.Y = cy + radius * (float)Math.Sin(MathHelper.ToRadians(circleAngle));
            }

            Location.X += hspeed*time;
            Location.Y += vspeed*time;

            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }
            // Keeps the impact object on the bat so its damage box follows it.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;
            sprite.TintColor = new Color(1f, 1f, 1f, alpha);
            
            sprite.Update();
            // Writes the sprite's bounds into BoundingBox, which the off-screen test reads on the
            // next frame.
            sprite.SetBoundingBox(ref BoundingBox);
        }

        /// <summary>
        /// The sprite is placed relative to Display.LocalLocation, which Internal_Draw sets to
        /// Location just before.
        /// </summary>
        void Draw()
        {
            sprite.Draw();

            BoundingBox2D testBox = CollisionBox + (Display.LocalLocation.Value);
        }

        /// <summary>
        /// Called for each overlapping object. ObjectIndex indexes the collection of the other
        /// object's type, so each branch reads its fields from that type's collection.
        /// </summary>
        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled) return;


            // A sword box counts only while hurtful, only for a swing (attackNum) not already
            // taken, and only while the bat is not dead.
            if (GameObject.GetType() == typeof(oSwordBox) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead)
            {
                // The direction is +1 when the bat is right of the player, so hspeed = (power.X +
                // resistX) * direction. Example: power.X 200 at scale 2 gives 180 away from the
                // player.
                hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                // power.Y + resistY: a sword power.Y of -100 at scale 2 gives -160, a launch
                // upward since positive Y is downward here.
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                oHitStar h = new oHitStar();
                h.Location = starLoc;
                Core.GameObjects.AddGameObject(ref h, Layer);

                Game1.SFX.Play(Game1.SFX.enemyHit);

                hit = true;
                // hp starts at 1, so any sDamage of 1 or more leaves it at zero or below.
                hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;

                // Tells the sword box that its swing landed.
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
            }

            // Contact hurts the player only while the bat is flying with hp left and the player is
            // neither invincible, already hit nor dead.
            if (GameObject.GetType() == typeof(oTinyB) && !hit && hp>0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            // A cat, and the bee below, is hit only while its ride flag is set.
            if (GameObject.GetType() == typeof(oCat) && !hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            if (GameObject.GetType() == typeof(oBee) && !hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            // The bat's own impact is skipped by id, and no impact affects it while its own impact
            // is hurtful, that is while it is itself flying as a projectile. The knockback
            // direction here is taken from the impact's position, not the player's.
            if (GameObject.GetType() == typeof(oEnemyImpact) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
            {
                hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1);
                vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;

                Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                oHitStar h = new oHitStar();
                h.Location = starLoc;
                Core.GameObjects.AddGameObject(ref h, Layer);

                Game1.SFX.Play(Game1.SFX.enemyHit);

                // An enemy impact always removes exactly one hp, whatever its power.
                hp--;
                hit = true;
            }
        }





        #region Collision Code
        public bool Destroy, Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// Kept by the engine through the two accessors below.
        /// </summary>
        private int PrevObjectIndex;
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        private cGameObjectCollection<oBat> ParentCollection; public cLayer Layer;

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
        /// <summary>
        /// Parent and Layer are set before Initialize because Initialize adds the impact to Layer.
        /// Teleport makes the first UpdateWithCollisions treat the spawn as a jump, with no swept
        /// movement.
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oBat> ParentCollection, cLayer Layer)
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

        /// <summary>
        /// Rewinds to the position before this frame's Update, so the collision steps can replay
        /// the movement one slice at a time.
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
        /// Runs once per collision step, after Internal_DoCollisionStepMovement, and only sweeps
        /// tiles when the bat has moved off OldLocation.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            // Check for collisions with the tilemap if this object type is set to collide with the tilemap
            if (ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
            {
                BoundingBox2D TestBox = new BoundingBox2D(ref CollisionBox, ref Location);

                cTileMap TileMap = Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth, TileHeight = TileSet.TileHeight;
                bool Resolved = false;
                while (Resolved == false)
                {
                    // Tile range under the box, clamped to the map.
                    int StartX = (int)TestBox.X1 / TileWidth, StartY = (int)TestBox.Y1 / TileHeight,
                        EndX = (int)TestBox.X2 / TileWidth, EndY = (int)TestBox.Y2 / TileHeight;
                    if (StartX < 0) StartX = 0; if (StartY < 0) StartY = 0;
                    if (EndX >= TileMap.Width) EndX = TileMap.Width - 1; if (EndY >= TileMap.Height) EndY = TileMap.Height - 1;

                    // Room for one full column plus one full row of tiles: the leading edges of
                    // the move.
                    int TilesToCheckCount = ((EndY - StartY) + 1) + ((EndX - StartX) + 1);
                    if (Quail2D.Core.TilesToCheck.Length < TilesToCheckCount)
                    {
                        Quail2D.Core.TilesToCheck = new Point[TilesToCheckCount];
                    }

                    int TileCount = 0;
                    // The leading column is EndX when moving right and StartX when moving left.
                    if (CollisionStepMovement.X > 0)
                    {
                        for (int y = StartY; y <= EndY; y++)
                        {
                            Quail2D.Core.TilesToCheck[TileCount++] = new Point(EndX, y);
                        }
                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        for (int y = StartY; y <= EndY; y++)
                        {
                            Quail2D.Core.TilesToCheck[TileCount++] = new Point(StartX, y);
                        }
                    }
                    if (CollisionStepMovement.Y > 0)
                    {
                        // The leading row leaves out the corner tile the column already added.
                        // Example: StartX 2, EndX 4, moving right and down adds column 4, then row
                        // tiles 2 and 3 at EndY.
                        for (int x = CollisionStepMovement.X >= 0 ? StartX : StartX + 1; x <= (CollisionStepMovement.X <= 0 ? EndX : EndX - 1); x++)
                        {
                            Quail2D.Core.TilesToCheck[TileCount++] = new Point(x, EndY);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        for (int x = CollisionStepMovement.X >= 0 ? StartX : StartX + 1; x <= (CollisionStepMovement.X <= 0 ? EndX : EndX - 1); x++)
                        {
                            Quail2D.Core.TilesToCheck[TileCount++] = new Point(x, StartY);
                        }
                    }

                    Resolved = true;

                    for (int i = 0; i < TileCount && Resolved != false; i++)
                    {
                        int X = Quail2D.Core.TilesToCheck[i].X, Y = Quail2D.Core.TilesToCheck[i].Y;
                        // ushort.MaxValue marks an empty cell.
                        if (TileMap.Map[X, Y].TileID != ushort.MaxValue)
                        {
                            switch (TileSet.TileList[TileMap.Map[X, Y].TileID].Solidity)
                            {
                                case eTileSolidity.Solid:
                                    // SX and SY are the signed distances that push the box back
                                    // out past the tile's near edges on each axis.
                                    float SX, SY;
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        SX = -(TestBox.X2 - X * TileWidth);
                                    }
                                    else
                                    {
                                        SX = (X + 1) * TileWidth - TestBox.X1;
                                    }

                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        SY = -(TestBox.Y2 - Y * TileHeight);
                                    }
                                    else
                                    {
                                        SY = (Y + 1) * TileHeight - TestBox.Y1;
                                    }

                                    // These are the fractions of the step needed to back out on
                                    // each axis, and the smaller one is resolved. Example: SX -3
                                    // with step X 4 gives 0.75, and SY -1 with step Y 2 gives 0.5,
                                    // so Y is pushed.
                                    float XTime = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(SX / CollisionStepMovement.X);
                                    float YTime = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(SY / CollisionStepMovement.Y);

                                    // When the tile behind this one on the Y axis is also solid,
                                    // the edge here is inside a wall, so Y resolution is ruled out
                                    // and the push goes sideways.
                                    if (CollisionStepMovement.X != 0 && CollisionStepMovement.Y > 0)
                                    {
                                        if (Y - 1 >= 0 && TileMap.Map[X, Y - 1].TileID != ushort.MaxValue)
                                        {
                                            eTileSolidity TS = TileSet.TileList[TileMap.Map[X, Y - 1].TileID].Solidity;
                                            if (TS == eTileSolidity.Solid)
                                            {
                                                YTime = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.X != 0 && CollisionStepMovement.Y < 0)
                                    {
                                        if (Y + 1 < TileMap.Height && TileMap.Map[X, Y + 1].TileID != ushort.MaxValue)
                                        {
                                            eTileSolidity TS = TileSet.TileList[TileMap.Map[X, Y + 1].TileID].Solidity;
                                            if (TS == eTileSolidity.Solid)
                                            {
                                                YTime = float.MaxValue;
                                            }
                                        }
                                    }

                                    // The same test on the X axis: a solid neighbour behind the
                                    // tile rules out X resolution.
                                    if (CollisionStepMovement.Y != 0 && CollisionStepMovement.X > 0)
                                    {
                                        if (X - 1 >= 0 && TileMap.Map[X - 1, Y].TileID != ushort.MaxValue)
                                        {
                                            eTileSolidity TS = TileSet.TileList[TileMap.Map[X - 1, Y].TileID].Solidity;
                                            if (TS == eTileSolidity.Solid)
                                            {
                                                XTime = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y != 0 && CollisionStepMovement.X < 0)
                                    {
                                        if (X + 1 < TileMap.Width && TileMap.Map[X + 1, Y].TileID != ushort.MaxValue)
                                        {
                                            eTileSolidity TS = TileSet.TileList[TileMap.Map[X + 1, Y].TileID].Solidity;
                                            if (TS == eTileSolidity.Solid)
                                            {
                                                XTime = float.MaxValue;
                                            }
                                        }
                                    }
                                    if (XTime < YTime)
                                    {
                                        // The bias leaves a small gap so the box no longer
                                        // overlaps the tile.
                                        Location.X += SX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }
                                    else
                                    {
                                        Location.Y += SY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    }

                                    // Setting Resolved to false re-runs the whole scan from the
                                    // new location; break leaves only the switch, and the for
                                    // condition stops the tile loop.
                                    Resolved = false;
                                    break;
                                case eTileSolidity.OneWayTop:
                                    // A one-way platform blocks only a downward step on the bottom
                                    // row of tiles, and only if the box's bottom was at or above
                                    // the tile top before this step.
                                    if (CollisionStepMovement.Y > 0 && Y == EndY)
                                    {
                                        if (TestBox.Y2 - CollisionStepMovement.Y <= Y * TileHeight)
                                        {
                                            // LocX backs the X position up along the step to the
                                            // moment the bottom met the tile top, then checks
                                            // horizontal overlap there.
                                            float LocX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y * (TestBox.Y2 - Y * TileHeight));
                                            if (LocX + CollisionBox.X1 < (X + 1) * TileWidth && LocX + CollisionBox.X2 > X * TileWidth)
                                            {

                                                Location.Y = Y * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;

                                                Resolved = false;
                                                break;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // Rebuilds the test box from the corrected Location for the next pass.
                    TestBox.Set(ref CollisionBox, ref Location);
                }
            }


            // Check for collisions with object types that this object type is set to collide with
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                // Each type listed for this collection checks its objects on this layer against
                // this bat, which ends up in Collide.
                foreach (Type t in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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
        /// OldLocation is saved before Update so the frame's movement can be measured and replayed.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;

            Update();

            // After a teleport the old position is dropped, so no sweep crosses the jump.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // Splits the frame's movement into equal slices; a move of (12, 0) with 4 steps gives
            // (3, 0) per step.
            CollisionStepMovement = Location != OldLocation ?
                    (Location - OldLocation) / Core.NumberOfCollisionSteps
                :
                    Vector2.Zero;
        }
        public void Internal_Draw()
        {
            // Draw and the sprite position themselves from this value.
            Display.LocalLocation = Location;

            Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, Quail2D.IGameObject<U>
        {
            this.Collide(ref GameObject, ObjectIndex);
        }
        #endregion
    }
}
