/*
 * Runs a computer-controlled hostile ship. The constructor fills its stats from the matching row
 * of a tab-separated ship table. Update, called once per frame, ticks three millisecond timers and
 * may reroll a tactic. It then settles the state (Waiting, Attacking, Evading or Fleeing) from
 * armor and the player's distance, steers toward targetRotation, and thrusts or brakes while
 * emitting thrust particles. Last, it moves the ship and rebuilds its collision sphere. Draw
 * renders the hull, the live particles, the shield while a hit is recent, and the weapons, using
 * the pos, rotation and scale that Update left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using TEA;

namespace ArcLancer
{
    public class EnemyShip : Ship
    {
        /// <summary>
        /// Starts as Waiting, the enum's default value, so a new ship idles until the player comes
        /// inside radar range.
        /// </summary>
        public CurrentState currentState;

        /// <summary>
        /// Milliseconds until the next random tactic roll. Update clamps it at zero, treats zero as
        /// "roll now", and then resets it to 2000.
        /// </summary>
        public int tacticTimer;

        /// <summary>
        /// Bosses skip the flee and out-of-range checks in Update, and are drawn and collided at
        /// 1.5 times size.
        /// </summary>
        public bool isBoss;

        public enum CurrentState
        {
            Waiting,
            Attacking,
            Evading,
            Fleeing
        }
        /// <summary>
        /// Chosen from 0 to 3 on entering Evading. Values 0 and 3 steer with Vector3.Right; values
        /// 1 and 2 steer with Vector3.Left.
        /// </summary>
        public int evadeType;

        public Matrix world;
        public Quaternion targetRotation;
        /// <summary>
        /// Scales both the drawn hull and shield and the 16-unit collision radius.
        /// </summary>
        public float scale = 1.0f;
        public EnemyShip()
        {
        }
        /// <summary>
        /// Skips the header line, then reads rows until the first tab-separated field equals
        /// filename. If the name is not in the table, reading reaches the end of the file, where
        /// ReadLine returns null and the Split call throws.
        /// </summary>
        public EnemyShip(string filename)
            : base()
        {
            aspectRatio = Main.aspectRatio;
            StreamReader sr = new StreamReader("Data/Database/Ships.txt");
            sr.ReadLine();
            // Columns 0 to 21 are read by fixed index: names and asset paths, a '#'-separated
            // weapon list, three handling floats parsed with the invariant culture, integer stats,
            // and '#'-separated descriptions.
            string[] shipParts = sr.ReadLine().Split('\t');
            while (shipParts[0] != filename)
            {
                shipParts = sr.ReadLine().Split('\t');
            }
            name = shipParts[0];
            hullTexPath = shipParts[1];
            hullModelPath = shipParts[2];
            shieldTexPath = shipParts[3];
            shieldModelPath = shipParts[4];
            thrustTexPath = shipParts[5];
            thrustModelPath = shipParts[6];
            gridModelPath = shipParts[7];
            gridTexPath = shipParts[8];
            barTexPath = shipParts[9];
            string[] weaponParts = shipParts[10].Split('#');
            foreach (string s in weaponParts)
            {
                weapons.Add(new Weapon(s));
            }
            turnSpeed = float.Parse(shipParts[11], CultureInfo.InvariantCulture);
            maxSpeed = float.Parse(shipParts[12], CultureInfo.InvariantCulture);
            accel = float.Parse(shipParts[13], CultureInfo.InvariantCulture);
            radarRange = int.Parse(shipParts[14]);
            maxArmor = int.Parse(shipParts[15]);
            // Armor and shields start full at their maximums.
            armor = maxArmor;
            maxShields = int.Parse(shipParts[16]);
            shields = maxShields;
            shieldRegenRate = int.Parse(shipParts[17]);
            shieldRegenDownTime = int.Parse(shipParts[18]);
            price = int.Parse(shipParts[19]);
            pointValue = int.Parse(shipParts[20]);
            descriptions = shipParts[21].Split('#');
            sr.Close();
            rotation = Quaternion.Identity;
            thrusts = new List<Particle>();
        }
        /// <summary>
        /// Order matters here. Timers tick first, so a tacticTimer that has run out triggers a roll
        /// this frame. The state is settled before steering, and the position moves only after
        /// speed is final.
        /// </summary>
        public void Update(GameTime gametime, Camera camera, Ship player, List<FriendlyShip> otherShips, Random rand, Vector3 size, GraphicsDevice device, Sound sound)
        {
            // ElapsedGameTime.Milliseconds is the millisecond part of the frame time. Each timer
            // is clamped so that zero means expired and the value never goes negative.
            tacticTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (tacticTimer <= 0)
            {
                tacticTimer = 0;
            }
            shieldTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (shieldTimer <= 0)
            {
                shieldTimer = 0;
            }
            thrustTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (thrustTimer <= 0)
            {
                thrustTimer = 0;
            }

            Vector3 distance = pos - player.pos;
            if (tacticTimer == 0)
            {
                tacticTimer = 2000;
                // A roll of 0 attacks, 1 evades, and 2 or 3 keeps the current state, so each roll
                // changes state half the time. A new weapon index is picked on every roll either
                // way.
                int decision = rand.Next(4);
                if (decision == 0)
                {
                    currentState = CurrentState.Attacking;
                    ChooseTarget(player, otherShips);
                    if (pilot != null)
                    {
                        pilot.Talk(pilot.lockOnSounds, rand, sound);
                    }
                }
                if (decision == 1)
                {
                    currentState = CurrentState.Evading;
                    evadeType = rand.Next(4);
                    ChooseTarget(player, otherShips);
                }
                selectedWeapon = rand.Next(weapons.Count);
            }
            // Low armor sets Fleeing, but being out of range, checked next, overrides it with
            // Waiting. The threshold uses integer division: maxArmor 100 gives 25, so armor 24
            // flees.
            if (currentState != CurrentState.Waiting && !isBoss)
            {
                if (armor < maxArmor / 4)
                {
                    currentState = CurrentState.Fleeing;
                }
                // Range is a per-axis box test, not a sphere. With radarRange 250, a ship 300 away
                // on X alone drops to Waiting.
                if (Math.Abs(distance.X) > radarRange
                	    || Math.Abs(distance.Y) > radarRange
                        || Math.Abs(distance.Z) > radarRange)
                {
                    currentState = CurrentState.Waiting;
                }
            }
            if (currentState == CurrentState.Waiting)
            {
                // Strict < here and strict > above mean that a distance exactly equal to
                // radarRange on an axis neither re-engages a waiting ship nor releases an active
                // one.
                if (Math.Abs(distance.X) < radarRange
                    && Math.Abs(distance.Y) < radarRange
                    && Math.Abs(distance.Z) < radarRange)
                {
                    int decision = rand.Next(2);
                    if (decision == 0)
                    {
                        currentState = CurrentState.Attacking;
                        ChooseTarget(player, otherShips);
                        if (pilot != null)
                      	{
                       		pilot.Talk(pilot.lockOnSounds, rand, sound);   
                      	} 
                    }
                    if (decision == 1)
                    {
                        currentState = CurrentState.Evading;
                        evadeType = rand.Next(4);
                        ChooseTarget(player, otherShips);
                    }
                }
                // Halves speed on every waiting frame, so drift decays geometrically: 8 becomes 4,
                // 2, 1. This also runs on the frame a new state has just been chosen.
                speed *= new Vector3(0.5f, 0.5f, 0.5f);
            }
            if (currentState == CurrentState.Attacking)
            {
                // Vector3.Backward is local +Z, the same axis the thrust below pushes along.
                targetRotation = PointToTarget(pos, currentTarget.pos, Vector3.Backward);
                // Fires only once the selected weapon's reloadTimer has reached zero, and plays
                // its sound with each shot.
                if (weapons[selectedWeapon].reloadTimer == 0)
                {
                    weapons[selectedWeapon].Fire(camera, device, this);
                    sound.PlaySfx(weapons[selectedWeapon].fireSound);
                }
            }
            if (currentState == CurrentState.Evading)
            {
                if (evadeType == 0)
                {
                    targetRotation = PointToTarget(pos, currentTarget.pos, Vector3.Right);
                }
                if (evadeType == 1)
                {
                    targetRotation = PointToTarget(pos, currentTarget.pos, Vector3.Left);
                }
                if (evadeType == 2)
                {
                    targetRotation = PointToTarget(pos, currentTarget.pos, Vector3.Left);
                }
                if (evadeType == 3)
                {
                    targetRotation = PointToTarget(pos, currentTarget.pos, Vector3.Right);
                }
            }
            if (currentState == CurrentState.Fleeing)
            {
                // Passes Vector3.Forward, the local axis opposite to the one used for Attacking.
                targetRotation = PointToTarget(pos, currentTarget.pos, Vector3.Forward);
            }
            if (currentState == CurrentState.Attacking || currentState == CurrentState.Evading || currentState == CurrentState.Fleeing)
            {
                // turnSpeed is the fraction of the remaining rotation closed each frame; 0.1
                // covers 10% of the gap per frame.
                rotation = Quaternion.Lerp(rotation, targetRotation, turnSpeed);
                if (currentState == CurrentState.Attacking)
                {
                    // Within 120 units an attacker brakes instead of thrusting, lerping speed
                    // toward zero by accel each frame, and emits no particles.
                    if (Vector3.Distance(pos, currentTarget.pos) < 120)
                    {
                        speed = Vector3.Lerp(speed, Vector3.Zero, accel);
                    }
                    else
                    {
                        speed += Vector3.Transform(new Vector3(0.0f, 0.0f, 1.0f) * accel,
                                    Matrix.CreateFromQuaternion(rotation));
                        if (thrustTimer == 0)
                        {
                            // Particles are throttled to one per 30 ms by thrustTimer. Each starts
                            // at the ship with up to one unit of vertical jitter and drifts along
                            // local -Z with lateral jitter in [-1, 1). That is wider than the
                            // [-0.5, 0.5) range used in the other states.
                            thrusts.Add(new Particle(200, 2
                                , 0.0f, rotation));
                            thrusts[thrusts.Count - 1].pos = pos;
                            thrusts[thrusts.Count - 1].pos.Y += (float)rand.NextDouble();
                            thrusts[thrusts.Count - 1].speed = Vector3.Transform(new Vector3((float)rand.NextDouble() * 2.0f - 1.0f, 0.0f, -2.0f), Matrix.CreateFromQuaternion(rotation));
                            thrustTimer = 30;
                        }
                    }
                }
                else
                {
                    speed += Vector3.Transform(new Vector3(0.0f, 0.0f, 1.0f) * accel,
                                Matrix.CreateFromQuaternion(rotation));
                    if (thrustTimer == 0)
                    {
                        thrusts.Add(new Particle(200, 2
                            , 0.0f, rotation));
                        thrusts[thrusts.Count - 1].pos = pos;
                        thrusts[thrusts.Count - 1].pos.Y += (float)rand.NextDouble();
                        thrusts[thrusts.Count - 1].speed = Vector3.Transform(new Vector3((float)rand.NextDouble() * 1.0f - 0.5f, 0.0f, -2.0f), Matrix.CreateFromQuaternion(rotation));
                        thrustTimer = 30;
                    }
                }
                AdjustSpeed(1);
            }
            // CapPos works on the position before this frame's move; currentSpeed then records the
            // distance actually moved.
            CapPos(size);
            oldPos = pos;
            pos += speed;
            currentSpeed = Vector3.Distance(oldPos, pos);
            if (isBoss)
            {
                scale = 1.5f;
            }
            // The radius is 16 times scale, so 24 for a boss.
            collision = new BoundingSphere(pos, 16.0f * scale);
            foreach (Weapon weapon in weapons)
            {
                weapon.Update(gametime);
                // Each weapon is handed the current target every frame, so it follows any
                // retarget.
                weapon.target = currentTarget;
            }

            foreach (Particle p in thrusts)
            {
                p.Update(gametime);
            }
            // Iterates backwards so that removing a finished particle does not skip the one after
            // it.
            for (int i = thrusts.Count - 1; i >= 0; i--)
            {
                if (thrusts[i].isDone)
                {
                    thrusts.Remove(thrusts[i]);
                }
            }
            // isCollided stays set until shieldTimer runs out, and Draw shows the shield only
            // while it is set.
            if (shieldTimer == 0)
            {
                isCollided = false;
            }
        }
        /// <summary>
        /// Each effect gets the same 45-degree perspective projection, from aspectRatio with near
        /// plane 1 and far plane 2000, rebuilt per mesh effect.
        /// </summary>
        public void Draw(Camera camera, Ship player)
        {
            Matrix[] transforms = new Matrix[hullModel.Bones.Count];

            hullModel.CopyAbsoluteBoneTransformsTo(transforms);

            //Draw
            foreach (ModelMesh mesh in hullModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;
                    // Applies the bone transform, then rotation, scale and translation, so the
                    // hull turns and scales about its own origin before being placed at pos.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateFromQuaternion(rotation) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(pos);
                    effect.View = camera.viewMatrix;
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                        MathHelper.ToRadians(45.0f), aspectRatio,
                        1.0f, 2000.0f);
                    effect.Texture = hullTex;
                }
                mesh.Draw();
            }
            foreach (Particle p in thrusts)
            {
                transforms = new Matrix[thrustModel.Bones.Count];

                thrustModel.CopyAbsoluteBoneTransformsTo(transforms);

                //Draw
                foreach (ModelMesh mesh in thrustModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.TextureEnabled = true;
                        // Particles are placed by translation alone, without the ship's rotation
                        // or scale.
                        effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(p.pos);
                        effect.View = camera.viewMatrix;
                        effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                            MathHelper.ToRadians(45.0f), aspectRatio,
                            1.0f, 2000.0f);
                        effect.Texture = thrustTex;
                    }
                    mesh.Draw();
                }
            }
            if (isCollided && shields > 0)
            {
                transforms = new Matrix[shieldModel.Bones.Count];

                shieldModel.CopyAbsoluteBoneTransformsTo(transforms);

                //Draw Shield
                foreach (ModelMesh mesh in shieldModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.TextureEnabled = true;
                        // The shield turns only about Y, by rot.Y, rather than with the hull's
                        // rotation quaternion.
                        effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(rot.Y) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(pos);
                        effect.View = camera.viewMatrix;
                        effect.Projection = Matrix.CreatePerspectiveFieldOfView(
                            MathHelper.ToRadians(45.0f), aspectRatio,
                            1.0f, 2000.0f);
                        effect.Texture = shieldTex;
                    }
                    mesh.Draw();
                }
            }
            foreach (Weapon weapon in weapons)
            {
                weapon.Draw(camera, player);
            }
        }
    }
}
