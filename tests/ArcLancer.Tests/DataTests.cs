/*
 * Checks the game data against the code that reads it: every name the source passes to a data
 * constructor or GetAchievement must exist in the database, every mission must launch with a
 * usable map, and every sound cue named in code or data must play. Source gathers the text of all
 * .cs files under src and scans it with regular expressions, and Names reads the first tab column
 * of a database file. All tests drive the one game the fixture shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ArcLancer;
using Microsoft.Xna.Framework;
using SpaceAdventure;
using Xunit;

namespace ArcLancer.Tests
{
    public class DataTests : GameTest
    {
        public DataTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Skips the header line, then keeps the first tab-separated field of each line; a blank
        /// line yields an empty name.
        /// </summary>
        static List<string> Names(string file)
        {
            List<string> names = new List<string>();
            StreamReader reader = new StreamReader(file);
            reader.ReadLine();
            while (!reader.EndOfStream)
            {
                names.Add(reader.ReadLine().Split('\t')[0]);
            }
            reader.Close();
            return names;
        }

        /// <summary>
        /// RepoFile climbs from the build folder to the one holding src, so this scans the sources
        /// themselves.
        /// </summary>
        static string Source()
        {
            string text = "";
            foreach (string file in Directory.GetFiles(RepoFile("src"), "*.cs", SearchOption.AllDirectories))
            {
                text += File.ReadAllText(file);
            }
            return text;
        }

        [Fact]
        public void EveryNameTheCodeConstructsIsInTheData()
        {
            // Matches only a constructor call whose single argument is a string literal: new
            // Ship("Shark Z-500") gives group 1 "Ship" and group 2 "Shark Z-500"; calls passing a
            // variable are not matched.
            MatchCollection names = Regex.Matches(Source(), "new (Mission|Mail|Ship|SupportAbility|Credits)\\(\"([^\"]+)\"\\)");
            // Keeps the loop from passing on an empty match list should the pattern stop matching.
            Assert.True(names.Count > 80);
            foreach (Match name in names)
            {
                string n = name.Groups[2].Value;
                switch (name.Groups[1].Value)
                {
                    // A mission counts as found when its map loads and names a music cue.
                    case "Mission": Assert.NotEmpty(new Map(new Mission(n).levelMap).music); break;
                    case "Mail": Assert.NotEmpty(new Mail(n).text); break;
                    case "Ship": Assert.Equal(n, new Ship(n).name); break;
                    case "SupportAbility": Assert.Equal(n, new SupportAbility(n).name); break;
                    case "Credits": Assert.NotEmpty(new Credits(n).lines); break;
                }
            }
            // The medals must be loaded before Medal can look up any handle.
            game.LoadAchievements();
            foreach (Match name in Regex.Matches(Source(), "GetAchievement\\(\"([^\"]+)\""))
            {
                Assert.NotNull(Medal(name.Groups[1].Value));
            }
        }

        [Fact]
        public void EveryMissionLaunchesWithItsMapAndContent()
        {
            game.missions.Clear();
            foreach (string name in Names("Data/Database/Missions.txt"))
            {
                game.missions.Add(new Mission(name));
            }
            // 30 is the number of missions listed in Missions.txt.
            Assert.Equal(30, game.missions.Count);
            // Opens the file unshared and closes it at once, so the test throws here if the file
            // cannot be opened that way, as while a reader above still holds it.
            new FileStream("Data/Database/Missions.txt", FileMode.Open, FileAccess.Read, FileShare.None).Close();
            for (int i = 0; i < game.missions.Count; i++)
            {
                game.LaunchMission(i);
                Assert.NotNull(game.map.bkg);
                // A launched map must hold at least one ship or waypoint.
                Assert.True(game.map.ships.Count + game.map.wayPoints.Count > 0);
                game.missions[i].isActive = false;
            }
        }

        [Fact]
        public void EveryCueTheCodeAndDataPlayIsInTheSoundBank()
        {
            List<string> cues = new List<string>();
            // Collects the literal argument of PlayMusic, PlaySfx, PlayVoice and PlayBriefing
            // calls.
            foreach (Match cue in Regex.Matches(Source(), "Play(Music|Sfx|Voice|Briefing)\\(\"([^\"]+)\"\\)"))
            {
                cues.Add(cue.Groups[2].Value);
            }
            foreach (string name in Names("Data/Database/Missions.txt"))
            {
                Mission mission = new Mission(name);
                Map map = new Map(mission.levelMap);
                cues.Add(mission.briefingAudio);
                cues.Add(map.music);
                // A copy, so adding the allies leaves map.ships as loaded.
                List<Ship> ships = new List<Ship>(map.ships);
                ships.AddRange(map.allyShips);
                foreach (Ship ship in ships)
                {
                    foreach (Weapon w in ship.weapons)
                    {
                        cues.Add(w.fireSound);
                    }
                    if (ship.pilot != null)
                    {
                        cues.AddRange(ship.pilot.lockOnSounds);
                        cues.AddRange(ship.pilot.killShotSounds);
                        cues.AddRange(ship.pilot.ejectSounds);
                    }
                }
            }
            foreach (string name in Names("Data/Database/Ships.txt"))
            {
                foreach (Weapon w in new Ship(name).weapons)
                {
                    cues.Add(w.fireSound);
                }
            }
            foreach (string name in Names("Data/Database/Mails.txt"))
            {
                cues.Add(new Mail(name).voice);
            }
            // Empty names stand for no sound and are dropped before the check.
            cues.RemoveAll(c => c == "");
            foreach (string cue in cues)
            {
                // Every cue, whatever its kind, is played through PlayMusic and must be playing
                // right after.
                game.sound.PlayMusic(cue);
                Assert.True(game.sound.bgm.IsPlaying, cue);
            }
            game.sound.StopMusic();

            game.sound.sfx.Clear();
            // Two cues taken from the bank but never played; one Update must remove both from the
            // list.
            game.sound.sfx.Add(game.sound.sound_bank.GetCue("Decision"));
            game.sound.sfx.Add(game.sound.sound_bank.GetCue("Decision"));
            game.sound.Update(new GameTime());
            Assert.Empty(game.sound.sfx);
            // Twenty calls leave exactly maxSfx cues, so the list stops growing at that size.
            for (int i = 0; i < 20; i++)
            {
                game.sound.PlaySfx("Decision");
            }
            Assert.Equal(game.sound.maxSfx, game.sound.sfx.Count);
        }
    }
}
