/*
 * Models one ship. Its stats come from one tab-separated row of a ship table. Each frame, Update
 * reads keyboard and gamepad input, steers and moves the ship, fires or switches weapons, and
 * resolves bullet, body and debris collisions among the player, enemies, allies and debris on the
 * map. Damage goes to shields first and then to armor, and kills add points, floating counters,
 * sounds and achievement progress. Update sets isCollided and shieldTimer, which Draw later reads
 * to flash the shield, and it calls UpdateHealth so shields regenerate once per frame. DrawGrid
 * and DrawHud turn the same state into a top-down radar and status bars.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Globalization;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using AdventureRpg;
using StarCrossII;
using TEA;
using SpaceAdventure;
namespace ArcLancer
{
    /// <summary>
    /// Holds everything one ship needs at run time. EnemyShip and FriendlyShip values are passed
    /// wherever a Ship is expected, so they share these fields.
    /// </summary>
    public class Ship
    {
        public string name;
        public Pilot pilot;
        public List<Weapon> weapons = new List<Weapon>();
        /// <summary>
        /// pos is the current world position. oldPos is the position before the latest move in
        /// Update, so together they give the distance covered in one frame.
        /// </summary>
        public Vector3 pos, oldPos;
        /// <summary>
        /// Length of the last frame's step, reused as the impact strength when bodies are pushed
        /// apart.
        /// </summary>
        public float currentSpeed;
        public Vector3 rot;
        public Quaternion rotation;
        public float pitch, roll, yaw;
        /// <summary>
        /// Rebuilt every Update as a sphere of radius 16 around pos, then tested against bullets,
        /// ships and debris.
        /// </summary>
        public BoundingSphere collision;
        public int collisionSize;
        public float aspectRatio;
        public Vector3 forward;
        public int price, pointValue;
        public string[] descriptions;
        public int level;
        public float percentChange;
        public float accel, turnSpeed;
        public Vector3 speed, oldSpeed;
        public float maxSpeed;
        public int armor, maxArmor;
        /// <summary>
        /// shieldRegenRate and shieldRegenDownTime are millisecond thresholds read by UpdateHealth,
        /// and shieldRegenTimer is the running millisecond count compared against them.
        /// </summary>
        public int shields, maxShields, shieldRegenRate, shieldRegenTimer, shieldRegenDownTime;
        public int radarRange;
        public bool isThrusting;
        /// <summary>
        /// Milliseconds until the next exhaust puff may spawn; Update sets it to 30 after each
        /// spawn.
        /// </summary>
        public int thrustTimer;
        /// <summary>
        /// isCollided is set on a hit and cleared once shieldTimer reaches 0. Draw shows the shield
        /// model only while it is set and shields remain.
        /// </summary>
        public bool isCollided, shieldCollided;
        /// <summary>
        /// Milliseconds left in the hit flash. It is set to 300 on each hit and counted down in
        /// Update.
        /// </summary>
        public int shieldTimer;
        public Texture2D hudTex; public string hudTexPath;
        public Texture2D hullTex; public string hullTexPath;
        public Model hullModel; public string hullModelPath;
        public Texture2D shieldTex; public string shieldTexPath;
        public Model shieldModel; public string shieldModelPath;
        public Texture2D thrustTex; public string thrustTexPath;
        public Model thrustModel; public string thrustModelPath;
        public Model gridModel; public string gridModelPath;
        public Texture2D gridTex; public string gridTexPath;
        public Texture2D barTex; public string barTexPath;
        /// <summary>
        /// Index into weapons of the weapon that fires and whose ammo the HUD shows. Update wraps
        /// it so it stays within 0 to weapons.Count - 1.
        /// </summary>
        public int selectedWeapon;
        /// <summary>
        /// Short-lived exhaust puffs spawned while thrusting and dropped once they report isDone.
        /// </summary>
        public List<Particle> thrusts;
        /// <summary>
        /// Counted down by elapsed milliseconds each Update and held at 0.
        /// </summary>
        public int viewChangeTimer;
        public View view = View.ThirdPerson;
        /// <summary>
        /// Selects the rule ChooseTarget applies; it defaults to Nearest, the first enum value.
        /// </summary>
        public TargetingBehavior targetBehavior;
        /// <summary>
        /// Set by ChooseTarget and left unchanged when no candidate qualifies.
        /// </summary>
        public Ship currentTarget;
        public enum TargetingBehavior { Nearest, Strongest, Weakest };
        public enum View { Cockpit, ThirdPerson };
        /// <summary>
        /// Leaves every field at its default. The weapons list is still created by its initializer,
        /// but no stats or assets are loaded.
        /// </summary>
        public Ship() { }
        /// <summary>
        /// Defines a new ship
        /// </summary>
        public Ship(string filename)
        {
            // The aspect ratio is copied from Main once, here, and every projection in Draw uses
            // it.
            aspectRatio = Main.aspectRatio;
            // Skips the first line as a header, then reads rows until the first tab-separated
            // column exactly equals filename. Columns 1 to 9 are asset paths, 10 holds the weapon
            // definitions, 11 to 20 hold the numbers and 21 the descriptions. If no row matches,
            // ReadLine returns null at end of file and the following Split throws.
            StreamReader reader = new StreamReader("Data/Database/Ships.txt");
            reader.ReadLine();
            string[] chunks = reader.ReadLine().Split('\t');
            while (chunks[0] != filename)
            {
                chunks = reader.ReadLine().Split('\t');
            }
            name = chunks[0];
            hullTexPath = chunks[1]; hullModelPath = chunks[2];
            shieldTexPath = chunks[3]; shieldModelPath = chunks[4];
            thrustTexPath = chunks[5]; thrustModelPath = chunks[6];
            gridModelPath = chunks[7]; gridTexPath = chunks[8];
            barTexPath = chunks[9];
            // Weapon definitions share one column, separated by '#'. Each piece builds one Weapon
            // in file order, so the first definition is index 0 and is the weapon selected at
            // start.
            string[] weaponChunks = chunks[10].Split('#');
            foreach (string weaponDef in weaponChunks)
            {
                weapons.Add(new Weapon(weaponDef));
            }
            // Floats are parsed with the invariant culture, so a '.' decimal separator reads the
            // same under any system locale; the integer columns use the current culture.
            turnSpeed = float.Parse(chunks[11], CultureInfo.InvariantCulture);
            maxSpeed = float.Parse(chunks[12], CultureInfo.InvariantCulture);
            accel = float.Parse(chunks[13], CultureInfo.InvariantCulture);
            radarRange = int.Parse(chunks[14]);
            // Armor and shields start full at their maximums.
            maxArmor = int.Parse(chunks[15]); armor = maxArmor;
            maxShields = int.Parse(chunks[16]); shields = maxShields;
            shieldRegenRate = int.Parse(chunks[17]);
            shieldRegenDownTime = int.Parse(chunks[18]);
            price = int.Parse(chunks[19]);
            pointValue = int.Parse(chunks[20]);
            // Descriptions are also split on '#', one string per segment.
            descriptions = chunks[21].Split('#');
            reader.Close();
            // The ship starts at identity rotation, level 1, percentChange .06 and with no exhaust
            // puffs.
            rotation = Quaternion.Identity;
            thrusts = new List<Particle>();
            percentChange = .06f;
            level = 1;
        }

        /// <summary>
        /// Re-reads the same row of Ships.txt to refill armor, shields and ammo and reload handling
        /// and regeneration stats. It keeps the existing Weapon objects, asset paths, price, point
        /// value and descriptions. Ammo is copied by position, with the nth definition refilling
        /// weapons[n], so the weapons list must already hold at least as many weapons as the row
        /// defines.
        /// </summary>
        public void RestoreStats(string filename)
        {
            
            // Uses the same header skip and row search as the constructor, and fails the same way
            // when no row matches.
            StreamReader reader = new StreamReader("Data/Database/Ships.txt");
            reader.ReadLine();
            string[] chunks = reader.ReadLine().Split('\t');
            while (chunks[0] != filename)
            {
                chunks = reader.ReadLine().Split('\t');
            }

            name = chunks[0];
            string[] weaponChunks = chunks[10].Split('#');
            int i = 0;
            Weapon tempWeapon;
            // A temporary Weapon is built from each definition only to read its maxAmmo. The
            // existing weapon at the same index then gets that maximum and a full magazine, and
            // keeps all its other state.
            foreach (string weaponDef in weaponChunks) 
            {
                tempWeapon = new Weapon(weaponDef);
                weapons[i].maxAmmo = tempWeapon.maxAmmo;
                weapons[i].ammo = weapons[i].maxAmmo;
                i++;
            }
            turnSpeed = float.Parse(chunks[11], CultureInfo.InvariantCulture);
            maxSpeed = float.Parse(chunks[12], CultureInfo.InvariantCulture);
            accel = float.Parse(chunks[13], CultureInfo.InvariantCulture);
            radarRange = int.Parse(chunks[14]);
            maxArmor = int.Parse(chunks[15]); armor = maxArmor;
            maxShields = int.Parse(chunks[16]); shields = maxShields;
            shieldRegenRate = int.Parse(chunks[17]);
            shieldRegenDownTime = int.Parse(chunks[18]);
            reader.Close();
            // Resets orientation and discards any leftover exhaust puffs.
            rotation = Quaternion.Identity;
            thrusts = new List<Particle>();
        }
        
        /// <summary>
        /// Advances the ship by one frame. Timers tick and shields regenerate first; then input
        /// turns, thrusts, fires or switches weapons. CapPos checks the position before this
        /// frame's move is applied. After the move, weapons and exhaust update, finished puffs are
        /// removed, and collisions are resolved against each enemy, then allies, then debris.
        /// Destroyed debris of scale 1 or more splits last. Points from kills are added to the
        /// caller's points through the ref parameter.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Camera camera, float friction, GraphicsDevice device, Map map, Sound sound, List<Counter> counters, ref int points, AchievementHandler achievementHandler, List<Achievement> achievements)
        {
            KeyboardState key = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);
            // Keeps last frame's velocity before input changes it.
            oldSpeed = speed;
            // The three countdown timers lose the frame's elapsed milliseconds and stop at 0. A
            // timer at 0 means its action is ready.
            viewChangeTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (viewChangeTimer <= 0) viewChangeTimer = 0;
            shieldTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (shieldTimer <= 0) shieldTimer = 0;
            thrustTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (thrustTimer <= 0) thrustTimer = 0;
            UpdateHealth(gametime);
            // yaw is reset every frame, so it is this frame's turn step and not a running angle.
            // Holding Left and Right together cancels to 0.
            yaw = 0;
            if (key.IsKeyDown(Keys.Right) || pad.ThumbSticks.Left.X > .5f) yaw += turnSpeed;
            if (key.IsKeyDown(Keys.Left) || pad.ThumbSticks.Left.X < -.5f) yaw -= turnSpeed;
            // The turn rotates about the negative Y axis and is appended to the current
            // orientation. It is applied once per frame without scaling by elapsed time, so the
            // turn rate follows the frame rate.
            Quaternion inc = Quaternion.CreateFromAxisAngle(new Vector3(0, -1, 0), yaw);
            rotation *= inc;
            if (key.IsKeyDown(Keys.Up) || pad.IsButtonDown(Buttons.LeftTrigger))
            {
                // Acceleration is added along the ship's local +Z axis rotated into world space,
                // so thrust pushes where the ship points and existing velocity is kept.
                // AdjustSpeed then damps velocity if last frame's step exceeded maxSpeed.
                speed += Vector3.Transform(new Vector3(0, 0, 1) * accel, Matrix.CreateFromQuaternion(rotation));
                AdjustSpeed(1);
                // Exhaust puffs spawn at most once per 30 ms while thrusting. Each starts at the
                // ship's position raised by a random 0 to 1 on Y. It drifts backward in the ship's
                // frame at 2 units per frame, with a sideways spread between -0.5 and 0.5.
                if (thrustTimer == 0)
                {
                    thrusts.Add(new Particle(200, 2, 0, rotation));
                    thrusts[thrusts.Count - 1].pos = pos;
                    thrusts[thrusts.Count - 1].pos.Y += (float)map.rand.NextDouble();
                    thrusts[thrusts.Count - 1].speed = Vector3.Transform(new Vector3((float)map.rand.NextDouble() * 1 - .5f, 0, -2), Matrix.CreateFromQuaternion(rotation));
                    thrustTimer = 30;
                }
            }
            // Firing needs ammo for a full volley of numShots and the weapon's reloadTimer at 0,
            // and the volley's ammo is deducted after Fire. Example: ammo 5 with numShots 3 fires
            // and leaves 2, and the weapon then stays unable to fire until ammo is refilled.
            if (key.IsKeyDown(Keys.Space) || pad.Buttons.Y == ButtonState.Pressed || pad.IsButtonDown(Buttons.RightTrigger))
            {
                if (weapons[selectedWeapon].ammo >= weapons[selectedWeapon].numShots && weapons[selectedWeapon].reloadTimer == 0)
                {
                    weapons[selectedWeapon].Fire(camera, device, this);
                    sound.PlaySfx(weapons[selectedWeapon].fireSound);
                    weapons[selectedWeapon].ammo -= weapons [selectedWeapon].numShots;
                    
                }
            }
            // Switching is gated by the current weapon's reloadTimer, and the newly selected
            // weapon gets reloadTimer 300. Holding the button therefore steps one weapon per timer
            // period instead of every frame, and the new weapon cannot fire until its timer is
            // back at 0. From the last weapon the index wraps to 0.
            if (key.IsKeyDown(Keys.RightAlt) || pad.Buttons.RightShoulder == ButtonState.Pressed)
            {
                if (weapons[selectedWeapon].reloadTimer == 0)
                {
                    selectedWeapon++;
                    if (selectedWeapon > weapons.Count - 1) selectedWeapon = 0;
                    weapons[selectedWeapon].reloadTimer = 300;
                    sound.PlaySfx("equip");
                }
            }
            if (key.IsKeyDown(Keys.LeftAlt) || pad.Buttons.LeftShoulder == ButtonState.Pressed)
            {
                if (weapons[selectedWeapon].reloadTimer == 0)
                {
                    selectedWeapon--;
                    // Stepping back from index 0 wraps to the last weapon.
                    if (selectedWeapon < 0) selectedWeapon = weapons.Count - 1;
                    weapons[selectedWeapon].reloadTimer = 300;
                    sound.PlaySfx("equip");
                }
            }
            // CapPos runs before the move, so this frame's step can carry pos up to one velocity
            // outside the map. It is pulled back, and the velocity reversed, on the next frame.
            CapPos(map.size);
            oldPos = pos;
            pos += speed;
            // currentSpeed is the length of this frame's actual step; the body collisions below
            // use it as impact strength.
            currentSpeed = Vector3.Distance(oldPos, pos);
            foreach (Weapon guns in weapons)
            {
                guns.Update(gametime);
            }
            foreach (Particle thrust in thrusts)
            {
                thrust.Update(gametime);
            }

            // Finished puffs are removed back to front, so a removal never shifts an entry that is
            // still to be checked.
            for (int i = thrusts.Count - 1; i >= 0; i--)
            {
                if (thrusts[i].isDone)
                    thrusts.Remove(thrusts[i]);
            }

            collision = new BoundingSphere(pos, 16);
            // The hit flag lasts until the 300 ms shieldTimer from the last hit runs out.
            if (shieldTimer == 0) isCollided = false;
            // The selected weapon's target becomes the nearest enemy closer than radarRange by
            // Manhattan distance, the sum of the absolute axis offsets. Example: an offset of (30,
            // 0, -40) measures 70. If no enemy is that close, the weapon keeps its previous
            // target.
            float closestDistance = radarRange;
            foreach (EnemyShip enemy in map.ships)
            {
                Vector3 offset = pos - enemy.pos;
                float distance = Math.Abs(offset.X) + Math.Abs(offset.Y) + Math.Abs(offset.Z);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    weapons[selectedWeapon].target = enemy;
                }
                // Enemy bullets damage debris armor directly, with no shield step. Each bullet is
                // marked done on a hit, and these kills award the player nothing.
                foreach (Weapon cannons in enemy.weapons)
                {
                    foreach (Particle blaster in cannons.bullets)
                    {
                        foreach (Debris junk in map.debris)
                        {
                            if (blaster.collision.Intersects(junk.collision))
                            {
                                junk.armor -= cannons.armorAttack;
                                sound.PlaySfx("ArmorHit");
                                junk.isCollided = true; junk.shieldTimer = 300;
                                blaster.isDone = true;
                                cannons.Explode(camera, device, this, blaster); 
                                if (junk.armor <= 0)
                                {
                                    cannons.FinalExplode(camera, device, this, blaster, map.rand);
                                    sound.PlaySfx("Explosion");
                                    if (enemy.pilot != null) enemy.pilot.Talk(enemy.pilot.killShotSounds, map.rand, sound);
                                }

                            }
                        }
                    }
                }
                // When an enemy touches debris, both are pushed straight apart at the enemy's
                // last-frame speed.
                foreach (Debris junk in map.debris)
                {
                    if (enemy.collision.Intersects(junk.collision))
                    {
                        // PointToTarget(a, b, Forward) turns Forward toward b. Backward under that
                        // rotation therefore points away from b, giving a velocity that moves a
                        // away from b.
                        junk.speed = Vector3.Transform(Vector3.Backward * enemy.currentSpeed, Matrix.CreateFromQuaternion(PointToTarget(junk.pos, enemy.pos, Vector3.Forward)));
                        enemy.speed = Vector3.Transform(Vector3.Backward * enemy.currentSpeed, Matrix.CreateFromQuaternion(PointToTarget(enemy.pos, junk.pos, Vector3.Forward)));
                    }
                }
                // The player's bullets hit this enemy's shields first, and armor takes damage once
                // shields are at or below 0. The armor check runs after the shield subtraction, so
                // a shot that empties the shields also hits armor. Example: shields 5 and
                // shieldAttack 8 leave shields at -3, and armor also loses armorAttack.
                foreach (Weapon cannons in weapons)
                {
                    foreach (Particle blaster in cannons.bullets)
                    {
                        if (blaster.collision.Intersects(enemy.collision)) 
                        {
                            if (enemy.shields > 0)
                            {
                                enemy.shields -= cannons.shieldAttack;
                                sound.PlaySfx("ShieldHit");
                            }
                            if (enemy.shields <= 0)
                            {
                                enemy.armor -= cannons.armorAttack;
                                sound.PlaySfx("ArmorHit");
                            }
                            
                            // Each hit starts the enemy's 300 ms shield flash and retires the
                            // bullet.
                            enemy.isCollided = true; enemy.shieldTimer = 300;
                            blaster.isDone = true;
                            cannons.Explode(camera, device, this, blaster); 
                            // Killing an enemy adds its pointValue to the score and a floating
                            // Counter at its position. It also plays the explosion, lets its pilot
                            // speak if it has one, and raises the progress value of each of the
                            // five pilot achievements by one.
                            if (enemy.armor <= 0)
                            {
                                counters.Add(new Counter(enemy.pointValue.ToString(), Vector2.Zero, Color.White, new Vector2(0, -2), enemy.pos));
                                points += enemy.pointValue;
                                cannons.FinalExplode(camera, device, this, blaster, map.rand);
                                sound.PlaySfx("Explosion");
                                if (enemy.pilot != null)
                                    enemy.pilot.Talk(enemy.pilot.ejectSounds, map.rand, sound);
                                achievementHandler.GetAchievement("Rookie Pilot",achievements).variable ++;
                                achievementHandler.GetAchievement("Adept Pilot", achievements).variable ++;
                                achievementHandler.GetAchievement("Veteran Pilot", achievements).variable ++;
                                achievementHandler.GetAchievement("Ace Pilot", achievements).variable ++;
                                achievementHandler.GetAchievement("Legendary Pilot", achievements).variable ++;
                            }
                        } 
                    }
                }
                // Enemy bullets are checked against every ally and then against the player, using
                // the same shields-then-armor order. Kills made by enemies give no points.
                foreach (Weapon cannons in enemy.weapons)
                {
                    foreach (Particle blaster in cannons.bullets)
                    {
                        foreach (FriendlyShip ship in map.allyShips)
                        {
                            if (blaster.collision.Intersects(ship.collision))
                            {
                                if (ship.shields > 0)
                                {
                                    ship.shields -= cannons.shieldAttack;
                                    sound.PlaySfx("ShieldHit");
                                }
                                if(ship.shields <= 0)
                                {
                                    ship.armor -= cannons.armorAttack;
                                    sound.PlaySfx("ArmorHit");
                                }
                                if (ship.armor <= 0)
                                {
                                    if (enemy.pilot != null)
                                        enemy.pilot.Talk(enemy.pilot.killShotSounds, map.rand, sound);
                                }

                                ship.isCollided = true; ship.shieldTimer = 300;
                                blaster.isDone = true;
                                cannons.Explode(camera, device, this, blaster); 
                                if (ship.armor <= 0)
                                {
                                    cannons.FinalExplode(camera, device, this, blaster, map.rand);
                                    sound.PlaySfx("Explosion");
                                    if (ship.pilot != null)
                                        ship.pilot.Talk(ship.pilot.ejectSounds, map.rand, sound);
                                    if (enemy.pilot != null)
                                        enemy.pilot.Talk(enemy.pilot.killShotSounds, map.rand, sound);
                                }
                            }
                        }
                        // Hits on the player set the player's own isCollided and shieldTimer,
                        // which make Draw show the shield bubble.
                        if (blaster.collision.Intersects(collision))
                        {
                            if (shields > 0)
                            {
                                shields -= cannons.shieldAttack;
                                sound.PlaySfx("ShieldHit");
                            }
                            if (shields <= 0)
                            {
                                armor -= cannons.armorAttack;
                                sound.PlaySfx("ArmorHit");
                                
                            }
                            if (armor <= 0)
                            {
                                if (enemy.pilot != null)
                                    enemy.pilot.Talk(enemy.pilot.killShotSounds, map.rand, sound);
                            }
                            isCollided = true; shieldTimer = 300;
                            blaster.isDone = true;
                            cannons.Explode(camera, device, this, blaster);
                            if (armor <= 0)
                            {
                                cannons.FinalExplode(camera, device, this, blaster, map.rand);
                                sound.PlaySfx("Explosion");
                                if (enemy.pilot != null)
                                    enemy.pilot.Talk(enemy.pilot.killShotSounds, map.rand, sound);
                            }
                        }
                    }
                }
                // Ramming strength is the player's step length minus the other body's scale, with
                // a floor of .25. Example: currentSpeed 3 and scale 1 give 2, while currentSpeed
                // .5 and scale 1 give -.5, raised to .25. Both bodies get that speed directly away
                // from each other, replacing their previous velocities.
                if (collision.Intersects(enemy.collision))
                {
                    float bounce = (currentSpeed - enemy.scale);
                    if (bounce <= 0) bounce = .25f;
                    speed = Vector3.Transform(Vector3.Backward * bounce, Matrix.CreateFromQuaternion(PointToTarget(pos, enemy.pos, Vector3.Forward)));
                    enemy.speed = Vector3.Transform(Vector3.Backward * bounce, Matrix.CreateFromQuaternion(PointToTarget(enemy.pos, pos, Vector3.Forward)));
                }
            }
            // Ally bullets damage enemies with the same rules as the player's bullets but award no
            // points, counters or achievements.
            foreach (FriendlyShip ship in map.allyShips)
            {
                foreach (Weapon cannons in ship.weapons)
                {
                    foreach (Particle blaster in cannons.bullets)
                    {
                        foreach (EnemyShip enemy in map.ships)
                        {
                            if (blaster.collision.Intersects(enemy.collision))
                            {
                                if (enemy.shields > 0)
                                {
                                    enemy.shields -= cannons.shieldAttack;
                                    sound.PlaySfx("ShieldHit");
                                }
                                if (enemy.shields <= 0)
                                {
                                    enemy.armor -= cannons.armorAttack;
                                    sound.PlaySfx("ArmorHit");
                                }
                                if (enemy.armor <= 0)
                                {
                                    if (enemy.pilot != null)
                                        enemy.pilot.Talk(enemy.pilot.killShotSounds, map.rand, sound);
                                }
                                enemy.isCollided = true; enemy.shieldTimer = 300;
                                blaster.isDone = true;
                                cannons.Explode(camera, device, this, blaster);
                                if (enemy.armor <= 0)
                                {
                                    cannons.FinalExplode(camera, device, this, blaster, map.rand);
                                    sound.PlaySfx("Explosion");
                                    if (ship.pilot != null)
                                        ship.pilot.Talk(ship.pilot.killShotSounds, map.rand, sound);
                                    if (enemy.pilot != null)
                                        enemy.pilot.Talk(enemy.pilot.ejectSounds, map.rand, sound);
                                }
                            }
                        }
                    }
                }
                // Touching an ally pushes both apart with the same bounce rule used for enemies.
                if (collision.Intersects(ship.collision))
                {
                   
                    float bounce = (currentSpeed - ship.scale);
                    if (bounce <= 0) bounce = .25f;
                    speed = Vector3.Transform(Vector3.Backward * bounce, Matrix.CreateFromQuaternion(PointToTarget(pos, ship.pos, Vector3.Forward)));
                    ship.speed = Vector3.Transform(Vector3.Backward * bounce, Matrix.CreateFromQuaternion(PointToTarget(ship.pos, pos, Vector3.Forward)));
                }
            }
            // Debris is walked by index. The player's bullets reduce its armor directly, and a
            // kill scores 5 times the piece's scale, truncated to an integer; scale 1.5 scores 7,
            // for example.
            for (int i = 0; i < map.debris.Count; i++)
            {
                Debris junk = map.debris[i];
                foreach (Weapon cannons in weapons)
                {
                    foreach (Particle blaster in cannons.bullets)
                    {
                        if (blaster.collision.Intersects(junk.collision))
                        {
                            junk.armor -= cannons.armorAttack;
                            sound.PlaySfx("ArmorHit");
                            junk.isCollided = true; junk.shieldTimer = 300;
                            blaster.isDone = true;
                            cannons.Explode(camera, device, this, blaster); 
                            if (junk.armor <= 0)
                            {
                                counters.Add(new Counter(((int)(5 * junk.scale)).ToString(), Vector2.Zero, Color.White, new Vector2(0, -2), junk.pos));
                                points += (int)(5 * junk.scale);
                                cannons.FinalExplode(camera, device, this, blaster, map.rand);
                                sound.PlaySfx("Explosion");
                            }

                        }
                    }
                }
                // Colliding with debris bounces the player and the piece apart with the same rule
                // used for ships.
                if (collision.Intersects(junk.collision))
                {
                    float bounce = (currentSpeed - junk.scale);
                    if (bounce <= 0) bounce = .25f;
                    speed = Vector3.Transform(Vector3.Backward * bounce, Matrix.CreateFromQuaternion(PointToTarget(pos, junk.pos, Vector3.Forward)));
                    junk.speed = Vector3.Transform(Vector3.Backward * bounce, Matrix.CreateFromQuaternion(PointToTarget(junk.pos, pos, Vector3.Forward)));
                }
                // Debris whose center leaves the map's X or Z range has its velocity reversed. Its
                // position is not clamped and its Y is not checked.
                if (junk.collision.Center.X <= 0 || junk.collision.Center.X > map.size.X ||
                    junk.collision.Center.Z <= 0 || junk.collision.Center.Z > map.size.Z)
                {
                    junk.speed *= -1;
                }
            }
            // Each destroyed piece of scale 1 or more adds two pieces at its position, each with
            // half its maxArmor and half its scale. A scale 2 rock yields two of scale 1, and
            // their pieces of scale .5 do not split further. The loop bound is re-read on each
            // pass, so appended pieces are visited too.
            for (int i = 0; i < map.debris.Count; i++)
            {
                if (map.debris[i].armor <= 0)
                {
                    if (map.debris[i].scale >= 1f)
                    {
                        for (int n = 0; n < 2; n++)
                         {
                        map.debris.Add(new Debris(map.debris[i].maxArmor / 2, map.debris[i].hullModelPath, map.debris[i].hullTexPath, map.debris[i].pos, map.rand, map.debris[i].collisionSize, map.debris[i].scale / 2));
                        // Each new piece gets a random velocity whose X and Z are each in -2 to 1,
                        // because Next(4) returns 0 to 3.
                        map.debris[map.debris.Count - 1].speed = new Vector3(map.rand.Next(4) - 2, 0, map.rand.Next(4) - 2);
                        // New pieces share the parent's already loaded model and texture.
                        map.debris[map.debris.Count - 1].hullModel = map.debris[i].hullModel;
                        map.debris[map.debris.Count - 1].hullTex = map.debris[i].hullTex;
                         }
	                }
                }
            }
        }

        /// <summary>
        /// Draws the hull, then one copy of the thrust model per live exhaust puff, then the shield
        /// model when the ship was recently hit and still has shields. Each mesh effect is cast to
        /// BasicEffect by the foreach, which throws for any other effect type.
        /// </summary>
        public void Draw(Camera camera,Map map, SpriteBatch batch)
        {
            // Absolute bone transforms place each mesh within its model before the ship's own
            // transform is applied.
            Matrix[] transforms = new Matrix[hullModel.Bones.Count];
            hullModel.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in hullModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true;
                    // The order is bone, then ship rotation, then translation to pos, so each mesh
                    // is rotated about the ship's origin before it is moved into the world.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(pos);
                    effect.View = camera.viewMatrix;
                    // Uses a 45 degree field of view, the stored aspect ratio, and near and far
                    // planes of 1 and 2000, so geometry beyond 2000 units from the camera is
                    // clipped.
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 2000.0f);
                    effect.Texture = hullTex;
                }
                mesh.Draw();
            }
            foreach (Particle thrust in thrusts)
            {
                transforms = new Matrix[thrustModel.Bones.Count];
                thrustModel.CopyAbsoluteBoneTransformsTo(transforms);
                foreach (ModelMesh mesh in thrustModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.TextureEnabled = true;
                        // Puffs are translated only, never rotated.
                        effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(thrust.pos);
                        effect.View = camera.viewMatrix;
                        effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 2000.0f);
                        effect.Texture = thrustTex;
                    }
                    mesh.Draw();
                }
            }
            // The bubble shows while the 300 ms flash from the last hit lasts and shields are
            // above 0.
            if (isCollided && shields > 0)
            {
                transforms = new Matrix[shieldModel.Bones.Count];
                shieldModel.CopyAbsoluteBoneTransformsTo(transforms);

                foreach (ModelMesh mesh in shieldModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.TextureEnabled = true;
                        effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(pos);
                        effect.View = camera.viewMatrix;
                        effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 2000.0f);
                        effect.Texture = shieldTex;
                    }
                    mesh.Draw();
                }
            }
        }
        /// <summary>
        /// Hands drawing to each weapon, passing this ship.
        /// </summary>
        public void DrawWeapons(Camera camera)
        {
            foreach (Weapon gun in weapons)
            {
                gun.Draw(camera, this);
            }
        }
        /// <summary>
        /// Draws a top-down radar in the X-Z plane, aligned with the world axes rather than the
        /// ship's heading. The grid's top-left corner is at (64, 504 - height), and the radar
        /// center is 64 pixels right and down from it. Objects within radarRange map linearly, with
        /// radarRange equal to 64 pixels. Farther objects are scaled by 64 over their distance,
        /// which holds them near the 64 pixel edge in their direction.
        /// </summary>
        public void DrawGrid(Camera camera, Map map,Vector3 offset, SpriteBatch batch)
        {
            batch.Draw(gridTex, new Vector2(64, 504 - gridTex.Height), Color.White);
            foreach (EnemyShip enemy in map.ships)
            {
                if (!enemy.isBoss)
                {
                    float dist = Vector3.Distance(pos, enemy.pos);
                    if (dist <= radarRange)
                    {

                        // Example: with radarRange 1000, an enemy 500 units along +X gives scale
                        // .064 and an offset of 32, drawn at X 64 + 32 + 64 = 160. The blip
                        // texture's top-left corner, not its center, lands on that point.
                        float radarScale = 64 / (float)radarRange;
                        Vector2 blipPos = (new Vector2(enemy.pos.X, enemy.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                        batch.Draw(map.blipEnemyTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipEnemyTex.Width, map.blipEnemyTex.Height), Color.White, 0, Vector2.Zero, GetRadarDepth(enemy, camera), SpriteEffects.None, 0);
                    }
                    else
                    {
                        // Example: an enemy 2000 units along +X gives scale .032 and offset 64,
                        // the same as an enemy exactly at radarRange. With vertical separation the
                        // offset is a little under 64.
                        float radarScale = 64 / dist;
                        Vector2 blipPos = (new Vector2(enemy.pos.X, enemy.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                        batch.Draw(map.blipEnemyTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipEnemyTex.Width, map.blipEnemyTex.Height), Color.White, 0, Vector2.Zero, GetRadarDepth(enemy, camera), SpriteEffects.None, 0);
                    }
                }
                else
                {
                    // Boss enemies are placed the same way but use the boss blip texture.
                    float dist = Vector3.Distance(pos, enemy.pos);
                    if (dist <= radarRange)
                    {

                        float radarScale = 64 / (float)radarRange;
                        Vector2 blipPos = (new Vector2(enemy.pos.X, enemy.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                        batch.Draw(map.blipBossTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipEnemyTex.Width, map.blipEnemyTex.Height), Color.White, 0, Vector2.Zero, GetRadarDepth(enemy, camera), SpriteEffects.None, 0);
                    }
                    else
                    {
                        float radarScale = 64 / dist;
                        Vector2 blipPos = (new Vector2(enemy.pos.X, enemy.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                        batch.Draw(map.blipBossTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipEnemyTex.Width, map.blipEnemyTex.Height), Color.White, 0, Vector2.Zero, GetRadarDepth(enemy, camera), SpriteEffects.None, 0);
                    }
                }
            }
            // Waypoints are placed the same way, at sprite scale 1, with the target blip texture.
            foreach (Waypoint waypoint in map.wayPoints)
            {
                float dist = Vector3.Distance(pos, waypoint.pos);
                if (dist <= radarRange)
                {

                    float radarScale = 64 / (float)radarRange;
                    Vector2 blipPos = (new Vector2(waypoint.pos.X, waypoint.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                    batch.Draw(map.blipTargetTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipEnemyTex.Width, map.blipEnemyTex.Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                }
                else
                {
                    float radarScale = 64 / dist;
                    Vector2 blipPos = (new Vector2(waypoint.pos.X, waypoint.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                    batch.Draw(map.blipTargetTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipTargetTex.Width, map.blipTargetTex.Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                }
            }
            // Allies use the friendly blip, and allies flagged isBoss use the protect blip
            // instead.
            foreach (FriendlyShip ally in map.allyShips)
            {
                if (!ally.isBoss)
                {
                    float dist = Vector3.Distance(pos, ally.pos);
                    if (dist <= radarRange)
                    {

                        float radarScale = 64 / (float)radarRange;
                        Vector2 blipPos = (new Vector2(ally.pos.X, ally.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                        batch.Draw(map.blipFriendlyTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipEnemyTex.Width, map.blipEnemyTex.Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    }
                    else
                    {
                        float radarScale = 64 / dist;
                        Vector2 blipPos = (new Vector2(ally.pos.X, ally.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                        batch.Draw(map.blipFriendlyTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipFriendlyTex.Width, map.blipFriendlyTex.Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    }
                }
                else
                {
                    float dist = Vector3.Distance(pos, ally.pos);
                    if (dist <= radarRange)
                    {

                        float radarScale = 64 / (float)radarRange;
                        Vector2 blipPos = (new Vector2(ally.pos.X, ally.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                        batch.Draw(map.blipProtectTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipEnemyTex.Width, map.blipEnemyTex.Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    }
                    else
                    {
                        float radarScale = 64 / dist;
                        Vector2 blipPos = (new Vector2(ally.pos.X, ally.pos.Z) - new Vector2(pos.X, pos.Z)) * radarScale;
                        batch.Draw(map.blipProtectTex, new Vector2(64 + (blipPos.X + 64), 504 - gridTex.Height + (blipPos.Y + 64)), new Rectangle(0, 0, map.blipFriendlyTex.Width, map.blipFriendlyTex.Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Draws three 128 by 16 bars at Y 448, 480 and 512, for armor, shields and the selected
        /// weapon's ammo. Each bar is a dark full-width background with a bright fill on top whose
        /// width is 128 times current over maximum.
        /// </summary>
        public void DrawHud(Camera camera, SpriteBatch batch, Font font, Map map)
        {
            // Example: armor 75 of maxArmor 100 fills 96 pixels and reads 75%. The casts truncate,
            // so 2 of 3 fills 85 pixels and reads 66%.
            int size = (int)((128f / maxArmor) * armor);
            batch.Draw(barTex, new Rectangle(512, 448, 128, 16), new Color(100, 50, 50));
            batch.Draw(barTex, new Rectangle(512, 448, size, 16), new Color(200, 100, 100));
            font.Draw(batch, font.small, "Armor: " + (int)((100f / maxArmor) * armor) + "%", new Vector2(512, 448), Color.White);
            size = (int)((128f / maxShields) * shields);
            batch.Draw(barTex, new Rectangle(512, 480, 128, 16), new Color(50, 50, 100));
            batch.Draw(barTex, new Rectangle(512, 480, size, 16), new Color(100, 100, 200));
            font.Draw(batch, font.small, "Shields: " + (int)((100f / maxShields) * shields) + "%", new Vector2(512, 480), Color.White);
            // The ammo bar is scaled the same way, but its label shows the raw ammo count instead
            // of a percentage.
            size = (int)((128f / weapons[selectedWeapon].maxAmmo) * weapons[selectedWeapon].ammo);
            batch.Draw(barTex, new Rectangle(512, 512, 128, 16), new Color(100, 100, 50));
            batch.Draw(barTex, new Rectangle(512, 512, size, 16), new Color(200, 200, 100));
            font.Draw(batch, font.small, weapons[selectedWeapon].name + ": " + weapons[selectedWeapon].ammo, new Vector2(512, 512), Color.White);
        }

        /// <summary>
        /// Damps velocity by 10% per call while last frame's step, from oldPos to pos, exceeds
        /// maxSpeed. Update calls it after adding thrust and before moving, so the step it measures
        /// is the previous frame's. Example: with maxSpeed 4 and a last step of 5, speed drops to
        /// 90%, and each later frame shrinks it again until a step is at or below 4.
        /// </summary>
        public void AdjustSpeed(int reverse)
        {
            float measuredSpeed = Vector3.Distance(pos, oldPos);
            if (measuredSpeed > maxSpeed)
            {
                speed *= .9f;
            }

        }
        /// <summary>
        /// Keeps the ship inside the map from 0 to bounds on X and Z. If the ship is outside on
        /// either axis, its whole velocity is reversed and its position is clamped back to the
        /// edge. The two Y checks together set Y to 0, so the ship stays on the Y = 0 plane
        /// whatever bounds.Y is.
        /// </summary>
        public void CapPos(Vector3 bounds)
        {
            if (pos.X < 0 || pos.Z < 0 || pos.Z > bounds.Z || pos.X > bounds.X)
            {
                speed *= -1;
            }
            if (pos.X > bounds.X) pos.X = bounds.X;
            if (pos.Y > 0) pos.Y = 0;
            if (pos.Z > bounds.Z) pos.Z = bounds.Z;
            if (pos.X < 0) pos.X = 0;
            if (pos.Y < 0) pos.Y = 0;
            if (pos.Z < 0) pos.Z = 0;
        }

        /// <summary>
        /// Shield regeneration, run once per Update. shieldRegenTimer counts up in milliseconds and
        /// resets to 0 after shieldRegenRate ms while shields are up, or after shieldRegenDownTime
        /// ms while shields are at 0. Shields are restored only in a frame where the timer sits at
        /// 0, which gives one recharge step per interval.
        /// </summary>
        public void UpdateHealth(GameTime gametime)
        {
            shieldRegenTimer += gametime.ElapsedGameTime.Milliseconds;
            if (shields > 0 && shieldRegenTimer >= shieldRegenRate)
            {
                 shieldRegenTimer = 0;
            }
            // Negative shields left by overkill damage are raised to 0 here.
            if (shields <= 0)
            {
                shields = 0;
                if (shieldRegenTimer >= shieldRegenDownTime)
                {
                    shieldRegenTimer = 0;
                }
            }
            if (shieldRegenTimer == 0)
            {
                // The step is maxShields / 25 in integer division, kept between 1 and 3, and the
                // result is capped at maxShields. Example: maxShields 50 gives 2, 10 gives 0
                // raised to 1, and 200 gives 8 lowered to 3.
                int recharge = maxShields / 25;
                if (recharge <= 0) recharge = 1;
                if (recharge > 3) recharge = 3;
                shields += recharge;
                if (shields > maxShields) shields = maxShields;
            }
       }

        /// <summary>
        /// Sets currentTarget from the given enemy list according to targetBehavior. The list is
        /// pruned in place first, so entries removed here are gone from the caller's list. A ship
        /// is removed only when it is farther than radarRange on all three axes at once.
        /// </summary>
        public void ChooseTarget(List<EnemyShip> otherShips)
        {
            if (targetBehavior == TargetingBehavior.Nearest)
            {
                int i;
                for (i = 0; i < otherShips.Count; i++)
                {
                    if(Math.Abs(otherShips[i].pos.X - pos.X) > radarRange && 
                        Math.Abs(otherShips[i].pos.Y - pos.Y) > radarRange &&
                        Math.Abs(otherShips[i].pos.Z - pos.Z) > radarRange)
                    {
                        otherShips.Remove(otherShips[i]);
                    }
                }
                // Nearest uses Euclidean distance and starts from radarRange, so only ships
                // strictly closer than radarRange qualify and the closest one wins. If none
                // qualifies, currentTarget keeps its previous value.
                float range = radarRange;
                foreach(EnemyShip ship in otherShips)
                {
                    Vector3 toShip = ship.pos - pos;
                    if (toShip.Length() < range)
                    {
                        range = toShip.Length();
                        currentTarget = ship;
                    }
                }
            }
            if (targetBehavior == TargetingBehavior.Strongest)
            {
                int i;
                for (i = 0; i < otherShips.Count; i++)
                {
                    if (Math.Abs(otherShips[i].pos.X - pos.X) > radarRange &&
                        Math.Abs(otherShips[i].pos.Y - pos.Y) > radarRange &&
                        Math.Abs(otherShips[i].pos.Z - pos.Z) > radarRange)
                    {
                        otherShips.Remove(otherShips[i]);
                    }
                }
                // Strongest compares the integer average of shields and armor; shields 5 and armor
                // 10 give 7, for example. Only a strictly higher average replaces the pick, so the
                // first of several equal ships wins and a ship averaging 0 or less is never
                // chosen.
                float healthTotal = 0;
                foreach (EnemyShip ship in otherShips)
                {
                    if ((ship.shields + ship.armor)/2 > healthTotal)
                    {
                        healthTotal = (ship.shields + ship.armor)/2;
                        currentTarget = ship;
                    }
                }
            }
            if (targetBehavior == TargetingBehavior.Weakest)
            {
                int i;
                for (i = 0; i < otherShips.Count; i++)
                {
                    if (Math.Abs(otherShips[i].pos.X - pos.X) > radarRange &&
                        Math.Abs(otherShips[i].pos.Y - pos.Y) > radarRange &&
                        Math.Abs(otherShips[i].pos.Z - pos.Z) > radarRange)
                    {
                        otherShips.Remove(otherShips[i]);
                    }
                }
                // Weakest starts from 10000, so any ship averaging below 10000 can be picked, and
                // the first of several equal ships is kept.
                float healthTotal = 10000;
                foreach (EnemyShip ship in otherShips)
                {
                    if ((ship.shields + ship.armor) / 2 < healthTotal)
                    {
                        healthTotal = (ship.shields + ship.armor) / 2;
                        currentTarget = ship;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same selection to allies and then considers the player as one last
        /// candidate. The player replaces the pick only when strictly better than the best ally, or
        /// than the starting value if no ally qualified.
        /// </summary>
        public void ChooseTarget(Ship player, List<FriendlyShip> otherShips)
        {
            if (targetBehavior == TargetingBehavior.Nearest)
            {
                int i;
                for (i = 0; i < otherShips.Count; i++)
                {
                    if (Math.Abs(otherShips[i].pos.X - pos.X) > radarRange &&
                        Math.Abs(otherShips[i].pos.Y - pos.Y) > radarRange &&
                        Math.Abs(otherShips[i].pos.Z - pos.Z) > radarRange)
                    {
                        otherShips.Remove(otherShips[i]);
                    }
                }
                float range = radarRange;
                foreach (FriendlyShip ship in otherShips)
                {
                    Vector3 toShip = ship.pos - pos;
                    if (toShip.Length() < range)
                    {
                        range = toShip.Length();
                        currentTarget = ship;
                    }
                }
                // If no ally was in range, range is still radarRange, so the player is picked only
                // when closer than radarRange.
                Vector3 toPlayer = player.pos - pos;
                if (toPlayer.Length() < range)
                {
                    currentTarget = player;
                }
            }
            if (targetBehavior == TargetingBehavior.Strongest)
            {
                int i;
                for (i = 0; i < otherShips.Count; i++)
                {
                    if (Math.Abs(otherShips[i].pos.X - pos.X) > radarRange &&
                        Math.Abs(otherShips[i].pos.Y - pos.Y) > radarRange &&
                        Math.Abs(otherShips[i].pos.Z - pos.Z) > radarRange)
                    {
                        otherShips.Remove(otherShips[i]);
                    }
                }
                float healthTotal = 0;
                foreach (FriendlyShip ship in otherShips)
                {
                    if ((ship.shields + ship.armor) / 2 > healthTotal)
                    {
                        healthTotal = (ship.shields + ship.armor) / 2;
                        currentTarget = ship;
                    }
                }
                // Example: a best ally average of 40 against a player with shields 30 and armor
                // 60, which average 45, makes the player the target.
                if ((player.shields + player.armor) / 2 > healthTotal)
                {
                    currentTarget = player;
                }
            }
            if (targetBehavior == TargetingBehavior.Weakest)
            {
                int i;
                for (i = 0; i < otherShips.Count; i++)
                {
                    if (Math.Abs(otherShips[i].pos.X - pos.X) > radarRange &&
                        Math.Abs(otherShips[i].pos.Y - pos.Y) > radarRange &&
                        Math.Abs(otherShips[i].pos.Z - pos.Z) > radarRange)
                    {
                        otherShips.Remove(otherShips[i]);
                    }
                }
                float healthTotal = 10000;
                foreach (FriendlyShip ship in otherShips)
                {
                    if ((ship.shields + ship.armor) / 2 < healthTotal)
                    {
                        healthTotal = (ship.shields + ship.armor) / 2;
                        currentTarget = ship;
                    }
                }
                if ((player.shields + player.armor) / 2  < healthTotal)
                {
                    currentTarget = player;
                }
            }
        }

        /// <summary>
        /// Returns the rotation that turns direction to point from arrowPosition toward
        /// targetPosition. The angle is the arccosine of the dot product of the two unit vectors,
        /// and the axis is their cross product, so direction must be unit length for the angle to
        /// come out right. The two positions must differ, and the target must not lie exactly along
        /// or against direction, since either case leaves a zero vector to normalize.
        /// </summary>
        public static Quaternion PointToTarget(Vector3 arrowPosition, Vector3 targetPosition, Vector3 direction)
        {
            Vector3 toTarget = targetPosition - arrowPosition;

            toTarget.Normalize();

            // Example: with direction Forward (0, 0, -1) and a target straight along +X, the dot
            // is 0, the angle is pi/2 and the axis is (0, -1, 0), which turns Forward onto +X.
            double angleBetween = Math.Acos(Vector3.Dot(toTarget, direction));

            Vector3 axis = Vector3.Cross(direction, toTarget);

            axis.Normalize();
            return Quaternion.CreateFromAxisAngle(axis, (float)angleBetween);
        }

        /// <summary>
        /// Rotates the world offset to the target about Y by rot.Y and returns the negated X
        /// component; GetRadarY does the same for Z.
        /// </summary>
        public float GetRadarX(Ship target, Camera camera)
        {
            Vector3 relativePos = target.pos - pos;
            relativePos = Vector3.Transform(relativePos, Matrix.CreateRotationY(rot.Y));
            return -relativePos.X;
        }

        public float GetRadarY(Ship target, Camera camera)
        {
            Vector3 relativePos = target.pos - pos;
            relativePos = Vector3.Transform(relativePos, Matrix.CreateRotationY(rot.Y));
            return -relativePos.Z;
        }

        /// <summary>
        /// Returns a fixed value of 1, which DrawGrid passes as the sprite scale for enemy blips.
        /// </summary>
        public float GetRadarDepth(Ship target, Camera camera)
        {
            return 1;
        }
    }
}
