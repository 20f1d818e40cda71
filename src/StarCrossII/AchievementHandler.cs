/*
 * Tracks medals kept in a list the caller owns: Update unlocks each one whose counter reached its
 * goal, and the newest unlock becomes the notice Draw shows for noticeTime milliseconds. Save and
 * Load both go through Open, which opens the storage container synchronously and returns the file
 * path, and each disposes that container before returning. The file holds one tab-separated line
 * per medal: handle, counter and unlocked flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using ArcLancer;
using SpaceAdventure;
using StarCross;
using TEA;

namespace StarCrossII
{
    /// <summary>
    /// Unlocks the medals whose variable reaches its goal, shows a notice for each, and keeps them in the storage container
    /// </summary>
    public class AchievementHandler
    {
        /// <summary>
        /// Only the latest unlock is kept; when several unlock on one Update, the last in list
        /// order is shown.
        /// </summary>
        public Achievement notice;
        /// <summary>
        /// Milliseconds of notice left; Draw shows the notice only while this is above zero.
        /// </summary>
        public int noticeTimer;
        public int noticeTime = 3000;

        public Achievement GetAchievement(string handle, List<Achievement> achievements)
        {
            // Returns the first medal with that handle, or null when none matches.
            return achievements.Find(delegate(Achievement a) { return a.handle == handle; });
        }

        public void Update(GameTime gametime, List<Achievement> achievements, Sound sound)
        {
            noticeTimer -= gametime.ElapsedGameTime.Milliseconds;
            // Clamped at zero so the timer rests at 0 instead of falling further each frame.
            if (noticeTimer <= 0)
            {
                noticeTimer = 0;
            }
            foreach (Achievement a in achievements)
            {
                // The isUnlocked test keeps a medal from unlocking twice, so the notice and sound
                // come once per medal.
                if (!a.isUnlocked && a.variable >= a.variableGoal)
                {
                    a.isUnlocked = true;
                    notice = a;
                    noticeTimer = noticeTime;
                    sound.PlaySfx("Medal");
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font)
        {
            if (noticeTimer > 0)
            {
                batch.Draw(notice.tex, new Rectangle(224, 16, 32, 32), Color.White);
                font.Draw(batch, font.medium, "Medal Unlocked: " + notice.handle, new Vector2(264, 20), Color.White);
            }
        }

        public void Save(StorageDeviceManager deviceManager, ref StorageContainer container, List<Achievement> achievements)
        {
            string filename = Open(deviceManager, ref container);
            using StreamWriter writer = new StreamWriter(container.CreateFile(filename));
            foreach (Achievement a in achievements)
            {
                // For example "Collector\t2\tTrue"; bool prints as True or False, which bool.Parse
                // in Load reads back.
                writer.WriteLine(a.handle + "\t" + a.variable + "\t" + a.isUnlocked);
            }
            writer.Close();
            // Closes the container that Open stored through the ref parameter.
            container.Dispose();
        }

        /// <summary>
        /// Reads the saved medals; leaves them as they are when none were saved yet
        /// </summary>
        public void Load(StorageDeviceManager deviceManager, ref StorageContainer container, List<Achievement> achievements)
        {
            string filename = Open(deviceManager, ref container);
            // With no saved file the medals keep their current values.
            if (container.FileExists(filename))
            {
                using StreamReader reader = new StreamReader(container.OpenFile(filename, FileMode.Open));
                while (!reader.EndOfStream)
                {
                    string[] split = reader.ReadLine().Split('\t');
                    // A saved handle missing from the list is skipped rather than added.
                    Achievement a = GetAchievement(split[0], achievements);
                    if (a != null)
                    {
                        a.variable = int.Parse(split[1]);
                        a.isUnlocked = bool.Parse(split[2]);
                    }
                }
                reader.Close();
            }
            container.Dispose();
        }

        string Open(StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // Waiting on the handle makes the open block until the container is ready.
            IAsyncResult result = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);
            result.AsyncWaitHandle.WaitOne();
            container = deviceManager.Device.EndOpenContainer(result);
            result.AsyncWaitHandle.Close();
            // For a display name D the file is D/SavedGames/achievements.tea; the directory is
            // created before use.
            string directory = Path.Combine(container.DisplayName, "SavedGames/");
            container.CreateDirectory(directory);
            return directory + "achievements.tea";
        }
    }
}
