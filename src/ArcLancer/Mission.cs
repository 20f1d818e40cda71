/*
 * Tracks one mission's goal, its loss condition, its elapsed time and its on-screen status. A
 * mission is built either from fixed starter values or from one tab-separated row of the missions
 * table. That row sets the success and failure enums and the missionCounter time limit. Each
 * frame, Update advances the clock through UpdateTimer, sets won or failed from the player, the
 * map's ships, waypoints and allies, and ages the floating counters. Draw then reads those same
 * fields to lay out the timer, the score, one progress bar per active condition and the completion
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceAdventure;
using AdventureRpg;

namespace ArcLancer
{
    public class Mission
    {
        public enum Success
        {
            KillAllEnemies,
            ReachAllWaypoints,
            DestroyAllTargets,
            KillBoss,
            SurviveForTime
        }

        public enum Failure
        {
            None,
            AllAlliesDestroyed,
            AllyBossDestroyed,
            OverTimeLimit
        }
        public string name;
        /// <summary>
        /// Set by callers; when true the win screen pays half of rewardCredits.
        /// </summary>
        public bool isVr;
        public int rewardCredits;
        /// <summary>
        /// Overwritten with the score passed to Draw on every call, so the win screen shows the
        /// latest score.
        /// </summary>
        public int currentPoints;
        public int difficulty;
        public string levelMap;
        /// <summary>
        /// MM:SS text from UpdateTimer; it stays null until the first Update, and Draw shows an
        /// empty string in that case.
        /// </summary>
        public string timerString;
        public string briefingAudio;
        public string[] briefing;
        public Success success;
        public Failure failure;
        /// <summary>
        /// seconds, minutes and hours all count milliseconds: seconds wraps every minute, minutes
        /// wraps every hour and hours never wraps.
        /// </summary>
        public int seconds;
        public int minutes;
        public int hours;
        /// <summary>
        /// Floating counters drawn in 3D; Update removes each one once its lifetime reaches
        /// maxLifeTime.
        /// </summary>
        public List<Counter> counters = new List<Counter>();
        /// <summary>
        /// Update only ever sets failed and won to true, and both can become true in the same
        /// frame.
        /// </summary>
        public bool failed;
        public bool won;
        public bool isActive;
        /// <summary>
        /// Time limit in seconds for SurviveForTime and OverTimeLimit; with 90, the time tests in
        /// Update pass once minutes reaches 91000 ms.
        /// </summary>
        public int missionCounter;

        /// <summary>
        /// Starter values for use without the missions table; success and failure keep their
        /// defaults, KillAllEnemies and None, and briefing holds four null lines.
        /// </summary>
        public Mission()
        {
            name = "Starter Mission";
            levelMap = "StartSpace";
            rewardCredits = 100;
            difficulty = 1;
            briefing = new string[4];
        }
        /// <summary>
        /// Reads Data/Database/Missions.txt and uses the row whose first tab-separated column
        /// equals filename. Its columns are name, map, reward, difficulty, success, failure,
        /// missionCounter, briefing audio, and briefing lines joined by '#'.
        /// </summary>
        public Mission(string filename)
        {
            StreamReader reader = new StreamReader ("Data/Database/Missions.txt");
            // The first line is skipped before the search starts.
            reader.ReadLine();
            string[] stats = reader.ReadLine().Split('\t');
            // filename must match a row: past the last line ReadLine returns null and the Split
            // call throws.
            while (stats[0] != filename)
            {
                stats = reader.ReadLine().Split('\t');
            }
            name = stats[0];
            levelMap = stats[1];
            // int.Parse throws on non-numeric text in columns 2, 3 and 6.
            rewardCredits = int.Parse(stats[2]);
            difficulty = int.Parse(stats[3]);
            // Each name is compared with an enum member name; text matching none leaves success at
            // KillAllEnemies, its default.
            string success = stats[4];
            if (success == "KillAllEnemies")
            {
                this.success = Success.KillAllEnemies;
            }
            if (success == "DestroyAllTargets")
            {
                this.success = Success.DestroyAllTargets;
            }
            if (success == "ReachAllWaypoints")
            {
                this.success = Success.ReachAllWaypoints;
            }
            if (success == "KillBoss")
            {
                this.success = Success.KillBoss;
            }
            if (success == "SurviveForTime")
            {
                this.success = Success.SurviveForTime;
            }
            // Failure text matching no member leaves failure at None.
            string failure = stats[5];
            if (failure == "None")
            {
                this.failure = Failure.None;
            }
            if (failure == "AllAlliesDestroyed")
            {
                this.failure = Failure.AllAlliesDestroyed;
            }
            if (failure == "AllyBossDestroyed")
            {
                this.failure = Failure.AllyBossDestroyed;
            }
            if (failure == "OverTimeLimit")
            {
                this.failure = Failure.OverTimeLimit;
            }
            missionCounter = int.Parse(stats[6]);
            briefingAudio = stats[7];
            // For example, "Go north#Hold the gate" becomes two briefing lines.
            briefing = stats[8].Split('#');
            reader.Close();
        }

        /// <summary>
        /// Call once per frame before Draw. The win checks and the failure checks all run every
        /// frame, and none of them stops the others.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Ship player, Map map)
        {
            // The clock stops once won, which also freezes the time-based bars and the time tests
            // below.
            if (!won)
            {
                timerString = UpdateTimer(gametime);
            }
            if (player.armor <= 0)
            {
                failed = true;
            }
            if (success == Success.KillAllEnemies && map.ships.Count <= 0)
            {
                won = true;
            }
            if (success == Success.ReachAllWaypoints && map.wayPoints.Count <= 0)
            {
                won = true;
            }
            // DestroyAllTargets counts map.wayPoints just as ReachAllWaypoints does, so targets
            // live in the waypoint list.
            if ((success == Success.DestroyAllTargets) && (map.wayPoints.Count <= 0))
            {
                won = true;
            }
            if (success == Success.KillBoss)
            {
                bool bossesDown = true;
                // Every entry is cast to EnemyShip. An empty ship list leaves bossesDown true, so
                // the mission is won.
                foreach (EnemyShip ship in map.ships)
                {
                    if (ship.isBoss)
                    {
                        bossesDown = false;
                    }
                }
                if (bossesDown)
                {
                    won = true;
                }
            }
            // minutes holds milliseconds, so minutes / 1000 is whole seconds; with missionCounter
            // 90, integer division makes this true from 91000 ms.
            if (success == Success.SurviveForTime && (minutes / 1000 > missionCounter))
            {
                won = true;
            }
            // SurviveForTime also wins before the limit once the map has no ships and no waypoints
            // left.
            if (success == Success.SurviveForTime && (map.ships.Count <= 0 && map.wayPoints.Count <= 0))
            {
                won = true;
            }
            //Much needed updating clause for failing conditions below
            if (failure == Failure.AllAlliesDestroyed && map.allyShips.Count <= 0)
            {
                failed = true;
            }
            if (failure == Failure.AllyBossDestroyed)
            {
                bool bossesDown = true;
                // As in the boss check, an empty ally list counts as the ally boss being lost.
                foreach (FriendlyShip ship in map.allyShips)
                {
                    if (ship.isBoss)
                    {
                        bossesDown = false;
                    }
                }
                if (bossesDown)
                {
                    failed = true;
                }
            }
            // Same time test as SurviveForTime: with missionCounter 90, failed is set from 91000
            // ms.
            if (failure == Failure.OverTimeLimit && (minutes / 1000 > missionCounter))
            {
                failed = true;
            }
            // Counters advance before pruning, so one that reaches its lifetime this frame is
            // removed before Draw runs.
            foreach (Counter counter in counters)
            {
                counter.Update(gametime);
            }
            // Walks from the end so that removing an entry does not shift entries not yet checked.
            for (int i = counters.Count - 1; i >= 0; i--)
            {
                if (counters[i].lifetime >= counters[i].maxLifeTime)
                {
                    counters.Remove(counters[i]);
                }
            }
        }

        /// <summary>
        /// Draws screen-space HUD elements: timer and points boxes at the left, then one 400-pixel
        /// bar row per active condition from y 96, then the start banner or the completion screen.
        /// Last of all it draws the counters in 3D through the camera.
        /// </summary>
        public void Draw(SpriteBatch batch, Font font, SpaceAdventure.System system, int score, Texture2D boundary, bool started, Color menuColor, Camera camera, GraphicsDevice device, Ship player, Map map)
        {
            //Drawing display-time bar
            batch.Draw(boundary, new Rectangle(64, 96, 128, 32), new Color (255, 255, 255, 100));
            // The border is 8 pixels wider on each side than the translucent backing, so it frames
            // it.
            batch.Draw(system.borderTex, new Rectangle(56, 96, 144, 32), Color.White);
            font.Draw(batch, font.small, timerString ?? "", new Vector2(74, 100), Color.White);

            //Drawing current score bar
            currentPoints = score;
            batch.Draw(boundary, new Rectangle(64, 128, 128, 32), new Color(255, 255, 255, 100));
            batch.Draw(system.borderTex, new Rectangle(56, 128, 144, 32), Color.White);
            font.Draw(batch, font.small, "Points: " + currentPoints, new Vector2(74, 132), Color.White);

            // i is the bar row index, and each bar drawn adds one, so later bars stack 32 pixels
            // lower. For example, KillBoss with AllyBossDestroyed puts the ally bar at y 128.
            int healthAmount = 0, shieldAmount = 0, i = 0;
            if (success == Success.KillBoss)
            {
                // If several bosses remain, the last one in the list sets both widths; with none
                // left they stay 0. For example, maxArmor 200 and armor 50 gives 400/200*50 = 100
                // pixels.
                foreach (EnemyShip ship in map.ships)
                {
                    if (ship.isBoss)
                    {
                        healthAmount = (int)((400f / ship.maxArmor) * ship.armor);
                        shieldAmount = (int)((400f / ship.maxShields) * ship.shields);
                    }
                }
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, 400, 32), new Color(200, 150, 150));
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, healthAmount, 32), new Color(200, 50, 50));
                // Shields are drawn over armor, so armor shows only where it reaches past the
                // shield width.
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, shieldAmount, 32), new Color(50, 50, 200));
                batch.Draw(system.borderTex, new Rectangle(216, 96 + 32 * i, 416, 32), Color.White);
                font.Draw(batch, font.medium, "Boss: ", new Vector2(224, 96 + 48 * i), Color.White);
                i += 1;
            }
            if ((success == Success.DestroyAllTargets) || (success == Success.ReachAllWaypoints))
            {
                // The width shrinks as targets go: maxWayPoints 8 with 3 remaining gives 150
                // pixels.
                healthAmount = (int)((400f / map.maxWayPoints) * map.wayPoints.Count);
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, 400, 32), new Color(150, 150, 200));
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, healthAmount, 32), new Color(50, 50, 200));
                batch.Draw(system.borderTex, new Rectangle(216, 96 + 32 * i, 416, 32), Color.White);
                font.Draw(batch, font.medium, "Targets: " + map.wayPoints.Count, new Vector2(224, 96 + 32 * i), Color.White);
                i += 1;
            }
            if (success == Success.KillAllEnemies)
            {
                // Same scaling over maxEnemies: 10 at the start with 4 left gives 160 pixels.
                healthAmount = (int)((400f / map.maxEnemies) * map.ships.Count);
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, 400, 32), new Color(200, 150, 150));
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, healthAmount, 32), new Color(200, 50, 50));
                batch.Draw(system.borderTex, new Rectangle(216, 96 + 32 * i, 416, 32), Color.White);
                font.Draw(batch, font.medium, "Threats: " + map.ships.Count, new Vector2(224, 96 + 32 * i), Color.White);
                i += 1;
            }
            if (success == Success.SurviveForTime)
            {
                // Fills as time passes: missionCounter 120 and minutes 60000 give
                // 400/120*60000/1000 = 200 pixels, half the bar. The clamp holds the bar at 400
                // once the limit passes.
                healthAmount = (int)(400f / missionCounter * minutes / 1000f);
                if (healthAmount >= 400)
                {
                    healthAmount = 400;
                }
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, 400, 32), new Color(200, 150, 200));
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, healthAmount, 32), new Color(200, 50, 200));
                batch.Draw(system.borderTex, new Rectangle(216, 96 + 32 * i, 416, 32), Color.White);
                font.Draw(batch, font.medium, "Survive: ", new Vector2(224, 96 + 32 * i), Color.White);
                i += 1;
            }
            if (failure == Failure.OverTimeLimit)
            {
                // Same fill as the survival bar, here counting toward the failure limit.
                healthAmount = (int)(400f / missionCounter * minutes / 1000f);
                if (healthAmount >= 400)
                {
                    healthAmount = 400;
                }
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, 400, 32), new Color(200, 200, 150));
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, healthAmount, 32), new Color(200, 200, 50));
                batch.Draw(system.borderTex, new Rectangle(216, 96 + 32 * i, 416, 32), Color.White);
                font.Draw(batch, font.medium, "Time Remaining: ", new Vector2(224, 96 + 32 * i), Color.White);
                i += 1;
            }
            if (failure == Failure.AllyBossDestroyed)
            {
                foreach (FriendlyShip ship in map.allyShips)
                {
                    if (ship.isBoss)
                    {
                        // Scaled like the boss bar; the last ally boss in the list sets the
                        // widths.
                        healthAmount = (int)((400f / ship.maxArmor) * ship.armor);
                        shieldAmount = (int)((400f / ship.maxShields) * ship.shields);
                    }
                }
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, 400, 32), new Color(150, 200, 150));
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, healthAmount, 32), new Color(50, 200, 50));
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, shieldAmount, 32), new Color(50, 50, 200));
                batch.Draw(system.borderTex, new Rectangle(216, 96 + 32 * i, 416, 32), Color.White);
                font.Draw(batch, font.medium, "Ally: ", new Vector2(224, 96 + 32 * i), Color.White);
                i += 1;
            }
            if (failure == Failure.AllAlliesDestroyed)
            {
                // maxAllies 5 with 2 left gives 160 pixels.
                healthAmount = (int)((400f / map.maxAllies) * map.allyShips.Count);
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, 400, 32), new Color(200, 150, 150));
                batch.Draw(boundary, new Rectangle(224, 96 + 32 * i, healthAmount, 32), new Color(50, 200, 50));
                batch.Draw(system.borderTex, new Rectangle(216, 96 + 32 * i, 416, 32), Color.White);
                font.Draw(batch, font.medium, "Allies: ", new Vector2(224, 96 + 32 * i), Color.White);
                i += 1;
            }

            if (!won)
            {
                if (started)
                {
                    // hours counts milliseconds since the mission began and never wraps, so the
                    // banner shows only during the first 8000 ms after started is true.
                    if (hours <= 8000)
                    {
                        font.Draw(batch, font.xLarge, "Mission Start", new Vector2(192, 192));
                        // String concatenation prints the enum member name, for example KillBoss.
                        font.Draw(batch, font.large, "" + success, new Vector2(192, 256));
                    }
                }
            }
            if (won)
            {
                // Covers the whole 800x600 screen with the window texture tinted by menuColor.
                batch.Draw(system.windowTex, new Rectangle(0, 0, 800, 600), menuColor);
                font.Draw(batch, font.large, "Mission Complete!", new Vector2(224, 96));
                if (!isVr)
                {
                    font.Draw(batch, font.medium, "Credits Awarded: " + rewardCredits, new Vector2(256, 160));
                    font.Draw(batch, font.medium, "Points Earned: " + currentPoints, new Vector2(256, 192));
                    font.Draw(batch, font.medium, "Total Credits Earned: " + (currentPoints + rewardCredits), new Vector2(256, 256));
                }
                else
                {
                    // VR missions pay half the reward with integer division, so 150 becomes 75;
                    // points are still added in full.
                    font.Draw(batch, font.medium, "Credits Awarded: " + rewardCredits / 2, new Vector2(256, 160));
                    font.Draw(batch, font.medium, "Points Earned: " + currentPoints, new Vector2(256, 192));
                    font.Draw(batch, font.medium, "Total Credits Earned: " + (currentPoints + (rewardCredits / 2)), new Vector2(256, 256));
                }
                font.Draw(batch, font.medium, "Press Start To Finish", new Vector2(224, 320));
            }
            foreach (Counter counter in counters)
            {
                counter.DrawIn3D(batch, font, camera, device);
            }
        }

        /// <summary>
        /// Adds the frame's milliseconds to all three counters and formats minutes and seconds as
        /// MM:SS. For example, after 125500 ms, seconds has wrapped twice to 5500 and minutes is
        /// 125500, which gives "02:05".
        /// </summary>
        public string UpdateTimer(GameTime gametime)
        {
            string output = "";

            seconds += gametime.ElapsedGameTime.Milliseconds;
            // Subtracting, rather than zeroing, keeps the milliseconds that went past the minute
            // boundary.
            if (seconds > 60000)
            {
                seconds -= 60000;
            }

            minutes += gametime.ElapsedGameTime.Milliseconds;
            // minutes wraps the same way at the hour, so the MM field and the missionCounter tests
            // in Update cycle within one hour.
            if (minutes > 3600000)
            {
                minutes -= 3600000;
            }

            // hours never wraps; Draw uses it to time the start banner.
            hours += gametime.ElapsedGameTime.Milliseconds;
            
            // Pads to two digits, so 5 minutes becomes "05".
            if (minutes / 60000 < 10)
            {
                output += "0" + minutes / 60000;
            }
            else
            {
                output += minutes / 60000;
            }
            output += ":";
            if (seconds / 1000 < 10)
            {
                output += "0" + seconds / 1000;
            }
            else
            {
                output += seconds / 1000;
            }

            return output;
        }
    }
}
