/*
 * Declares the game-wide state of the main game class: sprite sheets and fonts, object collections
 * for many game object types, level and camera references, mode and progress flags, scores and
 * save values, HUD, input, menu and sound state, and named sequence numbers for three sheets. The
 * constructor publishes the game through the static instance field, sets Core's target and window
 * size, calls Core.Setup and hands Core a DrawAfter delegate. Initialize then calls loadConfig,
 * loadScores and LoadSaveGame, records the master volumes, and calls Core.Initialize before
 * base.Initialize.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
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
        /// <summary>
        /// This is static, so any code can reach the running game as Game1.instance. The
        /// constructor sets it first, and constructing a second Game1 would replace it.
        /// </summary>
        public static Game1 instance;

        #region Sprite Sheets and Fonts

        /// <summary>
        /// Sheets are classes, so every cSprite set up with one holds a reference to the same
        /// Texture, Origin and Sequences rather than its own copy. When a sheet comes from
        /// cSpriteSheet.Load, a name read twice gives the same object, and a sheet that could not
        /// be read is null.
        /// </summary>
        public cSpriteSheet tinyB;
        public cSpriteSheet girlA;
        public cSpriteSheet cat;
        private cSpriteSheet scoreFont;
        public cSpriteSheet objects16x16;
        public cSpriteSheet objects32x32;
        public cSpriteSheet objects48x48;
        public cSpriteSheet objects96x96;
        public cSpriteSheet gobbo;
        public cSpriteSheet gobboGreen;
        public cSpriteSheet gobArmor;
        public cSpriteSheet giant;
        public cSpriteSheet objects17x17;
        private cSpriteSheet plats64x32;
        public cSpriteSheet banner;
        public cSpriteSheet arrow;
        public cSpriteSheet cobra;
        public cSpriteSheet sideWinder;
        public cSpriteSheet hoopSnake;
        public cSpriteSheet footmanTall;
        public cSpriteSheet footmanWide;
        public cSpriteSheet vulture;
        public cSpriteSheet gnome;
        public cSpriteSheet bat;
        public cSpriteSheet hand;
        public cSpriteSheet wallMain;
        public cSpriteSheet wallParts;
        public cSpriteSheet snakeShrine;
        public cSpriteSheet eleGear;
        public cSpriteSheet elevator;
        public cSpriteSheet dirtmaster;
        public cSpriteSheet dirtWhip;
        public cSpriteSheet wizard;
        public cSpriteSheet effectRay;
        public cSpriteSheet arrowSnake;
        private cSpriteSheet snakeBoss;
        public cSpriteSheet snakeBoss2;
        public cSpriteSheet fanatic;
        public cSpriteSheet beholder;
        public cSpriteSheet basket;
        public cSpriteSheet spiderBee;
        public cSpriteSheet bee;
        public cSpriteSheet lotus;
        public cSpriteSheet ape;
        public cSpriteSheet apeKing;
        public cSpriteSheet miniShip;
        public cSpriteSheet logo;
        public cSpriteSheet dxSword;
        private cSpriteSheet tempMenu;
        public cSpriteSheet tinyCart;
        public cSpriteSheet endCliff;
        public cSpriteSheet endBar;

        public SpriteFont mainFont;
        private Texture2D menuIcon;

        #endregion Sprite Sheets and Fonts

        #region GameObject Collections

        /// <summary>
        /// Each collection is marked either private or public. The public ones are reachable from
        /// anywhere through Game1.instance; the private ones only inside Game1's partial parts.
        /// </summary>
        private cGameObjectCollection<oDestroyerRules> destroyerRulesCollection;
        public cGameObjectCollection<oTreeOfWoeRules> treeOfWoeRulesCollection;
        public cGameObjectCollection<oXanaduRules> xanaduRulesCollection;
        private cGameObjectCollection<oBuggy> buggyCollection;
        public cGameObjectCollection<oBossMeter> bossMeterCollection;
        public cGameObjectCollection<oAttack> attackCollection;
        private cGameObjectCollection<oHitStar> hitStarCollection;
        private cGameObjectCollection<pScoreItem> scoreItemCollection;
        public cGameObjectCollection<oItem> itemsCollection;
        public cGameObjectCollection<oSnakeBoss> snakeBossCollection;
        public cGameObjectCollection<oSnakeBossDummy> snakeBossDummyCollection;
        private cGameObjectCollection<oSpiderBee> spiderBeeCollection;
        public cGameObjectCollection<pFeather> featherCollection;
        public cGameObjectCollection<pParticle> particleCollection;
        private cGameObjectCollection<pDrip> dripCollection;
        private cGameObjectCollection<oWallBossFront> wallBossFrontCollection;
        public cGameObjectCollection<oWeakSpot> weakSpotCollection;
        private cGameObjectCollection<oAutoLauncher> autoLauncherCollection;
        public cGameObjectCollection<oPlatform> platCollection;
        public cGameObjectCollection<oSwingVine> swingVineCollection;
        public cGameObjectCollection<oTinyB> tinyBCollection;
        public cGameObjectCollection<oGirlA> girlACollection;
        public cGameObjectCollection<oVultureTree> vultureTreeCollection;
        public cGameObjectCollection<oTinyBPrisoner> tinyBPrisonerCollection;
        public cGameObjectCollection<oCat> catCollection;
        public cGameObjectCollection<oBee> beeCollection;
        public cGameObjectCollection<oRoomExit> roomExitCollection;
        private cGameObjectCollection<oCartridge> cartCollection;
        private cGameObjectCollection<oArcArrow> arcArrowCollection;
        private cGameObjectCollection<oShot> shotCollection;
        private cGameObjectCollection<oGasShot> gasShotCollection;
        public cGameObjectCollection<oReflectHomingShot> reflectHomingCollection;
        public cGameObjectCollection<oBomb> bombCollection;
        private cGameObjectCollection<oDropRock> dropRockCollection;
        public cGameObjectCollection<oDropBlock> dropBlockCollection;
        private cGameObjectCollection<oFlyingBlock> flyingBlockCollection;
        private cGameObjectCollection<oAngryBall> angryBallCollection;
        public cGameObjectCollection<oShipCore> shipCoreCollection;
        public cGameObjectCollection<oGnome> gnomeCollection;
        private cGameObjectCollection<oGrub> grubCollection;
        private cGameObjectCollection<oSideWinder> sideWinderCollection;
        private cGameObjectCollection<oHoopSnake> hoopSnakeCollection;
        private cGameObjectCollection<oCobra> cobraCollection;
        private cGameObjectCollection<oApe> apeCollection;
        private cGameObjectCollection<oFanatic> fanaticCollection;
        private cGameObjectCollection<oCrawlFootman> crawlFootmanCollection;
        private cGameObjectCollection<oFootman> footmanCollection;
        private cGameObjectCollection<oSwordFootman> swordFootmanCollection;
        private cGameObjectCollection<oBeholder> beholderCollection;
        private cGameObjectCollection<oVulture> vultureCollection;
        private cGameObjectCollection<oBat> batCollection;
        private cGameObjectCollection<oLotus> lotusCollection;
        public cGameObjectCollection<oMiniShip> miniShipCollection;
        public cGameObjectCollection<oChaseBoulder> chaseBoulderCollection;
        private cGameObjectCollection<oGobSpawnArcher> gobSpawnArcherCollection;
        private cGameObjectCollection<oGobClimber> gobClimbCollection;
        private cGameObjectCollection<oGobArmor> gobArmorCollection;
        public cGameObjectCollection<oGobbo> gobboCollection;
        public cGameObjectCollection<oDirtmaster> dirtmasterCollection;
        public cGameObjectCollection<oApeKing> apeKingCollection;
        public cGameObjectCollection<oWizard> wizardCollection;
        private cGameObjectCollection<oGiant> giantCollection;
        private cGameObjectCollection<oGrabby> grabbyCollection;
        private cGameObjectCollection<oSnakeEgg> snakeEggCollection;
        private cGameObjectCollection<oSnakeBasket> snakeBasketCollection;
        public cGameObjectCollection<pParticleBehind> particleBehindCollection;
        public cGameObjectCollection<oWallBoss> wallBossCollection;
        private cGameObjectCollection<oBanner> bannerCollection;
        public cGameObjectCollection<oChainH> chainHCollection;
        public cGameObjectCollection<oChainV> chainVCollection;
        public cGameObjectCollection<oSpike> spikeCollection;
        private cGameObjectCollection<oSmashTile> smashCollection;
        private cGameObjectCollection<oSpecialSmashTile> specialSmashCollection;
        public cGameObjectCollection<oSmashPillar> smashPillarCollection;
        public cGameObjectCollection<oPillarImpact> pillarImpactCollection;
        public cGameObjectCollection<oSwordBox> swordBoxCollection;
        public cGameObjectCollection<oEnemyImpact> enemyImpactCollection;
        public cGameObjectCollection<oDirtmasterDeathBomb> dmDeathBombCollection;
        public cGameObjectCollection<pGear> gearCollection;
        public cGameObjectCollection<pSnakeShrine> snakeShrineCollection;
        public cGameObjectCollection<oCamera> cameraCollection;
        public cGameObjectCollection<oHeroes> heroesCollection;
        private cGameObjectCollection<oHallWall> hallWallCollection;

        #endregion GameObject Collections

        #region Level and Camera

        public int scale = 3;            // pixel scale of the x3 art
        /// <summary>
        /// A cCamera draws nothing while its Level is null. Helper.IsOffScreen only consults
        /// cameras listed in Core.Cameras.Items whose Level is the object's level, so a camera used
        /// for that test must be added there and must point at the level being played.
        /// </summary>
        public cCamera mainCamera;
        /// <summary>
        /// A camera shows this level only while its Level field refers to it; Helper.IsOffScreen
        /// compares a camera's Level with the layer's LayerCollection.Level.
        /// </summary>
        public cLevel myLevel;
        public string currentLevelName;
        public int smashTileSeq;         // objects16x16 sequence of a smashed tile

        public Vector2 camOldLocation;
        public Vector2 camSpeed;

        public Vector2 enterLoc;
        public Vector2 exitLoc;
        public float exitHeight;
        public bool roomExit;            // entering the room by its exit (going back)
        public bool fromBottom;

        public float fullScreenAlpha;    // black fade over the whole screen, 0..1

        #endregion Level and Camera

        #region Game Modes and Progress

        public bool release;
        public bool cheats;
        public int episodes;
        public bool canSaveProgress;

        public bool treeOfWoe;
        public bool xanadu;
        public bool hall;
        public bool woeBegin;
        public bool dunBegin;
        public bool xanBegin;
        public bool retriedDestroyerMode;
        public bool skipToTitle;
        public bool fadeMusicOnExit;
        public bool quitToOs;

        public string[] roomList;
        public int roomNumber;
        public Vector2[] warpList;       // X = room it's offered in, Y = room it warps to
        public int warps;
        public float warpTime;

        public Vector2 woeCheckPointLocation;
        public bool playerRespawn;
        public bool gotDiamond;

        // player state carried from room to room
        public int storeHp;
        public float storeHspeed;
        public float storeVspeed;
        public bool storeCat;
        public bool storeBee;

        #endregion Game Modes and Progress

        #region Scores and Saves

        public int currentScore;
        public int pointsToAddToScore;
        public int bossPoints;
        public int deaths;
        public int diamonds;
        public int totalDiamonds;
        public float myGameTime;

        public int currentBestScore;
        public float currentBestTime;

        public float bestDestroyerTime;
        public int bestWoeScore;
        public float bestWoeTime = 1e+12f;    // 1e12 = no best time yet
        private bool woeAllDiamondsCollected;
        public int maxWoeStage;
        public int bestXanScore;
        /// <summary>
        /// Starts at the same 1e12 as bestWoeTime, so any real time is lower than it.
        /// </summary>
        public float bestXanTime = 1e+12f;

        public int woeSavePoint;
        /// <summary>
        /// Also starts at 1e12, as the best times do, rather than at zero.
        /// </summary>
        public float woeSaveTime = 1e+12f;
        public int woeSaveDiamonds;
        public int woeSaveDeaths;
        public int woeSaveTotalDiamonds;
        public float saveTimer;          // "Checkpoint Saved" message

        // end of adventure tally
        public bool drawEnd;
        public bool endDone;
        public float endTime;
        private float endScoreTimer;
        private int deathPoints;
        private int timePoints;
        private int finalScore;
        private int finalPointsToAddToScore;

        #endregion Scores and Saves

        #region HUD

        public bool showHealth;
        private bool showScore;
        public bool showTime;
        public bool showTopDestroyerTime;
        public float playerHealthAlpha;
        private float scoreAlpha;
        private float scoreTimer;
        public int playerHp;
        public int playerHpMax;

        #endregion HUD

        #region Input

        private Keys upKey;
        private Keys downKey;
        private Keys leftKey;
        private Keys rightKey;
        private Keys attackKey;
        private Keys jumpKey;
        private Keys pauseKey;

        private Buttons upButton;
        private Buttons downButton;
        private Buttons leftButton;
        private Buttons rightButton;
        private Buttons attackButton;
        private Buttons jumpButton;
        private Buttons pauseButton;

        private PlayerIndex myInput;
        private bool usePad;
        /// <summary>
        /// This is a set, so each Buttons value is held at most once and Contains is a hash lookup
        /// rather than a scan.
        /// </summary>
        private HashSet<Buttons> ButtonsEnumValues;
        /// <summary>
        /// Holds every PlayerIndex value, read once when the class is first used. Enum.GetValues
        /// returns the values sorted by value, so PlayerIndex.One comes first.
        /// </summary>
        private static readonly PlayerIndex[] PlayerIndexEnumValues = (PlayerIndex[])Enum.GetValues(typeof(PlayerIndex));

        public bool up;
        public bool down;
        public bool left;
        public bool right;
        public bool jump;
        public bool attack;
        public bool pause;
        private bool upHeld;
        private bool downHeld;
        private bool leftHeld;
        private bool rightHeld;
        public bool jumpHeld;
        public bool attackHeld;
        public bool pauseHeld;

        public bool menuUp;
        public bool menuDown;
        private bool menuLeft;
        private bool menuRight;
        public bool menuPick;
        public bool menuUpHeld;
        public bool menuDownHeld;
        private bool menuLeftHeld;
        private bool menuRightHeld;
        public bool menuPickHeld;

        private bool axisPressed;
        private bool axisHeld;
        private float axisTime;

        private bool triggerHeld;
        private bool printScreenHeld;

        #endregion Input

        #region Menus

        private bool logoScreen;
        private bool logoDone;
        private bool logoMenu;
        private float logoAlpha;
        private float fadeTime;

        private bool pauseMenu;
        private bool pauseMain;
        private bool optionMenu;
        private bool controlMenu;
        public int menuItem;
        public float menuAlpha;
        private float menuHoldButtonTimer;
        private bool canRestart;

        private bool keySetMode;
        private bool keySetModeAll;
        private Keys lastKeySet;
        private Buttons lastButtonSet;

        private int cheatSteps;
        private float cheatTimer;
        private bool resetAll;
        private float resetAllTimer;
        private float startUpTimer;

        private bool fpsDisplay;
        private float fpsTimer;
        private int tallyFps;
        private int currentFps;
        private int screenCaps;
        private float capTime;

        #endregion Menus

        #region Sound

        public float storedSongVolume;
        public float storedSFXVolume;

        // looping sounds, paused with the game
        public SoundEffectInstance ambient;
        public SoundEffectInstance door;
        public SoundEffectInstance chargeSFX;
        public SoundEffectInstance laserSFX;
        public SoundEffectInstance rumbleSFX;
        public SoundEffectInstance deathBallSFX;
        public SoundEffectInstance swordSpinSFX;

        #endregion Sound

        #region Sprite Sequences

        /// <summary>
        /// Sequences of the giant sheet.
        /// </summary>
        public enum eAnimations
        {
            /// <summary>
            /// The values are the Number attributes of the sheet file's Sequence tags; the file
            /// sets each sequence's frames, FrameTime and Loop. Calling cSprite.RunAnimation with
            /// the sequence already running does not restart it, so it can be called every frame.
            /// </summary>
            Idle = 0,
            Run = 1,
            JumpUp = 2,
            JumpDown = 3,
            Hit = 4,
            Attack = 5,
            /// <summary>
            /// Whether a sequence such as Dead repeats depends on its Loop attribute, which
            /// defaults to true. A sequence with Loop false stops on its last frame, and
            /// cSprite.Update then reports AnimationSequenceEnded once.
            /// </summary>
            Dead = 6,
        }

        /// <summary>
        /// Named sequences of the objects16x16 sheet (the rest are used by number).
        /// </summary>
        public enum Objects16x16spriteDefinition
        {
            /// <summary>
            /// These two numbers must exist as Sequence numbers in the objects16x16 file. Otherwise
            /// GetSequence returns null, and a sprite set to them neither animates nor draws.
            /// </summary>
            VwVinie01 = 76,
            smallBlurPop = 77,
        }

        /// <summary>
        /// Sequences of the objects17x17 sheet.
        /// </summary>
        public enum Objects17x17spriteDefinition
        {
            /// <summary>
            /// LoadFromFile returns false for any sequence with no frames, so once the objects17x17
            /// sheet has loaded, each of its sequences has at least one frame to show.
            /// </summary>
            R_vine = 0,
            F_vine_start = 1,
        }

        #endregion Sprite Sequences

        /// <summary>
        /// Game's own constructor runs before this body, so Content already exists by the time its
        /// root is set below.
        /// </summary>
        public Game1()
        {
            // This is set before Core.Setup, so code reached from there can already find this game
            // through Game1.instance.
            instance = this;

            // 1280x600 target; set before Core.Setup, which hands it to Display.Setup
            Core.TargetWidth = 1280;
            Core.TargetHeight = 600;
            Core.DesiredWindowWidth = 1280;
            Core.DesiredWindowHeight = 600;

            // Core receives the game here in the constructor, so this step comes before Initialize
            // and everything loaded there.
            Core.Setup(this);
            // Asset names passed to Content.Load are taken relative to this folder.
            Content.RootDirectory = "Content";

            // This delegate is bound to this instance's DrawAfter. While Core holds it in
            // OnDrawAfter, it keeps this game reachable from Core.
            Core.OnDrawAfter = new dOnDrawAfter(DrawAfter);
        }

        /// <summary>
        /// The framework calls this once, before the first Update and Draw.
        /// </summary>
        protected override void Initialize()
        {
            // The three loads run before the volumes are read below, so storedSongVolume and
            // storedSFXVolume take whatever master volumes are in place once they finish.
            loadConfig();
            loadScores();
            LoadSaveGame();

            // Songs.Load and SFX.Load apply these
            storedSongVolume = XNAToMonoGameSupport.MasterVolume.MasterSongVolume;
            storedSFXVolume = XNAToMonoGameSupport.MasterVolume.MasterSoundEffectVolume;

            // Core.Initialize runs after the loads and the volume reads, and before
            // base.Initialize.
            Core.Initialize();
            // In XNA, base.Initialize initializes the game components and then calls LoadContent.
            // It therefore comes last, so LoadContent sees everything set above.
            base.Initialize();
        }
    }
}
