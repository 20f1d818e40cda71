/*
 * Runs the whole game as one XNA Game. Each frame it reads input, routes updates through the
 * static CurrentState value (Start, Title, Menu, Mission, Pause, Credits, GameOver) and draws the
 * matching screen into the bloom post-process. Progress lives in shared lists of missions, mails,
 * owned ships, store ships and support abilities. Winning a mission or opening a mail appends to
 * those lists by matching name strings, and LoadShips then recomputes ship stats and loads any
 * missing models. LaunchMission turns the chosen mission into a live Map and player Ship, scaled
 * by ship level, difficulty and equipped abilities. LoadContent loads assets and also wipes all
 * progress, so Update calls it again whenever play goes back to the title.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using AdventureRpg;
using StarCross;
using TEA;
using StarCrossII;
using SpaceAdventure;
using BloomPostprocess;

namespace ArcLancer
{
    public class Main : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Device settings holder. Initialize sets the window size through it, and the F1 handler
        /// in Update toggles full screen through it with ApplyChanges.
        /// </summary>
        GraphicsDeviceManager graphics;
        /// <summary>
        /// One sprite batch shared by every Draw branch. LoadContent disposes the old one before
        /// creating a new one, because LoadContent runs again on each return to the title.
        /// </summary>
        SpriteBatch batch;

        /// <summary>
        /// The ship flown in the current mission. LaunchMission replaces it with a fresh instance
        /// built from system.selectedShip, so damage and buffs taken in flight never reach the
        /// entries in ships.
        /// </summary>
        public Ship player;

        /// <summary>
        /// Replaced with a new Camera on every launch. The gap between staticPos.Y and zoomPos.Y
        /// tells Update and Draw whether the opening zoom has finished (gap of 10 or less).
        /// </summary>
        public Camera camera = new Camera();

        /// <summary>
        /// Unlocked missions in unlock order. Menu cursor rows index straight into this list, and
        /// mission unlocks append to its end. LaunchMission marks one entry isActive; the mission
        /// code in Update scans the whole list for active entries.
        /// </summary>
        public List<Mission> missions;

        /// <summary>
        /// Built in LaunchMission from the chosen mission's levelMap. It stays null until the first
        /// launch, so only the Mission and Pause paths use it.
        /// </summary>
        public Map map;

        /// <summary>
        /// Ships the player owns. system.selectedShip names one of them, LaunchMission copies its
        /// level, and LoadShips rescales all of them.
        /// </summary>
        public List<Ship> ships;

        /// <summary>
        /// Ships offered in the store. Story unlocks append here, and LoadShips gives each new
        /// entry its scaled stats and models.
        /// </summary>
        public List<Ship> storeShips;

        /// <summary>
        /// Mail inbox. When the menu reports a mail through menu.mailSlot, the mail's name decides
        /// what it unlocks in the Menu branch of Update.
        /// </summary>
        public List<Mail> mails;

        /// <summary>
        /// Filled by LoadAchievements from the data file. The handler finds entries by name, and
        /// Update writes their variable fields when milestones are reached.
        /// </summary>
        public List<Achievement> achievements;

        /// <summary>
        /// Replaced by LoadCredits with the end-credit roll. Its lastMenu value decides where
        /// Update sends play once isDone is set.
        /// </summary>
        public Credits credits = new Credits();

        /// <summary>
        /// Recreated when a new or loaded game enters the menu, so its cursor, layer and sub-state
        /// start from their defaults.
        /// </summary>
        public Menu menu = new Menu();

        /// <summary>
        /// Recreated only when the menu's exit option returns to the title. Game over and credits
        /// reuse the existing instance.
        /// </summary>
        public Title title = new Title();

        public Sound sound = new Sound();

        /// <summary>
        /// Tracks the chosen storage device. Its two events and the connection check in Update all
        /// move the game out of save and load screens when the device goes away.
        /// </summary>
        public StorageDeviceManager deviceManager;
        public static string storagePath;
        /// <summary>
        /// Passed by ref into the title, achievement and save code, which open or replace it as
        /// they need.
        /// </summary>
        public StorageContainer container;

        public SpaceAdventure.Font font;

        /// <summary>
        /// Holds the selected ship name, credits, save-slot data and the shared UI textures loaded
        /// in LoadContent.
        /// </summary>
        public SpaceAdventure.System system = new SpaceAdventure.System();

        /// <summary>
        /// Rebuilt on every launch in LaunchMission. Unloading it frees everything the previous
        /// mission loaded without touching the main Content cache.
        /// </summary>
        public ContentManager missionContent;
        public ContentManager tutContent;
        /// <summary>
        /// Used only by LoadShips for ship hulls, shields and thrusters. It is never unloaded here,
        /// so store and hangar models stay loaded across menus and missions.
        /// </summary>
        public ContentManager storeContent;

        /// <summary>
        /// The controller that pressed Start on the start screen. After that screen, every pad
        /// read, player update and storage prompt uses it.
        /// </summary>
        public PlayerIndex pIndex;

        /// <summary>
        /// Post-process component. Draw calls its BeginDraw first so the screens render into its
        /// target, and it is added to Components so it takes part in base.Draw.
        /// </summary>
        BloomComponent bloom;
        int bloomSettingsIndex;

        /// <summary>
        /// Fixed 800 by 600 rectangle set in Initialize, matching the back buffer and render target
        /// size.
        /// </summary>
        public static Rectangle screenSize;
        RenderTarget2D target;
        /// <summary>
        /// Back buffer width divided by height, computed once in Initialize. For example, 800 / 600
        /// is about 1.333.
        /// </summary>
        public static float aspectRatio;

        /// <summary>
        /// Milliseconds to wait before pause input is read again. Each pause or resume sets it to
        /// 500, so a held Start button does not flip the state every frame.
        /// </summary>
        public int pauseTimer;
        /// <summary>
        /// Lockout for the F1 full-screen toggle. It is set to 300 ms after each switch and counts
        /// down only while it is positive.
        /// </summary>
        public int fullscreenTimer;

        public AchievementHandler achievementHandler = new AchievementHandler();

        public enum CurrentState { Start, Title, Menu, Mission, Pause, Credits, GameOver };
        /// <summary>
        /// Static, so other classes can read the current screen. Initialize resets it to Start.
        /// </summary>
        public static CurrentState currentState = CurrentState.Start;

        /// <summary>
        /// Support abilities the player has unlocked. LaunchMission applies the entries whose
        /// isEquipped is set, and wins and mails append new ones.
        /// </summary>
        public List<SupportAbility> abilities = new List<SupportAbility>();

        public enum CurrentDifficulty { Rookie, Pilot, Lancer };
        /// <summary>
        /// Initialize resets this to Pilot and difficulty to 2. In the shown code only difficulty
        /// feeds into stats, as the player armor and shield multiplier in LaunchMission.
        /// </summary>
        public static CurrentDifficulty currentDifficulty = CurrentDifficulty.Pilot;
        public static float difficulty = 2;
        /// <summary>
        /// Recomputed from Guide.IsTrialMode at the start of every Update. When set, it enables the
        /// marketplace shortcut on the title and skips the autosave after a win.
        /// </summary>
        public static bool trialMode = false;

        /// <summary>
        /// Creates the device manager and extra content managers, and registers the components. The
        /// registered components then take part in base.Initialize, base.Update and base.Draw.
        /// </summary>
        public Main()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // Each extra manager shares the main service provider and root folder but keeps its
            // own cache, so each can be unloaded on its own.
            missionContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            tutContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            storeContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            storagePath = "Arc Lancer";
            // Registering the gamer services component is what allows the Guide calls in Update
            // (trial check, marketplace, sign-in, IsVisible).
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            deviceManager = new StorageDeviceManager(this);
            Components.Add(deviceManager);
            // Both handlers are attached before the Start screen first calls PromptForDevice, so a
            // canceled or unplugged device is handled from the first prompt on.
            deviceManager.DeviceSelectorCanceled += new EventHandler<StorageDeviceEventArgs>(DeviceSelectorCanceled);
            deviceManager.DeviceDisconnected += new EventHandler<StorageDeviceEventArgs>(DeviceDisconnected);
            bloom = new BloomComponent(this);
            Components.Add(bloom);
        }

        /// <summary>
        /// Handles an unplugged storage device by setting the Force response on the event. Outside
        /// the Start screen it also moves the menu's System page or the title's Loading page back
        /// to its hub, so no save or load screen stays open without a device.
        /// </summary>
        void DeviceDisconnected(object sender, StorageDeviceEventArgs e)
        {
            e.EventResponse = StorageDeviceSelectorEventResponse.Force;
            // On the Start screen neither the menu nor the title is in use yet, so there is no
            // page to back out of.
            if (currentState != CurrentState.Start)
            {
                if (currentState == CurrentState.Menu && menu.currentState == Menu.CurrentState.System)
                {
                    menu.currentState = Menu.CurrentState.Hub;
                }
                if (currentState == CurrentState.Title && title.currentState == Title.CurrentState.Loading)
                {
                    title.currentState = Title.CurrentState.Hub;
                }
            }
        }

        /// <summary>
        /// Same handling as DeviceDisconnected, applied when the player dismisses the device
        /// selector: Force response, then any open storage page falls back to its hub.
        /// </summary>
        void DeviceSelectorCanceled(object sender, StorageDeviceEventArgs e)
        {
            e.EventResponse = StorageDeviceSelectorEventResponse.Force;
            if (currentState != CurrentState.Start)
            {
                if (currentState == CurrentState.Menu && menu.currentState == Menu.CurrentState.System)
                {
                    menu.currentState = Menu.CurrentState.Hub;
                }
                if (currentState == CurrentState.Title && title.currentState == Title.CurrentState.Loading)
                {
                    title.currentState = Title.CurrentState.Hub;
                }
            }
        }

        #region Initialize And Load Content
        /// <summary>
        /// Sets up an 800 by 600 window, the render target, the starting state and the Pilot
        /// difficulty. base.Initialize comes last because it initializes the components and then
        /// calls LoadContent, which needs the device size settled.
        /// </summary>
        protected override void Initialize()
        {
            graphics.IsFullScreen = false;
            Window.Title = "Arc Lancer";
            graphics.PreferredBackBufferHeight = 600;
            graphics.PreferredBackBufferWidth = 800;
            // The size change must be applied before the viewport is read below, otherwise the
            // aspect ratio would come from the default back buffer.
            graphics.ApplyChanges();
            currentState = CurrentState.Start;
            screenSize = new Rectangle(0, 0, 800, 600);
            target = new RenderTarget2D(graphics.GraphicsDevice, 800, 600);
            currentDifficulty = CurrentDifficulty.Pilot;
            difficulty = 2;

            Viewport view = graphics.GraphicsDevice.Viewport;
            // The viewport now matches the 800 by 600 back buffer, so the float division gives
            // about 1.333 rather than an integer 1.
            aspectRatio = (float)view.Width / graphics.GraphicsDevice.Viewport.Height;
            base.Initialize();
        }

        /// <summary>
        /// Builds a brand-new game state and loads the shared assets. Every list is recreated and
        /// seeded with the first mission, the first mail, the starter ship in both owned and store
        /// lists, and three starting abilities. Update calls it again after menu exit, after game
        /// over to title, and after a failed save load, which is what wipes progress. Content.Load
        /// caches assets by name, so repeat calls get back the fonts and textures already loaded.
        /// </summary>
        protected override void LoadContent()
        {
            missions = new List<Mission>();
            ships = new List<Ship>();
            storeShips = new List<Ship>();
            mails = new List<Mail>();
            // The batch is null on the first call; later calls dispose the previous one before
            // replacing it.
            if (batch != null) batch.Dispose();
            batch = new SpriteBatch(GraphicsDevice);
            missions.Add(new Mission("Fitness Test"));
            mails.Add(new Mail("Initiation"));
            ships.Add(new Ship("Beam S-1000"));
            storeShips.Add(new Ship("Beam S-1000"));
            player = new Ship("Beam S-1000");
            // The starter ship is selected by name. This needs ships to hold at least one entry,
            // which the Add just above guarantees.
            system.selectedShip = ships[0].name;
            // Creates a fresh achievement list from the data file. Any variables written to the
            // old list are dropped with it.
            LoadAchievements();

            // A new list replaces abilities unlocked during the previous run.
            abilities = new List<SupportAbility>();
            abilities.Add(new SupportAbility("Thrust-Up"));
            abilities.Add(new SupportAbility("Atk-Up"));
            abilities.Add(new SupportAbility("Def-Up"));
 
            font = new SpaceAdventure.Font(new Color(200, 255, 200));
            font.small = Content.Load<SpriteFont>("Fonts/small");
            font.medium = Content.Load<SpriteFont>("Fonts/medium");
            font.large = Content.Load<SpriteFont>("Fonts/large");
            font.xLarge = Content.Load<SpriteFont>("Fonts/xLarge");

            system.windowTex = Content.Load<Texture2D>("System/Textures/MenuScreen");
            system.cursorTex = Content.Load<Texture2D>("System/Textures/Pane");
            system.titleTex = Content.Load<Texture2D>("System/Textures/Title");
            system.tutorialTex = Content.Load<Texture2D>("System/Textures/Tutorial");
            system.barTex = Content.Load<Texture2D>("System/Textures/bar");
            system.borderTex = Content.Load<Texture2D>("System/Textures/Holder");

            system.skyTex = Content.Load<Texture2D>("Particles/Textures/Pixel");
            system.skyModel = Content.Load<Model>("Particles/Models/Square");

            // Button icons keyed by button name. Draw looks up "Start" for the start screen, and
            // other screens take these icons from system.
            system.buttons = new Dictionary<string, Texture2D>();
            system.buttons.Add("A", Content.Load<Texture2D>("System/Buttons/A"));
            system.buttons.Add("B", Content.Load<Texture2D>("System/Buttons/B"));
            system.buttons.Add("X", Content.Load<Texture2D>("System/Buttons/X"));
            system.buttons.Add("Y", Content.Load<Texture2D>("System/Buttons/Y"));
            system.buttons.Add("Start", Content.Load<Texture2D>("System/Buttons/Start"));
            system.buttons.Add("Back", Content.Load<Texture2D>("System/Buttons/Back"));
            system.buttons.Add("LeftShoulder", Content.Load<Texture2D>("System/Buttons/LeftShoulder"));
            system.buttons.Add("RightShoulder", Content.Load<Texture2D>("System/Buttons/RightShoulder"));
            system.buttons.Add("LeftTrigger", Content.Load<Texture2D>("System/Buttons/LeftTrigger"));
            system.buttons.Add("RightTrigger", Content.Load<Texture2D>("System/Buttons/RightTrigger"));
            system.buttons.Add("LeftThumbstick", Content.Load<Texture2D>("System/Buttons/LeftThumbstick"));
            system.buttons.Add("RightThumbstick", Content.Load<Texture2D>("System/Buttons/RightThumbstick"));
            system.buttons.Add("DPad", Content.Load<Texture2D>("System/Buttons/DPad"));

            bloom.Visible = true;

            // Applies level scaling and loads hull, shield and thruster models for the starter
            // ship in both lists, so the hangar and store can draw them at once.
            LoadShips();
            title.pos = Vector2.Zero;
        }

        protected override void UnloadContent()
        {
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs one frame. Audio, achievement popups, timers, the trial flag and the storage check
        /// come first in every state. Input handling is then split into two if/else chains (Title
        /// or Mission, then Pause or Menu) plus standalone blocks for menu exit, Start, GameOver
        /// and Credits. A state changed by an earlier block is handled by a later one in the same
        /// frame. For example, choosing the tutorial on the title switches to Menu, and menu.Update
        /// runs before the frame ends.
        /// </summary>
        protected override void Update(GameTime gametime)
        {
            menu.timerString = menu.UpdateTimer(gametime);
            sound.audio_engine.Update();
            sound.Update(gametime);
            achievementHandler.Update(gametime, achievements, sound);
            // ElapsedGameTime.Milliseconds is the milliseconds part of the frame time, about 16 at
            // 60 fps, so a 500 ms lockout lasts roughly 30 frames. The value is clamped so the
            // zero tests below can match exactly.
            pauseTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (pauseTimer <= 0)
            {
                pauseTimer = 0;
            }
            

            trialMode = false;
            if (Guide.IsTrialMode)
            {
                trialMode = true;
            }

            // Repeats the storage events' fallback every frame while a chosen device reports
            // disconnected. It prompts again and closes the menu's System page or the title's
            // Loading page.
            if (currentState != CurrentState.Start && deviceManager.Device != null)
            {
                if (!deviceManager.Device.IsConnected)
                {
                    deviceManager.PromptForDevice();
                    if (currentState == CurrentState.Menu && menu.currentState == Menu.CurrentState.System)
                    {
                        menu.currentState = Menu.CurrentState.Hub;
                    }
                    if (currentState == CurrentState.Title && title.currentState == Title.CurrentState.Loading)
                    {
                        title.currentState = Title.CurrentState.Hub;
                    }
                }
            }

            KeyboardState keystate = Keyboard.GetState();
            // Pad one is read first because pIndex is only chosen on the Start screen. Once past
            // that screen, the read below switches to the chosen controller.
            GamePadState padstate = GamePad.GetState(PlayerIndex.One);

            if (fullscreenTimer > 0)
            {
                // Only a positive timer counts down, and it stops at zero so the F1 tests can
                // compare it with 0.
                fullscreenTimer -= gametime.ElapsedGameTime.Milliseconds;
                if (fullscreenTimer <= 0)
                {
                    fullscreenTimer = 0;
                }
            }
            // The first branch sets the timer to 300 before the second test runs, so one press
            // switches the mode once instead of switching it and back in the same frame. While F1
            // is held, ApplyChanges runs every frame, but no further switch happens until the
            // timer reaches 0 again.
            if (keystate.IsKeyDown(Keys.F1))
            {
                if (!graphics.IsFullScreen && fullscreenTimer == 0)
                {
                    graphics.IsFullScreen = true;
                    fullscreenTimer = 300;
                }
                if (graphics.IsFullScreen && fullscreenTimer == 0)
                {
                    graphics.IsFullScreen = false;
                    fullscreenTimer = 300;
                }
                graphics.ApplyChanges();
            }

            if (currentState != CurrentState.Start)
            {
                padstate = GamePad.GetState(pIndex);
            }

            #region Menu Controls
            // Confirm on the menu's Exit page. Cursor row 8 returns to the title with progress
            // wiped by LoadContent, and row 9 quits. menu.timer must be 0, so the press that
            // opened the page does not also confirm it.
            if (currentState == CurrentState.Menu && menu.currentState == Menu.CurrentState.Exit)
            {
                if (keystate.IsKeyDown(Keys.Enter) || padstate.IsButtonDown(Buttons.A))
                {
                    if (menu.timer == 0)
                    {
                        if (menu.pos[0].Y == 8)
                        {
                            // LoadContent runs before the new Title is created, so the title
                            // starts against freshly reset lists and achievements.
                            LoadContent();
                            currentState = CurrentState.Title;
                            title = new Title();
                            sound.PlayMusic("Opening");
                        }

                        if (menu.pos[0].Y == 9)
                        {
                            Exit();
                        }
                    }
                }
            }
            #endregion

            #region Start Controls
            // The first screen accepts Space or Start on any of the four controllers, then ties
            // later input to the controller that pressed Start.
            if (currentState == CurrentState.Start)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.Space) || GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                {
                    // The checks run in pad order, so if several pads hold Start the highest index
                    // wins. With Space alone, pIndex keeps its existing value, which is
                    // PlayerIndex.One by default.
                    if (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed)
                    {
                        pIndex = PlayerIndex.One;
                    }
                    if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed)
                    {
                        pIndex = PlayerIndex.Two;
                    }
                    if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed)
                    {
                        pIndex = PlayerIndex.Three;
                    }
                    if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                    {
                        pIndex = PlayerIndex.Four;
                    }
                    // The storage prompt goes to the chosen player before the title appears, so
                    // the Loading page has a device to read save slots from.
                    deviceManager.PlayerToPrompt = pIndex;
                    deviceManager.PromptForDevice();
                    sound.PlayMusic("Opening");
                    currentState = CurrentState.Title;
                }
            }
            #endregion

            #region Title Controls
            if (currentState == CurrentState.Title)
            {
                // The title updates itself every frame; its own timer gates the confirm handling
                // below.
                title.Update(gametime, pIndex, system, ref container, deviceManager, sound, achievementHandler, achievements);
                if (title.timer == 0)
                {
                    // In trial mode, Back opens the marketplace for the chosen player. If that
                    // call throws, the sign-in screen is shown instead with one pane and offline
                    // profiles allowed.
                    if (padstate.IsButtonDown(Buttons.Back) && trialMode)
                    {
                        try
                        {
                            Guide.ShowMarketplace(pIndex);
                        }
                        catch
                        {
                            Guide.ShowSignIn(1, false);
                        }
                    }

                    if (keystate.IsKeyDown(Keys.Enter) || padstate.IsButtonDown(Buttons.A))
                    {
                        // New game from the tutorial page. The lists are the ones from the last
                        // LoadContent, credits start at 0, and new game plus starts with 250000
                        // credits instead.
                        if (title.currentState == Title.CurrentState.Tutorial)
                        {
                            sound.PlayMusic("Inner Thinking");
                            currentState = CurrentState.Menu;
                            menu = new Menu();
                            system.credits = 0;
                            if (title.newGamePlus)
                            {
                                system.credits = 250000;
                            }
                        }
                        if (title.currentState == Title.CurrentState.Hub)
                        {
                            // On the title hub, cursor row 2 quits the game and row 3 plays the
                            // credits with lastMenu 0, so they return to the title.
                            if (title.pos.Y == 2)
                            {
                                Exit();
                            }
                            if (title.pos.Y == 3)
                            {
                                LoadCredits(0);
                            }
                        }
                        // On the Loading page, title.pos.Y is the save slot index. A slot with 0
                        // hours played counts as empty, and confirming it only resets the click
                        // delay.
                        if (title.currentState == Title.CurrentState.Loading)
                        {
                            if (system.saveFiles[(int)title.pos.Y].hours_played != 0)
                            {
                                try
                                {
                                    // The menu is recreated before system.Load because it is
                                    // passed by ref and filled with the saved menu data.
                                    menu = new Menu();
                                    achievementHandler.Load(deviceManager, ref container, achievements);
                                    // system.Load replaces the mission, mail, ship, store and
                                    // ability lists by ref with the saved ones, so any reference
                                    // taken to the old lists before this call goes stale.
                                    system.Load((int)title.pos.Y, ref container, deviceManager, ref missions, ref menu, ref storeShips, ref mails, ref ships, ref abilities);
                                    currentState = CurrentState.Menu;
                                    // Loaded ships carry saved levels, so their stats are
                                    // recomputed and missing models are loaded before the menu
                                    // draws them.
                                    LoadShips();
                                    sound.PlayMusic("Inner Thinking");
                                }
                                catch
                                {
                                    // Any exception during loading wipes the partly loaded state
                                    // with LoadContent, moves the cursor back to the first slot
                                    // and restarts the click delay.
                                    LoadContent();
                                    title.timer = title.clickDelay;
                                    title.pos.Y = 0;
                                }
                            }
                            title.timer = title.clickDelay;
                        }
                    }
                }
            }
            #endregion

            #region Mission Controls
            else if (currentState == CurrentState.Mission)
            {
                // A won mission stays active until the player confirms the result. While it waits,
                // this flag freezes the player, camera and map updates and disables the pause
                // checks.
                bool missionOver = false;
                for (int i = 0; i < missions.Count; i++)
                {
                    if (missions[i].isActive && missions[i].won)
                    {
                        missionOver = true;
                    }
                }
                if (!missionOver)
                {
                    // The gap of 10 or less between the camera's static and zoom heights means the
                    // opening zoom is done. Until then, only the intro camera animation runs.
                    if (camera.staticPos.Y - camera.zoomPos.Y <= 10)
                    {
                        // The last active mission in list order supplies the counters and score.
                        // currentPoints is passed by ref, so the player update writes points
                        // directly into that mission.
                        int active = 0;
                        for (int i = 0; i < missions.Count; i++)
                        {
                            if (missions[i].isActive)
                            {
                                active = i;
                            }
                        }
                        player.Update(gametime, pIndex, camera, map.friction, graphics.GraphicsDevice, map, sound, missions[active].counters,
                            ref missions[active].currentPoints, achievementHandler, achievements);
                        camera.Update(player);
                        map.Update(gametime, camera, player, graphics.GraphicsDevice, sound);
                    }
                    else
                    {
                        camera.UpdateBeginMission(player);
                    }

                    // Play pauses when the controller disconnects, the storage device disconnects,
                    // Start is pressed or the system guide is open. Setting pauseTimer to 500
                    // stops the Pause block below from resuming on the same Start press.
                    if (pauseTimer == 0)
                    {
                        if (!padstate.IsConnected || !deviceManager.Device.IsConnected || padstate.IsButtonDown(Buttons.Start) || Guide.IsVisible)
                        {
                            currentState = CurrentState.Pause;
                            pauseTimer = 500;
                        }
                    }
                }

                // Every active mission updates here, even after it is won, so its result screen
                // keeps running.
                for (int i = 0; i < missions.Count; i++)
                {
                    if (missions[i].isActive)
                    {
                        missions[i].Update(gametime, pIndex, player, map);
                        // The Points achievement holds the best score seen. Whenever the current
                        // mission beats it, the four point-tier achievements receive the same
                        // value.
                        if (achievementHandler.GetAchievement("Points", achievements).variable < missions[i].currentPoints)
                        {
                            achievementHandler.GetAchievement("Points", achievements).variable = missions[i].currentPoints;
                            achievementHandler.GetAchievement("Point Cuddler", achievements).variable = missions[i].currentPoints;
                            achievementHandler.GetAchievement("Point Snatcher", achievements).variable = missions[i].currentPoints;
                            achievementHandler.GetAchievement("Point Gobbler", achievements).variable = missions[i].currentPoints;
                            achievementHandler.GetAchievement("Point Junkie", achievements).variable = missions[i].currentPoints;
                        }
                        // The failed flag is cleared right after switching to GameOver, so the
                        // switch happens once per failure.
                        if (missions[i].failed)
                        {
                            currentState = CurrentState.GameOver;
                            missions[i].failed = false;
                        }
                        if (missions[i].won == true)
                        {
                            // The result screen waits for Enter or Start. That press deactivates
                            // the mission, pays out and returns to the menu hub.
                            if (keystate.IsKeyDown(Keys.Enter) || padstate.IsButtonDown(Buttons.Start))
                            {
                                missions[i].isActive = false;
                                missions[i].won = false;
                                // Rewards add the mission score to the payout. With 1200 points
                                // and 5000 reward credits, a first clear adds 6200. A replay adds
                                // 1200 + 5000 / 2 = 3700, because the halving applies only to
                                // rewardCredits.
                                if (!missions[i].isVr)
                                {
                                    system.credits += missions[i].currentPoints + missions[i].rewardCredits;
                                }
                                else
                                {
                                    system.credits += missions[i].currentPoints + missions[i].rewardCredits / 2;
                                }
                                // The menu returns to the hub with its cursor on the top row and a
                                // fresh click delay, so the confirming press does not also select
                                // a menu item.
                                menu.currentState = Menu.CurrentState.Hub;
                                menu.layer = 0;
                                menu.pos[menu.layer].Y = 0;
                                menu.timer = menu.clickDelay;
                                currentState = CurrentState.Menu;
                                // Story unlocks happen only when a mission is cleared while not
                                // flagged as a replay, and they are matched by exact mission name.
                                // Missions added here go to the end of the list; the index loop
                                // reaches them later this frame, but they are inactive, so nothing
                                // happens to them.
                                if (!missions[i].isVr)
                                {
                                    if (missions[i].name == "Fitness Test")
                                    {
                                        mails.Add(new Mail("Congratulations"));
                                        mails.Add(new Mail("Appointment"));

                                        //Achievement
                                        achievementHandler.GetAchievement("New Talent", achievements).variable = 1;
                                    }
                                    if (missions[i].name == "Battle Axe")
                                    {
                                        mails.Add(new Mail("Z Series Available"));
                                        mails.Add(new Mail("Back Behind Bars"));
                                        mails.Add(new Mail("Revenge"));
                                    }
                                    if (missions[i].name == "Friendly Race")
                                    {
                                        missions.Add(new Mission("Expedition"));
                                        mails.Add(new Mail("You Win"));
                                    }
                                    if (missions[i].name == "Bandits")
                                    {
                                        mails.Add(new Mail("M Series Available"));
                                        mails.Add(new Mail("A New Dawn"));
                                    }
                                    if (missions[i].name == "Expedition")
                                    {
                                        mails.Add(new Mail("Frightening Info"));
                                        mails.Add(new Mail("Survey Report"));
                                        abilities.Add(new SupportAbility("Reload-Up"));
                                        abilities.Add(new SupportAbility("Ammo-Up"));
                                        abilities.Add(new SupportAbility("Range-Up"));

                                        //Achievement
                                        achievementHandler.GetAchievement("A New World", achievements).variable = 1;
                                    }
                                    if (missions[i].name == "Unknown Threat")
                                    {
                                        missions.Add(new Mission("Declaring War"));
                                        missions.Add(new Mission("Recon"));
                                        storeShips.Add(new Ship("TearDrop M-650"));
                                        storeShips.Add(new Ship("Shark Z-700"));
                                    }
                                    if (missions[i].name == "Recon")
                                    {
                                        missions.Add(new Mission("Sabotage"));
                                        missions.Add(new Mission("Prototype"));
                                        storeShips.Add(new Ship("Beam S-2000"));
                                        storeShips.Add(new Ship("Litch"));
                                    }
                                    if (missions[i].name == "Prototype")
                                    {
                                        storeShips.Add(new Ship("Beam S-3000"));
                                        mails.Add(new Mail("F Series Available"));
                                        missions.Add(new Mission("Operation Arc"));
                                    }
                                    if (missions[i].name == "Operation Arc")
                                    {
                                        //Achievement
                                        achievementHandler.GetAchievement("Operation Arc", achievements).variable = 1;
                                        abilities.Add(new SupportAbility("Radar-Up"));
                                        abilities.Add(new SupportAbility("Aly Thrust-Up"));
                                        abilities.Add(new SupportAbility("Aly Atk-Up"));
                                        abilities.Add(new SupportAbility("Aly Def-Up"));
                                        missions.Add(new Mission("Outbreak"));
                                    }
                                    if (missions[i].name == "Outbreak")
                                    {
                                        mails.Add(new Mail("The Colony"));
                                        storeShips.Add(new Ship("TearDrop M-850"));
                                    }
                                    if (missions[i].name == "The Colony")
                                    {
                                        mails.Add(new Mail("Loan Shark"));
                                    }
                                    if (missions[i].name == "Old Debts")
                                    {
                                        missions.Add(new Mission("Migration"));
                                    }
                                    if (missions[i].name == "Migration")
                                    {
                                        mails.Add(new Mail("Corrupt Transmission"));
                                    }
                                    if (missions[i].name == "Deliverance")
                                    {
                                        mails.Add(new Mail("Alliance Translated"));
                                        //Achievement
                                        achievementHandler.GetAchievement("Turn The Tide", achievements).variable = 1;
                                        storeShips.Add(new Ship("Dragon F-66"));
                                        abilities.Add(new SupportAbility("Aly Radar-Up"));
                                        abilities.Add(new SupportAbility("Aly Reload-Up"));
                                        abilities.Add(new SupportAbility("En Atk-Down"));
                                        abilities.Add(new SupportAbility("En Def-Down"));
                                    }
                                    if (missions[i].name == "New Alliance")
                                    {
                                        missions.Add(new Mission("Kept Secrets"));
                                        missions.Add(new Mission("The Stronghold"));
                                    }
                                    if (missions[i].name == "The Stronghold")
                                    {
                                        mails.Add(new Mail("Urgent Request"));
                                        mails.Add(new Mail("Rally Cry"));
                                    }
                                    if (missions[i].name == "Urgent Request")
                                    {
                                        missions.Add(new Mission("Hidden Treasure"));
                                        storeShips.Add(new Ship("Shark Z-900"));
                                    }
                                    if (missions[i].name == "Viva Revolution")
                                    {
                                        missions.Add(new Mission("Wounded Beast"));
                                        storeShips.Add(new Ship("Dragon F-99"));
                                        //Achievement
                                        achievementHandler.GetAchievement("Shadow Alliance", achievements).variable = 1;
                                        storeShips.Add(new Ship("Krieg"));
                                        abilities.Add(new SupportAbility("En Radar-Down"));
                                        abilities.Add(new SupportAbility("All Une Cast"));
                                        abilities.Add(new SupportAbility("All Dual Cast"));
                                    }
                                    if (missions[i].name == "Wounded Beast")
                                    {
                                        missions.Add(new Mission("Lawnmower"));
                                        missions.Add(new Mission("Delivery Boy"));
                                    }
                                    if (missions[i].name == "Lawnmower")
                                    {
                                        mails.Add(new Mail("Something is Wrong"));
                                    }
                                    if (missions[i].name == "Menacing Silence")
                                    {
                                        mails.Add(new Mail("Some Kind of Prototype"));
                                    }
                                    if (missions[i].name == "Lithid Prototype")
                                    {
                                        mails.Add(new Mail("Doom of Humanity"));
                                    }
                                    if (missions[i].name == "Old God Awakened")
                                    {
                                        //Achievement
                                        achievementHandler.GetAchievement("Old Gods", achievements).variable = 1;

                                        // LoadCredits runs after the Menu state was set above and
                                        // overrides it. The credits play first, and lastMenu 1
                                        // brings play back to the menu afterwards with the New
                                        // Game Plus achievement.
                                        LoadCredits(1);
                                        mails.Add(new Mail("Savior"));
                                    }
                                }
                                // Flagging the mission as a replay means later clears pay half the
                                // reward credits and repeat no unlocks. If the indexed write
                                // throws, the catch flags the last mission in the list instead.
                                try
                                {
                                    missions[i].isVr = true;
                                }
                                catch
                                {
                                    missions[missions.Count - 1].isVr = true;
                                }
                                // Autosaves to slot 0 after each confirmed win, except in trial
                                // mode. Save exceptions are swallowed so play goes on without a
                                // save.
                                if (!trialMode)
                                {
                                    try
                                    {
                                        system.Save(0, ref container, deviceManager, menu, missions, ships, mails, storeShips, abilities);
                                    }
                                    catch { }
                                }
                                // The unlocks above may have added store ships, so stats and
                                // models are rebuilt before the menu shows them.
                                LoadShips();
                                sound.PlayMusic("Inner Thinking");
                            }
                        }
                    }
                }
            }
            #endregion

            #region Pause Controls
            // Pause input is read only after the 500 ms lockout. Resuming sets the lockout again,
            // so the same Start press cannot pause again in the Mission block next frame.
            if (currentState == CurrentState.Pause && pauseTimer == 0)
            {
                if (keystate.IsKeyDown(Keys.Escape) || padstate.IsButtonDown(Buttons.Start))
                {
                    currentState = CurrentState.Mission;
                    pauseTimer = 500;
                }
                // && binds tighter than ||, so Delete alone, or both thumbsticks clicked together,
                // ends the mission as a self-destruct and plays the explosion effect.
                if (keystate.IsKeyDown(Keys.Delete) || padstate.IsButtonDown(Buttons.LeftStick) && padstate.IsButtonDown(Buttons.RightStick))
                {
                    currentState = CurrentState.GameOver;
                    sound.PlaySfx("Explosion");
                }
            }
            #endregion

            #region Menu Controls
            else if (currentState == CurrentState.Menu)
            {
                // In the menu the camera uses its menu motion, and menu.Update handles navigation
                // with the live lists, credits and storage objects.
                camera.UpdateForMenu();
                menu.Update(gametime, pIndex, missions, menu, ref container, deviceManager, system, ships, mails, storeShips,
                    sound, graphics.GraphicsDevice, camera, achievementHandler, achievements, font, abilities);

                #region Missions And Extras
                #region Missions
                // One-shot signal from the menu. menu.levelChanged plus a non-negative
                // menu.mailSlot means the mail at that index in mails should grant its rewards,
                // chosen here by the mail's name. Both fields are reset after this block, so each
                // signal is handled once.
                if (menu.levelChanged && menu.mailSlot >= 0)
                {
                    if (mails[menu.mailSlot].name == "Congratulations")
                    {
                        missions.Add(new Mission("Blinding Run"));
                        missions.Add(new Mission("Battle Axe"));
                    }
                    if (mails[menu.mailSlot].name == "Appointment")
                    {
                        // This mail grants credits instead of unlocks: 500 added straight to
                        // system.credits.
                        system.credits += 500;
                    }
                    if (mails[menu.mailSlot].name == "Back Behind Bars")
                    {
                        missions.Add(new Mission("Friendly Race"));
                        missions.Add(new Mission("Bandits"));
                    }
                    if (mails[menu.mailSlot].name == "Z Series Available")
                    {
                        storeShips.Add(new Ship("Shark Z-500"));
                    }
                    if (mails[menu.mailSlot].name == "M Series Available")
                    {
                        storeShips.Add(new Ship("TearDrop M-250"));
                    }
                    if (mails[menu.mailSlot].name == "Frightening Info")
                    {
                        missions.Add(new Mission("Unknown Threat"));
                    }
                    if (mails[menu.mailSlot].name == "Survey Report")
                    {
                        storeShips.Add(new Ship("Drone"));
                    }
                    if (mails[menu.mailSlot].name == "F Series Available")
                    {
                        storeShips.Add(new Ship("Dragon F-00"));
                    }
                    if (mails[menu.mailSlot].name == "The Colony")
                    {
                        missions.Add(new Mission("The Colony"));
                        missions.Add(new Mission("Old Debts"));
                    }
                    if (mails[menu.mailSlot].name == "Corrupt Transmission")
                    {
                        missions.Add(new Mission("Deliverance"));
                    }
                    if (mails[menu.mailSlot].name == "Alliance Translated")
                    {
                        missions.Add(new Mission("New Alliance"));
                        storeShips.Add(new Ship("Chaos"));
                    }
                    if (mails[menu.mailSlot].name == "Urgent Request")
                    {
                        missions.Add(new Mission("Urgent Request"));
                    }
                    if (mails[menu.mailSlot].name == "Rally Cry")
                    {
                        missions.Add(new Mission("Viva Revolution"));
                    }
                    if (mails[menu.mailSlot].name == "Something is Wrong")
                    {
                        missions.Add(new Mission("Menacing Silence"));
                        missions.Add(new Mission("After Burners"));
                    }
                    if (mails[menu.mailSlot].name == "Some Kind of Prototype")
                    {
                        missions.Add(new Mission("Lithid Prototype"));
                    }
                    if (mails[menu.mailSlot].name == "Doom of Humanity")
                    {
                        missions.Add(new Mission("Old God Awakened"));
                        storeShips.Add(new Ship("Lithid"));
                        abilities.Add(new SupportAbility("All Thrust-Up"));
                        abilities.Add(new SupportAbility("All Radar-Up"));
                        abilities.Add(new SupportAbility("All Radar-Down"));
                        abilities.Add(new SupportAbility("All Homing-Up"));
                    }
                    if (mails[menu.mailSlot].name == "Savior")
                    {
                        // The final mail unlocks the last store ship and adds 250000 credits.
                        storeShips.Add(new Ship("Leviathan"));
                        //Add Credits
                        system.credits += 250000;
                    }
                }
                #endregion

                #region Ships
                // Any levelChanged signal rebuilds ship stats, with or without a mail, which keeps
                // hangar and store values in step with levels and purchases.
                if (menu.levelChanged)
                {
                    LoadShips();
                }
                #endregion

                // Clearing both fields here is what keeps the mail rewards above from being
                // granted again on the next frame.
                menu.levelChanged = false;
                menu.mailSlot = -1;
                #endregion

                // Confirming on mission select layer 1 launches the mission under the first-layer
                // cursor. The menu's click delay must have run out first.
                if (menu.timer == 0)
                {
                    if (keystate.IsKeyDown(Keys.Enter) || padstate.IsButtonDown(Buttons.A))
                    {
                        if (menu.currentState == Menu.CurrentState.MissionSelect && menu.layer == 1)
                        {
                            // The mission's clock and score are reset after LaunchMission has
                            // switched to the Mission state, so a replay starts at zero time and
                            // zero points.
                            LaunchMission((int)menu.pos[0].Y);
                            missions[(int)menu.pos[0].Y].hours = 0;
                            missions[(int)menu.pos[0].Y].minutes = 0;
                            missions[(int)menu.pos[0].Y].seconds = 0;
                            missions[(int)menu.pos[0].Y].currentPoints = 0;
                            // The briefing audio stops and the softened menu music is restored.
                            // LaunchMission has already started the map's music.
                            sound.StopBriefing();
                            sound.UnSoftenMusic();
                        }
                    }
                }
                
                // On the Mail page, the mail under the cursor gets its per-frame update.
                if (menu.currentState == Menu.CurrentState.Mail)
                {
                    mails[(int)menu.pos[0].Y].Update(gametime, pIndex, sound);
                }
            }
            #endregion

            #region GameOver Control
            // Game over offers two exits. Escape or Back wipes progress and returns to the title.
            // Enter or Start retries from the menu and keeps progress.
            if (currentState == CurrentState.GameOver)
            {
                if (keystate.IsKeyDown(Keys.Escape) || padstate.IsButtonDown(Buttons.Back))
                {
                    // LoadContent resets all lists, but the Title object is kept and only moved to
                    // its hub page.
                    LoadContent();
                    currentState = CurrentState.Title;
                    title.currentState = Title.CurrentState.Hub;
                    sound.PlayMusic("Opening");
                }

                // Every mission is deactivated so the next launch starts from a clean active set.
                // A failed mission keeps its replay flag unchanged, because only a win sets it.
                if (keystate.IsKeyDown(Keys.Enter) || padstate.IsButtonDown(Buttons.Start))
                {
                    currentState = CurrentState.Menu;
                    menu.currentState = Menu.CurrentState.Hub;
                    menu.layer = 0;
                    menu.pos[menu.layer].Y = 0;
                    menu.timer = menu.clickDelay;
                    foreach (Mission m in missions)
                    {
                        if (m.isActive)
                        {
                            m.isActive = false;
                        }
                    }
                    sound.PlayMusic("Inner Thinking");
                }
            }
            #endregion

            // Credits run until isDone. lastMenu 0 came from the title hub and returns there; 1
            // came from the final mission and returns to the menu hub.
            if (currentState == CurrentState.Credits)
            {
                credits.Update(gametime, pIndex);
                if (credits.isDone)
                {
                    if (credits.lastMenu == 0)
                    {
                        currentState = CurrentState.Title;
                    }
                    if (credits.lastMenu == 1)
                    {
                        currentState = CurrentState.Menu;
                        menu.currentState = Menu.CurrentState.Hub;
                        menu.pos[0].Y = 0;
                        // Finishing the end credits after the final mission unlocks the New Game
                        // Plus achievement.
                        achievementHandler.GetAchievement("New Game Plus", achievements).variable = 1;
                    }
                }
            }

            // Updates the registered components, among them the storage device manager, gamer
            // services and bloom.
            base.Update(gametime);
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the current screen. BeginDraw makes the bloom component the target for all drawing
        /// in this frame, bloom preset 2 is chosen, and the screen is cleared to black. Each state
        /// branch then draws its own layers. Achievement popups come last so they sit above every
        /// screen, and base.Draw then lets the registered components draw.
        /// </summary>
        protected override void Draw(GameTime gametime)
        {
            bloom.BeginDraw();
            bloom.Settings = BloomSettings.PresetSettings[2];
            GraphicsDevice.Clear(Color.Black);

            #region Start Screen Draw
            // The start screen also calls bloom.Draw itself, right after its batch ends.
            if (currentState == CurrentState.Start)
            {
                bloom.Settings = BloomSettings.PresetSettings[2];
                GraphicsDevice.Clear(Color.Black);
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                font.Draw(batch, font.xLarge, "Arc Lancer", new Vector2(256, 256));
                batch.Draw(system.buttons["Start"], new Rectangle(288, 320, 64, 64), Color.White);
                if (trialMode)
                {
                    font.Draw(batch, font.small, "Trial: Load Game Disabled", new Vector2(384, 320));
                }
                batch.End();
                bloom.Draw(gametime);
            }
            #endregion

            #region Title Draw
            if (currentState == CurrentState.Title)
            {
                bloom.Settings = BloomSettings.PresetSettings[2];
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                title.Draw(batch, system, font);
                batch.End();
            }
            #endregion

            #region Mission Draw
            // Pause draws the same scene as Mission, so the frozen game stays visible under the
            // pause text. Four batches run in order: 2D background and borders, 3D ships and map
            // with wrap sampling, depth testing and no culling, then the HUD and grid, then the
            // pause overlay.
            if (currentState == CurrentState.Mission || currentState == CurrentState.Pause)
            {
                bloom.Settings = BloomSettings.PresetSettings[2];
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                map.DrawBkg(batch, player);
                map.DrawBorders(batch, camera, graphics.GraphicsDevice, player);
                batch.End();
                
                // The ship and map models are drawn between this Begin and End, so they pick up
                // the device states the batch sets here.
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                SamplerState.LinearWrap, DepthStencilState.Default,
                RasterizerState.CullNone);
                player.Draw(camera, map, batch);
                map.Draw(camera, graphics.GraphicsDevice, player);
                batch.End();

                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                player.DrawHud(camera, batch, font, map);
                // The fixed vector is the position passed to the player's grid drawing.
                player.DrawGrid(camera, map, new Vector3(24, 0, -24), batch);
                batch.End();

                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                if (currentState == CurrentState.Pause)
                {
                    font.Draw(batch, font.xLarge, "--Game Paused--", new Vector2(224, 224));
                    font.Draw(batch, font.medium, "Click Both ThumbSticks To Self Destruct", new Vector2(128, 320));
                }
                batch.End();
            }
            #endregion

            #region Menu Draw
            // The menu draws in three layers: the starfield model with non-premultiplied blending,
            // the menu UI, and 3D ship previews on the store and hangar pages.
            if (currentState == CurrentState.Menu)
            {
                bloom.Settings = BloomSettings.PresetSettings[2];
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                    SamplerState.LinearWrap, DepthStencilState.Default,
                        RasterizerState.CullCounterClockwise);
                menu.DrawStars(camera, system.skyModel, system.skyTex);
                batch.End();

                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                menu.Draw(batch, system, font, missions, ships, mails, storeShips, achievements, abilities);
                batch.End();

                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                    SamplerState.LinearWrap, DepthStencilState.Default,
                        RasterizerState.CullCounterClockwise);
                if (menu.currentState == Menu.CurrentState.BuyShip)
                {
                    menu.DrawShips(storeShips, camera);
                }
                if (menu.currentState == Menu.CurrentState.ShipSelect)
                {
                    menu.DrawShips(ships, camera);
                }
                batch.End();
            }
            #endregion

            #region GameOver Draw
            if (currentState == CurrentState.GameOver)
            {
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                font.Draw(batch, font.xLarge, "Game Over", new Vector2(128, 128));
                font.Draw(batch, font.large, "Press Start To Continue", new Vector2(128, 320));
                font.Draw(batch, font.large, "Press Back To Goto Title", new Vector2(128, 384));
                batch.End();
            }
            #endregion

            if (currentState == CurrentState.Credits)
            {
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                credits.Draw(batch, font);
                batch.End();
            }

            // The mission overlay is drawn only in the Mission state, not during Pause. The zoom
            // test tells the mission whether the opening camera move has finished.
            if (currentState == CurrentState.Mission)
            {
                foreach (Mission m in missions)
                {
                    if (m.isActive)
                    {
                        batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                        m.Draw(batch, font, system, m.currentPoints, system.barTex, camera.staticPos.Y - camera.zoomPos.Y <= 10, menu.menuColor, 
                            camera, graphics.GraphicsDevice, player, map);

                        batch.End();
                    }
                }
            }

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            achievementHandler.Draw(batch, font);
            batch.End();

            base.Draw(gametime);
        }
        #endregion

        #region Custom Methods
        /// <summary>
        /// Turns the mission at selectedIndex into live play. It resets the camera, frees the
        /// previous mission's assets, builds the map and a fresh player ship, scales the ship by
        /// level and then by difficulty, and loads every asset through missionContent. It then
        /// applies equipped abilities to the player, allies and non-boss enemies, and finally
        /// starts the map's music. The index comes from the menu cursor, so it must be within
        /// missions.
        /// </summary>
        public void LaunchMission(int selectedIndex)
        {
            camera = new Camera();
            // The old mission's assets are unloaded and disposed, and a new manager is created, so
            // every asset loaded below belongs to this mission only.
            missionContent.Unload();
            missionContent.Dispose();
            missionContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            currentState = CurrentState.Mission;
            missions[selectedIndex].isActive = true;
            // The map is built from the mission's levelMap and supplies the start position,
            // friction, music and the ally, enemy, debris and waypoint lists loaded below.
            map = new Map(missions[selectedIndex].levelMap);
            // The player ship is created from the selected name with base stats. Its level is then
            // copied from the owned ship with the same name; if none matches, the level set by the
            // Ship constructor stays.
            player = new Ship(system.selectedShip);

            foreach (Ship s in ships)
            {
                if (player.name == s.name)
                {
                    player.level = s.level;
                }
            }

            player.pos = map.startPos;
            //Player Stats based on level
            player.maxArmor = (int)(player.maxArmor * (1 + (player.percentChange * player.level)));
            player.armor = player.maxArmor;
            player.maxShields = (int)(player.maxShields * (1 + (player.percentChange * player.level)));
            player.shields = player.maxShields;
            // Handling stats are floats scaled by the same level factor, without truncation.
            player.turnSpeed *= 1 + (player.percentChange * player.level);
            player.accel *= 1 + (player.percentChange * player.level);
            player.maxSpeed *= 1 + (player.percentChange * player.level);

            foreach (Weapon w in player.weapons)
            {
                // Weapon ammo capacity grows by the same level factor, and each weapon starts
                // full.
                w.maxAmmo = (int)(w.maxAmmo * (1 + (player.percentChange * player.level)));
                w.ammo = w.maxAmmo;
            }

            // Difficulty multiplies armor and shields after level scaling, so the factors
            // compound. With difficulty 2, the 600 armor above becomes 1200 and the ship starts at
            // full.
            player.maxArmor = (int)(player.maxArmor * difficulty);
            player.armor = player.maxArmor;
            player.maxShields = (int)(player.maxShields * difficulty);
            player.shields = player.maxShields;

            //Player Content
            player.hullTex = missionContent.Load<Texture2D>("Ships/Textures/" + player.hullTexPath);
            player.hullModel = missionContent.Load<Model>("Ships/Models/" + player.hullModelPath);
            player.thrustTex = missionContent.Load<Texture2D>("Particles/Textures/" + player.thrustTexPath);
            player.thrustModel = missionContent.Load<Model>("Particles/Models/" + player.thrustModelPath);
            player.shieldTex = missionContent.Load<Texture2D>("Shields/Textures/" + player.shieldTexPath);
            player.shieldModel = missionContent.Load<Model>("Shields/Models/" + player.shieldModelPath);
            player.gridModel = missionContent.Load<Model>("System/Models/" + player.gridModelPath);
            player.gridTex = missionContent.Load<Texture2D>("System/Textures/" + player.gridTexPath);
            player.barTex = missionContent.Load<Texture2D>("System/Textures/" + player.barTexPath);
            foreach (Weapon w in player.weapons)
            {
                w.bulletTex = missionContent.Load<Texture2D>("Particles/Textures/" + w.bulletTexPath);
                w.bulletModel = missionContent.Load<Model>("Particles/Models/" + w.bulletModelPath);
                w.explosionTex = missionContent.Load<Texture2D>("Particles/Textures/" + w.explosionTexPath);
                w.explosionModel = missionContent.Load<Model>("Particles/Models/" + w.explosionModelPath);
                w.targetTex = missionContent.Load<Texture2D>("Particles/Textures/" + w.targetTexPath);
            }
            
            //Map Content
            map.bkg = missionContent.Load<Texture2D>("Backgrounds/" + map.bkgPath);
            map.particleTex = missionContent.Load<Texture2D>("Particles/Textures/" + map.particleTexPath);
            map.particleModel = missionContent.Load<Model>("Particles/Models/" + map.particleModelPath);
            map.blipModel = missionContent.Load<Model>("Particles/Models/" + map.blipModelPath);
            map.blipEnemyTex = missionContent.Load<Texture2D>("Particles/Textures/" + map.blipEnemyTexPath);
            map.blipFriendlyTex = missionContent.Load<Texture2D>("Particles/Textures/" + map.blipFriendlyTexPath);
            map.blipBossTex = missionContent.Load<Texture2D>("Particles/Textures/" + map.blipBossTexPath);
            map.blipProtectTex = missionContent.Load<Texture2D>("Particles/Textures/" + map.blipProtectTexPath);
            map.blipTargetTex = missionContent.Load<Texture2D>("Particles/Textures/" + map.blipTargetTexPath);
            // The border model has a fixed asset name shared by every map.
            map.borderModel = missionContent.Load<Model>("Particles/Models/Border");
            //Debris content
            foreach (Debris d in map.debris)
            {
                // Debris, waypoints, enemies and allies get their models in separate loops. The
                // Map constructor creates these objects but does not load them.
                d.hullTex = missionContent.Load<Texture2D>("Debris/Textures/" + d.hullTexPath);
                d.hullModel = missionContent.Load<Model>("Debris/Models/" + d.hullModelPath);
            }

            //Waypoint Content
            foreach (Waypoint w in map.wayPoints)
            {
                w.hullTex = missionContent.Load<Texture2D>("Particles/Textures/" + w.hullTexPath);
                w.hullModel = missionContent.Load<Model>("Particles/Models/" + w.hullModelPath);
            }

            //Ship Content
            foreach (EnemyShip e in map.ships)
            {
                e.hullTex = missionContent.Load<Texture2D>("Ships/Textures/" + e.hullTexPath);
                e.hullModel = missionContent.Load<Model>("Ships/Models/" + e.hullModelPath);
                e.shieldTex = missionContent.Load<Texture2D>("Shields/Textures/" + e.shieldTexPath);
                e.shieldModel = missionContent.Load<Model>("Shields/Models/" + e.shieldModelPath);
                e.thrustTex = missionContent.Load<Texture2D>("Particles/Textures/" + e.thrustTexPath);
                e.thrustModel = missionContent.Load<Model>("Particles/Models/" + e.thrustModelPath);

                foreach (Weapon w in e.weapons)
                {
                    w.bulletTex = missionContent.Load<Texture2D>("Particles/Textures/" + w.bulletTexPath);
                    w.bulletModel = missionContent.Load<Model>("Particles/Models/" + w.bulletModelPath);
                    w.explosionTex = missionContent.Load<Texture2D>("Particles/Textures/" + w.explosionTexPath);
                    w.explosionModel = missionContent.Load<Model>("Particles/Models/" + w.explosionModelPath);
                }
            }

            //Ally Content
            foreach (FriendlyShip e in map.allyShips)
            {
                e.hullTex = missionContent.Load<Texture2D>("Ships/Textures/" + e.hullTexPath);
                e.hullModel = missionContent.Load<Model>("Ships/Models/" + e.hullModelPath);
                e.shieldTex = missionContent.Load<Texture2D>("Shields/Textures/" + e.shieldTexPath);
                e.shieldModel = missionContent.Load<Model>("Shields/Models/" + e.shieldModelPath);
                e.thrustTex = missionContent.Load<Texture2D>("Particles/Textures/" + e.thrustTexPath);
                e.thrustModel = missionContent.Load<Model>("Particles/Models/" + e.thrustModelPath);

                foreach (Weapon w in e.weapons)
                {
                    w.bulletTex = missionContent.Load<Texture2D>("Particles/Textures/" + w.bulletTexPath);
                    w.bulletModel = missionContent.Load<Model>("Particles/Models/" + w.bulletModelPath);
                    w.explosionTex = missionContent.Load<Texture2D>("Particles/Textures/" + w.explosionTexPath);
                    w.explosionModel = missionContent.Load<Model>("Particles/Models/" + w.explosionModelPath);
                }
            }

            //Ability Usage
            foreach (SupportAbility a in abilities)
            {
                if (a.isEquipped)
                {
                    // The "All" variants reach the player here, and allies and non-boss enemies in
                    // the loops below. "Aly" and "En" variants reach only allies or only enemies.
                    if (a.name == "Thrust-Up" || a.name == "All Thrust-Up")
                    {
                        player.maxSpeed *= a.value;
                        player.accel *= a.value;
                    }
                    // Def-Up scales the already doubled armor and shields and refills both to the
                    // new maximum.
                    if (a.name == "Def-Up")
                    {
                        player.maxArmor = (int)(player.maxArmor * a.value);
                        player.armor = player.maxArmor;
                        player.maxShields = (int)(player.maxShields * a.value);
                        player.shields = player.maxShields;
                    }
                    if (a.name == "Atk-Up")
                    {
                        foreach (Weapon w in player.weapons)
                        {
                            w.armorAttack = (int)(w.armorAttack * a.value);
                            w.shieldAttack = (int)(w.shieldAttack * a.value);
                        }
                    }
                    if (a.name == "Reload-Up")
                    {
                        foreach (Weapon w in player.weapons)
                        {
                            w.reloadRate = (int)(w.reloadRate * a.value);
                        }
                    }
                    if (a.name == "Ammo-Up")
                    {
                        foreach (Weapon w in player.weapons)
                        {
                            w.maxAmmo = (int)(w.maxAmmo * a.value);
                            w.ammo = w.maxAmmo;
                        }
                    }
                    if (a.name == "Range-Up")
                    {
                        foreach (Weapon w in player.weapons)
                        {
                            w.range = (int)(w.range * a.value);
                        }
                    }
                    // Up and Down radar abilities share one multiply, so whether range rises or
                    // falls depends only on the ability's value.
                    if (a.name == "Radar-Up" || a.name == "All Radar-Up" || a.name == "All Radar-Down")
                    {
                        player.radarRange = (int)(player.radarRange * a.value);
                    }
                    if (a.name == "All Une Cast")
                    {
                        foreach (Weapon w in player.weapons)
                        {
                            w.numShots = (int)a.value;
                        }
                    }
                    if (a.name == "All Dual Cast")
                    {
                        foreach (Weapon w in player.weapons)
                        {
                            w.numShots = (int)a.value;
                        }
                    }
                    if (a.name == "All Triune Cast")
                    {
                        foreach (Weapon w in player.weapons)
                        {
                            w.numShots = (int)a.value;
                        }
                    }
                    if (a.name == "All Homing-Up")
                    {
                        foreach (Weapon w in player.weapons)
                        {
                            w.tracking += a.value;
                        }
                    }

                    // The ally loop sits inside the ability loop, so every equipped ability checks
                    // every ally ship, and the same holds for enemies below.
                    foreach (FriendlyShip f in map.allyShips)
                    {
                        if (a.name == "Aly Thrust-Up" || a.name == "All Thrust-Up")
                        {
                            f.maxSpeed *= a.value;
                            f.accel *= a.value;
                        }
                        if (a.name == "Aly Def-Up")
                        {
                            f.maxArmor = (int)(f.maxArmor * a.value);
                            f.armor = f.maxArmor;
                            f.maxShields = (int)(f.maxShields * a.value);
                            f.shields = f.maxShields;
                        }
                        if (a.name == "Aly Atk-Up")
                        {
                            foreach (Weapon w in f.weapons)
                            {
                                w.armorAttack = (int)(w.armorAttack * a.value);
                                w.shieldAttack = (int)(w.shieldAttack * a.value);
                            }
                        }
                        if (a.name == "Aly Reload-Up")
                        {
                            foreach (Weapon w in f.weapons)
                            {
                                w.reloadRate = (int)(w.reloadRate * a.value);
                            }
                        }
                        if (a.name == "Aly Radar-Up" || a.name == "All Radar-Up" || a.name == "All Radar-Down")
                        {
                            f.radarRange = (int)(f.radarRange * a.value);
                        }
                        if (a.name == "All Une Cast")
                        {
                            foreach (Weapon w in f.weapons)
                            {
                                w.numShots = (int)a.value;
                            }
                        }
                        if (a.name == "All Dual Cast")
                        {
                            foreach (Weapon w in f.weapons)
                            {
                                w.numShots = (int)a.value;
                            }
                        }
                        if (a.name == "All Triune Cast")
                        {
                            foreach (Weapon w in f.weapons)
                            {
                                w.numShots = (int)a.value;
                            }
                        }
                        if (a.name == "All Homing-Up")
                        {
                            foreach (Weapon w in f.weapons)
                            {
                                w.tracking += a.value;
                            }
                        }
                    }

                    // Enemies flagged isBoss are left out, so no ability changes their stats.
                    foreach (EnemyShip e in map.ships)
                    {
                        if (!e.isBoss)
                        {
                            // The All Thrust-Up name also matches here, so it scales non-boss
                            // enemy speed and acceleration together with the player's and allies'.
                            if (a.name == "En Thrust-Down" || a.name == "All Thrust-Up")
                            {
                                e.maxSpeed *= a.value;
                                e.accel *= a.value;
                            }
                            if (a.name == "En Def-Down")
                            {
                                e.maxArmor = (int)(e.maxArmor * a.value);
                                e.armor = e.maxArmor;
                                e.maxShields = (int)(e.maxShields * a.value);
                                e.shields = e.maxShields;
                            }
                            if (a.name == "En Atk-Down")
                            {
                                foreach (Weapon w in e.weapons)
                                {
                                    w.armorAttack = (int)(w.armorAttack * a.value);
                                    w.shieldAttack = (int)(w.shieldAttack * a.value);
                                }
                            }
                            if (a.name == "En Radar-Down" || a.name == "All Radar-Up" || a.name == "All Radar-Down")
                            {
                                e.radarRange = (int)(e.radarRange * a.value);
                            }
                            if (a.name == "All Une Cast")
                            {
                                foreach (Weapon w in e.weapons)
                                {
                                    w.numShots = (int)a.value;
                                }
                            }
                            if (a.name == "All Dual Cast")
                            {
                                foreach (Weapon w in e.weapons)
                                {
                                    w.numShots = (int)a.value;
                                }
                            }
                            if (a.name == "All Triune Cast")
                            {
                                foreach (Weapon w in e.weapons)
                                {
                                    w.numShots = (int)a.value;
                                }
                            }
                            if (a.name == "All Homing-Up")
                            {
                                foreach (Weapon w in e.weapons)
                                {
                                    w.tracking += a.value;
                                }
                            }
                        }
                    }
                }
            }

            // The map's music replaces the menu music once loading and ability setup are done.
            sound.PlayMusic(map.music);
        }

        /// <summary>
        /// Recomputes stats for every owned and store ship and loads any missing models. Each list
        /// is restored to base stats by name first, then scaled by 1 + percentChange × level.
        /// Without the restore, each call would multiply stats already scaled, and since this runs
        /// after every win, load and menu level change, the values would keep growing. Models load
        /// through storeContent only when hullTex is still null, so each ship loads them once.
        /// </summary>
        public void LoadShips()
        {
            foreach (Ship s in ships)
            {
                // RestoreStats resets the ship to the base values for its name before the scaling
                // pass below.
                s.RestoreStats(s.name);
            }
            foreach (Ship s in ships)
            {
                //Player Stats based on level
                s.maxArmor = (int)(s.maxArmor * (1 + s.percentChange * s.level));
                s.armor = s.maxArmor;
                s.maxShields = (int)(s.maxShields * (1 + s.percentChange * s.level));
                s.shields = s.maxShields;
                s.turnSpeed *= 1 + (s.percentChange * s.level);
                s.accel *= 1 + (s.percentChange * s.level);
                s.maxSpeed *= 1 + (s.percentChange * s.level);

                foreach (Weapon w in s.weapons)
                {
                    w.maxAmmo = (int)(w.maxAmmo * (1 + (s.percentChange * s.level)));
                    w.ammo = w.maxAmmo;
                }
                // A ship whose hull texture is already set keeps its loaded models. Newly added or
                // newly loaded ships get theirs here.
                if (s.hullTex == null)
                {
                    s.hullTex = storeContent.Load<Texture2D>("Ships/Textures/" + s.hullTexPath);
                    s.hullModel = storeContent.Load<Model>("Ships/Models/" + s.hullModelPath);
                    s.shieldTex = storeContent.Load<Texture2D>("Shields/Textures/" + s.shieldTexPath);
                    s.shieldModel = storeContent.Load<Model>("Shields/Models/" + s.shieldModelPath);
                    s.thrustTex = storeContent.Load<Texture2D>("Particles/Textures/" + s.thrustTexPath);
                    s.thrustModel = storeContent.Load<Model>("Particles/Models/" + s.thrustModelPath);
                }
            }
            foreach (Ship s in storeShips)
            {
                // Store ships get the same two-pass restore-then-scale treatment as owned ships.
                s.RestoreStats(s.name);
            }
            foreach (Ship s in storeShips)
            {
                //Player Stats based on level
                s.maxArmor = (int)(s.maxArmor * (1 + s.percentChange * s.level));
                s.armor = s.maxArmor;
                s.maxShields = (int)(s.maxShields * (1 + s.percentChange * s.level));
                s.shields = s.maxShields;
                s.turnSpeed *= 1 + (s.percentChange * s.level);
                s.accel *= 1 + (s.percentChange * s.level);
                s.maxSpeed *= 1 + (s.percentChange * s.level);

                foreach (Weapon w in s.weapons)
                {
                    w.maxAmmo = (int)(w.maxAmmo * (1 + (s.percentChange * s.level)));
                    w.ammo = w.maxAmmo;
                }
                if (s.hullTex == null)
                {
                    s.hullTex = storeContent.Load<Texture2D>("Ships/Textures/" + s.hullTexPath);
                    s.hullModel = storeContent.Load<Model>("Ships/Models/" + s.hullModelPath);
                    s.shieldTex = storeContent.Load<Texture2D>("Shields/Textures/" + s.shieldTexPath);
                    s.shieldModel = storeContent.Load<Model>("Shields/Models/" + s.shieldModelPath);
                    s.thrustTex = storeContent.Load<Texture2D>("Particles/Textures/" + s.thrustTexPath);
                    s.thrustModel = storeContent.Load<Model>("Particles/Models/" + s.thrustModelPath);
                }
            }   
        }

        /// <summary>
        /// Switches to the Credits state at once with a new end-credit roll. oldMenu is stored as
        /// lastMenu, and the Credits block in Update reads it: 0 returns to the title, 1 returns to
        /// the menu.
        /// </summary>
        public void LoadCredits(int oldMenu)
        {
            currentState = CurrentState.Credits;
            credits = new Credits("EndCredits");
            credits.lastMenu = oldMenu;
        }

        /// <summary>
        /// Rebuilds the achievement list from a tab-separated text file read relative to the
        /// working directory. The first line is skipped as a header. Each later line's first column
        /// is passed to the Achievement constructor, which provides the icon paths. Both icons are
        /// then loaded through the main Content manager.
        /// </summary>
        public void LoadAchievements()
        {
            achievements = new List<Achievement>();
            StreamReader sr = new StreamReader("Data/Database/Achievement.txt");
            // This skips the header line; an empty file gives no achievements.
            sr.ReadLine();
            while (!sr.EndOfStream)
            {
                // Only the first tab-separated column is read here. A line without tabs yields a
                // single element, which is still used as the name.
                string[] split = sr.ReadLine().Split('\t');
                achievements.Add(new Achievement(split[0]));
            }
            foreach (Achievement a in achievements)
            {
                a.tex = Content.Load<Texture2D>("System/Icons/" + a.texPath);
                a.mysteryTex = Content.Load<Texture2D>("System/Icons/" + a.mysteryTexPath);
            }
            // The reader is closed only after every icon has loaded.
            sr.Close();
        }
        #endregion
    }
}
