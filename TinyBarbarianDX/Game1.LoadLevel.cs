/*
 * Unloads the previous level, loads the named one and points the camera at it, then builds the
 * level's game objects in three passes. The first pass reads marker tile IDs from the hidden layer
 * 0 and spawns the matching object for each. The second pass scans the visible layer 1 for
 * tileset-specific scenery tiles, such as chains and spikes, that also need an active object. The
 * third pass adds level rule objects. Every object is attached to layer 1, and every position is
 * built from the scale field. Along the way the method writes shared fields such as smashTileSeq,
 * exitLoc, enterLoc and totalDiamonds, and reads flags such as storeCat, gotDiamond,
 * playerRespawn, fromBottom, treeOfWoe, hall and xanadu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        // *********************  LEVEL SPAWNING ******************
        public void LoadLevel(string newLevelName)
        {
            // On the first call no level name has been stored yet, so the unload is skipped. On
            // later calls the previous level is unloaded by its stored name before the new one is
            // loaded. Passing the current name again still unloads it first, then loads it by that
            // same name.
            if (currentLevelName != null)
            {
                Core.Levels.Unload(currentLevelName);
            }

            // The new level replaces myLevel and its name is stored at once. Every later name test
            // in this method ("hall", "Pal_Z", "Dest") therefore checks the incoming level, and
            // the next call knows which level to unload.
            myLevel = Core.Levels.Load(newLevelName);
            currentLevelName = newLevelName;
            // The camera is handed the new level before any objects are spawned, so it never keeps
            // a reference to the unloaded one.
            mainCamera.Level = myLevel;
            // Scale multiplies every pixel offset below, so a 16-pixel tile spans 16 * 3 = 48
            // world units. It must be set before the scans, because every Location is computed
            // from it. For example, a centered object in column x = 2 gets 2*16*3 + 8*3 = 96 + 24
            // = 120.
            scale = 3;      // This line here is a pain in the ass because every level wasn't built with scale in mind
            // Layer 1 receives every spawned object and is the layer read by the tileset passes
            // further down. The level must have at least two layers for these two lookups.
            cLayer layer = myLevel.Layers[1];
            // Layer 0 holds marker tiles whose IDs decide what to spawn. It is hidden so the
            // markers are not drawn, but its map data still drives the switch below.
            cLayer tileLayer = myLevel.Layers[0];
            tileLayer.Visible = false;

            // Here I'd decide which graphic tile the player uses after destroying tiles.
            if (layer.TileMap.TileSet == Core.TileSets.GetItem("Woe_foreground"))
            {
                smashTileSeq = 58;
            }
            // Dung_fore, heroes_fore and cliff_foreground all share sequence 59. Only
            // Woe_foreground uses 58.
            if (layer.TileMap.TileSet == Core.TileSets.GetItem("Dung_fore"))
            {
                smashTileSeq = 59;
            }
            if (layer.TileMap.TileSet == Core.TileSets.GetItem("heroes_fore"))
            {
                smashTileSeq = 59;
            }
            if (layer.TileMap.TileSet == Core.TileSets.GetItem("cliff_foreground"))
            {
                smashTileSeq = 59;
            }			

            // This test uses the name stored just above, so it is true only when "hall" itself is
            // being loaded. The heroes object is added to layer 1 before any marker objects.
            if (currentLevelName == "hall")
            {
                oHeroes heroes;											// This object draws the hall heroes in the hall of champions
                heroes = new oHeroes();
                Core.GameObjects.AddGameObject(ref heroes, layer);
            }

            // One counter is shared by every banner in the level. It restarts at 0 on each load
            // and advances per banner in scan order.
            int frame = 0;		// Determine it's a banner tile, it then need to decide what frame of banner to display.

            // Here we build the level.  Perhaps this needs to be structured better and certainly there's more generic ways to do this
            for (int y = 0; y < tileLayer.TileMap.Height; y++)
            {
                // The scan is row-major: all columns of a row come before the next row. "First" or
                // "last" marker in the comments below means first or last in this order. The
                // bounds come from layer 0's map.
                for (int x = 0; x < tileLayer.TileMap.Width; x++)
                {
                    // Each marker ID maps to one object type. IDs without a case, such as 26 and
                    // 40, fall through the switch and spawn nothing.
                    switch (tileLayer.TileMap.Map[x, y].TileID)
                    {
                        // Matching 44 explicitly makes it spawn nothing.
                        case 44: // This is for our own use and should never be drawn in our game.
                            break;

                        case 1:  // This if for the vertical chains
                            oChainV chainV;
                            chainV = new oChainV();
                            // Chains are centered in their tile: half a tile (8 px, scaled to 24)
                            // right and down from the tile's top-left corner.
                            chainV.Location = new Vector2((x * 16 * scale) + (8 * scale), (y * 16 * scale) + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainV, layer);
                            break;

                        case 2:  // Horizontal Chains
                            oChainH chainH;
                            chainH = new oChainH();
                            chainH.Location = new Vector2((x * 16 * scale) + (8 * scale), (y * 16 * scale) + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainH, layer);
                            break;

                        case 3:		// This is for Banners
                            oBanner banner;
                            banner = new oBanner();
                            // The banner anchor depends on HorzFlip. Flipped banners sit 9 px
                            // right and 2 px above the tile top; unflipped ones sit 6 px right and
                            // 3 px above. For example, an unflipped banner at tile (1, 2) gets x =
                            // 48 + 18 = 66 and y = 96 - 9 = 87.
                            banner.Location = new Vector2((x * 16 * scale) + ((tileLayer.TileMap.Map[x, y].HorzFlip ? 9 : 6) * scale), (y * 16 * scale) - ((tileLayer.TileMap.Map[x, y].HorzFlip ? 2 : 3) * scale));
                            // Each banner takes the counter's current value, then the counter
                            // moves on by 2. The first three banners found get offsets 0, 2 and 4.
                            banner.frameOffset = frame;
                            frame += 2;
                            Core.GameObjects.AddGameObject(ref banner, layer);
                            break;

                        case 4:  // This is for the Exit point of a room
                            oRoomExit roomExit;
                            bool rightSide;
                            rightSide = true;
                            // rightSide stays true unless the marker sits in the last column. That
                            // column count is read from layer 1's map, not from layer 0's.
                            if (x == layer.TileMap.Width - 1)
                            {
                                rightSide = false;
                            }
                            roomExit = new oRoomExit();
                            // When rightSide is true the exit object sits at the tile's left edge;
                            // otherwise it sits one tile further right, past the last column.
                            // Vertically it sits 17 px below the tile top, 1 px past the tile's
                            // bottom. For example, x = 19 in a 20-wide map gives 19*48 + 48 = 960.
                            roomExit.Location = new Vector2((x * 16 * scale) + (rightSide ? 0 : 16 * scale), (y * 16 * scale) + (17 * scale));
                            Core.GameObjects.AddGameObject(ref roomExit, layer);
                            // exitLoc lies 20 px right of the tile's left edge when rightSide is
                            // true, and 4 px left of it when false, at the tile's bottom edge (16
                            // px down). Continuing the example, x = 19 gives 912 - 12 = 900. Each
                            // exit marker overwrites exitLoc, so the last one in scan order wins.
                            exitLoc = new Vector2((x * 16 * scale) + ((rightSide ? 20 : -4) * scale), (y * 16 * scale) + (16 * scale));
                            // When fromBottom is set, only X is replaced, with the tile's center;
                            // the bottom-edge Y is kept.
                            if (fromBottom)
                            {
                                exitLoc.X = (x * 16 * scale) + (8 * scale);		// This is for the Cliff level, which has exits spread across the bottom.
                            }
                            break;

                        case 5:													// This is to help determine enterance point
                            oRoomExit roomExit2;
                            bool rightSide2;
                            rightSide2 = true;
                            // This mirrors the exit case: rightSide2 is false only for a marker in
                            // column 0, the map's left edge.
                            if (x == 0)
                            {
                                rightSide2 = false;
                            }
                            roomExit2 = new oRoomExit();
                            // In column 0 the object sits at x = 0, the map's left edge. In any
                            // other column it sits one tile to the right of the marker's left
                            // edge.
                            roomExit2.Location = new Vector2((x * 16 * scale) + (rightSide2 ? 16 * scale : 0), (y * 16 * scale) + (17 * scale));
                            // This object has its exit flag set true. The object made for ID 4
                            // does not have this flag set here.
                            roomExit2.exit = true;
                            Core.GameObjects.AddGameObject(ref roomExit2, layer);
                            // For column 0, enterLoc.X = 20 * 3 = 60, inside the map. For other
                            // columns it lies 4 px left of the tile's left edge, at the tile's
                            // bottom. Like exitLoc, the last entrance marker scanned wins.
                            enterLoc = new Vector2((x * 16 * scale) + ((rightSide2 ? -4 : 20) * scale), (y * 16 * scale) + (16 * scale));
                            break;

                        case 6: // Cobra
                            oCobra cobra;
                            cobra = new oCobra();
                            // Ground units are anchored one unit above the tile's bottom edge: 16
                            // * scale - 1 = 47, with the 1 left unscaled. A cobra in row 2 gets y
                            // = 96 + 47 = 143.
                            cobra.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            Core.GameObjects.AddGameObject(ref cobra, layer);
                            break;

                        case 7: // Sidewinder
                            oSideWinder sidewinder;
                            sidewinder = new oSideWinder();
                            // Here an unscaled 16 is subtracted, so the sidewinder sits 48 - 16 =
                            // 32 units below the tile top instead of 47.
                            sidewinder.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 16));
                            Core.GameObjects.AddGameObject(ref sidewinder, layer);
                            break;

                        case 8: // Vulture
                            oVulture vulture;
                            vulture = new oVulture();
                            vulture.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (8 * scale));
                            // facing is 1 when the marker tile is horizontally flipped and -1
                            // otherwise. Every other case that sets facing uses the same rule.
                            vulture.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            Core.GameObjects.AddGameObject(ref vulture, layer);
                            break;

                        case 9: // Footman
                            oFootman footman;
                            footman = new oFootman();
                            footman.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            // IDs 9, 10 and 11 all create oFootman and differ only in which flag
                            // is set: charger here, tosser for 10, poker for 11. Each gets exactly
                            // one of the three in this method.
                            footman.charger = true;
                            footman.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            Core.GameObjects.AddGameObject(ref footman, layer);
                            break;

                        case 10: // Footman Tosser
                            oFootman footman2;
                            footman2 = new oFootman();
                            footman2.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            footman2.tosser = true;
                            footman2.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            Core.GameObjects.AddGameObject(ref footman2, layer);
                            break;

                        case 11: // Footman with spear
                            oFootman footman3;
                            footman3 = new oFootman();
                            footman3.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            footman3.poker = true;
                            footman3.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            Core.GameObjects.AddGameObject(ref footman3, layer);
                            break;

                        case 12: // Footman Sword
                            oSwordFootman footman4;
                            footman4 = new oSwordFootman();
                            footman4.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            footman4.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            Core.GameObjects.AddGameObject(ref footman4, layer);
                            break;

                        case 13:	// Gnome
                            oGnome gnome;
                            gnome = new oGnome();
                            gnome.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            gnome.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            Core.GameObjects.AddGameObject(ref gnome, layer);
                            break;

                        case 14:	// Cat
                            oCat cat;
                            cat = new oCat();
                            // The cat's anchor uses 15 * scale - 1 = 44, three units higher than
                            // the 47 used by other walkers.
                            cat.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (15 * scale - 1));
                            cat.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            // The cat is always created and positioned, but it is added to the
                            // layer only while storeCat is false. Otherwise this method drops it
                            // without adding it.
                            if (storeCat == false)
                            {
                                Core.GameObjects.AddGameObject(ref cat, layer);
                            }
                            break;

                        case 15:	// Grabby
                            oGrabby grabby;
                            grabby = new oGrabby();
                            // Grabby sits exactly on the tile's bottom edge (48 below the top),
                            // without the -1 used by walkers.
                            grabby.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale));
                            Core.GameObjects.AddGameObject(ref grabby, layer);
                            break;

                        case 16:		// Smash tiles
                            oSmashTile smashTile;
                            smashTile = new oSmashTile();
                            // Smash tiles are centered in their tile, like chains.
                            smashTile.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref smashTile, layer);
                            break;

                        case 17:		// Door to bonus round (special smash tile)
                            oSpecialSmashTile specialSmashTile;
                            specialSmashTile = new oSpecialSmashTile();
                            specialSmashTile.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref specialSmashTile, layer);
                            break;

                        case 18:		// Drop ENEMY drop
                            oDropBlock dropBlock;
                            dropBlock = new oDropBlock();
                            // The drop block is centered horizontally but anchored at the tile's
                            // top edge.
                            dropBlock.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale);
                            Core.GameObjects.AddGameObject(ref dropBlock, layer);
                            break;

                        case 19:		// Fanatic
                            oFanatic fanatic;
                            fanatic = new oFanatic();
                            fanatic.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            // IDs 19 and 25 both create oFanatic and differ only by snakeInside:
                            // false here, true for 25.
                            fanatic.snakeInside = false;
                            Core.GameObjects.AddGameObject(ref fanatic, layer);
                            break;

                        case 20:		// Beholder
                            oBeholder beholder;
                            beholder = new oBeholder();
                            // The vertical offset here is an unscaled 8, so the beholder sits 8
                            // units below the tile top rather than the 24 used to center other
                            // objects.
                            beholder.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (8));
                            Core.GameObjects.AddGameObject(ref beholder, layer);
                            break;

                        case 21:		// Pot of coins
                            oSmashTile coins;
                            coins = new oSmashTile();
                            coins.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (8 * scale));
                            // IDs 21 to 24 all reuse oSmashTile centered in the tile, each setting
                            // a different content flag: coins, bigFood, food or diamond.
                            coins.coins = true;
                            Core.GameObjects.AddGameObject(ref coins, layer);
                            break;

                        case 22:		// Pile of Food
                            oSmashTile bigFood;
                            bigFood = new oSmashTile();
                            bigFood.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (8 * scale));
                            bigFood.bigFood = true;
                            Core.GameObjects.AddGameObject(ref bigFood, layer);
                            break;

                        case 23:		// Basket of Food
                            oSmashTile food;
                            food = new oSmashTile();
                            food.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (8 * scale));
                            food.food = true;
                            Core.GameObjects.AddGameObject(ref food, layer);
                            break;

                        case 24:		// Diamond
                            oSmashTile diamond;
                            diamond = new oSmashTile();
                            diamond.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (8 * scale));
                            // The diamond smash tile is always added. Its diamond flag is set only
                            // while gotDiamond is false, so after the diamond is collected the
                            // tile still appears without that flag.
                            if (gotDiamond == false)
                            {													// If the player hasn't collected this diamond in this area, we SPAWN the diamond
                                diamond.diamond = true;
                                // totalDiamonds is not reset in this method. It grows only on a
                                // load where playerRespawn is false, so reloading the level on a
                                // respawn does not add the same diamonds again.
                                if (playerRespawn == false)
                                {
                                    totalDiamonds++;						// If the player is respawning, we don't need to count how many diamonds in the level
                                }
                            }
                            Core.GameObjects.AddGameObject(ref diamond, layer);
                            break;

                        case 25:		// Inside fanatic
                            oFanatic fanatic2;
                            fanatic2 = new oFanatic();
                            fanatic2.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            fanatic2.snakeInside = true;
                            Core.GameObjects.AddGameObject(ref fanatic2, layer);
                            break;

                        case 27:		// Crawl footman
                            oCrawlFootman crawlFootman;
                            crawlFootman = new oCrawlFootman();
                            crawlFootman.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            crawlFootman.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            Core.GameObjects.AddGameObject(ref crawlFootman, layer);
                            break;

                        case 28:		// Small Coin
                            oItem smallCoin;
                            smallCoin = new oItem();
                            // Small coins sit 13 px below the tile top (39 units), lower than the
                            // big coin at 12 px and the meats at 11 px.
                            smallCoin.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (13 * scale));
                            smallCoin.smallCoin = true;
                            Core.GameObjects.AddGameObject(ref smallCoin, layer);
                            break;

                        case 29:		// 2 Small Coins
                            oItem smallCoin2;
                            smallCoin2 = new oItem();
                            smallCoin2.smallCoin = true;
                            // The two coins sit at 12 px and 4 px across the tile, 4 px each side
                            // of center; in column 0 that is x = 36 and x = 12. The same variable
                            // is added twice, with its Location changed before each call.
                            smallCoin2.Location = new Vector2(x * 16 * scale + (12 * scale), y * 16 * scale + (13 * scale));
                            Core.GameObjects.AddGameObject(ref smallCoin2, layer);
                            smallCoin2.Location = new Vector2(x * 16 * scale + (4 * scale), y * 16 * scale + (13 * scale));
                            Core.GameObjects.AddGameObject(ref smallCoin2, layer);
                            break;

                        case 30:		// 3 small coins
                            oItem smallCoin3;
                            smallCoin3 = new oItem();
                            smallCoin3.smallCoin = true;
                            // The three coins sit at 8, 2 and 14 px across the tile; in column 0
                            // that is x = 24, 6 and 42, all 39 units below the tile top.
                            smallCoin3.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (13 * scale));
                            Core.GameObjects.AddGameObject(ref smallCoin3, layer);
                            smallCoin3.Location = new Vector2(x * 16 * scale + (2 * scale), y * 16 * scale + (13 * scale));
                            Core.GameObjects.AddGameObject(ref smallCoin3, layer);
                            smallCoin3.Location = new Vector2(x * 16 * scale + (14 * scale), y * 16 * scale + (13 * scale));
                            Core.GameObjects.AddGameObject(ref smallCoin3, layer);
                            break;

                        case 31:		// Big coin
                            oItem bigCoin;
                            bigCoin = new oItem();
                            // The big coin uses the same oItem class as the small coins, set apart
                            // by its bigCoin flag and a 12 px vertical offset.
                            bigCoin.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (12 * scale));
                            bigCoin.bigCoin = true;
                            Core.GameObjects.AddGameObject(ref bigCoin, layer);
                            break;

                        case 32:		// Big meat
                            oItem bigMeat;
                            bigMeat = new oItem();
                            // Both meats use oItem at 11 px down and differ only by the bigMeat or
                            // smallMeat flag.
                            bigMeat.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (11 * scale));
                            bigMeat.bigMeat = true;
                            Core.GameObjects.AddGameObject(ref bigMeat, layer);
                            break;

                        case 33:		// Small Meat
                            oItem smallMeat;
                            smallMeat = new oItem();
                            smallMeat.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (11 * scale));
                            smallMeat.smallMeat = true;
                            Core.GameObjects.AddGameObject(ref smallMeat, layer);
                            break;

                        case 34:		// Lotus Plant Y
                            oLotus lotusY;
                            lotusY = new oLotus();
                            // Vertically the lotus is centered. With HorzFlip it sits on the
                            // tile's right edge (16 px) at angle 180; otherwise it sits on the
                            // left edge at angle 0.
                            lotusY.Location = new Vector2(x * 16 * scale + ((tileLayer.TileMap.Map[x, y].HorzFlip ? 16 : 0) * scale), (y * 16 * scale) + (8 * scale));
                            lotusY.angle = tileLayer.TileMap.Map[x, y].HorzFlip ? 180 : 0;
                            Core.GameObjects.AddGameObject(ref lotusY, layer);
                            break;

                        case 35:		// Lotus Plant X
                            oLotus lotusX;
                            lotusX = new oLotus();
                            // Horizontally this lotus is centered. With VertFlip it sits on the
                            // tile's top edge at angle 90; otherwise it sits on the bottom edge at
                            // angle 270.
                            lotusX.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + ((tileLayer.TileMap.Map[x, y].VertFlip ? 0 : 16) * scale));
                            lotusX.angle = tileLayer.TileMap.Map[x, y].VertFlip ? 90 : 270;
                            Core.GameObjects.AddGameObject(ref lotusX, layer);
                            break;

                        case 36: // Bee
                            oBee bee;
                            bee = new oBee();
                            bee.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (8 * scale));
                            // The bee is centered in its tile and faces by the same HorzFlip rule
                            // as the walkers.
                            bee.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            Core.GameObjects.AddGameObject(ref bee, layer);
                            break;

                        case 37: // Ape
                            oApe ape;
                            ape = new oApe();
                            // The ape uses the standard ground anchor, 47 units below the tile
                            // top.
                            ape.Location = new Vector2(x * 16 * scale + (8 * scale), y * 16 * scale + (16 * scale - 1));
                            ape.facing = tileLayer.TileMap.Map[x, y].HorzFlip ? 1 : -1;
                            Core.GameObjects.AddGameObject(ref ape, layer);
                            break;

                        case 38:	// Spike Bush
                            oSpike spikeBush;
                            spikeBush = new oSpike();
                            spikeBush.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            // The spikeBush flag marks this oSpike apart from the plain spikes
                            // made in the tileset passes below. Those are anchored at the tile's
                            // bottom edge, not its center.
                            spikeBush.spikeBush = true;
                            Core.GameObjects.AddGameObject(ref spikeBush, layer);
                            break;

                        case 39:	// Invisible tile that spawns when the player enters the hall level
                            oHallWall hallWall;
                            hallWall = new oHallWall();
                            // The hall wall sits half a tile left of the tile's left edge (-24
                            // units) and at the tile's top edge.
                            hallWall.Location = new Vector2((x * 16 * scale) + -(8 * scale), y * 16 * scale);
                            Core.GameObjects.AddGameObject(ref hallWall, layer);
                            break;

                        case 41:	// Mini ship
                            oMiniShip ship;
                            ship = new oMiniShip();
                            // The ship is offset 8 px left of and above the tile's top-left
                            // corner. fromLeft is true exactly when the tile is horizontally
                            // flipped, and fromTop exactly when it is vertically flipped.
                            ship.Location = new Vector2((x * 16 * scale) + -(8 * scale), y * 16 * scale + -(8 * scale));
                            ship.fromLeft = tileLayer.TileMap.Map[x, y].HorzFlip ? true : false;
                            ship.fromTop = tileLayer.TileMap.Map[x, y].VertFlip ? true : false;
                            Core.GameObjects.AddGameObject(ref ship, layer);
                            break;

                        case 42:	// Spawn an autolauncher NOW (If the player is spawned outside of the screen somehow gameplay is broken otherwise)
                            oAutoLauncher autolauncher2;
                            autolauncher2 = new oAutoLauncher();
                            // IDs 42 and 43 both create a centered oAutoLauncher and differ only
                            // by which flag is set: rock here, platRock for 43.
                            autolauncher2.rock = true;
                            autolauncher2.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref autolauncher2, layer);
                            break;

                        case 43:	// Same as 42 but for the cliff level for the platform rock (You could probably have combined these two)
                            oAutoLauncher plat;
                            plat = new oAutoLauncher();
                            plat.platRock = true;
                            plat.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref plat, layer);
                            break;
                    }
                }
            }

            /* 	We're through the basic layer
             * 
             * 	We don't need to make special cases for each tileset's objects, for example the dung rat's do the same as the cats.  Also since these rules above are basic rules that apply to each level, 
             * 	they need to happen before we move on to the levelspecific rules.
             *  
             * ------------------------------------------------------*/

            // This is all the code for adding extra tiles that aren't in the main layers.  These are normally tiles that appear as part of the background that are also active.
            if (layer.TileMap.TileSet == Core.TileSets.GetItem("Woe_foreground"))
            {
                // The tileset passes read layer 1, the visible layer, not the hidden marker layer.
                // They give drawn scenery tiles an active object, and each pass runs only when
                // layer 1's tileset matches its name.
                for (int y = 0; y < layer.TileMap.Height; y++)
                {
                    for (int x = 0; x < layer.TileMap.Width; x++)
                    {
                        // All ranges are inclusive. In this tileset, 68 to 71 become horizontal
                        // chains and 72 to 74 vertical chains.
                        if (layer.TileMap.Map[x, y].TileID >= 68 && layer.TileMap.Map[x, y].TileID <= 71)
                        {
                            oChainH chainH;
                            chainH = new oChainH();
                            chainH.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainH, layer);
                        }
                        if (layer.TileMap.Map[x, y].TileID >= 72 && layer.TileMap.Map[x, y].TileID <= 74)
                        {
                            oChainV chainV;
                            chainV = new oChainV();
                            chainV.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainV, layer);
                        }
                        if (layer.TileMap.Map[x, y].TileID >= 75 && layer.TileMap.Map[x, y].TileID <= 78)
                        {
                            oSpike spike;
                            spike = new oSpike();
                            // Floor spikes are anchored at the tile's bottom edge (y*48 + 48),
                            // unlike the centered chains.
                            spike.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (16 * scale));
                            Core.GameObjects.AddGameObject(ref spike, layer);
                        }
                        // Tile 245 becomes a spike at the tile's top edge with its ceiling flag
                        // set.
                        if (layer.TileMap.Map[x, y].TileID == 245)
                        {
                            oSpike spike2;
                            spike2 = new oSpike();
                            spike2.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale);
                            spike2.ceiling = true;
                            Core.GameObjects.AddGameObject(ref spike2, layer);
                        }
                        // Tile 204 becomes a smash pillar everywhere in this tileset except the
                        // level named "Pal_Z". This test depends on currentLevelName having been
                        // set at the top of the method.
                        if (layer.TileMap.Map[x, y].TileID == 204 && currentLevelName != "Pal_Z")
                        {
                            oSmashPillar smashPillar;
                            smashPillar = new oSmashPillar();
                            smashPillar.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref smashPillar, layer);
                        }
                        // A second pair of ID ranges, 206 to 207 and 208 to 209, produces the same
                        // horizontal and vertical chain objects.
                        if (layer.TileMap.Map[x, y].TileID >= 206 && layer.TileMap.Map[x, y].TileID <= 207)
                        {
                            oChainH chainH;
                            chainH = new oChainH();
                            chainH.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainH, layer);
                        }
                        if (layer.TileMap.Map[x, y].TileID >= 208 && layer.TileMap.Map[x, y].TileID <= 209)
                        {
                            oChainV chainV;
                            chainV = new oChainV();
                            chainV.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainV, layer);
                        }
                    }
                }
            }

            // The dungeon tileset has no pillar: 30 to 31 become horizontal chains, 28 to 29
            // vertical chains, 24 to 27 floor spikes, and 130 a ceiling spike.
            if (layer.TileMap.TileSet == Core.TileSets.GetItem("Dung_fore"))
            {
                for (int y = 0; y < layer.TileMap.Height; y++)
                {
                    for (int x = 0; x < layer.TileMap.Width; x++)
                    {
                        if (layer.TileMap.Map[x, y].TileID >= 30 && layer.TileMap.Map[x, y].TileID <= 31)
                        {
                            // chains
                            oChainH chainH;
                            chainH = new oChainH();
                            chainH.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainH, layer);
                        }
                        if (layer.TileMap.Map[x, y].TileID >= 28 && layer.TileMap.Map[x, y].TileID <= 29)
                        {
                            oChainV chainV;
                            chainV = new oChainV();
                            chainV.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainV, layer);
                        }
                        if (layer.TileMap.Map[x, y].TileID >= 24 && layer.TileMap.Map[x, y].TileID <= 27)
                        {
                            // Spikes
                            oSpike spike;
                            spike = new oSpike();
                            spike.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (16 * scale));
                            Core.GameObjects.AddGameObject(ref spike, layer);
                        }
                        if (layer.TileMap.Map[x, y].TileID == 130)
                        {
                            // Spikes
                            oSpike spike2;
                            spike2 = new oSpike();
                            spike2.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale);
                            spike2.ceiling = true;
                            Core.GameObjects.AddGameObject(ref spike2, layer);
                        }
                    }
                }
            }

            // The cliff tileset spawns chains (23 to 26 horizontal, 27 to 29 vertical) and floor
            // spikes (19 to 22), with no ceiling spikes or pillars.
            if (layer.TileMap.TileSet == Core.TileSets.GetItem("cliff_foreground"))
            {
                for (int y = 0; y < layer.TileMap.Height; y++)
                {
                    for (int x = 0; x < layer.TileMap.Width; x++)
                    {
                        if (layer.TileMap.Map[x, y].TileID >= 23 && layer.TileMap.Map[x, y].TileID <= 26)
                        {
                            // chains
                            oChainH chainH;
                            chainH = new oChainH();
                            chainH.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainH, layer);
                        }
                        if (layer.TileMap.Map[x, y].TileID >= 27 && layer.TileMap.Map[x, y].TileID <= 29)
                        {
                            oChainV chainV;
                            chainV = new oChainV();
                            chainV.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainV, layer);
                        }
                        if (layer.TileMap.Map[x, y].TileID >= 19 && layer.TileMap.Map[x, y].TileID <= 22)
                        {
                            // Spikes
                            oSpike spike;
                            spike = new oSpike();
                            spike.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (16 * scale));
                            Core.GameObjects.AddGameObject(ref spike, layer);
                        }
                    }
                }
            }

            // In the heroes tileset, 46 to 48 become horizontal chains and 52 to 53 floor spikes.
            if (layer.TileMap.TileSet == Core.TileSets.GetItem("heroes_fore"))
            {
                for (int y = 0; y < layer.TileMap.Height; y++)
                {
                    for (int x = 0; x < layer.TileMap.Width; x++)
                    {
                        if (layer.TileMap.Map[x, y].TileID >= 46 && layer.TileMap.Map[x, y].TileID <= 48)
                        {
                            // chains
                            oChainH chainH;
                            chainH = new oChainH();
                            chainH.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            Core.GameObjects.AddGameObject(ref chainH, layer);
                        }
                        // For tile 49, only the top tile of each vertical run spawns an object:
                        // the tile must be in row 0 or have a non-49 tile above it. A column of
                        // chain tiles therefore becomes one chain object instead of one per tile.
                        if (layer.TileMap.Map[x, y].TileID >= 49 && layer.TileMap.Map[x, y].TileID <= 49 && (y == 0 || layer.TileMap.Map[x, y - 1].TileID != 49))
                        {
                            oChainV chainV;
                            chainV = new oChainV();
                            chainV.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (8 * scale));
                            // The value returned by AddGameObject is kept and used below as the
                            // index into Game1.instance.chainVCollection.GameObjectsList to reach
                            // this chain's collision box.
                            int thisChain = Core.GameObjects.AddGameObject(ref chainV, layer);
                            {
                                // The loop walks down from the next row while the tile is 49 and
                                // the row is inside the map height. It stops at the first other
                                // tile or at the bottom row, so it never reads past the map.
                                for (int i = 1; y + i < layer.TileMap.Height && layer.TileMap.Map[x, y + i].TileID >= 49 && layer.TileMap.Map[x, y + i].TileID <= 49; i++)
                                {
                                    if (layer.TileMap.Map[x, y + i].TileID >= 49 && layer.TileMap.Map[x, y + i].TileID <= 49)
                                    {
                                        // Each further tile in the run lowers Y2 by one tile (48
                                        // units). For a run of 3 tiles the loop runs for i = 1 and
                                        // 2, so Y2 grows by 96.
                                        Game1.instance.chainVCollection.GameObjectsList[thisChain].CollisionBox.Y2 += 16 * scale;
                                    }
                                }
                            }
                        }

                        if (layer.TileMap.Map[x, y].TileID >= 52 && layer.TileMap.Map[x, y].TileID <= 53)
                        {
                            // Spikes
                            oSpike spike;
                            spike = new oSpike();
                            spike.Location = new Vector2((x * 16 * scale) + (8 * scale), y * 16 * scale + (16 * scale));
                            Core.GameObjects.AddGameObject(ref spike, layer);
                        }
                    }
                }
            }

            // Start of all the level specific code
            
           if (currentLevelName == "Dest")				// Destroyer level
           {
               // Level rule objects are added after every tile object. The destroyer rules are
               // chosen by level name, while the two blocks below are chosen by flags this method
               // reads but never sets.
               oDestroyerRules destroyerRules;
               destroyerRules = new oDestroyerRules();
               Core.GameObjects.AddGameObject(ref destroyerRules, layer);
           }

            // One tree-of-woe rules object is added when either flag is set; both set still yields
            // a single object.
            if (treeOfWoe == true || hall == true)
            {
                oTreeOfWoeRules treeOfWoeRules;
                treeOfWoeRules = new oTreeOfWoeRules();
                Core.GameObjects.AddGameObject(ref treeOfWoeRules, layer);
            }

            // The xanadu test is independent of the one above, so if xanadu and treeOfWoe or hall
            // are all true, both rule objects are added to layer 1.
            if (xanadu == true)
            {
                oXanaduRules xanaduRules;
                xanaduRules = new oXanaduRules();
                Core.GameObjects.AddGameObject(ref xanaduRules, layer);
            }
        }
    }
}
