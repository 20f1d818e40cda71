/*
 * Holds game-wide state: credits, the selected ship and the save-slot summaries. It also keeps the
 * textures and sky model used to draw menus. Save writes one save slot as a text file of one value
 * or one '#'-joined list per line, and Load reads the same lines back in the same order, so the
 * two must change together. Both also carry the session time, menu colour, difficulty and screen
 * rectangle, which live in Menu and Main. LoadSaveFiles reads only the opening lines of slots 0 to
 * 7 to build summaries. DrawSky and DrawCursor render the sky model and the cursor sprite.
 */
using System;
using System.Collections.Generic;

namespace SpaceAdventure
{
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;

    using StarCross;
    using global::System.IO;

    using ArcLancer;
    using global::System.Globalization;

    public class System
    {
        public int credits;

        /// <summary>
        /// Filled by LoadSaveFiles with exactly eight entries, where the index equals the slot
        /// number.
        /// </summary>
        public List<SaveFile> saveFiles;

        public Texture2D titleTex;
        public Texture2D tutorialTex;
        public Texture2D windowTex;
        public Texture2D cursorTex;
        public Texture2D barTex;
        public Texture2D borderTex;

        /// <summary>
        /// Written as the eighth line of a save and restored from it by Load.
        /// </summary>
        public string selectedShip;

        public Texture2D skyTex;
        public Model skyModel;

        public Dictionary<string, Texture2D> buttons;

        public System()
        {
            saveFiles = new List<SaveFile>();

            selectedShip = "Beam S-1000";
        }

        public void DrawCursor(SpriteBatch batch, Rectangle size)
        {
            // A white tint with alpha 150 leaves the texture's colours unchanged and draws the
            // cursor partly transparent.
            batch.Draw(cursorTex, size, new Color(255, 255, 255, 150));
        }
        
        /// <summary>
        /// pos is the slot number and selects the file system_{pos}.tea. container is passed by
        /// ref, so the caller's variable ends up holding the container opened here, which is
        /// disposed before returning.
        /// </summary>
        public void Save(int pos, ref StorageContainer container, StorageDeviceManager deviceManager, Menu menu, List<Mission> missions, List<Ship> ships, List<Mail> mails, List<Ship> storeShips, List<SupportAbility> abilities)
        {
            // Format
            // seconds
            // minutes
            // hours
            // credits
            // color R
            // color G
            // color B
            // SelectedShip
            // Mission names
            // Mission isVr
            // Ability names
            // Abilities IsEquipped
            // Abilities IsBought
            // Store Ship names
            // StoreShip levels
            // Hangar Ship names
            // Hangar Ship levels
            // Mail names
            // Mail isRead
            // Current Difficulty
            // Difficulty
            // X
            // Y
            // Width
            // Height

            try
            {
                // Waiting on the handle right after BeginOpenContainer makes opening the container
                // a blocking call.
                IAsyncResult result = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.
                result.AsyncWaitHandle.WaitOne();

                container = deviceManager.Device.EndOpenContainer(result);

                // Close the wait handle.
                result.AsyncWaitHandle.Close();

                // The trailing slash lets the file name be appended by plain string concatenation
                // below.
                string filename = Path.Combine(container.DisplayName, "SavedGames/");
                container.CreateDirectory(filename);

                Stream stream;

                stream = container.CreateFile(filename + "system_" + pos + ".tea");
                using var writer = new StreamWriter(stream);

                writer.WriteLine(menu.seconds.ToString());
                writer.WriteLine(menu.minutes.ToString());
                writer.WriteLine(menu.hours.ToString());
                writer.WriteLine(credits.ToString());
                writer.WriteLine(menu.menuColor.R.ToString());
                writer.WriteLine(menu.menuColor.G.ToString());
                writer.WriteLine(menu.menuColor.B.ToString());
                writer.WriteLine(selectedShip);

                // Each list is joined with '#' and the trailing '#' is removed, so missions "A"
                // and "B" give "A#B". An empty list makes Remove get index -1 and throw, which the
                // catch below rethrows. Names must not contain '#', or Load would split them
                // apart.
                string data = "";
                string levels = "";

                // Mission names and isVR
                foreach (Mission mission in missions)
                {
                    data += mission.name + "#";
                }
                data = data.Remove(data.Length-1, 1);
                writer.WriteLine(data);

                data = "";
                foreach (Mission mission in missions)
                {
                    // Booleans are written as "True" or "False", which bool.Parse in Load accepts.
                    data += mission.isVr + "#";
                }
                data = data.Remove(data.Length-1, 1);
                writer.WriteLine(data);

                // Ability names, isEquipped and isBought
                data = "";
                foreach (SupportAbility ability in abilities)
                {
                    data += ability.name + "#";
                }
                data = data.Remove(data.Length-1, 1);
                writer.WriteLine(data);

                data = "";
                foreach (SupportAbility ability in abilities)
                {
                    data += ability.isEquipped + "#";
                }
                data = data.Remove(data.Length-1, 1);
                writer.WriteLine(data);

                data = "";
                foreach (SupportAbility ability in abilities)
                {
                    data += ability.isBought + "#";
                }
                data = data.Remove(data.Length-1, 1);
                writer.WriteLine(data);

                // Store ships
                data = "";
                // Levels go on their own line right after the names, in the same order, because
                // Load matches them to ships by index.
                levels = "";
                foreach (Ship ship in storeShips)
                {
                    data += ship.name + "#";
                }
                data = data.Remove(data.Length-1, 1);
                writer.WriteLine(data);
                foreach (Ship ship in storeShips)
                {
                    levels += ship.level + "#";
                }
                levels = levels.Remove(levels.Length-1, 1);
                writer.WriteLine(levels);

                // Hangar ships
                data = "";
                levels = "";
                foreach (Ship ship in ships)
                {
                    data += ship.name + "#";
                }
                data = data.Remove(data.Length-1, 1);
                writer.WriteLine(data);
                foreach (Ship ship in ships)
                {
                    levels += ship.level + "#";
                }
                levels = levels.Remove(levels.Length-1, 1);
                writer.WriteLine(levels);

                // Mails
                data = "";
                foreach (Mail mail in mails)
                {
                    data += mail.name + "#";
                }
                data = data.Remove(data.Length-1, 1);
                writer.WriteLine(data);

                data = "";
                foreach (Mail mail in mails)
                {
                    data += mail.isRead + "#";
                }
                data = data.Remove(data.Length-1, 1);
                writer.WriteLine(data);

                // Difficulty
                writer.WriteLine(ArcLancer.Main.currentDifficulty);
                // The enum above is written by its name, which Load compares against the three
                // difficulty names. The float uses invariant culture so its decimal point matches
                // Load's parse.
                writer.WriteLine(ArcLancer.Main.difficulty.ToString(CultureInfo.InvariantCulture));

                // Screen Size
                writer.WriteLine(ArcLancer.Main.screenSize.X);
                // The screen rectangle takes four lines, in the order X, Y, Width, Height.
                writer.WriteLine(ArcLancer.Main.screenSize.Y);
                writer.WriteLine(ArcLancer.Main.screenSize.Width);
                writer.WriteLine(ArcLancer.Main.screenSize.Height);

                // The writer is closed before the container is disposed, so buffered text is
                // flushed into the file first.
                writer.Close();
                stream.Close();

                container.Dispose();
            }
            catch
            {
                // The container is released even on failure, and the exception still reaches the
                // caller.
                container.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Every list argument is replaced by a new list through ref, so the caller's lists
        /// afterwards hold new objects. Objects are built from names alone, and their flags and
        /// levels are then set by position.
        /// </summary>
        public void Load(int pos, ref StorageContainer container, StorageDeviceManager deviceManager, ref List<Mission> missions, ref Menu menu, ref List<Ship> storeShips, ref List<Mail> mails, ref List<Ship> ships, ref List<SupportAbility> abilities)
        {
            // Format
            // seconds
            // minutes
            // hours
            // credits
            // color R
            // color G
            // color B
            // SelectedShip
            // Mission names
            // Mission isVr
            // Ability names
            // Ability equipped
            // Ability bought
            // StoreShip names
            // StoreShip levels
            // Hangar Ship names
            // Hangar Ship levels
            // Mail names
            // Mail isRead
            // current Difficulty
            // Difficulty
            // X
            // Y
            // Width
            // Height

            try
            {
                IAsyncResult result = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);

                // Wait for the WaitHandle to become signaled.
                result.AsyncWaitHandle.WaitOne();

                container = deviceManager.Device.EndOpenContainer(result);

                // Close the wait handle.
                result.AsyncWaitHandle.Close();

                string filename = Path.Combine(container.DisplayName, "SavedGames/");
                container.CreateDirectory(filename);

                Stream stream;

                // FileMode.Open throws when the slot has no file; the catch disposes the container
                // and rethrows.
                stream = container.OpenFile(filename + "system_" + pos + ".tea", FileMode.Open);
                using var reader = new StreamReader(stream);

                menu.seconds = int.Parse(reader.ReadLine(), NumberStyles.Integer);
                menu.minutes = int.Parse(reader.ReadLine(), NumberStyles.Integer);
                menu.hours = int.Parse(reader.ReadLine(), NumberStyles.Integer);
                credits = int.Parse(reader.ReadLine(), NumberStyles.Integer);

                // C# evaluates arguments left to right, so the three lines are consumed as R, G,
                // B. The three-value Color constructor makes the colour fully opaque.
                menu.menuColor = new Color(byte.Parse(reader.ReadLine()), byte.Parse(reader.ReadLine()), byte.Parse(reader.ReadLine()));

                selectedShip = reader.ReadLine();

                // Mission names and isVR
                missions = new List<Mission>();
                // Splitting "A#B" gives ["A", "B"], one Mission each. An empty line gives one
                // element, the empty string, so one Mission with an empty name.
                string[] values = reader.ReadLine().Split('#');
                foreach (string mission in values)
                {
                    missions.Add(new Mission(mission));
                }

                values = reader.ReadLine().Split('#');
                // Flags are matched to missions by index, so the flag line must not have more
                // entries than the name line, or missions[i] throws.
                for (int i = 0; i < values.Length; i++)
                {
                    missions[i].isVr = bool.Parse(values[i]);
                }

                // Ability names, isEquipped and isBought
                abilities = new List<SupportAbility>();
                values = reader.ReadLine().Split('#');
                foreach (string ability in values)
                {
                    abilities.Add(new SupportAbility(ability));
                }

                values = reader.ReadLine().Split('#');
                for (int i = 0; i < values.Length; i++)
                {
                    abilities[i].isEquipped = bool.Parse(values[i]);
                }

                values = reader.ReadLine().Split('#');
                for (int i = 0; i < values.Length; i++)
                {
                    abilities[i].isBought = bool.Parse(values[i]);
                }

                // Store ships
                storeShips = new List<Ship>();
                values = reader.ReadLine().Split('#');
                foreach (string ship in values)
                {
                    storeShips.Add(new Ship(ship));
                }

                values = reader.ReadLine().Split('#');
                for (int i = 0; i < values.Length; i++)
                {
                    // Levels are parsed with the current culture, while Save wrote them with the
                    // default ToString, which also uses the current culture.
                    storeShips[i].level = int.Parse(values[i]);
                }

                // Hangar ships
                ships = new List<Ship>();
                values = reader.ReadLine().Split('#');
                foreach (string ship in values)
                {
                    ships.Add(new Ship(ship));
                }

                values = reader.ReadLine().Split('#');
                for (int i = 0; i < values.Length; i++)
                {
                    ships[i].level = int.Parse(values[i]);
                }

                // Mails
                mails = new List<Mail>();
                values = reader.ReadLine().Split('#');
                foreach (string mail in values)
                {
                    mails.Add(new Mail(mail));
                }

                values = reader.ReadLine().Split('#');
                // This loop runs over mails.Count rather than values.Length, so the isRead line
                // must have at least as many entries as there are mails.
                for (int i = 0; i < mails.Count; i++)
                {
                    mails[i].isRead = bool.Parse(values[i]);
                }

                // Difficulty
                string readString = reader.ReadLine();
                // The three checks are independent. A name matching none of them leaves
                // currentDifficulty as it was before loading.
                if (readString == "Rookie")
                    ArcLancer.Main.currentDifficulty = Main.CurrentDifficulty.Rookie;
                if (readString == "Pilot")
                    ArcLancer.Main.currentDifficulty = Main.CurrentDifficulty.Pilot;
                if (readString == "Lancer")
                    ArcLancer.Main.currentDifficulty = Main.CurrentDifficulty.Lancer;
                // Parsed with invariant culture to match how Save wrote it.
                ArcLancer.Main.difficulty = float.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);

                // Screen Size
                ArcLancer.Main.screenSize.X = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                ArcLancer.Main.screenSize.Y = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                ArcLancer.Main.screenSize.Width = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                ArcLancer.Main.screenSize.Height = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);

                reader.Close();
                stream.Close();

                container.Dispose();
            }
            catch
            {
                container.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads only the header lines of slots 0 to 7, opening and disposing the container once
        /// per slot. A failure for any reason is caught and recorded as an empty slot instead of
        /// stopping the scan.
        /// </summary>
        public void LoadSaveFiles(ref StorageContainer container, StorageDeviceManager deviceManager)
        {
            int i = 0;

            saveFiles = new List<SaveFile>();
            for (i = 0; i < 8; i++)
            {
                try
                {
                    // The entry is added before anything can throw, so saveFiles[i] exists in the
                    // catch and the list always ends with eight entries.
                    saveFiles.Add(new SaveFile());
                    IAsyncResult result = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);

                    // Wait for the WaitHandle to become signaled.
                    result.AsyncWaitHandle.WaitOne();

                    container = deviceManager.Device.EndOpenContainer(result);

                    // Close the wait handle.
                    result.AsyncWaitHandle.Close();

                    string filename = Path.Combine(container.DisplayName, "SavedGames/");
                    container.CreateDirectory(filename);

                    Stream stream;

                    stream = container.OpenFile(filename + "system_" + i + ".tea", FileMode.Open);
                    using var reader = new StreamReader(stream);

                    saveFiles[i].seconds_played = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    saveFiles[i].minutes_played = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    saveFiles[i].hours_played = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    // gametime keeps only whole hours; 2 h 45 min gives 2.
                    saveFiles[i].gametime = saveFiles[i].hours_played;
                    saveFiles[i].credits = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);

                    // These seven lines, from the colour's red value to the ability names, are
                    // read and discarded. Only the first four values feed the summary.
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();
                    reader.ReadLine();

                    reader.Close();
                    stream.Close();

                    container.Dispose();
                }
                catch
                {
                    // A missing or unreadable slot shows zero time and zero credits. Any values
                    // parsed before the failure stay in the seconds, minutes and hours fields.
                    saveFiles[i].gametime = 0;
                    saveFiles[i].credits =0;
                    container.Dispose();
                }
            }
        }

        /// <summary>
        /// Each mesh effect is cast to BasicEffect, so a mesh using another effect type throws
        /// InvalidCastException. World is not set here, so each effect keeps its existing World
        /// matrix.
        /// </summary>
        public void DrawSky(Matrix view, Matrix proj)
        {
            foreach (var mesh in skyModel.Meshes)
            {
                foreach (BasicEffect beffect in mesh.Effects)
                {
                    beffect.TextureEnabled = true;
                    beffect.View = view;
                    beffect.Projection = proj;
                    beffect.Texture = skyTex;
                }
                // Each mesh is drawn only after all of its effects have the current view,
                // projection and sky texture.
                mesh.Draw();
            }
        }
    }
}
