using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.IO;

using TEA;

namespace ArcLancer
{
    /// <summary>
    /// Class used by the enemy AI
    /// </summary>
    public class Pilot
    {

        public string name;
        public Texture2D faceTex;
        public string faceTexPath;

        // are talking options 

        public string[] lockOnSounds;
        public string[] killShotSounds;
        public string[] takingDamageSounds;
        public string[] ejectSounds;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public Pilot()
        {
        }
        /// <summary>
        /// Name constructor
        /// </summary>
        /// <param name="filename"></param>
        public Pilot(string filename)
        {
            // Sets options from the database file
            StreamReader reader = new StreamReader("Data/Database/Pilots.txt");
            // The first row of the file is a header and is skipped.
            reader.ReadLine();
            string[] split = reader.ReadLine().Split('\t');
            // Rows are tab separated and column 0 holds the pilot name. A name not in the file
            // runs to end of stream, where ReadLine returns null and Split throws.
            while (split[0] != filename)
            {
                // reads until the name of the pilot is found
                split = reader.ReadLine().Split('\t');
            }
            name = split[0];
            faceTexPath = split[1];
            // A sound column may list several clips joined by '#'. An empty column still gives one
            // empty option.
            lockOnSounds = split[2].Split('#');
            killShotSounds = split[3].Split('#');
            ejectSounds = split[4].Split('#');
            reader.Close();
        }
        /// <summary>
        /// Sometimes plays one of the given talk options at random
        /// </summary>
        /// <param name="options"></param>
        /// <param name="rand"></param>
        /// <param name="sound"></param>
        public void Talk(string[] options, Random rand, Sound sound)
        {
            // Next(3) yields 0, 1 or 2, so about one call in three speaks.
            int shouldTalk = rand.Next(3);
            if (shouldTalk == 0)
            {
                int talkOption = rand.Next(options.Length);
                // An empty option means this pick stays silent.
                if (options[talkOption] != "")
                {
                    sound.PlayVoice(options[talkOption]);
                }
            }
        }
    }
}
