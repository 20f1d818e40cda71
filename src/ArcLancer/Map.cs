/*
 * Holds one play area: its bounds, start point, asset names and the live lists of enemy ships,
 * allied ships, debris, waypoints and star particles. A constructor either places four enemies
 * around a given ship or parses a line-based map file from Data/Maps, fills the lists and records
 * their starting counts. Each frame, Update spawns and ages stars, updates every entity, and
 * replaces each list with a filtered copy. That copy drops destroyed ships and debris, finished
 * stars and reached waypoints. DrawBkg, Draw and DrawBorders then render from the same lists, and
 * they need the Texture2D and Model fields loaded from the path strings beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.IO;

using TEA;

namespace ArcLancer
{
    public class Map
    {
        public bool isLand;
        public Sky sky;
        public string skyPath;
        public Texture2D bkg;
        public string bkgPath;
        public Texture2D bkgGlow;
        public Model land;
        public string landPath;
        /// <summary>
        /// Copied from Main.aspectRatio in both constructors and used for every border projection
        /// matrix.
        /// </summary>
        public float aspectRatio;
        /// <summary>
        /// Fade value that Update moves by one per call between 255 and 0; starting at 255 with
        /// glowDirection 1, it counts down first.
        /// </summary>
        public byte glow = 255;
        /// <summary>
        /// With +1 Update lowers glow and with -1 it raises it; the sign flips when glow reaches
        /// either end.
        /// </summary>
        public int glowDirection = 1;
        /// <summary>
        /// Set to 0.001 only by the player constructor; the file constructor leaves it at 0.
        /// </summary>
        public float friction;
        
        /// <summary>
        /// Set only by the file constructor, always on Y 0, and 100 units in from the edges for the
        /// compass choices.
        /// </summary>
        public Vector3 startPos;
        /// <summary>
        /// Map extent in world units. X and Z bound the floor and the borders, and all three axes
        /// bound random spawn positions, so they must not be negative where random placement is
        /// used.
        /// </summary>
        public Vector3 size;
        public string music;
        
        /// <summary>
        /// Star particle model; its texture partner particleTex is also the border texture in
        /// DrawBorders.
        /// </summary>
        public Model particleModel;
        public string particleModelPath;
        public Texture2D particleTex;
        public string particleTexPath;
        public Model borderModel;
        public string borderModelPath;

        public Model blipModel;
        public string blipModelPath;
        public Texture2D blipFriendlyTex;
        public string blipFriendlyTexPath;
        public Texture2D blipProtectTex;
        public string blipProtectTexPath;
        public Texture2D blipEnemyTex;
        public string blipEnemyTexPath;
        public Texture2D blipBossTex;
        public string blipBossTexPath;
        public Texture2D blipTargetTex;
        public string blipTargetTexPath;

        /// <summary>
        /// Enemy ships. Update replaces this list with a new filtered one each frame, so a
        /// reference to the old list keeps showing removed ships.
        /// </summary>
        public List<EnemyShip> ships = new List<EnemyShip>();
        public List<Waypoint> wayPoints = new List<Waypoint>();
        public List<Particle> stars = new List<Particle>();
        public List<Debris> debris = new List<Debris>();
        public List<FriendlyShip> allyShips = new List<FriendlyShip>();

        /// <summary>
        /// Counts right after the file load; unlike the lists, they do not shrink as Update removes
        /// entries.
        /// </summary>
        public int maxAllies, maxEnemies, maxWayPoints;

        /// <summary>
        /// Shared generator for spawn positions and the start side; it is also passed to ships and
        /// debris.
        /// </summary>
        public Random rand = new Random();

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="player">Player-reference</param>
        public Map(Ship player)
        {
            // Builds a setup without a file: fixed asset names, low friction and four identical
            // enemies, while size, startPos and the max counts stay at their defaults.
            aspectRatio = Main.aspectRatio;
            
            skyPath = "Space";
            particleModelPath = "Square";
            particleTexPath = "Pixel";

            blipModelPath = "Blip";
            blipFriendlyTexPath = "GreenBlip";
            blipEnemyTexPath = "RedBlip";
            blipBossTexPath = "YellowBlip";
            blipProtectTexPath = "WhiteBlip";
            friction = 0.001f;

            ships.Add(new EnemyShip("Beam S-1000"));
            ships.Add(new EnemyShip("Beam S-1000"));
            ships.Add(new EnemyShip("Beam S-1000"));
            ships.Add(new EnemyShip("Beam S-1000"));

            foreach(EnemyShip e in ships)
            {
                // Each enemy lands in a cube from -250 to 249 units on every axis around the
                // player's current position.
                e.pos = new Vector3(rand.Next(500) - 250, rand.Next(500) - 250, rand.Next(500)-250) + player.pos;
            }
        }

        /// <summary>
        /// Constructor in which a map file is loaded.
        /// </summary>
        /// <param name="filename">String containing the filename to load.</param>
        public Map(string filename)
        {
            // Reads the file strictly line by line, so every section must give its lines in
            // exactly the order read below; a missing or non-numeric number line throws from
            // float.Parse or int.Parse.
            aspectRatio = Main.aspectRatio;

            // The path is Data/Maps/<filename>.txt, relative to the working directory.
            StreamReader myReader = new StreamReader("Data/Maps/" + filename + ".txt");
            music = myReader.ReadLine();

            // Three lines give size X, Y and Z.
            size = new Vector3(float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()));

            string dir = myReader.ReadLine();
            // Values 0 to 8 map one to one onto the nine placements below and are used only when
            // the direction line is R.
            int randomChance = rand.Next(9);
            // The centre is the default and stays when the direction matches no code below.
            startPos = new Vector3(size.X / 2, 0, size.Z / 2);
            // The codes are mutually exclusive, so at most one branch overwrites startPos; with
            // size 2000 by 2000, N gives (1000, 0, 100) and SE gives (1900, 0, 1900).
            if (dir == "N" || (dir == "R" && randomChance == 0))
                startPos = new Vector3(size.X / 2, 0, 100);
            if (dir == "S" || (dir == "R" && randomChance == 1))
                startPos = new Vector3(size.X / 2, 0, size.Z-100);
            if (dir == "E" || (dir == "R" && randomChance == 2))
                startPos = new Vector3(size.X-100, 0, size.Z / 2);
            if (dir == "W" || (dir == "R" && randomChance == 3))
                startPos = new Vector3(100, 0, size.Z / 2);
            if (dir == "NE" || (dir == "R" && randomChance == 4))
                startPos = new Vector3(size.X-100, 0, 100);
            if (dir == "NW" || (dir == "R" && randomChance == 5))
                startPos = new Vector3(100, 0, 100);
            if (dir == "SE" || (dir == "R" && randomChance == 6))
                startPos = new Vector3(size.X - 100, 0, size.Z-100);
            if (dir == "SW" || (dir == "R" && randomChance == 7))
                startPos = new Vector3(100, 0, size.Z - 100);
            if (dir == "C" || (dir == "R" && randomChance == 8))
                startPos = new Vector3(size.X / 2, 0, size.Z / 2);
            
            // Three more header lines name the background, particle model and particle texture
            // assets.
            bkgPath = myReader.ReadLine();
            particleModelPath = myReader.ReadLine();
            particleTexPath = myReader.ReadLine();

            // Each pass reads one key line; a line matching no key is consumed and ignored, so
            // blank lines between sections do no harm.
            while (!myReader.EndOfStream)
            {
                string key;
                //Enemies
                key = myReader.ReadLine();
                // #Enemy takes a ship name, a targeting behaviour, then X, Y and Z; a behaviour
                // other than Nearest, Strongest or Weakest leaves the ship's default.
                if (key == "#Enemy")
                {
                    ships.Add(new EnemyShip(myReader.ReadLine()));
                    string behave = myReader.ReadLine();
                    if (behave == "Nearest")
                        ships[ships.Count - 1].targetBehavior = Ship.TargetingBehavior.Nearest;
                    if (behave == "Strongest")
                        ships[ships.Count - 1].targetBehavior = Ship.TargetingBehavior.Strongest;
                    if (behave == "Weakest")
                        ships[ships.Count - 1].targetBehavior = Ship.TargetingBehavior.Weakest;
                    ships[ships.Count - 1].pos = new Vector3(float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()));
                }
                // #EnemyRandom takes a count, then a ship name and behaviour shared by all copies;
                // each copy gets its own random position, and a count of 0 adds nothing.
                if (key == "#EnemyRandom")
                {
                    int amount = int.Parse(myReader.ReadLine());
                    string shipFile = myReader.ReadLine();
                    string behave = myReader.ReadLine();
                    for (int i = 0; i < amount; i++)
                    {
                        ships.Add(new EnemyShip(shipFile));
                        if (behave == "Nearest")
                            ships[ships.Count - 1].targetBehavior = Ship.TargetingBehavior.Nearest;
                        if (behave == "Strongest")
                            ships[ships.Count - 1].targetBehavior = Ship.TargetingBehavior.Strongest;
                        if (behave == "Weakest")
                            ships[ships.Count - 1].targetBehavior = Ship.TargetingBehavior.Weakest;
                        // rand.Next returns 0 for a bound of 0, so a map with Y size 0 spawns
                        // ships at Y 0; a negative size throws.
                        ships[ships.Count - 1].pos = new Vector3(rand.Next((int)size.X), rand.Next((int)size.Y), rand.Next((int)size.Z));
                    }
                }
                // #EnemyBoss reads like #Enemy, then flags the ship as boss, multiplies maximum
                // armor and shields by six and refills both; a max armor of 200 becomes 1200, with
                // armor at 1200.
                if (key == "#EnemyBoss")
                {
                    ships.Add(new EnemyShip(myReader.ReadLine()));
                    string behave = myReader.ReadLine();
                    if (behave == "Nearest")
                        ships[ships.Count - 1].targetBehavior = Ship.TargetingBehavior.Nearest;
                    if (behave == "Strongest")
                        ships[ships.Count - 1].targetBehavior = Ship.TargetingBehavior.Strongest;
                    if (behave == "Weakest")
                        ships[ships.Count - 1].targetBehavior = Ship.TargetingBehavior.Weakest;
                    ships[ships.Count - 1].pos = new Vector3(float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()));
                    ships[ships.Count - 1].isBoss = true;
                    ships[ships.Count - 1].maxArmor *= 6;
                    ships[ships.Count - 1].armor = ships[ships.Count - 1].maxArmor;
                    ships[ships.Count - 1].maxShields *= 6;
                    ships[ships.Count - 1].shields = ships[ships.Count - 1].maxShields;
                }
                // Applies to the most recently added enemy, so it must follow an enemy section;
                // after #EnemyRandom it affects only the last copy.
                if (key == "#EnemyPilot")
                {
                    ships[ships.Count - 1].pilot = new Pilot(myReader.ReadLine());
                }

                //Allies
                if (key == "#Ally")
                {
                    // #Ally mirrors #Enemy for the allied list, with the same line order and the
                    // same behaviour fallback.
                    allyShips.Add(new FriendlyShip(myReader.ReadLine()));
                    string behave = myReader.ReadLine();
                    if (behave == "Nearest")
                        allyShips[allyShips.Count - 1].targetBehavior = Ship.TargetingBehavior.Nearest;
                    if (behave == "Strongest")
                        allyShips[allyShips.Count - 1].targetBehavior = Ship.TargetingBehavior.Strongest;
                    if (behave == "Weakest")
                        allyShips[allyShips.Count - 1].targetBehavior = Ship.TargetingBehavior.Weakest;
                    allyShips[allyShips.Count - 1].pos = new Vector3(float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()));
                }
                // #AllyRandom mirrors #EnemyRandom: count, ship name, behaviour, then random
                // positions within size.
                if (key == "#AllyRandom")
                {
                    int amount = int.Parse(myReader.ReadLine());
                    string shipFile = myReader.ReadLine();
                    string behave = myReader.ReadLine();
                    for (int i = 0; i < amount; i++)
                    {
                        allyShips.Add(new FriendlyShip(shipFile));
                        if (behave == "Nearest")
                            allyShips[allyShips.Count - 1].targetBehavior = Ship.TargetingBehavior.Nearest;
                        if (behave == "Strongest")
                            allyShips[allyShips.Count - 1].targetBehavior = Ship.TargetingBehavior.Strongest;
                        if (behave == "Weakest")
                            allyShips[allyShips.Count - 1].targetBehavior = Ship.TargetingBehavior.Weakest;
                        allyShips[allyShips.Count - 1].pos = new Vector3(rand.Next((int)size.X), rand.Next((int)size.Y), rand.Next((int)size.Z));
                    }
                }
                // Unlike #EnemyBoss, an allied boss only gets the boss flag; its armor and shields
                // keep their values.
                if (key == "#AllyBoss")
                {
                    allyShips.Add(new FriendlyShip(myReader.ReadLine()));
                    string behave = myReader.ReadLine();
                    if (behave == "Nearest")
                        allyShips[allyShips.Count - 1].targetBehavior = Ship.TargetingBehavior.Nearest;
                    if (behave == "Strongest")
                        allyShips[allyShips.Count - 1].targetBehavior = Ship.TargetingBehavior.Strongest;
                    if (behave == "Weakest")
                        allyShips[allyShips.Count - 1].targetBehavior = Ship.TargetingBehavior.Weakest;
                    allyShips[allyShips.Count - 1].pos = new Vector3(float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()));
                    allyShips[allyShips.Count - 1].isBoss = true;
                }
                // Like #EnemyPilot, this targets the last ally added and needs an ally before it.
                if (key == "#AllyPilot")
                {
                    allyShips[allyShips.Count - 1].pilot = new Pilot(myReader.ReadLine());
                }

                //Waypoints
                if (key == "#Waypoint")
                {
                    // #Waypoint is a fixed point built from three coordinate lines.
                    wayPoints.Add(new Waypoint(new Vector3(float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()))));
                }
                // #Target reads no extra lines; it adds a waypoint tied to the most recently added
                // enemy, so an enemy must come first.
                if (key == "#Target")
                {
                    wayPoints.Add(new Waypoint(ships[ships.Count-1]));
                }
                

                //Debris
                if (key == "#Debris")
                {
                    // C# evaluates arguments left to right, so the seven lines are hit points,
                    // model, texture, X, Y, Z and collision size, in that order.
                    debris.Add(new Debris(int.Parse(myReader.ReadLine()), (myReader.ReadLine()), myReader.ReadLine(), new Vector3(float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine()), float.Parse(myReader.ReadLine())), rand, int.Parse(myReader.ReadLine())));
                }
                // #DebrisRandom takes a count, hit points, model, texture and collision size;
                // pieces scatter over X and Z with Y fixed at 0.
                if (key == "#DebrisRandom")
                {
                    int amount = int.Parse(myReader.ReadLine());
                    int hp = int.Parse(myReader.ReadLine());
                    string model = myReader.ReadLine();
                    string tex = myReader.ReadLine();
                    int collisionSize = int.Parse(myReader.ReadLine());
                    for (int i = 0; i < amount; i++)
                    {
                        debris.Add(new Debris(hp, model, tex, new Vector3(rand.Next((int)size.X), 0, rand.Next((int)size.Z)), rand, collisionSize));
                    }
                }
            }

            myReader.Close();

            // Totals are taken after loading, before Update starts removing entries.
            maxAllies = allyShips.Count;
            maxEnemies = ships.Count;
            maxWayPoints = wayPoints.Count;

            // Blip asset names are fixed, not read from the file; only this constructor sets the
            // target blip.
            blipModelPath = "Blip";
            blipFriendlyTexPath = "GreenBlip";
            blipEnemyTexPath = "RedBlip";
            blipTargetTexPath = "BlueBlip";
            blipBossTexPath = "YellowBlip";
            blipProtectTexPath = "WhiteBlip";
        }

        /// <summary>
        /// The regular update method.
        /// </summary>
        /// <param name="gametime">Statistics for the current frame.</param>
        /// <param name="camera">Reference to the camera.</param>
        /// <param name="player">Reference to the player.</param>
        /// <param name="device">Graphics reference.</param>
        /// <param name="sound">Sound reference.</param>
        public void Update(GameTime gametime, Camera camera, Ship player, GraphicsDevice device, Sound sound)
        {
            // Adds five stars per call while 150 or fewer exist, so the count can reach 155 before
            // expiry thins it.
            if(stars.Count <= 150)
            {
                for (int i = 0; i < 5; i++)
                {
                    stars.Add(new Particle());
                    stars[stars.Count - 1].pos = new Vector3(rand.Next(500) - 250, rand.Next(500) - 250, rand.Next(500) - 250) + player.pos;
                    // Each new star moves opposite to the player's current speed.
                    stars[stars.Count - 1].speed = player.speed * new Vector3(-1, -1, -1);
                }
            }
            foreach (Particle p in stars)
            {
                p.Update(gametime);
            }
            // FindAll builds a new list holding only the stars not yet done.
            stars = stars.FindAll(delegate(Particle p1) { return !p1.isDone; });

            foreach (EnemyShip e in ships)
            {
                // Enemies update against the ally list before allies are pruned, while allies
                // below get the enemy list already pruned this frame.
                e.Update(gametime, camera, player, allyShips, rand, size, device, sound);
            }
            // A ship is removed once armor is 0 or below; shields play no part here.
            ships = ships.FindAll(delegate(EnemyShip e1) { return e1.armor > 0; });

            foreach (FriendlyShip f in allyShips)
            {
                f.Update(gametime, camera, player, ships, rand, size, device, sound);
            }
            allyShips = allyShips.FindAll(delegate(FriendlyShip e1) { return e1.armor > 0; });

            foreach (Debris d in debris)
            {
                d.Update();
            }
            debris = debris.FindAll(delegate(Debris e1) { return e1.armor > 0; });

            foreach (Waypoint w in wayPoints)
            {
                w.Update(player);
            }
            // Waypoints are only added while loading, so maxWayPoints minus wayPoints.Count is how
            // many have been reached.
            wayPoints = wayPoints.FindAll(delegate(Waypoint e1) { return !e1.isReached; });

            //Saving values for the fading back effect
            if (glowDirection == 1) glow--;
            if (glowDirection == -1) glow++;
            // Glow runs 255 down to 0, then back to 255, flipping direction at each end, so one
            // full cycle takes 510 calls.
            if (glow >= 255 || glow <= 0)
                glowDirection *= -1;
        }

        /// <summary>
        /// Background, offset by the player's position on the map.
        /// </summary>
        /// <param name="batch">Necessary for 2D drawing.</param>
        /// <param name="player">Reference to the player.</param>
        public void DrawBkg(SpriteBatch batch, Ship player)
        {
            // Scales map units to background pixels, 480 across X and 360 across Z; with size.X
            // 4800 the factor is 0.1, so a player at X 1000 shifts the background 100 pixels left.
            Vector2 bkgSize = new Vector2(480.0f / size.X, 360.0f / size.Z);
            Vector2 playerPos = new Vector2(bkgSize.X * player.pos.X, bkgSize.Y * player.pos.Z);
            // Draws a fixed 1280 by 960 region of bkg at the negated offset, so the image scrolls
            // against the player's movement.
            batch.Draw(bkg, -playerPos, new Rectangle(0, 0, 1280, 960), Color.White);
        }

        /// <summary>
        /// Draws the map.
        /// </summary>
        /// <param name="camera">Reference to the camera.</param>
        /// <param name="device">Graphics Device.</param>
        /// <param name="player">Reference to the player.</param>
        public void Draw(Camera camera, GraphicsDevice device, Ship player)
        {
            // Only debris and ships within IsOnScreen's 700-unit radius of the player are drawn;
            // waypoints and stars are always drawn.
            foreach (Debris d in debris)
            {
                if (IsOnScreen(player.pos, d.pos))
                    d.Draw(camera, player);
            }

            foreach (EnemyShip e in ships)
            {
                if (IsOnScreen(player.pos, e.pos))
                    e.Draw(camera, player);
            }
            foreach (FriendlyShip fs in allyShips)
            {
                if (IsOnScreen(player.pos, fs.pos))
                    fs.Draw(camera, player);
            }
            // Player weapons are drawn after the ships and before the waypoints and stars.
            player.DrawWeapons(camera);
            foreach (Waypoint w in wayPoints)
            {
                w.Draw(camera, player);
            }
            foreach (Particle p in stars)
            {
                // Every star uses the map's shared particle model and texture, so both must be
                // loaded.
                p.Draw(camera, particleModel, particleTex);
            }
        }

        /// <summary>
        /// Draws the four borders around the edges of the map.
        /// </summary>
        /// <param name="batch">Necessary for 2D drawing.</param>
        /// <param name="camera">Reference to the camera.</param>
        /// <param name="device">Graphics Device.</param>
        /// <param name="player">Reference to the player.</param>
        public void DrawBorders(SpriteBatch batch, Camera camera, GraphicsDevice device, Ship player)
        {
            //  draws borders
            Matrix[] transforms = new Matrix[borderModel.Bones.Count];
            // One border mesh is drawn four times, and each effect is set up again before every
            // draw because mesh.Draw uses whatever state the effects hold.
            borderModel.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in borderModel.Meshes)
            {
                // The foreach casts each effect to BasicEffect, so a model with another effect
                // type throws InvalidCastException.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true; //So the model gets textured
                    // A strip 4 units wide stretched along the Z extent at X 0.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(new Vector3(4, 1, size.Z)) * Matrix.CreateTranslation(new Vector3(0, 0, 0));
                    effect.View = camera.viewMatrix;
                    // A 45 degree field of view with near plane 1 and far plane 2000, so border
                    // parts more than 2000 units from the camera are clipped.
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 2000.0f);
                    effect.Texture = particleTex;
                }
                mesh.Draw();

                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true; //So the model gets textured
                    // A strip 4 units deep stretched along the X extent at Z 0.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(new Vector3(size.X, 1, 4)) * Matrix.CreateTranslation(new Vector3(0, 0, 0));
                    effect.View = camera.viewMatrix;
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 2000.0f);
                    effect.Texture = particleTex;
                }
                mesh.Draw();

                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true; //So the model gets textured
                    // The same strip as the first, moved to X = size.X - 4, opposite it.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(new Vector3(4, 1, size.Z)) * Matrix.CreateTranslation(new Vector3(size.X - 4, 0, 0));
                    effect.View = camera.viewMatrix;
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 2000.0f);
                    effect.Texture = particleTex;
                }
                mesh.Draw();

                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.TextureEnabled = true; //So the model gets textured
                    // The same strip as the second, moved to Z = size.Z - 4 after truncating
                    // size.Z to an integer.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateScale(new Vector3(size.X, 1, 4)) * Matrix.CreateTranslation(new Vector3(0, 0, (int)size.Z - 4));
                    effect.View = camera.viewMatrix;
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 2000.0f);
                    effect.Texture = particleTex;
                }
                mesh.Draw();
            }
        }

        public bool IsOnScreen(Vector3 source, Vector3 position)
        {
            // Strictly closer than 700 units counts as on screen; a point exactly 700 away does
            // not.
            return Vector3.Distance(source, position) < 700;
        }

    }
}
