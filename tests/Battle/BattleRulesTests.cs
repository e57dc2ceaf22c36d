using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BattleRulesTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        public BattleRulesTests() { EngineHost.Reset(); }

        static T Add<T>(string name, bool active = true) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(active);
            return go.AddComponent<T>();
        }

        static object CallPrivate<T>(object target, string method, params object[] args)
        {
            return typeof(T).GetMethod(method, Private).Invoke(target, args);
        }

        static CharacterBehaviour Unit(string userId, int characterId, int agility = 0)
        {
            CharacterBehaviour c = Add<CharacterBehaviour>("Unit" + userId + characterId);
            c.userId = userId;
            c.characterId = characterId;
            c.status.agility = agility;
            return c;
        }

        static HexagonTablePart Part(int id, Vector3 position, CharacterBehaviour content = null)
        {
            HexagonTablePart p = Add<HexagonTablePart>("Hexagon" + id);
            p.id = id;
            p.transform.position = position;
            p.content = content;
            return p;
        }

        // A battle (not started) with two players whose users are given.
        static BattleManager Battle(Player one, Player two)
        {
            BattleManager battle = Add<BattleManager>("Battle", false);
            battle.playerOne = Add<PlayerController>("One");
            battle.playerOne.user = one;
            battle.playerTwo = Add<PlayerController>("Two");
            battle.playerTwo.user = two;
            typeof(BattleManager).GetField("instance", Private).SetValue(null, battle);
            return battle;
        }

        [Fact]
        public void RankResultWinLossDrawAndFloor()
        {
            Add<GameManager>("GameManager");
            GameManager.Instance.data.rank = new RankData() { eloGain = 30, eloLoss = 40, BaseDivisor = 1 };
            Player a = new Player() { rankValue = 1000 };
            Player b = new Player() { rankValue = 1000 };

            RankResult win = new RankResult(a, b, 1);
            Assert.Equal(15, win.PlayerA_Result);
            Assert.Equal(-20, win.PlayerB_Result);

            RankResult loss = new RankResult(a, b, 2);
            Assert.Equal(-20, loss.PlayerA_Result);
            Assert.Equal(15, loss.PlayerB_Result);

            RankResult draw = new RankResult(a, b, 0);
            Assert.Equal(0, draw.PlayerA_Result);
            Assert.Equal(0, draw.PlayerB_Result);

            // A loss of 20 from a rank of 10 stops at 0.
            RankResult floor = new RankResult(new Player() { rankValue = 10 }, new Player() { rankValue = 10 }, 2);
            Assert.Equal(0, floor.playerA_Elo);
            Assert.Equal(-10, floor.PlayerA_Result);
        }

        [Fact]
        public void TurnOrderByAgilityThenLowerRank()
        {
            BattleManager battle = Battle(new Player() { id = "a", rankValue = 1200 }, new Player() { id = "b", rankValue = 900 });
            CharacterBehaviour slow = Unit("a", 1, 3), fastA = Unit("a", 2, 9), fastB = Unit("b", 3, 9), mid = Unit("b", 4, 5);
            battle.playerOne.characters = new List<CharacterBehaviour>() { slow, fastA };
            battle.playerTwo.characters = new List<CharacterBehaviour>() { fastB, mid };

            CallPrivate<BattleManager>(battle, "SetCharacterQueue");

            Assert.Equal(new[] { fastB, fastA, mid, slow }, battle.characterQueue);
        }

        [Fact]
        public void FixedEffectTurnsOnTheNamedInstance()
        {
            CharacterBehaviour caster = Unit("a", 1);
            FxFixeCharacter first = Add<FxFixeCharacter>("Fixed0", false), second = Add<FxFixeCharacter>("Fixed1", false);
            caster.fixedEffects = new List<FxFixeCharacter>() { first, second };

            ActionEffect effect = new ActionEffect() { effect = ActionType.SpellFixedCharacter, indexs = new List<string>() { "1" } };
            ((IEnumerator)CallPrivate<CharacterBehaviour>(null, "FxCharacterFixed", caster, effect)).MoveNext();

            Assert.True(second.isEnable);
            Assert.False(first.isEnable);
        }

        [Fact]
        public void SortTargetFarthestFirst()
        {
            CharacterBehaviour caster = Unit("a", 1);
            HexagonTablePart near = Part(0, new Vector3(1, 0, 0)), far = Part(1, new Vector3(3, 0, 0)), middle = Part(2, new Vector3(0, 0, 2));

            List<HexagonTablePart> sorted = (List<HexagonTablePart>)CallPrivate<CharacterBehaviour>(null, "SortTargetList", caster,
                new List<HexagonTablePart>() { near, far, middle }, new List<string>() { "4", "false" });

            Assert.Equal(new[] { far, middle, near }, sorted);
        }

        [Fact]
        public void SneakHidesEachTargetedUnit()
        {
            Add<GameManager>("GameManager");
            for (int i = 0; i < 10; i++)
            {
                GameManager.Instance.content.contents.Add(new GameObject("Content" + i));
            }
            Battle(new Player() { id = "a", name = "A" }, new Player() { id = "b", name = "B" });
            CharacterBehaviour caster = Unit("a", 1), first = Unit("a", 2), second = Unit("a", 3);
            foreach (CharacterBehaviour c in new[] { first, second })
            {
                c.anim = Add<CharacterAnimator>("Model");
                c.anim.transform.parent = c.transform;
            }
            List<HexagonTablePart> parts = new List<HexagonTablePart>() { Part(0, Vector3.zero, first), Part(1, Vector3.one, second) };

            ActionEffect sneak = new ActionEffect() { effect = ActionType.Sneak, target = ActionTarget.Ally, indexs = new List<string>() { "1" } };
            ((IEnumerator)CallPrivate<CharacterBehaviour>(null, "EffectBehaviour", caster, new CharacterActions(), new ActionBehaviourConfig(), sneak, parts)).MoveNext();

            Assert.Equal(TableContentType.Sneak, first.contentType);
            Assert.Equal(TableContentType.Sneak, second.contentType);
            Assert.Single(first.effectForTurn);
            Assert.Single(second.effectForTurn);
        }
    }
}
