/*
 * Holds four SpriteFont sizes, which the caller assigns after construction, and a default colour.
 * The four-argument Draw uses that colour; the five-argument one passes the given colour to
 * SpriteBatch.DrawString.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceAdventure
{
    /// <summary>
    /// The game's four font sizes and the colour text is drawn in
    /// </summary>
    public class Font
    {
        public SpriteFont small;
        public SpriteFont medium;
        public SpriteFont large;
        public SpriteFont xLarge;
        public Color color;

        public Font(Color color)
        {
            this.color = color;
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string text, Vector2 pos)
        {
            Draw(batch, font, text, pos, color);
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string text, Vector2 pos, Color color)
        {
            // DrawString needs the batch to be between Begin and End.
            batch.DrawString(font, text, pos, color);
        }
    }
}
