using Microsoft.Xna.Framework;
using System.Linq;
using System;
using Quail2D;

namespace TinyBarbarianDX
{
    public struct oApe : IGameObject<oApe>
    {
        #region Standard GameObject Variables and Methods (DO NOT EDIT ...unless you want to ;D)

        private cSprite sprite;
        private int scale;
        public int hp;
        private bool playerDead;
        private bool handled;
        private float time;
        private int hitNum;
        private int impactNum;
        public bool hit;
        private float alpha;
        private Vector2 power;
        private int points;
        public bool alert;
        private float walkSpeed;
        private float jumpSpeed;
        public int facing;
        private float jumpPower;
        private float pauseTime;
        private float turnTime;
        private float maxFall;
        private bool jumpPause;
        private float resistX;
        private float resistY;
        private bool jump;
        private bool dead;
        public bool spawnGob;
        public float vspeed;
        private float hspeed;
        private float gravity;
        private float attackX;
        private int myImpact;
        private int myAttack;
        private float hitTime;
        private bool onGround;
        private bool bigJump;
        private bool needRock;
        private float bigJumpTime;
        private bool needShot;
        private bool impact;
        private bool active;
        private bool dropThrough;
        private float teleTime;
        private float climbUpSpeed;
        private float climbDownSpeed;
        private bool onChainV;
        private bool climbV;
        private float vChainOffset;
        private int myChain;
        private float chainVJumpTimer;
        private float climbTime;
        public bool spawn;

        /// <summary>
        /// The object's parent cGameObjectCollection ( Internal Use Only! )
        /// </summary>
        private cGameObjectCollection<oApe> ParentCollection;
        public cLayer Layer;

        private void Initialize()
        {
            sprite = new cSprite();
            sprite.Init(Game1.instance.ape, 0, 0);
            alpha = 3;
            scale = Game1.instance.scale;
            hitNum = -1;
            impactNum = -1;
            hp = 6;
            points = 100;
            if (spawn)
            {
                points = 0;
            }


            power.Y = -70 * scale;
            power.X = 50 * scale;
            resistX = -10 * scale;
            resistY = -30 * scale;
            gravity = 500 * scale;
            maxFall = 400 * scale;
            walkSpeed = 60 * scale;
            jumpPower = 180 * scale;
            jumpSpeed = 60 * scale;

            climbUpSpeed = 45 * scale;
            climbDownSpeed = 55 * scale;


            CollisionBox = new BoundingBox2D(-4.5f * scale, -14 * scale, 4.5f * scale, 0);

            oEnemyImpact i = new oEnemyImpact();
            i.Location = new Vector2(Location.X, Location.Y);
            myImpact = Core.GameObjects.AddGameObject(ref i, Layer);
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].CollisionBox = CollisionBox;
            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].power = power;

            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].id = myImpact;

            oAttack o = new oAttack();
            o.Location = new Vector2(Location.X, Location.Y);
            myAttack = Core.GameObjects.AddGameObject(ref o, Layer);
            Game1.instance.attackCollection.GameObjectsList[myAttack].power = new Vector2(60 * scale, -60 * scale);

            Game1.instance.attackCollection.GameObjectsList[myAttack].id = myAttack;

        }


        private void Update()
        {
            time = Core.TimeElapsed;
            float range = 16 * scale;
            Vector2 tbLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
            float tbDistX = Math.Abs(tbLoc.X - Location.X);
            float tbDistY = Math.Abs(tbLoc.Y - Location.Y);
            handled = false;
            if (hitTime > 0)
            {
                hitTime -= time;
            }

            Game1.instance.attackCollection.GameObjectsList[myAttack].hurtful = false;

            if(Game1.instance.tinyBCollection.GameObjectsList[0].dead)
            {
                playerDead = true;
            }

            if (Location.X < 0 || Location.X > Layer.TileMap.Width * 16 * scale || Location.Y > Layer.TileMap.Height * 16 * scale) 
            {
                Destroy = true;
            }
            if (Location.Y <= 8 * scale)
            {
                Location.Y = 8 * scale;
                vspeed = 0;
            }


            if (tbDistX < 10 * range && tbDistY < 5 * range && !active)
            {
                active = true;
                if (tbLoc.Y <= Location.Y + range / 2)
                {
                    needRock = true;
                    facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);

                }


            }

            if (dropThrough)
            {
                if (sprite.AnimationSequence == 7 ? !sprite.IsAnimating() : true)
                {
                    Teleport = true;
                    teleTime -= time;
                }
                
                //integration in new version (drop thru is funky for teleported gobs)
                if (teleTime <= 0 && !Layer.IsTileRowSolid(Location.Y, Location.X + CollisionBox.X1 - scale, Location.X + CollisionBox.X2 + scale, true) && 
                    !Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1, Location.X + CollisionBox.X1 - scale, Location.X + CollisionBox.X2 + scale, true) && 
                    !Layer.IsTileRowSolid(Location.Y - CollisionBox.Y1 / 2, Location.X + CollisionBox.X1 - scale, Location.X + CollisionBox.X2 + scale, true))
                {
                    Teleport = false;
                    dropThrough = false;
                }
            }

           
            if (hit)
            {

                bigJump = false;
                needRock = false;
                bigJumpTime = 0;
                jump = false;
                impact = false;

                    
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, (vspeed > 0)) && vspeed >= 0 && !dropThrough) //if on ground
                {
                    if (vspeed > 130 * scale)
                    {
                        vspeed = -vspeed * 0.5f;
                    }
                    else
                    {
                        vspeed = 0;
                        hit = false;
                    }

                    if (hspeed > 40 * scale || hspeed < -40 * scale)
                    {
                        hspeed = hspeed * 0.5f;
                    }
                    else
                    {
                        hspeed = 0;
                        hit = false;

                    }

                }
                else
                {
                    vspeed += (gravity * time); //fall if not on ground
                    
                }
                if (hspeed > 40 * scale)
                {
                    power.X = hspeed;
                }
                else
                {
                    power.X = 40 * scale;
                }
                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, (vspeed > 0)) && vspeed < 0 && !dropThrough) //if hit ceiling
                {
                    vspeed = -vspeed;
                }

                if (!dropThrough)
                {
                    if (Layer.IsTileColumnSolid(Location.X + CollisionBox.X2 + 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed > 0 ||
                        Layer.IsTileColumnSolid(Location.X + CollisionBox.X1 - 1, Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2) && hspeed < 0)
                    {
                        if (Math.Abs(hspeed) >= 40)
                        {
                            hspeed = -hspeed * 0.5f;
                            vspeed -= Math.Abs(hspeed);

                        }
                        else
                        {
                            hspeed = 0;
                        }
                        
                    } 
                }


                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false; //turn off deadly shit until ready


                if(Math.Abs(hspeed) > 100 * scale)
                {
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = true;
                    if (Math.Abs(vspeed) < Math.Abs(hspeed))
                    {
                        sprite.RunAnimation(11);
                        if(hspeed < 0)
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
                    sprite.RunAnimation(10);//alert anim
                }
                if (!hit)
                {
                    vspeed = 0;
                    pauseTime = 0;
                    facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                    Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful = false;
                }
            }
            else if (hp <= 0)
            {

                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, (vspeed >= 0)) && vspeed >= 0 && !dropThrough) //if on ground
                {
                    vspeed = 0;
                }
                else
                {
                    vspeed += (gravity * time); //fall if not on ground
                }


                dead = true;
                if (sprite.AnimationSequence != 12)
                {
                    sprite.RunAnimation(12);
                }
                hspeed = 0;
                alpha -= 0.1f * time;
                if (alpha <= 0)
                {
                    Destroy = true;
                }
            }
            else if (spawnGob)
            {
                if (!jump)
                {
                    vspeed -= 18f * 32.5f;
                    hspeed = 120 * facing*2;
                    jump = true;
                }
                if(!Helper.IsOffScreen(Layer, ref Location, ref BoundingBox, 50))
                {
                    spawnGob = false;
                }

            }
            else
            {
                turnTime -= time;

                if (!needRock && !bigJump && active && !climbV)
                {
                    bigJumpTime += time;
                }
                if (!needRock)
                {
                    if ((bigJumpTime > 1.5f && tbDistX <= 8 * range) || bigJumpTime > 3.5f)
                    {
                        if(!bigJump && active && !climbV)
                        {
                            bigJump = true;
                            sprite.RunAnimation(5);
                            impact = true;

                        }
                        
                    }
                }

                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, (vspeed >= 0)) && vspeed >= 0 && !dropThrough) //if on ground
                {
                    vspeed = 0;
                    onGround = true;

                    if(bigJump && jump)
                    {
                        bigJump = false;
                        bigJumpTime = 0;
                        needRock = true;
                        sprite.RunAnimation(5);
                        impact = true;
                        hspeed = 0;
                    }
                    jump = false;
                }
                else if(!climbV)
                {
                    vspeed += (gravity * time); //fall if not on ground
                    jump = true;
                    onGround = false;
                }
                if (onGround)
                {
                    if (sprite.AnimationSequence == 5)
                    {

                        facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                        hspeed = 0;

                    }


                    if (sprite.AnimationSequence == 5 && !sprite.IsAnimating())
                    {
                        
                        impact = false;
                    }
                    if (!impact)
                    {

                        if(!needRock && tbLoc.Y > Location.Y && tbDistY > tbDistX && !Layer.IsTileRowSolid(Location.Y + range + scale, Location.X + CollisionBox.X1 - scale, Location.X + CollisionBox.X2 + scale, true) && active)
                        {
                            sprite.RunAnimation(7);
                            dropThrough = true;
                            hspeed = 0;
                            teleTime = 0.1f;
                        }

                        if (bigJump && !jump && !dropThrough)
                        {
                            jump = true;
                            vspeed = -275 * scale;
                            jumpSpeed = 150 * scale;
                        }

                        if (bigJump && jump)
                        {
                            if (bigJump)
                            {
                                if (Layer.IsTileColumnSolid(Location.X + ((facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + scale * facing), Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - scale)) // if hit wall
                                {

                                    jumpSpeed = 0;
                                }
                            }
                            if (jumpSpeed < 150 * scale)
                            {

                                jumpSpeed += 150 * scale * time;
                            }

                            hspeed = jumpSpeed * facing;

                        }
                        if (needRock && sprite.AnimationSequence != 6 && !dropThrough)
                        {
                            facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                            sprite.RunAnimation(6);
                            needShot = true;
                            hspeed = 0;
                            
                        }
                        if (sprite.AnimationSequence == 6)
                        {
                            if(sprite.AnimationFrame == 6 && needShot)
                            {
                                oShot shot = new oShot();
                                shot.breakLoc.X = 0;
                                shot.Location = new Vector2(Location.X + (18 * scale * (facing)), Location.Y - (16 * scale));
                                shot.angle = MathHelper.ToDegrees((float)Math.Atan2(tbLoc.Y - (9 * scale) - shot.Location.Y, tbLoc.X - shot.Location.X));
                                shot.angle = Math.Abs((shot.angle + 360) % 360);
                                if (facing == -1)
                                {
                                    if (shot.angle > 180 + 35)
                                    {
                                        shot.angle = 180 + 35;
                                    }
                                    if (shot.angle < 180 - 10)
                                    {
                                        shot.angle = 180 - 10;
                                    }
                                }
                                else
                                {
                                    if (shot.angle > 10 && shot.angle < 90)
                                    {
                                        shot.angle = 10;
                                    }
                                    else if (shot.angle < 360 - 35 && shot.angle >= 10)
                                    {
                                        shot.angle = 360 - 35;
                                    }
                                }


                                shot.speed = 180 * scale;
                                shot.gravity = 30 * scale;
                                shot.facing = facing;

                                shot.canDeflect = true;
                                shot.dust = true;
                                shot.sheet = Game1.instance.objects16x16;
                                shot.spriteSeq = (int)Core.RandomFloat(37, 40.99f);
                                shot.power = new Vector2(40 * scale, -50 * scale);
                                shot.CollisionBox = new BoundingBox2D(-4 * scale, -4 * scale, 4 * scale, 4 * scale);

                                Core.GameObjects.AddGameObject(ref shot, Layer);
                                needShot = false;
                            }
                            if (!sprite.IsAnimating())
                            {
                                needRock = false;
                                pauseTime = Core.RandomChance(40) ? 1 : 0;
                                facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                            }
                        }
                        pauseTime -= time;
                        if (onGround && !jump && !needRock && !playerDead && !dropThrough)
                        {
                            hspeed = walkSpeed * facing;
                        }
                        if (pauseTime > 0)
                        {
                            hspeed = 0;
                        }
                    }
                    
                }

                if(climbV)
                {
                    climbTime += time;
                    if(!onChainV || hit)
                    {
                        climbV = false;
                    }
                    else
                    {
                        facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                        hspeed = 0;
                        vspeed = 0;
                        Location.X = Game1.instance.chainVCollection.GameObjectsList[myChain].Location.X;
                        if (tbDistX * 1.5f < tbDistY)
                        {
                            if (tbLoc.Y < Location.Y)
                            {
                                vspeed = -climbUpSpeed;
                            }
                            else
                            {
                                vspeed = climbDownSpeed;

                            }

                                    
                        }
                        else
                        {
                            if(climbTime > 0.5f)
                            {
                                jump = true;
                                vspeed = -jumpPower;
                                climbV = false;
                                chainVJumpTimer = 0;
                                hspeed = walkSpeed * facing * 1.5f;
                            }
                        }
                        vChainOffset += vspeed * time;
                    }
                }
                else
                {
                    climbTime = 0;
                    chainVJumpTimer += time;
                }


                if (Layer.IsTileColumnSolid(Location.X + ((facing == 1 ? CollisionBox.X2 : CollisionBox.X1) + 2 * scale * facing) , Location.Y + CollisionBox.Y1, Location.Y + CollisionBox.Y2 - 3) && !dropThrough) // if hit wall
                {

                    if (Layer.IsTileSolid((int)Location.X + facing * 16 * scale, (int)Location.Y - 16 * scale, false)
                        || (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X && facing == 1)
                        || (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X && facing == -1)
                        || !active)
                    {

                        facing = -facing;
                    }
                    else
                    {
                        if (!jump && !jumpPause && active && !impact)
                        {
                            vspeed = -jumpPower;
                            hspeed = walkSpeed * facing;
                        }
                    }


                }

                if (!Layer.IsTileSolid((int)Location.X + facing * 2 * scale, (int)Location.Y + 1, true) && turnTime <= 0 && Math.Abs(Game1.instance.tinyBCollection.GameObjectsList[0].Location.X - Location.X) > 4 * scale) // if at cliff edge
                {
                    if ((Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X &&
                        facing == 1) ||
                    (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X > Location.X &&
                    facing == -1))
                    {
                        if (!playerDead && !dropThrough)
                        {
                            facing = (Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < Location.X ? -1 : 1);
                            turnTime = 0.25f;
                        }


                    }
                }
                if (!active && !Layer.IsTileSolid((int)Location.X + facing * 2 * scale, (int)Location.Y + 1, true) && turnTime <= 0 && !playerDead && !dropThrough) // if at cliff edge
                {

                    facing = -facing;
                    turnTime = 0.25f;
                }


                if (Layer.IsTileRowSolid(Location.Y + CollisionBox.Y1 - 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, (vspeed > 0)) && vspeed < 0 && !dropThrough) 
                {
                    vspeed = 0;
                }

                if (playerDead && !jump)
                {
                    hspeed = 0;
                }

                if (hspeed == 0 && !jump && !needRock && !bigJump && !impact && !dropThrough && !climbV
                    )
                {
                    sprite.RunAnimation(0);
                }
                else if (!jump && !hit && !needRock && !bigJump && !climbV && !dropThrough)
                {
                    sprite.RunAnimation(1);
                }
                else if(climbV)
                {
                    if(vspeed >= 0)
                    {
                        sprite.RunAnimation(9);
                    }
                    else
                    {
                        sprite.RunAnimation(8);
                    }
                }
                else if (jump && !hit)
                {
                    if (vspeed > -500 && vspeed < 50 && sprite.AnimationSequence != 3 && bigJump)
                    {
                        sprite.RunAnimation(3);
                    }
                    if (vspeed <= 0 && sprite.AnimationSequence != 3)
                    {
                        sprite.RunAnimation(2);
                    }
                    else if (sprite.AnimationSequence == 3 ? !sprite.IsAnimating() : true)
                    {
                        sprite.RunAnimation(4);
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

            if (vspeed > maxFall)
            {
                vspeed = maxFall;
            }

            onChainV = false;

            Location.X += hspeed * time;
            Location.Y += vspeed * time;

            if(Destroy)
            {
                Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].Destroy = true;
            }

            Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].target = Location;

            Game1.instance.attackCollection.GameObjectsList[myAttack].masterLoc = Location;
            Game1.instance.attackCollection.GameObjectsList[myAttack].target = new Vector2(Location.X + (sprite.HorzFlip ? attackX : -attackX), Location.Y - (16 * scale));

            sprite.TintColor = new Color(1f, 1f, 1f, alpha);
            sprite.Update();
            sprite.SetBoundingBox(ref BoundingBox);
        }

        private void Draw()
        {
            sprite.Draw();
            BoundingBox2D CollisionBox = this.CollisionBox + Display.LocalLocation.Value;
        }
      
        


        /// <summary>
        /// This happens when this object collides with another object.  Use this for collisions with other objects only; collisions with the tilemap are done separately.
        /// 
        /// IMPORTANT!  The type of the object you're trying to collide with must be specified in the ParentCollection's CollideWithObjectTypes variable.  If this doesn't happen, you WILL NOT get collision events for that type of object.
        /// </summary>
        private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            if (handled)
            {
                return;
            }

            if (GameObject.GetType() == typeof(oChainV) && !dropThrough && chainVJumpTimer >= 0.15f && !Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].noCollision && !hit && hp >0)
            {
                onChainV = true;
                climbV = true;
                vspeed = 0;
                Location.X = Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].Location.X;
                if(ObjectIndex != myChain)
                {
                    vChainOffset = Location.Y - Game1.instance.chainVCollection.GameObjectsList[ObjectIndex].Location.Y;
                }
                myChain = ObjectIndex;

                jump = false;
                bigJump = false;
                needRock = false;
            }

            if (GameObject.GetType() == typeof(oSwordBox) && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful && hitNum != Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum && !dead && hitTime <= 0)
            {
                hspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                vspeed = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                Vector2 loc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox);
                oHitStar star = new oHitStar();
                star.Location = loc;
                Core.GameObjects.AddGameObject(ref star, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                hit = true;
                hp -= Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].sDamage;
                Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hitSomething = true;
                hitTime = 0.1f;
                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;
                    pScoreItem scoreItem = new pScoreItem() { points = points, Location = loc };
                    Core.GameObjects.AddGameObject(ref scoreItem, Layer);
                    points = 0;
                }
            }
            if (GameObject.GetType() == typeof(oTinyB) && !hit && hp > 0 && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
            {
                Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            if (GameObject.GetType() == typeof(oCat) && !hit && hp > 0 && Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }
            if (GameObject.GetType() == typeof(oBee) && !hit && hp > 0 && Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
            {
                Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, Location);
            }

            if (GameObject.GetType() == typeof(oEnemyImpact) && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].hurtful && impactNum != Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum && Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].id != myImpact && !Game1.instance.enemyImpactCollection.GameObjectsList[myImpact].hurtful && !dead )
            {
                hspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.X * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1) + resistX * (Location.X > Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location.X ? 1 : -1);
                vspeed = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].power.Y + resistY;
                impactNum = Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].attackNum;
                Vector2 loc = Game1.instance.GetStarLoc(Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].Location, Location, Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].CollisionBox, CollisionBox); oHitStar star = new oHitStar();
                star.Location = loc;
                Core.GameObjects.AddGameObject(ref star, Layer);
                Game1.SFX.Play(Game1.SFX.enemyHit);
                hp -= Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage != 0 ? Game1.instance.enemyImpactCollection.GameObjectsList[ObjectIndex].sDamage : 1;
                hit = true;
                if (points > 0 && hp <= 0)
                {
                    Game1.instance.currentScore += points;
                    Game1.instance.pointsToAddToScore += points;
                    Game1.instance.bossPoints += points;
                    pScoreItem scoreItem = new pScoreItem() { points = points, Location = loc };
                    Core.GameObjects.AddGameObject(ref scoreItem, Layer);
                    points = 0;
                }
            }

        }
        #endregion

        #region Advanced Variables and Methods

        //Leave these alone unless you know what you're doing! :)

        /// <summary>
        /// This variable stores information about where this object *was* in the object collection's list.  This is useful when removing this object from its layer and moving it to a different layer (or at least, removing it from Core.MainLayer and adding it somewhere else), because it allows us to initialize the new object with knowledge of where it needs to be.  If you don't know what this means, or don't care about it, it's safe to just leave this alone! :)
        /// </summary>
        private int PrevObjectIndex;

        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public bool Internal_GetDestroy() { return Destroy; }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public bool Internal_GetTeleport() { return Teleport; }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_Initialize(cGameObjectCollection<oApe> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            PrevObjectIndex = -1;
            Teleport = true;
            Initialize();
            OldLocation = Location;
        }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_Kill()
        {
        }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_PrepareForCollision()
        {
            Location = OldLocation;
        }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            BoundingBox2D CollisionRectangle = new BoundingBox2D(ref CollisionBox, ref Location);

            //check for collision with tilemap
            if (ParentCollection.CollideWithTileMap)
            {
                if (this.Layer.TileMap != null && Location != OldLocation)
                {
                    cTileMap tileMap = Layer.TileMap;
                    cTileSet tileSet = tileMap.TileSet;
                    int tileWidth = tileSet.TileWidth;
                    int tileHeight = tileSet.TileHeight;
                    bool doneCollision = false;

                    while (!doneCollision)
                    {
                        int currentMinX = (int)(CollisionRectangle.X1 / tileWidth);
                        int currentMinY = (int)(CollisionRectangle.Y1 / tileHeight);
                        int currentMaxX = (int)(CollisionRectangle.X2 / tileWidth);
                        int currentMaxY = (int)(CollisionRectangle.Y2 / tileHeight);
                        if (currentMinX < 0) currentMinX = 0;
                        if (currentMinY < 0) currentMinY = 0;
                        if (currentMaxX >= tileMap.Width) currentMaxX = tileMap.Width - 1;
                        if (currentMaxY >= tileMap.Height) currentMaxY = tileMap.Height - 1;
                        int tilesToCheckCount = (currentMaxY - currentMinY + 1) + (currentMaxX - currentMinX + 1);
                        if (Core.TilesToCheck.Length < tilesToCheckCount) Core.TilesToCheck = new Point[tilesToCheckCount];
                        int tilesToCheckIndex = 0;
                        //anywhere we're moving, we MUST touch; other tiles aren't essential
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int Y = currentMinY; Y <= currentMaxY; Y++)
                                Core.TilesToCheck[tilesToCheckIndex++] = new Point(currentMaxX, Y);
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int Y = currentMinY; Y <= currentMaxY; Y++)
                                Core.TilesToCheck[tilesToCheckIndex++] = new Point(currentMinX, Y);
                        }
                        if (CollisionStepMovement.Y > 0)
                        {
                            for (int X = (CollisionStepMovement.X >= 0) ? currentMinX : (currentMinX + 1); X <= ((CollisionStepMovement.X <= 0) ? currentMaxX : (currentMaxX - 1)); X++)
                                Core.TilesToCheck[tilesToCheckIndex++] = new Point(X, currentMaxY);
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int X = (CollisionStepMovement.X >= 0) ? currentMinX : (currentMinX + 1); X <= ((CollisionStepMovement.X <= 0) ? currentMaxX : (currentMaxX - 1)); X++)
                                Core.TilesToCheck[tilesToCheckIndex++] = new Point(X, currentMinY);
                        }
                        doneCollision = true;//start out by assuming we're done, then prove otherwise
                        for (int T = 0; T < tilesToCheckIndex && doneCollision != false; T++)
                        {
                            int X = Core.TilesToCheck[T].X;
                            int Y = Core.TilesToCheck[T].Y;
                            if (tileMap.Map[X, Y].TileID == cTileMap.BLANK_TILE) continue;
                            eTileSolidity TileCollisionType = tileSet.TileList[tileMap.Map[X, Y].TileID].Solidity;
                            //if this is a "solid" tile, do simple collision stuff
                            if (TileCollisionType == eTileSolidity.Solid)
                            {
                                float OffsetX;
                                if (CollisionStepMovement.X > 0)
                                    OffsetX = -(CollisionRectangle.X2 - X * tileWidth);
                                else
                                    OffsetX = (X + 1) * tileWidth - CollisionRectangle.X1;
                                float OffsetY;
                                if (CollisionStepMovement.Y > 0)
                                    OffsetY = -(CollisionRectangle.Y2 - Y * tileHeight);
                                else
                                    OffsetY = (Y + 1) * tileHeight - CollisionRectangle.Y1;
                                float TimeX = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(OffsetX / CollisionStepMovement.X);
                                float TimeY = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(OffsetY / CollisionStepMovement.Y);
                                //If Vertical Movement :
                                //We are moving Y so lets check the upper or lower tiles to make sure we know which direction to push the object,
                                //we only want to check if we are half way into the next tile as thats whats important. 
                                if (CollisionStepMovement.X != 0)
                                {
                                    if (CollisionStepMovement.Y > 0)
                                    {
                                        if (Y - 1 >= 0 && tileMap.Map[X, Y - 1].TileID != cTileMap.BLANK_TILE)
                                        {
                                            TileCollisionType = tileSet.TileList[tileMap.Map[X, Y - 1].TileID].Solidity;
                                            if (TileCollisionType == eTileSolidity.Solid)
                                                TimeY = Single.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.Y < 0)
                                    {
                                        if (Y + 1 < tileMap.Height)
                                        {
                                            if (tileMap.Map[X, Y + 1].TileID != cTileMap.BLANK_TILE)
                                            {
                                                TileCollisionType = tileSet.TileList[tileMap.Map[X, Y + 1].TileID].Solidity;
                                                if (TileCollisionType == eTileSolidity.Solid)
                                                    TimeY = Single.MaxValue;
                                            }
                                        }
                                    }

                                }
                                //If horizontal Movement :
                                //We are moving X so lets check the left or right tiles to make sure we know which direction to push the object, 
                                //we only want to check if we are half way into the next tile as thats whats important. 
                                if (CollisionStepMovement.Y != 0)
                                {
                                    if (CollisionStepMovement.X > 0)
                                    {
                                        if (X - 1 >= 0 && tileMap.Map[X - 1, Y].TileID != cTileMap.BLANK_TILE)
                                        {
                                            TileCollisionType = tileSet.TileList[tileMap.Map[X - 1, Y].TileID].Solidity;
                                            if (TileCollisionType == eTileSolidity.Solid)
                                                TimeX = Single.MaxValue;
                                        }
                                    }
                                    else if (CollisionStepMovement.X < 0)
                                    {
                                        if (X + 1 < tileMap.Width)
                                        {
                                            if (tileMap.Map[X + 1, Y].TileID != cTileMap.BLANK_TILE)
                                            {
                                                TileCollisionType = tileSet.TileList[tileMap.Map[X + 1, Y].TileID].Solidity;
                                                if (TileCollisionType == eTileSolidity.Solid)
                                                    TimeX = Single.MaxValue;
                                            }
                                        }
                                    }
                                }

                                if (TimeX < TimeY)
                                    Location.X += OffsetX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                else
                                    Location.Y += OffsetY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                doneCollision = false;
                                break;
                            }
                            //if this is a "platform" tile, only collide when we're falling on it from the top
                            else if (TileCollisionType == eTileSolidity.OneWayTop)
                            {
                                if (!(CollisionStepMovement.Y <= 0 || Y != currentMaxY || (CollisionRectangle.Y2 - CollisionStepMovement.Y > Y * tileHeight)))
                                {
                                    float LineX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (CollisionRectangle.Y2 - Y * tileHeight);
                                    if (LineX + CollisionBox.X1 < (X + 1) * tileWidth && LineX + CollisionBox.X2 > X * tileWidth)
                                    {
                                        Location.Y = Y * tileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                        doneCollision = false;
                                    }
                                }
                            }
                        }
                        CollisionRectangle.Set(ref CollisionBox, ref Location);
                    }
                }
            }

            //check for collisions with object (if there are any specified in the ParentCollection's CollideWithObjectTypes variable!)
            if (ParentCollection.CollideWithObjectTypes != null)
                foreach (Type CollisionType in ParentCollection.CollideWithObjectTypes)
                {
                    Core.GameObjects.GameObjectCollections[CollisionType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
                }
        }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_Update()
        {
            Update();
        }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_LateUpdate()
        {
        }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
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
            CollisionStepMovement = ((Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : (Vector2.Zero));
        }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_Draw()
        {
            Display.LocalLocation = Location;
            Draw();
        }

        /// <summary>
        /// A Game Object's Internal_ methods are used by the game engine to do various things, and should NEVER be called from Game Code (that is, code you write yourself).
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            this.Collide(ref GameObject, ObjectIndex);
        }
        #endregion
    }
}
