/*
 * Drives the menus the way a player would, tapping keys through the fixture's helpers, and checks
 * the state each screen changes: mail, equipping, the shop, talents, config, medals and save
 * slots. Each test starts from GameTest's fresh state, and most first call StartNewGame to reach
 * the hub. The row numbers given to OpenHub and Taps are positions in the menus as drawn, so
 * moving an entry shifts them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ArcLancer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SpaceAdventure;
using StarCrossII;
using Xunit;

namespace ArcLancer.Tests
{
    public class MenuTests : GameTest
    {
        public MenuTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void ReadingANewMailPlaysItsVoiceAndUnlocksItsMissionsOnce()
        {
            // One Down on the difficulty list picks Pilot, which leaves Main.difficulty at the 2
            // that Restart set.
            StartNewGame(1);
            // Added after the start, so it is the second mail and a single Down selects it.
            game.mails.Add(new Mail("Congratulations"));
            OpenHub(0);
            Tap(Keys.Down);
            Tap(Keys.Enter);
            // Layer 1 means the opened mail's page is showing.
            Assert.Equal(1, game.menu.layer);
            Assert.True(game.mails[1].isRead);
            Assert.True(game.sound.briefing.IsPlaying);
            Assert.Contains(game.missions, m => m.name == "Blinding Run");
            Assert.Contains(game.missions, m => m.name == "Battle Axe");
            int count = game.missions.Count;
            // Leaving and opening the same mail again must not add its missions a second time.
            Tap(Keys.Escape);
            Tap(Keys.Enter);
            Assert.Equal(1, game.menu.layer);
            Assert.Equal(count, game.missions.Count);
        }

        [Fact]
        public void AnEquippedShipFliesTheNextMissionAtItsLevel()
        {
            StartNewGame(1);
            // Level 3 is set on the owned copy only, and the launch must carry it over.
            game.ships.Add(new Ship("Shark Z-500") { level = 3 });
            OpenHub(2);
            Tap(Keys.Down);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            // The Enters on the hangar page must record the choice in system.selectedShip.
            Assert.Equal("Shark Z-500", game.system.selectedShip);
            Tap(Keys.Escape);
            LaunchFromMenu(0);
            Ship bought = new Ship("Shark Z-500");
            Assert.Equal("Shark Z-500", game.player.name);
            Assert.Equal(3, game.player.level);
            // Armor is truncated twice: (int)(maxArmor * (1 + percentChange * level)), then times
            // difficulty; with maxArmor 100 and percentChange 0.25 at level 3 that is 175, times 2
            // gives 350.
            Assert.Equal((int)((int)(bought.maxArmor * (1 + bought.percentChange * 3)) * Main.difficulty), game.player.maxArmor);
        }

        [Fact]
        public void TheShopSellsAShipForItsPriceAndUpgradesAnOwnedOne()
        {
            StartNewGame(1);
            game.storeShips.Add(new Ship("Shark Z-500"));
            // The added ship is store entry 1, reached by one Down.
            int price = game.storeShips[1].price;
            // One credit short: the purchase must be refused, leaving one ship and the credits
            // untouched.
            game.system.credits = price - 1;
            OpenHub(3);
            Tap(Keys.Down);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            Assert.Single(game.ships);
            Assert.Equal(price - 1, game.system.credits);
            // Exactly the price buys the ship and leaves 0 credits.
            game.system.credits = price;
            Tap(Keys.Enter);
            Assert.Equal(2, game.ships.Count);
            Assert.Equal(0, game.system.credits);
            // The Collector counter reads 2 after the purchase, matching the two ships now owned.
            Assert.Equal(2, Medal("Collector").variable);

            Tap(Keys.Up);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            // Half the price is taken with integer division before the 1.5 factor: a price of 1001
            // gives 500, then 750.
            int upgrade = (int)(game.storeShips[0].price / 2 * 1.5f);
            Assert.Equal(upgrade, game.menu.priceUpgrade);
            game.system.credits = upgrade;
            Tap(Keys.Enter);
            // An upgrade raises the store entry and the owned ship together, here from 1 to 2.
            Assert.Equal(2, game.storeShips[0].level);
            Assert.Equal(2, game.ships[0].level);
            Assert.Equal(0, game.system.credits);
        }

        [Fact]
        public void ATalentCostsItsPriceAndAppliesAtTheNextLaunch()
        {
            StartNewGame(1);
            SupportAbility thrust = game.abilities[0];
            // One credit short leaves the talent unbought.
            game.system.credits = thrust.cost - 1;
            OpenHub(4);
            Tap(Keys.Enter);
            Tap(Keys.Enter);
            Assert.False(thrust.isBought);
            // Paying the cost from cost + 1000 must leave exactly 1000.
            game.system.credits = thrust.cost + 1000;
            Tap(Keys.Enter);
            Assert.True(thrust.isBought);
            Assert.Equal(1000, game.system.credits);
            // A second Enter on a bought talent equips it.
            Tap(Keys.Enter);
            Assert.True(thrust.isEquipped);
            Tap(Keys.Escape);
            LaunchFromMenu(0);
            Ship plain = new Ship(game.player.name);
            // Expected speed is maxSpeed * (1 + percentChange) * value, compared to three
            // decimals: 10, 0.1 and 1.2 would give 13.2.
            Assert.Equal(plain.maxSpeed * (1 + plain.percentChange) * thrust.value, game.player.maxSpeed, 3);
        }

        [Fact]
        public void ConfigCyclesDifficultyMovesTheScreenAndTintsTheMenu()
        {
            StartNewGame(1);
            OpenHub(6);
            Taps(Keys.Down, 3);
            Tap(Keys.Enter);
            // Right cycles Pilot, Lancer, Rookie and back to Pilot; Left runs the other way.
            // Rookie sets difficulty 3 and Lancer sets 1.
            Tap(Keys.Right);
            Assert.Equal(Main.CurrentDifficulty.Lancer, Main.currentDifficulty);
            Tap(Keys.Right);
            Assert.Equal(Main.CurrentDifficulty.Rookie, Main.currentDifficulty);
            Assert.Equal(3, Main.difficulty);
            Tap(Keys.Right);
            Assert.Equal(Main.CurrentDifficulty.Pilot, Main.currentDifficulty);
            Tap(Keys.Left);
            Assert.Equal(Main.CurrentDifficulty.Rookie, Main.currentDifficulty);
            Tap(Keys.Left);
            Assert.Equal(Main.CurrentDifficulty.Lancer, Main.currentDifficulty);
            Assert.Equal(1, Main.difficulty);

            Tap(Keys.Escape);
            // Back at the top row, one Right and one Down each move the screen one pixel, giving
            // (1, 1).
            Taps(Keys.Up, 3);
            Tap(Keys.Enter);
            Tap(Keys.Right);
            Tap(Keys.Down);
            Assert.Equal(new Rectangle(1, 1, 800, 600), Main.screenSize);

            Tap(Keys.Escape);
            // On the color row, Down then Left picks a tint that sets the menu's green to 250 and
            // the font to (200, 255, 200).
            Taps(Keys.Down, 4);
            Tap(Keys.Enter);
            Tap(Keys.Down);
            Tap(Keys.Left);
            Assert.Equal(250, game.menu.menuColor.G);
            Assert.Equal(new Color(200, 255, 200), game.font.color);
        }

        [Fact]
        public void BackingOutOfASecondLevelPageKeepsTheFirstLevelAndResetsTheSecond()
        {
            StartNewGame(1);
            OpenHub(6);
            // After opening row 4 and moving two rows inside it, Escape returns to layer 0 with
            // row 4 kept and the inner position reset to zero.
            Taps(Keys.Down, 4);
            Tap(Keys.Enter);
            Taps(Keys.Down, 2);
            Tap(Keys.Escape);
            Assert.Equal(0, game.menu.layer);
            Assert.Equal(4, game.menu.pos[0].Y);
            Assert.Equal(Vector2.Zero, game.menu.pos[1]);
        }

        [Fact]
        public void AMedalUnlocksWithANoticeWhenItsVariableReachesItsGoal()
        {
            // No new game is started: medals are checked on every Update, even on the start
            // screen.
            Achievement collector = Medal("Collector");
            collector.variable = collector.variableGoal - 1;
            Step(1);
            Assert.False(collector.isUnlocked);
            collector.variable++;
            Step(1);
            Assert.True(collector.isUnlocked);
            Assert.Same(collector, game.achievementHandler.notice);
            Assert.True(game.achievementHandler.noticeTimer > 0);
            // 200 frames of 16 ms are 3200 ms, past the 3000 ms notice, and the timer is clamped
            // to 0.
            Step(200);
            Assert.Equal(0, game.achievementHandler.noticeTimer);
        }

        [Fact]
        public void DataSaveListsTheSlotAndOnlyTheFullGameLoadsItBack()
        {
            // Two Downs pick Lancer, which the loaded game must restore.
            StartNewGame(2);
            game.system.credits = 4321;
            game.mails.Add(new Mail("Congratulations"));
            // Reaching the goal unlocks the medal on the next Update, before the save.
            Medal("Collector").variable = Medal("Collector").variableGoal;
            OpenHub(7);
            Tap(Keys.Enter);
            Assert.Equal(4321, game.system.saveFiles[0].credits);
            // Slot 0 holds play time after saving, while slot 1, never written, still reads 0.
            Assert.NotEqual(0, game.system.saveFiles[0].gametime);
            Assert.Equal(0, game.system.saveFiles[1].gametime);

            // Restart reloads content but leaves the save files, so the medal is locked again
            // until loaded.
            Restart();
            Assert.False(Medal("Collector").isUnlocked);
            Tap(Keys.Space);
            Tap(Keys.Down);
            // In trial mode the title stays on its hub; only after trial mode is turned off does
            // Enter reach the loading list.
            Tap(Keys.Enter);
            Assert.Equal(Title.CurrentState.Hub, game.title.currentState);
            Guide.SimulateTrialMode = false;
            Tap(Keys.Enter);
            Assert.Equal(Title.CurrentState.Loading, game.title.currentState);
            Assert.Equal(4321, game.system.saveFiles[0].credits);
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Menu, Main.currentState);
            Assert.Equal(4321, game.system.credits);
            Assert.Equal(Main.CurrentDifficulty.Lancer, Main.currentDifficulty);
            Assert.Contains(game.mails, m => m.name == "Congratulations");
            Assert.True(Medal("Collector").isUnlocked);
        }

        [Fact]
        public void ABrokenSaveIsNotLoadedAndEverySlotCanStillBeSavedOver()
        {
            // On Linux LocalApplicationData follows XDG_DATA_HOME, which the fixture set to its
            // temp folder, so these files land where the game reads its slots and are removed by
            // the next test's setup.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ArcLancer", Main.storagePath, "SavedGames");
            Directory.CreateDirectory(folder);
            // Neither file can be read as a save: slot 0 ends in a non-number line, slot 1 holds
            // only that line.
            File.WriteAllText(Path.Combine(folder, "system_0.tea"), "1\n1\n1\n50\nx\n");
            File.WriteAllText(Path.Combine(folder, "system_1.tea"), "x\n");
            Tap(Keys.Space);
            Tap(Keys.Down);
            Guide.SimulateTrialMode = false;
            Tap(Keys.Enter);
            Assert.Equal(Title.CurrentState.Loading, game.title.currentState);
            // The unreadable slot must not load: the game returns to the title with only the first
            // mission.
            Tap(Keys.Enter);
            Assert.Equal(Main.CurrentState.Title, Main.currentState);
            Assert.Equal("Fitness Test", Assert.Single(game.missions).name);

            game.system.credits = 77;
            // Saving slot 2 with an empty ability list must throw; the loop below then writes
            // every slot, the two unreadable ones included.
            Assert.ThrowsAny<Exception>(() => game.system.Save(2, ref game.container, game.deviceManager, game.menu, game.missions, game.ships, game.mails, game.storeShips, new List<SupportAbility>()));
            for (int slot = 0; slot < 3; slot++)
            {
                game.system.Save(slot, ref game.container, game.deviceManager, game.menu, game.missions, game.ships, game.mails, game.storeShips, game.abilities);
            }
            // Reading the slot list back shows the same 77 credits in slots 0 to 2.
            game.system.LoadSaveFiles(ref game.container, game.deviceManager);
            Assert.All(game.system.saveFiles.GetRange(0, 3), s => Assert.Equal(77, s.credits));
        }
    }
}
