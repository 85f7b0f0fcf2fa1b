using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Quail2D;
using TinyBarbarianDX;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The fixture is made once, before the first test of the collection, and disposed after the
    /// last one.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<RunningGame> { }

    // MonoGame makes its graphics devices on one thread only: every game of the tests runs on this one.
    public static class GameThread
    {
        static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static GameThread()
        {
            // A background thread, so it never keeps the process alive.
            new Thread(() => { foreach (Action Item in Work.GetConsumingEnumerable()) Item(); }) { IsBackground = true }.Start();
        }

        public static Task Start(Action Item)
        {
            TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>();
            // An exception from the item faults the task instead of stopping the thread.
            Work.Add(() => { try { Item(); Done.SetResult(true); } catch (Exception E) { Done.SetException(E); } });
            return Done.Task;
        }

        public static void Invoke(Action Item)
        {
            // Blocks until the item has run. Called from the game thread itself, it would wait
            // forever on its own queue.
            Start(Item).GetAwaiter().GetResult();
        }
    }

    // The real program running in this process, on a thread of its own, as Program.Main runs it: the tests press
    // real keys (xdotool, on the Xvfb display the tests run under), read the game's state and, where a test needs
    // a room directly, run the game's own calls between two frames.
    public sealed class RunningGame : IDisposable
    {
        public Game1 Game;
        /// <summary>
        /// A fresh folder for each run, so that no saved game or score is carried over.
        /// </summary>
        public string Data = Path.Combine(Path.GetTempPath(), "tbdx-play-" + Guid.NewGuid().ToString("N"));
        Exception Failure;
        readonly Task Loop;
        readonly ConcurrentQueue<Action> Calls = new ConcurrentQueue<Action>();

        public RunningGame()
        {
            // Must be set before Game1 is made, so that the save files go under Data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Data);
            Environment.SetEnvironmentVariable("QUAIL2D_NO_MULTISAMPLING", "1");
            Loop = GameThread.Start(() =>
            {
                try
                {
                    using (Game = new Game1())
                    {
                        // Queued calls run on the game thread before drawing, between two updates.
                        Core.OnDrawBefore = (Transform, Item) => { Action Call; while (Calls.TryDequeue(out Call)) Call(); };
                        Game.Run();
                    }
                }
                catch (Exception E) { Failure = E; }
            });
            // A loaded font is taken as the sign that content is loaded.
            Until(() => Game != null && Game.mainFont != null, 30);
            Thread.Sleep(2000);
            // Keys from xdotool go to the focused window.
            Run("xdotool", "search --name TinyBarbarianDX windowfocus");
        }

        static void Run(string Tool, string Arguments)
        {
            // Waits for the tool to exit, so that keys are sent in order.
            using (Process P = Process.Start(new ProcessStartInfo(Tool, Arguments) { RedirectStandardOutput = true })) P.WaitForExit();
        }

        public void Press(string Key, int HoldMs = 80)
        {
            Run("xdotool", "keydown " + Key);
            Thread.Sleep(HoldMs);
            Run("xdotool", "keyup " + Key);
            Thread.Sleep(400);
        }

        // Holds a key only until the game has seen it (for keys the game acts on in every frame they are down).
        public void HoldUntil(string Key, Func<bool> Seen, double Seconds, string What)
        {
            Run("xdotool", "keydown " + Key);
            Stopwatch Clock = Stopwatch.StartNew();
            while (!Seen() && Clock.Elapsed.TotalSeconds < Seconds) Thread.Sleep(2);
            Run("xdotool", "keyup " + Key);
            // With 0 seconds this checks once more and fails with What if the key was never seen.
            Until(Seen, 0, What);
        }

        public void KeyDown(string Key) { Run("xdotool", "keydown " + Key); }
        public void KeyUp(string Key) { Run("xdotool", "keyup " + Key); }

        // Waits until the condition holds; fails the test after the given seconds or when the game has died.
        public void Until(Func<bool> Condition, double Seconds, string What = "")
        {
            Stopwatch Clock = Stopwatch.StartNew();
            while (true)
            {
                if (Failure != null) throw new Exception("the game stopped", Failure);
                // Game state read while a room loads can be null for a moment, so that counts as
                // not yet.
                try { if (Condition()) return; } catch (NullReferenceException) { }
                if (Clock.Elapsed.TotalSeconds > Seconds) Assert.Fail("timed out waiting " + What + " (in " + Game.currentLevelName + ", room " + Game.roomNumber + ", player at " + Player.Location + ")");
                Thread.Sleep(50);
            }
        }

        // Runs a call on the game's thread between two frames and waits for it.
        public void Do(Action Call)
        {
            ManualResetEventSlim Done = new ManualResetEventSlim();
            Exception Thrown = null;
            // The exception is kept and rethrown on the test thread with its stack.
            Calls.Enqueue(() => { try { Call(); } catch (Exception E) { Thrown = E; } finally { Done.Set(); } });
            Until(() => Done.IsSet, 10, "for the game thread");
            if (Thrown != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(Thrown).Throw();
        }

        public oTinyB Player { get { return Game.tinyBCollection.GameObjectsList[0]; } }

        public void Dispose()
        {
            if (Game != null) Game.Exit();
            Loop.Wait(10000);
        }
    }
}
