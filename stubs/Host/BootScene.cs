// The boot scene, loaded first, as its scene file holds it: the persistent managers and their data,
// the menus with their buttons' handlers, the connection overlay, the menu backdrop, the soldier
// stand, the cross-promo widget and the high-score snapshot. Engine-type fields left out here get
// the stand-in's blank placeholders.
using System;
using System.Linq;
using CompleteProject;
using TalroDor;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class BootScene
    {
        public static void Build()
        {
            GameObject gc = Obj("GameController");
            gc.Add<GameController>();
            gc.Add<TrophiesManager>().Set("trophyKillReq", new[] { 5, 25, 100 });
            gc.Add<AdController>();
            Obj("NetworkManager").Add<NetworkManagerTorrinex>();

            SoundManager sound = Obj("SoundManager").Add<SoundManager>();
            AudioSource music = Obj("MenuMusic", sound.gameObject).Add<AudioSource>();
            music.clip = new AudioClip { name = "MenuMusic" };
            music.loop = true;
            sound.Set("menuMusic", music).Set("soundDict", Enum.GetValues<GameSound>().Select(s => new SoundManager.GameSoundEntry { gameSound = s, soundClip = new AudioClip { name = s.ToString() } }).ToList());

            PrefabFactory factory = Obj("PrefabFactory").Add<PrefabFactory>();
            factory.bodyEntries = Entries("Prefabs/Soldiers/Bodies/", Characters.MaleBodies.Union(Characters.FemaleBodies));
            factory.headEntries = Entries("Prefabs/Soldiers/Heads/", Characters.MaleHeads.Union(Characters.FemaleHeads));
            factory.Set("ragdollPrefab", Prefabs.Ragdoll).Set("maleBodyIds", Characters.MaleBodies).Set("femaleBodyIds", Characters.FemaleBodies)
                .Set("trophyBodyIds", Characters.TrophyBodies).Set("maleHeadIds", Characters.MaleHeads).Set("femaleHeadIds", Characters.FemaleHeads)
                .Set("trophyHeadIds", Characters.TrophyHeads);

            Obj("PerkManager").Add<PerkManager>().Set("perkDefinitions", new[]
            {
                Perk(PerkType.PLAYER_ARMOR, 5, 10, "Armour: 10% less damage a level"),
                Perk(PerkType.PLAYER_DRONES, 3, 6, "Drones: a drone fights beside you"),
                Perk(PerkType.PLAYER_HP, 3, 10, "Health: +25% max health"),
                Perk(PerkType.PLAYER_MAGNET, 0, 6, "Magnet: pickups fly to you"),
                Perk(PerkType.PLAYER_MINES, 0, 5, "Mines: drop mines as you go"),
                Perk(PerkType.PLAYER_REGEN, 3, 10, "Regen: heal faster"),
                Perk(PerkType.PLAYER_SPEED, 0, 8, "Speed: move 20% faster"),
                Perk(PerkType.PLAYER_WIDE_VIEW, 3, 6, "Wide view: see farther"),
                Perk(PerkType.PLAYER_XP, 0, 8, "XP boost: +50% XP"),
                Perk(PerkType.WEAPON_CRITICAL_HIT, 3, 8, "Critical hits"),
                Perk(PerkType.WEAPON_DMG_INCREASE, 3, 10, "Damage: +10% a level"),
                Perk(PerkType.WEAPON_EXPLOSION, 0, 5, "Explosive shots"),
                Perk(PerkType.WEAPON_FIRE, 0, 5, "Fire: hits burn"),
                Perk(PerkType.WEAPON_HEALTH_DRAIN, 0, 5, "Drain: hits heal you"),
                Perk(PerkType.WEAPON_LASER, 0, 5, "Laser: double damage"),
                Perk(PerkType.WEAPON_PIERCING, 0, 5, "Piercing: shots pass walls"),
                Perk(PerkType.WEAPON_RANGE, 3, 8, "Range: shoot farther"),
                Perk(PerkType.WEAPON_RAPID, 3, 8, "Rapid fire"),
                Perk(PerkType.WEAPON_RICOCHET, 0, 5, "Ricochet: shots bounce"),
                Perk(PerkType.WEAPON_SEEKING, 0, 5, "Seeking: shots home in"),
                Perk(PerkType.WEAPON_SPREAD, 3, 8, "Spread: more shots at once"),
                Perk(PerkType.WEAPON_TAR, 0, 5, "Tar: hits slow enemies"),
            });

            GameObject audio = Obj("AudioListener");
            audio.Add<AudioListener>();
            audio.Add<PersistentAudioListener>();
            Obj("MenuCamera", Obj("MenuArena").Add<MenuArena>().gameObject).Add<Camera>();
            Obj("SoldierStand").Add<SoldierStand>();

            // The start menu; its play button is the first MenuSwitchButton of the scene.
            MenuStart start = NewMenu<MenuStart>(MenuType.START, true);
            GameObject s = start.menuObj;
            Text startCoins = Label("Coins", s);
            GameObject best = Obj("BestScores", s);
            MeshRenderer snapshotShown = Obj("Snapshot", best).Add<MeshRenderer>();
            Animator title = Obj("Title", s).Add<Animator>();
            title.gameObject.Add<TitleAnim>().Set("startMenu", start);
            title.AddEvent("TitleLoad", 0.4f, "ShotgunLoad");
            title.AddEvent("TitleLoad", 0.8f, "ShotgunBang");
            title.AddEvent("TitleLoad", 1f, "PlayMusic");
            title.AddEvent("TitleLoad", 1.2f, "DoStartStuff");
            start.Set("coinsText", startCoins).Set("bestScoresUI", best).Set("titleAnim", title);
            Obj("PlayButton", s).Add<MenuSwitchButton>().Set("menuType", MenuType.MP_JOIN);
            Obj("CharacterButton", s).Add<MenuSwitchButton>().Set("menuType", MenuType.CHARACTER);
            Obj("TutorialButton", s).Add<TutBut>();
            GameObject nameField = Obj("PlayerName", s);
            nameField.Add<InputField>().characterLimit = 20;
            nameField.Add<PlayerNameSetter>().Set("inputField", nameField.GetComponent<InputField>());
            Obj("PlayerCount", s).Add<PlayerCount>();
            Obj("LeaderboardsButton", s).Add<LeaderboardsButton>();
            Obj("MoreGamesButton", s).Add<OpenMoreGames>();
            Obj("SupportButton", s).Add<SendEmailToSupport>();
            Obj("OnlineMode", s, false).Add<OnlineMode>();
            Obj("OfflineMode", s, false).Add<OfflineMode>();

            // The character menu: heads, bodies, the prize crate and coins.
            MenuCharacter character = NewMenu<MenuCharacter>(MenuType.CHARACTER);
            GameObject c = character.menuObj;
            Text characterCoins = Label("Coins", c);
            HeadPanel heads = Obj("HeadPanel", c).Add<HeadPanel>();
            GameObject entries = Obj("Entries", heads.gameObject);
            HeadPanelEntry entry = Obj("HeadEntry", entries).Add<HeadPanelEntry>();
            GameObject locked = Obj("Lock", entry.gameObject);
            entry.Set("headPanel", heads).Set("lockObject", locked).Set("lockText", Label("LockText", locked));
            heads.Set("entryParent", entries.transform).Set("entryProto", entry);
            BodyPanel bodies = Obj("BodyPanel", c).Add<BodyPanel>();
            bodies.Set("carousel", Obj("Carousel", bodies.gameObject).Add<Carousel>());
            character.Set("coinsText", characterCoins).Set("headPanel", heads).Set("bodyPanel", bodies).Set("lootBox", Crate(c)).Set("coinDingerObj", Dinger(c));
            Obj("BackButton", c).Add<MenuSwitchButton>().Set("menuType", MenuType.START);

            MenuJoin join = NewMenu<MenuJoin>(MenuType.MP_JOIN);

            // The match-over menu: results, trophies, coins, play again, sharing and rating.
            MenuMatchOverMP over = NewMenu<MenuMatchOverMP>(MenuType.MP_MATCH_OVER);
            GameObject m = over.menuObj;
            foreach (string text in new[] { "coinsText", "getCoinsText", "killCountValueText", "levelCountValueText", "coinsCollectedText", "scoreValueText", "trophyKills" })
            {
                over.Set(text, Label(text, m));
            }
            // The results animation: the trophy award ends by showing the results, as the no-trophy path does at once.
            Animator results = over.gameObject.Add<Animator>();
            results.AddEvent("GetTrophy", 2f, "DoResultsMenu");
            GameObject picture = Obj("PictureButton", m);
            picture.Add<Button>();
            picture.Add<ShareButton>();
            GameObject rate = Obj("RateUsButton", m);
            rate.Add<StorePageButton>();
            over.Set("playAgainButtons", new[] { Obj("PlayAgainButton", m).Add<Button>() }).Set("pictureButton", picture.Add<Animator>()).Set("dmAnimator", results).Set("RateUsButton", rate)
                .Set("trophies", Objs("Trophy", m, 3)).Set("trophyTitles", Objs("TrophyTitle", m, 3)).Set("lootBox", Crate(m)).Set("coinDingerObj", Dinger(m))
                .Set("rewardedAdButton", Obj("RewardedAdButton", m, false)).Set("freeCoinsButton", Obj("FreeCoinsButton", m, false)).Set("lootBoxButton", Obj("LootBoxButton", m, false));
            // The offers start hidden: the results show the one that applies.
            over.noAdsButton = Obj("NoAdsButton", m, false);
            Obj("HomeButton", m).Add<MenuSwitchButton>().Set("menuType", MenuType.START).Set("leaveMatch", true);
            Obj("LeaderboardButton", m).Add<Button>().gameObject.Add<OpenLeaderboard>();
            Obj("PostScoreButton", m).Add<Button>().gameObject.Add<PostScore>();

            // The loot menu: MenuType has no value of its own for it, so it never opens with another.
            MenuLoot loot = NewMenu<MenuLoot>(MenuType.COUNT);
            LootBox box = Obj("LootBox", loot.menuObj).Add<LootBox>();
            Crate(box.gameObject);
            loot.Set("lootbox", box);

            Obj("MenusManager").Add<MenusManager>().menus = new Menu[] { start, character, join, over, loot };

            ConnectionOverlay overlay = Obj("ConnectionOverlay").Add<ConnectionOverlay>();
            GameObject connectivity = Prompt(overlay, "connectivityPrompt", "No connection to the server");
            GameObject connecting = Prompt(overlay, "connectingPrompt", "Connecting...");
            Prompt(overlay, "loadingPrompt", "Loading...");
            overlay.Set("joinFailCode", Label("Code", Prompt(overlay, "joinFailPrompt", "Could not join a game")));
            Obj("RetryButton", connectivity).Add<PhotonConnectButton>().Set("connectivityPrompt", connectivity).Set("connectingPrompt", connecting);

            Purchaser store = Obj("Purchaser").Add<Purchaser>();
            GameObject storeCanvas = Obj("StoreCanvas", store.gameObject, false);
            store.coinPack1Text = Label("CoinPack1Price", storeCanvas);
            store.coinPack2Text = Label("CoinPack2Price", storeCanvas);
            store.coinPack2Images = new[] { Obj("CoinPack2", storeCanvas).Add<Image>(), Obj("CoinPack2NoAds", storeCanvas).Add<Image>() };
            store.coinUIs = new[] { startCoins, characterCoins, (Text)Host.Build.Get(over, "coinsText") };
            store.Set("canvas", storeCanvas);

            PromoButton promo = Obj("PromoButton").Add<PromoButton>();
            promo.objectToTexture = Obj("Icon", promo.gameObject);
            promo.objectToTexture.Add<MeshRenderer>();
            promo.widgetUI = Obj("Widget", promo.gameObject, false);
            promo.textureQueryUrl = Remote(promo.textureQueryUrl);
            promo.destinationQueryUrl_and = Remote(promo.destinationQueryUrl_and);
            promo.destinationQueryUrl_ios = Remote(promo.destinationQueryUrl_ios);

            HighScoreSnapshot snapshot = Obj("HighScoreSnapshot").Add<HighScoreSnapshot>();
            Camera snapshotCamera = Obj("SnapshotCamera", snapshot.gameObject).Add<Camera>();
            snapshotCamera.enabled = false;
            snapshotCamera.gameObject.Add<SnapshotCamera>().Set("highScoreSnapshot", snapshot);
            snapshot.Set("camera", snapshotCamera).Set("snapshotRenderers", new[] { snapshotShown }).Set("mmo", over);
        }

        private static GameObject Obj(string name, GameObject parent = null, bool active = true)
        {
            GameObject go = Host.Build.Obj(name, parent);
            go.SetActive(active);
            return go;
        }

        private static GameObject[] Objs(string name, GameObject parent, int count)
        {
            return Enumerable.Range(0, count).Select(i => Obj(name + i, parent, false)).ToArray();
        }

        private static Text Label(string name, GameObject parent, string text = "")
        {
            Text label = Obj(name, parent).Add<Text>();
            label.text = text;
            return label;
        }

        /// <summary>A menu: a root object holding the Menu and a closed menuObj that shows the menu backdrop when opened.</summary>
        private static T NewMenu<T>(MenuType type, bool open = false) where T : Menu
        {
            T menu = Obj(typeof(T).Name).Add<T>();
            menu.menuType = type;
            menu.menuObj = Obj("menuObj", menu.gameObject, open);
            menu.menuObj.Add<ShowMenuArena>();
            return menu;
        }

        private static LootBoxMenuController Crate(GameObject parent)
        {
            return Obj("PrizeCrate", parent, false).Add<LootBoxMenuController>();
        }

        private static CoinDinger Dinger(GameObject parent)
        {
            return Obj("CoinDinger", parent, false).Add<CoinDinger>();
        }

        private static GameObject Prompt(ConnectionOverlay overlay, string field, string message)
        {
            GameObject prompt = Obj(field, overlay.gameObject, false);
            Label("Message", prompt, message);
            overlay.Set(field, prompt);
            return prompt;
        }

        private static PrefabFactory.PrefabEntry[] Entries(string folder, System.Collections.Generic.IEnumerable<string> ids)
        {
            return ids.Select(id => new PrefabFactory.PrefabEntry { id = id, gameObject = Resources.Load(folder + id) }).ToArray();
        }

        private static PerkManager.PerkDefinition Perk(PerkType type, int stackLimit, float weight, string description)
        {
            return new PerkManager.PerkDefinition { type = type, stackable = stackLimit > 0, stackLimit = stackLimit, weight = weight, description = description, icon = new Sprite { name = type.ToString() } };
        }

        /// <summary>A remote address of the game's, pointed at this machine: the GAME_BASE_URL setting (--base-url), by default http://localhost:8765.</summary>
        private static string Remote(string url)
        {
            string root = Environment.GetEnvironmentVariable("GAME_BASE_URL");
            return (string.IsNullOrEmpty(root) ? "http://localhost:8765" : root.TrimEnd('/')) + new Uri(url).AbsolutePath;
        }
    }
}
