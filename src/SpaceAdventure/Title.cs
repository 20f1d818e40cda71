/*
 * Runs the title menu as a small state machine. The hub leads either to the load list, or through
 * an optional New Game Plus prompt to difficulty selection and then the tutorial screen. Update
 * reads keyboard and pIndex gamepad input, moves a row cursor held in pos.Y, and holds every
 * action behind a millisecond cooldown. Draw renders the current state's screen with the cursor on
 * that row. The chosen difficulty goes into static fields on Main, and the New Game Plus choice is
 * kept in newGamePlus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

using ArcLancer;
using StarCross;
using StarCrossII;
using SpaceAdventure;
using TEA;

namespace SpaceAdventure
{
    public class Title
    {
        public enum CurrentState
        {
            Hub,
            Loading,
            NewGamePlus,
            SelectDifficulty,
            Tutorial
        }
        
        public CurrentState currentState;
        /// <summary>
        /// Milliseconds left before input is read again; it starts at clickDelay, so input is
        /// ignored for the first 300 ms.
        /// </summary>
        public int timer;
        public int moveDelay;
        public int clickDelay;
        /// <summary>
        /// Only Y is used, as the index of the selected row.
        /// </summary>
        public Vector2 pos;
        public bool newGamePlus;

        public Title ()
        {
            currentState = CurrentState.Hub;
            moveDelay = 150;
            clickDelay = 300;
            timer = clickDelay;
        }

        /// <summary>
        /// Call once per frame. The input branches are plain ifs checked in sequence, so held
        /// directions and buttons can all act in the same frame.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, System system, ref StorageContainer container, StorageDeviceManager deviceManager, Sound sound, AchievementHandler achievementHandler, List<Achievement> achievements)
        {
            KeyboardState state = Keyboard.GetState();
            GamePadState gpState = GamePad.GetState(pIndex);

            // Clamping at 0 keeps the timer == 0 test below reachable after a frame that
            // overshoots.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                timer = 0;
            }

            if (timer == 0)
            {
                // The stick must pass half deflection to count as a move.
                if (state.IsKeyDown(Keys.Up) || (gpState.ThumbSticks.Left.Y > 0.5f))
                {
                    pos.Y -= 1;
                    if (pos.Y <= 0)
                    {
                        pos.Y = 0;
                    }
                    timer = moveDelay;
                    sound.PlaySfx("Cursor");
                }
                if ((state.IsKeyDown(Keys.Down) || (gpState.ThumbSticks.Left.Y < -0.5f)))
                {
                    pos.Y += 1;
                    // Row limits per state: Hub 3 (Start, Load, Exit, Credits), Loading the last
                    // save index, SelectDifficulty 2 and NewGamePlus 1; Tutorial has no limit.
                    if (currentState == CurrentState.Hub && (pos.Y >= 3))
                    {
                        pos.Y = 3;
                    }
                    if (currentState == CurrentState.Loading && (pos.Y >= system.saveFiles.Count - 1))
                    {
                        pos.Y = system.saveFiles.Count - 1;
                    }
                    if (currentState == CurrentState.SelectDifficulty && (pos.Y > 2))
                    {
                        pos.Y = 2;
                    }
                    if (currentState == CurrentState.NewGamePlus && (pos.Y > 1))
                    {
                        pos.Y = 1;
                    }
                    timer = moveDelay;
                    sound.PlaySfx("Cursor");
                }
                if (state.IsKeyDown(Keys.Escape) || gpState.IsButtonDown(Buttons.B))
                {
                  // Back returns any sub-screen to the hub with the cursor on the top row; on the
                  // hub it only restarts the cooldown and plays the sound.
                  if (currentState == CurrentState.Loading || currentState == CurrentState.SelectDifficulty || currentState == CurrentState.NewGamePlus || currentState == CurrentState.Tutorial)
                        {
                            currentState = CurrentState.Hub;
                            pos.Y = 0;
                        }
                    timer = clickDelay;
                    sound.PlaySfx("Cursor");
                }
                // The state checks run in this order so that a screen entered by this press is not
                // handled again in the same frame. NewGamePlus moves to SelectDifficulty after
                // that check has already run, and the hub checks come last.
                if (state.IsKeyDown(Keys.Enter) || gpState.IsButtonDown(Buttons.A))
                {
                    if (currentState == CurrentState.SelectDifficulty)
                    {
                        // Main.difficulty runs opposite to the names: Rookie 3, Pilot 2, Lancer 1.
                        if (pos.Y == 0)
                        {
                            Main.currentDifficulty = Main.CurrentDifficulty.Rookie;
                            Main.difficulty = 3;

                        }
                        if (pos.Y == 1)
                        {
                            Main.currentDifficulty = Main.CurrentDifficulty.Pilot;
                            Main.difficulty = 2;
                        }
                        if (pos.Y == 2)
                        {
                            Main.currentDifficulty = Main.CurrentDifficulty.Lancer;
                            Main.difficulty = 1;
                        }
                        // Within this method, Tutorial responds only to Back, which returns to the
                        // hub.
                        currentState = CurrentState.Tutorial;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.NewGamePlus)
                    {
                        if (pos.Y == 0)
                        {
                            // Row 0 is Accept and row 1 is Pass, matching the Draw layout.
                            newGamePlus = true;
                        }
                        if (pos.Y == 1)
                        {
                            newGamePlus = false;
                        }
                        currentState = CurrentState.SelectDifficulty;
                        timer = clickDelay;
                        pos.Y = 0;
                    }
                    if (currentState == CurrentState.Hub && (pos.Y == 0))
                    {
                        // Achievements are loaded first; if the load or the lookup throws, the
                        // menu stays on the hub with the cursor reset.
                        try
                        {
                            achievementHandler.Load(deviceManager, ref container, achievements);
                            // Players with the New Game Plus achievement unlocked see the
                            // credit-transfer prompt before the difficulty screen.
                            if (achievementHandler.GetAchievement("New Game Plus", achievements).isUnlocked)
                            {
                                currentState = CurrentState.NewGamePlus;
                            }
                            else
                            {
                                currentState = CurrentState.SelectDifficulty;
                            }
                            timer = clickDelay;
                            pos.Y = 0;
                        }
                        catch
                        {
                            timer = clickDelay;
                            pos.Y = 0;
                        }
                    }
                    if (currentState == CurrentState.Hub && (pos.Y == 1))
                    {
                        // In trial mode, Load only restarts the cooldown.
                        if (!Main.trialMode)
                        {
                            try
                            {
                                // The state changes before LoadSaveFiles runs, so if loading
                                // throws, the catch leaves the menu on the load list with the
                                // cursor at 0.
                                currentState = CurrentState.Loading;
                                system.LoadSaveFiles(ref container, deviceManager);
                                pos.Y = 0;
                                timer = clickDelay;
                            }
                            catch
                            {
                                timer = clickDelay;
                                pos.Y = 0;
                            }
                        }
                        else
                        {
                            timer = clickDelay;
                        }
                    }
                    // Plays on every confirm press, including rows 2 and 3, which no branch above
                    // handles.
                    sound.PlaySfx("Decision");
                }
            }
        }

        public void Draw (SpriteBatch batch, System system, Font font)
        {
            batch.Draw(system.titleTex, new Rectangle(0, 0, 800, 600), Color.White);
            if (currentState == CurrentState.Hub)
            {
                font.Draw(batch, font.xLarge, "Arc Lancer", new Vector2(96, 64));
                if (Main.trialMode)
                {
                    // In trial mode the hub also shows a "Buy!" prompt beside the Back button
                    // icon.
                    batch.Draw(system.buttons["Back"], new Rectangle(96, 128, 32, 32), Color.White);
                    font.Draw(batch, font.large, "Buy!", new Vector2(128, 128));
                }
                font.Draw(batch, font.large, "Start", new Vector2(480, 384));
                font.Draw(batch, font.large, "Load", new Vector2(480, 416));
                font.Draw(batch, font.large, "Exit", new Vector2(480, 448));
                font.Draw(batch, font.large, "Credits", new Vector2(480, 480));
                // Rows sit 32 pixels apart from y 384; the cursor box is offset 4 pixels left of
                // and below each row's text.
                system.DrawCursor(batch, new Rectangle(476, 388 + 32 * (int)pos.Y, 160, 32));
            }
            if (currentState == CurrentState.SelectDifficulty)
            {
                font.Draw(batch, font.xLarge, "Select Difficulty", new Vector2(96, 64));
                font.Draw(batch, font.medium, "Settings may be modified later in config", new Vector2(96, 128));
                font.Draw(batch, font.large, "Rookie", new Vector2(480, 384));
                font.Draw(batch, font.large, "Pilot", new Vector2(480, 416));
                font.Draw(batch, font.large, "Lancer", new Vector2(480, 448));
                system.DrawCursor(batch, new Rectangle(476, 388 + 32 * (int)pos.Y, 160, 32));
            }
            if (currentState == CurrentState.NewGamePlus)
            {
                font.Draw(batch, font.xLarge, "New Game Plus?", new Vector2(96, 64));
                font.Draw(batch, font.medium, "Transfer 250,000 credits", new Vector2(96, 128));
                font.Draw(batch, font.large, "Accept", new Vector2(480, 384));
                font.Draw(batch, font.large, "Pass", new Vector2(480, 416));
                system.DrawCursor(batch, new Rectangle(476, 388 + 32 * (int)pos.Y, 160, 32));
            }
            if (currentState == CurrentState.Tutorial)
            {
                batch.Draw(system.tutorialTex, new Rectangle(0, 0, 800, 600), Color.White);
            }
            if (currentState == CurrentState.Loading)
            {
                int slot = 0;
                int page = 0;
                // Eight slots per page: rows 0-7 are page 0, 8-15 page 1, 16-23 page 2, and 24 and
                // up page 3.
                if (pos.Y > 7)
                {
                    page = 1;
                }
                if (pos.Y > 15)
                {
                    page = 2;
                }
                if (pos.Y > 23)
                {
                    page = 3;
                }
                // For example, pos.Y 10 gives page 1, draws slots 8 to 15, and puts the cursor on
                // row 2 at y 192.
                int firstSlot = 8 * page;
                for(slot = firstSlot; slot <= firstSlot + 7; slot++)
                {
                    // Slots past the end of the save list are left blank.
                    if (slot < system.saveFiles.Count)
                    {
                        // A gametime of 0 marks an unused slot; any other value shows the saved
                        // play time and credits.
                        if (system.saveFiles[slot].gametime != 0)
                        {
                            // Each counter holds milliseconds, so dividing by 3600000, 60000 and
                            // 1000 gives hours, minutes and seconds, without padding.
                            font.Draw(batch, font.medium, "Time: " + system.saveFiles[slot].hours_played / 3600000 + ":" + system.saveFiles[slot].minutes_played / 60000 + ":" + system.saveFiles[slot].seconds_played / 1000, new Vector2(448, 64 + 64 * (slot - 8 * page)));
                            font.Draw(batch, font.medium, "Credits: " + system.saveFiles[slot].credits, new Vector2(448, 96 + 64 * (slot - 8 * page)));
                        }
                        if (system.saveFiles[slot].gametime == 0)
                        {
                            font.Draw(batch, font.large, "--EMPTY--", new Vector2(448, 64 + 64 * (slot - 8 * page)));
                        }
                    }
                }
                system.DrawCursor(batch, new Rectangle(448, 64 + 64 * ((int)pos.Y - 8 * page), 224, 64));
            }
        }
    }
}
