/*
 * A goblin enemy that climbs straight up, leaps once the tile above it stops being solid, and
 * hands itself off to a new oGobbo when the tile row under its feet is not solid.
 * Internal_Initialize wires it to its collection and layer and runs Initialize. Each collision
 * frame, Internal_UpdateWithCollisions records the start position, runs Update and splits the
 * frame's movement into equal steps. Internal_PrepareForCollision and
 * Internal_DoCollisionStepMovement then replay that movement, and Internal_CheckForCollisions
 * pushes the box out of tiles and passes it on to the other collections. Internal_Draw renders the
 * sprite at the final Location.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
public struct oGobClimber : IGameObject<oGobClimber>
{
    #region Variables
    
    /// <summary>
    /// Chosen at random in Initialize between the plain and green goblin textures; green is copied
    /// into the oGobbo that replaces this climber.
    /// </summary>
    private cSprite sprite;
    private bool green;
    /// <summary>
    /// Multiplier applied to every speed, the gravity and the collision box; Initialize sets it to
    /// 3.
    /// </summary>
    private int scale;
    private int hp;
    private bool handled;
    /// <summary>
    /// Seconds elapsed this frame, read from Core.TimeElapsed at the start of Update and used to
    /// integrate speed and position.
    /// </summary>
    private float time;
    private float jumpSpeed;
    private float climbSpeed;
    /// <summary>
    /// -1 when the player object is to the left, 1 otherwise; set on spawn and again at the moment
    /// of the leap.
    /// </summary>
    private int facing;
    private float jumpPower;
    private float pauseTime;
    private float turnTime;
    private float maxFall;
    private bool jumpPause;
    /// <summary>
    /// False while climbing at constant speed, true from the leap on; once set nothing in this
    /// struct clears it, so gravity keeps applying.
    /// </summary>
    private bool jump;
    private bool dead;
    /// <summary>
    /// Vertical speed in pixels per second, negative meaning upward; handed to the oGobbo when this
    /// object is replaced.
    /// </summary>
    private float vspeed;
    private float hspeed;
    private float gravity;
    
    private cGameObjectCollection<oGobClimber> ParentCollection;
    public cLayer Layer;
    private int PrevObjectIndex;
    /// <summary>
    /// Position at the start of the frame; the collision pass rewinds to it and compares against it
    /// to tell whether the object moved.
    /// </summary>
    private Vector2 OldLocation;
    /// <summary>
    /// One collision step's share of the frame's movement, computed in
    /// Internal_UpdateWithCollisions.
    /// </summary>
    public Vector2 CollisionStepMovement;
    public bool Destroy;
    /// <summary>
    /// Starts true so the first collision update takes the spawn position as its own previous
    /// position instead of sweeping from the origin.
    /// </summary>
    public bool Teleport;
    public Vector2 Location;
    public BoundingBox2D BoundingBox;
    public BoundingBox2D CollisionBox;
    
    #endregion
    
    #region Methods
        
    #region Initialize
    
    /// <summary>
    /// Picks the skin, derives the scaled physics constants and the collision box. It reads
    /// Location for the facing test, so the spawn position must already be set when
    /// Internal_Initialize runs.
    /// </summary>
    private void Initialize()
    {
        
        this.sprite = new cSprite();
        // Core.RandomChance(50) is taken as an even split between the two sprites.
        if(Core.RandomChance(50))
            this.sprite.Init(Game1.instance.gobbo, 0, 0, 0);
        else
        {
            this.sprite.Init(Game1.instance.gobboGreen, 0, 0, 0);
            this.green = true;
        }
        scale = 3;
        
        // With scale 3 this gives gravity 1500, maximum fall 1200, climb speed 75, jump power 480
        // and jump speed 120.
        gravity = 500 * scale;
        maxFall = 400 * scale;
        climbSpeed = 25 * scale;
        jumpPower = 160 * scale;
        jumpSpeed = 40 * scale;
        // Takes the first object in the player collection as the target, so that list must hold at
        // least one object when a climber spawns.
        this.facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < this.Location.X ? -1 : 1;
        // Box spans 18 pixels left and 21 right of the location, and 45 pixels above it down to
        // the location itself, so Location is the feet.
        this.CollisionBox = new BoundingBox2D(-6 * scale, -15 * scale, 7 * scale, 0);
    }
    
    #endregion
    
    #region Update
    
    /// <summary>
    /// Moves the goblin vertically only: a constant climb until the wall above ends, then a
    /// gravity-driven jump; Location.X never changes here.
    /// </summary>
    private void Update()
    {
        this.time = Core.TimeElapsed;
        
        handled = false;
        
        //GOING UP
        if(!jump)
        {
        // Probes 18*scale = 54 pixels above the feet, 9 pixels above the box top at this scale; an
        // empty tile there starts the leap.
        if(!Layer.IsTileSolid((int)this.Location.X, (int)(this.Location.Y - 18 * scale), false))
        {
            jump = true;
            // Adds a random extra of up to 15*4*scale = 180 to the 480 jump power, so the launch
            // speed is between -480 and -660.
            this.vspeed = -jumpPower - Core.RandomFloatRange(0, 15 * 4 * scale);
            this.facing = Game1.instance.tinyBCollection.GameObjectsList[0].Location.X < this.Location.X ? -1 : 1;
             
        }
        else
            vspeed = -climbSpeed;
        }
        
        // Gravity only acts once jumping; while climbing, vspeed is reset to -climbSpeed each
        // frame instead.
        if(jump)
            vspeed += gravity * time;
        
        // Tests the tile row one pixel below the feet across the box width; if that row is not
        // solid, this climber is replaced by an oGobbo at the same location.
        if(!Layer.IsTileRowSolid(Location.Y + CollisionBox.Y2 + 1, Location.X + CollisionBox.X1, Location.X + CollisionBox.X2, false))
        {
            oGobbo g = new oGobbo();
            g.Location = new Vector2(Location.X, Location.Y);
            g.green = this.green;            
            // The returned index is used to reach the stored entry in the gobbo collection, so the
            // vertical speed is written there rather than on the local g.
            int i = Core.GameObjects.AddGameObject(ref g, Layer);
            Game1.instance.gobboCollection.GameObjectsList[i].vspeed = this.vspeed;
            // The climber still finishes this Update; Destroy only flags it for the collection.
            Destroy = true;
        }
        
        //Animate
        if(!jump)
            sprite.RunAnimation(6);
        else
            sprite.RunAnimation(2);
       
        //GOING DOWN  (THE FALL OF GOB!!!)
        this.Location.Y += vspeed * time;
        
        this.sprite.Update();
        
        // Refreshes BoundingBox from the sprite after the animation and position updates.
        this.sprite.SetBoundingBox(ref this.BoundingBox);
    }
    
    #endregion
    
    #region Draw
    
    private void Draw()
    {
        this.sprite.Draw();
    }
    
    #endregion
    
    #region Collide

    /// <summary>
    /// Receives object-to-object collisions; its body is empty, so contacts reported here do
    /// nothing to the climber.
    /// </summary>
    private void Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
    {
    }
    
    #endregion
    
    #endregion
    
    #region IGameObject
    
    #region Variables
    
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
    
    #endregion
    
    #region Pre-Loop Methods
    
    /// <summary>
    /// Sets the collection and layer before Initialize, and OldLocation after it, so the first
    /// frame starts from the spawn position.
    /// </summary>
    public void Internal_Initialize(cGameObjectCollection<oGobClimber> ParentCollection, cLayer Layer)
    {
        this.ParentCollection = ParentCollection;
        this.Layer = Layer;
        // -1 is the starting value for the index kept for the collection.
        PrevObjectIndex = -1;
        this.Teleport = true;
        
        Initialize();
        
        OldLocation = Location;
    }
    public void Internal_Kill()
    {
    }
    
    #endregion
    
    #region In-Loop Methods
    
    /// <summary>
    /// Rewinds to the frame start so the step calls can replay the movement in equal increments.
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
    /// Builds the world-space collision box, pushes it out of tiles until no solid overlap is left,
    /// then asks each listed object collection to test it on this layer.
    /// </summary>
    public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
    {
        cTileMap TileMap;
        cTileSet TileSet;
        int TileWidth;
        int TileHeight;
        BoundingBox2D Box;  //The bounding box used for collision checking.
        
        //Create the bounding box.
        Box = new BoundingBox2D(ref CollisionBox, ref Location);
        
        /*TileMap Collisions*/
        //Only perform tile collision checks if the game object collides with the tile map, the layer has a tile map attached,
        //and either the object moved this frame or intial collision checks are being performed.
        if(ParentCollection.CollideWithTileMap && Layer.TileMap != null && Location != OldLocation)
        {
            TileMap = Layer.TileMap;
            TileSet = TileMap.TileSet;
            
            TileWidth = TileSet.TileWidth;
            TileHeight = TileSet.TileHeight;
            
            bool Resolved = false;
            while(!Resolved)
            {
                #region Calculate Tiles To Check
                //Calculate the properties of our bounding box.
                int LeftTilePoint = (int)(Box.X1 / TileWidth);    //Tile-based location of the left of the bounding box.
                // Integer division maps pixel edges to tile indices; for example, with 16-pixel
                // tiles a right edge at x=70 falls in column 4.
                int TopTilePoint = (int)(Box.Y1 / TileHeight);     //Tile-based location of the top of the bounding box.
                int RightTilePoint = (int)(Box.X2 / TileWidth);   //Tile-based location of the right of the bounding box.
                int BottomTilePoint = (int)(Box.Y2 / TileHeight);  //Tile-based location of the bottom of the bounding box.
                
                if(LeftTilePoint < 0)
                    LeftTilePoint = 0;
                if(TopTilePoint < 0)
                    TopTilePoint = 0;
                if(RightTilePoint >= TileMap.Width)
                    RightTilePoint = TileMap.Width - 1;
                if(BottomTilePoint >= TileMap.Height)
                    BottomTilePoint = TileMap.Height - 1;
                
                // Enough slots for the leading column plus the leading row; the shared
                // Core.TilesToCheck buffer only grows, never shrinks.
                int ArraySize = (BottomTilePoint - TopTilePoint + 1) + (RightTilePoint - LeftTilePoint + 1);
                if(Core.TilesToCheck.Length < ArraySize)
                    Core.TilesToCheck = new Point[ArraySize];
                
                
                //Add the tiles that are under the bounding box to the array.
                int i = 0;
                // Only the edge facing the horizontal movement is sampled: the right column when
                // moving right, the left column when moving left.
                if(CollisionStepMovement.X > 0)
                {
                    for(int y = TopTilePoint; y <= BottomTilePoint; y++)
                    {
                        Core.TilesToCheck[i++] = new Point(RightTilePoint, y);
                    }
                }
                else if(CollisionStepMovement.X < 0)
                {
                    for(int y = TopTilePoint; y <= BottomTilePoint; y++)
                    {
                        Core.TilesToCheck[i++] = new Point(LeftTilePoint, y);
                    }
                }
                
                if(CollisionStepMovement.Y > 0)
                {
                    // The corner tile already added by the column is skipped; moving right over
                    // columns 2..4, the column takes x=4 and this row covers x=2..3.
                    for(int x = (CollisionStepMovement.X >= 0) ? LeftTilePoint : LeftTilePoint + 1;
                        x <= ((CollisionStepMovement.X <= 0) ? RightTilePoint : RightTilePoint - 1);
                        x++)
                    {
                        Core.TilesToCheck[i++] = new Point(x, BottomTilePoint);
                    }
                }
                else if(CollisionStepMovement.Y < 0)
                {
                    for(int x = (CollisionStepMovement.X >= 0) ? LeftTilePoint : LeftTilePoint + 1;
                        x <= ((CollisionStepMovement.X <= 0) ? RightTilePoint : RightTilePoint - 1);
                        x++)
                    {
                        Core.TilesToCheck[i++] = new Point(x, TopTilePoint);
                    }
                }
                #endregion
                
                //Loop through each of the tiles to check, until we are finished or one of the tiles has collided.
                Resolved = true;
                for(int CornerCount = 0; CornerCount < i && Resolved != false; CornerCount++)
                {
                    int TileX = Core.TilesToCheck[CornerCount].X;
                    int TileY = Core.TilesToCheck[CornerCount].Y;
                    
                    cTileMapTile tile = TileMap.Map[TileX, TileY];
                    //Ignore empty tiles.
                    if(tile.TileID == ushort.MaxValue)
                        continue;
                    
                    eTileSolidity TileSolidity = TileSet.TileList[(int)tile.TileID].Solidity;
                    
                    //Handle solid tiles.
                    if(TileSolidity == eTileSolidity.Solid)
                    {
                        #region Solid Tiles
                        float xdist;
                        if(CollisionStepMovement.X > 0)
                        {
                            // xdist is the signed push that puts the box edge back on the tile
                            // face: negative when moving right, positive otherwise.
                            xdist = -(Box.X2 - TileX * TileWidth);
                        }
                        else //OldLocation can never equal Location because of the first check in this function.
                        {
                            xdist = ((TileX + 1) * TileWidth) - Box.X1;
                        }

                        float ydist;
                        if(CollisionStepMovement.Y > 0)
                        {
                            ydist = -(Box.Y2 - TileY * TileHeight);
                        }
                        else
                        {
                            ydist = ((TileY + 1) * TileHeight) - Box.Y1;
                        }
                        
                        // Depth in units of one step along each axis; for step (4,4) with xdist -1
                        // and ydist -3, TimeX is 0.25 and TimeY 0.75, so the push is along X.
                        float TimeX = CollisionStepMovement.X == 0 ? float.MaxValue : Math.Abs(xdist / CollisionStepMovement.X);
                        float TimeY = CollisionStepMovement.Y == 0 ? float.MaxValue : Math.Abs(ydist / CollisionStepMovement.Y);
                        
                        //Make sure this tile doesn't have a solid tile in the way.
                        if(CollisionStepMovement.X != 0)
                        {
                            //If we're checking moving down, check the tile above this one first.
                            if(CollisionStepMovement.Y > 0)
                            {
                                // When moving diagonally, a solid neighbour on the side the box
                                // came from means this tile face is internal to a wall, so pushing
                                // along that axis is ruled out.
                                if(TileY - 1 >= 0 && TileMap.Map[TileX, TileY - 1].TileID != ushort.MaxValue)
                                {
                                    eTileSolidity TileSolidity2 = TileSet.TileList[(int)TileMap.Map[TileX, TileY - 1].TileID].Solidity;
                                    if(TileSolidity2 == eTileSolidity.Solid)
                                    {
                                        TimeY = float.MaxValue;
                                    }
                                }
                            }
                            //If we're moving up, check the tile below this one first.
                            else if(CollisionStepMovement.Y < 0)
                            {
                                if(TileY + 1 < TileMap.Height && TileMap.Map[TileX, TileY + 1].TileID != ushort.MaxValue)
                                {
                                    eTileSolidity TileSolidity2 = TileSet.TileList[(int)TileMap.Map[TileX, TileY + 1].TileID].Solidity;
                                    if(TileSolidity2 == eTileSolidity.Solid)
                                    {
                                        TimeY = float.MaxValue;
                                    }
                                }
                            }
                        }
                        if(CollisionStepMovement.Y != 0)
                        {
                            //If we're checking moving right, check the tile to the left first.
                            if(CollisionStepMovement.X > 0)
                            {
                                if(TileX - 1 >= 0 && TileMap.Map[TileX - 1, TileY].TileID != ushort.MaxValue)
                                {
                                    eTileSolidity TileSolidity2 = TileSet.TileList[(int)TileMap.Map[TileX - 1, TileY].TileID].Solidity;
                                    if(TileSolidity2 == eTileSolidity.Solid)
                                    {
                                        TimeX = float.MaxValue;
                                    }
                                }
                            }
                            //If we're checking moving left, check the tile to the right first.
                            else if(CollisionStepMovement.X < 0)
                            {
                                if(TileX + 1 < TileMap.Width && TileMap.Map[TileX + 1, TileY].TileID != ushort.MaxValue)
                                {
                                    eTileSolidity TileSolidity2 = TileSet.TileList[(int)TileMap.Map[TileX + 1, TileY].TileID].Solidity;
                                    if(TileSolidity2 == eTileSolidity.Solid)
                                    {
                                        TimeX = float.MaxValue;
                                    }
                                }
                            }
                        }
                        
                        //X-axis needs to be moved first.
                        if(TimeX < TimeY)
                        {
                            // The bias pushes slightly past the tile face, so the box ends just
                            // outside the tile.
                            Location.X += xdist + ((CollisionStepMovement.X > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                        }
                        //y-axis needs to be moved first.
                        else
                        {
                            Location.Y += ydist + ((CollisionStepMovement.Y > 0) ? -Core.CollisionResponseBias : Core.CollisionResponseBias);
                        }
                        //Movement has been completed.
                        Resolved = false;
                        break;
                        #endregion
                    }
                    else if(TileSolidity == eTileSolidity.OneWayTop)
                    {
                        #region Right Down Notch
                        //Move vertically.
                        if(CollisionStepMovement.Y > 0 && TileY == BottomTilePoint && Box.Y2 - CollisionStepMovement.Y <= TileY * TileHeight)
                        {
                            //Calculate the invasion (the location that perfectly collides with the notch)
                            float Invasion = Location.X - CollisionStepMovement.X / CollisionStepMovement.Y * (Box.Y2 - TileY * TileHeight);
                            
                            if(Invasion + CollisionBox.X1 < (TileX + 1) * TileWidth && Invasion + CollisionBox.X2 > TileX * TileWidth)
                            {
                                // Snaps the feet just above the tile; the pass goes on without a
                                // break, and the box is rebuilt afterwards.
                                Location.Y = TileY * TileHeight - CollisionBox.Y2 - Core.CollisionResponseBias;
                                Resolved = false;
                            }
                        }
                        #endregion
                    }
                }
                // Brings Box in line with any push made in this pass before the next scan.
                Box.Set(ref CollisionBox, ref Location);
            }
        }
        
        /*Game Object Collisions*/
        if(ParentCollection.CollideWithObjectTypes != null)
        {
            //Loop through all game object collections that this collection is meant to collide with.
            foreach(Type ObjectType in ParentCollection.CollideWithObjectTypes)
            {
                // Passes this object by reference, so the other collection can act on it during
                // the check.
                Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
            }
        }
    }
    /// <summary>
    /// Runs the update without the start-position and step bookkeeping that the collision path
    /// needs.
    /// </summary>
    public void Internal_Update()
    {
        Update();
    }
    public void Internal_LateUpdate()
    {
    }
    
    #endregion
    
    #region Collision Methods
    
    /// <summary>
    /// Saves the start position, updates, then divides the movement evenly; with 3 steps and a
    /// 30-pixel fall, each step is 10 pixels.
    /// </summary>
    public void Internal_UpdateWithCollisions()
    {
        OldLocation = Location;
        Update();
        
        //Ignore previous location on a teleport.
        if(Teleport)
        {
            Teleport = false;
            OldLocation = Location;
        }
        
        CollisionStepMovement = Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero;
    }
    public void Internal_Draw()
    {
        // Sets the shared draw origin to this object's location before the sprite draws.
        Display.LocalLocation = Location;
        Draw();
    }
    public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
    {
        Collide<U>(ref GameObject, ObjectIndex);
    }
    
    #endregion
    
    #endregion
}

}
