/*
 * Saves and restores three records: best scores, the single checkpoint, and controls plus volumes.
 * Each goes through a plain data class that Core's storage writes and reads under a fixed key. The
 * file also holds the shared static music and sound-effect players. Songs builds tracks from files
 * under the content root and fades them over several frames through MasterVolume.SongVolume. SFX
 * loads effects through the ContentManager and plays them at the master effect volume,
 * rate-limiting coins and impact sounds. Both Load methods read stored volumes from
 * Game1.instance, so that instance must already be set when they run.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using XNAToMonoGameSupport;

using Quail2D;
using MasterVolume = XNAToMonoGameSupport.MasterVolume;


namespace TinyBarbarianDX
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Game
    {
        /// <summary>
        /// Static, so any code can reach the one music player as Game1.Songs. Songs.QuickTransition
        /// also plays through this instance rather than through the object it was called on.
        /// </summary>
        public static Songs Songs = new Songs();
        public static SFX SFX = new SFX();

        /// <summary>
        /// Reads the "scoreData" record. When the load reports failure, every record field keeps
        /// its current value; nothing is reset to the ScoreData defaults.
        /// </summary>
        public void loadScores()
        {

            ScoreData saveData;

            bool loadResult = Core.LoadObjectFromStorage<ScoreData>("scoreData", out saveData);

            if (loadResult == true)
            {
                bestDestroyerTime = saveData.bestDestroyerTime;
                bestWoeScore = saveData.bestWoeScore;
                bestWoeTime = saveData.bestWoeTime;
                woeAllDiamondsCollected = saveData.woeAllDiamondsCollected;
                maxWoeStage = saveData.maxWoeStage;
            }
        }

        /// <summary>
        /// Copies the current records into a new ScoreData and writes it under the same "scoreData"
        /// key that loadScores reads. The two keys must match or the records will not come back on
        /// the next run.
        /// </summary>
        public void saveScores()
        {
            ScoreData saveData = new ScoreData();

            saveData.bestDestroyerTime = bestDestroyerTime;
            saveData.bestWoeScore = bestWoeScore;
            saveData.bestWoeTime = bestWoeTime;
            saveData.woeAllDiamondsCollected = woeAllDiamondsCollected;
            saveData.maxWoeStage = maxWoeStage;

            Core.SaveObjectToStorage<ScoreData>("scoreData", saveData);
        }

        /// <summary>
        /// Restores the checkpoint from the "save" key. As with loadScores, a failed load leaves
        /// the checkpoint fields untouched.
        /// </summary>
        public void LoadSaveGame()
        {

            SaveGame saveGame;

            bool loadResult = Core.LoadObjectFromStorage<SaveGame>("save", out saveGame);

            if (loadResult == true)
            {
                woeSavePoint = saveGame.woeSavePoint;
                woeSaveTime = saveGame.woeSaveTime;
                woeSaveDiamonds = saveGame.woeSaveDiamonds;
                woeSaveDeaths = saveGame.woeSaveDeaths;
                woeSaveTotalDiamonds = saveGame.woeSaveTotalDiamonds;
            }
        }

        /// <summary>
        /// Always writes under the one "save" key, so each call replaces the previous checkpoint;
        /// there is only a single slot.
        /// </summary>
        public void saveGameData()
        {
            SaveGame saveGame = new SaveGame();

            saveGame.woeSavePoint = woeSavePoint;
            saveGame.woeSaveTime = woeSaveTime;
            saveGame.woeSaveDiamonds = woeSaveDiamonds;
            saveGame.woeSaveDeaths = woeSaveDeaths;
            saveGame.woeSaveTotalDiamonds = woeSaveTotalDiamonds;

            Core.SaveObjectToStorage<SaveGame>("save", saveGame);
        }

        /// <summary>
        /// Unlike the other loaders, a failed load falls back to a fresh ConfigData. Its field
        /// defaults then become live: arrow keys, X to attack, Z to jump, Escape to pause, song
        /// volume 0.2 and effect volume 0.5.
        /// </summary>
        public void loadConfig()
        {

            ConfigData config;

            bool loadResult = Core.LoadObjectFromStorage<ConfigData>("configData", out config);

            if (loadResult == false)
            {
                config = new ConfigData();
            }

            // Bindings are stored as ints and cast back to the enum, so Keys.Left round-trips
            // through its integer value. An int that names no enum member is not rejected here.
            leftKey = (Keys)config.leftKey;
            rightKey = (Keys)config.rightKey;
            upKey = (Keys)config.upKey;
            downKey = (Keys)config.downKey;
            attackKey = (Keys)config.attackKey;
            jumpKey = (Keys)config.jumpKey;
            pauseKey = (Keys)config.pauseKey;

            // Pad buttons round-trip through ints the same way as the keys above.
            jumpButton = (Buttons)config.jumpButton;
            attackButton = (Buttons)config.attackButton;
            pauseButton = (Buttons)config.pauseButton;
            upButton = (Buttons)config.upButton;
            downButton = (Buttons)config.downButton;
            leftButton = (Buttons)config.leftButton;
            rightButton = (Buttons)config.rightButton;

            // These go straight into MasterVolume. If Songs.Load or SFX.Load runs afterwards, they
            // overwrite these values with the volumes stored on Game1.instance, so call order
            // decides which values win.
            MasterVolume.MasterSongVolume = config.songVol;
            MasterVolume.MasterSoundEffectVolume = config.fxVol;
        }

        /// <summary>
        /// Mirror of loadConfig: every field written here must have a matching read there, or a
        /// saved setting is silently dropped on load.
        /// </summary>
        public void saveConfig()
        {
            ConfigData config = new ConfigData();

            config.leftKey = (int)leftKey;
            config.rightKey = (int)rightKey;
            config.upKey = (int)upKey;
            config.downKey = (int)downKey;
            config.attackKey = (int)attackKey;
            config.jumpKey = (int)jumpKey;
            config.pauseKey = (int)pauseKey;

            config.jumpButton = (int)jumpButton;
            config.attackButton = (int)attackButton;
            config.pauseButton = (int)pauseButton;
            config.upButton = (int)upButton;
            config.downButton = (int)downButton;
            config.leftButton = (int)leftButton;
            config.rightButton = (int)rightButton;

            config.songVol = MasterVolume.MasterSongVolume;
            config.fxVol = MasterVolume.MasterSoundEffectVolume;

            Core.SaveObjectToStorage<ConfigData>("configData", config);
        }
    }

    /// <summary>
    /// Checkpoint record. woeSaveTime starts at 1e+12 rather than 0, so a record that was never
    /// written holds a huge time instead of zero.
    /// </summary>
    public class SaveGame
    {
        public float woeSaveTime = 1e+12f;
        public int woeSavePoint;
        public int woeSaveDiamonds;
        public int woeSaveDeaths;
        public int woeSaveTotalDiamonds;
    }

    /// <summary>
    /// Best-score record. bestWoeTime starts at 1e+12 while bestDestroyerTime starts at 0, so the
    /// two times do not share an initial value.
    /// </summary>
    public class ScoreData
    {
        public float bestDestroyerTime;
        public int bestWoeScore;
        public float bestWoeTime = 1e+12f;
        public bool woeAllDiamondsCollected;
        public int maxWoeStage;
    }

    /// <summary>
    /// Defaults used on first run or whenever the stored config cannot be loaded. Bindings are kept
    /// as ints, and loadConfig casts them back to Keys and Buttons.
    /// </summary>
    public class ConfigData
    {
        public int leftKey = (int)Keys.Left;
        public int rightKey = (int)Keys.Right;
        public int upKey = (int)Keys.Up;
        public int downKey = (int)Keys.Down;
        public int attackKey = (int)Keys.X;
        public int jumpKey = (int)Keys.Z;
        public int pauseKey = (int)Keys.Escape;

        public int jumpButton = (int)Buttons.A;
        public int attackButton = (int)Buttons.X;
        public int pauseButton = (int)Buttons.Start;
        public int upButton = (int)Buttons.DPadUp;
        public int downButton = (int)Buttons.DPadDown;
        public int leftButton = (int)Buttons.DPadLeft;
        public int rightButton = (int)Buttons.DPadRight;

        public float songVol = 0.2f;
        public float fxVol = 0.5f;
    }

    public class Songs
    {
        public Song Title;
        public Song Wasteland;
        public Song Court;
        public Song BossWall;
        public Song Dungeon;
        public Song Palace;
        public Song Dirtmaster;
        public Song Elevator;
        public Song AfterElevator;
        public Song InnerPalace;
        public Song PreWizard;
        public Song Wizard;
        public Song SnakeBoss;
        public Song WoeEnd;
        public Song TitlePan;
        public Song TitleRock;
        public Song Heroes;

        /// <summary>
        /// Set by Play to the track it starts. Stop clears it to null.
        /// </summary>
        public Song CurrentSong;
        public Song myBGM;
        public float myVolume;

        /// <summary>
        /// Each path joins the executable's base directory, the content root and a relative file
        /// name. The Song is then built straight from that file instead of going through
        /// Content.Load, so the Content argument supplies only the root directory.
        /// </summary>
        public void Load(ContentManager Content)
        {
            Dirtmaster = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/7db.xnb")); 
            Heroes = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/16hoh.xnb"));
            Elevator = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/8ev.xnb")); 
            PreWizard = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/12pw.xnb"));
            BossWall = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/4wb.xnb")); 
            Palace = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/10op.xnb"));
            InnerPalace = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/11ip.xnb")); 
            AfterElevator = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/9ae.xnb"));
            Wizard = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/13wb.xnb")); 
            SnakeBoss = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/14sb.xnb"));
            WoeEnd = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/15es.xnb")); 
            Dungeon = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/6dg.xnb"));
            Title = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/2il.xnb")); 
            TitlePan = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/1ipu.xnb")); 
            Wasteland = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/3wl.xnb")); 
            Court = new Song(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Content.RootDirectory, "ad/5cs.xnb")); 
            // Dereferences Game1.instance, so the game object must exist before this runs.
            MasterVolume.MasterSongVolume = Game1.instance.storedSongVolume;
        }

        /// <summary>
        /// The short overload always loops the track.
        /// </summary>
        public void Play(Song SongToPlay)
        {
            Play(SongToPlay, true);
        }

        /// <summary>
        /// The player is stopped first, so the old track never keeps playing under the new one.
        /// SongVolume is then reset to 1; this is the fade factor that QuickTransition and Stop
        /// lower, so each new track starts unfaded.
        /// </summary>
        public void Play(Song SongToPlay, bool Repeat)
        {
			MediaPlayer.Stop();
            
            MediaPlayer.IsRepeating = Repeat;
            
            CurrentSong = SongToPlay;
            MasterVolume.SongVolume = 1;

            MediaPlayer.Play(SongToPlay);
        }

        /// <summary>
        /// Called once per frame: each call either lowers the fade level by one step or, once it
        /// reaches zero, starts the new track.
        /// </summary>
        public void QuickTransition(Song SongToPlay, bool Repeat, float fadeSpeed)
        {
            // A fadeSpeed of 0 means cut at once: the volume becomes 0, so the else branch starts
            // the new song within this same call.
            if (fadeSpeed == 0)
            {
                MasterVolume.SongVolume = 0;
            }

            if (MasterVolume.SongVolume > 0)
            {
                // The step scales with frame time. For example, with fadeSpeed 2 and TimeElapsed
                // 0.016, each call removes 0.032, so a fade from 1 takes about 32 calls.
                MasterVolume.SongVolume -= fadeSpeed * Core.TimeElapsed;
                return;
            }
            else
            {
                // Play restores SongVolume to 1. Any further call would start fading the new
                // track, so the caller must stop calling once the switch happens.
                Game1.Songs.Play(SongToPlay);
                return;
            }
        }

        /// <summary>
        /// Per-frame fade-out, with the same stepping and fadeSpeed 0 rule as QuickTransition.
        /// </summary>
        public void Stop(float fadeSpeed)
        {
            // Cleared on the first call, so CurrentSong is already null while the old track is
            // still fading out.
            CurrentSong = null;
            
            if (fadeSpeed == 0)
            {
                MasterVolume.SongVolume = 0;
            }

            if (MasterVolume.SongVolume > 0)
            {
                MasterVolume.SongVolume -= fadeSpeed * Core.TimeElapsed;
                return;
            }
            else
            {
                // The player is stopped only once the fade level has reached 0 or below.
                MediaPlayer.Stop();
                return;
            }
        }
    }

    public class SFX
    {
        public SoundEffect tinySword1;
        public SoundEffect tinySword2;
        public SoundEffect tinySword3;
        public SoundEffect tinyImpact;
        public SoundEffect forwardSlash;
        public SoundEffect spinningSlash;
        public SoundEffect tinyJump;
        public SoundEffect tinyLand;
        public SoundEffect tinyHit;
        public SoundEffect tinyDead;

        public SoundEffect smashBlock;
        public SoundEffect enemyHit;
        public SoundEffect attackDeflected;
        public SoundEffect magicDeflected;

        public SoundEffect vulturePeck;
        public SoundEffect vultureExplode;
        public SoundEffect vultureFlail;
        public SoundEffect vultureCall;

        public SoundEffect chainStruggle;
        public SoundEffect chainBreak;

        public SoundEffect cobraSpit;
        public SoundEffect redSnakeHiss;

        public SoundEffect blowGun;
        public SoundEffect dirtWhip;
        public SoundEffect dirtLaugh;
        public SoundEffect dirtWhistle;
        public SoundEffect dirtBomb;

        public SoundEffect eyeLaser;
        public SoundEffect fanaticCharge;
        public SoundEffect fanaticLaunch;

        public SoundEffect grabbyHand;

        public SoundEffect snakeBossCharge;
        public SoundEffect snakeBossFireLaser;
        public SoundEffect snakeBossEggSpit;
        public SoundEffect snakeBossDie;

        public SoundEffect cannonFire;

        public SoundEffect teleportOut;
        public SoundEffect teleportIn;
        public SoundEffect wizSmallShot;
        public SoundEffect wizBallOfDeath;
        public SoundEffect wizBowStretch;
        public SoundEffect wizBowRelease;

        public SoundEffect snakeArrow;
        public SoundEffect bombSplode;
        public SoundEffect dropBlockFall;
        public SoundEffect dropBlockBreak;
        public SoundEffect smokePoof;
        public SoundEffect drip;
        public SoundEffect runningWater;
        public SoundEffect elevatorStart;
        public SoundEffect elevatorGear;
        public SoundEffect palaceExplode;

        public SoundEffect titleSwordLock;
        public SoundEffect titleSwordStab;
        public SoundEffect pauseSound;
        public SoundEffect menuSound;
        public SoundEffect menuPick;
        public SoundEffect titleBattleSounds;
        public SoundEffect treeSounds;
        public SoundEffect preWizSounds;
        public SoundEffect haremSounds;
        public SoundEffect potBreak;
        public SoundEffect wallDoor;
        public SoundEffect fallDownHole;

        public SoundEffect coin;
        public SoundEffect diamond;
        public SoundEffect food;

        /// <summary>
        /// lastSmashTime is a single timestamp shared by the coin throttle and the impact throttle
        /// in Play.
        /// </summary>
        SoundEffect lastSound;
        double lastSmashTime;

        /// <summary>
        /// Each effect is loaded by asset name relative to the content root.
        /// </summary>
        public void Load(ContentManager Content)
        {
            tinySword1 = Content.Load<SoundEffect>("ad/SFX/3 sword swing overhead"); 
            tinySword2 = Content.Load<SoundEffect>("ad/SFX/4 sword swing baseball"); 
            tinySword3 = Content.Load<SoundEffect>("ad/SFX/6 sword swing overhead slam"); 
            forwardSlash = Content.Load<SoundEffect>("ad/SFX/5 sword swing forward charge"); 
            spinningSlash = Content.Load<SoundEffect>("ad/SFX/7 sword swing aerial spin"); 
            tinyImpact = Content.Load<SoundEffect>("ad/SFX/8 elbow drop impact v2"); 
            tinyHit = Content.Load<SoundEffect>("ad/SFX/9 player hit"); 
            tinyDead = Content.Load<SoundEffect>("ad/SFX/dead1"); 
            tinyJump = Content.Load<SoundEffect>("ad/SFX/1 jump 1"); 
            tinyLand = Content.Load<SoundEffect>("ad/SFX/2 jump landing 2 v2");
            food = Content.Load<SoundEffect>("ad/SFX/food");
            coin = Content.Load<SoundEffect>("ad/SFX/52 coin");
            diamond = Content.Load<SoundEffect>("ad/SFX/54 diamond pickup");

            titleSwordStab = Content.Load<SoundEffect>("ad/SFX/69 sword stabs title v2"); 
            titleSwordLock = Content.Load<SoundEffect>("ad/SFX/58 title screen sword lock"); 

            menuSound = Content.Load<SoundEffect>("ad/SFX/61 menu move selector");
            menuPick = Content.Load<SoundEffect>("ad/SFX/62 menu make selection v2");
            pauseSound = Content.Load<SoundEffect>("ad/SFX/60 pause");
            titleBattleSounds = Content.Load<SoundEffect>("ad/SFX/63 title screen battle ambience");
            treeSounds = Content.Load<SoundEffect>("ad/SFX/64 tied to tree ambience v2");
            haremSounds = Content.Load<SoundEffect>("ad/SFX/65 bath harem ambience"); 
            preWizSounds = Content.Load<SoundEffect>("ad/SFX/67 pre-wizard boss ambience");

            elevatorGear = Content.Load<SoundEffect>("ad/SFX/59 elevator gears rumbling"); 
            elevatorStart = Content.Load<SoundEffect>("ad/SFX/57 elevator start stop");
            runningWater = Content.Load<SoundEffect>("ad/SFX/56 running water faucet"); 
            drip = Content.Load<SoundEffect>("ad/SFX/55 water drip 2"); 

            fallDownHole = Content.Load<SoundEffect>("ad/SFX/32 falling down hole"); 
            palaceExplode = Content.Load<SoundEffect>("ad/SFX/58 palace being destroyed"); 
            enemyHit = Content.Load<SoundEffect>("ad/SFX/11 enemy hit 2 louder");
            attackDeflected = Content.Load<SoundEffect>("ad/SFX/12 attack deflected");
            magicDeflected = Content.Load<SoundEffect>("ad/SFX/12 attack deflect (magic)");

            smashBlock = Content.Load<SoundEffect>("ad/SFX/51 smashing wall block");
            bombSplode = Content.Load<SoundEffect>("ad/SFX/48 bomb explosion"); 
            dropBlockFall = Content.Load<SoundEffect>("ad/SFX/49 drop block falling"); 
            dropBlockBreak = Content.Load<SoundEffect>("ad/SFX/50 drop block breaking"); 

            vulturePeck = Content.Load<SoundEffect>("ad/SFX/13 vulture peck v2");
            vultureFlail = Content.Load<SoundEffect>("ad/SFX/72 vulture cutscene v5"); 
            vultureCall = Content.Load<SoundEffect>("ad/SFX/15 vulture call"); 
            vultureExplode = Content.Load<SoundEffect>("ad/SFX/16 vulture explodes to turkey");
            chainStruggle = Content.Load<SoundEffect>("ad/SFX/14 chains struggle"); 
            chainBreak = Content.Load<SoundEffect>("ad/SFX/17 chain break");
            cobraSpit = Content.Load<SoundEffect>("ad/SFX/19 cobra spit");
            blowGun = Content.Load<SoundEffect>("ad/SFX/20 blowgun"); 
            dirtWhip = Content.Load<SoundEffect>("ad/SFX/21 dirtboss whip attack v2");
            dirtLaugh = Content.Load<SoundEffect>("ad/SFX/22 dirtboss laugh");
            dirtWhistle = Content.Load<SoundEffect>("ad/SFX/24 dirtboss whistle");
            dirtBomb = Content.Load<SoundEffect>("ad/SFX/23 dirtboss throw bomb");
            eyeLaser = Content.Load<SoundEffect>("ad/SFX/18 firing eye laser"); 
            fanaticCharge = Content.Load<SoundEffect>("ad/SFX/25 fanatic magic charge v2");
            fanaticLaunch = Content.Load<SoundEffect>("ad/SFX/26 fanatic launch magic"); 
            grabbyHand = Content.Load<SoundEffect>("ad/SFX/29 skeleton hand grab 4");
            redSnakeHiss = Content.Load<SoundEffect>("ad/SFX/19 cobra spit");

            snakeBossCharge = Content.Load<SoundEffect>("ad/SFX/33 snake boss charge laser v3"); 
            snakeBossFireLaser = Content.Load<SoundEffect>("ad/SFX/34 snake laser v2"); 
            snakeBossEggSpit = Content.Load<SoundEffect>("ad/SFX/35 snake boss spit egg"); 
            snakeBossDie = Content.Load<SoundEffect>("ad/SFX/36 snake boss dies");

            cannonFire = Content.Load<SoundEffect>("ad/SFX/37 wall cannon fire"); 
            wallDoor = Content.Load<SoundEffect>("ad/SFX/38 wall door v2");

            teleportOut = Content.Load<SoundEffect>("ad/SFX/40 wizard teleport out v2"); 
            teleportIn = Content.Load<SoundEffect>("ad/SFX/41 teleport in v2"); 
            wizSmallShot = Content.Load<SoundEffect>("ad/SFX/42 release small magic shot");
            wizBallOfDeath = Content.Load<SoundEffect>("ad/SFX/43 large ball of death"); 
            wizBowStretch = Content.Load<SoundEffect>("ad/SFX/44 stretching bowstring"); 
            wizBowRelease = Content.Load<SoundEffect>("ad/SFX/45 bow release");
            snakeArrow = Content.Load<SoundEffect>("ad/SFX/46 snake arrow v2"); 
            potBreak = Content.Load<SoundEffect>("ad/SFX/31 pot break v2");; 
            smokePoof = Content.Load<SoundEffect>("ad/SFX/smoke poof");

            // Dereferences Game1.instance, like Songs.Load. This overwrites any effect volume that
            // loadConfig set before it.
            MasterVolume.MasterSoundEffectVolume = Game1.instance.storedSFXVolume;
        }

        /// <summary>
        /// Plays a one-shot effect at the master volume. The transition gate and the rate limits
        /// apply only here, not in PlayVolume or PlayLooping.
        /// </summary>
        public void Play(SoundEffect SoundToPlay)
        {
            // The comparison is exact, so any alpha below 1 still lets sounds through.
            if (Game1.instance.fullScreenAlpha == 1)
            {
                return;    //no sound plays during transitions
            }

            // Coins are limited to one per 0.025 s. For example, a coin at 10.00 s blocks a second
            // coin at 10.01 s but allows one at 10.03 s.
            if (SoundToPlay == coin)
            {
                if ((Core.UpdateTime.TotalGameTime.TotalSeconds) - lastSmashTime >= 0.025f)
                {
                    lastSmashTime = Core.UpdateTime.TotalGameTime.TotalSeconds;
                }
                else
                {
                    return;
                }
            }

            // Impact and menu-pick sounds need 0.15 s since lastSmashTime, and coins also update
            // that timestamp. After a smash at 10.00 s, a coin at 10.03 s plays and moves the
            // stamp, so an enemy hit at 10.16 s is only 0.13 s later and is dropped.
            if (SoundToPlay == smashBlock || SoundToPlay == enemyHit || SoundToPlay == tinyHit || SoundToPlay == magicDeflected || SoundToPlay == attackDeflected || SoundToPlay == menuPick)
            {
                if ((Core.UpdateTime.TotalGameTime.TotalSeconds) - lastSmashTime >= 0.15f)
                {
                    lastSmashTime = Core.UpdateTime.TotalGameTime.TotalSeconds;
                }
                else
                {
                    return;
                }
            }
            
            lastSound = SoundToPlay;
            // Plays at the master effect volume with no pitch shift and centre pan.
            SoundToPlay.Play(MasterVolume.MasterSoundEffectVolume, 0, 0);
        }

        /// <summary>
        /// Skips the transition gate and the throttles, and uses Volume as given without scaling it
        /// by the master volume.
        /// </summary>
        public void PlayVolume(SoundEffect SoundToPlay, float Volume)
        {
            SoundToPlay.Play(Volume, 0, 0);
        }

        /// <summary>
        /// The caller owns the returned instance and must pass it to StopLoopingSound to end it,
        /// since the loop never stops by itself.
        /// </summary>
        public SoundEffectInstance PlayLooping(SoundEffect SoundToPlay, float Volume)
        {
            SoundEffectInstance instance = SoundToPlay.CreateInstance();
            instance.IsLooped = true;
            // The volume is computed once here, so a later change to the master volume is not
            // applied to this instance by this code.
            instance.Volume = Volume * MasterVolume.MasterSoundEffectVolume;
            instance.Play();
            return instance;
        }

        /// <summary>
        /// Takes the caller's variable by ref so that it can be cleared. A null instance is
        /// accepted.
        /// </summary>
        public void StopLoopingSound(ref SoundEffectInstance soundToStop)
        {
            if (soundToStop != null)
            {
                soundToStop.Stop();
                soundToStop.Dispose();
            }
            // Cleared outside the null check, so the caller's variable is always null afterwards
            // and a second call does nothing.
            soundToStop = null;
        }
    }
}
