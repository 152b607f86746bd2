// The jobs of shared/JOBS.md, one test a job, each started from the host as a player starts the
// game (Host.Game.Start, the host's commands, frames) and checked on the game's own state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TalroDor.social;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The host's start and commands, with the statics a fresh process would have.</summary>
    public abstract class HostTests : TestEngine
    {
        /// <summary>
        /// Command output goes to TextWriter.Null, so what a command prints is discarded; each test
        /// instance has its own runner for the press, touch and key lines.
        /// </summary>
        private readonly Host.Commands commands = new Host.Commands(TextWriter.Null);

        protected HostTests()
        {
            // No promo server: a second session's promo fetch fails at once instead of going out.
            Environment.SetEnvironmentVariable("GAME_BASE_URL", new Uri(Path.Combine(Path.GetTempPath(), "no-promo")).AbsoluteUri);
            // xUnit makes a new instance for each test, so these resets run before every test:
            // leaderboard init, the high score, the last menu and the Debug history the tests
            // search start as in a fresh process instead of keeping the previous test's values.
            LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED = false;
            HighScoreSnapshot.highestScore = 0;
            MenusManager.lastMenu = MenuType.COUNT;
            UnityEngine.Debug.History.Clear();
        }

        protected void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                // Lines run in the given order, each to completion before the next.
                commands.Run(line);
            }
        }

        /// <summary>Runs frames until done holds, at most max of them.</summary>
        protected static void Until(Func<bool> done, int max)
        {
            // done is checked before each frame, so if it already holds no frame runs; after at
            // most max frames the final Assert.True checks it once more, so a timeout fails the
            // test there.
            for (int i = 0; i < max && !done(); i++)
            {
                Frames(1);
            }
            Assert.True(done());
        }

        protected static void Start(int frames = 2)
        {
            // Starts the game as a player would, then runs the given frames, 2 by default, before
            // the caller reads any state.
            Host.Game.Start();
            Frames(frames);
        }

        /// <summary>Quick join from the start menu's play button, until the arena is loaded.</summary>
        protected void JoinArena()
        {
            Start();
            // MatchManager existing is taken as the arena being loaded; the extra frame lets the
            // scene's objects run once before the caller looks.
            Run("press MenuSwitchButton.OnClick");
            Until(() => MatchManager.Instance() != null, 10);
            Frames(1);
        }

        /// <summary>Quick join, until the player has spawned.</summary>
        protected NetworkedPlayer Join()
        {
            JoinArena();
            // The player can exist before it is alive, so both are waited for, up to 300 frames.
            Until(() => NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.IsAlive(), 300);
            return NetworkedPlayer.myPlayer;
        }

        /// <summary>The end-game button, until the match-over menu is open.</summary>
        protected void EndGame()
        {
            Run("press UIManager.EndGameButtonClicked");
            Until(() => Menu() == MenuType.MP_MATCH_OVER, 600);
        }

        protected static MenuType Menu()
        {
            return MenusManager.Instance().GetCurMenuType();
        }

        protected static List<string> Texts()
        {
            return Object.FindObjectsOfType<Text>().Select(t => t.text).ToList();
        }

        protected static ScoreboardEntry Mine()
        {
            // The player's own entry is the one with a negative aiPhotonViewId; bot entries hold
            // their bots' view ids.
            return MatchManager.Instance().ScoresList().Find(e => e.aiPhotonViewId < 0);
        }

        protected static GameObject Field(object target, string name)
        {
            // Reads the named member through Get; the cast throws if that member is not a
            // GameObject.
            return (GameObject)target.Get(name);
        }

        /// <summary>A stick held from its rest point toward a world position, as a thumb steers it.</summary>
        protected void Stick(int finger, Vector3 toward)
        {
            // The offset is the unit direction to the target scaled to 0.1 of the screen, world x
            // mapped to screen x and world z to screen y; finger 0 rests at (0.25, 0.5), finger 1
            // at (0.75, 0.5). For a target straight along +z, finger 0 moves to (0.25, 0.6).
            // InvariantCulture keeps the decimal point a dot whatever the machine's culture.
            Vector3 d = (toward - NetworkedPlayer.myPlayer.transform.position).normalized * 0.1f;
            float x = finger == 0 ? 0.25f : 0.75f;
            Run(string.Format(CultureInfo.InvariantCulture, "touch {0} {1} {2} move", finger, x + d.x, 0.5f + d.z));
        }

        protected static AIPlayer NearestBot()
        {
            Vector3 me = NetworkedPlayer.myPlayer.transform.position;
            // Only living bots count, nearest by squared distance; First throws if none is alive.
            return Object.FindObjectsOfType<AIPlayer>().Where(b => b.IsAlive()).OrderBy(b => (b.transform.position - me).sqrMagnitude).First();
        }

        /// <summary>Walks and aims the sticks at the nearest bot until the player has a kill; the victim's name.</summary>
        protected string ShootABot()
        {
            string victim = null;
            // Both sticks go down at their rest points first, so the moves after are drags of held
            // fingers.
            Run("touch 0 0.25 0.5 down", "touch 1 0.75 0.5 down");
            // Each frame before a kill shows in the player's entry, both sticks are turned toward
            // the current nearest bot and its name kept, so the returned victim is the last bot
            // aimed at; the fingers are lifted after, up to 900 frames later.
            Until(() =>
            {
                if (Mine().kills > 0)
                {
                    return true;
                }
                AIPlayer bot = NearestBot();
                victim = bot.fakeName;
                Stick(0, bot.transform.position);
                Stick(1, bot.transform.position);
                return false;
            }, 900);
            Run("touch 0 0.25 0.5 up", "touch 1 0.75 0.5 up");
            return victim;
        }

        protected static void SendXp(int xp)
        {
            // Sent to the master client with -1, the same id Mine() takes for the player's own
            // entry.
            MatchManager.Instance().photonView.RPC("IncrementXP", PhotonTargets.MasterClient, PhotonNetwork.player, -1, xp);
        }
    }

    public class JobTests : HostTests
    {
        /// <summary>
        /// Indexed by the room's map property, an int, to find the scene a quick join should load.
        /// </summary>
        private static readonly string[] ArenaScenes = { "level_AirportA", "level_DesertB", "level_JungleC" };

        [Fact]
        public void BootOpensTheStartMenuWithCoinsANameAndMusic()
        {
            // 80 frames cover the boot; the checks are the first-run state: 40 coins shown, two
            // starting parts owned, one of them as default head, the saved name in the name field.
            // The Social class shown calls back every sign-in with false, hence the sign-in
            // failure in the log.
            Start(80);

            Assert.Equal("Boot", Engine.ActiveScene);
            Assert.Equal(MenuType.START, Menu());
            Assert.Equal(40, GameController.numCoins);
            Assert.Contains("40", Texts());
            Assert.Equal(1, PlayerPrefs.GetInt("mrStrike_body"));
            Assert.Equal(1, PlayerPrefs.GetInt("mrBluntForce_head"));
            Assert.Contains(PlayerPrefs.GetString("defaultHeadId"), new[] { "mrBluntForce_head", "mrStrike_head" });
            Assert.Equal(PlayerPrefs.GetString("playerName"), Object.FindObjectOfType<InputField>().text);
            Assert.True(PhotonNetwork.insideLobby);
            Assert.Contains("Leaderboard sign-in failed", UnityEngine.Debug.History);
            Assert.Contains("MenuMusic", AudioSource.Played);
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void SoundOffIsKeptAtTheNextStartAndOnlineTogglesOfflineAndBack()
        {
            Start();
            Run("press MenuStart.ToggleSound");
            Assert.Equal(0f, AudioListener.volume);
            // Quit then Start stands for a restart with the saved prefs kept, so the second volume
            // check shows the setting was stored.
            Engine.Quit();
            Start();
            Assert.Equal(0f, AudioListener.volume);

            // Going offline leaves the lobby at once; coming back online needs a few frames to
            // enter the lobby again, here 4.
            Run("press MenuStart.ToggleOnline");
            Assert.True(PhotonNetwork.offlineMode);
            Assert.False(PhotonNetwork.insideLobby);
            Run("press MenuStart.ToggleOnline");
            Frames(4);
            Assert.False(PhotonNetwork.offlineMode);
            Assert.True(PhotonNetwork.insideLobby);
        }

        [Fact]
        public void EnteredPlayerNameIsKeptAtTheNextStartAndNamesThePlayerInTheMatch()
        {
            Start();
            // The quoted argument is the entered name; after the restart it must be saved, used as
            // the network player's name and shown in a rank text with zero xp.
            Run("press PlayerNameSetter.OnValueEntered \"Ann\"");
            Engine.Quit();
            JoinArena();

            Assert.Equal("Ann", PlayerPrefs.GetString("playerName"));
            Assert.Equal("Ann", PhotonNetwork.player.name);
            Assert.Contains(Texts(), t => t.EndsWith(". Ann (0)"));
        }

        [Fact]
        public void UnreachableServerGetsThreeAttemptsThenThePromptWhoseButtonConnects()
        {
            Environment.SetEnvironmentVariable("PHOTON_UNREACHABLE", "1");
            // The 120 frames leave room for the retries: the log must show a third attempt and no
            // fourth, and then the prompt.
            Start(120);
            GameObject prompt = Field(ConnectionOverlay.Instance(), "connectivityPrompt");
            Assert.True(prompt.activeSelf);
            Assert.Contains("Connection attempt 3", UnityEngine.Debug.History);
            Assert.DoesNotContain("Connection attempt 4", UnityEngine.Debug.History);

            PhotonNetwork.ServerUnreachable = false;
            // With the server reachable, the connect button shows the connecting prompt at once,
            // and both prompts are gone within 3 frames.
            Run("press PhotonConnectButton.OnClick");
            Assert.True(Field(ConnectionOverlay.Instance(), "connectingPrompt").activeSelf);
            Frames(3);
            Assert.False(prompt.activeSelf);
            Assert.False(Field(ConnectionOverlay.Instance(), "connectingPrompt").activeSelf);
            // Leaving the start menu and coming back makes it show the player count again: one
            // player online, none in battle.
            Run("press MenusManager.OpenMenu 1", "press MenusManager.OpenMenu 0");
            Assert.Contains("1 Players Online (0 In Battle)", Texts());
        }

        [Fact]
        public void QuickJoinCreatesARoomWithARandomMapAndLoadsThatArena()
        {
            JoinArena();

            Assert.True(PhotonNetwork.inRoom);
            // The quick join's room holds 12 players and its map property picks the arena, e.g. 1
            // loads level_DesertB; the menu type reads COUNT in the arena, and 3 to 6 bots are
            // present.
            Assert.Equal(12, PhotonNetwork.room.maxPlayers);
            Assert.Equal(ArenaScenes[(int)PhotonNetwork.room.customProperties["map"]], Engine.ActiveScene);
            Assert.Equal(MenuType.COUNT, Menu());
            Assert.InRange(Object.FindObjectsOfType<AIPlayer>().Length, 3, 6);
        }

        [Fact]
        public void MatchSpawnsThePlayerWhoMovesShootsAndScoresAKillWithItsReport()
        {
            NetworkedPlayer me = Join();
            // The player must stand within 0.1 of a spawn point, XP pickups must be in their XP
            // state, and the player's rank text must show zero xp.
            Assert.Contains(Object.FindObjectsOfType<SpawnPoint>(), p => Vector3.Distance(p.transform.position, me.transform.position) < 0.1f);
            Assert.Contains(Object.FindObjectsOfType<PickupXP>(), p => p.state == PickupXP.State.XP);
            Assert.Contains(Texts(), t => t.EndsWith(". " + PhotonNetwork.player.name + " (0)"));
            Vector3 from = me.transform.position;
            // W held for 30 frames must carry the player 1 to 2 units along +z.
            Run("key W down");
            Frames(30);
            Run("key W up");
            Assert.InRange(me.transform.position.z - from.z, 1f, 2f);

            string victim = ShootABot();
            // A held attack stick shows the aim indicator, and a reset of the input forgets the stick.
            Run("touch 1 0.75 0.5 down", "touch 1 0.8 0.5 move");
            Frames(2);
            Assert.True(Field(me, "aimIndicator").activeSelf);
            // After Reset the held stick is forgotten, so the attack input reads zero though no
            // touch was lifted.
            InputManager.Instance().Reset();
            Assert.Equal(Vector2.zero, InputManager.AttackInput());

            // One kill is worth 50 xp here; exactly one kill report names the player as killer,
            // and its victim is the bot last aimed at.
            Assert.Equal(50, Mine().xp);
            KillReport report = Object.FindObjectsOfType<KillReport>().Single(r => ((Text)r.Get("killerName")).text == PhotonNetwork.player.name);
            Assert.Equal(victim, ((Text)report.Get("killeeName")).text);
            // A pickup grid whose side is a whole number of spacings has a row on each edge.
            Object.FindObjectOfType<Arena>().photonView.RPC("ConstructXpGrid", PhotonTargets.All, Vector3.zero, new Vector3(6f, 0f, 0f), new Vector3(0f, 0f, 6f), 0.25f, 0.25f);
            // A side of 6 with 0.25 makes exactly 24 steps, the whole-number case of the grid
            // built above; only the absence of exceptions is checked.
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void LevelUpOffersThreePerksAndTheChosenOneApplies()
        {
            NetworkedPlayer me = Join();
            PerkSelector selector = Object.FindObjectOfType<PerkSelector>();

            // 100 xp is enough for level 1 by XpToLevel, and the next frame shows the perk
            // selector.
            SendXp(100);
            Frames(1);
            Assert.Equal(1, GameController.XpToLevel(Mine().xp));
            Assert.True(selector.Showing());
            // The reels' ratchet loops on the 2D source while they turn and stops with them.
            AudioSource source2D = (AudioSource)Object.FindObjectOfType<SoundManager>().Get("audioSource2D");
            // Five frames in, the 2D source must be playing in a loop, and the ratchet must have
            // been started only once, not each frame.
            Frames(5);
            Assert.True(source2D.isPlaying && source2D.loop);
            Assert.Equal(new[] { "PerkSelect_Ratchet" }, AudioSource.Played.Where(n => n == "PerkSelect_Ratchet"));
            // The buttons turn enabled when the reels stop, within 150 frames, and the ratchet
            // must have stopped by then.
            Until(() => ((Button[])selector.Get("buttons")).All(b => b.enabled), 150);
            Assert.False(source2D.isPlaying);
            // perk1 is read before the choice since it is what button 1 offers; a stackable perk
            // is expected to count 1 in ActivePerks and any other 0, and its description is shown.
            PerkManager.PerkDefinition offered = (PerkManager.PerkDefinition)selector.Get("perk1");
            Run("press PerkSelector.SelectPerk 1");

            Assert.Equal(offered.stackable ? 1 : 0, me.ActivePerks()[offered.type]);
            Assert.Contains(offered.description, Texts());
        }

        [Fact]
        public void RoomClosesWhenThePlayersXpPassesTenThousand()
        {
            Join();
            // Before the xp is sent, the top entry is not the player's (that would read -1), so
            // the room's closing follows the 10000 xp sent next.
            Assert.NotEqual(-1, MatchManager.Instance().ScoresList()[0].aiPhotonViewId);

            SendXp(10000);
            Frames(1);

            Assert.False(PhotonNetwork.room.IsOpen);
        }

        [Fact]
        public void BotsWanderAttackAndKillEachOtherAndTheDeadLeave()
        {
            Join();
            HashSet<string> states = new HashSet<string>();
            // Every frame, for up to 1200, each bot's current state name is collected until some
            // bot has a kill; the jobs check inside runs on every bot at every frame, not only at
            // the end.
            Until(() =>
            {
                foreach (AIController bot in Object.FindObjectsOfType<AIController>())
                {
                    states.Add(bot.state.name);
                    // A state that was left holds no jobs: SimpleFSM killed them on the way out.
                    foreach (string name in new[] { "idleState", "wanderState", "attackState", "retreatState", "fleeState", "healState", "deadState" })
                    {
                        SimpleFSM.State other = (SimpleFSM.State)bot.Get(name);
                        Assert.True(other == bot.state || other.jobs.Count == 0, bot.state.name + " with jobs left in " + other.name);
                    }
                }
                return MatchManager.Instance().ScoresList().Any(e => e.aiPhotonViewId >= 0 && e.kills > 0);
            }, 1200);
            // The first entry with a death is kept; after 200 more frames its bot's view must be
            // gone and its entry off the scoreboard.
            ScoreboardEntry dead = MatchManager.Instance().ScoresList().Find(e => e.deaths > 0);
            // A second hitter within three seconds of a target change is refused, and the aim stays on the target.
            AIController hitBot = Object.FindObjectsOfType<AIController>().First(b => b.state.name != "fleeing" && b.state.name != "dead");
            AIPlayer bot = (AIPlayer)hitBot.Get("aiPlayer");
            NetworkedPlayer second = Object.FindObjectsOfType<NetworkedPlayer>().First(p => p != bot && p != NetworkedPlayer.myPlayer);
            // The expected aim strength is the kept target's level over 18, clamped to 0..1: level
            // 9 gives 0.5, no target gives 0; the refused hitter's level of 18 would have given 1.
            second.level = 18;
            hitBot.Hit(NetworkedPlayer.myPlayer);
            hitBot.Hit(second);
            Assert.NotSame(second, hitBot.target);
            Assert.Equal(hitBot.target == null ? 0f : Mathf.Clamp01(hitBot.target.level / 18f), bot.aimStrength);
            Frames(200);

            Assert.Contains("wander", states);
            Assert.Contains("attacking", states);
            Assert.Null(PhotonView.Find(dead.aiPhotonViewId));
            Assert.DoesNotContain(MatchManager.Instance().ScoresList(), e => e.aiPhotonViewId == dead.aiPhotonViewId);
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void DeathEndsTheMatchWithTheScoreOfKillsLevelAndCollectedCoinsThenFreeCoins()
        {
            Join();
            ShootABot();
            PickupCoin coin = null;
            // A kill drops a coin; the first one is waited for up to 10 frames.
            Until(() => (coin = Object.FindObjectOfType<PickupCoin>()) != null, 10);
            Until(() =>
            {
                // Coins roll faster than a player runs, and a bot may take one first: the player
                // is set down on the coin, or on the next one dropped.
                if (coin != null || (coin = Object.FindObjectOfType<PickupCoin>()) != null)
                {
                    NetworkedPlayer.myPlayer.transform.position = coin.transform.position;
                }
                return MenuMatchOverMP.coinsCollected > 0;
            }, 1200);

            // After ending, the 40 coins plus the one collected must reach 41 within 300 frames;
            // the score 11 and the high score agree, and the trophy kill count is 1 from the
            // single kill.
            EndGame();
            Until(() => GameController.numCoins == 41, 300);

            Assert.Equal("11", ((Text)MenuMatchOverMP.Instance().Get("scoreValueText")).text);
            Assert.Equal("Coins Collected:     1 x 1", ((Text)MenuMatchOverMP.Instance().Get("coinsCollectedText")).text);
            Assert.Equal(11, PlayerPrefs.GetInt("highScore"));
            Assert.Equal(1, TrophiesManager.curTrophyKills);
            // The high-score info holds the 50 xp of the kill as its score.
            Assert.Contains("\"score\":50", PlayerPrefs.GetString("highScoreInfo"));

            Run("press MenuMatchOverMP.FreeCoinsPressed");
            // The free-coins button adds 60, 41 to 101, and shows +60.
            Until(() => GameController.numCoins == 101, 240);
            Assert.Contains("+60", Texts());
            // Going to the background saves the trophy kills.
            Engine.Pause(true);
            // Reload rereads the stored prefs, so the trophy kills read back only if the pause
            // saved them.
            PlayerPrefs.Reload();
            Assert.Equal(1, PlayerPrefs.GetInt("curTrophyKills", 0));
        }

        [Fact]
        public void EndGameThenPlayAgainThenHomeLeavesTheArenaForTheStartMenu()
        {
            JoinArena();
            // The first MatchManager is kept so that play again can be seen to build a new one,
            // within 10 frames.
            MatchManager first = MatchManager.Instance();
            EndGame();
            Assert.False(PhotonNetwork.inRoom);

            Run("press MenuMatchOverMP.PlayAgain");
            Until(() => MatchManager.Instance() != first && Menu() == MenuType.COUNT, 10);
            Assert.True(PhotonNetwork.inRoom);
            EndGame();
            // On the match-over menu this button leads home: the Empty scene, the start menu, no
            // players left and the lobby joined again.
            Run("press MenuSwitchButton.OnClick");
            Frames(2);

            Assert.Equal("Empty", Engine.ActiveScene);
            Assert.Equal(MenuType.START, Menu());
            Assert.Empty(Object.FindObjectsOfType<NetworkedPlayer>());
            Assert.True(PhotonNetwork.insideLobby);
        }

        [Fact]
        public void PrizeCrateCostsAHundredCoinsAndUnlocksAPartAndAHeadAndABodyCanBeChosen()
        {
            // Saved before Start so the boot loads 150 coins instead of the first-run 40.
            PlayerPrefs.SetInt("numCoins", 150);
            PlayerPrefs.Save();
            Start();
            Run("press MenusManager.OpenMenu 1");
            Frames(10);
            Assert.Contains("150", Texts());
            Assert.Contains("Participation Trophy\nUnlock", Texts());

            // The crate costs 100, 150 down to 50; the prize text is "New: " plus the part's id,
            // so Substring(5) gives the id, and that part's pref must read 1.
            Run("press MenuCharacter.OpenPrizeCrate");
            string prize = ((Text)Object.FindObjectOfType<LootBoxMenuController>().Get("prizeText")).text;
            Assert.Equal(50, GameController.numCoins);
            Assert.Contains("50", Texts());
            Assert.StartsWith("New: ", prize);
            Assert.Equal(1, PlayerPrefs.GetInt(prize.Substring(5)));

            // Any unlocked head other than the selected one; after the press exactly one entry of
            // its panel, inactive ones included, shows the selected image, and the id is saved and
            // shown on the stand.
            HeadPanelEntry entry = Object.FindObjectsOfType<HeadPanelEntry>().First(e => (string)e.Get("id") != Head.SelectedHeadId() && !(bool)e.Get("locked"));
            entry.OnButtonPressed();
            Frames(1);
            Assert.Same(entry, ((HeadPanel)entry.Get("headPanel")).GetComponentsInChildren<HeadPanelEntry>(true).Single(e => ((GameObject)e.Get("selectedImage")).activeSelf));
            Assert.Equal((string)entry.Get("id"), PlayerPrefs.GetString("selectedHead"));
            Assert.Equal((string)entry.Get("id"), ((Transform)SoldierStand.Instance().Get("bodyParent")).GetComponentInChildren<Head>().id);

            Body[] bodies = Object.FindObjectOfType<Carousel>().GetComponentsInChildren<Body>();
            // Pressing a locked body must save no selection.
            Run("press Carousel.OnEntryPressed " + Array.FindIndex(bodies, b => !b.IsUnlocked()));
            Assert.False(PlayerPrefs.HasKey("selectedBody"));
            // An unlocked body other than the current one; pressing it shows it on the stand, and
            // after going back and playing, the spawned player wears it.
            string chosen = bodies.First(b => b.IsUnlocked() && b.id != Body.SelectedBodyId()).id;
            Run("press Carousel.OnEntryPressed " + Array.FindIndex(bodies, b => b.id == chosen));
            Frames(1);
            Assert.Equal(chosen, ((Transform)SoldierStand.Instance().Get("bodyParent")).GetComponentInChildren<Body>().id);
            Run("press MenusManager.OpenMenu 0", "press MenuSwitchButton.OnClick");
            Until(() => NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.IsAlive(), 300);
            Assert.Equal(chosen, NetworkedPlayer.myPlayer.GetBody().id);
        }

        [Fact]
        public void TutorialRunsItsStepsInItsOwnRoomAndEndsOnTheStartMenu()
        {
            Start();
            // The argument true starts the tutorial; its room is closed, and after 70 frames the
            // first prompt is the move prompt.
            Run("press TutBut.OnPressed true");
            Until(() => Engine.ActiveScene == "Tutorial", 10);
            Assert.False(PhotonNetwork.room.IsOpen);
            Frames(70);
            Assert.True(Field(TutorialManager.Current(), "movePrompt").activeSelf);

            // Steps 1 to 9 are advanced in order, one frame each, ending on the complete prompt;
            // step 10 leaves for the Empty scene and the start menu and records the tutorial as
            // done.
            for (int step = 1; step <= 9; step++)
            {
                Run("press TutorialManager.AdvanceTutorial " + step);
                Frames(1);
            }
            Assert.True(Field(TutorialManager.Current(), "completePrompt").activeSelf);
            Run("press TutorialManager.AdvanceTutorial 10");
            Frames(2);

            Assert.Equal("Empty", Engine.ActiveScene);
            Assert.Equal(MenuType.START, Menu());
            Assert.True(GameController.HasDoneTutorial());
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void ResultsOfAReturningPlayerOfferNoMissingVideoAndItsButtonGrantsNothing()
        {
            // Three play sessions saved before the join make a returning player; on the results
            // menu neither the rewarded-video button nor the no-ads button shows.
            PlayerPrefs.SetInt("numPlaySessions", 3);
            PlayerPrefs.Save();
            JoinArena();
            EndGame();
            Frames(60);
            MenuMatchOverMP over = MenuMatchOverMP.Instance();
            Assert.False(Field(over, "rewardedAdButton").activeSelf);
            Assert.False(over.noAdsButton.activeSelf);

            // Calling the ad anyway must start no ad and grant no coins, leaving the first-run 40.
            Run("press AdController.ShowRewardedVideoAd");
            Frames(60);
            Assert.False(AdController.inAd);
            Assert.Equal(40, GameController.numCoins);
        }

        [Fact]
        public void StoreShowsNoPricesAndRestoreGrantsNothing()
        {
            Start();
            Run("press Purchaser.ShowCanvas", "press Purchaser.RestorePurchases");

            // Both coin pack texts show "---" since the store has no prices; restore logs that it
            // is not initialized and grants neither no-ads nor coins.
            Assert.Equal(new[] { "---", "---" }, Object.FindObjectsOfType<Text>().Where(t => t.name.StartsWith("CoinPack")).Select(t => t.text));
            Assert.Contains("RestorePurchases FAIL. Not initialized.", UnityEngine.Debug.History);
            Assert.Equal(0, AdController.noAds);
            Assert.Equal(40, GameController.numCoins);
        }

        [Fact]
        public void MatchOverReportsNoScoreAndItsLeaderboardButtonFindsNoSignedInUser()
        {
            JoinArena();
            EndGame();
            // No score is reported to the leaderboard, the leaderboard button logs the Social
            // class's message, and highScore reads 0, not the -1 it gives if never saved.
            Run("press OpenLeaderboard.OnClicked");

            Assert.DoesNotContain(UnityEngine.Debug.History, line => line.StartsWith("Leaderboard score"));
            Assert.Contains("Social: cannot open the leaderboard UI: no user is signed in", UnityEngine.Debug.History);
            Assert.Equal(0, PlayerPrefs.GetInt("highScore", -1));
        }

        [Fact]
        public void ShareSupportMoreGamesAndThePromoOpenTheirAddresses()
        {
            // A fresh temp folder serves as the promo server through a file URI, with an icon and
            // a text file holding the promo link under crossPromo; GAME_BASE_URL is pointed there
            // instead of the constructor's missing folder.
            string root = Path.Combine(Path.GetTempPath(), "promo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "crossPromo"));
            File.WriteAllBytes(Path.Combine(root, "crossPromo", "icon_GAMENAME.png"), new byte[] { 1 });
            File.WriteAllText(Path.Combine(root, "crossPromo", "url_GAMENAME_and.txt"), "https://promo.example/game");
            Environment.SetEnvironmentVariable("GAME_BASE_URL", new Uri(root).AbsoluteUri);
            // One earlier session is saved before Start; the promo widget must show within 100
            // frames.
            PlayerPrefs.SetInt("numSessions", 1);
            PlayerPrefs.Save();
            try
            {
                Start();
                GameObject widget = Object.FindObjectOfType<PromoButton>().widgetUI;
                Until(() => widget.activeSelf, 100);
            }
            finally
            {
                // The folder is deleted even if the wait fails; the presses after use what was
                // already loaded.
                Directory.Delete(root, true);
            }

            Run("press HighScoreSnapshot.Share", "press SendEmailToSupport.SendEmail", "press OpenMoreGames.OnClicked", "press PromoButton.OnClick");
            Frames(1);

            // Share logs an image; the support mail, more games and the promo each log their
            // OpenURL, and the promo button records the press and is destroyed.
            Assert.Contains(UnityEngine.Debug.History, line => line.StartsWith("Share: image "));
            Assert.Contains("OpenURL: mailto:support@studio-mail.example?subject=Feedback%20on%20appName&body=", UnityEngine.Debug.History);
            Assert.Contains("OpenURL: http://moregames.example/", UnityEngine.Debug.History);
            Assert.Contains("OpenURL: https://promo.example/game", UnityEngine.Debug.History);
            Assert.Equal(1, PlayerPrefs.GetInt("promoPressed"));
            Assert.Null(Object.FindObjectOfType<PromoButton>());
        }

        [Fact]
        public void InMatchButtonsToggleTheScoreboardAndSettingsAndStartTheSpecialCooldown()
        {
            Join();
            // The scores button lists one entry per scoreboard name, compared sorted so order does
            // not matter, and hides the input; a second press clears the list and brings the input
            // back.
            Run("press ScoresButton.OnPressed");
            Assert.Equal(MatchManager.Instance().ScoresList().Select(e => e.name).OrderBy(n => n), Object.FindObjectsOfType<MatchInfoEntry>().Select(e => ((Text)e.Get("nameText")).text).OrderBy(n => n));
            Assert.False(InputManager.Instance().gameObject.activeSelf);
            Run("press ScoresButton.OnPressed");
            Assert.Empty(Object.FindObjectsOfType<MatchInfoEntry>());
            Assert.True(InputManager.Instance().gameObject.activeSelf);

            // The settings toggle shows the Settings text and dismiss removes it.
            Run("press SettingsMenu.Toggle");
            Assert.Contains("Settings", Texts());
            Run("press SettingsMenu.Dismiss");
            Assert.DoesNotContain("Settings", Texts());

            // A press empties the meter; 60 frames refill it to about 0.1, so a full refill takes
            // about 600 frames.
            Run("press SpecialButton.OnPressed");
            Image meter = (Image)Object.FindObjectOfType<SpecialButton>().Get("radialImage");
            Assert.Equal(0f, meter.fillAmount);
            Frames(60);
            Assert.InRange(meter.fillAmount, 0.09f, 0.11f);
            // A press while cooling down is refused; once the meter is full, one is taken again.
            Run("press SpecialButton.OnPressed");
            Assert.InRange(meter.fillAmount, 0.09f, 0.11f);
            // 60 plus 560 frames, 620 in all, pass the roughly 600 a refill takes at 0.1 per 60,
            // so the meter reads exactly 1 before the last press empties it again.
            Frames(560);
            Assert.Equal(1f, meter.fillAmount);
            Run("press SpecialButton.OnPressed");
            Assert.Equal(0f, meter.fillAmount);
        }
    }
}
