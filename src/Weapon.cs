/*
 * Loads one weapon's stats from a tab-separated row of the weapons database and then owns every
 * bullet and explosion particle that weapon spawns. The Fire overloads spawn one to three bullets
 * from a shooter's position and rotation and restart the reload countdown. Update counts that
 * countdown down, moves bullets (homing on target when allowed), refreshes their collision spheres
 * and drops finished particles. Explode and FinalExplode add explosion particles at a bullet's
 * position, and Draw renders both lists. The constructor only stores asset paths, so bulletModel,
 * bulletTex, explosionModel, explosionTex and targetTex have to be assigned elsewhere before Draw
 * or DrawTarget use them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Globalization;
using TEA;
namespace ArcLancer
{
    /// <summary>
    /// Weapon class. Handles everything a weapon does.
    /// </summary>
    /// 
    public class Weapon
    {
        public string name;
        public Model bulletModel;
        public string bulletModelPath;
        public Texture2D bulletTex;
        public string bulletTexPath;
        public Model explosionModel;
        public string explosionModelPath;
        public Texture2D explosionTex;
        public string explosionTexPath;
        /// <summary>
        /// Live bullets fired by this weapon; Fire appends to it, Update moves and prunes it, Draw
        /// renders it.
        /// </summary>
        public List<Particle> bullets = new List<Particle>();
        public List<Particle> explosions = new List<Particle>();
        public Texture2D targetTex;
        public string targetTexPath;
        /// <summary>
        /// Reload delay in milliseconds: Fire copies it into reloadTimer, which Update lowers by
        /// elapsed milliseconds.
        /// </summary>
        public int reloadRate;
        /// <summary>
        /// Counts down to zero and is clamped there; Fire sets it but does not read it.
        /// </summary>
        public int reloadTimer;
        public int range;
        public int speed;
        public int armorAttack;
        public int shieldAttack;
        public float aspectRatio;
        /// <summary>
        /// Selects the pattern in Explode: 0 adds one particle, 1 adds four, and any other value
        /// adds none.
        /// </summary>
        public int explosionType;
        /// <summary>
        /// Only 1, 2 or 3 produce bullets in Fire; any other value spawns nothing but still
        /// restarts the reload timer.
        /// </summary>
        public int numShots;
        public int ammo;
        public int maxAmmo;
        /// <summary>
        /// Passed to each Particle; Update steers a bullet toward the target only when its tracking
        /// is above zero.
        /// </summary>
        public float tracking;
        /// <summary>
        /// Largest sideways speed given to a bullet: each shot gets a local x speed drawn from
        /// [-accuracy, accuracy).
        /// </summary>
        public float accuracy;
        public string fireSound;
        public Random rand = new Random();
        /// <summary>
        /// While null, or once the target's armor is zero or below, bullets fly straight.
        /// </summary>
        public Ship target = null;
        /// <summary>
        /// Rotation of whichever ship fired last, copied at the end of each Fire.
        /// </summary>
        public Quaternion rotation;
        public Weapon(string filename)
        {
            // Copied once at construction, so later changes to Main.aspectRatio are not seen here.
            aspectRatio = Main.aspectRatio;
            //weapons data is read from a text file which explains a lot
            StreamReader reader = new StreamReader("Data/Database/Weapons.txt");
            // Skips the header row of the file.
            reader.ReadLine();
            // Reads rows until column 0 equals filename; if no row matches, ReadLine returns null
            // at end of file and the Split call throws.
            string[] split = reader.ReadLine().Split('\t');
            while (split[0] != filename)
            {
                // keep the split being read until the weapon name is found
                split = reader.ReadLine().Split('\t');
            }
            // Column layout: 0 name, 1-4 bullet and explosion model and texture paths, 5-12
            // integer stats, 13-14 floats, 15 target texture path, 16 fire sound.
            name = split[0];
            bulletModelPath = split[1];
            bulletTexPath = split[2];
            explosionModelPath = split[3];
            explosionTexPath = split[4];
            // Integers are parsed with the current culture while the two floats below use
            // InvariantCulture, so a decimal point in those columns reads the same on every
            // locale.
            explosionType = int.Parse(split[5]);
            reloadRate = int.Parse(split[6]);
            range = int.Parse(split[7]);
            speed = int.Parse(split[8]);
            armorAttack = int.Parse(split[9]);
            shieldAttack = int.Parse(split[10]);
            numShots = int.Parse(split[11]);
            maxAmmo = int.Parse(split[12]);
            // Every weapon starts fully loaded.
            ammo = maxAmmo;
            tracking = float.Parse(split[13], CultureInfo.InvariantCulture);
            accuracy = float.Parse(split[14], CultureInfo.InvariantCulture);
            targetTexPath = split[15];
            fireSound = split[16];
            reader.Close();
            target = null;
        }
        /// <summary>
        /// This updates all the logic about the weapon. 
        /// Moves bullets and explosions, removes dead ones, and reduces reloadTimer
        /// </summary>
        /// <param name="gametime"></param>
        public void Update(GameTime gametime)
        {
            // Example: a timer of 500 with a 16 ms frame becomes 484.
            reloadTimer -= gametime.ElapsedGameTime.Milliseconds;
            // Keeps the timer from going negative, e.g. 10 - 16 = -6 is reset to 0.
            if (reloadTimer <= 0)
            {
                reloadTimer = 0;
            }
            foreach (Particle bullet in bullets)
            {
                // Homing needs all three: a tracking bullet, a target, and a target with armor
                // left.
                if (bullet.tracking > 0 && target != null && target.armor > 0)
                {
                    bullet.Update(gametime, target.pos);
                }
                else
                {
                    bullet.Update(gametime);
                }
                // Rebuilt after each move so the radius-6 sphere follows the bullet's new
                // position.
                bullet.collision = new BoundingSphere(bullet.pos, 6);
            }
            // Builds a new list of unfinished bullets instead of removing inside the foreach,
            // which would throw for a modified collection.
            bullets = bullets.FindAll(delegate(Particle p1) { return !p1.isDone; });
            foreach (Particle explosion in explosions)
            {
                explosion.Update(gametime);
            }
            // Same pruning for explosions once they report isDone.
            explosions = explosions.FindAll(delegate(Particle p1) { return !p1.isDone; });
        }
        /// <summary>
        /// Draws all the bullets and explosions fired from the weapon
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="player"></param>
        public void Draw(Camera camera, Ship player)
        {
            // Bullets are drawn before explosions, each list with its own model and texture.
            foreach (Particle bullet in bullets)
            {
                bullet.Draw(camera, bulletModel, bulletTex);
            }
            foreach (Particle explode in explosions)
            {
                explode.Draw(camera, explosionModel, explosionTex);
            }
        }
        /// <summary>
        /// Draws the target lock on bracket for selectable bullets
        /// </summary>
        /// <param name="batch"></param>
        public void DrawTarget(SpriteBatch batch)
        {
            // Centres the bracket on the point (400, 300); a 64 by 64 texture gets its top-left
            // corner at (368, 268).
            batch.Draw(targetTex, new Rectangle(400 - (targetTex.Width / 2), 300 - (targetTex.Height / 2), targetTex.Width, targetTex.Height), Color.White);
        }
        /// <summary>
        /// Fires the selected weapon from the player
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="device"></param>
        /// <param name="player"></param>
        public void Fire(Camera camera, GraphicsDevice device, Ship player)
        {
            // The Particle constructor gets the rotation, then pos and speed are overwritten right
            // after each Add, so bullets[bullets.Count - 1] always means the bullet just added.
            if (numShots == 1)
            {
                bullets.Add(new Particle(range, speed, tracking, player.rotation));
                bullets[bullets.Count - 1].pos = player.pos;
                // Local velocity is (random sideways spread, 0, speed) rotated into world space by
                // the shooter; with speed 20 and accuracy 1 a draw of 0.7 gives local (0.4, 0,
                // 20).
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(player.rotation));
            }
            // Two shots start 16 units to either side along the shooter's local x axis, each with
            // its own random spread.
            if (numShots == 2)
            {
                bullets.Add(new Particle(range, speed, tracking, player.rotation));
                bullets[bullets.Count - 1].pos = player.pos + Vector3.Transform(new Vector3(16, 0, 0), Matrix.CreateFromQuaternion(player.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(player.rotation));

                bullets.Add(new Particle(range, speed, tracking, player.rotation));
                bullets[bullets.Count - 1].pos = player.pos + Vector3.Transform(new Vector3(-16, 0, 0), Matrix.CreateFromQuaternion(player.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(player.rotation));
            }
            // Three shots combine the centre shot with both 16-unit side shots.
            if (numShots == 3)
            {
                bullets.Add(new Particle(range, speed, tracking, player.rotation));
                bullets[bullets.Count - 1].pos = player.pos;
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(player.rotation));

                bullets.Add(new Particle(range, speed, tracking, player.rotation));
                bullets[bullets.Count - 1].pos = player.pos + Vector3.Transform(new Vector3(16, 0, 0), Matrix.CreateFromQuaternion(player.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(player.rotation));

                bullets.Add(new Particle(range, speed, tracking, player.rotation));
                bullets[bullets.Count - 1].pos = player.pos + Vector3.Transform(new Vector3(-16, 0, 0), Matrix.CreateFromQuaternion(player.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(player.rotation));
            }
            // Restarts the countdown and records the firing rotation regardless of how many
            // bullets were added.
            reloadTimer = reloadRate;
            rotation = player.rotation;
        }
        /// <summary>
        /// Fires the selected weapon from the enemy
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="device"></param>
        /// <param name="enemy"></param>
        public void Fire(Camera camera, GraphicsDevice device, EnemyShip enemy)
        {
            // Same spawning rules as the player overload, using the enemy's position and rotation,
            // so changes to one pattern need to be made in all three overloads.
            if (numShots == 1)
            {
                bullets.Add(new Particle(range, speed, tracking, enemy.rotation));
                bullets[bullets.Count - 1].pos = enemy.pos;
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(enemy.rotation));
            }
            if (numShots == 2)
            {
                bullets.Add(new Particle(range, speed, tracking, enemy.rotation));
                bullets[bullets.Count - 1].pos = enemy.pos + Vector3.Transform(new Vector3(16, 0, 0), Matrix.CreateFromQuaternion(enemy.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(enemy.rotation));

                bullets.Add(new Particle(range, speed, tracking, enemy.rotation));
                bullets[bullets.Count - 1].pos = enemy.pos + Vector3.Transform(new Vector3(-16, 0, 0), Matrix.CreateFromQuaternion(enemy.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(enemy.rotation));
            }
            if (numShots == 3)
            {
                bullets.Add(new Particle(range, speed, tracking, enemy.rotation));
                bullets[bullets.Count - 1].pos = enemy.pos;
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(enemy.rotation));

                bullets.Add(new Particle(range, speed, tracking, enemy.rotation));
                bullets[bullets.Count - 1].pos = enemy.pos + Vector3.Transform(new Vector3(16, 0, 0), Matrix.CreateFromQuaternion(enemy.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(enemy.rotation));

                bullets.Add(new Particle(range, speed, tracking, enemy.rotation));
                bullets[bullets.Count - 1].pos = enemy.pos + Vector3.Transform(new Vector3(-16, 0, 0), Matrix.CreateFromQuaternion(enemy.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(enemy.rotation));
            }
            reloadTimer = reloadRate;
            rotation = enemy.rotation;
        }
        /// <summary>
        /// Fires the selected weapon from the friend
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="device"></param>
        /// <param name="ally"></param>
        public void Fire(Camera camera, GraphicsDevice device, FriendlyShip ally)
        {
            // Same spawning rules again, using the ally's position and rotation.
            if (numShots == 1)
            {
                bullets.Add(new Particle(range, speed, tracking, ally.rotation));
                bullets[bullets.Count - 1].pos = ally.pos;
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(ally.rotation));
            }
            if (numShots == 2)
            {
                bullets.Add(new Particle(range, speed, tracking, ally.rotation));
                bullets[bullets.Count - 1].pos = ally.pos + Vector3.Transform(new Vector3(16, 0, 0), Matrix.CreateFromQuaternion(ally.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(ally.rotation));

                bullets.Add(new Particle(range, speed, tracking, ally.rotation));
                bullets[bullets.Count - 1].pos = ally.pos + Vector3.Transform(new Vector3(-16, 0, 0), Matrix.CreateFromQuaternion(ally.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(ally.rotation));
            }
            if (numShots == 3)
            {
                bullets.Add(new Particle(range, speed, tracking, ally.rotation));
                bullets[bullets.Count - 1].pos = ally.pos;
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(ally.rotation));

                bullets.Add(new Particle(range, speed, tracking, ally.rotation));
                bullets[bullets.Count - 1].pos = ally.pos + Vector3.Transform(new Vector3(16, 0, 0), Matrix.CreateFromQuaternion(ally.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(ally.rotation));

                bullets.Add(new Particle(range, speed, tracking, ally.rotation));
                bullets[bullets.Count - 1].pos = ally.pos + Vector3.Transform(new Vector3(-16, 0, 0), Matrix.CreateFromQuaternion(ally.rotation));
                bullets[bullets.Count - 1].speed = Vector3.Transform(new Vector3(1 * (float)((rand.NextDouble() * 2 - 1) * (accuracy)), 0, speed), Matrix.CreateFromQuaternion(ally.rotation));
            }
            reloadTimer = reloadRate;
            rotation = ally.rotation;
        }
        /// <summary>
        /// Explodes that weapon from the bullet about to be removed
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="device"></param>
        /// <param name="player"></param>
        /// <param name="bullet"></param>
        public void Explode(Camera camera, GraphicsDevice device, Ship player, Particle bullet)
        {
            // The check runs before adding, so a count of 10 still passes and type 1 can take the
            // list to 14 particles.
            if (explosions.Count <= 10)
            {
                if (explosionType == 0)
                {
                    // Type 0 noise is drawn from [-1, 1) on local x and y and added to a forward
                    // unit vector before rotating by the given ship's rotation.
                    Vector3 noise = new Vector3((float)(rand.NextDouble() * 2) - 1, (float)(rand.NextDouble() * 2) - 1, 0);
                    explosions.Add(new Particle());
                    explosions[explosions.Count - 1].pos = bullet.pos;
                    explosions[explosions.Count - 1].speed = Vector3.Transform(new Vector3(0, 0, 1) + noise, Matrix.CreateFromQuaternion(player.rotation));
                    // Explosion particles here live 500, presumably milliseconds like the reload
                    // timer.
                    explosions[explosions.Count - 1].maxLife = 500;
                }
                if (explosionType == 1)
                {
                    // Type 1 uses one smaller noise draw, in [-0.5, 0.5), shared by all four
                    // particles so the whole cross shifts together.
                    Vector3 noise = new Vector3((float)(rand.NextDouble() - 0.5f), (float)(rand.NextDouble() - 0.5f), 0);
                    explosions.Add(new Particle());
                    explosions[explosions.Count - 1].pos = bullet.pos;
                    // The four particles head forward plus up, down, right and left, e.g. local
                    // (0, 1, 1) plus noise.
                    explosions[explosions.Count - 1].speed = Vector3.Transform(new Vector3(0, 1, 1) + noise, Matrix.CreateFromQuaternion(player.rotation));
                    explosions[explosions.Count - 1].maxLife = 500;

                    explosions.Add(new Particle());
                    explosions[explosions.Count - 1].pos = bullet.pos;
                    explosions[explosions.Count - 1].speed = Vector3.Transform(new Vector3(0, -1, 1) + noise, Matrix.CreateFromQuaternion(player.rotation));
                    explosions[explosions.Count - 1].maxLife = 500;

                    explosions.Add(new Particle());
                    explosions[explosions.Count - 1].pos = bullet.pos;
                    explosions[explosions.Count - 1].speed = Vector3.Transform(new Vector3(1, 0, 1) + noise, Matrix.CreateFromQuaternion(player.rotation));
                    explosions[explosions.Count - 1].maxLife = 500;

                    explosions.Add(new Particle());
                    explosions[explosions.Count - 1].pos = bullet.pos;
                    explosions[explosions.Count - 1].speed = Vector3.Transform(new Vector3(-1, 0, 1) + noise, Matrix.CreateFromQuaternion(player.rotation));
                    explosions[explosions.Count - 1].maxLife = 500;
                }
            }
        }
        /// <summary>
        /// Explodes the ship's explosions after death
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="device"></param>
        /// <param name="player"></param>
        /// <param name="bullet"></param>
        /// <param name="rand"></param>
        public void FinalExplode(Camera camera, GraphicsDevice device, Ship player, Particle bullet, Random rand)
        {
            // Adds seven particles with no cap on the list size, using the caller's Random rather
            // than the weapon's own.
            for (int i = 0; i < 7; i++)
            {
                explosions.Add(new Particle());
                explosions[explosions.Count - 1].pos = bullet.pos;
                // Velocity is not rotated: x and z come from [-2, 2) and y from [0, 1), so the
                // debris spreads sideways and drifts upward.
                explosions[explosions.Count - 1].speed = new Vector3((float)(rand.NextDouble() * 4) - 2, (float)rand.NextDouble(), (float)(rand.NextDouble() * 4) - 2);
                // Lifetimes range from 500 to 999 because Next(500) returns 0 to 499.
                explosions[explosions.Count - 1].maxLife = 500 + rand.Next(500);
            }
        }
    }
}
