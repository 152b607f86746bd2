// The arena scenes and the tutorial scene, as their scene files would hold them: a walkable floor
// walled in, the Arena with spawn points and a wander loop, the camera rig, the touch input, the
// HUD under UIManager and the MatchManager (TutorialArena and TutorialManager in the tutorial).
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Host
{
    public static class ArenaScenes
    {
        // Arena.InitXP lays its pickup grid over the floor turned 45 degrees: both sides of that grid
        // are (width + depth) / sqrt 2 long.
        public static void Build(Level level)
        {
            float width = level == Level.AIRPORT ? 34f : level == Level.DESERT ? 30.23f : 26.46f;
            Scene(width, 60.46f - width, level == Level.DESERT ? new Color(0.9f, 0.8f, 0.6f, 1f) : new Color(0.4f, 0.6f, 0.4f, 1f), false);
        }

        public static void BuildTutorial()
        {
            Scene(19.62f, 19.62f, new Color(0.5f, 0.5f, 0.5f, 1f), true);
        }

        private static GameObject Obj(string name, GameObject parent = null, int layer = 0)
        {
            return Host.Build.Obj(name, parent, layer);
        }

        private static GameObject[] Ring(string name, GameObject parent, int count, float radius)
        {
            GameObject[] ring = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                float a = i * 2f * Mathf.PI / count;
                ring[i] = Obj(name + i, parent).At(radius * (float)Math.Sin(a), 0f, radius * (float)Math.Cos(a));
            }
            return ring;
        }

        private static GameObject Wall(string name, int layer, float x, float z, float sx, float sz)
        {
            GameObject go = Obj(name, null, layer).At(x, 1.5f, z);
            go.Add<BoxCollider>().size = new Vector3(sx, 3f, sz);
            return go;
        }

        // A UI object, with a line of text when given one.
        private static GameObject Panel(string name, GameObject parent, bool active, string text = null)
        {
            GameObject go = Obj(name, parent, 5);
            go.Add<RectTransform>();
            if (text != null)
            {
                Obj("Text", go, 5).Add<Text>().text = text;
            }
            go.SetActive(active);
            return go;
        }

        private static void Scene(float w, float d, Color clear, bool tutorial)
        {
            NavMesh.ClearWalkable();
            NavMesh.AddWalkableBox(new Bounds(new Vector3(0f, -0.5f, 0f), new Vector3(w, 1f, d)));
            Obj("Floor").At(0f, -0.5f, 0f).Add<BoxCollider>().size = new Vector3(w, 1f, d);
            Wall("WallNorth", 10, 0f, d / 2f + 0.5f, w + 2f, 1f);
            Wall("WallSouth", 10, 0f, -d / 2f - 0.5f, w + 2f, 1f);
            Wall("WallEast", 10, w / 2f + 0.5f, 0f, 1f, d);
            Wall("WallWest", 10, -w / 2f - 0.5f, 0f, 1f, d);
            Wall("Crate", 12, w / 2f - 2f, d / 2f - 2f, 1.5f, 1.5f);

            GameObject rig = Obj("MainCameraTarget");
            rig.Add<FollowPlayer>();
            GameObject cam = Obj("MainCamera", rig).At(0f, 20f, -20f);
            cam.tag = "MainCamera";
            cam.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
            Camera main = cam.Add<Camera>();
            main.orthographic = true;
            main.orthographicSize = PerkManager.WideViewOrthographicSize(0);
            cam.Add<GameCamera>();
            GameObject uiCam = Obj("UICamera", null, 5);
            uiCam.tag = "UICamera";
            uiCam.Add<Camera>().orthographic = true;

            GameObject arenaGo = Obj("Arena");
            arenaGo.Add<PhotonView>();
            Arena arena = tutorial ? arenaGo.Add<TutorialArena>() : arenaGo.Add<Arena>();
            GameObject spawns = Obj("SpawnPoints");
            SpawnPoint[] points = Array.ConvertAll(Ring("SpawnPoint", spawns, 6, Math.Min(w, d) / 2f - 3f), g => g.Add<SpawnPoint>());
            if (tutorial)
            {
                points[0].transform.localPosition = Vector3.zero;
            }
            foreach (SpawnPoint p in points)
            {
                p.Set("randomRotation", true).Set("spawnParticles", new ParticleSystem[0]);
            }
            GameObject loop = Obj("AIWanderLoop");
            AIWanderLoop wander = loop.Add<AIWanderLoop>();
            wander.nodes = Array.ConvertAll(Ring("Node", loop, 8, Math.Min(w, d) / 2f - 5f), g => g.transform);
            arena.Set("spawnPoints", points).Set("aiWanderLoop", wander).Set("clearColor", clear)
                .Set("xpPickupPrefab", Prefabs.XpPickup.GetComponent<PickupXP>())
                .Set("xpPickupMagnetPrefab", Prefabs.XpMagnet.GetComponent<PickupXpMagnet>())
                .Set("coinMagnetPrefab", Prefabs.CoinMagnet.GetComponent<PickupXpMagnet>());

            GameObject ui = Obj("UI", null, 5);
            ui.Add<PhotonView>();
            UIManager manager = ui.Add<UIManager>();
            ui.Add<CameraShake>();
            GameObject canvasGo = Obj("Canvas", ui, 5);
            Canvas canvas = canvasGo.Add<Canvas>();
            GameObject hud = Panel("GameplayUI", canvasGo, true);
            Text[] ranks = new Text[5];
            for (int i = 0; i < ranks.Length; i++)
            {
                GameObject row = Obj("Rank" + (i + 1), hud, 5);
                ranks[i] = row.Add<Text>();
                row.Add<Outline>();
            }
            GameObject xpBar = Obj("XpBar", hud, 5);
            xpBar.Add<XpBar>();
            Animator xpBarAnimator = xpBar.Add<Animator>();
            xpBarAnimator.AddEvent("levelUp", 0.5f, "ChangeLevelText");
            manager.Set("gameplayUI", hud).Set("rankList", ranks).Set("xpBarAnimator", xpBarAnimator)
                .Set("killReportPrefab", Prefabs.KillReportRow.GetComponent<KillReport>()).Set("killReportParent", Obj("KillReports", hud, 5).transform);
            Obj("PlayerIndicators", hud, 5).Add<PlayerIndicators>();
            Obj("SpecialButton", hud, 5).Add<SpecialButton>();

            GameObject input = Obj("InputManager", null, 5);
            input.Add<InputManager>().Set("uiCanvas", canvas);

            GameObject board = Panel("Scoreboard", canvasGo, false);
            board.Add<PlayerList>().Set("entryProto", Panel("Entry", board, false).Add<MatchInfoEntry>())
                .Set("inviteEntry", Panel("Invite", board, false, "Invite")).Set("populateOnEnable", true);
            Obj("ScoresButton", hud, 5).Add<ScoresButton>().Set("scoresList", board).Set("inputManager", input);
            GameObject settings = Panel("SettingsBG", canvasGo, false, "Settings");
            Obj("SettingsButton", hud, 5).Add<SettingsMenu>().Set("settingsBG", settings).Set("info", Panel("Info", settings, false, "Info"));

            GameObject selector = Panel("PerkSelector", canvasGo, true);
            ScrollRect[] reels = new ScrollRect[3];
            Button[] buttons = new Button[3];
            Transform[] contents = new Transform[3];
            Transform[] finals = new Transform[3];
            for (int n = 0; n < 3; n++)
            {
                GameObject reel = Obj("Reel" + n, selector, 5);
                reels[n] = reel.Add<ScrollRect>();
                buttons[n] = Obj("Button" + n, selector, 5).Add<Button>();
                GameObject content = Obj("Content", reel, 5);
                contents[n] = content.transform;
                Obj("Icon", content, 5).Add<Image>();
                finals[n] = Obj("FinalIcon", content, 5).Add<Image>().transform;
            }
            selector.Add<PerkSelector>().Set("scrollRects", reels).Set("buttons", buttons).Set("contentContainers", contents).Set("finalIcons", finals);

            GameObject matchGo = Obj("MatchManager");
            matchGo.Add<PhotonView>();
            MatchManager match = tutorial ? matchGo.Add<TutorialManager>() : matchGo.Add<MatchManager>();
            match.arena = arena;
            match.Set("inputManager", input).Set("gameplayCanvas", canvasGo);
            if (tutorial)
            {
                match.Set("movePrompt", Panel("MovePrompt", canvasGo, false, "Move with the left stick"))
                    .Set("collectPrompt", Panel("CollectPrompt", canvasGo, false, "Collect XP to level up"))
                    .Set("shootPrompt", Panel("ShootPrompt", canvasGo, false, "Aim and shoot with the right stick"))
                    .Set("fightPrompt", Panel("FightPrompt", canvasGo, false, "Defeat the bots"))
                    .Set("completePrompt", Panel("CompletePrompt", canvasGo, false, "Tutorial complete"));
            }
        }
    }
}
