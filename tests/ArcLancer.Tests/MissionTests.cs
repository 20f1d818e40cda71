/*
 * Drives mission play end to end through the shared game fixture. Some tests start a game, launch
 * a mission from the menu, feed held or tapped keys frame by frame, and then check game state,
 * points, mail, medals and saves. Other tests build Mission, Map, ship and Particle objects
 * directly and call their Update or targeting methods, which checks win and failure rules, start
 * positions, target choice and bullet flight without the menu. FirstMission picks those missions
 * from the mission database by their rules, so the tests follow the data file rather than fixed
 * mission names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AdventureRpg;
using ArcLancer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;
using Xunit;

namespace ArcLancer.Tests
{
    public class MissionTests : GameTest
    {
        public MissionTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Each call builds a fresh GameTime with zero total time and 16 ms elapsed, roughly one
        /// frame at 60 frames per second, for the Update calls that take a GameTime directly.
        /// </summary>
        GameTime Frame()
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
        }

        /// <summary>
        /// Reads Data/Database/Missions.txt line by line and returns the first Mission whose rule
        /// holds, building each candidate from the first tab-separated field of its line. It throws
        /// InvalidDataException when no line matches.
        /// </summary>
        static Mission FirstMission(Func<Mission, bool> rule)
        {
            StreamReader reader = new StreamReader("Data/Database/Missions.txt");
            // The first line is read and dropped before the loop, so it is never turned into a
            // Mission.
            reader.ReadLine();
            while (!reader.EndOfStream)
            {
                Mission mission = new Mission(reader.ReadLine().Split('\t')[0]);
                if (rule(mission))
                {
                    reader.Close();
                    return mission;
                }
            }
            throw new InvalidDataException("no such mission");
        }

        [Fact]
        public void ALaunchedMissionFliesAndAShotKillsAnEnemyForPoints()
        {
            StartNewGame(1);
            Mission mission = LaunchFromMenu(0);
            Assert.Equal(Main.CurrentState.Mission, Main.currentState);
            Assert.Equal(game.map.startPos, game.player.pos);
            EnemyShip enemy = game.map.ships[0];
            // The enemy is put 100 units along +Z from the player, stops accelerating, and keeps
            // no shields and 1 armor, so a single hit from the held Space key is expected to
            // destroy it within the 600-frame cap.
            enemy.pos = game.player.pos + new Vector3(0, 0, 100);
            enemy.accel = 0;
            enemy.shields = 0;
            enemy.armor = 1;

            HoldUntil(() => !game.map.ships.Contains(enemy), 600, Keys.Space, Keys.Escape);
            Assert.DoesNotContain(enemy, game.map.ships);
            // The kill must award exactly the enemy's point value, leave one counter whose text is
            // that value, and raise the Rookie Pilot medal's variable to 1.
            Assert.Equal(enemy.pointValue, mission.currentPoints);
            Assert.Equal(enemy.pointValue.ToString(), Assert.Single(mission.counters).text);
            Assert.Equal(1, Medal("Rookie Pilot").variable);
        }

        [Fact]
        public void AWonMissionPaysItsRewardUnlocksAndAutosavesInTheFullGame()
        {
            // Trial mode is switched off before the game starts because this test checks the
            // autosave that its name ties to the full game.
            Guide.SimulateTrialMode = false;
            StartNewGame(1);
            Mission mission = LaunchFromMenu(0);
            // With every enemy removed, the wait is for the won flag while the game still shows
            // the Mission state, and Enter then leaves for the menu.
            game.map.ships.Clear();
            HoldUntil(() => mission.won && Main.currentState == Main.CurrentState.Mission, 100, Keys.Escape);
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Menu, Main.currentState);
            Assert.Equal(mission.rewardCredits, game.system.credits);
            Assert.True(mission.isVr);
            Assert.Contains(game.mails, m => m.name == "Congratulations");
            Assert.Contains(game.mails, m => m.name == "Appointment");
            // One more frame is stepped before the medal check, so the unlock is not expected on
            // the same frame that returns to the menu.
            Step(1);
            Assert.True(Medal("New Talent").isUnlocked);
            // The save files are reloaded from the container, so the check reads the credits that
            // were written rather than the ones in memory.
            game.system.LoadSaveFiles(ref game.container, game.deviceManager);
            Assert.Equal(mission.rewardCredits, game.system.saveFiles[0].credits);
        }

        [Fact]
        public void OneFrameClearsEveryFinishedThrustAndCounterAndBouncesAnEnemyOffDebris()
        {
            StartNewGame(1);
            Mission mission = LaunchFromMenu(0);
            EnemyShip enemy = game.map.ships[0];
            FriendlyShip ally = new FriendlyShip("Lancer Wing");
            game.map.allyShips.Add(ally);
            Ship[] ships = { game.player, enemy, ally };
            // Each of the three ships gets two finished thrust particles, and one counter with
            // lifetime 1000 is added per ship, which gives three counters that a single frame is
            // expected to clear.
            foreach (Ship ship in ships)
            {
                ship.thrusts.Add(new Particle { isDone = true });
                ship.thrusts.Add(new Particle { isDone = true });
                mission.counters.Add(new Counter("5", Vector2.Zero, Color.White, Vector2.Zero, Vector3.Zero) { lifetime = 1000 });
            }
            // The enemy is placed 300 units along -Z from the player with a 16-radius collision
            // sphere and some speed. Its bullets are cleared, and a rock is set 8 units to its
            // side on X, so only contact with the enemy can give the debris speed.
            enemy.pos = game.player.pos + new Vector3(0, 0, -300);
            enemy.collision = new BoundingSphere(enemy.pos, 16);
            enemy.currentSpeed = 2;
            enemy.weapons.ForEach(w => w.bullets.Clear());
            Debris junk = new Debris(10, "Rock", "Rock", enemy.pos + new Vector3(8, 0, 0), game.map.rand, 8);
            game.map.debris.Add(junk);

            Step(1);
            foreach (Ship ship in ships)
            {
                Assert.DoesNotContain(ship.thrusts, p => p.isDone);
            }
            Assert.Empty(mission.counters);
            // The debris having a nonzero speed after one frame is the sign that the enemy bounced
            // off it.
            Assert.NotEqual(Vector3.Zero, junk.speed);
        }

        [Fact]
        public void PauseResumesAndSelfDestructEndsInGameOver()
        {
            StartNewGame(1);
            LaunchFromMenu(0);
            // One frame after launch the game is expected to be in Pause, and Escape resumes the
            // mission.
            Step(1);
            Assert.Equal(Main.CurrentState.Pause, Main.currentState);
            Tap(Keys.Escape);
            Assert.Equal(Main.CurrentState.Mission, Main.currentState);
            // Holding Delete is the self-destruct input. Enter from Game Over returns to the menu
            // hub.
            HoldUntil(() => Main.currentState == Main.CurrentState.GameOver, 100, Keys.Delete);
            Assert.Equal(Main.CurrentState.GameOver, Main.currentState);
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Menu, Main.currentState);
            Assert.Equal(Menu.CurrentState.Hub, game.menu.currentState);

            // A second run checks the other exit: Escape from Game Over goes to the title instead.
            LaunchFromMenu(0);
            HoldUntil(() => Main.currentState == Main.CurrentState.GameOver, 100, Keys.Delete);
            Tap(Keys.Escape);
            Assert.Equal(Main.CurrentState.Title, Main.currentState);
        }

        [Fact]
        public void TheLastMissionRollsTheEndCreditsThenUnlocksNewGamePlus()
        {
            StartNewGame(1);
            // The final mission is added as the second entry, so index 1 launches it.
            game.missions.Add(new Mission("Old God Awakened"));
            Mission last = LaunchFromMenu(1);
            // With ships and waypoints cleared the test expects a win. Enter then starts the
            // credits, which have up to 5000 frames to return to the menu.
            game.map.ships.Clear();
            game.map.wayPoints.Clear();
            HoldUntil(() => last.won && Main.currentState == Main.CurrentState.Mission, 100, Keys.Escape);
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Credits, Main.currentState);
            Assert.Contains(game.mails, m => m.name == "Savior");
            HoldUntil(() => Main.currentState != Main.CurrentState.Credits, 5000);
            Assert.Equal(Main.CurrentState.Menu, Main.currentState);
            Step(1);
            Assert.True(Medal("New Game Plus").isUnlocked);
        }

        [Fact]
        public void WaypointsTargetsAndAlliesEndTheMissionAsItsRulesSay()
        {
            // Each block finds a mission by its success or failure rule and builds its map
            // directly, so these checks run without the menu or the main loop.
            Mission reach = FirstMission(m => m.success == Mission.Success.ReachAllWaypoints);
            Map map = new Map(reach.levelMap);
            Assert.NotEmpty(map.wayPoints);
            // This loop walks a copy because map.Update removes each reached waypoint from
            // map.wayPoints. Before each move the mission must still be unwon, and the player is
            // then placed 20 units from the waypoint on X, which must count as reached.
            foreach (Waypoint w in new List<Waypoint>(map.wayPoints))
            {
                reach.Update(Frame(), PlayerIndex.One, game.player, map);
                Assert.False(reach.won);
                game.player.pos = w.pos + new Vector3(20, 0, 0);
                map.Update(Frame(), game.camera, game.player, game.GraphicsDevice, game.sound);
                Assert.DoesNotContain(w, map.wayPoints);
            }
            reach.Update(Frame(), PlayerIndex.One, game.player, map);
            Assert.True(reach.won);

            Mission targets = FirstMission(m => m.success == Mission.Success.DestroyAllTargets);
            map = new Map(targets.levelMap);
            // Each target's armor is zeroed only after that step's check, so the win can only come
            // from the final map and mission update after the loop.
            foreach (Waypoint w in map.wayPoints)
            {
                game.player.pos = w.pos;
                map.Update(Frame(), game.camera, game.player, game.GraphicsDevice, game.sound);
                targets.Update(Frame(), PlayerIndex.One, game.player, map);
                Assert.False(targets.won);
                w.target.armor = 0;
            }
            map.Update(Frame(), game.camera, game.player, game.GraphicsDevice, game.sound);
            targets.Update(Frame(), PlayerIndex.One, game.player, map);
            Assert.True(targets.won);

            Mission escort = FirstMission(m => m.failure == Mission.Failure.AllyBossDestroyed);
            map = new Map(escort.levelMap);
            escort.Update(Frame(), PlayerIndex.One, game.player, map);
            Assert.False(escort.failed);
            // Removing every boss ally from the map must set failed on the next update.
            map.allyShips.RemoveAll(f => f.isBoss);
            escort.Update(Frame(), PlayerIndex.One, game.player, map);
            Assert.True(escort.failed);

            Mission timed = FirstMission(m => m.failure == Mission.Failure.OverTimeLimit);
            map = new Map(timed.levelMap);
            // Sets minutes to (missionCounter + 1) * 1000, for example 3000 when missionCounter is
            // 2, which the test expects to put the mission over its time limit on the next update.
            timed.minutes = (timed.missionCounter + 1) * 1000;
            timed.Update(Frame(), PlayerIndex.One, game.player, map);
            Assert.True(timed.failed);
        }

        [Fact]
        public void AWestStartPutsThePlayerOnTheLowXSideAsTheWestCornersDo()
        {
            // The HiddenTreasure map is expected to start the player at X 100, Y 0 and halfway
            // along the map's Z size.
            Map west = new Map("HiddenTreasure");
            Assert.Equal(new Vector3(100, 0, west.size.Z / 2), west.startPos);
        }

        [Fact]
        public void ShipsOnNearestAimAtTheClosestShipWhateverItsDirection()
        {
            FriendlyShip ally = new FriendlyShip("Lancer Wing");
            ally.targetBehavior = Ship.TargetingBehavior.Nearest;
            EnemyShip far = new EnemyShip("Xeno Stinger");
            // The far enemy sits about 781 units away and the near one 100 units away, in
            // different directions, so Nearest must choose by distance alone.
            far.pos = ally.pos + new Vector3(-600, 0, -500);
            EnemyShip near = new EnemyShip("Xeno Stinger");
            near.pos = ally.pos + new Vector3(100, 0, 0);
            ally.ChooseTarget(new List<EnemyShip> { far, near });
            Assert.Same(near, ally.currentTarget);

            // The roles are then reversed. The enemy chooses among the player at about 707 units
            // and two allies at about 781 and 100 units, and it must pick the wingman.
            far.targetBehavior = Ship.TargetingBehavior.Nearest;
            FriendlyShip wingman = new FriendlyShip("Lancer Wing");
            ally.pos = far.pos + new Vector3(-600, 0, -500);
            wingman.pos = far.pos + new Vector3(100, 0, 0);
            game.player.pos = far.pos + new Vector3(-500, 0, -500);
            far.ChooseTarget(game.player, new List<FriendlyShip> { ally, wingman });
            Assert.Same(wingman, far.currentTarget);
        }

        [Fact]
        public void BulletsFlyForTheirRangeAndHomingOnesTurnToTheirTarget()
        {
            // Both bullets start with speed 10 along Z. Their construction differs only in the
            // third argument, 0 for the straight bullet and 0.2 for the homing one.
            Particle straight = new Particle(100, 10, 0, Quaternion.Identity);
            straight.speed = new Vector3(0, 0, 10);
            Particle homing = new Particle(100, 10, 0.2f, Quaternion.Identity);
            homing.speed = new Vector3(0, 0, 10);
            Vector3 target = new Vector3(200, 0, 0);
            for (int i = 0; i < 6; i++)
            {
                straight.Update(Frame());
                homing.Update(Frame(), target);
            }
            // Six frames at 10 units each put the straight bullet at Z 60. The homing bullet must
            // have turned toward the target at X 200 while keeping a speed length of 10 to three
            // decimals.
            Assert.Equal(new Vector3(0, 0, 60), straight.pos);
            Assert.True(homing.pos.X > 20);
            Assert.Equal(10, homing.speed.Length(), 3);
            // The straight bullet is still alive after six updates and must be done after the
            // seventh.
            Assert.False(straight.isDone);
            straight.Update(Frame());
            Assert.True(straight.isDone);
        }
    }
}
