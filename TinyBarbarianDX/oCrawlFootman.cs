/*
 * An enemy footman that walks, fires a blowgun shot, gets flung, dies and fades out, driven by the
 * engine through the IGameObject members at the bottom. Internal_Initialize sets the layer, then
 * spawns two companion objects, an oEnemyImpact and an oAttack, whose indexes are kept in myImpact
 * and myAttack. Each Update moves the footman with its own speeds and copies its location into
 * both companions, and flags them for removal when it goes itself. Internal_UpdateWithCollisions
 * splits each frame's move into equal steps for the tile sweep in Internal_CheckForCollisions.
 * Object contacts come back through Collide, which sets hp, hit and the knockback speeds that the
 * next Update acts on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
	public struct oCrawlFootman : IGameObject<oCrawlFootman>
    {
        /// <summary>
        /// Created in Initialize, so any sprite call before Internal_Initialize has run would use a
        /// null reference.
        /// </summary>
        Quail2D.cSprite sprite;
        int scale;
        public int hp;
        bool playerDead;
        int points;
        bool handled;
        float time;
        /// <summary>
        /// attackNum of the last sword swing that landed; starts at -1 so a swing counts once even
        /// across many overlapping frames.
        /// </summary>
        int hitNum;
        /// <summary>
        /// attackNum of the last enemy impact that landed; starts at -1 and serves the same
        /// one-hit-per-attack purpose as hitNum.
        /// </summary>
        int impactNum;
        /// <summary>
        /// True while the footman is being knocked around; it selects the bounce branch in Update
        /// and blocks the contact damage in Collide.
        /// </summary>
        public bool hit;
        /// <summary>
        /// Fade value fed into the tint; starts at 3.0 and drops only while dying.
        /// </summary>
        float alpha;
        /// <summary>
        /// Knockback handed to whatever the footman touches; negative Y pushes upward, because
        /// gravity adds to positive Y.
        /// </summary>
        Vector2 power;
        public bool alert;
        float walkSpeed;
        public int facing;
        float pauseTime;
        float turnTime;
        float maxFall;
        float resistX;
        float resistY;
        bool dead;
        public float vspeed;
        float hspeed;
        float gravity;
        /// <summary>
        /// Index of this footman's own oEnemyImpact in enemyImpactCollection, returned by
        /// AddGameObject in Initialize.
        /// </summary>
        int myImpact;
        /// <summary>
        /// Index of this footman's own oAttack in attackCollection, returned by AddGameObject in
        /// Initialize.
        /// </summary>
        int myAttack;
        /// <summary>
        /// Short wait after a sword hit; counted down in Update, and Collide ignores swords until
        /// it reaches 0.
        /// </summary>
        float hitTime;
        /// <summary>
        /// True from the start of the shooting animation until it finishes; it suppresses the idle
        /// animation.
        /// </summary>
        bool blowgun;
        /// <summary>
        /// Counts down only while the footman stands facing the player; at 0 or below a new shot
        /// cycle starts, then it is reset to 2.
        /// </summary>
        float attackTimer;
        /// <summary>
        /// Armed when a shot cycle starts, cleared when the shot spawns, so one cycle gives one
        /// shot.
        /// </summary>
        bool needShot;
        Quail2D.cGameObjectCollection<oCrawlFootman> ParentCollection;
        public Quail2D.cLayer Layer;
        int PrevObjectIndex;
        /// <summary>
        /// Location at the start of the frame; the collision sweep replays movement from here.
        /// </summary>
        Vector2 OldLocation;
        /// <summary>
        /// One slice of this frame's movement; the sweep applies it NumberOfCollisionSteps times.
        /// </summary>
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public Quail2D.BoundingBox2D BoundingBox;
        public Quail2D.BoundingBox2D CollisionBox;

        /// <summary>
        /// Needs Layer already set, because the companion objects are added to it;
        /// Internal_Initialize assigns Layer before calling this. Every speed and box is multiplied
        /// by scale, so with scale 2 the gravity is 1000, the fall cap 800 and the walk speed 80.
        /// </summary>
        void Initialize()
        {
            // setup opening sprite
            sprite = new cSprite();
            this.sprite.Init(Game1.instance.footmanWide, 0, 0, 18);
            alpha = 3.0f;
            scale = Game1.instance.scale;
            hitNum = -1;
            impactNum = -1;
            points = 25;
            hp = 1;
            power.Y = -60 * scale;
            power.X = 40 * scale;
            resistX = -10f * scale;
            resistY = -30f * scale;
            gravity = 500 * scale;
            maxFall = (400 * scale);
            walkSpeed = 40 * scale;
            // 16*scale wide and 6*scale tall with Y2 = 0, so Location sits on the bottom edge of
            // the box, and the ground checks in Update probe one pixel below Location.Y.
            this.CollisionBox = new BoundingBox2D(-8 * scale, -6 * scale, 8 * scale, 0 * scale);
            oEnemyImpact impact = new oEnemyImpact { Location = new Vector2(this.Location.X, this.Location.Y) };
            // The returned index is the only handle to the companion; every later access goes
            // through enemyImpactCollection.GameObjectsList[myImpact].
            myImpact = Core.GameObjects.AddGameObject<oEnemyImpact>(ref impact, this.Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = this.CollisionBox;
            // Vector2 is a value type, so the impact keeps these starting numbers, and later
            // changes to power.X in Update don't reach it.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;
            oAttack attack = new oAttack { Location = new Vector2(this.Location.X, this.Location.Y), hurtful = true };
            myAttack = Core.GameObjects.AddGameObject<oAttack>(ref attack, this.Layer);
            // The attack box is 24*scale wide, 4*scale wider on each side than the footman's own
            // box.
            Game1.instance.attackCollection.GameObjectsList[myAttack].CollisionBox = new BoundingBox2D(-12 * scale, -6 * scale, 12 * scale, 0 * scale);
            Game1.instance.attackCollection.GameObjectsList[myAttack].power = new Vector2(60 * scale, -60 * scale);
            Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;
        }

        /// <summary>
        /// Runs once per frame and picks exactly one of three branches (knocked back, dying,
        /// normal). The shared code after them then clamps the fall, moves by hspeed and vspeed
        /// times the frame time, picks the move or idle animation, and syncs the companions.
        /// </summary>
        void Update()
        {
            time = Core.TimeElapsed;
            handled = false;

            if (hitTime > 0)
                hitTime -= time;

            // The player is always read from index 0 of tinyBCollection.
            if (Game1.instance.tinyBCollection.GameObjectsList[0].dead)
                playerDead = true;

            // Leaving past the left edge, the right edge or below the bottom of the map (width or
            // height times 16*scale) removes the footman. With width 100 and scale 2, anything
            // past X 3200 goes. There is no check for going above the map.
            if (this.Location.X < 0 || this.Location.X > this.Layer.TileMap.Width * 16 * scale || this.Location.Y > this.Layer.TileMap.Height * 16 * scale)
                this.Destroy = true;

            if (hit)
            {
                // Landing test: a solid tile row one pixel under the box while not rising. A fast
                // fall bounces back at half speed; for example, with scale 1 a vspeed of 200 (over
                // 130) becomes -100, while 120 stops dead and clears hit.
                if (Layer.IsTileRowSolid((Location.Y + this.CollisionBox.Y2 + 1), (Location.X + this.CollisionBox.X1), (Location.X + this.CollisionBox.X2), (vspeed > 0)) && vspeed >= 0)
                {
                    if (vspeed > (130 * scale))
                        vspeed = -vspeed * 0.50f;
                    else
                    {
                        vspeed = 0;
                        hit = false;
                    }
                    // Horizontal speed halves on each landing until it is within ±40*scale. Then
                    // it is zeroed, which also clears hit; with scale 1, 100 becomes 50 on one
                    // landing and 0 on the next.
                    if (hspeed > (40 * scale) || hspeed < -(40 * scale))
                        hspeed *= 0.50f;
                    else
                    {
                        hspeed = 0;
                        hit = false;
                    }
                    
                }
                else
                    vspeed += gravity * time;

                // While flung fast, the contact knockback grows with the footman's own speed, but
                // it never drops under the base 40*scale.
                if (hspeed > (40 * scale))
                    power.X = hspeed;
                else
                    power.X = 40 * scale;

                // Hitting a ceiling while rising mirrors vspeed into a fall.
                if (Layer.IsTileRowSolid((Location.Y + this.CollisionBox.Y1 - 1), (Location.X + this.CollisionBox.X1), (Location.X + this.CollisionBox.X2), (vspeed > 0)) && vspeed < 0)
                    vspeed = -vspeed;

                // Wall check one pixel beyond the side the footman moves toward. A fast slide
                // rebounds at half speed, and that rebound speed is also taken from vspeed, so the
                // footman pops upward.
                if (Layer.IsTileColumnSolid((this.Location.X + this.CollisionBox.X2 + 1), (this.Location.Y + this.CollisionBox.Y1), (this.Location.Y + this.CollisionBox.Y2)) && hspeed > 0
                    || Layer.IsTileColumnSolid((this.Location.X + this.CollisionBox.X1 - 1), (this.Location.Y + this.CollisionBox.Y1), (this.Location.Y + this.CollisionBox.Y2)) && hspeed < 0)
                {
                    if (Math.Abs(hspeed) >= 40)
                    {
                        hspeed = -hspeed * 0.5f;
                        vspeed -= Math.Abs(hspeed);
                    }
                    else
                        hspeed = 0;
                }

                // The own impact hurts other enemies only while the footman flies faster than
                // 100*scale sideways; it is cleared first so that slowing down turns it off in the
                // same frame.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                if (Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    
                    // When the sideways motion is stronger than the vertical motion, facing is set
                    // opposite to the direction of travel.
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(14);
                        if (hspeed < 0)
                            facing = 1;
                        else
                            facing = -1;
                    }
                }
                else
                {
                    sprite.RunAnimation(13);
                }

                // Once the bounces have died out, the footman stops falling, turns toward the
                // player and drops its harmful impact.
                if (!hit)
                {
                    vspeed = 0;
                    pauseTime = 0;
                    facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < this.Location.X ? -1 : 1;
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else if (hp <= 0)
            {
                dead = true;
                // Sequence 20 is started only when it isn't already running, so it isn't restarted
                // every frame.
                if (sprite.AnimationSequence != 20)
                    sprite.RunAnimation(20);
                hspeed = 0;
                // From 3.0 at 0.1 per unit of elapsed time, removal comes after 30 time units. XNA
                // clamps float color parts to 0..1, so the sprite stays fully opaque until alpha
                // falls under 1.
                alpha -= 0.1f * time;
                if (alpha <= 0) 
                    Destroy = true;
            }
            else
            {
                if (turnTime > 0) turnTime -= time;
                Vector2 playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
                hspeed = 0;
                // The footman acts only when the player is on the side it faces and within
                // 64*scale vertically; otherwise hspeed stays 0.
                if ((facing == 1 && playerLoc.X > Location.X) || (facing == -1 && playerLoc.X < Location.X))
                {
                    if (Math.Abs(playerLoc.Y - Location.Y) < 64 * scale)
                    {
                        // Probes a tile column 2*scale beyond the front edge of the box, from its
                        // top to 3 pixels above its bottom. The footman walks only while that
                        // column is solid; otherwise it stands and runs the shot cycle.
                        if (Layer.IsTileColumnSolid((this.Location.X + ((facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + (2 * scale * facing))), (this.Location.Y + this.CollisionBox.Y1), (this.Location.Y + this.CollisionBox.Y2 - 3)))
                            hspeed = walkSpeed * facing;
                        else
                        {
                            hspeed = 0;
                            attackTimer -= time;
                            if (attackTimer <= 0 && !blowgun)
                            {
                                blowgun = true;
                                sprite.RunAnimation(19);
                                needShot = true;
                            }
                            if (blowgun)
                            {

                                // The shot spawns on frame 1 of the shooting animation, once per
                                // cycle because needShot is cleared. It starts 18*scale ahead of
                                // Location and 4*scale above it, and moves in the facing
                                // direction.
                                if (sprite.AnimationFrame == 1 && needShot)
                                {
                                    oShot newShot = new oShot
                                    {
                                        Location = new Vector2(Location.X + (18 * scale * facing), Location.Y - 4 * scale),
                                        hspeed = 250 * scale,
                                        facing = facing,
                                        sheet = Game1.instance.objects16x16,
                                        spriteSeq = 57,
                                        resistX = 50 * scale,
                                        resistY = -100 * scale,
                                        canDeflect = true,
                                        power = new Vector2(40 * scale, -50 * scale),
                                        CollisionBox = new BoundingBox2D(-3 * scale, -2 * scale, 3 * scale, 2 * scale)
                                    };
                                    Core.GameObjects.AddGameObject<oShot>(ref newShot, this.Layer);
                                    needShot = false;
                                    Game1.SFX.Play(Game1.SFX.blowGun);
                                }
                                // The cycle ends when the animation stops, and the next shot waits
                                // until attackTimer runs down from 2 again.
                                if (!sprite.IsAnimating())
                                {
                                    blowgun = false;
                                    attackTimer = 2f;
                                }
                            }
                        }
                    }
                }
                if (playerDead)
                    hspeed = 0;
            }

            // The sprite is flipped when facing is 1, and drawn unflipped for every other value.
            if (facing == 1)
                this.sprite.HorzFlip = true;
            else
                this.sprite.HorzFlip = false;

            if (vspeed > maxFall) vspeed = maxFall;

            // Runs after all branches, so knockback, walking and falling all move through the same
            // two lines.
            this.Location.X += hspeed * time;
            this.Location.Y += vspeed * time;

            // This comes after the branch animations: any nonzero hspeed ends the frame on
            // sequence 17, and a still footman that is neither shooting nor dead ends on 18.
            if (hspeed != 0)
                sprite.RunAnimation(17);
            else if (!blowgun && !dead)
                sprite.RunAnimation(18);

            if (Destroy)
            {
                // The companions are owned by this footman and removed together with it.
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
                Game1.instance.attackCollection.GameObjectsList[myAttack].Destroy = true;
            }

            // Keeps the companions on the footman every frame, including the frame it is
            // destroyed.
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = this.Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = this.Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].target = this.Location;

            // The float alpha goes into the tint, which is how the fading in the dying branch
            // shows up.
            sprite.TintColor = new Color(1, 1, 1, alpha);
            sprite.Update();
            // The sprite writes the current visible box into BoundingBox, and
            // Internal_GetBoundingBox returns it.
            sprite.SetBoundingBox(ref this.BoundingBox);
        }


        private void Draw()
        {
            // Draws at Display.LocalLocation, which Internal_Draw sets to Location first.
            sprite.Draw();
            BoundingBox2D drawBox = this.CollisionBox + Display.LocalLocation.Value;
        }

        /// <summary>
        /// Dispatches on the runtime type of the other object and reads that object's state from
        /// its Game1 collection through ObjectIndex, not from the GameObject copy.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, Quail2D.IGameObject<U>
        {
            if (handled) return;
            if (GameObject.GetType() == typeof(oSwordBox))
            {
                // A sword counts only if it is hurtful, is a swing this footman hasn't taken yet,
                // the footman isn't dead, and hitTime has run out.
                if (Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead && hitTime <= 0)
                {
                    hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);
                    oHitStar star = new oHitStar { Location = starLoc };
                    Core.GameObjects.AddGameObject<oHitStar>(ref star, this.Layer);
                    // Being struck turns off the footman's own attack box.
                    Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = false;
                    hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                    Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                    hitTime = 0.1f;
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    // The reward is paid once: points is set to 0 after the first killing blow, so
                    // later hits on a 0-hp footman add nothing.
                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        Game1.instance.bossPoints += points;
                        pScoreItem newPScoreItem = new pScoreItem { points = points, Location = starLoc };
                        Core.GameObjects.AddGameObject<pScoreItem>(ref newPScoreItem, this.Layer);
                        points = 0;
                    }
                }
            }
            else if (GameObject.GetType() == typeof(oTinyB))
            {
                // Contact hurts the player only while the footman is alive and not tumbling, and
                // only if the player is not invincible, not already hit and not dead.
                if (!hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                    Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(this.power, this.Location);
            }
            else if (GameObject.GetType() == typeof(oCat))
            {
                // Cat and bee riders are hurt only when their ride flag is set.
                if (!hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                    Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(this.power, this.Location);
            }
            else if (GameObject.GetType() == typeof(oBee))
            {
                if (!hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                    Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(this.power, this.Location);
            }
            else if (GameObject.GetType() == typeof(oEnemyImpact))
            {
                // Reacts to another enemy's impact (its id is not myImpact) that is hurtful and
                // hasn't struck before. It is ignored while this footman's own impact is hurtful,
                // so a flying footman isn't knocked again by others.
                if (Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead)
                {
                    // Pushes away from the source. With scale 1 and the source on the left, hspeed
                    // = 40 + (-10) = 30, and vspeed = -60 + (-30) = -90, which is upward. resistX
                    // and resistY reduce the sideways push and add lift.
                    hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) + (resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1));
                    vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                    impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                    Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);
                    oHitStar star = new oHitStar { Location = starLoc };
                    Core.GameObjects.AddGameObject<oHitStar>(ref star, this.Layer);
                    // An sDamage of 0 still costs 1 hp.
                    hp -= Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage == 0 ? 1 : Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage;
                    // Sets the flag that moves the next Update into the bounce branch.
                    hit = true;
                    Game1.SFX.Play(Game1.SFX.enemyHit);
                    if (points > 0 && hp <= 0)
                    {
                        Game1.instance.currentScore += points;
                        Game1.instance.pointsToAddToScore += points;
                        pScoreItem newPScoreItem = new pScoreItem { points = points, Location = starLoc };
                        Core.GameObjects.AddGameObject<pScoreItem>(ref newPScoreItem, this.Layer);
                        points = 0;
                    }
                }
            }
        }



        #region IGameObject<oCrawlFootman> members

        public int Internal_GetPrevObjectIndex()
        {
            return this.PrevObjectIndex;
        }

        public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
        {
            this.PrevObjectIndex = PrevObjectIndex;
        }

        public bool Internal_GetDestroy()
        {
            return this.Destroy;
        }

        public bool Internal_GetTeleport()
        {
            return this.Teleport;
        }

        public void Internal_GetLocation(out Microsoft.Xna.Framework.Vector2 Location)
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

        public cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        }

        /// <summary>
        /// Must run before anything else. Layer is set before Initialize spawns the companions.
        /// Teleport makes the first collision update discard the spawn move, so no sweep runs from
        /// an old position.
        /// </summary>
        public void Internal_Initialize(Quail2D.cGameObjectCollection<oCrawlFootman> ParentCollection, Quail2D.cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;
            this.Teleport = true;
            this.Initialize();
            this.OldLocation = this.Location;
        }

        public void Internal_Kill()
        {
        }

        public void Internal_PrepareForCollision()
        {
            // Rewinds to the start of the frame so the stepped sweep can replay the move.
            this.Location = this.OldLocation;
        }

        /// <summary>
        /// One slice of the frame's move; NumberOfCollisionSteps slices after the rewind add up to
        /// Location - OldLocation.
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            this.Location += this.CollisionStepMovement;
        }

        /// <summary>
        /// Pushes the box out of solid tiles along this step's direction, then hands the footman by
        /// ref to each listed object type's collection on this layer for object collisions.
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D TempCollisionBox = new BoundingBox2D(ref this.CollisionBox, ref this.Location);
            // Tile resolution runs only when the collection collides with the tile map, the layer
            // has one, and the footman moved this frame.
            if (ParentCollection.CollideWithTileMap && this.Layer.TileMap != null && Location != OldLocation)
            {
                cTileMap TileMap = this.Layer.TileMap;
                cTileSet TileSet = TileMap.TileSet;
                int TileWidth = TileSet.TileWidth;
                int TileHeight = TileSet.TileHeight;
                bool TileCollisionGood = false;
                // Repeats until a pass finds no overlap. Each solid hit moves Location, rebuilds
                // the box and rescans, so several tiles are resolved one at a time.
                while (!TileCollisionGood)
                {
                    // Tile cells spanned by the box, clamped to the map edges so that indexing Map
                    // stays in range.
                    int Min_X = (int)TempCollisionBox.X1 / TileWidth;
                    int Min_Y = (int)TempCollisionBox.Y1 / TileHeight;
                    int Max_X = (int)TempCollisionBox.X2 / TileWidth;
                    int Max_Y = (int)TempCollisionBox.Y2 / TileHeight;
                    if (Min_X < 0) Min_X = 0;
                    if (Min_Y < 0) Min_Y = 0;
                    if (Max_X >= TileMap.Width) Max_X = TileMap.Width - 1;
                    if (Max_Y >= TileMap.Height) Max_Y = TileMap.Height - 1;
                    // Upper bound on one leading column plus one leading row; the shared buffer is
                    // only grown, never shrunk.
                    int TilesToCheckCount = (Max_Y - Min_Y + 1) + (Max_X - Min_X + 1);
                    if (Core.TilesToCheck.Length < TilesToCheckCount) Core.TilesToCheck = new Point[TilesToCheckCount];
                    int Count = 0;
                    // Only the leading edges are scanned: the column on the side the step moves
                    // toward, then the row on the side it moves toward.
                    if (CollisionStepMovement.X > 0)
                        for (int y = Min_Y; y <= Max_Y; y++) Core.TilesToCheck[Count++] = new Point(Max_X, y);
                    else if (CollisionStepMovement.X < 0)
                        for (int y = Min_Y; y <= Max_Y; y++) Core.TilesToCheck[Count++] = new Point(Min_X, y);
                    // When a column was already added, the row skips the corner tile it shares.
                    // Moving right and down over X 3..5 and Y 2..4 gives column x=5 with y 2..4,
                    // then row y=4 with x 3..4, 5 tiles in all.
                    if (CollisionStepMovement.Y > 0)
                        for (int x = CollisionStepMovement.X >= 0 ? Min_X : Min_X + 1; x <= (CollisionStepMovement.X <= 0 ? Max_X : Max_X - 1); x++) Core.TilesToCheck[Count++] = new Point(x, Max_Y);
                    else if (CollisionStepMovement.Y < 0)
                        for (int x = CollisionStepMovement.X >= 0 ? Min_X : Min_X + 1; x <= (CollisionStepMovement.X <= 0 ? Max_X : Max_X - 1); x++) Core.TilesToCheck[Count++] = new Point(x, Min_Y);
                    TileCollisionGood = true;
                    for (int i = 0; i < Count && TileCollisionGood != false; i++)
                    {
                        int x, y;
                        x = Core.TilesToCheck[i].X;
                        y = Core.TilesToCheck[i].Y;
                        ushort Index = TileMap.Map[x, y].TileID;
                        // Cells with TileID UInt16.MaxValue are skipped and never block.
                        if (Index != UInt16.MaxValue)
                        {
                            eTileSolidity Solidity = TileSet.TileList[Index].Solidity;
                            if (Solidity == eTileSolidity.Solid)
                            {
                                // DeltaX and DeltaY are the pushes that put the box's leading edge
                                // flush against the tile face on each axis.
                                float DeltaX;
                                if (CollisionStepMovement.X > 0)
                                    DeltaX = -(TempCollisionBox.X2 - (x * TileWidth));
                                else
                                    DeltaX = ((x + 1) * TileWidth) - TempCollisionBox.X1;
                                float DeltaY;
                                if (CollisionStepMovement.Y > 0)
                                    DeltaY = -(TempCollisionBox.Y2 - (y * TileHeight));
                                else
                                    DeltaY = ((y + 1) * TileHeight) - TempCollisionBox.Y1;
                                // Penetration on each axis, measured in step slices; the axis with
                                // the smaller value is the one entered most recently. A zero step
                                // on an axis rules that axis out.
                                float XScale = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(DeltaX / CollisionStepMovement.X);
                                float YScale = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(DeltaY / CollisionStepMovement.Y);
                                // If the neighbouring tile on the side the push would go is also
                                // solid, pushing that way lands in another wall, so that axis is
                                // ruled out. This keeps flat floors and walls made of many tiles
                                // from catching corners.
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (y - 1 >= 0 && TileMap.Map[x, y - 1].TileID != UInt16.MaxValue)
                                        {
                                            eTileSolidity NewSolidity = TileSet.TileList[TileMap.Map[x, y - 1].TileID].Solidity;
                                            if (NewSolidity == eTileSolidity.Solid)
                                                YScale = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (y + 1 < TileMap.Height && TileMap.Map[x, y + 1].TileID != UInt16.MaxValue)
                                        {
                                            eTileSolidity NewSolidity = TileSet.TileList[TileMap.Map[x, y + 1].TileID].Solidity;
                                            if (NewSolidity == eTileSolidity.Solid)
                                                YScale = float.MaxValue;
                                        }
                                    }
                                }
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (x - 1 >= 0 && TileMap.Map[x - 1, y].TileID != UInt16.MaxValue)
                                        {
                                            eTileSolidity NewSolidity = TileSet.TileList[TileMap.Map[x - 1, y].TileID].Solidity;
                                            if (NewSolidity == eTileSolidity.Solid)
                                                XScale = float.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (x + 1 < TileMap.Width && TileMap.Map[x + 1, y].TileID != UInt16.MaxValue)
                                        {
                                            eTileSolidity NewSolidity = TileSet.TileList[TileMap.Map[x + 1, y].TileID].Solidity;
                                            if (NewSolidity == eTileSolidity.Solid)
                                                XScale = float.MaxValue;
                                        }
                                    }
                                }
                                // Pushes out on the chosen axis plus CollisionResponseBias, which
                                // leaves the box just clear of the tile face. The loop then breaks
                                // and starts over with the new box.
                                if (XScale < YScale)
                                    Location.X += DeltaX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                else
                                    Location.Y += DeltaY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                TileCollisionGood = false;
                                break;
                            }
                            else if (Solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && y == Max_Y)
                            {
                                // Applies only if the box bottom was at or above the tile top
                                // before this step, so the footman can rise through from below.
                                if (TempCollisionBox.Y2 - CollisionStepMovement.Y <= (y * TileHeight))
                                {
                                    // Backs Location.X along the step to where the bottom edge
                                    // crossed the tile top, and tests horizontal overlap there
                                    // rather than at the end of the step.
                                    float TestX = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (TempCollisionBox.Y2 - (y * TileHeight));
                                    if (TestX + CollisionBox.X1 < (x + 1) * TileWidth && TestX + CollisionBox.X2 > x * TileWidth)
                                    {
                                        // Sets the footman on the tile top with the bias gap.
                                        // There is no break, so the rest of the tiles are still
                                        // scanned before the next pass.
                                        Location.Y = (y * TileHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        TileCollisionGood = false;
                                    }
                                }
                            }
                        }
                    }
                    // Rebuilds the box from the possibly moved Location for the next pass.
                    TempCollisionBox.Set(ref this.CollisionBox, ref this.Location);
                }
            }
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type OType in ParentCollection.CollideWithObjectTypes)
                {
                    // Passed by ref so that changes made in Collide, such as hp and speeds, land
                    // on this footman and not on a copy.
                    Core.GameObjects.GameObjectCollections[OType].CollisionCheckOnLayer<oCrawlFootman>(ref this, ObjectIndex, LayerIndex);
                }
            }
        }

        public void Internal_Update()
        {
            this.Update();
        }

        public void Internal_LateUpdate()
        {
        }

        /// <summary>
        /// Order matters: OldLocation is saved, Update moves the footman, then the move is split
        /// into slices. With a move of (6, -3) and 3 steps, each slice is (2, -1).
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            this.OldLocation = this.Location;
            this.Update();
            // Right after a spawn, the move so far is treated as already done, which makes the
            // slices zero.
            if (this.Teleport == true)
            {
                this.Teleport = false;
                this.OldLocation = this.Location;
            }
            this.CollisionStepMovement = (this.Location != this.OldLocation) ? (this.Location - this.OldLocation) / Core.NumberOfCollisionSteps : Microsoft.Xna.Framework.Vector2.Zero;
        }

        public void Internal_Draw()
        {
            // Sets the draw origin that Draw and the sprite use.
            Display.LocalLocation = this.Location;
            this.Draw();
        }

        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
            where U : struct, Quail2D.IGameObject<U>
        {
            this.Collide<U>(ref GameObject, ObjectIndex);
        }

        #endregion
    }
}
