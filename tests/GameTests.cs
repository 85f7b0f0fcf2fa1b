/*
 * These are end-to-end tests. One runs the built game as a separate dotnet process and drives it
 * with xdotool key events. The other builds Game1 inside the test process through
 * GameThread.Invoke to check how the configuration is loaded. StartGame gives each run its own
 * working folder and save root, sets QUAIL2D_NO_MULTISAMPLING, and picks OpenAL Soft's null audio
 * driver. Results are checked through files the game leaves behind: no FatalError.txt, Engine.ini,
 * the saved configData text and the first screenshot PNG.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Quail2D;
using TinyBarbarianDX;

using Xunit;

namespace Tests
{
    public class GameTests
    {
        // Starts the real program (its build lands beside the tests) in a fresh working and save folder.
        static Process StartGame(string Work)
        {
            Directory.CreateDirectory(Work);
            // The DLL path is quoted so that a path with spaces stays one argument to dotnet.
            ProcessStartInfo Info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "TinyBarbarianDX.dll") + "\"")
            {
                WorkingDirectory = Work,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            Info.Environment["XDG_DATA_HOME"] = Path.Combine(Work, "userdata");
            Info.Environment["QUAIL2D_NO_MULTISAMPLING"] = "1";
            Info.Environment["ALSOFT_DRIVERS"] = "null";
            return Process.Start(Info);
        }

        static void Press(string Key)
        {
            // Each key is held for 80 ms, then half a second passes before the next key.
            Process.Start("xdotool", "keydown " + Key).WaitForExit(); Thread.Sleep(80);
            Process.Start("xdotool", "keyup " + Key).WaitForExit(); Thread.Sleep(500);
        }

        [Fact]
        public void TitleMenuOptionsSaveTheVolumeScreenshotAndQuit()
        {
            // The "N" format gives 32 hex digits with no dashes, so each run gets a new, empty
            // folder.
            string Work = Path.Combine(Path.GetTempPath(), "tbdx-menu-" + Guid.NewGuid().ToString("N"));
            using (Process Game = StartGame(Work))
            {
                Thread.Sleep(6000);
                // xdotool focuses the window whose title matches, so the key events reach the
                // game.
                Process Find = Process.Start(new ProcessStartInfo("xdotool", "search --name TinyBarbarianDX windowfocus") { RedirectStandardOutput = true });
                Find.WaitForExit();
                Press("Return");                                   // logo screen -> Dest, whose intro ends on the title menu
                Thread.Sleep(75000);
                Press("Down"); Press("Down"); Press("Return");    // Options
                Press("Down"); Press("Down"); Press("Right");     // Music Volume +5%
                Press("Down"); Press("Down"); Press("Down"); Press("Return");   // Back: saves the settings
                Press("F12");
                Press("Down"); Press("Return");                   // Quit to OS
                bool Quit = Game.WaitForExit(10000);
                // Kill(true) ends the whole process tree. The asserts come after it, so a hung
                // game is cleaned up before a failure is reported.
                if (!Quit) Game.Kill(true);

                Assert.False(File.Exists(Path.Combine(Work, "FatalError.txt")));
                Assert.True(Quit);
                Assert.True(File.Exists(Path.Combine(Work, "userdata/TinyBarbarianDX/Config/Engine.ini")));
                // One Right step in the volume menu is expected to leave the saved songVol at
                // 0.25.
                Assert.Contains("songVol (float): 0.25", File.ReadAllText(Path.Combine(Work, "userdata/TinyBarbarianDX/SavedObjects/configData")));
                using (BinaryReader Png = new BinaryReader(File.OpenRead(Path.Combine(Work, "tinyBcap0.png"))))
                {
                    // This skips the 8-byte PNG signature plus the IHDR chunk's 4-byte length and
                    // 4-byte type. The next 8 bytes are width and height, big-endian.
                    Png.ReadBytes(16);
                    byte[] Size = Png.ReadBytes(8);
                    // The bytes are joined most significant first, giving the expected 1280 by 600
                    // capture.
                    Assert.Equal(1280, (Size[0] << 24) | (Size[1] << 16) | (Size[2] << 8) | Size[3]);
                    Assert.Equal(600, (Size[4] << 24) | (Size[5] << 16) | (Size[6] << 8) | Size[7]);
                }
            }
        }

        [Fact]
        public void ConfigIsReadBackAndABadOrMissingFileLeavesTheDefaults()
        {
            string Data = Path.Combine(Path.GetTempPath(), "tbdx-config-" + Guid.NewGuid().ToString("N"));
            // The variables are set on this process because Game1 runs in-process here.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Data);
            Environment.SetEnvironmentVariable("QUAIL2D_NO_MULTISAMPLING", "1");
            GameThread.Invoke(() =>
            {
                using (Game1 Game = new Game1())
                {
                    Game.loadConfig();
                    // The data folder is new and empty, so there is no configData and the defaults
                    // apply.
                    Assert.Equal(new ConfigData().songVol, XNAToMonoGameSupport.MasterVolume.MasterSongVolume);

                    Assert.True(Core.SaveObjectToStorage("configData", new ConfigData { songVol = 0.45f, fxVol = 0.9f }));
                    Game.loadConfig();
                    Assert.Equal(0.45f, XNAToMonoGameSupport.MasterVolume.MasterSongVolume);
                    Assert.Equal(0.9f, XNAToMonoGameSupport.MasterVolume.MasterSoundEffectVolume);

                    // The float field cannot be parsed from "loud". Both volumes then go back to
                    // their defaults, fxVol included, even though the file does not name it.
                    Assert.True(Core.SaveTextToStorage("SavedObjects", "configData", "Root (class):\n songVol (float): loud\n"));
                    Game.loadConfig();
                    Assert.Equal(new ConfigData().songVol, XNAToMonoGameSupport.MasterVolume.MasterSongVolume);
                    Assert.Equal(new ConfigData().fxVol, XNAToMonoGameSupport.MasterVolume.MasterSoundEffectVolume);
                }
            });
        }
    }
}
