// Shooting: a player's FireEffect sends tracers that hurt other players through HitCheck. The
// players are bots as AIPlayer.Create makes them, spawned by the SetSpawn RPC as the arena does.
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test gets its own offline room, an empty SoundManager, a flat walkable floor and a
    /// disabled MatchManager, all built after TestEngine has reset the engine.
    /// </summary>
    public class ShootingTests : TestEngine
    {
        public ShootingTests()
        {
            // In offline mode Photon runs RPCs on this machine with no server, so the SetSpawn and
            // StartFireEffect calls below need no connection.
            TestObjects.OfflineRoom();
            TestObjects.Sounds();
            NavMesh.ClearWalkable();
            // The floor is a 40 by 40 box centred on the origin, and every bot in these tests
            // stands within 6 units of the origin.
            NavMesh.AddWalkableBox(new Bounds(Vector3.zero, new Vector3(40f, 0f, 40f)));
            // The MatchManager exists with its PhotonView but is disabled, so Unity calls none of
            // its Update methods while frames run.
            Engine.Build(() => new GameObject("MatchManager").AddComponent<PhotonView>().gameObject.AddComponent<MatchManager>().enabled = false);
        }

        // A bot on layer "Players"; the shooter gets a body with an Animator for its firing poses.
        private static AIPlayer Bot(float x, float z, bool shooter = false)
        {
            AIPlayer bot = null;
            Engine.Build(() =>
            {
                GameObject go = new GameObject("bot");
                go.layer = 8;
                go.transform.position = new Vector3(x, 0f, z);
                go.AddComponent<PhotonView>();
                HealthBar bar = go.AddComponent<HealthBar>();
                // The health bar and nav agent are present but disabled, and the agent is still
                // handed to navAgent below.
                bar.enabled = false;
                NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
                agent.enabled = false;
                FireEffect gun = new GameObject("gun").AddComponent<FireEffect>();
                gun.transform.SetParent(go.transform, false);
                // Set writes the private serialized fields by name and returns the bot, so the
                // calls chain.
                bot = go.AddComponent<AIPlayer>().Set("healthBar", bar).Set("sphereCollider", go.AddComponent<SphereCollider>()).Set("fireEffect", gun);
                bot.navAgent = agent;
                gun.Set("shooter", bot).isAuthority = true;
                if (shooter)
                {
                    Body body = new GameObject("body").AddComponent<Body>();
                    body.gameObject.AddComponent<Animator>();
                    body.transform.SetParent(go.transform, false);
                    bot.Set("body", body);
                }
            });
            // The bot's own position goes into SetSpawn, so spawning leaves it where it was
            // placed.
            bot.photonView.RPC("SetSpawn", PhotonTargets.All, -1, bot.transform.position, Quaternion.identity, 0.0, 0.0);
            return bot;
        }

        private static T Tracer<T>() where T : BulletTracer
        {
            // The tracer is built as an asset rather than a scene object. A homing tracer also
            // gets a gravity-free Rigidbody and a 0.1 radius collider.
            return Engine.BuildAsset(() =>
            {
                T tracer = new GameObject("tracer").AddComponent<T>();
                if (tracer is HomingTracer)
                {
                    tracer.gameObject.AddComponent<Rigidbody>().useGravity = false;
                    tracer.gameObject.AddComponent<SphereCollider>().radius = 0.1f;
                }
                return tracer.gameObject;
            }).GetComponent<T>();
        }

        private static FireEffect.StandardAttackDescriptor Shot()
        {
            // This is one shot per second doing 0.25 damage, so from full health of 1 a single hit
            // leaves 0.75.
            return new FireEffect.StandardAttackDescriptor { tracer_standard = Tracer<BulletTracer>(), period = 1f, damage = 0.25f };
        }

        private static AIPlayer Shoot(FireEffect.StandardAttackDescriptor shot, float turn = 0f)
        {
            AIPlayer shooter = Bot(0f, 0f, true);
            // The yaw turns the shooter about the up axis. At 0 it faces +z, where the targets in
            // most tests stand.
            shooter.transform.rotation = Quaternion.Euler(0f, turn, 0f);
            ((FireEffect)shooter.Get("fireEffect")).SetStandardAttack(shot);
            shooter.photonView.RPC("StartFireEffect", PhotonTargets.All);
            return shooter;
        }

        [Fact]
        public void StandardShotLowersTheHealthOfThePlayerItReaches()
        {
            AIPlayer target = Bot(0f, 5f);
            AIPlayer shooter = Shoot(Shot());

            // The assertion expects exactly one hit within these 40 frames: 1 − 0.25 = 0.75.
            Frames(40);

            Assert.Equal(0.75f, target.health, 3);
            // A special started before its descriptor has come waits for it and fires nothing.
            ((FireEffect)shooter.Get("fireEffect")).StartSpecial();
            Frames(70);
            Assert.Equal(0.75f, target.health, 3);
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void SeekingShotTurnsToThePlayerAndHurtsIt()
        {
            // At x = 2 the target is off the straight line of fire, so only the seeking tracer can
            // reach it.
            AIPlayer target = Bot(2f, 5f);
            FireEffect.StandardAttackDescriptor shot = Shot();
            shot.seeking = true;
            shot.tracer_seeking = Tracer<HomingTracer>();
            Shoot(shot);

            Frames(50);

            Assert.Equal(0.75f, target.health, 3);
        }

        [Fact]
        public void ShotPastItsRangeHitsNothingAndGoesBackToItsPool()
        {
            AIPlayer target = Bot(0f, 5f);
            FireEffect.StandardAttackDescriptor shot = Shot();
            // A range of 3 ends short of the target 5 units away.
            shot.range = 3f;
            shot.period = 2f;
            Shoot(shot);

            Frames(90);

            Assert.Equal(1f, target.health);
            // FindObjectsOfType finds only active objects, so an empty result means every tracer
            // has been deactivated back into its pool.
            Assert.Empty(Object.FindObjectsOfType<BulletTracer>());
        }

        [Fact]
        public void ShotStopsAtTheFirstPlayerUnlessPiercing()
        {
            AIPlayer front = Bot(0f, 3f);
            AIPlayer back = Bot(0f, 6f);
            FireEffect.StandardAttackDescriptor shot = Shot();
            Shoot(shot);

            // The first shot stops at the front bot, 3 units out, so the back bot at 6 keeps full
            // health.
            Frames(30);
            Assert.Equal(0.75f, front.health, 3);
            Assert.Equal(1f, back.health);

            // The descriptor is changed after SetStandardAttack, and the test expects later shots
            // to follow it. The next piercing shot takes front to 0.5 and back to 0.75.
            shot.piercing = true;
            Frames(70);
            Assert.Equal(0.5f, front.health, 3);
            Assert.Equal(0.75f, back.health, 3);
        }

        [Fact]
        public void ShotStopsAtAWallUnlessItRicochetsOrPierces()
        {
            Engine.Build(() =>
            {
                BoxCollider wall = new GameObject("wall").AddComponent<BoxCollider>();
                wall.gameObject.layer = 10;
                // The wall's near face is at z = 3.0, which is 3.1 minus half of 0.2. A shot
                // turned 45 degrees meets that face at x = 3, z = 3.
                wall.transform.position = new Vector3(0f, 0f, 3.1f);
                wall.size = new Vector3(20f, 2f, 0.2f);
            });
            AIPlayer target = Bot(6f, 0f);
            AIPlayer behind = Bot(6f, 6f);
            FireEffect.StandardAttackDescriptor shot = Shot();
            Shoot(shot, 45f);

            Frames(40);
            // With no ricochet the shot ends at the wall, so the target at (6, 0) is untouched.
            Assert.Equal(1f, target.health);

            // A ricochet off the wall's face flips the z direction. From (3, 3), heading +x and
            // −z, the shot reaches (6, 0), while the bot at (6, 6) on the straight line stays
            // unhurt.
            shot.ricochet = true;
            Frames(60);
            Assert.Equal(0.75f, target.health, 3);
            Assert.Equal(1f, behind.health);

            shot.ricochet = false;
            // Piercing carries the shot through the wall along the straight 45 degree line to (6,
            // 6), and the target stays at 0.75.
            shot.piercing = true;
            Frames(60);
            Assert.Equal(0.75f, target.health, 3);
            Assert.Equal(0.75f, behind.health, 3);
        }

        [Fact]
        public void ArmourAndLastingEffectBitsReachTheHitPlayer()
        {
            AIPlayer target = Bot(0f, 5f);
            // The armour perk is set to level 3 directly in the perk table, and the 5 second
            // period leaves room for one shot in this test.
            target.ActivePerks()[PerkType.PLAYER_ARMOR] = 3;
            FireEffect.StandardAttackDescriptor shot = Shot();
            shot.damage = 0.5f;
            shot.period = 5f;
            // Each lasting effect is one bit at its enum position, so this shot carries both FIRE
            // and LASER.
            shot.lastingEffectMask = (1 << (int)FireEffect.LastingEffectType.FIRE) | (1 << (int)FireEffect.LastingEffectType.LASER);
            Shoot(shot);

            // The loop waits frame by frame, up to 60 frames, for the first hit, so the next check
            // sees that hit alone.
            for (int i = 0; i < 60 && target.health == 1f; i++)
            {
                Frames(1);
            }
            // The 0.5 hit removes only 0.425, so armour lowered it. The test then expects a
            // further drop to about 0.525 over the next 60 frames, after the hit itself.
            Assert.Equal(0.575f, target.health, 3);

            Frames(60);
            Assert.Equal(0.525f, target.health, 0.005f);
        }
    }
}
