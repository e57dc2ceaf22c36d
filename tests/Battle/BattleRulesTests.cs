/*
 * Checks battle rules on a reset engine, with player prefs in a new temporary folder: rank
 * results, turn order, fixed effects, target sorting, weighted paths, the eased life bar,
 * cleansing, bleeding, pulling and sneaking. Most tests build bare game objects with Add and call
 * private methods by reflection through CallPrivate, so they depend on those methods' names and
 * parameter orders. Battle puts its manager into the static instance field, while HotSeat starts a
 * full single-device game and waits for its first turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class BattleRulesTests : IDisposable
    {
        /// <summary>
        /// Covers private static and instance members, so one lookup serves both kinds of method.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        readonly string dir = Path.Combine(Path.GetTempPath(), "battle-" + Guid.NewGuid().ToString("N"));

        public BattleRulesTests()
        {
            EngineHost.Reset();
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_DIR", dir);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        static T Add<T>(string name, bool active = true) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(active);
            return go.AddComponent<T>();
        }

        static object CallPrivate<T>(object target, string method, params object[] args)
        {
            // A renamed method makes GetMethod return null and the call fail with
            // NullReferenceException. An exception inside the method arrives wrapped in
            // TargetInvocationException.
            return typeof(T).GetMethod(method, Private).Invoke(target, args);
        }

        static CharacterBehaviour Unit(string userId, int characterId, int agility = 0)
        {
            // The name joins user and character id, so Unit("a", 1) is named "Unita1".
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
            // Set by reflection so that code reading BattleManager.Instance finds this battle.
            typeof(BattleManager).GetField("instance", Private).SetValue(null, battle);
            return battle;
        }

        [Fact]
        public void RankResultWinLossDrawAndFloor()
        {
            Add<GameManager>("GameManager");
            // With equal ranks of 1000, the winner gets 15 and the loser -20, half of the set gain
            // of 30 and loss of 40.
            GameManager.Instance.data.rank = new RankData() { eloGain = 30, eloLoss = 40, BaseDivisor = 1 };
            Player a = new Player() { rankValue = 1000 };
            Player b = new Player() { rankValue = 1000 };

            // The third argument is the outcome: 1 means A wins, 2 means B wins and 0 is a draw.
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
            // The rank stops at 0, and the result shows only the 10 actually lost.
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

            // Agility decides first (9, 9, 5, 3). The tie at 9 goes to fastB, whose player has the
            // lower rank, 900 against 1200.
            Assert.Equal(new[] { fastB, fastA, mid, slow }, battle.characterQueue);
        }

        [Fact]
        public void FixedEffectTurnsOnTheNamedInstance()
        {
            CharacterBehaviour caster = Unit("a", 1);
            FxFixeCharacter first = Add<FxFixeCharacter>("Fixed0", false), second = Add<FxFixeCharacter>("Fixed1", false);
            caster.fixedEffects = new List<FxFixeCharacter>() { first, second };

            // Index "1" selects the second instance, and the first stays off.
            ActionEffect effect = new ActionEffect() { effect = ActionType.SpellFixedCharacter, indexs = new List<string>() { "1" } };
            ((IEnumerator)CallPrivate<CharacterBehaviour>(null, "FxCharacterFixed", caster, effect)).MoveNext();

            Assert.True(second.isEnable);
            Assert.False(first.isEnable);
        }

        [Fact]
        public void SortTargetFarthestFirstAndALongSequenceKeepsEveryTarget()
        {
            CharacterBehaviour caster = Unit("a", 1);
            HexagonTablePart near = Part(0, new Vector3(1, 0, 0)), far = Part(1, new Vector3(3, 0, 0)), middle = Part(2, new Vector3(0, 0, 2));

            List<HexagonTablePart> sorted = (List<HexagonTablePart>)CallPrivate<CharacterBehaviour>(null, "SortTargetList", caster,
                new List<HexagonTablePart>() { near, far, middle }, new List<string>() { "4", "false" });

            // Distances from the caster at the origin are 3, 2 and 1, so the order is far, middle,
            // near.
            Assert.Equal(new[] { far, middle, near }, sorted);

            // Five targets have too many orders to weigh: the sequence keeps them as they came.
            List<HexagonTablePart> five = new List<HexagonTablePart>() { near, far, middle, Part(3, new Vector3(2, 0, 2)), Part(4, new Vector3(0, 0, 3)) };
            // The list returned is the one given, in the same order.
            Assert.Equal(five, (List<HexagonTablePart>)CallPrivate<CharacterBehaviour>(null, "SortTargetList", caster, five, new List<string>() { "5", "false" }));
        }

        [Fact]
        public void WeightedPathKeepsTheGreedyPathWhereItEndsShort()
        {
            // The greedy step goes to A, whose only other side is taken; the end lies behind B and C.
            HexagonTablePart start = Part(0, Vector3.zero), a = Part(1, new Vector3(1, 0, 0.5f)), taken = Part(2, new Vector3(2, 0, 1), Unit("b", 1));
            HexagonTablePart b = Part(3, new Vector3(0.5f, 0, -1)), c = Part(4, new Vector3(2, 0, -1)), end = Part(5, new Vector3(3, 0, 0));
            start.sideParts = new List<HexagonTablePart>() { a, b };
            a.sideParts = new List<HexagonTablePart>() { start, taken };
            b.sideParts = new List<HexagonTablePart>() { start, c };
            c.sideParts = new List<HexagonTablePart>() { b, end };
            end.sideParts = new List<HexagonTablePart>() { c };

            // From start, A is nearer the end than B (about 2.06 against 2.69), so the greedy step
            // takes A. The path stops there because the taken cell blocks it, and the longer way
            // through B and C is not used.
            Assert.Equal(new[] { start, a }, HexagonTableManager.GetPathForPointsWeight(start, end));
        }

        [Fact]
        public void EasedLifeBarSettlesOnItsValue()
        {
            GUIGameplayLifeEffect bar = Add<GUIGameplayLifeEffect>("LifeBar");
            bar.lifeBar = Add<Image>("Fill");
            // Eased rather than linear movement, at speed 1.
            bar.linearSpeed = false;
            bar.speed = 1;

            bar.SetValue(100, 100);
            // One second at full health lets the bar settle first.
            EngineHost.Advance(1f);
            bar.SetValue(60, 100);
            EngineHost.Advance(3f);

            // 60 of 100 gives a fill of 0.6 once 3 s have passed.
            Assert.Equal(0.6f, bar.lifeBar.fillAmount);
        }

        // A hot-seat battle as the start builds it, at its first turn.
        static BattleManager HotSeat()
        {
            // Starts the game in single-player mode, loads scene 3 and waits up to 20 s for the
            // battle to be on and the PassTurn button to exist.
            FlowTests.Start(new GameScenes.Modes { MonoPlayer = true });
            GameManager.user = Player.GetDummiePlayer("one", "ONE");
            GameManager.LoadingScene(3);
            Assert.True(EngineHost.RunUntil(() => BattleManager.Instance != null && BattleManager.Instance.battleState == BattleState.OnBattle
                && GameScenes.Find("PassTurn") != null, 20f));
            return BattleManager.Instance;
        }

        [Fact]
        public void CleanseBleedingTurnAndPullKeepUnitsAndBoardWhole()
        {
            BattleManager battle = HotSeat();
            CharacterBehaviour current = battle.GetCurrentCharacter();
            // The unit after the current one; the modulo wraps to the start of the queue.
            CharacterBehaviour next = battle.characterQueue[(battle.currentCharacter + 1) % battle.characterQueue.Count];
            // The enemy is any unit on the other side from next, and the ally is next's teammate.
            CharacterBehaviour enemy = battle.characterQueue.First(u => u.userId != next.userId);
            CharacterBehaviour ally = battle.characterQueue.First(u => u.userId == next.userId && u != next);
            ActionEffect sneak = new ActionEffect() { effect = ActionType.Sneak, indexs = new List<string>() { "1" } };

            // A cleanse takes off a root and a sneak and gives back the speed and the view they took.
            int speed = next.status.speed;
            CallPrivate<CharacterBehaviour>(null, "RootingTarget", enemy, next, new ActionEffect() { indexs = new List<string>() { "2" } }, EffectType.Magical);
            CallPrivate<CharacterBehaviour>(null, "SneakTarget", next, next, sneak, true, EffectType.Physical);
            Assert.Equal(TableContentType.Sneak, next.contentType);
            // The index list {""} is what the behaviour parser gives for an effect written without
            // brackets.
            ActionEffect cleanse = new ActionEffect() { effect = ActionType.CleanStatusEffects, target = ActionTarget.Ally, indexs = new List<string>() { "" } };
            ((IEnumerator)CallPrivate<CharacterBehaviour>(null, "EffectBehaviour", ally, new CharacterActions(), new ActionBehaviourConfig(), cleanse,
                new List<HexagonTablePart>() { next.tablePart })).MoveNext();
            // 0.2 s lets the cleanse finish before its results are read.
            EngineHost.Advance(0.2f);
            Assert.Equal(speed, next.status.speed);
            Assert.Equal(TableContentType.Character, next.contentType);
            Assert.Empty(next.effectForTurn);

            // A bleed at the start of the turn breaks the unit's sneak, and the turn goes on to its commands.
            CallPrivate<CharacterBehaviour>(null, "BleedingTarger", enemy, next, new ActionEffect() { indexs = new List<string>() { "2", "0.5" } }, EffectType.Physical);
            CallPrivate<CharacterBehaviour>(null, "SneakTarget", next, next, sneak, true, EffectType.Physical);
            Assert.True(GameScenes.Press("PassTurn"));
            // Passing the turn and then clicking the current unit's cell moves play on. The wait
            // ends once next is current and a cell shows basicBehaviour 1.
            Assert.True(GameScenes.ClickCell(current.tablePart.id));
            Assert.True(EngineHost.RunUntil(() => battle.GetCurrentCharacter() == next && HexagonTableManager.Instance.parts.Any(p => p.basicBehaviour == 1), 15f));
            Assert.Equal(TableContentType.Character, next.contentType);
            // The bleed has taken health below the base value.
            Assert.True(next.status.health < next.statusBasic.health);

            // A unit pulled one cell into a pocket ends on that cell, on the board as on screen.
            HexagonTablePart from = enemy.tablePart;
            // A point 50 units along z, pointing away from the side the enemy stands on.
            Vector3 far = from.transform.position + new Vector3(0, 0, from.transform.position.z > 1 ? -50 : 50);
            // The free neighbour closest to that point is where the pull should stop.
            HexagonTablePart to = from.sideParts.Where(p => p.content == null).OrderBy(p => (p.transform.position - far).magnitude).First();
            // Filling its free neighbours makes to a pocket, so the pull cannot go on past it.
            foreach (HexagonTablePart side in to.sideParts.Where(p => p.content == null))
                side.content = current;
            CharacterBehaviour.PullTarget(new ActionEffect() { indexs = new List<string>() { "3", "Idle" } }, enemy, far, far);
            // Three seconds let the pull's movement finish.
            EngineHost.Advance(3f);
            Assert.Same(to, enemy.tablePart);
            Assert.Same(enemy, to.content);
            // The board, the unit and the old cell must all agree on the move.
            Assert.Null(from.content);
        }

        [Fact]
        public void SneakHidesEachTargetedUnit()
        {
            Add<GameManager>("GameManager");
            for (int i = 0; i < 10; i++)
            {
                // The GameManager's content list gets ten entries before the effect runs.
                GameManager.Instance.content.contents.Add(new GameObject("Content" + i));
            }
            Battle(new Player() { id = "a", name = "A" }, new Player() { id = "b", name = "B" });
            CharacterBehaviour caster = Unit("a", 1), first = Unit("a", 2), second = Unit("a", 3);
            foreach (CharacterBehaviour c in new[] { first, second })
            {
                // Each target gets an animator as a child model.
                c.anim = Add<CharacterAnimator>("Model");
                c.anim.transform.parent = c.transform;
            }
            List<HexagonTablePart> parts = new List<HexagonTablePart>() { Part(0, Vector3.zero, first), Part(1, Vector3.one, second) };

            ActionEffect sneak = new ActionEffect() { effect = ActionType.Sneak, target = ActionTarget.Ally, indexs = new List<string>() { "1" } };
            ((IEnumerator)CallPrivate<CharacterBehaviour>(null, "EffectBehaviour", caster, new CharacterActions(), new ActionBehaviourConfig(), sneak, parts)).MoveNext();

            Assert.Equal(TableContentType.Sneak, first.contentType);
            Assert.Equal(TableContentType.Sneak, second.contentType);
            // Each target carries exactly one effect, so neither got the other's effect or a
            // second copy.
            Assert.Single(first.effectForTurn);
            Assert.Single(second.effectForTurn);
        }
    }
}
