/*
 * Looks up one support ability by name in the tab-separated Data/Database/Supports.txt, skipping
 * its header line and taking name, value, cost and description from the first row whose first
 * column matches.
 */
using System;

using TEA;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using System.IO;

namespace ArcLancer
{
    public class SupportAbility
    {
        public string name, description;
        public float value;
        public int cost;
        public bool isEquipped, isBought;

        public SupportAbility(string filename)
        {
            StreamReader myReader = new StreamReader("Data/Database/Supports.txt");
            myReader.ReadLine();
            string[] split = myReader.ReadLine().Split('\t');
            // If no row matches, ReadLine returns null at the end and Split throws.
            while (split[0] != filename)
            {
                split = myReader.ReadLine().Split('\t');
            }
            myReader.Close();

            name = split[0];
            // Parsed with the invariant culture, so the file uses a dot decimal point.
            value = float.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture);
            cost = int.Parse(split[2]);
            description = split[3];
        }
    }
}
