using System;
using Microsoft.Xna.Framework;
using Quail2D;


namespace TinyBarbarianDX
{
    /// <summary>
    /// This is a hovering enemy that steers toward a point above the player and fires bursts of
    /// shots when close. Sword hits and other enemies' impacts knock it back. It keeps a companion
    /// oEnemyImpact, which carries its hit box and lets it damage other enemies while flung.
    /// </summary>
    public struct oCartridge : IGameObject<oCartridge>
    {
        cSprite sprite;
        cSprite laserBlast;
        int scale;
        public int hp;
        bool playerDead;
        bool handled;
        float time;
        int hitNum;
        int impactNum;
        public bool hit;
        float alpha;
        Vector2 power;
        float haccel;
        float vaccel;
        float maxTargSpeedX;
        float maxTargSpeedY;
        float coolDown;
        bool attack;
        float shotTime;
        float hitTime;
        public int facing;
        float maxFall;
        float resistX;
        float resistY;
        bool dead;
        public float vspeed;
        float hspeed;
        float gravity;
        int myImpact;

        void Initialize()
        {
            scale = Game1.instance.scale;
            sprite = new cSprite();
            sprite.Init(Game1.instance.tinyCart, 0, 0, 0);
            laserBlast = new cSprite();
            laserBlast.Init(Game1.instance.objects32x32, 0, 11 * scale, 3);

            // Alpha starts at 3 and falls by 0.1 per second. The Color constructor clamps it to 1,
            // so the sprite stays fully opaque for about 20 seconds and then fades over the last
            // 10.
            alpha = 3;
            hitNum = -1;
            impactNum = -1;
            hp = 4;
            maxTargSpeedX = 90 * scale;
            maxTargSpeedY = 100 * scale;
            haccel = 325 * scale;
            vaccel = 350 * scale;
            power.Y = -60 * scale;
            power.X = 40 * scale;
            // These are combined with the incoming knockback. X reduces its size by 10 * scale,
            // for example, a sword power.X of 100 * scale launches at 90 * scale. Y adds 30 *
            // scale more upward speed.
            resistX = -10 * scale;
            resistY = -30 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;

            CollisionBox = new BoundingBox2D(-6 * scale, -6 * scale, 6 * scale, 6 * scale);

            // The companion impact is spawned here, and its index is kept in myImpact. Update
            // moves it to Location every frame and flags it for destruction together with this
            // object.
            oEnemyImpact n = new oEnemyImpact();
            n.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject(ref n, Layer);
            // CollisionBox and power must be assigned above, because both are copied into the
            // companion here.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
        }

        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            // The player is always slot 0 of tinyBCollection, so that collection must not be empty
            // while this object updates.
            Vector2 playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;

            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            // Knocked-back state. Gravity acts, and the companion impact hurts others only while
            // the horizontal speed exceeds 100 * scale.
            if (hit)
            {
                hitTime += time;
                vspeed += gravity * time;
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;

                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    // While travelling mostly sideways, it faces opposite its direction of travel.
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(5);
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
                else
                {
                    sprite.RunAnimation(4);
                }

                // Recovery after 0.55 s needs hp above zero. After a killing blow, hit stays set
                // and gravity keeps acting.
                if (hitTime >= 0.55f && hp > 0)
                {
                    hspeed = 0;
                    hit = false;
                }

                // This runs in the same frame that recovery clears hit, so speed and hurtfulness
                // are reset before the move below.
                if (hit == false)
                {
                    vspeed = 0;
                    hitTime = 0;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else
            {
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
                else
                {
                    // Positive Y points down, so the hover point is 64 * scale above the player.
                    Vector2 target = new Vector2(playerLoc.X, playerLoc.Y - 64 * scale);

                    //side to side
                    if (Location.X < target.X)
                    {
                        // This accelerates toward the target and clamps. For example, at scale 1
                        // it reaches 90 from rest in about 0.28 s.
                        hspeed += haccel * time;
                        if (hspeed > maxTargSpeedX)
                        {
                            hspeed = maxTargSpeedX;
                        }
                    }
                    if (Location.X > target.X)
                    {
                        hspeed -= (haccel) * time;
                        if (hspeed < -maxTargSpeedX)
                        {
                            hspeed = -maxTargSpeedX;
                        }
                    }

                    //up and down  
                    if (Location.Y < target.Y)
                    {
                        vspeed += (vaccel) * time;
                        if (vspeed > maxTargSpeedY)
                        {
                            vspeed = maxTargSpeedY;
                        }
                    }
                    if (Location.Y > target.Y)
                    {
                        vspeed -= (vaccel) * time;
                        if (vspeed < -maxTargSpeedY)
                        {
                            vspeed = -maxTargSpeedY;
                        }
                    }


                    // The horizontal range is a fixed 48 units, unlike the other distances here,
                    // which are multiplied by scale. A new attack needs the idle animation and
                    // coolDown at or below zero.
                    if (Math.Abs(Location.X - playerLoc.X) <= 48 && coolDown <= 0 && sprite.AnimationSequence == 0 && attack == false)
                    {
                        sprite.RunAnimation(3);
                    }

                    // Once the wind-up animation (3) ends, firing starts and coolDown counts up
                    // from zero.
                    if (sprite.AnimationSequence == 3 && sprite.IsAnimating() == false)
                    {
                        attack = true;
                        sprite.RunAnimation(1);
                        coolDown = 0;
                    }

                    if (attack == true)
                    {
                        coolDown += time;
                        shotTime -= time;
                        // With one shot every 0.04 s over a 0.5 s burst, each attack releases
                        // about 13 shots. Shots inherit the current horizontal speed plus an
                        // unscaled jitter of ±20.
                        if (shotTime <= 0)
                        {
                            shotTime = 0.04f;
                            oShot shot = new oShot();
                            shot.Location = new Vector2(Location.X, Location.Y + 10 * scale);
                            shot.vspeed = 250 * scale;
                            shot.hspeed = hspeed + Core.RandomFloatRange(-20, 20);
                            shot.gravity = 0;
                            shot.facing = 1;
                            shot.sheet = Game1.instance.objects16x16;
                            shot.dust = true;
                            shot.spriteSeq = 43;
                            shot.power = new Vector2(40 * scale, -50 * scale);
                            shot.CollisionBox = new BoundingBox2D(-4 * scale, -4 * scale, 4 * scale, 4 * scale);
                            Core.GameObjects.AddGameObject(ref shot, Layer);
                        }
                        // The burst ends at 0.5 s. coolDown is then pinned to 0.5 and counts down
                        // while not attacking, so the next attack waits at least 0.5 s.
                        if (coolDown >= 0.5f)
                        {
                            attack = false;
                            sprite.RunAnimation(4);
                            coolDown = 0.5f;
                        }
                    }
                    else
                    {
                        coolDown -= time;
                    }

                    // The idle animation returns only after the closing animation (4) finishes.
                    if (sprite.AnimationSequence == 4 && sprite.IsAnimating() == false)
                    {
                        attack = false;
                        sprite.RunAnimation(0);
                    }
                }
            }
            // Movement applies in every state, including knockback and death.
            Location.X += hspeed * time;
            Location.Y += vspeed * time;


            if (Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            // The companion follows the position after this frame's move.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;


            sprite.SpriteTransform.Scale = new Vector2(1.5f, 1.5f);
            sprite.TintColor = new Color(1, 1, 1, alpha);
            sprite.Update();

            // The laser is updated even when not drawn, so the bounding box always includes its
            // area.
            sprite.SetBoundingBox(ref BoundingBox);
            laserBlast.Update();
            laserBlast.ExpandBoundingBox(ref BoundingBox);
        }

        void Draw()
        {
            // The laser is drawn only during a burst, beneath the body sprite.
            if (attack == true)
            {
                laserBlast.Draw();
            }
            sprite.Draw();

            BoundingBox2D drawCollisionBox = CollisionBox + Display.LocalLocation.Value;
        }

        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
            {
                return;
            }

            if (GameObject.GetType() == typeof(oSwordBox))
            {
                //if sword connects
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead)
                {
                    // The knockback direction is away from the player, not away from the sword
                    // box.
                    hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                    vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;

                    Vector2 loc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                    oHitStar hitStar = new oHitStar();
                    hitStar.Location = loc;
                    Core.GameObjects.AddGameObject(ref hitStar, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    hit = true;
                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                }
            }

            if (GameObject.GetType() == typeof(oTinyB))
            {
                // Contact damage needs this object to be alive and not reeling, and the player not
                // invincible, reeling or dead.
                if (!hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible)
                {
                    if (!Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                    {
                        Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    }
                }
            }

            // A cat or bee is hurt only while it is being ridden.
            if (GameObject.GetType() == typeof(oCat))
            {
                if (!hit && hp > 0)
                {
                    if (Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                    {
                        Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    }
                }
            }

            if (GameObject.GetType() == typeof(oBee))
            {
                if (!hit && hp > 0)
                {
                    if (Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                    {
                        Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
                    }
                }
            }

            if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                // Another enemy's impact counts only if it is hurtful, is a new attack, and is not
                // our own companion. It also needs our own companion not to be hurtful, so a flung
                // cartridge is not knocked back mid-flight. Each such hit costs 1 hp.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
                {
                    // The knockback is away from the impact that struck, not away from the player.
                    hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1);
                    vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;


                    Vector2 loc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);

                    oHitStar hitStar = new oHitStar();
                    hitStar.Location = loc;
                    Core.GameObjects.AddGameObject(ref hitStar, Layer);

                    Game1.SFX.Play(Game1.SFX.enemyHit);

                    hp -= 1;
                    hit = true;
                }
            }
        }

        #region IGameObject Members

        cGameObjectCollection<oCartridge> ParentCollection;
        public cLayer Layer;
        int PrevObjectIndex;
        public Vector2 CollisionStepMovement;
        Vector2 OldLocation;

        public bool Destroy;
        public bool Teleport;

        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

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

        public void Internal_Initialize(cGameObjectCollection<oCartridge> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;
            // Teleport starts true so the first frame does not sweep from the spawn point.
            Teleport = true;

            Initialize();

            // This is taken after Initialize, which may have moved the object.
            OldLocation = Location;
        }

        public void Internal_Kill()
        {
            ;
        }

        /// <summary>
        /// This function will reset the game object's location to the OldLocation, so it can start from "good" data at the beginning of each game loop
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }

        /// <summary>
        /// This function will update this object's movement information before.  It will be soon followed by a simulation and then a collision check.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// This will check to see if this object has collided with other objects and adjust it's location appropriately.
        /// </summary>
        /// <param name="ObjectIndex"></param>
        /// <param name="LayerIndex"></param>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {

            // Create a temp bounding box for temporary manipulations during collision detection.
            BoundingBox2D TempBoundingBox = new BoundingBox2D(ref CollisionBox, ref Location);


            #region TileMap Collision Test

            // This is an engine supplied parameter. You should use default behavior for the entire engine for any given cGameObjectCollection.

            if ((ParentCollection.CollideWithTileMap == true) && (Layer.TileMap != null) && (Location != OldLocation))
            {
                // This is so we can edit Layer.Tile without having to retype the long LayerTile variable
                cTileMap LayerTileMap = Layer.TileMap;
                cTileSet LayerTileSet = LayerTileMap.TileSet;

                // This is a faster value to retrieve locally
                int LayerTileWidth = LayerTileSet.TileWidth;
                int LayerTileHeight = LayerTileSet.TileHeight;

                // Here we manipulate the variables an arbitrary number of times that could be necessary for high velocity objects
                // It may even be beneficial to create different levels of scenarios based on object velocity  First with one scan of the collision, another for 2 scans, and so on.
                // I'm doing this with the number of times we're running the Collision detection, not the amount of movement.
                bool Resolved = false;
                while (Resolved == false)
                {
                    // I'm going to set a boundary around the area in which we will check for tiles
                    int TileLeft = (int)TempBoundingBox.X1 / LayerTileWidth;
                    int TileTop = (int)TempBoundingBox.Y1 / LayerTileHeight;
                    int TileRight = (int)TempBoundingBox.X2 / LayerTileWidth;
                    int TileBottom = (int)TempBoundingBox.Y2 / LayerTileHeight;

                    // Next we check the boundaries and make sure we're not out of bounds
                    if (TileLeft < 0)
                    {
                        TileLeft = 0;
                    }

                    if (TileTop < 0)
                    {
                        TileTop = 0;
                    }

                    if (TileRight >= LayerTileMap.Width)
                    {
                        TileRight = LayerTileMap.Width - 1;
                    }

                    if (TileBottom >= LayerTileMap.Height)
                    {
                        TileBottom = LayerTileMap.Height - 1;
                    }

                    // Now we need to setup our array of tiles to check.
                    int TilesToCheckTotal = ((TileBottom - TileTop) + 1) + ((TileRight - TileLeft) + 1);

                    // We need to check to see if our static array is long enough first
                    if (Core.TilesToCheck.Length < TilesToCheckTotal)
                    {
                        // This is a shared buffer. It only ever grows, so every object reuses the
                        // largest array needed so far.
                        Core.TilesToCheck = new Point[TilesToCheckTotal];
                    }

                    // So far we just have a few special cases to deal with after this.  Now we need to find out what we need to check
                    int TileCheckIndex = 0;

                    if (CollisionStepMovement.X > 0)
                    {
                        // Need to test to the Right
                        for (int i = TileTop; i <= TileBottom; i++)
                        {
                            Core.TilesToCheck[TileCheckIndex++] = new Point(TileRight, i);
                        }

                    }
                    else if (CollisionStepMovement.X < 0)
                    {
                        // Need to test to the Left
                        for (int i = TileTop; i <= TileBottom; i++)
                        {
                            Core.TilesToCheck[TileCheckIndex++] = new Point(TileLeft, i);
                        }
                    }

                    if (CollisionStepMovement.Y > 0)
                    {
                        // Need to test down

                        for (int i = (CollisionStepMovement.X >= 0) ? (TileLeft) : TileLeft + 1; i <= ((CollisionStepMovement.X <= 0) ? (TileRight) : TileRight - 1); i++)
                        {
                            Core.TilesToCheck[TileCheckIndex++] = new Point(i, TileBottom);
                        }
                    }
                    else if (CollisionStepMovement.Y < 0)
                    {
                        // Need to test up
                        for (int i = (CollisionStepMovement.X >= 0) ? (TileLeft) : TileLeft + 1; i <= ((CollisionStepMovement.X <= 0) ? (TileRight) : TileRight - 1); i++)
                        {
                            Core.TilesToCheck[TileCheckIndex++] = new Point(i, TileTop);
                        }
                    }

                    // I'm going to wrap this value in a decent sanity check so we don't ever get in a loop accidentally
                    Resolved = true;
                    // The first solid hit stops the scan after moving Location. The outer loop
                    // then rebuilds the box and rescans until a full pass hits nothing.
                    for (int i = 0; i < TileCheckIndex && Resolved != false; i++)
                    {
                        int TileX = Core.TilesToCheck[i].X;
                        int TileY = Core.TilesToCheck[i].Y;

                        // This is a little shortcut
                        if (LayerTileMap.Map[TileX, TileY].TileID != cTileMap.BLANK_TILE)
                        {

                            // Check for some solidity!
                            eTileSolidity TileSolidity = LayerTileSet.TileList[LayerTileMap.Map[TileX, TileY].TileID].Solidity;

                            if (TileSolidity == eTileSolidity.Solid)
                            {
                                // First get the boundaries
                                float CollideValueX;
                                if (CollisionStepMovement.X > 0)
                                {
                                    // Moving to the Right
                                    CollideValueX = -(TempBoundingBox.X2 - (TileX * LayerTileWidth));
                                }
                                else
                                {
                                    // Moving to the left
                                    CollideValueX = ((TileX + 1) * LayerTileWidth) - TempBoundingBox.X1;
                                }

                                float CollideValueY;
                                if (CollisionStepMovement.Y > 0)
                                {
                                    // Moving down
                                    CollideValueY = -(TempBoundingBox.Y2 - (TileY * LayerTileHeight));
                                }
                                else
                                {
                                    // Moving up
                                    CollideValueY = ((TileY + 1) * LayerTileHeight) - TempBoundingBox.Y1;
                                }

                                // Now we determine which direction to compensate for.  Check to see if we don't want to use X compensation

                                float CompensateX = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(CollideValueX / CollisionStepMovement.X);
                                float CompensateY = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(CollideValueY / CollisionStepMovement.Y);

                                // Check to see if we don't want to use Y compensation
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        // We are moving down 
                                        if (TileY - 1 >= 0 && LayerTileMap.Map[TileX, TileY - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity OtherSideSolidity = LayerTileSet.TileList[LayerTileMap.Map[TileX, TileY - 1].TileID].Solidity;

                                            // If a tile exists on the side we are about to bump into, we'll adjust the compensation so it doesn't look as in place collision was detected.
                                            if (OtherSideSolidity == eTileSolidity.Solid)
                                            {
                                                CompensateY = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        // We are moving up  
                                        if (TileY + 1 < LayerTileMap.Height && LayerTileMap.Map[TileX, TileY + 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity OtherSideSolidity = LayerTileSet.TileList[LayerTileMap.Map[TileX, TileY + 1].TileID].Solidity;

                                            // If a tile exists on the side we are about to bump into, we'll adjust the compensation so it doesn't look as in place collision was detected.
                                            if (OtherSideSolidity == eTileSolidity.Solid)
                                            {
                                                CompensateY = float.MaxValue;
                                            }
                                        }
                                    }
                                }


                                // Now we go through the same thing to check if we don't want to use X compensation
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        // We are moving right 
                                        if (TileX - 1 >= 0 && LayerTileMap.Map[TileX - 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity OtherSideSolidity = LayerTileSet.TileList[LayerTileMap.Map[TileX - 1, TileY].TileID].Solidity;

                                            // If a tile exists on the side we are about to bump into, we'll adjust the compensation so it doesn't look as in place collision was detected.
                                            if (OtherSideSolidity == eTileSolidity.Solid)
                                            {
                                                CompensateX = float.MaxValue;
                                            }
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        // We are moving left  
                                        if (TileX + 1 < LayerTileMap.Width && LayerTileMap.Map[TileX + 1, TileY].TileID != cTileMap.BLANK_TILE)
                                        {
                                            eTileSolidity OtherSideSolidity = LayerTileSet.TileList[LayerTileMap.Map[TileX + 1, TileY].TileID].Solidity;

                                            // If a tile exists on the side we are about to bump into, we'll adjust the compensation so it doesn't look as in place collision was detected.
                                            if (OtherSideSolidity == eTileSolidity.Solid)
                                            {
                                                CompensateX = float.MaxValue;
                                            }
                                        }
                                    }
                                }

                                // Finally, actually adjust the values
                                if (CompensateX < CompensateY)
                                {
                                    // Offset horizontally
                                    Location.X += CollideValueX + ((CollisionStepMovement.X > 0) ? -(0.100001f) : (0.100001f));
                                }
                                else
                                {
                                    // Offset vertically
                                    Location.Y += CollideValueY + ((CollisionStepMovement.Y > 0) ? -(0.100001f) : (0.100001f));
                                }

                                // Quit out of this test, we collided!
                                Resolved = false;
                                break;
                            }
                            else if (TileSolidity == eTileSolidity.OneWayTop)
                            {
                                // Only an issue if we are trying to move down.  Also make sure we were above the test
                                if (CollisionStepMovement.Y > 0 && TileY == TileBottom && TempBoundingBox.Y2 - CollisionStepMovement.Y <= (TileY * LayerTileHeight))
                                {
                                    // Calculate our supposed X value when we reached the platforms Y                                   
                                    float LocationX = Location.X - ((CollisionStepMovement.X / CollisionStepMovement.Y) * (TempBoundingBox.Y2 - (TileY * LayerTileHeight)));
                                    // Now check to see if it's within our tiles x boundary
                                    if (LocationX + CollisionBox.X1 < (TileX + 1) * LayerTileWidth && LocationX + CollisionBox.X2 > TileX * LayerTileWidth)
                                    {
                                        // Set our Y value
                                        Location.Y = (TileY * LayerTileHeight) - CollisionBox.Y2 - (0.100001f);

                                        // Quit out of this test, we collided!
                                        Resolved = false;
                                        break;
                                    }
                                }
                            }


                        }
                    }
                    // Just in case we ended up running this test multiple times
                    TempBoundingBox.Set(ref CollisionBox, ref Location);
                }
            }

            #endregion


            #region Other GameObject Collisions

            if (ParentCollection.CollideWithObjectTypes != null)
            {
                for (int i = 0; i < ParentCollection.CollideWithObjectTypes.Count; i++)
                {
                    // Each listed collection tests this object against its own members on this
                    // layer.
                    Core.GameObjects.GameObjectCollections[ParentCollection.CollideWithObjectTypes[i]].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
            }

            #endregion
        }

        /// <summary>
        /// This should perform everything that doesn't involve collisions.  This is performed after collisions are calculated for every object.
        /// </summary>
        public void Internal_Update()
        {
            Update();
        }

        /// <summary>
        /// This should perform all user defined functions.  This is performed after collisions and the standard Update call.
        /// </summary>
        public void Internal_LateUpdate()
        {
            ;
        }

        /// <summary>
        /// This function will run when a collision step update is necessary for an object.  This will run things that don't require teleporting, such as raindrops.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;
            Update();
            // On the first update after Initialize, or after a teleport, the old position is
            // reset. The jump is then not swept through the tile map.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // The frame's movement is split into equal collision steps. For example, moving (12,
            // -6) over 3 steps gives (4, -2) per step.
            CollisionStepMovement = (Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero;
        }

        /// <summary>
        /// This function will draw the object onto the screen.
        /// </summary>
        public void Internal_Draw()
        {
            // Drawing uses this as the origin, so the sprites draw relative to Location.
            Display.LocalLocation = Location;
            Draw();
        }

        /// <summary>
        /// This function is called whenever the object on the layer is intersecting with another object.
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="GameObject"></param>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide(ref GameObject, ObjectIndex);
        }

        #endregion
    }
}
