/*
 * Moves a particle by its speed vector once per Update and marks it done when the summed
 * milliseconds reach maxLife. The homing Update first bends the velocity towards a target and then
 * calls the plain one. Draw renders the given model at pos, turned by rotation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ArcLancer
{
    /// <summary>
    /// A moving point drawn with a model: bullets, thrust, explosions and stars
    /// </summary>
    public class Particle
    {
        public Vector3 pos;
        public Vector3 speed;
        public Quaternion rotation;
        public BoundingSphere collision;
        public bool isDone;
        public int life;
        public int maxLife;
        public float topSpeed;
        public float tracking;

        /// <summary>
        /// A particle that lives for maxLife milliseconds
        /// </summary>
        public Particle()
        {
            rotation = Quaternion.Identity;
            maxLife = 4000;
        }

        /// <summary>
        /// A shot that flies for range milliseconds at speed, homing on its target by tracking
        /// </summary>
        public Particle(int range, int speed, float tracking, Quaternion rotation)
        {
            this.rotation = rotation;
            this.tracking = tracking;
            maxLife = range;
            // The speed argument only sets topSpeed and the speed vector stays zero. The homing
            // Update skips steering while speed is zero, so a caller must set the vector before
            // the shot can turn.
            topSpeed = speed;
        }

        public void Update(GameTime gametime)
        {
            pos += speed;
            life += gametime.ElapsedGameTime.Milliseconds;
            if (life >= maxLife)
            {
                isDone = true;
            }
        }

        /// <summary>
        /// Turns the flight towards the target position, then moves
        /// </summary>
        public void Update(GameTime gametime, Vector3 targetPos)
        {
            Vector3 toTarget = targetPos - pos;
            if (toTarget != Vector3.Zero && speed != Vector3.Zero)
            {
                toTarget.Normalize();
                Vector3 heading = Vector3.Normalize(speed);
                // Blends the current heading with the direction to the target. With heading
                // (0,0,1), target direction (1,0,0) and tracking 0.5, the lerp gives (0.5,0,0.5),
                // which normalises to (0.707,0,0.707): a 45-degree turn in one call. A tracking of
                // 1 aims straight at the target, and 0 keeps the heading.
                heading = Vector3.Normalize(Vector3.Lerp(heading, toTarget, MathHelper.Clamp(tracking, 0, 1)));
                // Math.Max raises a slower shot to topSpeed but never slows a faster one.
                speed = heading * Math.Max(topSpeed, speed.Length());
                // Only yaw about Up is set. Atan2(X, Z) gives 0 for a +Z heading, so climbing or
                // diving does not tilt the model.
                rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, (float)Math.Atan2(heading.X, heading.Z));
            }
            Update(gametime);
        }

        public void Draw(Camera camera, Model model, Texture2D tex)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(pos);
                    effect.View = camera.viewMatrix;
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), Main.aspectRatio, 1.0f, 2000.0f);
                    effect.Texture = tex;
                }
                mesh.Draw();
            }
        }
    }
}
