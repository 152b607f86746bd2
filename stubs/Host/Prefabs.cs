// The prefabs of the build, as the project's prefab files would hold them: those src/ loads by path
// are registered with Resources; those that scenes and prefabs link in the Inspector are assets built
// once (outside the scene) and reached through the properties below.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Hosting;

namespace Host
{
    public static class Prefabs
    {
        private static readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();

        public static void Register()
        {
            assets.Clear();
            Resources.Register("Prefabs/NetworkedPlayer", () => Player<NetworkedPlayer>("NetworkedPlayer"));
            Resources.Register("Prefabs/AIPlayer", BuildAIPlayer);
            Resources.Register("Prefabs/Soldiers/Mine", BuildMine);
            Resources.Register("Prefabs/Pickups/CoinPickup", BuildCoin);
            foreach (string id in Characters.MaleBodies)
            {
                RegisterBody(id, false);
            }
            foreach (string id in Characters.FemaleBodies)
            {
                RegisterBody(id, true);
            }
            foreach (string id in Characters.MaleHeads)
            {
                Resources.Register("Prefabs/Soldiers/Heads/" + id, () => BuildHead(id, false));
            }
            foreach (string id in Characters.FemaleHeads)
            {
                Resources.Register("Prefabs/Soldiers/Heads/" + id, () => BuildHead(id, true));
            }
        }

        private static void RegisterBody(string id, bool female)
        {
            Resources.Register("Prefabs/Soldiers/Bodies/" + id, () => BuildBody(id, female));
            Resources.Register("Prefabs/Heroes/" + id, () => BuildBody(id, female));
        }

        public static GameObject Ragdoll => Asset("Ragdoll", BuildRagdoll);
        public static GameObject Tracer => Asset("Tracer", () => Bullet<BulletTracer>("Tracer"));
        public static GameObject SeekingTracer => Asset("SeekingTracer", () => Bullet<HomingTracer>("SeekingTracer"));
        public static GameObject Impact => Asset("ImpactEffect", () => Build.Obj("ImpactEffect").Add<ImpactEffect>().gameObject);
        public static GameObject Laser => Asset("DroneLaser", BuildLaser);
        public static GameObject XpPickup => Asset("PickupXP", BuildXpPickup);
        public static GameObject XpMagnet => Asset("PickupXpMagnet", () => Build.Obj("PickupXpMagnet").Add<PickupXpMagnet>().gameObject);
        public static GameObject CoinMagnet => Asset("CoinMagnet", () => Build.Obj("CoinMagnet").Add<PickupXpMagnet>().Set("isCoin", true).gameObject);
        public static GameObject KillReportRow => Asset("KillReport", () => Build.Obj("KillReport", null, 5).Add<KillReport>().gameObject);

        private static GameObject Asset(string name, Func<GameObject> build)
        {
            GameObject go;
            if (!assets.TryGetValue(name, out go) || go == null)
            {
                go = Engine.BuildAsset(build);
                assets[name] = go;
            }
            return go;
        }

        private static LayerMask Mask(int layer)
        {
            return 1 << layer;
        }

        private static SphereCollider Sphere(GameObject go, float radius, bool trigger)
        {
            SphereCollider c = go.Add<SphereCollider>();
            c.radius = radius;
            c.isTrigger = trigger;
            return c;
        }

        // The player and bot prefabs: a kinematic body whose one solid collider, on layer Players, is what
        // shots, bots, pickups and mines find; effects the code plays through their particle systems.
        private static GameObject Player<T>(string name) where T : NetworkedPlayer
        {
            GameObject go = Build.Obj(name, null, 8);
            go.Add<PhotonView>();
            T np = go.Add<T>();
            Rigidbody rb = go.Add<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
            SphereCollider hitBox = Sphere(go, 0.6f, false);
            hitBox.center = Vector3.up;
            GameObject bar = Build.Obj("HealthBar", go, 8).At(0f, 2.5f, 0f);
            GameObject magnet = Build.Obj("Magnet", go, 2);
            magnet.tag = "Magnet";
            magnet.SetActive(false);
            np.Set("sphereCollider", hitBox).Set("magnetCollider", Sphere(magnet, 3f, true))
                .Set("fireEffect", Build.Obj("FireEffect", go, 8).Add<FireEffect>().Set("shooter", np))
                .Set("healthBar", bar.Add<HealthBar>().Set("networkedPlayer", np).Set("canvasGroup", bar.Add<CanvasGroup>()));
            foreach (string fx in new[] { "coinPickupEffect", "healthPickupEffect", "xpPickupEffect", "levelUpEffect", "perkSelectEffect", "crownEffect", "crownPoofEffect" })
            {
                np.Set(fx, Build.Obj(fx, go, 8).Add<ParticleSystem>().gameObject);
            }
            GameObject dronesGo = Build.Obj("Drones", go, 8);
            Drone[] drones = new Drone[3];
            for (int i = 0; i < drones.Length; i++)
            {
                GameObject d = Build.Obj("Drone" + i, dronesGo, 8).At(0f, 1.5f, 0f);
                d.SetActive(false);
                GameObject frame = Build.Obj("Frame", d, 8);
                frame.Add<MeshFilter>();
                GameObject rotor = Build.Obj("Rotor", frame, 8);
                rotor.Add<MeshFilter>();
                drones[i] = d.Add<Drone>().Set("droneIndex", i).Set("damage", 0.05f).Set("castMask", Mask(10)).Set("attackMask", Mask(8))
                    .Set("rotors", new[] { rotor.transform }).Set("droneFrame", frame.transform);
            }
            dronesGo.Add<Drones>().Set("drones", drones).Set("droneLaserPrefab", Laser.GetComponent<DroneLaser>());
            Build.Obj("MineDropper", go, 8).Add<MineDropper>();
            return go;
        }

        private static GameObject BuildAIPlayer()
        {
            GameObject go = Player<AIPlayer>("AIPlayer");
            AIController brain = go.Add<AIController>().Set("aiPlayer", go.GetComponent<AIPlayer>()).Set("targetMask", Mask(8)).Set("pickupsMask", Mask(9));
            brain.enabled = false;
            go.Add<NavMeshAgent>().speed = 3f;
            go.GetComponent<AIPlayer>().Set("aiController", brain);
            return go;
        }

        // A body with the named pivots that Body and the ragdoll use, and a gun whose muzzle is the attack origin.
        private static GameObject BuildBody(string id, bool female)
        {
            GameObject go = Build.Obj(id);
            go.Add<Animator>();
            GameObject legs = Build.Obj("legs_pivot", go).At(0f, 0.5f, 0f);
            Build.Obj("leg_left_pivot", legs).At(-0.2f, 0f, 0f);
            Build.Obj("leg_right_pivot", legs).At(0.2f, 0f, 0f);
            GameObject torso = Build.Obj("body_pivot", go).At(0f, 1f, 0f);
            Build.Obj("arm_left_pivot", torso).At(-0.4f, 0f, 0f);
            GameObject gun = Build.Obj("gun", Build.Obj("arm_right_pivot", torso).At(0.4f, 0f, 0f));
            gun.Add<Gun>();
            Build.Obj("muzzle", gun).At(0f, 0f, 0.6f).Add<AttackTransform>();
            Body b = go.Add<Body>();
            b.id = id;
            b.sex = female ? Body.Sex.FEMALE : Body.Sex.MALE;
            b.trophyLevel = Array.IndexOf(Characters.TrophyBodies, id);
            b.trophyUnlock = b.trophyLevel >= 0;
            b.headPivot = Build.Obj("head_pivot_anim", torso).At(0f, 0.6f, 0f).transform;
            b.bodyPivot = torso.transform;
            b.legsPivot = legs.transform;
            foreach (string parts in new[] { "leftLegParts", "rightLegParts", "bodyParts", "headParts", "leftArmParts", "rightArmParts" })
            {
                b.Set(parts, new GameObject[0]);
            }
            b.Set("standardAttackDescriptor", new FireEffect.StandardAttackDescriptor
            {
                tracer_standard = Tracer.GetComponent<BulletTracer>(),
                tracer_seeking = SeekingTracer.GetComponent<BulletTracer>(),
                period = 0.3f,
                spreadAngle = 4f,
                numProjectiles = 1,
                range = PerkManager.Range(0)
            });
            return go;
        }

        // A head with a crown for each armour priority.
        private static GameObject BuildHead(string id, bool female)
        {
            GameObject go = Build.Obj(id);
            Head h = go.Add<Head>();
            h.id = id;
            h.isFemale = female;
            h.skinColor = female ? new Color(0.96f, 0.8f, 0.69f, 1f) : new Color(0.87f, 0.67f, 0.5f, 1f);
            h.trophyLevel = Array.IndexOf(Characters.TrophyHeads, id);
            h.trophyUnlock = h.trophyLevel >= 0;
            h.Set("perkParts", new GameObject[0]);
            for (int p = 0; p < 4; p++)
            {
                Build.Obj("crown" + p, go).At(0f, 0.4f, 0f).Add<Crown>().Set("priority", p).Set("topOffset", new Vector3(0f, 0.3f, 0f));
            }
            return go;
        }

        // The body's pivots, each a falling piece.
        private static GameObject BuildRagdoll()
        {
            GameObject go = Build.Obj("Ragdoll", null, 13);
            string[] pivots = { "leg_left_pivot", "leg_right_pivot", "body_pivot", "arm_left_pivot", "arm_right_pivot", "head_pivot_anim" };
            float[] xs = { -0.2f, 0.2f, 0f, -0.4f, 0.4f, 0f };
            float[] ys = { 0.5f, 0.5f, 1f, 1f, 1f, 1.6f };
            for (int i = 0; i < pivots.Length; i++)
            {
                GameObject p = Build.Obj(pivots[i], go, 13).At(xs[i], ys[i], 0f);
                p.Add<Rigidbody>();
                Sphere(p, 0.2f, false);
            }
            return go;
        }

        // Its own trigger is where a rival sets it off.
        private static GameObject BuildMine()
        {
            GameObject go = Build.Obj("Mine", null, 11);
            go.Add<PhotonView>();
            go.Add<Mine>().Set("collider", Sphere(go, 1f, true)).Set("explodeMask", Mask(8)).Set("damage", 0.3f).Set("blastRadius", 2.5f)
                .Set("friendlyColor", Color.green)
                .Set("dropArc", new AnimationCurve(new Keyframe(0f, 0f, 4f, 4f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, -4f, -4f)));
            return go;
        }

        // A coin that falls to the floor; the trigger around it is where players reach it.
        private static GameObject BuildCoin()
        {
            GameObject go = Build.Obj("CoinPickup", null, 9);
            go.Add<PhotonView>();
            go.Add<PickupCoin>();
            go.Add<Rigidbody>();
            Sphere(go, 0.25f, false);
            Sphere(Build.Obj("Reach", go, 9), 1f, true);
            return go;
        }

        // The seeking kinds fly as bodies that collide.
        private static GameObject Bullet<T>(string name) where T : BulletTracer
        {
            GameObject go = Build.Obj(name);
            go.Add<T>().Set("destroyEffect", Impact);
            if (typeof(T) != typeof(BulletTracer))
            {
                go.Add<Rigidbody>().useGravity = false;
                Sphere(go, 0.1f, false);
            }
            return go;
        }

        private static GameObject BuildLaser()
        {
            GameObject go = Build.Obj("DroneLaser");
            go.Add<DroneLaser>().Set("lineRenderers", new[] { go.Add<LineRenderer>() }).Set("timeToLive", 0.3f);
            return go;
        }

        private static GameObject BuildXpPickup()
        {
            GameObject go = Build.Obj("PickupXP", null, 9);
            Sphere(go, 0.5f, true).center = new Vector3(0f, 0.5f, 0f);
            go.Add<PickupXP>().Set("magnetOccludeMask", Mask(10));
            return go;
        }
    }
}
