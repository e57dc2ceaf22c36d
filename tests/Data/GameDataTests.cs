/*
 * Loads the shipped tables and hand-written rows under the de-DE culture, whose decimal comma
 * differs from the tables' dot. It checks what the JSON readers and GameDataUtils make of them:
 * character upgrades and skills, balancing values, skipped bad rows, stat, behaviour and break
 * cells, and skill descriptions with computed numbers. ShippedData loads GameData and then reads
 * the balancing and character tables into it in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TranslateGameDataUtils;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Loads the shipped data the way GameManager does.
    static class ShippedData
    {
        public static GameData Load()
        {
            GameData data = Resources.Load<GameData>("GameData");
            JsonReader.ReaderGameData(Resources.Load<TextAsset>("Tables/GameBalancing").text, data);
            JsonReader.ReaderCharacterData(Resources.Load<TextAsset>("Tables/Characters").text, data);
            return data;
        }
    }

    // On a device whose decimal separator is a comma: the tables' numbers are written with a dot.
    public class GameDataTests : IDisposable
    {
        /// <summary>
        /// The culture in use before the test, restored in Dispose.
        /// </summary>
        readonly CultureInfo culture = CultureInfo.CurrentCulture;

        public GameDataTests()
        {
            EngineHost.Reset();
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        }

        public void Dispose() { CultureInfo.CurrentCulture = culture; }

        [Fact]
        public void ShippedTablesLoad()
        {
            GameData data = ShippedData.Load();

            // Heroes 1 to 5 each have at least 3 skills that resolve and 10 upgrade steps.
            for (int id = 1; id <= 5; id++)
            {
                Character c = data.GetCharacter(id);
                Assert.Equal(id, c.id);
                Assert.True(c.skills.Count >= 3);
                Assert.All(c.skills, s => Assert.NotNull(data.GetSkill(s.skillId)));
                Assert.Equal(10, c.upgrades.Count);
            }
            // Hero 1's health cell is "300 [480]": step 0 is min, step 9 is max; step 1 costs its salary (30) and 2 cards.
            Character knight = data.GetCharacter(1);
            Assert.Equal(300, knight.upgrades[0].status.health);
            Assert.Equal(480, knight.upgrades[9].status.health);
            Assert.Equal(30, knight.upgrades[1].goldCost);
            Assert.Equal(2, knight.upgrades[1].cardCost);

            Assert.Equal("10", data.GetSkill(27).effects[1].indexs[0]);
            Assert.Equal(3, data.startChest.cards.FindAll(x => x.card.type == CardType.Character).Count);
            Assert.Equal(1000, data.rank.startRank);
            // The balancing values also show in static fields of the battle, AI and GUI classes.
            Assert.Equal(30f, BattleManager.maxTimeToPlay);
            Assert.Equal(1.5f, CharacterBehaviour.staticSkillMultiply);
            Assert.True(CharacterBehaviour.canWalkAndSkill);
            Assert.Equal(1f, AiBehaviour.aiSimulateTime);
            Assert.Equal(0.5f, GUIGameplayValueEffect.appearTime);
        }

        [Fact]
        public void BadRowsAreSkipped()
        {
            GameData data = ScriptableObject.CreateInstance<GameData>();
            // Slot {0} is the class and {1} the salary. Row 8 has class "Pirate" and row 9 the
            // salary "12" without brackets, so only row 7 is kept.
            string row = "\"CLASS_TYPE\":\"{0}\",\"CHARACTER\":\"X\",\"LORE\":\"\",\"POWER\":\"1 [2]\",\"AGILITY\":\"1 [2]\",\"HEALTH\":\"10 [20]\",\"SPEED\":\"2 [2]\",\"ATTACK\":\"1 [2]\",\"DEFENSE_P\":\"1 [2]\",\"DEFENSE_M\":\"1 [2]\",\"SALARY\":\"{1}\"";
            string skill = "\"TYPE\":\"Active\",\"NAME\":\"S\",\"LIMITED_TO\":\"7\",\"START_TURN\":\"0\",\"CHARGE_TURN\":\"1\",\"MAX_USED\":\"-1\",\"SEARCH_MODE\":\"Circle(true)\",\"RANGE\":\"1-1\",\"LENGHT\":\"0\",\"EFFECT_TYPE\":\"Physical\",\"BREAK_BEHAVIOURS\":\"\",\"DESCRIPTION\":\"\",\"BEHAVIOUR\":";
            string json = "{\"CHARACTERS\":["
                + "{\"ID\":\"7\"," + string.Format(row, "Warrior", "1 [2]") + "},"
                + "{\"ID\":\"8\"," + string.Format(row, "Pirate", "1 [2]") + "},"
                + "{\"ID\":\"9\"," + string.Format(row, "Mage", "12") + "}],"
                + "\"SKILLS\":[{\"ID\":\"1\"," + skill + "\"(Enemy,AttackBasic)[1,false]\"},"
                + "{\"ID\":\"2\"," + skill + "\"Enemy AttackBasic [1,false]\"}]}";

            JsonReader.ReaderCharacterData(json, data);

            Assert.Single(data.characters);
            // An unknown id gives a character with id -1, not null.
            Assert.Equal(-1, data.GetCharacter(8).id);
            Assert.Single(data.skills);
            Assert.Equal(1, data.GetCharacter(7).skills[0].skillId);
        }

        [Fact]
        public void ShippedSkillDescriptionHasNumbers()
        {
            GameData data = ShippedData.Load();
            CharacterBehaviour knight = new GameObject("knight").AddComponent<CharacterBehaviour>();
            // The stats of upgrade step 0.
            knight.statusBasic = data.GetCharacter(1).upgrades[0].status;
            knight.status = knight.statusBasic;

            // Attack 30 * 0.8, stun turns raw; rest heals 10% of 300.
            Assert.Equal("Bashes an adjacent enemy for 24 damage and stuns it for 1 turn.",
                GameDataUtils.GetSkillDescription(knight, knight, data.GetSkill("Shield Bash")));
            Assert.Equal("Ends the turn and recovers 10% of health (30 HP).",
                GameDataUtils.GetSkillDescription(knight, knight, data.GetSkill(27)));
        }

        [Fact]
        public void StatCellWithoutBracketsThrows()
        {
            // Stat cells must read "min [max]", so a bare "10" throws a FormatException or
            // subclass.
            Assert.ThrowsAny<FormatException>(() => GameDataUtils.GetCharacterStatusContent("10"));
        }

        [Fact]
        public void BehaviourCellReadsTargetTypeAsyncAndIndexs()
        {
            // Spaces inside the parentheses are trimmed, and the Async suffix sets isAsync and is
            // cut from the type. The trailing ";" adds no entry, and an effect without brackets
            // gets the indexs {""}.
            List<ActionEffect> list = GameDataUtils.GetBehaviourList("( Enemy, AttackBasicAsync)[1.5, true];(This,CleanStatusEffects);");

            Assert.Equal(2, list.Count);
            Assert.True(list[0].isAsync);
            Assert.Equal(ActionTarget.Enemy, list[0].target);
            Assert.Equal(ActionType.AttackBasic, list[0].effect);
            Assert.Equal(new List<string> { "1.5", "true" }, list[0].indexs);
            Assert.False(list[1].isAsync);
            Assert.Equal(new List<string> { "" }, list[1].indexs);
            // Without parentheses the cell throws.
            Assert.ThrowsAny<Exception>(() => GameDataUtils.GetBehaviourList("Enemy,Walk[1]"));
        }

        [Fact]
        public void BreakCellSkipsBlanks()
        {
            Assert.Empty(GameDataUtils.GetBreakBehaviourList(null));
            // Null gives an empty list, and blank entries and the trailing comma are skipped.
            Assert.Equal(new List<ActionType> { ActionType.Sneak, ActionType.Stun }, GameDataUtils.GetBreakBehaviourList("Sneak, ,Stun,"));
        }

        [Fact]
        public void DescriptionReadsRangeRawIndexAndNewLine()
        {
            Skills skill = new Skills
            {
                range = 4,
                lenght = 2,
                effects = GameDataUtils.GetBehaviourList("(Enemy,Stun)[3]"),
                description = "[(range)+(LENGHT)] cells\\n[(0,0)*2] turns [(0)]",
            };

            // range 4 plus LENGHT 2 gives 6, and index (0,0), the first index of effect 0, which
            // is 3, times 2 also gives 6. The two characters \n in the text become
            // Environment.NewLine.
            Assert.Equal("6 cells" + Environment.NewLine + "6 turns 0", GameDataUtils.GetSkillDescription(null, null, skill));
            // A skill without a description gives an empty string.
            Assert.Equal(string.Empty, GameDataUtils.GetSkillDescription(null, null, new Skills()));
        }
    }
}
