// The rules of the game's own types that jobs rest on: the match scoreboard, jobs, the object
// pools and the prize crate.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Based on TestEngine rather than HostTests, so no game is started: each test builds only the
    /// objects it needs through Engine.Build or Engine.BuildAsset and runs the frames itself.
    /// </summary>
    public class GameTypesTests : TestEngine
    {
        /// <summary>
        /// Builds a bot by hand: a PhotonView gives it a view id, a disabled HealthBar is written
        /// into its private healthBar field through Set, and fakeName is the name the scoreboard
        /// shows.
        /// </summary>
        private static AIPlayer Bot(string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<PhotonView>();
            HealthBar bar = go.AddComponent<HealthBar>();
            bar.enabled = false;
            AIPlayer bot = go.AddComponent<AIPlayer>().Set("healthBar", bar);
            bot.fakeName = name;
            return bot;
        }

        private static void Score(MatchManager match, ScoreboardOp op, int aiViewId, int xp)
        {
            // Sends the scoreboard operation to all clients for the local player; an aiViewId of
            // -1 scores the player's own entry, any other id the bot with that view.
            match.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)op, PhotonNetwork.player, aiViewId, xp, 0, 0);
        }

        [Fact]
        public void ScoreboardAddsUpdatesAndRemovesEntriesInXpOrder()
        {
            TestObjects.OfflineRoom();
            PhotonNetwork.player.name = "me";
            MatchManager match = null;
            Text[] ranks = new Text[5];
            AIPlayer ann = null, bob = null;
            // All objects are created in one Build, so the five rank texts, each with an Outline,
            // are already in UIManager's rankList when the first score arrives.
            Engine.Build(() =>
            {
                new GameObject("GameController").AddComponent<GameController>();
                match = new GameObject("MatchManager").AddComponent<PhotonView>().gameObject.AddComponent<MatchManager>();
                for (int i = 0; i < ranks.Length; i++)
                {
                    ranks[i] = new GameObject("rank").AddComponent<Text>();
                    ranks[i].gameObject.AddComponent<Outline>();
                }
                new GameObject("UIManager").AddComponent<UIManager>().Set("rankList", ranks);
                ann = Bot("Ann");
                bob = Bot("Bob");
            });

            // Worked order: xp 50 for the player, 80 for the first bot and 20 for the second give
            // first bot, player, second bot, so entries are kept by xp, highest first, not in
            // arrival order.
            Score(match, ScoreboardOp.UpdateScores, -1, 50);
            Score(match, ScoreboardOp.UpdateScores, ann.AiPhotonViewId(), 80);
            Score(match, ScoreboardOp.UpdateScores, bob.AiPhotonViewId(), 20);
            Assert.Equal(new[] { "Ann", "me", "Bob" }, match.ScoresList().ConvertAll(e => e.name));

            // The player's second update replaces its 50 with 90 instead of adding an entry; after
            // the removal two entries remain, the first rank text reads position, name and xp, and
            // the third, with no entry behind it, is hidden.
            Score(match, ScoreboardOp.UpdateScores, -1, 90);
            Score(match, ScoreboardOp.Remove, ann.AiPhotonViewId(), 0);
            Assert.Equal(new[] { "me", "Bob" }, match.ScoresList().ConvertAll(e => e.name));
            Assert.Equal("1. me (90)", ranks[0].text);
            Assert.False(ranks[2].gameObject.activeSelf);
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void KilledJobRunsNoMore()
        {
            int steps = 0;
            // A local iterator that counts one step each time it is resumed, which the job does
            // once a frame.
            IEnumerator Count()
            {
                while (true)
                {
                    steps++;
                    yield return null;
                }
            }

            Job job = new Job(Count());
            // Two frames give at least two steps before Kill; the three frames after must add
            // none.
            Frames(2);
            job.Kill();
            int atKill = steps;
            Frames(3);

            Assert.True(atKill >= 2);
            Assert.Equal(atKill, steps);
        }

        [Fact]
        public void PooledObjectComesBackReactivatedAndRunsItsStartAgain()
        {
            // The prefab carries DestroyAfter; after 70 frames the instance is inactive but not
            // destroyed, since the next CreatePooled hands back the same object, reactivated at
            // the new position, and its timer runs again from Start.
            GameObject prefab = Engine.BuildAsset(() => new GameObject("impact").AddComponent<DestroyAfter>().gameObject);

            GameObject first = ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity);
            Frames(70);
            Assert.False(first.activeSelf);
            GameObject second = ObjectPoolManager.CreatePooled(prefab, Vector3.one, Quaternion.identity);

            Assert.Same(first, second);
            Assert.True(second.activeSelf);
            Assert.Equal(Vector3.one, second.transform.position);
            Frames(70);
            Assert.False(second.activeSelf);
        }

        [Fact]
        public void LateHandBackSparesAReusedObjectAndUnpooledObjectsAreDestroyed()
        {
            GameObject prefab = Engine.BuildAsset(() => new GameObject("tracer"));
            GameObject shot = ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity);
            GameObject loose = new GameObject("loose");

            // A hand-back due after 0.5 seconds, an immediate one, then a CreatePooled that takes
            // the same object out again: when the delayed hand-back comes due it must leave the
            // reused object active.
            ObjectPoolManager.DestroyPooled(shot, 0.5f);
            ObjectPoolManager.DestroyPooled(shot);
            ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity);
            // An object the pool did not make is destroyed rather than pooled; Unity's overloaded
            // == makes the destroyed object compare equal to null.
            ObjectPoolManager.DestroyPooled(loose);
            Frames(40);

            Assert.True(shot.activeSelf);
            Assert.True(loose == null);
        }

        /// <summary>
        /// Builds a factory with two heads and two bodies as assets; only ownedHead is marked owned
        /// in PlayerPrefs beforehand and trophyBody is a trophy unlock, so the locked parts that
        /// can be drawn are lockedHead and lockedBody.
        /// </summary>
        private static PrefabFactory Factory()
        {
            PlayerPrefs.SetInt("ownedHead", 1);
            PrefabFactory.PrefabEntry Part<T>(string id, bool trophy = false) where T : BodyPart
            {
                GameObject go = Engine.BuildAsset(() =>
                {
                    T part = new GameObject(id).AddComponent<T>();
                    part.id = id;
                    part.trophyUnlock = trophy;
                    return part.gameObject;
                });
                return new PrefabFactory.PrefabEntry { id = id, gameObject = go };
            }
            PrefabFactory factory = null;
            Engine.Build(() =>
            {
                factory = new GameObject("PrefabFactory").AddComponent<PrefabFactory>();
                factory.headEntries = new[] { Part<Head>("ownedHead"), Part<Head>("lockedHead") };
                factory.bodyEntries = new[] { Part<Body>("lockedBody"), Part<Body>("trophyBody", true) };
            });
            return factory;
        }

        [Fact]
        public void PrizeCrateGivesALockedPartAndShowsIt()
        {
            Factory();
            LootBoxMenuController box = null;
            Transform prizes = null;
            Engine.Build(() =>
            {
                prizes = new GameObject("prizes").transform;
                box = new GameObject("LootBox").AddComponent<LootBoxMenuController>().Set("prizeParent", prizes);
            });

            // Opening the crate is expected to place the drawn part under prizeParent, unlock it
            // and name it in prizeText.
            box.Open();

            BodyPart prize = prizes.GetComponentInChildren<BodyPart>();
            Assert.StartsWith("locked", prize.id);
            Assert.True(prize.IsUnlocked());
            Assert.Equal("New: " + prize.id, ((Text)box.Get("prizeText")).text);
        }

        [Fact]
        public void PrizeDrawWeighsLockedPartsAHundredToOneAndSkipsTrophies()
        {
            PrefabFactory factory = Factory();
            Dictionary<string, int> draws = new Dictionary<string, int>();

            // With locked parts weighted a hundred to one against owned ones, 4000 draws are
            // expected to give about 1990 for lockedBody and about 20 for ownedHead, which the
            // ranges surround; a trophy part must never be drawn.
            for (int i = 0; i < 4000; i++)
            {
                string id;
                bool isHead = factory.RandomHeadOrBodyId(out id);
                Assert.Equal(id.EndsWith("Head"), isHead);
                // GetValueOrDefault gives 0 for an id not drawn before, so the first draw of an id
                // stores 1.
                draws[id] = draws.GetValueOrDefault(id) + 1;
            }

            Assert.InRange(draws.GetValueOrDefault("ownedHead"), 5, 45);
            Assert.InRange(draws["lockedBody"], 1800, 2200);
            Assert.False(draws.ContainsKey("trophyBody"));
        }
    }
}
