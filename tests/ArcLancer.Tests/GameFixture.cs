using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ArcLancer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace ArcLancer.Tests
{
    /// <summary>
    /// One game for all tests (MonoGame runs one Game at a time): started in its window, then driven frame by frame
    /// through its own Update and Draw, with keys pressed the way the SDL platform hands them to Keyboard
    /// </summary>
    public class GameFixture : IDisposable
    {
        public Main game;
        /// <summary>
        /// A new temp folder for each run, so tests never read or write the user's own saves
        /// </summary>
        public string saveFolder = Path.Combine(Path.GetTempPath(), "arclancer-tests-" + Guid.NewGuid().ToString("N"));

        public GameFixture()
        {
            // Data and content paths are relative, so the working directory must be the build
            // output
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // On Linux, .NET's LocalApplicationData follows XDG_DATA_HOME, so it is set before the
            // game exists and saves land under saveFolder
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", saveFolder);
            game = new Main();
            // One frame runs Initialize and LoadContent, so the game is ready before any test
            game.RunOneFrame();
        }

        public void Dispose()
        {
            game.Dispose();
            if (Directory.Exists(saveFolder))
            {
                Directory.Delete(saveFolder, true);
            }
        }
    }

    /// <summary>
    /// xUnit builds one GameFixture for every class in this collection and runs those classes one
    /// after another, never in parallel
    /// </summary>
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    [Collection("game")]
    public abstract class GameTest
    {
        /// <summary>
        /// Update, Draw and LoadContent are protected on Game, so they are reached by reflection
        /// </summary>
        static readonly MethodInfo update = typeof(Game).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly MethodInfo draw = typeof(Game).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly MethodInfo loadContent = typeof(Game).GetMethod("LoadContent", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// SetKeys is internal to Keyboard; keys set here are what Keyboard.GetState returns
        /// </summary>
        static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
        protected Main game;
        /// <summary>
        /// Game time summed over every Step, so time keeps rising across frames
        /// </summary>
        TimeSpan total;

        /// <summary>
        /// A fresh game on its start screen: nothing saved, trial mode, default settings
        /// </summary>
        protected GameTest(GameFixture fixture)
        {
            game = fixture.game;
            // Deleting the saves gives each test a start with nothing saved
            if (Directory.Exists(fixture.saveFolder))
            {
                Directory.Delete(fixture.saveFolder, true);
            }
            Restart();
        }

        /// <summary>
        /// The game as after a new start, keeping what was saved
        /// </summary>
        protected void Restart()
        {
            Guide.SimulateTrialMode = true;
            // Releases any keys an earlier test left held
            Press();
            game.system = new SpaceAdventure.System();
            loadContent.Invoke(game, null);
            game.title = new SpaceAdventure.Title();
            game.menu = new SpaceAdventure.Menu();
            game.pauseTimer = 0;
            Main.currentState = Main.CurrentState.Start;
            Main.currentDifficulty = Main.CurrentDifficulty.Pilot;
            Main.difficulty = 2;
            // These are static and outlive a test, so they are reset on every restart
            Main.screenSize = new Rectangle(0, 0, 800, 600);
        }

        protected void Press(params Keys[] keys)
        {
            setKeys.Invoke(null, new object[] { new List<Keys>(keys) });
        }

        protected void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // Each frame is 16 ms: 60 frames make 960 ms
                total += TimeSpan.FromMilliseconds(16);
                update.Invoke(game, new object[] { new GameTime(total, TimeSpan.FromMilliseconds(16)) });
            }
        }

        protected void Draw()
        {
            draw.Invoke(game, new object[] { new GameTime(total, TimeSpan.FromMilliseconds(16)) });
        }

        /// <summary>
        /// Waits out the screens' key delays, then presses the keys for one frame
        /// </summary>
        protected void Tap(params Keys[] keys)
        {
            Press();
            // 32 frames is 512 ms of no keys held
            Step(32);
            Press(keys);
            Step(1);
            // Released straight away so the key counts as one press, not a hold
            Press();
        }

        protected void Taps(Keys key, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Tap(key);
            }
        }

        /// <summary>
        /// Holds the keys until the condition holds (at most the given frames)
        /// </summary>
        protected void HoldUntil(Func<bool> condition, int frames, params Keys[] keys)
        {
            Press(keys);
            // The condition is checked before each frame, so one already true steps no frames
            for (int i = 0; i < frames && !condition(); i++)
            {
                Step(1);
            }
            Press();
        }

        /// <summary>
        /// Start screen -> title -> Start -> Rookie/Pilot/Lancer -> tutorial -> menu hub
        /// </summary>
        protected void StartNewGame(int difficulty)
        {
            Tap(Keys.Space);
            Tap(Keys.Enter);
            // 0 downs picks Rookie, 1 Pilot, 2 Lancer
            Taps(Keys.Down, difficulty);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
        }

        /// <summary>
        /// Opens the hub entry at the given row
        /// </summary>
        protected void OpenHub(int row)
        {
            Taps(Keys.Down, row);
            Tap(Keys.Enter);
        }

        /// <summary>
        /// Hub -> MISSIONS -> the mission at the row -> briefing -> launch, and the camera's opening zoom is over
        /// </summary>
        protected Mission LaunchFromMenu(int row)
        {
            OpenHub(1);
            Taps(Keys.Down, row);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            // Snapping the zoom to its resting position skips the opening zoom
            game.camera.zoomPos = game.camera.staticPos;
            return game.missions[row];
        }

        protected StarCrossII.Achievement Medal(string handle)
        {
            return game.achievementHandler.GetAchievement(handle, game.achievements);
        }

        protected static string RepoFile(string path)
        {
            string dir = AppContext.BaseDirectory;
            // TrimEnd('/') makes GetDirectoryName drop one directory, not just a trailing slash
            while (!Directory.Exists(Path.Combine(dir, "src")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return Path.Combine(dir, path);
        }
    }
}
