/*
 * Loads one mail's fields from the tab-separated row of Mails.txt whose first column matches,
 * after skipping the header line. Update moves pos two pixels per call while a key or the stick is
 * held, then clamps it. Draw shifts every '#'-separated line up by pos and draws only the lines
 * inside the visible band.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TEA;

namespace SpaceAdventure
{
    /// <summary>
    /// A mail in the hub: its text, the voice that reads it, and where its text is scrolled to
    /// </summary>
    public class Mail
    {
        public string name;
        public string voice;
        public string[] text;
        public bool isRead;
        public int pos;
        public int lineHeight = 32;
        public int visibleLines = 10;

        public Mail(string filename)
        {
            StreamReader reader = new StreamReader("Data/Database/Mails.txt");
            reader.ReadLine();
            string[] split = reader.ReadLine().Split('\t');
            while (split[0] != filename)
            {
                split = reader.ReadLine().Split('\t');
            }
            reader.Close();

            name = split[0];
            voice = split[1];
            text = split[2].Split('#');
        }

        /// <summary>
        /// Scrolls the text with Up/Down or the left thumbstick
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Sound sound)
        {
            KeyboardState key = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);
            if (key.IsKeyDown(Keys.Down) || pad.ThumbSticks.Left.Y < -0.5f)
            {
                pos += 2;
            }
            if (key.IsKeyDown(Keys.Up) || pad.ThumbSticks.Left.Y > 0.5f)
            {
                pos -= 2;
            }
            // With 14 lines, 10 visible and a line height of 32, maxPos is (14 - 10) * 32 = 128.
            // With 6 lines the result is negative, so Max gives 0 and the text cannot scroll.
            int maxPos = Math.Max(0, (text.Length - visibleLines) * lineHeight);
            pos = (int)MathHelper.Clamp(pos, 0, maxPos);
        }

        public void Draw(SpriteBatch batch, Font font)
        {
            font.Draw(batch, font.large, name, new Vector2(64, 64));
            for (int i = 0; i < text.Length; i++)
            {
                int y = 128 + lineHeight * i - pos;
                // The band runs from 112, half a line above the first row, to just under 128 + 32
                // * 10 = 448. A line that is half scrolled out at the top is still drawn.
                if (y >= 128 - lineHeight / 2 && y < 128 + lineHeight * visibleLines)
                {
                    font.Draw(batch, font.medium, text[i], new Vector2(96, y));
                }
            }
        }
    }
}
