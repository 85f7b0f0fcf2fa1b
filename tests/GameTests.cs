using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Xunit;

namespace Tests
{
    public class GameTests
    {
        // Starts the real program (its build lands beside the tests) in a fresh working and save folder.
        static Process StartGame(string Work)
        {
            Directory.CreateDirectory(Work);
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

        [Fact]
        public void ProgramStartsSetsUpLoadsItsContentAndRuns()
        {
            string Work = Path.Combine(Path.GetTempPath(), "tbdx-start-" + Guid.NewGuid().ToString("N"));
            using (Process Game = StartGame(Work))
            {
                Thread.Sleep(10000);
                bool Running = !Game.HasExited;
                if (Running) Game.Kill(true);
                string Fatal = Path.Combine(Work, "FatalError.txt");
                Assert.False(File.Exists(Fatal), File.Exists(Fatal) ? File.ReadAllText(Fatal) : "");
                Assert.True(Running);
                Assert.True(File.Exists(Path.Combine(Work, "userdata/TinyBarbarianDX/Config/Engine.ini")));
            }
        }
    }
}
