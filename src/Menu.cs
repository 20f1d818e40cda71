/*
 * Runs the between-missions menu: each frame Update reads keyboard and gamepad input to move
 * cursors, switch screens and change shared game data, and Draw renders the screen that
 * currentState names. Both methods share three navigation fields: currentState picks the screen,
 * layer picks the depth within it (list, detail or dialog, confirmation), and pos holds one cursor
 * per layer, with pos[0].Y serving as the selected item on each screen. One millisecond cooldown
 * gates all input, so held keys repeat at a fixed pace. Purchases, upgrades, saves and settings
 * are written straight into the passed lists, the system object and static fields on Main. The
 * class also animates a background star field, counts play time in UpdateTimer and renders a
 * spinning model of the selected hangar ship.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime;
using StarCrossII;
using ArcLancer;

namespace SpaceAdventure
{
    public class Menu
    {
        /// <summary>
        /// Screens the menu can show; Update moves between them and Draw chooses its drawing block
        /// by this value. Exit is the confirmation dialog drawn over the hub for its last two
        /// entries.
        /// </summary>
        public enum CurrentState
        {
            Hub,
            Mail,
            MissionSelect,
            ShipSelect,
            BuyShip,
            Support,
            System,
            Config,
            Achievement,
            Exit
        }

        /// <summary>
        /// Depth inside the current screen: 0 is the list, 1 a detail view or dialog, 2 a
        /// confirmation step (ShipSelect and BuyShip only). Escape lowers it by one per press and
        /// Enter raises it.
        /// </summary>
        public int layer;
        /// <summary>
        /// Input cooldown in milliseconds. Update subtracts frame time and reads input only once it
        /// reaches 0, and each handled action reloads it from moveDelay or clickDelay, so a held
        /// key repeats every 150 or 300 ms. Starting at 300 ignores input for the first 300 ms.
        /// </summary>
        public int timer;
        /// <summary>
        /// Reload value after Enter and Escape actions. Any non-zero value set here also makes the
        /// later timer == 0 checks in the same frame fail, which keeps one press from running
        /// several steps.
        /// </summary>
        public int clickDelay;
        /// <summary>
        /// Reload value after cursor moves and left/right adjustments.
        /// </summary>
        public int moveDelay;
        /// <summary>
        /// One cursor per layer, and only Y is used, as a row index. pos[0].Y is the selected item
        /// of the current list and stays set while layers 1 and 2 show that item, so detail views
        /// and confirmations act on pos[0].Y. In Config, pos[1].Y selects a colour channel.
        /// </summary>
        public Vector2[] pos = new Vector2[4];
        /// <summary>
        /// Tint of the window background. Config option 4 changes its channels in steps of 5, and
        /// the end of Update derives the font colour from it.
        /// </summary>
        public Color menuColor = new Color(0, 255, 0);
        public int gameTimer = 0;
        /// <summary>
        /// Millisecond accumulators for UpdateTimer, not counts of units: seconds wraps past 60,000
        /// ms, minutes wraps past 3,600,000 ms, and hours never wraps.
        /// </summary>
        public int hours = 0;
        public int minutes = 0;
        public int seconds = 0;
        /// <summary>
        /// Shown on the hub after "Time: ". UpdateTimer returns its own string and does not assign
        /// this field.
        /// </summary>
        public string timerString;
        public CurrentState currentState;
        /// <summary>
        /// Background star particles, spawned and expired by Update and drawn by DrawStars.
        /// </summary>
        public List<ArcLancer.Particle> stars = new List<ArcLancer.Particle>();
        public Random rand;
        /// <summary>
        /// Cost of the next level for the shop ship at pos[0].Y. It is computed when that ship's
        /// detail view opens and again after each upgrade, and the level-2 dialog shows it.
        /// </summary>
        public int priceUpgrade;
        /// <summary>
        /// Set to true when an unread mail is opened, a ship is bought or a ship is upgraded.
        /// Nothing in this class resets it.
        /// </summary>
        public bool levelChanged;
        /// <summary>
        /// Stays -1 until an unread mail is opened, then holds that mail's index.
        /// </summary>
        public int mailSlot;

        /// <summary>
        /// Starts on the hub with every cursor at row 0 and a 300 ms input lockout.
        /// </summary>
        public Menu()
        {
            currentState = CurrentState.Hub;
            timer = 300;
            clickDelay = 300;
            moveDelay = 150;
            rand = new Random();
            mailSlot = -1;
        }

        /// <summary>
        /// Handles one frame. Input is read only when the cooldown has reached 0, then the star
        /// field advances and the font colour is refreshed. Branches for Up, Down, Left, Right,
        /// Escape and Enter are tested in that order, and several can fire in one frame. Inside
        /// Escape and Enter, each taken branch changes layer, state or timer, so the later checks
        /// in the chain do not also match the same press.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, List<ArcLancer.Mission> missions,
            Menu menu, ref StorageContainer container, StarCross.StorageDeviceManager deviceManager, System system, 
            List<ArcLancer.Ship> ships, List<Mail> mails, List<ArcLancer.Ship> storeShips, 
            TEA.Sound sound, GraphicsDevice device, ArcLancer.Camera camera,  AchievementHandler achievementHandler,
            List<StarCrossII.Achievement> achievements, Font font, List<ArcLancer.SupportAbility> abilities)
        {
            // Whether the selected shop ship is already owned. It is recomputed by name match
            // before each buy or upgrade decision.
            bool shipBought;
            KeyboardState state = Keyboard.GetState();
            GamePadState pad    = GamePad.GetState(pIndex);
            // Frame time counts the cooldown down, and the clamp holds it at exactly 0 so the == 0
            // checks below can match.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;
            if (timer == 0)
            {
                // Up is ignored in the Exit dialog. In ShipSelect and BuyShip only pos[0] moves,
                // even in the detail view at layer 1, so those details step through the list.
                if (state.IsKeyDown(Keys.Up) || pad.ThumbSticks.Left.Y > 0.5f)
                {
                    if(currentState != CurrentState.Exit)
                        if (currentState != CurrentState.BuyShip && currentState != CurrentState.ShipSelect)
                        {
                            pos[layer].Y--;
                            if (pos[layer].Y <= 0)
                                pos[layer].Y = 0;
                        }
                        else
                        {
                            // Layer 2 confirms one ship, so its cursor does not move.
                            if (layer != 2)
                                pos[0].Y--;
                            if (pos[0].Y <= 0)
                                pos[0].Y = 0;
                        }
                    // In Config layer 1, Up also lowers screenSize.Y by one (option 0) or shrinks
                    // the height by one while Height is at least 300 (option 1). Each held repeat
                    // applies one more step.
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 0 &&  Main.screenSize.Y >= 0)
                        Main.screenSize.Y-=1;
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 1 && Main.screenSize.Height >= 300)
                        Main.screenSize.Height -= 1;
                    timer = moveDelay;
                    // No cursor sound plays anywhere in the Mail screen.
                    if (currentState != Menu.CurrentState.Mail)
                        sound.PlaySfx("Cursor");
                }
                // Down increments the same cursor that Up decrements. The checks below then clamp
                // it to the last valid row of the list the current screen shows.
                if (state.IsKeyDown(Keys.Down) || pad.ThumbSticks.Left.Y < -0.5f)
                {
                    if (currentState != CurrentState.Exit)
                        if (currentState != CurrentState.BuyShip && currentState != CurrentState.ShipSelect)
                            pos[layer].Y++;
                        else 
                            if(layer != 2)
                                pos[0].Y++;
                    // The hub has ten entries, rows 0 to 9.
                    if (currentState == CurrentState.Hub && pos[layer].Y >= 9)
                        pos[layer].Y = 9;
                    // Config layer 1 counterparts of the Up adjustments: Y grows while at most 300
                    // and Height grows while at most 600.
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 0 &&  Main.screenSize.Y <= 300)
                        Main.screenSize.Y+=1;
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 1 && Main.screenSize.Height <= 600)
                        Main.screenSize.Height+= 1;
                    // Each screen clamps to the last index of its own list; with 12 mails, for
                    // example, the cursor stops at 11.
                    if (currentState == CurrentState.Mail && pos[layer].Y > mails.Count-1)
                        pos[layer].Y = mails.Count-1;
                    if (currentState == CurrentState.MissionSelect && pos[layer].Y > missions.Count - 1)
                        pos[layer].Y = missions.Count - 1;
                    // ShipSelect and BuyShip clamp pos[0] rather than pos[layer], because only
                    // pos[0] moves on those screens.
                    if (currentState == CurrentState.ShipSelect && pos[0].Y > ships.Count - 1)
                        pos[0].Y = ships.Count - 1;
                    if (currentState == CurrentState.BuyShip && pos[0].Y > storeShips.Count-1)
                        pos[0].Y = storeShips.Count - 1;
                    if (currentState == CurrentState.Support && pos[layer].Y > abilities.Count - 1)
                        pos[layer].Y = abilities.Count - 1;
                    if (currentState == CurrentState.Achievement && pos[layer].Y > achievements.Count - 1)
                        pos[layer].Y = achievements.Count - 1;
                    // Config has five options, 0 to 4, and Draw shows them one at a time.
                    if (currentState == CurrentState.Config && layer == 0 && pos[layer].Y > 4)
                        pos[layer].Y = 4;
                    if (currentState == CurrentState.System && pos[layer].Y > system.saveFiles.Count - 1)
                        pos[layer].Y = system.saveFiles.Count - 1;
                    // In the colour editor (option 4), pos[1].Y picks R, G or B, so it stops at 2.
                    if (currentState == Menu.CurrentState.Config && layer == 1 && pos[0].Y == 2 && pos[layer].Y > 2)
                        pos[layer].Y = 2;
                    if (currentState == Menu.CurrentState.Config && layer == 1 && pos[0].Y == 4 && pos[layer].Y > 2)
                        pos[layer].Y = 2;
                    timer = moveDelay;
                    if (currentState != Menu.CurrentState.Mail)
                        sound.PlaySfx("Cursor");
                }
                // Left acts only in Config layer 1. There it moves the screen left (option 0),
                // narrows it while Width is at least 400 (option 1), steps the difficulty (option
                // 3) or lowers the selected colour channel (option 4). In every other case it
                // still plays the cursor sound and reloads the timer.
                if (state.IsKeyDown(Keys.Left) || pad.ThumbSticks.Left.X < -0.5f)
                {
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 0 &&  Main.screenSize.X >= 0)
                        Main.screenSize.X -= 1;
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 1 && Main.screenSize.Width >= 400)
                        Main.screenSize.Width -= 1;
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 3)
                    {
                        // Each branch sets timer, so the later timer == 0 checks fail and only one
                        // step happens per press; without that, Rookie would go to Lancer and then
                        // straight on to Pilot. Left cycles Rookie to Lancer to Pilot to Rookie.
                        // The difficulty values are 3.0 for Rookie, 1.0 for Lancer and 2.0 for
                        // Pilot.
                        if (Main.currentDifficulty == Main.CurrentDifficulty.Rookie && timer == 0)
                        {
                            Main.currentDifficulty = Main.CurrentDifficulty.Lancer;
                            Main.difficulty = 1.0f;
                            timer = moveDelay;
                        }
                        if (Main.currentDifficulty == Main.CurrentDifficulty.Pilot && timer == 0)
                        {
                            Main.currentDifficulty = Main.CurrentDifficulty.Rookie;
                            Main.difficulty = 3.0f;
                            timer = moveDelay;
                        }
                        if (Main.currentDifficulty == Main.CurrentDifficulty.Lancer && timer == 0)
                        {
                            Main.currentDifficulty = Main.CurrentDifficulty.Pilot;
                            Main.difficulty = 2.0f;
                            timer = moveDelay;
                        }
                    }
                    // pos[1].Y chooses the channel: 0 is red, 1 green and 2 blue.
                    if (currentState == Menu.CurrentState.Config && layer == 1 && pos[0].Y == 4)
                    {
                        if (pos[layer].Y == 0)
                        {
                            // Steps are 5 and stop at 0: R = 3 becomes 0. The channel is a byte,
                            // so subtracting 5 from it would wrap around instead.
                            if (menuColor.R <= 5)
                                menuColor.R = 0;
                            else
                                menuColor.R -= 5;
                        }
                        if (pos[layer].Y == 1)
                        {
                            if (menuColor.G <= 5)
                                menuColor.G = 0;
                            else
                                menuColor.G -= 5;
                        }
                        if (pos[layer].Y == 2)
                        {
                            if (menuColor.B <= 5)
                                menuColor.B = 0;
                            else
                                menuColor.B -= 5;
                        }
                    }
                    timer = moveDelay;
                    sound.PlaySfx("Cursor");
                }
                // Right mirrors Left. The screen moves right while X is at most 400, the width
                // grows while at most 800, the difficulty cycles the other way, and channels rise
                // by 5.
                if (state.IsKeyDown(Keys.Right) || pad.ThumbSticks.Left.X > 0.5f)
                {
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 0 && Main.screenSize.X <= 400)
                        Main.screenSize.X += 1;
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 1 && Main.screenSize.Width <= 800)
                        Main.screenSize.Width += 1;
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 3)
                    {
                        // This uses the same one-step guard as Left, and Right cycles Rookie to
                        // Pilot to Lancer to Rookie.
                        if (Main.currentDifficulty == Main.CurrentDifficulty.Rookie && timer == 0)
                        {
                            Main.currentDifficulty = Main.CurrentDifficulty.Pilot;
                            Main.difficulty = 2.0f;
                            timer = moveDelay;
                        }
                        if (Main.currentDifficulty == Main.CurrentDifficulty.Pilot && timer == 0)
                        {
                            Main.currentDifficulty = Main.CurrentDifficulty.Lancer;
                            Main.difficulty = 1.0f;
                            timer = moveDelay;
                        }
                        if (Main.currentDifficulty == Main.CurrentDifficulty.Lancer && timer == 0)
                        {
                            Main.currentDifficulty = Main.CurrentDifficulty.Rookie;
                            Main.difficulty = 3.0f;
                            timer = moveDelay;
                        }
                    }
                    if (currentState == CurrentState.Config && layer == 1 && pos[0].Y == 4)
                    {
                        if (pos[layer].Y == 0)
                        {
                            // Channels stop at 255: R = 252 gives 255 instead of wrapping past the
                            // byte range.
                            if (menuColor.R >= 250)
                                menuColor.R = 255;
                            else
                                menuColor.R += 5;
                        }
                        if (pos[layer].Y == 1)
                        {
                            if (menuColor.G >= 250)
                                menuColor.G = 255;
                            else
                                menuColor.G += 5;
                        }
                        if (pos[layer].Y == 2)
                        {
                            if (menuColor.B >= 250)
                                menuColor.B = 255;
                            else
                                menuColor.B += 5;
                        }
                    }
                    timer = moveDelay;
                    sound.PlaySfx("Cursor");
                }
                //Back out of menu
                if (state.IsKeyDown(Keys.Escape) || pad.IsButtonDown(Buttons.B))
                {
                    // Each screen's checks are ordered from layer 0 upward, so a press that lowers
                    // the layer cannot meet a later check. ShipSelect at layer 2 therefore drops
                    // only to layer 1, because its layer 1 check has already been passed.
                    if (currentState == CurrentState.Mail && layer == 0)
                    {
                        currentState = CurrentState.Hub;
                        timer = clickDelay;
                    }
                    // Leaving an open mail or mission briefing also stops its voice audio and
                    // restores the music volume that was lowered when it opened.
                    if (currentState == CurrentState.Mail && layer == 1)
                    {
                        layer = 0;
                        timer = clickDelay;
                        sound.StopBriefing();
                        sound.UnSoftenMusic();
                    }
                    if (currentState == CurrentState.MissionSelect && layer == 0)
                    {
                        currentState = CurrentState.Hub;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.MissionSelect && layer == 1)
                    {
                        layer = 0;
                        timer = clickDelay;
                        sound.StopBriefing();
                        sound.UnSoftenMusic();
                    }
                    // ShipSelect and BuyShip have three levels. Back goes from the confirmation to
                    // the details, from the details to the list, and from the list to the hub.
                    if (currentState == CurrentState.ShipSelect && layer == 0)
                    {
                        currentState = CurrentState.Hub;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.ShipSelect && layer == 1)
                    {
                        layer = 0;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.ShipSelect && layer == 2)
                    {
                        layer = 1;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.BuyShip && layer == 0)
                    {
                        currentState = CurrentState.Hub;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.BuyShip && layer == 1)
                    {
                        layer = 0;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.BuyShip && layer == 2)
                    {
                        layer = 1;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.Support && layer == 0)
                    {
                        currentState = CurrentState.Hub;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.Support && layer == 1)
                    {
                        layer = 0;
                        timer = clickDelay;
                    }
                    // Achievement and System have no layers, so Back always returns to the hub.
                    if (currentState == CurrentState.Achievement)
                    {
                        currentState = CurrentState.Hub;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.System)
                    {
                        currentState = CurrentState.Hub;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.Config && layer == 1)
                    {
                        layer = 0;
                        timer = clickDelay;
                    }
                    // The timer check stops a Config layer-1 press, which set the timer just
                    // above, from also leaving to the hub.
                    if (currentState == CurrentState.Config && layer == 0 && timer == 0)
                    {
                        currentState = CurrentState.Hub;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.Hub)
                        timer = clickDelay;
                    // The Exit dialog returns to the hub. pos[0].Y is still 8 or 9 here, because
                    // the hub keeps it when entering Exit.
                    if (currentState == CurrentState.Exit)
                    {
                        if (pos[layer].Y == 8 || pos[layer].Y == 9)
                            currentState = CurrentState.Hub;
                    }
                    // Back always reloads the cooldown and clears one cursor. At layer 0 on a
                    // non-hub screen it clears pos[1], so pos[0].Y keeps the item just returned
                    // to. Otherwise it resets the current layer's cursor, which sends the hub
                    // cursor back to row 0.
                    timer = clickDelay;
                    if (!(layer == 0 && currentState != CurrentState.Hub))
                        pos[layer] = Vector2.Zero;
                    else
                        pos[1] = Vector2.Zero;
                    sound.PlaySfx("Cursor");
                }
                //Select menu on hub
                if (state.IsKeyDown(Keys.Enter) || pad.IsButtonDown(Buttons.A))
                {
                    // Hub rows map to screens in the order the hub lists them. Rows 8 (TO TITLE)
                    // and 9 (SHUTDOWN) both open the Exit dialog.
                    if (currentState == CurrentState.Hub)
                    {
                        if (pos[layer].Y == 0)
                            currentState = CurrentState.Mail;
                        if (pos[layer].Y == 1)
                            currentState = CurrentState.MissionSelect;
                        if (pos[layer].Y == 2)
                            currentState = CurrentState.ShipSelect;
                        if (pos[layer].Y == 3)
                            currentState = CurrentState.BuyShip;
                        if (pos[layer].Y == 4)
                            currentState = CurrentState.Support;
                        if (pos[layer].Y == 5)
                            currentState = CurrentState.Achievement;
                        if (pos[layer].Y == 6)
                            currentState = CurrentState.Config;
                        // The state is set before the load, so if LoadSaveFiles throws, the
                        // exception is swallowed and the System screen still opens with whatever
                        // saveFiles already holds.
                        if (pos[layer].Y == 7)
                        {
                            try
                            {
                                currentState = CurrentState.System;
                                system.LoadSaveFiles(ref container, deviceManager);
                            }
                            catch
                            {
                            }
                        }
                        if (pos[layer].Y == 8 || pos[layer].Y == 9)
                            currentState = CurrentState.Exit;
                        // This timer makes every timer == 0 check below fail, so entering a screen
                        // does not also act on its first item in the same press. The cursor resets
                        // for the new screen, except on rows 8 and 9, which stay so the Exit
                        // dialog keeps the chosen option.
                        timer = clickDelay;
                        if (pos[layer].Y != 8 && pos[layer].Y != 9)
                            pos[layer] = Vector2.Zero;
                    }
                    // Opening a mail: the first read of an unread mail records its index in
                    // mailSlot and raises levelChanged. Every open lowers the music, plays the
                    // mail's voice, marks it read and sets its pos field to 0 before showing layer
                    // 1.
                    if (currentState == CurrentState.Mail && layer == 0 && timer == 0)
                    {
                        if (!mails[(int)pos[0].Y].isRead)
                        {
                            levelChanged = true;
                            mailSlot = (int)pos[0].Y;
                        }
                        sound.SoftenMusic();
                        sound.PlayBriefing(mails[(int)pos[0].Y].voice);
                        mails[(int)pos[0].Y].isRead = true;
                        mails[(int)pos[0].Y].pos = 0;
                        layer = 1;
                        timer = clickDelay;
                    }
                    // Enter on an open mail closes it in the same way as Back.
                    if (currentState == CurrentState.Mail && layer == 1 && timer == 0)
                    {
                        layer = 0;
                        timer = clickDelay;
                        sound.StopBriefing();
                        sound.UnSoftenMusic();
                    }
                    // Opens the briefing view for the mission at pos[0].Y and plays its briefing
                    // audio over softened music.
                    if (currentState == CurrentState.MissionSelect && layer == 0 && timer == 0)
                    {
                        sound.SoftenMusic();
                        sound.PlayBriefing(missions[(int)pos[0].Y].briefingAudio);
                        layer = 1;
                        timer = clickDelay;
                    }
                    // ShipSelect steps from the list to the details to a confirmation. Enter at
                    // the confirmation equips the ship by storing its name in system.selectedShip,
                    // then returns to the list.
                    if (currentState == CurrentState.ShipSelect && layer == 0 && timer == 0)
                    {
                        layer = 1;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.ShipSelect && layer == 1 && timer == 0)
                    {
                        layer = 2;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.ShipSelect && layer == 2 && timer == 0)
                    {
                        system.selectedShip = ships[(int)pos[0].Y].name;
                        layer = 0;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.BuyShip && layer == 0 && timer == 0)
                    {
                        layer = 1;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.BuyShip && layer == 1 && timer == 0)
                    {
                        // The upgrade price is half the base price scaled by 1 + 0.5 × level. With
                        // price 1000 it is 500 at level 0, and at level 2 it is 500 × 2 = 1000.
                        priceUpgrade = (int)(storeShips[(int)pos[0].Y].price / 2 * (1 + 0.5f * storeShips[(int)pos[0].Y].level));
                        layer = 2;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.BuyShip && layer == 2 && timer == 0)
                    {
                        // Ownership is decided by matching names against the owned ships.
                        shipBought = false;
                        foreach (ArcLancer.Ship ship in ships)
                            if (ship.name == storeShips[(int)pos[0].Y].name)
                                shipBought = true;
                        // Buying needs the ship to be unowned and enough credits. The owned list
                        // gets a new Ship built from the store entry's name, and the ship-count
                        // achievements track ships.Count. If credits are short, the dialog stays
                        // open. Because shipBought is still false here, the upgrade block below
                        // cannot also run on the same press.
                        if (!shipBought && system.credits >= storeShips[(int)pos[0].Y].price)
                        {
                            system.credits -= storeShips[(int)pos[0].Y].price;
                            ships.Add(new ArcLancer.Ship(storeShips[(int)pos[0].Y].name));
                            layer = 0;
                            timer = clickDelay;
                            achievementHandler.GetAchievement("Collector", achievements).variable = ships.Count;
                            achievementHandler.GetAchievement("High Roller", achievements).variable = ships.Count;
                            levelChanged = true;
                        }
                        // Upgrades stop at level 10. The store entry's level rises and is copied
                        // to every owned ship with that name, then priceUpgrade is recomputed for
                        // the next level; for price 1000 going to level 3 it rises from 1000 to
                        // 1250. Layer stays at 2, so further presses keep upgrading.
                        if (shipBought && storeShips[(int)pos[0].Y].level < 10)
                        {
                            if (system.credits >= priceUpgrade)
                            {
                                system.credits -= priceUpgrade;
                                storeShips[(int)pos[0].Y].level++;
                                foreach (ArcLancer.Ship ship in ships)
                                    if (ship.name == storeShips[(int)pos[0].Y].name)
                                        ship.level = storeShips[(int)pos[0].Y].level;
                                priceUpgrade = (int)(storeShips[(int)pos[0].Y].price / 2 * (1 + 0.5f * storeShips[(int)pos[0].Y].level));
                                // Maximum Power keeps the highest level reached so far and is
                                // never lowered here.
                                if (achievementHandler.GetAchievement("Maximum Power", achievements).variable < storeShips[(int)pos[0].Y].level)
                                    achievementHandler.GetAchievement("Maximum Power", achievements).variable = storeShips[(int)pos[0].Y].level;
                                levelChanged = true;
                            }
                        }
                    }
                    // On a bought ability, Enter toggles it. Equipping first unequips every
                    // ability, so at most one is equipped after this step. An unbought ability
                    // opens the purchase dialog at layer 1.
                    if (currentState == CurrentState.Support && layer == 0 && timer == 0)
                    {
                        if (abilities[(int)pos[layer].Y].isBought)
                        {
                            if (!abilities[(int)pos[layer].Y].isEquipped)
                            {
                                foreach (SupportAbility ability in abilities)
                                    if (ability.isEquipped)
                                        ability.isEquipped = false;
                                abilities[(int)pos[layer].Y].isEquipped = true;
                            }
                            else
                                abilities[(int)pos[layer].Y].isEquipped = false;
                        }
                        else
                            layer = 1;

                        timer = clickDelay;
                    }
                    // A purchase needs enough credits; otherwise the dialog stays open. The timer
                    // == 0 check keeps the press that opened the dialog from also buying, since
                    // that press set the timer.
                    if (currentState == CurrentState.Support && layer == 1 && timer == 0 && system.credits >= abilities[(int)pos[0].Y].cost)
                    {
                        // Credits drop by the cost and the list returns. The ability stays
                        // unequipped until Enter is pressed on it again.
                        abilities[(int)pos[0].Y].isBought = true;
                        system.credits -= abilities[(int)pos[0].Y].cost;
                        layer = 0;
                    }
                    // Config checks layer 1 first. Closing an option sets the timer, so the layer
                    // 0 check below cannot reopen it on the same press.
                    if (currentState == CurrentState.Config && layer == 1 && timer == 0)
                    {
                        layer = 0;
                        timer = clickDelay;
                    }
                    if (currentState == CurrentState.Config && layer == 0 && timer == 0)
                    {

                        // Option 2 only lists the controls, so it has no layer 1.
                        if (pos[0].Y != 2)
                             layer = 1;
                        timer = clickDelay;
                    }
                    // Saves achievements, then saves the game into slot pos[layer].Y, then reloads
                    // the slot list so Draw shows the new entry. Any exception moves the cursor
                    // back to slot 0.
                    if (currentState == CurrentState.System && timer == 0)
                    {
                        try
                        {
                            achievementHandler.Save(deviceManager, ref container, achievements);
                            system.Save((int)pos[layer].Y, ref container, deviceManager, menu, missions, ships, mails, storeShips, abilities);
                            system.LoadSaveFiles(ref container, deviceManager);
                            timer = clickDelay;
                        }
                        catch
                        {
                            pos[layer].Y = 0;
                            timer = clickDelay;
                        }
                    }
                    // Sets the cooldown for any action on other screens that left it at 0, such as
                    // a failed purchase. Hub and MissionSelect are left as they are.
                    if (currentState != CurrentState.Hub && currentState != CurrentState.MissionSelect)
                        if (timer == 0)
                            timer = clickDelay;
                    sound.PlaySfx("Decision");
                }
            }
            // The star field gains five particles per frame while it holds at most 500, so it can
            // reach 505.
            if (stars.Count <= 500)
            {
                for (int u = 0; u < 5; u++)
                {
                    stars.Add(new ArcLancer.Particle());
                    // Spawn positions are offsets from the camera: x from -500 to 499, y from -400
                    // to 399 and z from -1200 to -901. Every star drifts -4 on x, and the 1.57
                    // pitch is close to a quarter turn.
                    stars[stars.Count - 1].pos = new Vector3(rand.Next(1000) - 500, rand.Next(800) - 400, rand.Next(300) - 1200);
                    stars[stars.Count - 1].pos += camera.pos;
                    stars[stars.Count - 1].speed = new Vector3(-4f, 0, 0);
                    stars[stars.Count - 1].rotation = Quaternion.CreateFromYawPitchRoll(0, 1.57f, 0);
                }
            }
            foreach (ArcLancer.Particle star in stars)
                star.Update(gametime);
            // Removal runs from the end, so deleting an element does not shift the ones still to
            // be checked.
            for (int u = stars.Count - 1; u >= 0; u--)
                if (stars[u].isDone)
                    stars.Remove(stars[u]);
            // The font colour is the menu tint lifted by 200 per channel, which gives a paler
            // version of it. For the default (0, 255, 0), the requested channels are 200, 455 and
            // 200.
            font.color = new Color(menuColor.R + 200, menuColor.G + 200, menuColor.B + 200);
        }

        /// <summary>
        /// Draws the 800×600 window tinted with menuColor, then the screen chosen by currentState
        /// and layer. List screens share one paging scheme: 11 rows per page, 32 pixels apart from
        /// y = 96. The page j comes from pos[0].Y (0 to 10 is page 0, 11 to 21 page 1, 22 to 32
        /// page 2, above 32 page 3), and item i sits at row i − 11j. For example, pos[0].Y = 13
        /// gives j = 1 and a cursor at 96 + 32 × 2 = 160.
        /// </summary>
        public void Draw(SpriteBatch batch, System system, Font font,
            List<ArcLancer.Mission> missions, List<ArcLancer.Ship> ships,
            List<Mail> mails, List<ArcLancer.Ship> storeShips,
            List<StarCrossII.Achievement> achievements, List <SupportAbility> abilities)
        {
            int i;
            int j;
            int k;
            bool isBought;
            bool shipBought;
            // The tinted window is drawn first, so every screen's text lands on top of it.
            batch.Draw(system.windowTex, new Rectangle(0, 0, 800, 600), menuColor);
            //-Hub Screen-
            if (currentState == CurrentState.Hub || currentState == CurrentState.Exit)
            {
                // The -New- tags: mail when any mail is unread, missions when any mission is not a
                // VR sim, the shop when it has more entries than ships owned, and talents when any
                // ability is unbought.
                bool hasNew = false;
                foreach (Mail mail in mails)
                    if (!mail.isRead)
                        hasNew = true;
                if(!hasNew)
                    font.Draw(batch, font.large, "MAIL", new Vector2(96, 64));
                if(hasNew)
                    font.Draw(batch, font.large, "MAIL -New-", new Vector2(96, 64));
                hasNew = false;
                foreach (ArcLancer.Mission mission in missions)
                    if (!mission.isVr)
                        hasNew = true;
                if (!hasNew)
                    font.Draw(batch, font.large, "MISSIONS", new Vector2(96, 96));
                else
                    font.Draw(batch, font.large, "MISSIONS -New-", new Vector2(96, 96));
                font.Draw(batch, font.large, "HANGAR", new Vector2(96, 128));
                if (storeShips.Count <= ships.Count)
                    font.Draw(batch, font.large, "R'n'D SHOP", new Vector2(96, 160));
                else
                    font.Draw(batch, font.large, "R'n'D SHOP -New-", new Vector2(96, 160));
                hasNew = false;
                foreach(SupportAbility ability in abilities)
                    if (!ability.isBought)
                        hasNew = true;
                if (!hasNew)
                font.Draw(batch, font.large, "TALENTS", new Vector2(96, 192));
                else
                    font.Draw(batch, font.large, "TALENTS -New-", new Vector2(96, 192));
                font.Draw(batch, font.large, "MEDALS", new Vector2(96, 224));
                font.Draw(batch, font.large, "CONFIG", new Vector2(96, 256));
                font.Draw(batch, font.large, "DATA SAVE", new Vector2(96, 288));
                font.Draw(batch, font.large, "TO TITLE", new Vector2(96, 320));
                font.Draw(batch, font.large, "SHUTDOWN", new Vector2(96, 352));
                // Hub rows are 32 pixels apart from y = 64, and the cursor sits 4 pixels lower;
                // row 3, for example, is at 164.
                system.DrawCursor(batch, new Rectangle(96, 64 + 32 * (int)pos[layer].Y + 4, 320, 32));
                batch.Draw(system.buttons["A"], new Rectangle(64, 64+(32*(int)pos[layer].Y), 32, 32), Color.White);
                font.Draw(batch, font.large, "Time: "+timerString, new Vector2(480, 64));
                font.Draw(batch, font.large, "Credits: "+ system.credits, new Vector2(64, 512));
                // The Exit dialog is drawn over the hub, which stays visible beneath it.
                if (currentState == CurrentState.Exit)
                {
                    batch.Draw(system.cursorTex, new Rectangle(32, 336, 736, 128), new Color(200, 200, 255, 75));
                    font.Draw(batch, font.xLarge, "Are you Sure?", new Vector2(96, 352));
                    batch.Draw(system.buttons["A"], new Rectangle(128, 448, 32, 32), Color.White);
                    font.Draw(batch, font.small, "Confirm", new Vector2(176, 448), Color.White);
                    batch.Draw(system.buttons["B"], new Rectangle(576, 448, 32, 32), Color.White);
                    font.Draw(batch, font.small, "Cancel", new Vector2(624, 448), Color.White);
                }
            }
            //-Mail Viewing Screen-
            if (currentState == Menu.CurrentState.Mail)
            {
                // Mail list at layer 0; the cursor and the A icon follow pos[0].Y on the current
                // page.
                if (layer == 0)
                {
                    i = 0;
                    j = 0;
                    if (pos[0].Y > 10)
                        j = 1;
                    if (pos[0].Y > 21)
                        j = 2;
                    if (pos[0].Y > 32)
                        j = 3;
                    k = 11*j;
                    // i runs over the 11 indices of page j and skips those past the end of the
                    // list.
                    for (i = k; i <= k+10; i++)
                    {
                        if (missions != null && i < mails.Count)
                        {
                            if (!mails[i].isRead)
                                font.Draw(batch, font.medium, mails[i].name + "  --New--", new Vector2(96, 96 + 32 * (i - 11 * j)));
                            if (mails[i].isRead)
                                font.Draw(batch, font.medium, mails[i].name, new Vector2(96, 96 + 32 * (i - 11 * j)));
                        }
                    }
                    // The page count is (Count − 1) / 11 + 1 in integer maths, so 23 mails give 3
                    // pages.
                    font.Draw(batch, font.medium, "Page: " + (j + 1) + " of " + ((mails.Count - 1) / 11 + 1), new Vector2(96, 480));
                    
                    system.DrawCursor(batch, new Rectangle(96, 96 + 32 * ((int)pos[layer].Y - 11 * j), 544, 32));
                    batch.Draw(system.buttons["A"], new Rectangle(64, 96 + 32 * ((int)pos[layer].Y - 11 * j), 32, 32), Color.White);
                    batch.Draw(system.buttons["B"], new Rectangle(672, 480, 32, 32), Color.White);
                }
                if (layer == 1)
                {
                    // At layer 1 the selected mail draws itself.
                    mails[(int)pos[0].Y].Draw(batch, font);
                    batch.Draw(system.buttons["LeftThumbstick"], new Rectangle(672, 480, 32, 32), Color.White);
                }
            }
            //-Mission Selection Screens-
            if (currentState == CurrentState.MissionSelect)
            {
                if (layer == 0)
                {
                    i = 0;
                    j = 0;
                    if (pos[0].Y > 10)
                        j = 1;
                    if (pos[0].Y > 21)
                        j = 2;
                    if (pos[0].Y > 32)
                        j = 3;
                    k = 11 * j;
                    for (i = k; i <= k+10; i++)
                    {
                        if (missions != null && i < missions.Count)
                        {
                            batch.Draw(system.buttons["A"], new Rectangle(64, 96 + 32 * ((int)pos[layer].Y - 11 * j), 32, 32), Color.White);
                            
                            font.Draw(batch, font.medium, missions[i].name, new Vector2(96, 96 + 32 * (i - 11 * j)));
                            // Non-VR missions show the full reward and Incomplete. VR sims show
                            // half the reward, such as 300 for a reward of 600.
                            if (!missions[i].isVr)
                            {
                                font.Draw(batch, font.medium, "Reward: " + missions[i].rewardCredits, new Vector2(352, 96 + 32 * (i - 11 * j)));
                                font.Draw(batch, font.medium, "Incomplete", new Vector2(512, 96 + 32 * (i - 11 * j)));
                            }
                            else
                            {
                                font.Draw(batch, font.medium, "Reward: " + missions[i].rewardCredits / 2, new Vector2(352, 96 + 32 * (i - 11 * j)));
                                font.Draw(batch, font.medium, "VR Sim", new Vector2(512, 96 + 32 * (i - 11 * j)));
                            }
                        }
                    }
                    font.Draw(batch, font.medium, "Page: " + (j + 1) + " of " + ((missions.Count - 1) / 11 + 1), new Vector2(96, 480));
                    
                    batch.Draw(system.buttons["B"], new Rectangle(672, 480, 32, 32), Color.White);
                    system.DrawCursor(batch, new Rectangle(96, 96 + 32 * ((int)pos[layer].Y-11*j), 576, 32));
                }
                if (layer == 1)
                {
                    // Briefing view for pos[0].Y, with one briefing line every 32 pixels from y =
                    // 320.
                    font.Draw(batch, font.large, "Mission Briefing: "+ missions[(int)pos[0].Y].name, new Vector2(64, 64));
                    font.Draw(batch, font.medium, "Objective: " + missions[(int)pos[0].Y].success, new Vector2(96, 128));
                    font.Draw(batch, font.medium, "Difficulty: " + missions[(int)pos[0].Y].difficulty, new Vector2(96, 160));
                    font.Draw(batch, font.medium, "Current Ship: "+ system.selectedShip, new Vector2(96, 224));
                    font.Draw(batch, font.large, "Briefing...", new Vector2(64, 288));
                    i = 0;
                    foreach (string line in missions[(int)pos[0].Y].briefing)
                    {
                        font.Draw(batch, font.medium, line, new Vector2(96, 320 + 32 * i));
                        i++;
                    }
                    batch.Draw(system.buttons["B"], new Rectangle(672, 480, 32, 32), Color.White);
                }
            }
            //-Garage-
            if (currentState == CurrentState.ShipSelect)
            {
                font.Draw(batch, font.large, "Ship Yard", new Vector2(32, 32));
                if (layer == 0)
                {
                    font.Draw(batch, font.large, "EQUIP: "+system.selectedShip, new Vector2(288, 32));
                    i = 0;
                    j = 0;
                    if (pos[0].Y > 10)
                        j = 1;
                    if (pos[0].Y > 21)
                        j = 2;
                    if (pos[0].Y > 32)
                        j = 3;
                    k = 11 * j;
                    for (i = k; i <= k+10; i++)
                    {
                        if (missions != null && i < ships.Count)
                        {
                            batch.Draw(system.buttons["A"], new Rectangle(64, 96 + 32 * ((int)pos[layer].Y - 11 * j), 32, 32), Color.White);
                            // The ship whose name matches system.selectedShip is tagged -EQUIP-.
                            if (ships[i].name == system.selectedShip)
                                font.Draw(batch, font.medium, ships[i].name + ", LV: " + ships[i].level + " -EQUIP-", new Vector2(96, 96 + 32 * (i - 11 * j)));
                            else
                                font.Draw(batch, font.medium, ships[i].name + ", LV: " + ships[i].level, new Vector2(96, 96 + 32 * (i - 11 * j)));
                        }
                    }
                    font.Draw(batch, font.medium, "Page: " + (j + 1) + " of " + ((ships.Count - 1) / 11 + 1), new Vector2(96, 480));

                    system.DrawCursor(batch, new Rectangle(96, 96 + 32 * ((int)pos[layer].Y - 11 * j), 544, 32));
                }
                // Detail view shared by layers 1 and 2. Shield-Regen is maxShields ×
                // shieldRegenRate / 1000. Thrust is maxSpeed × 100 and Accel is accel × 3000, each
                // cut to an integer, so a maxSpeed of 0.35 shows as 35. Each weapon takes a
                // 128-pixel block in the right column.
                if (layer == 1 || layer == 2)
                {
                    font.Draw(batch, font.large, ships[(int)pos[0].Y].name + ", LV: " + ships[(int)pos[0].Y].level, new Vector2(64, 96));
                    font.Draw(batch, font.medium, "Armor: " + ships[(int)pos[0].Y].maxArmor, new Vector2(96, 144));
                    font.Draw(batch, font.medium, "Shields: " + ships[(int)pos[0].Y].maxShields, new Vector2(96, 176));
                    font.Draw(batch, font.medium, "Shield-Regen: " + ships[(int)pos[0].Y].maxShields * ships[(int)pos[0].Y].shieldRegenRate / 1000, new Vector2(96, 208));
                    font.Draw(batch, font.medium, "Thrust: " + ((int)(ships[(int)pos[0].Y].maxSpeed * 100)), new Vector2(96, 240));
                    font.Draw(batch, font.medium, "Accel: " + ((int)(ships[(int)pos[0].Y].accel*3000)), new Vector2(96, 272));
                    for (i = 0; i < ships[(int)pos[0].Y].weapons.Count; i++)
                    {
                        font.Draw(batch, font.medium, "Weapon: " + ships[(int)pos[0].Y].weapons[i].name, new Vector2(352, 128 + 128 * i));
                        font.Draw(batch, font.medium, "Dmg-Arm, Dmg-Shld): " + ships[(int)pos[0].Y].weapons[i].armorAttack + ", " + ships[(int)pos[0].Y].weapons[i].shieldAttack, new Vector2(352, 160 + 128 * i));
                        font.Draw(batch, font.medium, "Ammo, Reload: " + ships[(int)pos[0].Y].weapons[i].maxAmmo + ", " + ships[(int)pos[0].Y].weapons[i].reloadRate, new Vector2(352, 192 + 128 * i));
                    }
                    font.Draw(batch, font.large, "Notes...", new Vector2(96, 320));
                    i = 0;
                    // Lines are read by index into descriptions, with i counting in step with the
                    // foreach.
                    foreach (string line in ships[(int)pos[0].Y].descriptions)
                    {
                        font.Draw(batch, font.medium, ships[(int)pos[0].Y].descriptions[i], new Vector2(96, 384 + 32 * i));
                        i++;
                    }
                    // The confirmation is drawn over the details.
                    if (layer == 2)
                    {
                        batch.Draw(system.cursorTex, new Rectangle(32, 336, 736, 128), new Color(200, 200, 255, 75));
                        font.Draw(batch, font.xLarge, "Equip Ship?", new Vector2(96, 352));
                        batch.Draw(system.buttons["A"], new Rectangle(128, 448, 32, 32), Color.White);
                        font.Draw(batch, font.small, "Confirm", new Vector2(176, 448), Color.White);
                        batch.Draw(system.buttons["B"], new Rectangle(576, 448, 32, 32), Color.White);
                        font.Draw(batch, font.small, "Cancel", new Vector2(624, 448), Color.White);
                    }
                }
            }
            //-Lancer Shop-
            if (currentState == CurrentState.BuyShip)
            {
                font.Draw(batch, font.large, "Lancer Shop", new Vector2(32, 32));
                if (layer == 0)
                {
                    font.Draw(batch, font.large, "Credits: "+ system.credits, new Vector2(288, 32));
                    i = 0;
                    j = 0;
                    if (pos[0].Y > 10)
                        j = 1;
                    if (pos[0].Y > 21)
                        j = 2;
                    if (pos[0].Y > 32)
                        j = 3;
                    k = 11 * j;
                    for (i = k; i <= k+10; i++)
                    {
                        if (missions != null && i < storeShips.Count)
                        {
                            // Owned store ships show their level instead of their price.
                            isBought = false;
                            foreach (ArcLancer.Ship ship in ships)
                                if (ship.name == storeShips[i].name)
                                    isBought = true;
                            batch.Draw(system.buttons["A"], new Rectangle(64, 96 + 32 * ((int)pos[layer].Y - 11 * j), 32, 32), Color.White);
                            if (!isBought)
                                font.Draw(batch, font.medium, storeShips[i].name + "  Price: " + storeShips[i].price, new Vector2(96, 96 + 32 * (i - 11 * j)));
                            if (isBought)
                                font.Draw(batch, font.medium, storeShips[i].name + ", LV: " + storeShips[i].level, new Vector2(96, 96 + 32 * (i - 11 * j)));
                        }
                    }
                    font.Draw(batch, font.medium, "Page: " + (j + 1) + " of " + ((storeShips.Count - 1) / 11 + 1), new Vector2(96, 480));

                    system.DrawCursor(batch, new Rectangle(96, 96 + 32 * ((int)pos[layer].Y - 11 * j), 544, 32));
                }
                if (layer == 1 || layer == 2)
                {
                    // Same detail layout as the hangar, driven by the store entry.
                    font.Draw(batch, font.large, storeShips[(int)pos[0].Y].name + ", LV: " + storeShips[(int)pos[0].Y].level, new Vector2(64, 96));
                    font.Draw(batch, font.medium, "Armor: " + storeShips[(int)pos[0].Y].maxArmor, new Vector2(96, 144));
                    font.Draw(batch, font.medium, "Shields: " + storeShips[(int)pos[0].Y].maxShields, new Vector2(96, 176));
                    font.Draw(batch, font.medium, "Shield-Regen: " + storeShips[(int)pos[0].Y].maxShields * storeShips[(int)pos[0].Y].shieldRegenRate / 1000, new Vector2(96, 208));
                    font.Draw(batch, font.medium, "Thrust: " + ((int)(storeShips[(int)pos[0].Y].maxSpeed * 100)), new Vector2(96, 240));
                    font.Draw(batch, font.medium, "Accel: " + ((int)(storeShips[(int)pos[0].Y].accel*3000)), new Vector2(96, 272));
                    for (i = 0; i < storeShips[(int)pos[0].Y].weapons.Count; i++)
                    {
                        font.Draw(batch, font.medium, "Weapon: " + storeShips[(int)pos[0].Y].weapons[i].name, new Vector2(352, 128 + 128 * i));
                        font.Draw(batch, font.medium, "Dmg-Arm, Dmg-Shld): " + storeShips[(int)pos[0].Y].weapons[i].armorAttack + ", " + storeShips[(int)pos[0].Y].weapons[i].shieldAttack, new Vector2(352, 160 + 128 * i));
                        font.Draw(batch, font.medium, "Ammo, Reload: " + storeShips[(int)pos[0].Y].weapons[i].maxAmmo + ", " + storeShips[(int)pos[0].Y].weapons[i].reloadRate, new Vector2(352, 192 + 128 * i));
                    }
                    font.Draw(batch, font.large, "Notes...", new Vector2(96, 320));
                    // j is reused here as the line counter, since layers 1 and 2 do not page.
                    j = 0;
                    foreach (string line in storeShips[(int)pos[0].Y].descriptions)
                    {
                        font.Draw(batch, font.medium, storeShips[(int)pos[0].Y].descriptions[j], new Vector2(96, 384 + 32 * j));
                        j++;
                    }
                }
                // The dialog repeats the conditions Update checks on Enter, so Confirm appears
                // only when that press would act: an unowned ship that is affordable, or an owned
                // ship below level 10 with enough credits for priceUpgrade.
                if (layer == 2)
                {
                    batch.Draw(system.cursorTex, new Rectangle(32, 336, 736, 128), new Color(200, 200, 255, 75));
                    shipBought = false;
                    foreach (ArcLancer.Ship ship in ships)
                        if (ship.name == storeShips[(int)pos[0].Y].name)
                            shipBought = true;
                    if (!shipBought)
                    {
                        if (system.credits >= storeShips[(int)pos[0].Y].price)
                        {
                            font.Draw(batch, font.xLarge, "Are you Sure?", new Vector2(96, 352));
                            batch.Draw(system.buttons["A"], new Rectangle(128, 448, 32, 32), Color.White);
                            font.Draw(batch, font.small, "Confirm", new Vector2(176, 448), Color.White);
                            batch.Draw(system.buttons["B"], new Rectangle(576, 448, 32, 32), Color.White);
                            font.Draw(batch, font.small, "Cancel", new Vector2(624, 448), Color.White);
                        }
                        else
                            font.Draw(batch, font.xLarge, "Not Enough Credits", new Vector2(96, 352));
                    }
                    else
                        if (storeShips[(int)pos[0].Y].level < 10)
                    {
                        font.Draw(batch, font.xLarge, "Upgrade for " + priceUpgrade + " Credits?", new Vector2(96, 352));
                        if (system.credits >= priceUpgrade)
                        {
                            batch.Draw(system.buttons["A"], new Rectangle(128, 448, 32, 32), Color.White);
                            font.Draw(batch, font.small, "Confirm", new Vector2(176, 448), Color.White);
                        }
                        batch.Draw(system.buttons["B"], new Rectangle(576, 448, 32, 32), Color.White);
                        font.Draw(batch, font.small, "Cancel", new Vector2(624, 448), Color.White);
                    }
                    else
                    {
                        font.Draw(batch, font.xLarge, "Cannot Upgrade Further!", new Vector2(96, 352));
                        batch.Draw(system.buttons["B"], new Rectangle(576, 448, 32, 32), Color.White);
                        font.Draw(batch, font.small, "Cancel", new Vector2(624, 448), Color.White);
                    }
                
                }
            }
            // Talents list with the shared paging. Price appears only for unbought entries, and
            // -Equip- appears in the same column for the equipped one.
            if (currentState == CurrentState.Support)
            {
                i = 0;
                j = 0;
                if (pos[0].Y > 10)
                    j = 1;
                if (pos[0].Y > 21)
                    j = 2;
                if (pos[0].Y > 32)
                    j = 3;
                k = 11 * j;
                for (i = k; i <= k+10; i++)
                {
                    if (i < abilities.Count)
                    {
                        font.Draw(batch, font.medium, abilities[i].name, new Vector2(96, 96 + 32 * (i - 11 * j)));
                        if (!abilities[i].isBought)
                            font.Draw(batch, font.medium, "Price: " + abilities[i].cost, new Vector2(320, 96 + 32 * (i - 11 * j)));
                        if (abilities[i].isEquipped)
                            font.Draw(batch, font.medium, " -Equip-", new Vector2(320, 96 + 32 * (i - 11 * j)));
                        batch.Draw(system.buttons["A"], new Rectangle(64, 96 + 32 * ((int)pos[0].Y - 11 * j), 32, 32), Color.White);
                    }
                }
                // The description follows pos[0].Y, even while the purchase dialog is open.
                font.Draw(batch, font.medium, abilities[(int)pos[0].Y].description, new Vector2(96, 32), font.color);
                font.Draw(batch, font.medium, "Page: " + (j + 1) + " of " + ((abilities.Count - 1) / 11 + 1), new Vector2(96, 480));
                batch.Draw(system.buttons["B"], new Rectangle(672, 480, 32, 32), Color.White);
                // While pos[1].Y is below 11, the last term is 0 and the cursor follows the shared
                // row formula.
                system.DrawCursor(batch, new Rectangle(96, 96 + 32 * ((int)pos[0].Y - 11 * j) - 384 * (int)(pos[1].Y/11), 480, 32));
                // The purchase dialog shows Confirm only when credits cover the cost, which
                // matches the check in Update.
                if (layer == 1)
                {
                    batch.Draw(system.cursorTex, new Rectangle(32, 336, 736, 128), new Color(200, 200, 255, 75));
                    font.Draw(batch, font.xLarge, "Buy for " + abilities[(int)pos[0].Y].cost + " Credits?", new Vector2(96, 352));
                    if (system.credits >= abilities[(int)pos[0].Y].cost)
                    {
                        batch.Draw(system.buttons["A"], new Rectangle(128, 448, 32, 32), Color.White);
                        font.Draw(batch, font.small, "Confirm", new Vector2(176, 448), Color.White);
                    }
                    batch.Draw(system.buttons["B"], new Rectangle(576, 448, 32, 32), Color.White);
                    font.Draw(batch, font.small, "Cancel", new Vector2(624, 448), Color.White);
                }
            }
            //-Trophy-||||
            if (currentState == CurrentState.Achievement)
            {

                // Medals use 36-pixel rows from y = 160 with the shared 11-per-page paging.
                font.Draw(batch, font.medium, "ID", new Vector2(128, 128), font.color);
                font.Draw(batch, font.medium, "Status", new Vector2(416, 128), font.color);
                i = 0;
                Color newHighlight = new Color(100, 100, 100);
                j = 0;
                if (pos[0].Y > 10)
                    j = 1;
                if (pos[0].Y > 21)               
                    j = 2;
                if (pos[0].Y > 32)
                    j = 3;
                k = 11 * j;
                for (i = k; i <= k+10; i++)
                {
                    if (i < achievements.Count)
                    {
                        newHighlight = font.color;
                        font.Draw(batch, font.medium, achievements[i].handle, new Vector2(160, 160 + (36 * (i - 11*j)) - (int)(pos[1].Y / 11) * 384));
                        batch.Draw(system.buttons["A"], new Rectangle(64, 160 + 36 * ((int)pos[layer].Y-11*j), 32, 32), Color.White);
                        if (achievements[i].isUnlocked)
                        {
                            batch.Draw(achievements[i].tex, new Vector2(96, 160 + (36 * (i - 11 * j)) - (int)(pos[1].Y / 11) * 384), Color.White);
                            font.Draw(batch, font.medium, "Unlocked!", new Vector2(448, 160 + (36 * (i - 11 * j)) - (int)(pos[1].Y / 11) * 384), newHighlight);
                        }
                        else
                        {
                            batch.Draw(achievements[i].mysteryTex, new Vector2(96, 160 + (36 * (i - 11 * j)) - (int)(pos[1].Y / 11) * 384), Color.White);
                            // A locked medal with progress shows variable as a percentage of
                            // variableGoal: 5 of 20 gives 100 / 20 × 5 = 25 Percent. With no
                            // progress it shows --Locked--.
                            if (achievements[i].variable > 0)
                                font.Draw(batch, font.medium, (int)(100f / achievements[i].variableGoal * achievements[i].variable) + " Percent", new Vector2(448, 160 + (36 * (i - 11 * j)) - (int)(pos[1].Y / 11) * 384));
                            else
                                font.Draw(batch, font.medium, "--Locked--", new Vector2(448, 160 + (36 * (i - 11 * j)) - (int)(pos[1].Y / 11) * 384));
                        }
                    }
                }
                // The description at the top follows the medal under the cursor.
                font.Draw(batch, font.medium, achievements[(int)pos[0].Y].description,
                    new Vector2(96, 64), font.color);
                batch.Draw(system.buttons["B"], new Rectangle(672, 480, 32, 32), Color.White);
                system.DrawCursor(batch, new Rectangle(96, 160 + 36 * ((int)pos[0].Y - 11 * j) - (int)(pos[1].Y / 11) * 384, 32, 32));
            }
            //-Config Options-
            if (currentState == CurrentState.Config)
            {
                // Config shows only the option at pos[0].Y. At layer 0 it adds a Begin prompt, and
                // at layer 1 a thumbstick hint, since Left and Right then adjust the value.
                batch.Draw(system.buttons["B"], new Rectangle(672, 480, 32, 32), Color.White);
                if (pos[0].Y == 0)
                {
                    font.Draw(batch, font.xLarge, "Screen Pos", new Vector2(64, 64));
                    if (layer == 0)
                    {
                        batch.Draw(system.buttons["A"], new Rectangle(128, 288, 32, 32), Color.White);
                        font.Draw(batch, font.medium, "Begin", new Vector2(176, 288));
                    }
                    if (layer == 1)
                        batch.Draw(system.buttons["LeftThumbstick"], new Rectangle(128, 288, 32, 32), Color.White);
                }
                if (pos[0].Y == 1)
                {
                    font.Draw(batch, font.xLarge, "Screen Size", new Vector2(64, 64));
                    if (layer == 0)
                    {
                        batch.Draw(system.buttons["A"], new Rectangle(128, 288, 32, 32), Color.White);
                        font.Draw(batch, font.medium, "Begin", new Vector2(176, 288));
                    }
                    if (layer == 1)
                        batch.Draw(system.buttons["LeftThumbstick"], new Rectangle(128, 288, 32, 32), Color.White);
                }
                // Controls only lists the bindings, and Enter opens no layer for it.
                if (pos[0].Y == 2)
                {
                    font.Draw(batch, font.xLarge, "Controls", new Vector2(64, 64));
                    font.Draw(batch, font.medium, "Thrust: Left Trigger", new Vector2(96, 128));
                    font.Draw(batch, font.medium, "Turn Ship: Left Thumbstick", new Vector2(96, 160));
                    font.Draw(batch, font.medium, "Switch Weapon: Right/Left Button", new Vector2(96, 192));
                    font.Draw(batch, font.medium, "Fire Weapon: Y/Right Trigger", new Vector2(96, 224));
                    font.Draw(batch, font.medium, "Pause Mission: Start", new Vector2(96, 256));
                    font.Draw(batch, font.medium, "General OK: A", new Vector2(96,288));
                    font.Draw(batch, font.medium, "General Continue: Start", new Vector2(96, 320));
                    font.Draw(batch, font.medium, "General Cancel: B", new Vector2(96,352));
                }
                if (pos[0].Y == 3)
                {
                    font.Draw(batch, font.xLarge, "Difficulty: " + Main.currentDifficulty, new Vector2(64, 64));
                    if (layer == 0)
                    {
                        batch.Draw(system.buttons["A"], new Rectangle(128, 288, 32, 32), Color.White);
                        font.Draw(batch, font.medium, "Begin", new Vector2(176, 288));
                    }
                    if (layer == 1)
                        batch.Draw(system.buttons["LeftThumbstick"], new Rectangle(128, 288, 32, 32), Color.White);
                }
                if (pos[0].Y == 4)
                {
                    if (layer == 0)
                    {
                        font.Draw(batch, font.xLarge, "Color", new Vector2(64, 64));
                        batch.Draw(system.buttons["A"], new Rectangle(128, 288, 32, 32), Color.White);
                        font.Draw(batch, font.medium, "Begin", new Vector2(176, 288));
                    }
                    if (layer == 1)
                    {
                        font.Draw(batch, font.xLarge, "Color", new Vector2(64, 64));
                        // A preview swatch, plus one bar per channel whose width in pixels equals
                        // the channel value, from 0 to 255.
                        batch.Draw(system.windowTex, new Rectangle(544, 256, 64, 96), menuColor);
                        font.Draw(batch, font.large, ":R:", new Vector2(192, 256));
                        batch.Draw(system.windowTex, new Rectangle(256, 256, menuColor.R, 28), Color.Red);
                        font.Draw(batch, font.large, ":G:", new Vector2(192, 288));
                        batch.Draw(system.windowTex, new Rectangle(256, 288, menuColor.G, 28), Color.Green);
                        font.Draw(batch, font.large, ":B:", new Vector2(192, 320));
                        batch.Draw(system.windowTex, new Rectangle(256, 320, menuColor.B, 28), Color.Blue);
                        batch.Draw(system.buttons["LeftThumbstick"], new Rectangle(192, 384, 32, 32), Color.White);
                        // The cursor marks the channel row chosen by pos[1].Y, with rows 32 pixels
                        // apart.
                        system.DrawCursor(batch, new Rectangle(184, 256 + 32 * (int)pos[1].Y, 64, 40));
                    }
                }
                // pos[0].Y is a float plus one, so this prints, for example, Option 3 of 5.
                font.Draw(batch, font.medium, "Option "+ (pos[0].Y+1) +" of " + "5", new Vector2(96, 480));
            }
            //-System Save-
            if (currentState == Menu.CurrentState.System)
            {
                    // Save slots page 8 at a time: pos[layer].Y 0 to 7 is page 0, 8 to 15 page 1,
                    // 16 to 23 page 2, and above 23 page 3. Rows are 64 pixels apart from y = 64.
                    i = 0;
                    j = 0;
                    if (pos[layer].Y > 7)
                        j = 1;
                    if (pos[layer].Y > 15)
                        j = 2;
                    if (pos[layer].Y > 23)
                        j = 3;
                    k = 8 * j;
                    for (i = k; i <= k + 7; i++)
                    {
                        if (i < system.saveFiles.Count)
                        {
                            // A slot whose gametime is 0 shows as --EMPTY--. Play time is split
                            // with the divisors UpdateTimer uses: hours_played / 3,600,000,
                            // minutes_played / 60,000 and seconds_played / 1000.
                            if (system.saveFiles[i].gametime != 0)
                            {
                                font.Draw(batch, font.medium, "Time: " + system.saveFiles[i].hours_played / (60 * (60000))
                                    + ":" + system.saveFiles[i].minutes_played / 60000 + ":" + system.saveFiles[i].seconds_played / 1000, new Vector2(64, 64 + 64 * (i - 8 * j)));
                                font.Draw(batch, font.medium, "Credits: " + system.saveFiles[i].credits, new Vector2(64, 96 + 64 * (i - 8 * j)));
                            }
                            if (system.saveFiles[i].gametime == 0)
                                font.Draw(batch, font.large, "--EMPTY--", new Vector2(64, 64 + 64 * (i - 8 * j)));
                        }
                    }
                    // The cursor box is 64 pixels tall, covering both lines of a slot.
                    system.DrawCursor(batch, new Rectangle(64, 64 + 64 * ((int)pos[layer].Y - 8 * j), 224, 64));
                    batch.Draw(system.buttons["B"], new Rectangle(672, 480, 32, 32), Color.White);
            }
        }
        /// <summary>
        /// Updates the internal game timer
        /// </summary>
        /// <param name="gametime">The Gametime used by your game</param>
        /// <returns>The Timestring of the hours:Minutes:Seconds</returns>
        public string UpdateTimer(GameTime gametime)
        {
            // This local shadows the timerString field, which the method leaves unchanged.
            string timerString = "";
            // Each accumulator gets the full frame time, and seconds and minutes are kept below
            // their period by subtraction. After 3,725,000 ms in total, hours holds 3,725,000 (1
            // hour), minutes 125,000 (2 minutes) and seconds 5,000 (5 seconds), which gives
            // 01:02:05.
            seconds += gametime.ElapsedGameTime.Milliseconds;
            if (seconds > 60000)
                seconds -= 60000;
            minutes += gametime.ElapsedGameTime.Milliseconds;
            if (minutes > 3600000)
                minutes -= 3600000;
            hours += gametime.ElapsedGameTime.Milliseconds;
            // Each part is padded to two digits when below 10, and hours above 99 print in full.
            if (hours / (3600000) < 10)
                timerString += "0" + hours / (3600000);
            else
                timerString += hours / (3600000);
            timerString += ":";
            if (minutes / (60000) < 10)
                timerString += "0" + minutes / (60000);
            else
                timerString += minutes / (60000);
            timerString += ":";
            if (seconds / 1000 < 10)
                timerString += "0" + seconds / 1000;
            else
                timerString += seconds / 1000;
            return timerString;
        }

        /// <summary>
        /// Draws each star with the given model and texture, as seen by the camera.
        /// </summary>
        public void DrawStars(ArcLancer.Camera camera, Model skyModel, Texture2D skyTex)
        {
            foreach (ArcLancer.Particle star in stars)
                star.Draw(camera, skyModel, skyTex);
        }
        /// <summary>
        /// Renders the ship at pos[0].Y at a fixed spot. Each call turns its stored rotation by
        /// 0.02 radians about the negative Y axis, so the spin persists on the ship object and its
        /// speed follows how often the method is called.
        /// </summary>
        public void DrawShips(List<ArcLancer.Ship> ships, ArcLancer.Camera camera)
        {
            ships[(int)pos[0].Y].pos = new Vector3(40, 450, 30);
            ships[(int)pos[0].Y].rotation *= Quaternion.CreateFromAxisAngle(new Vector3(0, -1, 0), 0.02f);
            // Bone transforms are copied first, so each mesh is placed relative to its parent bone
            // before the ship's rotation and translation are applied.
            Matrix[] transforms = new Matrix[ships[(int)pos[0].Y].hullModel.Bones.Count];
            ships[(int)pos[0].Y].hullModel.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in ships[(int)pos[0].Y].hullModel.Meshes)
            {
                // The foreach casts each effect on the hull meshes to BasicEffect, so any other
                // effect type would throw here.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateFromQuaternion(ships[(int)pos[0].Y].rotation) * Matrix.CreateTranslation(ships[(int)pos[0].Y].pos);
                    effect.View = camera.viewMatrix;
                    // Uses a 45-degree perspective with the ship's own aspect ratio and a depth
                    // range of 1 to 2000.
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), ships[(int)pos[0].Y].aspectRatio, 1.0f, 2000.0f);
                    effect.Texture = ships[(int)pos[0].Y].hullTex;
                }
                mesh.Draw();
            }
        }
    }
}
