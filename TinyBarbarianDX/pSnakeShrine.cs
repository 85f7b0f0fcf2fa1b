/*
 * A game object struct that drives the snake shrine scene. Once its assigned wizard is dead, a
 * half-second timer places five disc tiles one at a time, each with a particle burst, while the
 * player is near. After that the girl sprite slides down, plays her last animations, is replaced
 * by an oGirlA object, and readyForDoor is set. When the public showDoor and openDoor flags become
 * true, the door slides up, and once it is fully open the code spawns an oRoomExit and stops the
 * shared looping ambient sound. The Internal_* methods are the Quail2D hooks: Internal_Initialize
 * runs once, then update, collision-step and draw calls share Location, OldLocation and
 * CollisionStepMovement.
 */
using System;
using Microsoft.Xna.Framework;
using XNAToMonoGameSupport;

namespace TinyBarbarianDX
{
	public struct pSnakeShrine : Quail2D.IGameObject<pSnakeShrine>
	{
		////////////////////////////////////////////////////////////////////////////////
		// Quail2D.IGameObject fields. These are public because it's faster that way. 
		// Do not modify them or read them unless you're sure you know what you're doing.
		
		Quail2D.cGameObjectCollection<pSnakeShrine> ParentCollection;
		/// <summary>
		/// Assigned in Internal_Initialize. The oGirlA and the door particles are added to this
		/// layer, while the disc particles and the exit go on level layer 1.
		/// </summary>
		public Quail2D.cLayer Layer;
		int PrevObjectIndex;
		/// <summary>
		/// Location before this frame's Update. Collision passes rewind to it and re-apply the
		/// movement in steps.
		/// </summary>
		Vector2 OldLocation;
		
		/// <summary>
		/// This frame's movement divided by NumberOfCollisionSteps. Its signs choose which tile
		/// edges are tested.
		/// </summary>
		public Vector2 CollisionStepMovement;
		public bool Destroy;
		/// <summary>
		/// True after initialization, so the spawn placement is not treated as movement to sweep.
		/// </summary>
		public bool Teleport;
		
		public Vector2 Location;
		/// <summary>
		/// Rebuilt every Update from the main sprite, the eyes and the girl.
		/// </summary>
		public Quail2D.BoundingBox2D BoundingBox;
		/// <summary>
		/// Relative to Location, and turned into a world box by offsetting it by Location.
		/// </summary>
		public Quail2D.BoundingBox2D CollisionBox;


		
		////////////////////////////////////////////////////////////////////////////////
		
		public Quail2D.cSprite sprite;
        public Quail2D.cSprite eye1;
        public Quail2D.cSprite eye2;
        public Quail2D.cSprite girl;
        public Quail2D.cSprite back;
        public Quail2D.cSprite door;
        public Quail2D.cSprite frame;
        /// <summary>
        /// Index into wizardCollection. Update reads the wizard's dead flag every frame, so the
        /// index must be valid.
        /// </summary>
        public int myWizard;
        bool gotPlats;
        int scale;
        bool handled;
        /// <summary>
        /// Frame delta from TimeElapsed, used for every timer and speed below.
        /// </summary>
        float time;
        /// <summary>
        /// Negative values delay the next struggle animation.
        /// </summary>
        float girlStruggleTime;
        float girlTimer;
        bool drawGirl;
        public bool readyForDoor;
        /// <summary>
        /// Countdown between disc placements. It only runs while the wizard is dead and is reset to
        /// 0.5 after each disc.
        /// </summary>
        float platDelay;
        /// <summary>
        /// Disc counter from 0 to 5. It picks the tile column and the particle position.
        /// </summary>
        int i;
        /// <summary>
        /// Latches true, so the discs keep appearing after the player leaves the height band.
        /// </summary>
        bool playerInRange;
        public bool showDoor;
        public bool openDoor;
        /// <summary>
        /// Door rise speed of 6 * scale units per unit of time.
        /// </summary>
        float openRate;
        /// <summary>
        /// Starts at zero. Only Y is lowered as the door rises, and X stays 0 and serves as the
        /// centre for the shake.
        /// </summary>
        Vector2 doorLoc;
        /// <summary>
        /// Accumulates time between door shake jitters.
        /// </summary>
        float doorTime;
        bool doorOpen;
        
        public Quail2D.cSpriteSheet sheet;
        public int spriteSeq;


        void Initialize()
        {
            scale = Game1.instance.scale;

            sprite = new Quail2D.cSprite();
            sprite.Init(Game1.instance.snakeShrine, 0, 0, 0);

            eye1 = new Quail2D.cSprite();
            eye2 = new Quail2D.cSprite();
            // Offsets are given in unscaled art pixels times scale. The eyes sit at ±31 and eye2
            // is flipped to mirror eye1.
            eye1.Init(Game1.instance.objects16x16, -31 * scale, -92 * scale, 36);
            eye2.Init(Game1.instance.objects16x16, 31 * scale, -92 * scale, 36);
            eye2.HorzFlip = true;
            
            girl = new Quail2D.cSprite();
            girl.Init(Game1.instance.girlA, 0, -12 * scale, 8);

            frame = new Quail2D.cSprite();
            // frame, back and door share one offset, so the door lines up within the frame as it
            // slides.
            frame.Init(Game1.instance.objects32x32, (0), (-9 * scale), 16);
            back = new Quail2D.cSprite();
            back.Init(Game1.instance.objects32x32, (0), (-9 * scale), 19);

            door = new Quail2D.cSprite();
            door.Init(Game1.instance.objects32x32, (0), (-9 * scale), 18);


            platDelay = 0.5f;
            drawGirl = true;
            openRate = 6 * scale;
    }
       
		void Update()
		{
			time = Quail2D.Core.TimeElapsed;
			handled = false;

            Vector2 playerLoc = Game1.instance.tinyBCollection.GameObjectsList[0].Location;
            // The disc timer waits for the wizard's death, and keeps counting down between discs
            // afterwards.
            if (Game1.instance.wizardCollection.GameObjectsList[myWizard].dead == true)
            {//start the platform timer, don't want to start until the wizard is dead.
                platDelay -= time;
            }

            if(gotPlats == false && platDelay <= 0)
            {
                // The band is taken from snakeShrineCollection element 0, not from this instance.
                // With scale 3 it spans shrine Y - 384 to shrine Y + 192.
                if ((playerLoc.Y >= Game1.instance.snakeShrineCollection.GameObjectsList[0].Location.Y - 128 * scale &&
                    playerLoc.Y <= Game1.instance.snakeShrineCollection.GameObjectsList[0].Location.Y + 64 * scale) || playerInRange == true)
                {//this is for the player to start collecting the sacred discs
                    //first we will set the tile to the disk, then move onto the particle
                    playerInRange = true;
                    // Assumes 48-unit tiles on layer 1. i = 0..4 gives columns (X - 96)/48 through
                    // (X + 96)/48, so with X = 480 these are columns 8 to 12 centred on the
                    // shrine.
                    Game1.instance.myLevel.Layers[1].TileMap.Map[(int)((Location.X + (i - 2) * 48) / 48), (int)(Location.Y / 48)].TileID = 205;

                    for (int s = 0; s < 15; s++)
                    {//this makes the particles
                        pParticle tempP = new pParticle();
                        // The offset -96 + i*48 equals (i - 2) * 48, the same one used for the
                        // tile, so each burst appears at the column it fills.
                        tempP.Location = new Vector2(Location.X - 96 + i * 48, Location.Y + 1 * 16);
                        tempP.sheet = Game1.instance.objects16x16;
                        tempP.spriteSeq = 11;
                        tempP.angle = 25 * s;
                        tempP.speed = Quail2D.Core.RandomFloat(30, 45) * scale;
                        tempP.alpha = 300;
                        tempP.alphaDecay = Quail2D.Core.RandomFloatRange(280, 350);

                        // The returned key indexes particleCollection, so the random flips are
                        // applied to the stored particle.
                        int pkey = Quail2D.Core.GameObjects.AddGameObject<pParticle>(ref tempP, Game1.instance.myLevel.Layers[1]);
                        Game1.instance.particleCollection.GameObjectsList[pkey].sprite.HorzFlip = Quail2D.Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[pkey].sprite.VertFlip = Quail2D.Core.RandomChance(50);
                    }
                    i++;
                    // After the fifth disc no more are placed. The discs come about 0.5 apart, so
                    // all five take roughly two seconds from the first.
                    if (i >= 5)
                    {
                        gotPlats = true;
                    }
                    platDelay = 0.5f;
                    Game1.SFX.PlayVolume(Game1.SFX.bombSplode, MasterVolume.SoundEffectVolume / 6);
                }
            }
            // The girl starts at -12 * scale and travels 27 * scale at 60 * scale per unit of
            // time, which takes about 0.45.
            if (gotPlats == true && girl.SpriteTransform.Y < 15 * scale)
            {//if we got all the platforms, and iether the player as killed the wizard or went past his shot.. lol
                //this will make the girl move downward
                girl.SpriteTransform.Y += 60 * scale * time;
            }
            else if (girl.SpriteTransform.Y >= 15 * scale && girl.AnimationSequence != 12){
                //this should be when she finally hits bottom, so we need to make sure 
                //she doesn't continue to move, so we will cap her Y value when it gets here
                 girl.SpriteTransform.Y = 15 * scale;
                //run his "scrambling animation"
                //have a timer so this isn't continuous
                girl.RunAnimation(11);
                // girlTimer is never reset, so once it passes 0.75 animation 12 is requested and
                // this branch stops matching.
                girlTimer += time;
                //after a few seconds run the last of her animation
                if (girlTimer >= 0.75f)
                {
                    girl.RunAnimation(12);
                }
            }
            
            else if (girl.AnimationSequence == 12 && girl.IsAnimating() == false && drawGirl == true)
            {//this should be after her animation, so remove it, and make the extra door thing appear
                // Cleared at once so that this branch, and the oGirlA spawn, happen only once.
                drawGirl = false;

                oGirlA tempG = new oGirlA();
                tempG.Location =(new Vector2(Location.X, Location.Y));
                Quail2D.Core.GameObjects.AddGameObject<oGirlA>(ref tempG, Layer);
                readyForDoor = true;
            }
            else if (playerLoc.X > this.Location.X)
            {
                girl.HorzFlip = true;
            }
            else
            {
                girl.HorzFlip = false;
            }
            if (Game1.instance.wizardCollection.GameObjectsList[myWizard].dead == false)
            {//is the wizard still alive? ok lets run the girl up.
                if (gotPlats == false)
                {
                    girlStruggleTime += time;

                    // While the timer is at or above 0, animation 8 runs. After animation 9
                    // starts, the timer is reset to -4 to -2, so 9 plays for 2 to 4 units before 8
                    // resumes. Animation 9 returns after 3 more units.
                    if (girlStruggleTime >= 0)
                    {
                        girl.RunAnimation(8);
                    }

                    if (girlStruggleTime >= 3 && girl.AnimationSequence != 9)
                    {
                        girl.RunAnimation(9);
                        girlStruggleTime = Quail2D.Core.RandomFloat(-4f, -2f);
                    }
                }
            }
            
            if (showDoor == true)
            {
                // Starts the loop only if nothing is held in the shared Game1.instance.ambient and
                // the door is not yet open, so the sound is not stacked.
                if (Game1.instance.ambient == null && doorOpen == false)
                {//scary sound, make it loop
                    Game1.instance.ambient = Game1.SFX.PlayLooping(Game1.SFX.wallDoor, MasterVolume.SoundEffectVolume / 2);
                }
                if (frame.AnimationSequence == 17)
                {
                    // This local i hides the disc counter field, so the loop leaves that counter
                    // unchanged.
                    for (int s = 20, i = 0; i < s; i++)
                    {
                        Quail2D.Core.RandomFloat(0, s / 360);
                        pParticle tempP = new pParticle();
                        tempP.sheet = Game1.instance.objects16x16;
                        tempP.spriteSeq = 11;
                        tempP.angle = 270;
                        tempP.speed = Quail2D.Core.RandomFloat(40, 60) * scale;
                        // The last particle is placed exactly at Location. The others scatter
                        // within ±10 * scale in X and up to 15 * scale above Y - 5.
                        if (i == s - 1)
                        {
                            tempP.Location = (this.Location);
                        }
                        else
                        {
                            tempP.Location = new Vector2(Location.X + Quail2D.Core.RandomFloat(-10 * scale, 10 * scale), Location.Y - 5 + Quail2D.Core.RandomFloat(-15 * scale, 0));
                        }
                        tempP.alpha = 240;
                        tempP.alphaDecay = Quail2D.Core.RandomFloatRange(255, 255);
                        int pkey = Quail2D.Core.GameObjects.AddGameObject<pParticle>(ref tempP, Layer);
                        Game1.instance.particleCollection.GameObjectsList[pkey].sprite.HorzFlip = Quail2D.Core.RandomChance(50);
                        Game1.instance.particleCollection.GameObjectsList[pkey].sprite.VertFlip = Quail2D.Core.RandomChance(50);
                    }
                }
                frame.RunAnimation(16);
            }
            else
            {
                frame.RunAnimation(17);
            }

            //here we process the door if it is open and visible
            if (openDoor == true && showDoor == true && doorOpen == false && doorLoc.Y > -15 * scale)
            {
                doorLoc.Y -= time * openRate;
                door.SpriteTransform.Y = (-9 * scale) + doorLoc.Y;
                doorTime += time;

                // About every 0.1, the door is jittered by up to ±1 in X and Y to shake it.
                if (doorTime > 0.1f)
                {
                    door.SpriteTransform.Y = (-9 * scale) + doorLoc.Y + Quail2D.Core.RandomFloat(-1, 1);
                    door.SpriteTransform.X = doorLoc.X + Quail2D.Core.RandomFloat(-1, 1);
                    doorTime = 0;
                }

                if (doorLoc.Y <= -15 * scale)
                {
                    // Snaps to the exact end position and clears any shake left on X.
                    door.SpriteTransform.Y = (-9 * scale) + (-15 * scale);
                    door.SpriteTransform.X = 0;
                    doorOpen = true;
                    //we need to turn off the ambient noise, or it is stuck in purgatory ;)
                    oRoomExit tempR = new oRoomExit();
                    tempR.Location = (new Vector2(Location.X, Location.Y - 5 * scale));
                    tempR.exit = true;
                    // The exit goes on level layer 1, just above the shrine. Its collision box top
                    // is then raised to -32 * scale through the returned key.
                    int key = Quail2D.Core.GameObjects.AddGameObject<oRoomExit>(ref tempR, Game1.instance.myLevel.Layers[1]);
                    Game1.SFX.StopLoopingSound(ref Game1.instance.ambient);
                    Game1.instance.roomExitCollection.GameObjectsList[key].CollisionBox.Y1 = -32 * scale;

                }
            }
            
            sprite.Update();
            frame.Update();
            door.Update();
            back.Update();

            eye1.Update();
            eye2.Update();
            girl.Update();

            // Starts from the main sprite and grows to cover the eyes and the girl. The frame,
            // back and door sprites are not included.
            sprite.SetBoundingBox(ref BoundingBox);
            eye1.ExpandBoundingBox(ref BoundingBox);
            eye2.ExpandBoundingBox(ref BoundingBox);
            girl.ExpandBoundingBox(ref BoundingBox);
		}
		
		void Draw()
		{
            // Drawn back to front, so the door shows behind the shrine sprite and the frame covers
            // both.
            back.Draw();
            door.Draw();
			sprite.Draw();
            eye1.Draw();
            eye2.Draw();
            frame.Draw();
            if(drawGirl == true)
            {//why keep running something if it's no longer on screen?
                //if we are already finished getting her out, stop drawing her
                girl.Draw();
            }
			var blC = (CollisionBox + Quail2D.Display.LocalLocation.Value);
		}
		
		////////////////////////////////////////////////////////////////////////////////
		// Don't modify the code below this line unless you're sure you know what you are doing!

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
			return this.Destroy;
		}

		public bool Internal_GetTeleport()
		{
			return this.Teleport;
		}

		public void Internal_GetLocation(out Vector2 Location)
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

		public Quail2D.cGameObjectCollectionBase Internal_GetParentCollection()
		{
			return ParentCollection;
		}

		public void Internal_Initialize(Quail2D.cGameObjectCollection<pSnakeShrine> ParentCollection, Quail2D.cLayer Layer)
		{
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;
			// -1 is the starting value before the engine stores a previous index.
			this.PrevObjectIndex = -1;
			this.Teleport = true;

			Initialize();
			
			// Set after Initialize, so the first collision pass starts from the spawn Location.
			OldLocation = Location;
		}

		public void Internal_Kill()
		{
		}
		
		public void Internal_PrepareForCollision()
		{
			// Rewinds to the start of the frame, so the step movement can be re-applied and
			// checked against tiles.
			Location = OldLocation;
		}

		public void Internal_DoCollisionStepMovement()
		{
			// One step is 1/NumberOfCollisionSteps of the frame's movement.
			Location += CollisionStepMovement;
		}
		
		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
		{
			// World-space box, built from CollisionBox offset by Location.
			Quail2D.BoundingBox2D box = new Quail2D.BoundingBox2D(ref CollisionBox, ref Location);
			
			// Tile checks are skipped unless the collection enables them, a tile map exists and
			// the object has moved.
			if (ParentCollection.CollideWithTileMap == true &&
			    Layer.TileMap != null &&
			    Location != OldLocation)
			{
				var tileMap = Layer.TileMap;
				var tileSet = tileMap.TileSet;
				
				int tileWidth = tileSet.TileWidth;
				int tileHeight = tileSet.TileHeight;
				
				bool done = false;
				while (done == false)
				{
					// Casting truncates toward zero, so negative coordinates land on tile 0, and
					// the clamps below keep all indices inside the map.
					var minTileX = (int)box.X1 / tileWidth;
					var minTileY = (int)box.Y1 / tileHeight;
					var maxTileX = (int)box.X2 / tileWidth;
					var maxTileY = (int)box.Y2 / tileHeight;
					
					if (minTileX < 0) minTileX = 0;
					if (minTileY < 0) minTileY = 0;
					if (maxTileX >= tileMap.Width) maxTileX = tileMap.Width-1;
					if (maxTileY >= tileMap.Height) maxTileY = tileMap.Height-1;
					
					// Rows plus columns is an upper bound on the edge tiles collected below, so
					// the shared buffer is grown only when it is too small.
					int count = (maxTileY - minTileY + 1) + (maxTileX - minTileX + 1);
					if (Quail2D.Core.TilesToCheck.Length < count)
					{
						Quail2D.Core.TilesToCheck = new Point[count];
					}

					int n = 0;
					// Only leading edges are tested. For example, moving right and down over tiles
					// x 3..5 and y 7..8 collects column 5 (y 7, 8) and row 8 (x 3..4), so the
					// corner tile is not added twice.
					if (CollisionStepMovement.X > 0)
					{
						for (int y=minTileY; y<=maxTileY; y++)
						{
							Quail2D.Core.TilesToCheck[n++] = new Point(maxTileX, y);
						}
					}
					else if (CollisionStepMovement.X < 0)
					{
						for (int y=minTileY; y<=maxTileY; y++)
						{
							Quail2D.Core.TilesToCheck[n++] = new Point(minTileX, y);
						}
					}
					if (CollisionStepMovement.Y > 0)
					{
						for (int x = (CollisionStepMovement.X >= 0) ? minTileX : minTileX + 1; x <= ((CollisionStepMovement.X <= 0) ? maxTileX : maxTileX - 1); x++)
						{
							Quail2D.Core.TilesToCheck[n++] = new Point(x, maxTileY);
						}
					}
					else if (CollisionStepMovement.Y < 0)
					{
						for (int x = (CollisionStepMovement.X >= 0) ? minTileX : minTileX + 1; x <= ((CollisionStepMovement.X <= 0) ? maxTileX : maxTileX - 1); x++)
						{
							Quail2D.Core.TilesToCheck[n++] = new Point(x, minTileY);
						}
					}
					
					done = true;
					for (int i=0; i<n && done != false; i++)
					{
						int x = Quail2D.Core.TilesToCheck[i].X;
						int y = Quail2D.Core.TilesToCheck[i].Y;
						
						if (tileMap.Map[x, y].TileID != Quail2D.cTileMap.BLANK_TILE)
						{
							var solidity = tileSet.TileList[tileMap.Map[x, y].TileID].Solidity;

							if (solidity == Quail2D.eTileSolidity.Solid)
							{
								float hDepth;
								if (CollisionStepMovement.X > 0)
								{
									// Signed penetration depths: the amount Location must move to
									// back out of the tile along each axis.
									hDepth = -(box.X2 - x * tileWidth);
								}
								else
								{
									hDepth = ((x + 1) * tileWidth) - box.X1;
								}

								float vDepth;
								if (CollisionStepMovement.Y > 0)
								{
									vDepth = -(box.Y2 - y * tileHeight);
								}
								else
								{
									vDepth = ((y + 1) * tileHeight) - box.Y1;
								}
								
								// Each time says how many steps' worth of movement the overlap on
								// that axis represents. The axis with the smaller time is pushed
								// out. For example, step (4, 4) with hDepth -2 and vDepth -6 gives
								// 0.5 against 1.5, so X is pushed by -2 minus the bias.
								float xTime = (CollisionStepMovement.X == 0) ? float.MaxValue : Math.Abs(hDepth / CollisionStepMovement.X);
								float yTime = (CollisionStepMovement.Y == 0) ? float.MaxValue : Math.Abs(vDepth / CollisionStepMovement.Y);
								
								if (CollisionStepMovement.X != 0 && CollisionStepMovement.Y > 0)
								{
									// If a solid tile sits above the one hit while moving down
									// diagonally, this tile's top face is covered, so a vertical
									// push is ruled out.
									if (y-1 >= 0 && tileMap.Map[x, y-1].TileID != Quail2D.cTileMap.BLANK_TILE)
									{
										var solidityAbove = tileSet.TileList[tileMap.Map[x, y-1].TileID].Solidity;
										if (solidityAbove == Quail2D.eTileSolidity.Solid)
										{
											yTime = float.MaxValue;
										}
									}
								}
								else if (CollisionStepMovement.X != 0 && CollisionStepMovement.Y < 0)
								{
									if (y+1 < tileMap.Height && tileMap.Map[x, y+1].TileID != Quail2D.cTileMap.BLANK_TILE)
									{
										var solidityBelow = tileSet.TileList[tileMap.Map[x, y+1].TileID].Solidity;
										if (solidityBelow == Quail2D.eTileSolidity.Solid)
										{
											yTime = float.MaxValue;
										}
									}
								}
								
								if (CollisionStepMovement.Y != 0 && CollisionStepMovement.X > 0)
								{
									// Likewise, a solid neighbour on the trailing side covers this
									// tile's side face, so a horizontal push is ruled out.
									if (x-1 >= 0 && tileMap.Map[x-1, y].TileID != Quail2D.cTileMap.BLANK_TILE)
									{
										var solidityLeft = tileSet.TileList[tileMap.Map[x-1, y].TileID].Solidity;
										if (solidityLeft == Quail2D.eTileSolidity.Solid)
										{
											xTime = float.MaxValue;
										}
									}
								}
								else if (CollisionStepMovement.Y != 0 && CollisionStepMovement.X < 0)
								{
									if (x+1 < tileMap.Width && tileMap.Map[x+1, y].TileID != Quail2D.cTileMap.BLANK_TILE)
									{
										var solidityRight = tileSet.TileList[tileMap.Map[x+1, y].TileID].Solidity;
										if (solidityRight == Quail2D.eTileSolidity.Solid)
										{
											xTime = float.MaxValue;
										}
									}
								}
								
								if (xTime < yTime)
								{
									Location.X += hDepth + (CollisionStepMovement.X > 0 ? -Quail2D.Core.CollisionResponseBias : Quail2D.Core.CollisionResponseBias);
								}
								else
								{
									Location.Y += vDepth + (CollisionStepMovement.Y > 0 ? -Quail2D.Core.CollisionResponseBias : Quail2D.Core.CollisionResponseBias);
								}
								
								// After any push the tile range is rebuilt from the new Location,
								// and the loop repeats until no solid tile overlaps.
								done = false;
								break;
							}
							else if (solidity == Quail2D.eTileSolidity.OneWayTop)
							{
								// One-way tiles only stop downward movement in the bottom tile
								// row, and only if the box bottom was at or above the tile top
								// before this step.
								if (CollisionStepMovement.Y > 0)
								{
									if (y == maxTileY)
									{
										if (box.Y2 - CollisionStepMovement.Y <= y * tileHeight)
										{
											// Traces X back along the step to the moment the
											// bottom crossed the tile top. Dividing by Y is only
											// reached when Y is above zero.
											float xAtPlatTop = Location.X - (CollisionStepMovement.X / CollisionStepMovement.Y) * (box.Y2 - y*tileHeight);

											if (((xAtPlatTop + CollisionBox.X1 < (x+1)*tileWidth && xAtPlatTop + CollisionBox.X2 > x*tileWidth)))
											{
												// Rests the box bottom on the tile top, lifted by
												// the bias so that the next pass does not hit it
												// again.
												Location.Y = y*tileHeight - CollisionBox.Y2 - Quail2D.Core.CollisionResponseBias;
												done = false;
												break;
											}
										}
									}
								}
							}
						}
					}
					
					// Refreshes the world box from the moved Location before the next pass.
					box.Set(ref CollisionBox, ref Location);
				}
			}
			
			if (ParentCollection.CollideWithObjectTypes != null)
			{
				foreach (var item in ParentCollection.CollideWithObjectTypes)
				{
					// Each listed object type's collection tests this object on the same layer,
					// receiving it by ref.
					Quail2D.Core.GameObjects.GameObjectCollections[item].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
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
			// Update here never assigns Location, so the step movement stays zero unless other
			// code moves the shrine.
			OldLocation = Location;
			
			Update();
			
			// A teleport aligns OldLocation with Location, so the jump gets no step movement and
			// is not swept through tiles.
			if (Teleport != false)
			{
				Teleport = false;
				OldLocation = Location;
			}
			
			// For example, a move of (12, 0) with 4 collision steps gives a step of (3, 0).
			CollisionStepMovement = (Location != OldLocation) ? (Location - OldLocation) / Quail2D.Core.NumberOfCollisionSteps : Vector2.Zero;
		}

		public void Internal_Draw()
		{
			// Draw reads LocalLocation back to offset the collision box.
			Quail2D.Display.LocalLocation = Location;
			Draw();
		}
		
		/// <summary>
		/// Empty, so being reported in a collision with another object has no effect on the shrine.
		/// </summary>
		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, Quail2D.IGameObject<U>
		{
			
		}
		////////////////////////////////////////////////////////////////////////////////
	}
}
