/*
 * Builds an achievement from the first tab-separated row of Data/Database/Achievement.txt whose
 * first column equals the given name; the first line is itself a candidate row.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using System.IO;

using ArcLancer;

namespace StarCrossII
{
    public class Achievement
    {
        public string handle;
        public string description;
        public Texture2D tex;
        public string texPath;
        public Texture2D mysteryTex;
        public string mysteryTexPath;

        public int variable;
        public int variableGoal;

        public bool isUnlocked;
        public int score;

        /// <summary>
        /// Leaves every field at its default.
        /// </summary>
        public Achievement() {}

        public Achievement(string filename)
        {
            StreamReader myReader = new StreamReader("Data/Database/Achievement.txt");
            string[] split = myReader.ReadLine().Split('\t');
            while (split[0] != filename)
            {
                // A name not in the file runs past the end, where ReadLine returns null and Split
                // throws.
                split = myReader.ReadLine().Split('\t');
            }

            handle = split[0];
            description = split[1];
            // Columns in order are name, description, goal, score, texture path and mystery
            // texture path.
            variableGoal = int.Parse(split[2]);
            score = int.Parse(split[3]);
            texPath = split[4];
            mysteryTexPath = split[5];

            // Starts locked, with progress 0 toward variableGoal.
            isUnlocked = false;
            variable = 0;


            myReader.Close();
        }
    }
}
