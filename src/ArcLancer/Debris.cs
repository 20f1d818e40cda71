/*
 * Models a tumbling, drifting piece of debris as a kind of Ship. The constructors give it a random
 * spin and either a random or a given scale. Update advances the spin and the damped drift, then
 * moves the collision sphere to follow. Draw renders the hull at the position, rotation and scale
 * that Update last left.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ArcLancer
{
    public class Debris : Ship
    {
        public float pitchSpeed;
        public float rollSpeed;
        public Vector3 speed;
        public float scale;

        public Debris()
        {
        }

        public Debris(
            int hp,
            string model,
            string tex,
            Vector3 position,
            Random rand,
            int size
        )
        {
            this.aspectRatio = Main.aspectRatio;
            this.pos = position;
            this.hullModelPath = model;
            this.hullTexPath = tex;
            // NextDouble is in [0, 1), so dividing by 20 and subtracting 0.025 gives a spin in
            // [-0.025, 0.025) radians per Update, in either direction.
            this.pitchSpeed = (float)(rand.NextDouble() / 20) - 0.025f;
            this.rollSpeed = (float)(rand.NextDouble() / 20) - 0.025f;
            // Scale falls in [1, 3), and armor grows with it; for example hp 100 at scale 2.5
            // gives maxArmor 250, with any fraction truncated.
            this.scale = (float)(rand.NextDouble() * 2) + 1f;
            this.maxArmor = (int)(hp * scale);
            this.armor = maxArmor;
            this.collisionSize = size;
            // The collision radius is the base size times the scale, so bigger pieces are easier
            // to hit.
            this.collision = new BoundingSphere(pos, collisionSize * scale);
            this.rotation = Quaternion.Identity;
            this.speed = Vector3.Zero;
        }

        public Debris(
            int hp,
            string model,
            string tex,
            Vector3 position,
            Random rand,
            int size,
            float newScale
        )
        {
            this.aspectRatio = Main.aspectRatio;
            this.pos = position;
            this.hullModelPath = model;
            this.hullTexPath = tex;
            this.pitchSpeed = (float)(rand.NextDouble() / 20) - 0.025f;
            this.rollSpeed = (float)(rand.NextDouble() / 20) - 0.025f;
            this.scale = newScale;
            // Unlike the random-scale constructor, hp here is used as given and not multiplied by
            // the scale.
            this.maxArmor = hp;
            this.armor = maxArmor;
            this.collisionSize = size;
            this.collision = new BoundingSphere(pos, collisionSize * scale);
            this.rotation = Quaternion.Identity;
            this.speed = Vector3.Zero;
        }

        public void Update()
        {
            roll = rollSpeed;
            pitch = pitchSpeed;

            // Roll turns about -Z and pitch about X, and the result is multiplied into the
            // accumulated rotation on every call.
            Quaternion addRotation =
                Quaternion.CreateFromAxisAngle(new Vector3(0f, 0f, -1f), roll)
                * Quaternion.CreateFromAxisAngle(new Vector3(1f, 0f, 0f), pitch);
            rotation *= addRotation;

            // Drift decays by 1% per call, and any component within 0.1 of zero snaps to 0. For
            // example, 0.101 becomes 0.09999 and then stops.
            speed *= new Vector3(0.99f, 0.99f, 0.99f);
            if (speed.X <= 0.1f && speed.X >= -0.1f)
            {
                speed.X = 0;
            }
            if (speed.Y <= 0.1f && speed.Y >= -0.1f)
            {
                speed.Y = 0;
            }
            if (speed.Z <= 0.1f && speed.Z >= -0.1f)
            {
                speed.Z = 0;
            }
            oldPos = pos;
            pos += speed;
            // currentSpeed is the distance moved during this call.
            currentSpeed = Vector3.Distance(oldPos, pos);
            collision = new BoundingSphere(pos, collisionSize * scale);
        }

        public void Draw(Camera camera, Ship player)
        {
            // hullModel and hullTex are never assigned in this class, so they must be loaded
            // before Draw runs.
            Matrix[] transforms = new Matrix[hullModel.Bones.Count];
            hullModel.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in hullModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Every effect on the model must be a BasicEffect, or this cast throws.
                    BasicEffect be = (BasicEffect)effect;
                    be.TextureEnabled = true;
                    // Each vertex is rotated, then scaled, then moved to pos.
                    be.World =
                        transforms[mesh.ParentBone.Index]
                        * Matrix.CreateFromQuaternion(rotation)
                        * Matrix.CreateScale(scale)
                        * Matrix.CreateTranslation(pos);
                    be.View = camera.viewMatrix;
                    be.Projection = Matrix.CreatePerspectiveFieldOfView(
                        MathHelper.ToRadians(45.0f),
                        aspectRatio,
                        1.0f,
                        2000.0f
                    );
                    be.Texture = hullTex;
                }
                mesh.Draw();
            }
        }
    }
}
