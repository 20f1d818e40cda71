/*
 * Holds one floating label. Update adds the elapsed milliseconds to lifetime and moves offset by
 * velocity. DrawIn3D projects worldPos to the viewport with a fixed 45-degree perspective and
 * draws the text at that screen point plus offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ArcLancer;
using SpaceAdventure;

namespace AdventureRpg
{
    /// <summary>
    /// Text such as points won, rising from the 3D position where it was won
    /// </summary>
    public class Counter
    {
        public string text;
        public Vector2 offset;
        public Vector2 velocity;
        public Color color;
        public Vector3 worldPos;
        public int lifetime;
        public int maxLifeTime = 1000;

        public Counter(string text, Vector2 offset, Color color, Vector2 velocity, Vector3 worldPos)
        {
            this.text = text;
            this.offset = offset;
            this.color = color;
            this.velocity = velocity;
            this.worldPos = worldPos;
        }

        public void Update(GameTime gametime)
        {
            lifetime += gametime.ElapsedGameTime.Milliseconds;
            // Velocity is added once per call and is not scaled by time, so the drift depends on
            // the update rate: (0, -1) at 60 updates a second rises 60 pixels a second.
            offset += velocity;
        }

        public void DrawIn3D(SpriteBatch batch, Font font, Camera camera, GraphicsDevice device)
        {
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), Main.aspectRatio, 1.0f, 2000.0f);
            Vector3 screen = device.Viewport.Project(worldPos, projection, camera.viewMatrix, Matrix.Identity);
            font.Draw(batch, font.medium, text, new Vector2(screen.X, screen.Y) + offset, color);
        }
    }
}
