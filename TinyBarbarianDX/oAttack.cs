/*
 * Defines a damaging hit area as a struct game object. Each frame Update can snap it to a target
 * point and gives it a fresh attack number whenever it turns hurtful. Internal_Collide forwards
 * contacts to Collide, which, while hurtful, calls GetHit on a touched oTinyB, oCat or oBee, or
 * deflects a hurtful oSwordBox by playing a sound and setting its pushback, with an optional
 * circular range test. The IGameObject members carry the movement protocol: record the old
 * location and a per-step movement, rewind, step forward, then push the box out of solid tiles and
 * pass it to other collections' collision checks.
 */
using System;
using Quail2D;
using Microsoft.Xna.Framework;

namespace TinyBarbarianDX
{
    /// <summary>
    /// Collide uses the GameObject argument only for its runtime type and writes all effects
    /// through Game1.instance's collection lists at ObjectIndex.
    /// </summary>
    public struct oAttack : IGameObject<oAttack>
    {

        #region Object Info

        public cSprite sprite;
        /// <summary>
        /// While true, Collide deals hits or deflections, and Update holds attackNum at one new
        /// value for the whole hurtful stretch.
        /// </summary>
        public bool hurtful;
        /// <summary>
        /// Identifies one hurtful stretch; an oSwordBox reading another attack's number compares it
        /// with that attack's hitNum so one swing is deflected once.
        /// </summary>
        public int attackNum;
        /// <summary>
        /// Copy of attackNum taken while not hurtful; it starts at -1, so an attack that is hurtful
        /// from its first frame keeps attackNum 0 without advancing.
        /// </summary>
        int oldAttackNum;
        public int id;
        /// <summary>
        /// Any non-zero value makes Update move the attack here as a teleport, so no swept tile
        /// collision happens for that jump.
        /// </summary>
        public Vector2 target;
        /// <summary>
        /// Passed unchanged to the victim's GetHit together with this attack's Location.
        /// </summary>
        public Vector2 power;
        public int sDamage;

        //for swordBox
        public float pushBack;
        /// <summary>
        /// attackNum of the last oSwordBox swing this attack deflected; -1 after Initialize so the
        /// first swing always counts.
        /// </summary>
        int hitNum;

        public Vector2 masterLoc;
        /// <summary>
        /// Checked first in Collide and reset each Update; nothing shown sets it to true.
        /// </summary>
        bool handled;
        /// <summary>
        /// When true, Collide also requires the contact point to lie within radius of Location, not
        /// just inside the box.
        /// </summary>
        public bool circle;
        public float radius;

        /// <summary>
        /// Starts with an empty collision box; the owner must size CollisionBox before the attack
        /// can touch anything.
        /// </summary>
        void Initialize()
        {
            oldAttackNum = -1;
            hitNum = -1;




            this.CollisionBox = new BoundingBox2D(0, 0, 0, 0);
        }

        void Update()
        {
            // Vector2.Zero means no target, so an attack cannot be pinned to the exact origin this
            // way.
            if (target != Vector2.Zero)
            {
                Teleport = true;
                Location = target;
            }

            handled = false;

            // Example: not hurtful with attackNum 5 keeps oldAttackNum 5; turning hurtful makes
            // them equal, so attackNum becomes 6 and then stays 6 because they now differ; going
            // idle copies 6, and the next swing gives 7.
            if (hurtful && attackNum == oldAttackNum)
                attackNum++;
            else if (!hurtful)
                oldAttackNum = attackNum; 

            // Wraps the counter so it stays within a small positive range; a wrap to 0 can match
            // an old hitNum only after a million swings.
            if (attackNum > 999999)
                attackNum = 0;
        }

        void Draw()
        {
            // Display.LocalLocation holds Location here because Internal_Draw sets it right before
            // calling Draw, so this is the collision box in world coordinates.
            BoundingBox2D drawBoundingBox = this.CollisionBox + Display.LocalLocation.Value;
        }








        void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            // Returning here skips every branch below for the rest of this frame.
            if (handled)
                return;



            if(hurtful)
            {
                if (GameObject.GetType() == typeof(TinyBarbarianDX.oTinyB))
                {
                    // A player that is invincible, already in hit state or dead takes no hit and
                    // spawns no star.
                    if (!Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].invincible
                        && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].hit && !Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].dead)
                    {
                        // GetStarLoc picks the contact point from both locations and both
                        // collision boxes; it decides the star position and the circle test below.
                        Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].Location, this.Location,
                            Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

                        // The circle test finds radiusLoc, the point on the circle of the given
                        // radius in the direction of the contact point, and rejects the hit when
                        // the contact lies beyond it on either axis. Example: Location (0,0),
                        // radius 10, contact (-20,0) gives angle 180 and radiusLoc (-10,0); -20 is
                        // left of both, so it returns; a contact at (-5,0) passes.
                        if (circle)
                        {
                            //this angle isn't flipped
                            float angle = MathHelper.ToDegrees((float)Math.Atan2(starLoc.Y - this.Location.Y, starLoc.X - this.Location.X));
                            //position radius away from center at angle
                            Vector2 radiusLoc = new Vector2(this.Location.X + (float)Math.Cos(MathHelper.ToRadians(angle)) * radius, this.Location.Y + (float)Math.Sin(MathHelper.ToRadians(angle)) * radius);

                            // A return here leaves Collide entirely, so no hit, star or sound
                            // happens for this contact.
                            if(starLoc.X < this.Location.X && starLoc.X < radiusLoc.X)
                                return;
                            else if (starLoc.X > this.Location.X && starLoc.X > radiusLoc.X)
                                return;
                            else if (starLoc.Y < this.Location.Y && starLoc.Y < radiusLoc.Y)
                                return;
                            else if (starLoc.Y > this.Location.Y && starLoc.Y > radiusLoc.Y)
                                return;
                        }

                        // Only the player gets a hit star; the cat and bee branches below call
                        // GetHit without one.
                        Game1.instance.tinyBCollection.GameObjectsList[ObjectIndex].GetHit(power, this.Location);
                        oHitStar hs = new oHitStar()
                        {
                            Location = starLoc
                        };
                        Core.GameObjects.AddGameObject(ref hs, Layer);
                    }
                }

                if (GameObject.GetType() == typeof(TinyBarbarianDX.oCat))
                {
                    // Cats and bees take damage only while their ride flag is set.
                    if (Game1.instance.catCollection.GameObjectsList[ObjectIndex].ride)
                        Game1.instance.catCollection.GameObjectsList[ObjectIndex].GetHit(power, this.Location);
                }
                if (GameObject.GetType() == typeof(TinyBarbarianDX.oBee))
                {
                    if (Game1.instance.beeCollection.GameObjectsList[ObjectIndex].ride)
                        Game1.instance.beeCollection.GameObjectsList[ObjectIndex].GetHit(power, this.Location);
                }

                if(GameObject.GetType() == typeof(TinyBarbarianDX.oSwordBox))
                {
                    // Requires pushback enabled, a swing not yet deflected by this attack, and a
                    // sword box that is itself hurtful.
                    if(pushBack > 0 && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum != hitNum && Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].hurtful)
                    {
                        Vector2 starLoc = Game1.instance.GetStarLoc(Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].Location, this.Location,
                            Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].CollisionBox, this.CollisionBox);

                        // Same radius test as the player branch, so a circular attack deflects
                        // only what reaches inside its circle.
                        if (circle)
                        {
                            //this angle isn't flipped
                            float angle = MathHelper.ToDegrees((float)Math.Atan2(starLoc.Y - this.Location.Y, starLoc.X - this.Location.X));
                            //position radius away from center at angle
                            Vector2 radiusLoc = new Vector2(this.Location.X + (float)Math.Cos(MathHelper.ToRadians(angle)) * radius, this.Location.Y + (float)Math.Sin(MathHelper.ToRadians(angle)) * radius);

                            if (starLoc.X < this.Location.X && starLoc.X < radiusLoc.X)
                                return;
                            else if (starLoc.X > this.Location.X && starLoc.X > radiusLoc.X)
                                return;
                            else if (starLoc.Y < this.Location.Y && starLoc.Y < radiusLoc.Y)
                                return;
                            else if (starLoc.Y > this.Location.Y && starLoc.Y > radiusLoc.Y)
                                return;
                        }

                        Game1.SFX.Play(Game1.SFX.attackDeflected);
                        // Recording the swing number stops the same oSwordBox swing from being
                        // deflected again on later frames of contact.
                        hitNum = Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].attackNum;
                        oHitStar hs = new oHitStar()
                        {
                            Location = starLoc
                        };
                        Core.GameObjects.AddGameObject(ref hs, Layer);

                        // The sign comes from the player at index 0: +1 when this attack is left
                        // of that player, -1 otherwise. Example: pushBack 3 and attack X 100 with
                        // player X 150 gives pushback 3.
                        Game1.instance.swordBoxCollection.GameObjectsList[ObjectIndex].pushback = 
                            pushBack * (Location.X < Game1.instance.tinyBCollection.GameObjectsList[0].Location.X ? 1 : -1);
                    }
                }
            }
        }


        #endregion


        #region IGameObject<oAttack> Members

        cGameObjectCollection<oAttack> ParentCollection;
        public cLayer Layer;

        int PrevObjectIndex;
        /// <summary>
        /// Stored and returned for the engine without being read elsewhere in this struct.
        /// </summary>
        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }

        public bool Internal_GetDestroy() { return Destroy; }
        public bool Internal_GetTeleport() { return Teleport; }

        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }

        /// <summary>
        /// Position at the start of the current update; the basis for CollisionStepMovement and for
        /// rewinding before collision steps.
        /// </summary>
        Vector2 OldLocation;
        public Vector2 Location;
        public BoundingBox2D BoundingBox, CollisionBox;
        public bool Destroy, Teleport;
        /// <summary>
        /// One collision step's share of this frame's movement, set in
        /// Internal_UpdateWithCollisions and added by Internal_DoCollisionStepMovement.
        /// </summary>
        public Vector2 CollisionStepMovement;

        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        public void Internal_Initialize(cGameObjectCollection<oAttack> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;

            // Teleport starts true so the first Internal_UpdateWithCollisions treats the spawn
            // position as a jump, not a sweep.
            this.PrevObjectIndex = -1;
            this.Teleport = true;

            Initialize();

            // Runs after Initialize so OldLocation matches wherever the creator placed the attack.
            OldLocation = Location;
        }

        public void Internal_Kill() { }


        public void Internal_PrepareForCollision()
        {
            // Rewinds to the pre-update position so the frame's motion can be replayed in
            // increments of CollisionStepMovement.
            Location = OldLocation;
        }

        public void Internal_DoCollisionStepMovement()
        {
            Location += CollisionStepMovement;
        }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {

            // The collision box shifted by Location, used for tile tests and refreshed after every
            // correction.
            BoundingBox2D tempCollisionBox = new BoundingBox2D(ref CollisionBox, ref Location);

            if (ParentCollection.CollideWithTileMap)
            {
                // With no tile map, or no movement this frame, tile collision is skipped; object
                // collisions below still run.
                if (Layer.TileMap != null && Location != OldLocation)
                {
                    cTileMap tileMap = Layer.TileMap;
                    cTileSet tileSet = tileMap.TileSet;
                    int squareWidth = tileSet.TileWidth;
                    int squareHeight = tileSet.TileHeight;

                    bool collisionChecked = false;
                    // Repeats until one full pass over the candidate tiles makes no correction,
                    // since each push can move the box into a new tile.
                    while (!collisionChecked)
                    {
                        // Integer division gives the tile index of each box edge. Example: X1 30
                        // and X2 50 with 16-wide tiles give columns 1 through 3.
                        int squareLeft = (int)tempCollisionBox.X1 / squareWidth;
                        int squareTop = (int)tempCollisionBox.Y1 / squareHeight;
                        int squareRight = (int)tempCollisionBox.X2 / squareWidth;
                        int squareBottom = (int)tempCollisionBox.Y2 / squareHeight;

                        // Clamping keeps indices inside the map so a box partly off the map checks
                        // only its edge tiles.
                        if (squareLeft < 0) squareLeft = 0;
                        if (squareTop < 0) squareTop = 0;
                        if (squareRight >= tileMap.Width) squareRight = tileMap.Width - 1;
                        if (squareBottom >= tileMap.Height) squareBottom = tileMap.Height - 1;

                        // Upper bound on candidates: one column plus one row of the box's tile
                        // range. The shared Core.TilesToCheck buffer grows when it is too small
                        // and is reused otherwise.
                        int squaresToCheck = ((squareBottom - squareTop) + 1) + ((squareRight - squareLeft) + 1);
                        if (Core.TilesToCheck.Length < squaresToCheck)
                            Core.TilesToCheck = new Point[squaresToCheck];
                        int squaresAdded = 0;

                        //right and left
                        if (CollisionStepMovement.X > 0)
                        {
                            for (int h = squareTop; h <= squareBottom; h++)
                                Core.TilesToCheck[squaresAdded++] = new Point(squareRight, h);
                        }
                        else if (CollisionStepMovement.X < 0)
                        {
                            for (int h = squareTop; h <= squareBottom; h++)
                                Core.TilesToCheck[squaresAdded++] = new Point(squareLeft, h);
                        }

                        //up and down
                        if (CollisionStepMovement.Y > 0)
                        {
                            // When moving horizontally the corner tile is already in the column,
                            // so the row skips it. Example: columns 1 to 3, rows 2 to 4, moving
                            // right and down gives column 3 rows 2 to 4, then row 4 columns 1 and
                            // 2.
                            for (int w = (CollisionStepMovement.X >= 0 ? squareLeft : squareLeft + 1); w <= (CollisionStepMovement.X <= 0 ? squareRight : squareRight - 1); w++)
                                Core.TilesToCheck[squaresAdded++] = new Point(w, squareBottom);
                        }
                        else if (CollisionStepMovement.Y < 0)
                        {
                            for (int w = (CollisionStepMovement.X >= 0 ? squareLeft : squareLeft + 1); w <= (CollisionStepMovement.X <= 0 ? squareRight : squareRight - 1); w++)
                                Core.TilesToCheck[squaresAdded++] = new Point(w, squareTop);
                        }



                        collisionChecked = true;

                        for (int i = 0; i < squaresAdded && collisionChecked != false; i++)
                        {
                            int squareX = Core.TilesToCheck[i].X;
                            int squareY = Core.TilesToCheck[i].Y;

                            if (tileMap.Map[squareX, squareY].TileID != cTileMap.BLANK_TILE)
                            {
                                eTileSolidity solidity = tileSet.TileList[tileMap.Map[squareX, squareY].TileID].Solidity;
                                if (solidity == eTileSolidity.Solid)
                                {
                                    // Distance along X that takes the box out of this tile:
                                    // negative to bring the right edge back to the tile's left
                                    // side, positive to bring the left edge to its right side.
                                    float collisionMovementX;
                                    if (CollisionStepMovement.X > 0)
                                        collisionMovementX = -(tempCollisionBox.X2 - squareX * squareWidth);
                                    else
                                        collisionMovementX = ((squareX + 1) * squareWidth) - tempCollisionBox.X1;

                                    float collisionMovementY;
                                    if (CollisionStepMovement.Y > 0)
                                        collisionMovementY = -(tempCollisionBox.Y2 - squareY * squareHeight);
                                    else
                                        collisionMovementY = ((squareY + 1) * squareHeight) - tempCollisionBox.Y1;

                                    // Penetration measured in steps of motion; the axis with the
                                    // smaller count was crossed most recently and is the one to
                                    // undo. Zero motion on an axis rules it out with
                                    // float.MaxValue.
                                    float percentOfXMovement = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(collisionMovementX / CollisionStepMovement.X);
                                    float percentOfYMovement = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(collisionMovementY / CollisionStepMovement.Y);

                                    // If the tile on the approach side in the same column is also
                                    // solid, this tile is part of a wall face, so resolving
                                    // vertically would push into that neighbour; Y is ruled out.
                                    if (CollisionStepMovement.X != 0)
                                    {
                                        if (CollisionStepMovement.Y > 0)
                                        {
                                            if (squareY - 1 >= 0)
                                            {
                                                if (tileMap.Map[squareX, squareY - 1].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity solidityCheck = tileSet.TileList[tileMap.Map[squareX, squareY - 1].TileID].Solidity;
                                                    if (solidityCheck == eTileSolidity.Solid)
                                                        percentOfYMovement = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.Y < 0)
                                        {
                                            if (squareY + 1 < tileMap.Height)
                                            {
                                                if (tileMap.Map[squareX, squareY + 1].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity solidityCheck = tileSet.TileList[tileMap.Map[squareX, squareY + 1].TileID].Solidity;
                                                    if (solidityCheck == eTileSolidity.Solid)
                                                        percentOfYMovement = float.MaxValue;
                                                }
                                            }
                                        }
                                    }

                                    // Likewise, a solid neighbour on the approach side in the same
                                    // row marks a floor or ceiling, so X is ruled out.
                                    if (CollisionStepMovement.Y != 0)
                                    {
                                        if (CollisionStepMovement.X > 0)
                                        {
                                            if (squareX - 1 >= 0)
                                            {
                                                if (tileMap.Map[squareX - 1, squareY].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity solidityCheck = tileSet.TileList[tileMap.Map[squareX - 1, squareY].TileID].Solidity;
                                                    if (solidityCheck == eTileSolidity.Solid)
                                                        percentOfXMovement = float.MaxValue;
                                                }
                                            }
                                        }
                                        else if (CollisionStepMovement.X < 0)
                                        {
                                            if (squareX + 1 < tileMap.Width)
                                            {
                                                if (tileMap.Map[squareX + 1, squareY].TileID != cTileMap.BLANK_TILE)
                                                {
                                                    eTileSolidity solidityCheck = tileSet.TileList[tileMap.Map[squareX + 1, squareY].TileID].Solidity;
                                                    if (solidityCheck == eTileSolidity.Solid)
                                                        percentOfXMovement = float.MaxValue;
                                                }
                                            }
                                        }
                                    }

                                    // Example: step (2,2) with 16-pixel tiles, right edge 49
                                    // against column 3 gives X push -1 and 0.5 steps; bottom 52
                                    // against row 3 gives -4 and 2 steps, so X is corrected by -1
                                    // minus the bias.
                                    if (percentOfXMovement < percentOfYMovement)
                                        Location.X += collisionMovementX + (CollisionStepMovement.X > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                                    else
                                        Location.Y += collisionMovementY + (CollisionStepMovement.Y > 0 ? -Core.CollisionResponseBias : Core.CollisionResponseBias);

                                    // One correction per pass; the box is rebuilt and the tile
                                    // range recomputed before testing again.
                                    collisionChecked = false;

                                    break;
                                }
                                else if (solidity == eTileSolidity.OneWayTop && CollisionStepMovement.Y > 0 && squareY == squareBottom)
                                {
                                    // Passes only if the box's bottom was at or above the tile's
                                    // top before this step, so the box lands on the tile from
                                    // above rather than through it.
                                    if (!(tempCollisionBox.Y2 - CollisionStepMovement.Y > squareY * squareHeight))
                                    {
                                        // Traces the step back to the X where the bottom edge met
                                        // the tile top; the landing counts only if the box
                                        // overlapped the tile horizontally at that moment.
                                        float collisionX = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (tempCollisionBox.Y2 - squareY * squareHeight);
                                        if (collisionX + CollisionBox.X1 < (squareX + 1) * squareWidth && collisionX + CollisionBox.X2 > squareX * squareWidth)
                                        {
                                            // Sets the bottom just above the tile top by the bias;
                                            // clearing collisionChecked also ends the for loop at
                                            // its next condition check.
                                            Location.Y = (squareY * squareHeight) - CollisionBox.Y2 - Core.CollisionResponseBias;
                                            collisionChecked = false;
                                        }
                                    }
                                }
                            }

                        }

                        tempCollisionBox.Set(ref CollisionBox, ref Location);
                    }
                }
            }

            // Hands this object by reference to each listed type's collection, which can then call
            // back into Internal_Collide.
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type t in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[t].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
            }

        }


        /// <summary>
        /// Runs the game logic without recording OldLocation or computing step movement, unlike
        /// Internal_UpdateWithCollisions.
        /// </summary>
        public void Internal_Update()
        {

            Update();
        }
        public void Internal_LateUpdate() { }

        public void Internal_UpdateWithCollisions()
        {
            // Saved before Update so the motion Update causes, including a target snap, is
            // measured from here.
            OldLocation = Location;
            Update();

            // A teleport resets OldLocation to the new spot, so the jump yields zero step movement
            // and is not swept through tiles.
            if (Teleport)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // Example: moving from (0,0) to (8,4) with four collision steps gives (2,1) per step.
            CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
        }

        public void Internal_Draw() { Display.LocalLocation = Location; Draw(); }
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
            Collide<U>(ref GameObject, ObjectIndex);
        }

        #endregion
    }
}
