/*
 * A short-lived sprite object that moves with a linear velocity plus an angle-and-speed velocity,
 * fades, and can scale, time out or die when its animation ends. With teleParticle it coasts to a
 * stop and then homes on the first object of the snake boss dummy collection. The Internal_
 * methods follow the engine's order. Internal_Initialize runs once. Internal_UpdateWithCollisions
 * splits the frame's movement into equal steps. Internal_PrepareForCollision rewinds, and step and
 * check calls replay that movement against the layer's tile map. Internal_Draw renders at
 * Location, skipping fully faded particles.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX {
    public struct pParticle : IGameObject<pParticle>
    {
        public cSprite sprite;
        private int scale;
        private bool handled;
        private float time;
        /// <summary>
        /// Vertical velocity per unit of Core.TimeElapsed; gravity accumulates into it each frame
        /// before it moves Location.
        /// </summary>
        public float vspeed;
        public float hspeed;
        /// <summary>
        /// Magnitude of the velocity along angle; teleParticle logic slows it to 0 and then speeds
        /// it up toward the target.
        /// </summary>
        public float speed;
        /// <summary>
        /// Opacity from 0 to 255 as written into the tint alpha; the particle is not drawn at 0 or
        /// below.
        /// </summary>
        public float alpha;
        public float speedDecay;
        public float alphaDecay;
        public float gravity;
        private float cx;
        private float cy;
        /// <summary>
        /// Heading in degrees for speed; 0 is +X, 90 is +Y. Homing overwrites it every frame.
        /// </summary>
        public float angle;
        public float angleAccel;
        public float maxAngleSpeed;
        public float startAngle;
        public float startSpeed;
        /// <summary>
        /// Position being homed on, refreshed every frame from the snake boss dummy collection.
        /// </summary>
        public Vector2 nextTarget;
        /// <summary>
        /// Set once speed first drops below zero after aliveTime; from then on the particle steers
        /// toward nextTarget.
        /// </summary>
        public bool toNextTarget;
        public bool teleParticle;
        /// <summary>
        /// Destroys the particle at zero alpha even when perm is set.
        /// </summary>
        public bool alphaDie;
        /// <summary>
        /// Stops zero alpha or leaving the screen from destroying the particle; alphaDie, aliveTime
        /// and dieAfterAnimating still apply.
        /// </summary>
        public bool perm;
        public bool dieAfterAnimating;
        /// <summary>
        /// Uniform sprite scale, reset to 1 by Initialize and reapplied every Update, so set it
        /// after Internal_Initialize.
        /// </summary>
        public float myScale;
        /// <summary>
        /// Lifetime in time units; 0 or less disables the timer. For teleParticle it is the delay
        /// before slowing down, and it never destroys.
        /// </summary>
        public float aliveTime;
        /// <summary>
        /// Time accumulated since creation, compared against aliveTime.
        /// </summary>
        private float totalTime;
        /// <summary>
        /// sheet and spriteSeq must be set before Internal_Initialize, as Initialize builds the
        /// sprite from them.
        /// </summary>
        public cSpriteSheet sheet;
        public int spriteSeq;

        private cGameObjectCollection<pParticle> ParentCollection;
        public cLayer Layer;
        /// <summary>
        /// Set to -1 on initialization and kept only for the owning collection.
        /// </summary>
        private int PrevObjectIndex;
        /// <summary>
        /// Location at the start of the frame, the base the collision steps replay from.
        /// </summary>
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        /// <summary>
        /// True after initialization so the first collision update starts from the spawn position
        /// without sweeping.
        /// </summary>
        public bool Teleport;
        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        /// <summary>
        /// Used as offsets from Location, as the one-way-top code adds its edges to a position.
        /// </summary>
        public BoundingBox2D CollisionBox;

        private void Initialize()
        {
            myScale = 1.0f;
            sprite = new cSprite();
            sprite.Init( sheet, 0.0f, 0.0f, spriteSeq );
            scale = Game1.instance.scale;
        }
        private void Update()
        {
            time = Core.TimeElapsed;
            handled = false;
            // totalTime advances before the timer checks, so a particle with aliveTime 0.5 is
            // flagged on the first frame its total reaches 0.5.
            totalTime += time;

            alpha -= alphaDecay * time;

            // Off-screen uses a margin of 50 and the previous frame's bounding box.
            if( alpha <= 0.0f || Helper.IsOffScreen( Layer, ref Location, ref BoundingBox, 50 ) )
            {
                if( !perm )
                {
                    Destroy = true;
                }
            }
            // These conditions ignore perm.
            if( ( alphaDie && alpha <= 0.0f ) || ( aliveTime > 0.0f && totalTime >= aliveTime && !teleParticle ) )
            {
                Destroy = true;
            }
            // Lets one-shot effects remove themselves when their animation ends, whatever their
            // alpha.
            if( dieAfterAnimating && !sprite.IsAnimating() )
            {
                Destroy = true;
            }

            if( teleParticle )
            {
                // Slows by 200*scale per time unit; with scale 2 a speed of 200 stops after 0.5
                // time units, and stopping starts homing.
                if( totalTime > aliveTime && !toNextTarget )
                {
                    speed -= 200 * scale * time;

                    if( speed < 0.0f )
                    {
                        speed = 0.0f;
                        toNextTarget = true;
                    }
                }
                if( toNextTarget )
                {
                    // Reads element 0 of the dummy collection, so that list must hold an object
                    // while a teleParticle is homing.
                    nextTarget = Game1.instance.snakeBossDummyCollection.GameObjectsList[ 0 ].Location;
                    // Atan2 gives radians toward the target; they are converted because angle is
                    // stored in degrees.
                    angle = MathHelper.ToDegrees( ( float )Math.Atan2( nextTarget.Y - Location.Y, nextTarget.X - Location.X ) );

                    // The cap is checked before adding, so speed can exceed 250*scale by up to one
                    // frame's 800*scale*time increase.
                    if( speed < 250 * scale )
                    {
                        speed += 800 * scale * time;
                    }
                }
            }

            // Velocity is updated before position, so this frame's gravity already moves the
            // particle.
            vspeed += gravity * time;

            Location.X += hspeed * time;
            Location.Y += vspeed * time;
            // Polar velocity adds to the linear one; angle 90, speed 100 and time 0.1 add 10 to Y.
            Location.X += ( float )Math.Cos( MathHelper.ToRadians( angle ) ) * speed * time;
            Location.Y += ( float )Math.Sin( MathHelper.ToRadians( angle ) ) * speed * time;

            // Scale is set before sprite.Update so the new bounding box reflects it.
            sprite.SpriteTransform.Scale = new Vector2( myScale );
            sprite.Update();
            sprite.SetBoundingBox( ref BoundingBox );
        }
        private void Draw()
        {
            // Clamps large alpha values, since a direct byte cast of a float above 255 would not
            // give 255.
            if( alpha >= 255.0f )
            {
                sprite.TintColor.A = 255;
            }
            else
            {
                sprite.TintColor.A = ( byte )alpha;
            }

            // A perm particle can stay alive at zero alpha; this keeps it invisible.
            if( alpha > 0.0f )
            {
                sprite.Draw();
            }
        }

        /// <summary>
        /// Accessors the generic collection uses to read this value type's fields.
        /// </summary>
        public int Internal_GetPrevObjectIndex()
        {
            return PrevObjectIndex;
        }
        public void Internal_SetPrevObjectIndex( int PrevObjectIndex )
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
        public void Internal_GetLocation( out Vector2 Location )
        {
            Location = this.Location;
        }
        public void Internal_GetBoundingBox( out BoundingBox2D BoundingBox )
        {
            BoundingBox = this.BoundingBox;
        }
        public void Internal_GetCollisionBox( out BoundingBox2D CollisionBox )
        {
            CollisionBox = this.CollisionBox;
        }
        public cGameObjectCollectionBase Internal_GetParentCollection()
        {
            return ParentCollection;
        }

        /// <summary>
        /// ParentCollection and Layer are stored before Initialize; OldLocation is taken afterwards
        /// from the Location the creator set.
        /// </summary>
        public void Internal_Initialize( cGameObjectCollection<pParticle> ParentCollection, cLayer Layer )
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            this.PrevObjectIndex = -1;

            Teleport = true;

            Initialize();

            OldLocation = Location;
        }
        /// <summary>
        /// Nothing is released on kill.
        /// </summary>
        public void Internal_Kill()
        {
        }

        public void Internal_PrepareForCollision()
        {
            // Rewinds to the frame start so the stepped collision pass can replay the movement.
            Location = OldLocation;
        }
        public void Internal_DoCollisionStepMovement()
        {
            // Advances by one slice of the frame's movement.
            Location += CollisionStepMovement;
        }
        /// <summary>
        /// Builds the world box, then pushes the particle out of solid and one-way tiles until a
        /// pass finds nothing. Finally it passes itself by ref to the collections of each listed
        /// type.
        /// </summary>
        public void Internal_CheckForCollisions( int ObjectIndex, int LayerIndex )
        {
            BoundingBox2D CollisionBox;

            {
                // Field copies are passed because the constructor takes refs; the local
                // CollisionBox shadows the field below.
                BoundingBox2D LocalCollisionBox = this.CollisionBox;
                Vector2 LocalLocation = Location;

                CollisionBox = new BoundingBox2D( ref LocalCollisionBox, ref LocalLocation );
            }
            if( ParentCollection.CollideWithTileMap == true )
            {
                if( Layer.TileMap != null )
                {
                    // No movement means no step direction, so tiles are not resolved.
                    if( Location != OldLocation )
                    {
                        cTileMap TileMap = Layer.TileMap;
                        cTileSet TileSet = TileMap.TileSet;

                        int TileWidth = TileSet.TileWidth,
                            TileHeight = TileSet.TileHeight;

                        bool Done = false;

                        // After each push-out the tile range is recomputed and rescanned until a
                        // pass changes nothing.
                        while( Done == false )
                        {
                            // Pixel edges to tile indices; TileHeight 16 with Y1 20 and Y2 40
                            // covers rows 1 to 2.
                            int StartX = ( int )CollisionBox.X1 / TileWidth,
                                StartY = ( int )CollisionBox.Y1 / TileHeight,
                                EndX = ( int )CollisionBox.X2 / TileWidth,
                                EndY = ( int )CollisionBox.Y2 / TileHeight;

                            if( StartX < 0 )
                            {
                                StartX = 0;
                            }
                            if( StartY < 0 )
                            {
                                StartY = 0;
                            }
                            if( EndX >= TileMap.Width )
                            {
                                EndX = TileMap.Width - 1;
                            }
                            if( EndY >= TileMap.Height )
                            {
                                EndY = TileMap.Height - 1;
                            }

                            // Upper bound of entries: the leading column's rows plus the leading
                            // row's columns.
                            int Size = ( EndY - StartY + 1 ) + ( EndX - StartX + 1 );

                            // Shared scratch buffer that only grows and is reused by every
                            // object's pass.
                            if( Core.TilesToCheck.Length < Size )
                            {
                                Core.TilesToCheck = new Point[ Size ];
                            }

                            int NumberOfTilesToCheck = 0;

                            // Moving right tests the EndX column, moving left the StartX column.
                            if( CollisionStepMovement.X > 0.0f )
                            {
                                for( int Y = StartY; Y <= EndY; ++Y )
                                {
                                    Core.TilesToCheck[ NumberOfTilesToCheck++ ] = new Point( EndX, Y );
                                }
                            }
                            else if( CollisionStepMovement.X < 0.0f )
                            {
                                for( int Y = StartY; Y <= EndY; ++Y )
                                {
                                    Core.TilesToCheck[ NumberOfTilesToCheck++ ] = new Point( StartX, Y );
                                }
                            }
                            // The leading row leaves out the corner the column loop added: moving
                            // right, it ends at EndX-1; moving left, it starts at StartX+1.
                            if( CollisionStepMovement.Y > 0.0f )
                            {
                                if( CollisionStepMovement.X >= 0.0f )
                                {
                                    for( int X = StartX; X <= ( CollisionStepMovement.X <= 0.0f ? EndX : EndX - 1 ); ++X )
                                    {
                                        Core.TilesToCheck[ NumberOfTilesToCheck++ ] = new Point( X, EndY );
                                    }
                                }
                                else
                                {
                                    for( int X = StartX + 1; X <= ( CollisionStepMovement.X <= 0.0f ? EndX : EndX - 1 ); ++X )
                                    {
                                        Core.TilesToCheck[ NumberOfTilesToCheck++ ] = new Point( X, EndY );
                                    }
                                }
                            }
                            else if( CollisionStepMovement.Y < 0.0f )
                            {
                                if( CollisionStepMovement.X >= 0.0f )
                                {
                                    for( int X = StartX; X <= ( CollisionStepMovement.X <= 0.0f ? EndX : EndX - 1 ); ++X )
                                    {
                                        Core.TilesToCheck[ NumberOfTilesToCheck++ ] = new Point( X, StartY );
                                    }
                                }
                                else
                                {
                                    for( int X = StartX + 1; X <= ( CollisionStepMovement.X <= 0.0f ? EndX : EndX - 1 ); ++X )
                                    {
                                        Core.TilesToCheck[ NumberOfTilesToCheck++ ] = new Point( X, StartY );
                                    }
                                }
                            }

                            // Assume a clean pass; a resolution resets Done and stops this scan.
                            Done = true;

                            for( int Idx = 0; Idx < NumberOfTilesToCheck && Done != false; ++Idx )
                            {
                                int X = Core.TilesToCheck[ Idx ].X,
                                    Y = Core.TilesToCheck[ Idx ].Y;

                                if( TileMap.Map[ X, Y ].TileID != cTileMap.BLANK_TILE )
                                {
                                    cTile Tile = TileSet.TileList[ TileMap.Map[ X, Y ].TileID ];

                                    switch( Tile.Solidity )
                                    {
                                    // Solid tiles push the particle out along one axis only.
                                    case eTileSolidity.Solid:
                                        {
                                            float XOverlap;

                                            // Signed push against the motion; box X2 50 against a
                                            // tile starting at 48 gives -2.
                                            if( CollisionStepMovement.X > 0.0f )
                                            {
                                                XOverlap = -( CollisionBox.X2 - ( X * TileWidth ) );
                                            }
                                            else
                                            {
                                                XOverlap = ( ( X + 1 ) * TileWidth ) - CollisionBox.X1;
                                            }

                                            float YOverlap;

                                            if( CollisionStepMovement.Y > 0.0f )
                                            {
                                                YOverlap = -( CollisionBox.Y2 - ( Y * TileHeight ) );
                                            }
                                            else
                                            {
                                                YOverlap = ( ( Y + 1 ) * TileHeight ) - CollisionBox.Y1;
                                            }

                                            // Overlap measured in steps of movement; the axis with
                                            // fewer steps was crossed last and is resolved. A zero
                                            // step rules an axis out.
                                            float IterationsX = ( CollisionStepMovement.X == 0.0f ? float.MaxValue : Math.Abs( XOverlap / CollisionStepMovement.X ) ),
                                                  IterationsY = ( CollisionStepMovement.Y == 0.0f ? float.MaxValue : Math.Abs( YOverlap / CollisionStepMovement.Y ) );

                                            // A solid tile directly above or below on the far side
                                            // means the face being hit is buried, so the Y push is
                                            // ruled out.
                                            if( CollisionStepMovement.X != 0.0f )
                                            {
                                                if( CollisionStepMovement.Y > 0.0f )
                                                {
                                                    if( ( Y - 1 ) >= 0 && TileMap.Map[ X, Y - 1 ].TileID != cTileMap.BLANK_TILE )
                                                    {
                                                        cTile UpTile = TileSet.TileList[ TileMap.Map[ X, Y - 1 ].TileID ];

                                                        if( UpTile.Solidity == eTileSolidity.Solid )
                                                        {
                                                            IterationsY = float.MaxValue;
                                                        }
                                                    }
                                                }
                                                else if( CollisionStepMovement.Y < 0.0f )
                                                {
                                                    if( ( Y + 1 ) < TileMap.Height && TileMap.Map[ X, Y + 1 ].TileID != cTileMap.BLANK_TILE )
                                                    {
                                                        cTile DownTile = TileSet.TileList[ TileMap.Map[ X, Y + 1 ].TileID ];

                                                        if( DownTile.Solidity == eTileSolidity.Solid )
                                                        {
                                                            IterationsY = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                            // A solid side neighbour similarly rules out the X
                                            // push.
                                            if( CollisionStepMovement.Y != 0.0f )
                                            {
                                                if( CollisionStepMovement.X > 0.0f )
                                                {
                                                    if( ( X - 1 ) >= 0 && TileMap.Map[ X - 1, Y ].TileID != cTileMap.BLANK_TILE )
                                                    {
                                                        cTile LeftTile = TileSet.TileList[ TileMap.Map[ X - 1, Y ].TileID ];

                                                        if( LeftTile.Solidity == eTileSolidity.Solid )
                                                        {
                                                            IterationsX = float.MaxValue;
                                                        }
                                                    }
                                                }
                                                else if( CollisionStepMovement.X < 0.0f )
                                                {
                                                    if( ( X + 1 ) < TileMap.Width && TileMap.Map[ X + 1, Y ].TileID != cTileMap.BLANK_TILE )
                                                    {
                                                        cTile RightTile = TileSet.TileList[ TileMap.Map[ X + 1, Y ].TileID ];

                                                        if( RightTile.Solidity == eTileSolidity.Solid )
                                                        {
                                                            IterationsX = float.MaxValue;
                                                        }
                                                    }
                                                }
                                            }
                                            // Ties, including both axes ruled out, resolve on Y.
                                            if( IterationsX < IterationsY )
                                            {
                                                // The bias places the box slightly clear of the tile
                                                // edge.
                                                Location.X += XOverlap + ( CollisionStepMovement.X > 0.0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias );
                                            }
                                            else
                                            {
                                                Location.Y += YOverlap + ( CollisionStepMovement.Y > 0.0f ? -Core.CollisionResponseBias : Core.CollisionResponseBias );
                                            }

                                            Done = false;

                                            break;
                                        }
                                    // One-way platforms only catch downward motion in the box's
                                    // bottom row.
                                    case eTileSolidity.OneWayTop:
                                        {
                                            if( CollisionStepMovement.Y > 0.0f && Y == EndY )
                                            {
                                                // The bottom edge was at or above the tile top
                                                // before this step, so the particle is landing from
                                                // above.
                                                if( CollisionBox.Y2 - CollisionStepMovement.Y <= ( Y * TileHeight ) )
                                                {
                                                    // Backs X along the step's slope to the crossing
                                                    // point; step (2,4) with 2 pixels of penetration
                                                    // moves X back 1.
                                                    float CollisionX = Location.X - ( CollisionStepMovement.X / CollisionStepMovement.Y ) * ( CollisionBox.Y2 - ( Y * TileHeight ) );

                                                    if( ( CollisionX + this.CollisionBox.X1 ) < ( ( X + 1 ) * TileWidth ) && ( CollisionX + this.CollisionBox.X2 ) > ( X * TileWidth ) )
                                                    {
                                                        // Rests the bottom edge just above the tile top.
                                                        Location.Y = ( Y * TileHeight ) - this.CollisionBox.Y2 - Core.CollisionResponseBias;
                                                        Done = false;
                                                    }
                                                }
                                            }

                                            break;
                                        }
                                    }
                                }
                            }

                            // The world box is rebuilt from the updated Location for the next
                            // pass.
                            CollisionBox.Set( ref this.CollisionBox, ref Location );
                        }
                    }
                }
            }
            if( ParentCollection.CollideWithObjectTypes != null )
            {
                foreach( Type t in ParentCollection.CollideWithObjectTypes )
                {
                    Core.GameObjects.GameObjectCollections[ t ].CollisionCheckOnLayer( ref this, ObjectIndex, LayerIndex );
                }
            }
        }
        /// <summary>
        /// Plain movement without updating OldLocation or the collision step.
        /// </summary>
        public void Internal_Update()
        {
            Update();
        }
        public void Internal_LateUpdate()
        {
        }
        /// <summary>
        /// OldLocation is taken before Update so the difference is exactly this frame's movement.
        /// </summary>
        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;

            Update();

            // After a teleport the new position becomes the start, so no movement is swept; the
            // flag lasts one frame.
            if( Teleport == true )
            {
                Teleport = false;
                OldLocation = Location;
            }
            // Movement (6,0) with 3 collision steps gives a step of (2,0).
            CollisionStepMovement = ( Location != OldLocation ? ( Location - OldLocation ) / ( float )Core.NumberOfCollisionSteps : Vector2.Zero );
        }
        public void Internal_Draw()
        {
            // Draw uses this shared display location, set immediately before it, to place the
            // sprite.
            Display.LocalLocation = Location;

            Draw();
        }

        /// <summary>
        /// Collisions with other objects have no effect.
        /// </summary>
        public void Internal_Collide<U>( ref U GameObject, int ObjectIndex ) where U : struct, IGameObject<U>
        {
        }
    }
}
