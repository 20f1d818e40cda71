using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;

namespace ArcLancer
{
    /// <summary>
    /// The credits roll; lastMenu tells where the game goes when it is done (0 title, 1 menu)
    /// </summary>
    public class Credits
    {
        public string[] lines;
        public float pos;
        public float rollSpeed = 0.05f;
        public int lineHeight = 48;
        public int lastMenu;
        public bool isDone;

        public Credits()
        {
            lines = new string[0];
        }

        public Credits(string filename)
        {
            StreamReader reader = new StreamReader("Data/Database/Credits.txt");
            reader.ReadLine();
            string[] split = reader.ReadLine().Split('\t');
            while (split[0] != filename)
            {
                split = reader.ReadLine().Split('\t');
            }
            reader.Close();

            lines = split[1].Split('#');
            pos = 600;
        }

        /// <summary>
        /// Rolls the credits up; they are done when rolled past the top, or skipped with Escape / B
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            pos -= gametime.ElapsedGameTime.Milliseconds * rollSpeed;
            if (pos < -lineHeight * lines.Length || Keyboard.GetState().IsKeyDown(Keys.Escape) || GamePad.GetState(pIndex).IsButtonDown(Buttons.B))
            {
                isDone = true;
            }
        }

        public void Draw(SpriteBatch batch, Font font)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                Vector2 size = font.large.MeasureString(lines[i]);
                font.Draw(batch, font.large, lines[i], new Vector2(400 - size.X / 2, pos + lineHeight * i));
            }
        }
    }
}
