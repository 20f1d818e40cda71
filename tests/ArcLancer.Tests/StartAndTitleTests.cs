/*
 * Checks the game's start-up and title flow. StartTests runs the built game as a separate process
 * and polls xdotool for its window and geometry, then uses the shared fixture to check the
 * storage-device step and that frames are drawn into Main.screenSize. TitleTests feeds keys
 * through the title screens to check difficulty choice, New Game Plus, the credits, and the
 * confirmations for returning to the title and shutting down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ArcLancer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;
using Xunit;

namespace ArcLancer.Tests
{
    public class StartTests : GameTest
    {
        public StartTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Starts a process with standard output redirected and reads all of it before waiting for
        /// exit, so a full pipe cannot stall the child, then returns the output trimmed.
        /// </summary>
        static string Run(string file, string arguments)
        {
            Process p = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Trim();
        }

        [Fact]
        public void TheStartOpensAnArcLancerWindowOf800By600()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "ArcLancer.dll") { WorkingDirectory = AppContext.BaseDirectory };
            using (Process game = Process.Start(start))
            {
                string window = "";
                // Polls every 500 ms for up to 120 tries, about a minute, until xdotool finds a
                // window owned by the game's process whose name is exactly Arc Lancer.
                for (int i = 0; i < 120 && window == ""; i++)
                {
                    Thread.Sleep(500);
                    window = Run("xdotool", "search --pid " + game.Id + " --name \"^Arc Lancer$\"");
                }
                // Only the first window id found is measured. When none is found, geometry stays
                // empty and the Contains check fails.
                string geometry = window == "" ? "" : Run("xdotool", "getwindowgeometry " + window.Split('\n')[0]);
                // Whether the process is still running is read before Kill, since after Kill it
                // would have exited.
                bool running = !game.HasExited;
                game.Kill();
                Assert.True(running);
                Assert.Contains("Geometry: 800x600", geometry);
            }
        }

        [Fact]
        public void SpacePicksTheStorageDeviceAndGoesToTheTitle()
        {
            Step(5);
            Assert.Equal(Main.CurrentState.Start, Main.currentState);
            Tap(Keys.Space);
            Assert.Equal(Main.CurrentState.Title, Main.currentState);
            Assert.NotNull(game.deviceManager.Device);
            Assert.Equal(Title.CurrentState.Hub, game.title.currentState);
        }

        [Fact]
        public void TheFrameIsDrawnIntoTheConfiguredScreenRectangle()
        {
            Color[] frame = new Color[800 * 600];
            Step(1);
            Draw();
            game.GraphicsDevice.GetBackBufferData(frame);
            // The sample is at row 350, column 300 of the 800-wide buffer, and with the default
            // screen rectangle it must not be black.
            Color startButton = frame[350 * 800 + 300];
            Assert.NotEqual(Color.Black, startButton);

            // Shifting the screen rectangle 100 pixels right moves the same pixel to column 400
            // and leaves column 300 black.
            Main.screenSize = new Rectangle(100, 0, 800, 600);
            Draw();
            game.GraphicsDevice.GetBackBufferData(frame);
            Assert.Equal(Color.Black, frame[350 * 800 + 300]);
            Assert.Equal(startButton, frame[350 * 800 + 400]);
        }
    }

    public class TitleTests : GameTest
    {
        public TitleTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void StartLeadsThroughDifficultyAndTutorialToTheMenu()
        {
            // Space leaves the start screen and Enter opens difficulty selection. Two Downs and
            // Enter then choose Lancer, which sets Main.difficulty to 1.
            Tap(Keys.Space);
            Tap(Keys.Enter);
            Assert.Equal(Title.CurrentState.SelectDifficulty, game.title.currentState);
            Taps(Keys.Down, 2);
            Tap(Keys.Enter);
            Assert.Equal(Title.CurrentState.Tutorial, game.title.currentState);
            Assert.Equal(Main.CurrentDifficulty.Lancer, Main.currentDifficulty);
            Assert.Equal(1, Main.difficulty);
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Menu, Main.currentState);
            Assert.Equal(0, game.system.credits);
        }

        [Fact]
        public void NewGamePlusIsOfferedOnceUnlockedAndStartsWithItsCredits()
        {
            // Unlocking the medal directly makes the title show the New Game Plus step after
            // Enter. Three more Enters reach the menu with 250000 credits.
            game.achievementHandler.GetAchievement("New Game Plus", game.achievements).isUnlocked = true;
            Tap(Keys.Space);
            Tap(Keys.Enter);
            Assert.Equal(Title.CurrentState.NewGamePlus, game.title.currentState);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Menu, Main.currentState);
            Assert.Equal(250000, game.system.credits);
        }

        [Fact]
        public void CreditsRollToTheEndAndReturnToTheTitle()
        {
            Tap(Keys.Space);
            // The fourth title entry opens the credits. They must still be running after 10
            // frames, then finish within 5000 frames and return to the title.
            Taps(Keys.Down, 3);
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Credits, Main.currentState);
            Assert.NotEmpty(game.credits.lines);
            Step(10);
            Assert.Equal(Main.CurrentState.Credits, Main.currentState);
            HoldUntil(() => Main.currentState != Main.CurrentState.Credits, 5000);
            Assert.True(game.credits.isDone);
            Assert.Equal(Main.CurrentState.Title, Main.currentState);
        }

        [Fact]
        public void ToTitleAndShutdownEachAskForConfirmation()
        {
            bool exited = false;
            // The handler records the exit attempt and cancels it, so the test host keeps running.
            EventHandler<ExitingEventArgs> cancelExit = (s, e) => { exited = true; e.Cancel = true; };
            StartNewGame(1);
            // Hub entry 8 is expected to open the to-title confirmation. Escape backs out to the
            // hub, and Enter after reopening returns to the title.
            OpenHub(8);
            Assert.Equal(Menu.CurrentState.Exit, game.menu.currentState);
            Tap(Keys.Escape);
            Assert.Equal(Menu.CurrentState.Hub, game.menu.currentState);
            OpenHub(8);
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Title, Main.currentState);

            // Three Enters are expected to go from the title back into a game at the menu, where
            // hub entry 9 asks to shut down.
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            OpenHub(9);
            Assert.Equal(Menu.CurrentState.Exit, game.menu.currentState);
            game.Exiting += cancelExit;
            Tap(Keys.Enter);
            // One extra frame lets the confirmed shutdown reach Exiting, and the handler is
            // removed afterward so it does not cancel later exits.
            game.RunOneFrame();
            game.Exiting -= cancelExit;
            Assert.True(exited);
        }
    }
}
