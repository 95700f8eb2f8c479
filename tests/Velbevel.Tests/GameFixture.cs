/*
 * Shares one Game1 among every test in the "Game" collection, running all of its work on a single
 * thread that owns the graphics context. Run queues an action, blocks until it finishes and
 * rethrows its exception on the caller's thread. The constructor creates the game and runs its
 * first frame there, with high scores pointed at a fresh temp folder that Dispose removes.
 * Parallel test runs are switched off for the assembly, so tests never interleave on the shared
 * game.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velbevel.Tests
{
    /// <summary>
    /// One Game1 for all game tests, created and stepped on one thread, which owns its GL context.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        public Game1 Game;
        readonly string folder = Path.Combine(Path.GetTempPath(), "velbevel-tests-" + Guid.NewGuid());

        public GameFixture()
        {
            thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.Start();
            Run(() =>
            {
                Game = new Game1();
                Game.highScoresFile = Path.Combine(folder, "HighScores.xml");
                // With a variable time step, each RunOneFrame runs one Update and one Draw, and
                // the tests count frames on that basis.
                Game.IsFixedTimeStep = false;
                // The first frame loads content, so the high score table is read from the temp
                // folder set just above.
                Game.RunOneFrame();
            });
        }

        /// <summary>Runs the action on the game's thread and rethrows what it threw.</summary>
        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    // Set after the catch, so Wait returns even when the action throws.
                    done.Set();
                });
                done.Wait();
            }
            // ExceptionDispatchInfo keeps the original stack trace when the exception is rethrown
            // on the caller's thread.
            error?.Throw();
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            // Ends the worker's consuming loop, so Join can return.
            work.CompleteAdding();
            thread.Join();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
