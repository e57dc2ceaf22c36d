/*
 * Checks player profile data against the shared GameManager data: a new profile's team, gold and
 * heroes, saving and reloading it, hero upgrades, gold clamping and opening a chest. xUnit builds
 * a new instance for each test. The constructor gives each test a fresh engine and its own
 * temporary player-prefs directory through UNITY_PLAYERPREFS_DIR, then creates the GameManager
 * whose data the assertions compare against. Dispose resets the engine, puts the variable back and
 * deletes the directory. The Cards helper builds chest entries whose card has random rarity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlayerChestTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives every test its own prefs folder, so profiles saved by one
        /// test are never read by another.
        /// </summary>
        readonly string prefsDir = Path.Combine(Path.GetTempPath(), "prefs-data-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read when the instance is built, before the constructor changes it, so Dispose can
        /// restore the earlier value, including null.
        /// </summary>
        readonly string oldPrefsDir = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_DIR");
        readonly GameData data;

        public PlayerChestTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(prefsDir);
            // The variable is set before the GameManager exists, so everything the game saves or
            // loads in this test goes to prefsDir.
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_DIR", prefsDir);
            new GameObject("GameManager").AddComponent<GameManager>();
            data = GameManager.Instance.data;
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_DIR", oldPrefsDir);
            // The recursive delete removes every profile the test saved.
            Directory.Delete(prefsDir, true);
        }

        /// <summary>
        /// qtd is a fixed amount, and min and max give a range. In the chest test, the gold entry
        /// has qtd 0 and range 10..20, and the player ends with gold in that range while the
        /// entry's qtd stays 0.
        /// </summary>
        static ChestCard Cards(CardType type, int content, int qtd, int min = 0, int max = 0)
        {
            return new ChestCard { qtd = qtd, qtdMin = min, qtdMax = max, card = new Card { rarity = CardRarity.Random, type = type, content = content } };
        }

        [Fact]
        public void NewProfileSavesAndLoadsWithGrantedHeroes()
        {
            Player p = new Player();
            p.SetNewPlayer("p1", "Ann");

            // A brand-new profile holds three heroes with ids 1, 2 and 3 in the team, 500 gold and
            // no chests.
            Assert.Equal(new List<int> { 1, 2, 3 }, p.preferences.selectCharacters);
            Assert.Equal(3, p.characters.Count);
            Assert.Equal(500, p.gold);
            Assert.Empty(p.chests);

            Player.SaveLocalPlayer(p);
            Player loaded = Player.GetLocalPlayer("p1", "Ann");

            Assert.Equal("Ann", loaded.name);
            Assert.Equal(500, loaded.gold);
            // After a save and reload the profile lists five heroes, so heroes 4 and 5 are granted
            // on load, while the team still has three members.
            Assert.Equal(new List<int> { 1, 2, 3, 4, 5 }, loaded.characters.ConvertAll(c => c.characterId));
            Assert.Equal(3, loaded.preferences.selectCharacters.Count);
            // A granted hero starts with one enabled skill for each skill its data defines.
            Assert.Equal(data.GetCharacter(5).skills.Count, loaded.GetCharacter(5).enablesSkills.Count);

            // Slot 0 is replaced, not swapped: {1,2,3} becomes {4,2,3}.
            loaded.ToggleCharacterTeam(0, loaded.GetCharacter(4));
            Assert.Equal(new List<int> { 4, 2, 3 }, loaded.preferences.selectCharacters);
            Assert.Equal(4, loaded.GetSelectCharacter(0).characterId);
        }

        [Fact]
        public void UpgradePaysNextStepAndGoldStopsAtZero()
        {
            // An id with no saved profile still yields a player with the 500 starting gold that
            // the next assertion subtracts from.
            Player p = Player.GetLocalPlayer("p2", "Bob");
            PlayerCharacter knight = p.GetCharacter(1);
            knight.cardsCount = 5;

            p.BuyCharacterUpgrade(knight);

            // Going from level 1 to level 2 pays upgrades[1], not upgrades[0], in both gold and
            // cards.
            CharacterUpgrade paid = data.GetCharacter(1).upgrades[1];
            Assert.Equal(2, knight.level);
            Assert.Equal(500 - paid.goldCost, p.gold);
            Assert.Equal(5 - paid.cardCost, knight.cardsCount);

            // A loss larger than the balance leaves gold at 0, not negative.
            p.GoldImplement(-100000);
            Assert.Equal(0, p.gold);
        }

        [Fact]
        public void OpenChestGivesGoldDiamondsAndHeroes()
        {
            // The team holds heroes 1 and 2, but only hero 1 is owned.
            Player p = new Player { preferences = new PlayerPreferences { selectCharacters = new List<int> { 1, 2 } } };
            p.characters.Add(new PlayerCharacter { characterId = 1, level = 1, cardsCount = 0, enablesSkills = new List<int>() });
            Chest chest = new Chest { cards = new List<ChestCard> {
                Cards(CardType.Gold, 0, 0, 10, 20), Cards(CardType.Diamond, 0, 5), Cards(CardType.Character, 4, 3),
                Cards(CardType.Character, 1, 2), Cards(CardType.Character, 99, 1) } };

            // Traced: 5 diamonds go to diamonds. The unowned hero 4 receives 3 cards, ends with
            // cardsCount 2 and joins the team as {1,2,4}. The owned hero 1 keeps both of its
            // cards. Id 99 has no character data and is not added.
            ChestManager.OpenChest(p, chest);

            Assert.InRange(p.gold, 10, 20);
            Assert.Equal(0, chest.cards[0].qtd);
            Assert.Equal(5, p.diamonds);
            Assert.Equal(2, p.GetCharacter(4).cardsCount);
            Assert.Equal(2, p.GetCharacter(1).cardsCount);
            Assert.Null(p.GetCharacter(99));
            Assert.Equal(new List<int> { 1, 2, 4 }, p.preferences.selectCharacters);
        }
    }
}
