/*
 * Tracks whether a goal is reached. Update either follows a target ship and marks the goal reached
 * once its armor is zero or less, or checks the player's distance against reachRange. Draw renders
 * hullModel at pos, scaled from reachRange, so hullModel must be set before it is called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ArcLancer
{
    /// <summary>
    /// A point the player reaches by flying to it, or a target ship that is reached when it is destroyed
    /// </summary>
    public class Waypoint
    {
        public Vector3 pos;
        public bool isReached;
        public EnemyShip target;
        public int reachRange = 48;
        public Texture2D hullTex; public string hullTexPath = "BlueBlip";
        public Model hullModel; public string hullModelPath = "Blip";

        public Waypoint(Vector3 position)
        {
            pos = position;
        }

        public Waypoint(EnemyShip ship)
        {
            target = ship;
            pos = ship.pos;
        }

        public void Update(Ship player)
        {
            if (target != null)
            {
                // Copying the position on every call keeps the marker on the moving ship.
                pos = target.pos;
                if (target.armor <= 0)
                {
                    // Nothing here clears isReached, so once set it stays true.
                    isReached = true;
                }
            }
            else if (Vector3.Distance(pos, player.pos) <= reachRange)
            {
                // The test is inclusive: a player exactly 48 units away counts as arrived.
                isReached = true;
            }
        }

        public void Draw(Camera camera, Ship player)
        {
            Matrix[] transforms = new Matrix[hullModel.Bones.Count];
            hullModel.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in hullModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;
                    // This is integer division: 48 / 4 gives a scale of 12, and a reachRange of 50
                    // would give 12 as well.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(reachRange / 4) * Matrix.CreateTranslation(pos);
                    effect.View = camera.viewMatrix;
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), Main.aspectRatio, 1.0f, 2000.0f);
                    effect.Texture = hullTex;
                }
                mesh.Draw();
            }
        }
    }
}
