/*
 * Builds the game's content at startup. It loads Core, then music and sound effects, then fills
 * the sprite sheet, font and texture fields, registers one game-object collection per object class
 * through Core.GameObjects, adds the main camera and sets the startup flags. LoadContent is the
 * MonoGame hook that runs after initialization and before the first Update and Draw, so every
 * field assigned here is set before game logic reads it. Sprite sheets are loaded by name through
 * cSpriteSheet.Load, while the font and menu icon go through the framework ContentManager.
 * UnloadContent hands all teardown to Core.Unload.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Quail2D;

namespace TinyBarbarianDX
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Game
    {
        #region Loaders

        /// <summary>
        /// The steps run in a fixed order: Core, audio, sprite sheets, fonts, collections, camera,
        /// flags. Each step assigns a Game1 field that other parts of the game read by name, so a
        /// renamed field must be renamed at every use.
        /// </summary>
        protected override void LoadContent()
        {
            // Core.Load runs before every other step in this method, including the later
            // Core.GameObjects and Core.Cameras calls that use the same Core.
            Core.Load();
            // songs, sfx
            Songs.Load(Content);
            // Songs and SFX are both given the game's ContentManager. The sprite sheets below get
            // only an asset name passed to cSpriteSheet.Load.
            SFX.Load(Content);

            #region Assets

            // sprite sheets
            tinyB = cSpriteSheet.Load("tinyBx3");
            // Each sheet is stored in its own field and looked up by its asset name string, so the
            // string must match the asset's name in the content project.
            girlA = cSpriteSheet.Load("girlA");
            cat = cSpriteSheet.Load("cat");

            scoreFont = cSpriteSheet.Load("scoreFont");
            objects16x16 = cSpriteSheet.Load("objects16x16x3");
            objects32x32 = cSpriteSheet.Load("objects32x32x3");
            objects48x48 = cSpriteSheet.Load("objects48x48x3");
            objects96x96 = cSpriteSheet.Load("objects96x96");
            
            
            gobbo = cSpriteSheet.Load("gobbo3x");
            gobboGreen = cSpriteSheet.Load("gobboGreen3x");
            gobArmor = cSpriteSheet.Load("armorGobbo3x");
            giant = cSpriteSheet.Load("giant3x");
            objects17x17 = cSpriteSheet.Load("objects17x17");
            // Field names and asset names do not always match. For example, plats64x32 loads
            // "dungeonPlatforms" and gobArmor loads "armorGobbo3x", so search by the asset string
            // when replacing art.
            plats64x32 = cSpriteSheet.Load("dungeonPlatforms");

            banner = cSpriteSheet.Load("banner");

            arrow = cSpriteSheet.Load("arrow48x48");
            cobra = cSpriteSheet.Load("cobra");
            sideWinder = cSpriteSheet.Load("sidewinder");
            hoopSnake = cSpriteSheet.Load("hoopSnake");
            footmanTall = cSpriteSheet.Load("footmanTall");
            footmanWide = cSpriteSheet.Load("footmanWide");
            vulture = cSpriteSheet.Load("vulture");
            gnome = cSpriteSheet.Load("gnome");
            bat = cSpriteSheet.Load("bat");

            hand = cSpriteSheet.Load("hand");
            wallMain = cSpriteSheet.Load("wallBossMain");
            wallParts = cSpriteSheet.Load("wallBossParts");
            snakeShrine = cSpriteSheet.Load("snakeShrine");
            eleGear = cSpriteSheet.Load("elevatorGear");
            elevator = cSpriteSheet.Load("elevator");

            dirtmaster = cSpriteSheet.Load("dirtMaster");
            dirtWhip = cSpriteSheet.Load("dirtwhip");
            wizard = cSpriteSheet.Load("wizard");
            effectRay = cSpriteSheet.Load("wizEffectRay");

            arrowSnake = cSpriteSheet.Load("arrowSnake");
            snakeBoss = cSpriteSheet.Load("snakeBoss");
            // snakeBoss and snakeBoss2 are separate sheets loaded from separate assets. They are
            // assigned to two fields, not treated as frames of a single sheet.
            snakeBoss2 = cSpriteSheet.Load("snakeBoss2");
            fanatic = cSpriteSheet.Load("fanatic");
            beholder = cSpriteSheet.Load("beholder");

            basket = cSpriteSheet.Load("basket");
            spiderBee = cSpriteSheet.Load("spiderBee");
            bee = cSpriteSheet.Load("bee");
            lotus = cSpriteSheet.Load("lotus");
            ape = cSpriteSheet.Load("apeBasic");
            apeKing = cSpriteSheet.Load("apeKing");

            miniShip = cSpriteSheet.Load("miniShip");

            logo = cSpriteSheet.Load("tinyBLogo");
            dxSword = cSpriteSheet.Load("DXSword");

            tempMenu = cSpriteSheet.Load("tempMenu");
            tinyCart = cSpriteSheet.Load("tinyCart");

            // endings background images
            endCliff = cSpriteSheet.Load("woeEndCliff");
            // The two ending backgrounds are loaded as sprite sheets like the characters. The menu
            // icon below is instead loaded as a bare Texture2D.
            endBar = cSpriteSheet.Load("woeEndBar");

            #endregion Assets

            #region Fonts
            // fonts
            mainFont = Content.Load<SpriteFont>("04b03");

            // Content.Load caches assets by name, so loading "menuIcon66x21" again through the
            // same ContentManager returns this same texture instance.
            menuIcon = Content.Load<Texture2D>("menuIcon66x21");

            #endregion Fonts

            #region GameObject Collections
            // key: [1] = object limit [2] = linked lists
            destroyerRulesCollection = Core.GameObjects.RegisterGameObjectCollection<oDestroyerRules>(1, 1, false);
            // As the key above says, the first number is the object limit and the second is the
            // linked-list count. These three rules collections and the buggy each allow one object
            // with one list.
            treeOfWoeRulesCollection = Core.GameObjects.RegisterGameObjectCollection<oTreeOfWoeRules>(1, 1, false);
            xanaduRulesCollection = Core.GameObjects.RegisterGameObjectCollection<oXanaduRules>(1, 1, false);
            buggyCollection = Core.GameObjects.RegisterGameObjectCollection<oBuggy>(1, 1, false);
            // Up to five oBossMeter objects are allowed, compared with one for each rules
            // collection.
            bossMeterCollection = Core.GameObjects.RegisterGameObjectCollection<oBossMeter>(5, 1, false);

            // The optional List<Type> names other object classes for this collection. oAttack
            // lists oTinyB, oSwordBox, oCat and oBee. Collections registered without a list, such
            // as hitStarCollection next, pass only the three leading arguments.
            attackCollection = Core.GameObjects.RegisterGameObjectCollection<oAttack>(200, 1, false, new List<Type>() { typeof(oTinyB), typeof(oSwordBox), typeof(oCat), typeof(oBee) });
            hitStarCollection = Core.GameObjects.RegisterGameObjectCollection<oHitStar>(200, 1, false);
            scoreItemCollection = Core.GameObjects.RegisterGameObjectCollection<pScoreItem>(30, 1, false);
            // The third argument is true here and false for hitStar and scoreItem. It varies from
            // one collection to the next, so copy it from a similar collection when adding one.
            itemsCollection = Core.GameObjects.RegisterGameObjectCollection<oItem>(100, 1, true, new List<Type>() { typeof(oTinyB), typeof(oGnome), typeof(oCat), typeof(oBee), typeof(oTinyBPrisoner) });
            snakeBossCollection = Core.GameObjects.RegisterGameObjectCollection<oSnakeBoss>(20, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            snakeBossDummyCollection = Core.GameObjects.RegisterGameObjectCollection<oSnakeBossDummy>(20, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            spiderBeeCollection = Core.GameObjects.RegisterGameObjectCollection<oSpiderBee>(1, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            featherCollection = Core.GameObjects.RegisterGameObjectCollection<pFeather>(80, 1, false);
            // particleCollection is the only registration with 2 as the linked-list count. It also
            // has the largest limit, 10000, whereas particleBehindCollection further down uses
            // 1000 and 1.
            particleCollection = Core.GameObjects.RegisterGameObjectCollection<pParticle>(10000, 2, false);
            dripCollection = Core.GameObjects.RegisterGameObjectCollection<pDrip>(25, 1, false);
            wallBossFrontCollection = Core.GameObjects.RegisterGameObjectCollection<oWallBossFront>(1, 1, false);
            weakSpotCollection = Core.GameObjects.RegisterGameObjectCollection<oWeakSpot>(5, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact) });
            autoLauncherCollection = Core.GameObjects.RegisterGameObjectCollection<oAutoLauncher>(25, 1, false);
            platCollection = Core.GameObjects.RegisterGameObjectCollection<oPlatform>(30, 1, false, new List<Type>() { typeof(oTinyB) });
            swingVineCollection = Core.GameObjects.RegisterGameObjectCollection<oSwingVine>(100, 1, false);
            // The type lists are plain typeof values. Here oTinyB lists oChainH and oChainV, whose
            // own collections are registered further down, each with a limit of 400 and no list.
            tinyBCollection = Core.GameObjects.RegisterGameObjectCollection<oTinyB>(1, 1, true, new List<Type>() { typeof(oChainH), typeof(oChainV) });
            girlACollection = Core.GameObjects.RegisterGameObjectCollection<oGirlA>(1, 1, true);
            vultureTreeCollection = Core.GameObjects.RegisterGameObjectCollection<oVultureTree>(6, 1, false, new List<Type>() { typeof(oTinyB), typeof(oTinyBPrisoner) });
            // oTinyBPrisoner lists oItem and oVulture. itemsCollection and vultureTreeCollection
            // name oTinyBPrisoner in turn, but vultureCollection does not.
            tinyBPrisonerCollection = Core.GameObjects.RegisterGameObjectCollection<oTinyBPrisoner>(1, 1, false, new List<Type>() { typeof(oItem), typeof(oVulture) });
            catCollection = Core.GameObjects.RegisterGameObjectCollection<oCat>(1, 1, true, new List<Type>() { typeof(oTinyB) });
            // beeCollection names its own type, oBee, in its list. bombCollection below is the
            // only other collection that names itself.
            beeCollection = Core.GameObjects.RegisterGameObjectCollection<oBee>(30, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            roomExitCollection = Core.GameObjects.RegisterGameObjectCollection<oRoomExit>(8, 1, false, new List<Type>() { typeof(oTinyB), typeof(oCat), typeof(oBee) });
            cartCollection = Core.GameObjects.RegisterGameObjectCollection<oCartridge>(50, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });

            arcArrowCollection = Core.GameObjects.RegisterGameObjectCollection<oArcArrow>(30, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB) });
            shotCollection = Core.GameObjects.RegisterGameObjectCollection<oShot>(100, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oCat), typeof(oBee) });
            gasShotCollection = Core.GameObjects.RegisterGameObjectCollection<oGasShot>(100, 1, false, new List<Type>() { typeof(oTinyB), typeof(oCat), typeof(oBee) });
            reflectHomingCollection = Core.GameObjects.RegisterGameObjectCollection<oReflectHomingShot>(100, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oCat), typeof(oBee) });
            // oBomb has the longest list among the projectiles: the five types shared by most
            // enemies plus oBomb itself.
            bombCollection = Core.GameObjects.RegisterGameObjectCollection<oBomb>(50, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oCat), typeof(oBee), typeof(oEnemyImpact), typeof(oBomb) });
            dropRockCollection = Core.GameObjects.RegisterGameObjectCollection<oDropRock>(20, 1, false, new List<Type>() { typeof(oTinyB), typeof(oCat), typeof(oBee) });
            // oDropBlock lists oPillarImpact but not oSwordBox. smashPillarCollection is the only
            // other collection that lists oPillarImpact.
            dropBlockCollection = Core.GameObjects.RegisterGameObjectCollection<oDropBlock>(50, 1, false, new List<Type>() { typeof(oTinyB), typeof(oCat), typeof(oEnemyImpact), typeof(oPillarImpact) });
            flyingBlockCollection = Core.GameObjects.RegisterGameObjectCollection<oFlyingBlock>(50, 1, false);
            angryBallCollection = Core.GameObjects.RegisterGameObjectCollection<oAngryBall>(20, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oCat) });
            shipCoreCollection = Core.GameObjects.RegisterGameObjectCollection<oShipCore>(4, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });

            gnomeCollection = Core.GameObjects.RegisterGameObjectCollection<oGnome>(20, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            grubCollection = Core.GameObjects.RegisterGameObjectCollection<oGrub>(50, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            // sideWinder, hoopSnake, cobra, fanatic, footman and swordFootman add oSpike to the
            // shared five-type list. ape adds oChainV instead, and crawlFootman adds neither.
            sideWinderCollection = Core.GameObjects.RegisterGameObjectCollection<oSideWinder>(50, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee), typeof(oSpike) });
            hoopSnakeCollection = Core.GameObjects.RegisterGameObjectCollection<oHoopSnake>(50, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee), typeof(oSpike) });
            cobraCollection = Core.GameObjects.RegisterGameObjectCollection<oCobra>(50, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee), typeof(oSpike) });
            apeCollection = Core.GameObjects.RegisterGameObjectCollection<oApe>(50, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee), typeof(oChainV) });
            fanaticCollection = Core.GameObjects.RegisterGameObjectCollection<oFanatic>(50, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee), typeof(oSpike) });
            // crawlFootman and beholder pass false as the third argument, while the footman and
            // swordFootman collections beside them pass true.
            crawlFootmanCollection = Core.GameObjects.RegisterGameObjectCollection<oCrawlFootman>(50, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            footmanCollection = Core.GameObjects.RegisterGameObjectCollection<oFootman>(50, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee), typeof(oSpike) });
            swordFootmanCollection = Core.GameObjects.RegisterGameObjectCollection<oSwordFootman>(50, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee), typeof(oSpike) });
            beholderCollection = Core.GameObjects.RegisterGameObjectCollection<oBeholder>(50, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            vultureCollection = Core.GameObjects.RegisterGameObjectCollection<oVulture>(50, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            
            batCollection = Core.GameObjects.RegisterGameObjectCollection<oBat>(50, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            lotusCollection = Core.GameObjects.RegisterGameObjectCollection<oLotus>(50, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            miniShipCollection = Core.GameObjects.RegisterGameObjectCollection<oMiniShip>(20, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });

            chaseBoulderCollection = Core.GameObjects.RegisterGameObjectCollection<oChaseBoulder>(4, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            gobSpawnArcherCollection = Core.GameObjects.RegisterGameObjectCollection<oGobSpawnArcher>(10, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            // gobClimb is registered with no type list, unlike the other gob collections around
            // it.
            gobClimbCollection = Core.GameObjects.RegisterGameObjectCollection<oGobClimber>(20, 1, false);
            // gobArmor and gobbo each allow 200 objects. This matches the attack, hit-star and
            // enemy-impact limits and is well above the 50 used by most other groups.
            gobArmorCollection = Core.GameObjects.RegisterGameObjectCollection<oGobArmor>(200, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            gobboCollection = Core.GameObjects.RegisterGameObjectCollection<oGobbo>(200, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            dirtmasterCollection = Core.GameObjects.RegisterGameObjectCollection<oDirtmaster>(1, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            apeKingCollection = Core.GameObjects.RegisterGameObjectCollection<oApeKing>(1, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            // wizard, like dirtmaster and apeKing, is a single-object collection. It differs from
            // those two only in passing false as the third argument.
            wizardCollection = Core.GameObjects.RegisterGameObjectCollection<oWizard>(1, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            giantCollection = Core.GameObjects.RegisterGameObjectCollection<oGiant>(20, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            grabbyCollection = Core.GameObjects.RegisterGameObjectCollection<oGrabby>(50, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });

            snakeEggCollection = Core.GameObjects.RegisterGameObjectCollection<oSnakeEgg>(10, 1, true, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });
            snakeBasketCollection = Core.GameObjects.RegisterGameObjectCollection<oSnakeBasket>(10, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact), typeof(oCat), typeof(oBee) });

            particleBehindCollection = Core.GameObjects.RegisterGameObjectCollection<pParticleBehind>(1000, 1, false);
            wallBossCollection = Core.GameObjects.RegisterGameObjectCollection<oWallBoss>(1, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oTinyB), typeof(oEnemyImpact) });
            bannerCollection = Core.GameObjects.RegisterGameObjectCollection<oBanner>(50, 1, false);
            chainHCollection = Core.GameObjects.RegisterGameObjectCollection<oChainH>(400, 1, false);
            chainVCollection = Core.GameObjects.RegisterGameObjectCollection<oChainV>(400, 1, false);
            spikeCollection = Core.GameObjects.RegisterGameObjectCollection<oSpike>(300, 1, false, new List<Type>() { typeof(oTinyB), typeof(oCat), typeof(oBee) });
            // Smash tiles list oSwordBox together with both snake boss classes. Special smash
            // tiles list only oDirtmasterDeathBomb, so they follow a separate rule from ordinary
            // smash tiles.
            smashCollection = Core.GameObjects.RegisterGameObjectCollection<oSmashTile>(400, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oSnakeBoss), typeof(oSnakeBossDummy) });
            // oDirtmasterDeathBomb has its own collection of 200 further down, registered with no
            // list of its own.
            specialSmashCollection = Core.GameObjects.RegisterGameObjectCollection<oSpecialSmashTile>(200, 1, false, new List<Type>() { typeof(oDirtmasterDeathBomb) });
            smashPillarCollection = Core.GameObjects.RegisterGameObjectCollection<oSmashPillar>(200, 1, false, new List<Type>() { typeof(oSwordBox), typeof(oEnemyImpact), typeof(oPillarImpact) });
            pillarImpactCollection = Core.GameObjects.RegisterGameObjectCollection<oPillarImpact>(50, 1, false);
            swordBoxCollection = Core.GameObjects.RegisterGameObjectCollection<oSwordBox>(40, 1, false);
            enemyImpactCollection = Core.GameObjects.RegisterGameObjectCollection<oEnemyImpact>(200, 1, false);
            dmDeathBombCollection = Core.GameObjects.RegisterGameObjectCollection<oDirtmasterDeathBomb>(200, 1, false);
            // Only two pGear objects are allowed, the smallest limit above one apart from the five
            // boss meters and the four boulders and ship cores.
            gearCollection = Core.GameObjects.RegisterGameObjectCollection<pGear>(2, 1, false);
            snakeShrineCollection = Core.GameObjects.RegisterGameObjectCollection<pSnakeShrine>(1, 1, false);
            
            // oCamera is a single-object collection. It is separate from the cCamera instance
            // created just below and added to Core.Cameras.
            cameraCollection = Core.GameObjects.RegisterGameObjectCollection<oCamera>(1, 1, false);
            heroesCollection = Core.GameObjects.RegisterGameObjectCollection<oHeroes>(1, 1, false);
            // hallWall allows 90 objects with no type list, and it is the last collection
            // registered in the method.
            hallWallCollection = Core.GameObjects.RegisterGameObjectCollection<oHallWall>(90, 1, false);
            #endregion GameObjects

            // The camera's rectangle starts at 0,0 and is 1280 wide and 600 tall, and null is
            // passed as the second constructor argument.
            mainCamera = new cCamera(new Rectangle(0, 0, 1280, 600), null);
            // The camera is added to Core.Cameras, and mainCamera keeps a reference to the same
            // object so Game1 can reach it directly.
            Core.Cameras.Add(mainCamera);

            // These flags are fixed literals, not read from any stored data here. Every call to
            // LoadContent resets them to the same start values.
            logoScreen = true;
            logoAlpha = 255;
            // fullScreenAlpha starts at 0 while logoAlpha starts at 255, so the two fades begin
            // from opposite ends of that range.
            fullScreenAlpha = 0; // level screens
            cheats = false;
            release = true;
            // episodes is set to 1 here, and nothing in this method raises it.
            episodes = 1;

            // canSaveProgress is the last value set before LoadContent returns.
            canSaveProgress = true;
            
            
        }


        #endregion Loaders

        /// <summary>
        /// UnloadContent is MonoGame's hook for releasing content when the game shuts down. This
        /// method does not clear any sheet, font or collection field itself; it only calls
        /// Core.Unload.
        /// </summary>
        protected override void UnloadContent()
        {
            Core.Unload();
        }
    }
}
