/*
 * Runs a player's gunfire while the effect is playing. The standard and special descriptors are
 * set from outside, and StartSpecial switches between them. Each time the period elapses, Update
 * starts the CastProjectiles coroutine, which spawns pooled BulletTracers in a fan, copies the
 * descriptor onto each and casts it. Update then plays a shot sound whose volume follows
 * dmgIncrease. Aiming up stops fire, and shooting resumes 0.25 s after aiming up ends.
 */
using UnityEngine;
using System.Collections;

public class FireEffect : MonoBehaviour {

    [SerializeField] NetworkedPlayer shooter;
    [System.Serializable]
    public class StandardAttackDescriptor {
        public BulletTracer tracer_standard;
        public BulletTracer tracer_seeking;
        public float period;
        public float stagger;
        public float spreadAngle;
        public int numProjectiles;
        public float range = Mathf.Infinity;
        public float damage = 0.05f;

        public bool piercing;

        public bool ricochet;

        public AudioClip sound;

        public BulletTracer.BulletType bulletType;

        public bool seeking;
        public bool explosive;

        public int dmgIncrease;

        public bool laser;
        public bool fire;
        public bool tar;
        public int healthDrain;

        public int critLevel;

        public int lastingEffectMask;
    }

    public enum LastingEffectType {
        NONE,
        FIRE,
        TAR,
        HEALTH_DRAIN_GIVE,
        HEALTH_DRAIN_TAKE,
        LASER,

        /// <summary>
        /// COUNT comes after the real values, so its value equals how many there are.
        /// </summary>
        COUNT
    }

    /// <summary>
    /// In Update, only STANDARD and DRAIN_FABFEM specials spawn projectiles. The other types still
    /// reset the timer and play the sound.
    /// </summary>
    public enum SpecialType {
        STANDARD,
        AREA_PROJECTILES,
        AREA_WAVE,
        SHIELD_CAPTAIN,
        SHIELD_LIMELIGHT,
        DRAIN_FABFEM,
    }

    [System.Serializable]
    public class SpecialAttackDescriptor : StandardAttackDescriptor {
        public SpecialType specialType;
        public LastingEffectType lastingEffectType;
        public GameObject extraEffect;
        public bool extraEffectFollowsPlayer;
        public float duration;
        public float cooldown;
    }

    public void SetAttackOrigin (Transform origin) {
        standardAttackOrigin = origin;
    }

    [HideInInspector] public Transform standardAttackOrigin;
    [HideInInspector] Transform specialAttackOrigin;

    public bool isAuthority;

    bool isPlaying;

    bool isSpecial;

    public void StartSpecial () {
        isSpecial = true;
    }

    public void StopSpecial () {
        isSpecial = false;
    }

    public bool IsPlaying () {
        return isPlaying;
    }

    public void StartEffect () {
        isPlaying = true;
        // The first shot comes 0.25 s after starting.
        nextTracer = Time.time + 0.25f;
    }

    public void StopEffect () {
        isPlaying = false;
        nextTracer = Time.time;
    }

    float lastAimUpTime;

    void Update () {
        if (isPlaying) {
            // Records the time and skips firing while aiming up. The check below then holds fire
            // for another 0.25 s.
            if (shooter.aimingUp) {
                lastAimUpTime = Time.time;
                return;
            }

            if (Time.time > nextTracer && Time.time > lastAimUpTime + 0.25f) {
                //shooting
                if ((standardAttackDescriptor == null && !isSpecial) || (specialAttackDescriptor == null && isSpecial)) {
                    //still waiting for specifications
                    nextTracer = Time.time + 1f;
                    return;
                }
                // The standard descriptor is needed even during a special, because the sound
                // settings below read it.
                if (standardAttackDescriptor == null)
                    return;

                float period = isSpecial ? specialAttackDescriptor.period : standardAttackDescriptor.period;
                GameObject specialEffect = isSpecial ? specialAttackDescriptor.extraEffect : null;

                if (!isSpecial || specialAttackDescriptor.specialType == SpecialType.STANDARD || specialAttackDescriptor.specialType == SpecialType.DRAIN_FABFEM || !isSpecial) {
                    var attackDescriptor = isSpecial ? specialAttackDescriptor : standardAttackDescriptor;
                    // Non-seeking attacks need tracer_standard and seeking ones need
                    // tracer_seeking. With the matching tracer null, nothing spawns but the timer
                    // still advances.
                    if (!attackDescriptor.seeking && attackDescriptor.tracer_standard != null) {
                        StartCoroutine(CastProjectiles(attackDescriptor, isSpecial ? specialAttackDescriptor.lastingEffectType : LastingEffectType.NONE));

                        if (specialEffect != null) {
                            GameObject go = ObjectPoolManager.CreatePooled(specialEffect, shooter.transform.position, shooter.transform.rotation);
                            // Parenting makes the extra effect move with this object instead of
                            // staying where it spawned.
                            if (specialAttackDescriptor.extraEffectFollowsPlayer)
                                go.transform.SetParent(transform);
                        }
                    } else if (attackDescriptor.seeking && attackDescriptor.tracer_seeking != null) {
                        StartCoroutine(CastProjectiles(attackDescriptor, isSpecial ? specialAttackDescriptor.lastingEffectType : LastingEffectType.NONE));

                        if (specialEffect != null) {
                            GameObject go = ObjectPoolManager.CreatePooled(specialEffect, shooter.transform.position, shooter.transform.rotation);
                            if (specialAttackDescriptor.extraEffectFollowsPlayer)
                                go.transform.SetParent(transform);
                        }
                    }
                }
                nextTracer = Time.time + period;

                shotBaseSound = standardAttackDescriptor.laser ? GameSound.Gameplay_GunShot_Lazer : GameSound.Gameplay_GunShot_Standard;
                // Volume follows dmgIncrease: 0.6 at level 0 or any unlisted value, then 0.75,
                // 0.85 and 1 for levels 1 to 3.
                switch (standardAttackDescriptor.dmgIncrease) {
                    case 0:
                    default:
                        shotVolume = 0.6f;
                        break;
                    case 1:
                        shotVolume = 0.75f;
                        break;
                    case 2:
                        shotVolume = 0.85f;
                        break;
                    case 3:
                        shotVolume = 1f;
                        break;
                }
                SoundManager.PlaySoundAt(shotBaseSound, transform.position, shotVolume);
                // A tar attack layers a second sound on top at the same volume.
                if (standardAttackDescriptor.tar)
                    SoundManager.PlaySoundAt(GameSound.Gameplay_Gunshot_Tar, transform.position, shotVolume);
            }
        }
    }

    float shotVolume;

    GameSound shotBaseSound = GameSound.Gameplay_GunShot_Standard;

    /// <summary>
    /// A coroutine, so the stagger can pause between the projectiles of one volley. The rotation
    /// always comes from this transform, even when another origin supplies the position.
    /// </summary>
    IEnumerator CastProjectiles (StandardAttackDescriptor descriptor, LastingEffectType lastingEffectType = LastingEffectType.NONE) {
        if (descriptor.critLevel > 0 && critMuzzleEffect != null)
                critMuzzleEffect.Play();

        Transform origin = transform;
        var startRotation = transform.rotation; 
        // For a full circle, the base is turned to face backward, so the fan centres behind and
        // its two ends meet in front.
        if (descriptor.spreadAngle >= 360f)
            startRotation = Quaternion.AngleAxis(180f, Vector3.up) * startRotation;

        // Special descriptors use specialAttackOrigin and standard ones use standardAttackOrigin.
        // When the matching origin is unset, this transform is used.
        if (descriptor is SpecialAttackDescriptor && specialAttackOrigin != null)
            origin = specialAttackOrigin;
        else if (!(descriptor is SpecialAttackDescriptor) && standardAttackOrigin != null)
            origin = standardAttackOrigin;

        if (descriptor.numProjectiles < 2) {
            BulletTracer tracer;
            if (!descriptor.seeking)
                tracer = descriptor.tracer_standard;
            else
                tracer = descriptor.tracer_seeking;

            // A single projectile gets a random yaw within half the spread either side. A spread
            // of 10 gives between -5 and +5 degrees.
            GameObject go = ObjectPoolManager.CreatePooled(tracer.gameObject, origin.position, startRotation * Quaternion.Euler(0f, Random.Range(-1f, 1f) * descriptor.spreadAngle / 2f, 0f));
            BulletTracer bt = go.GetComponent<BulletTracer>();
            if (bt != null) {
                bt.shooter = shooter;
                bt.range = descriptor.range;

                bt.ricochet = descriptor.ricochet;
                bt.piercing = descriptor.piercing;
                bt.seeking = descriptor.seeking;
                bt.explosive = descriptor.explosive;

                bt.bulletType = descriptor.bulletType;


                bt.dmgIncrease = descriptor.dmgIncrease;
                bt.laser = descriptor.laser;
                bt.fire = descriptor.fire;
                bt.tar = descriptor.tar;

                bt.healthDrain = descriptor.healthDrain;
                bt.critLevel = descriptor.critLevel;
                bt.damage = descriptor.damage;
                bt.lastingEffectMask = descriptor.lastingEffectMask;

                // Init runs only after every field has been copied, and isAuthority is passed on
                // to Cast.
                bt.Init();
                bt.Cast(isAuthority, null);
            }
        } else
            for (int i = 0; i < descriptor.numProjectiles; i++) {
                BulletTracer tracer;
                if (!descriptor.seeking)
                    tracer = descriptor.tracer_standard;
                else
                    tracer = descriptor.tracer_seeking;

                // Spaces the projectiles evenly across the spread. Three projectiles over 30
                // degrees get -15, 0 and +15. numProjectiles is at least 2 here, so the divisor is
                // never zero.
                GameObject go = ObjectPoolManager.CreatePooled(tracer.gameObject, origin.position, startRotation * Quaternion.Euler(0f, ((float)i / (float)(descriptor.numProjectiles - 1) - 0.5f) * descriptor.spreadAngle, 0f));
                BulletTracer bt = go.GetComponent<BulletTracer>();
                if (bt != null) {
                    bt.shooter = shooter;
                    bt.range = descriptor.range;

                    bt.ricochet = descriptor.ricochet;
                    bt.piercing = descriptor.piercing;
                    bt.seeking = descriptor.seeking;
                    bt.explosive = descriptor.explosive;

                    bt.bulletType = descriptor.bulletType;


                    bt.dmgIncrease = descriptor.dmgIncrease;
                    bt.laser = descriptor.laser;
                    bt.fire = descriptor.fire;
                    bt.tar = descriptor.tar;

                    bt.healthDrain = descriptor.healthDrain;
                    bt.critLevel = descriptor.critLevel;
                    bt.damage = descriptor.damage;
                    bt.lastingEffectMask = descriptor.lastingEffectMask;

                    bt.Init();
                    bt.Cast(isAuthority, null);
                }
                // The wait also follows the last projectile. A zero stagger fires the whole fan in
                // one frame.
                if (descriptor.stagger > 0f)
                    yield return new WaitForSeconds(descriptor.stagger);
            }
    }

    public void SetStandardAttack (StandardAttackDescriptor descriptor) {
        standardAttackDescriptor = descriptor;
    }

    public void SetSpecialAttack (SpecialAttackDescriptor descriptor) {
        specialAttackDescriptor = descriptor;
    }

    StandardAttackDescriptor standardAttackDescriptor;
    SpecialAttackDescriptor specialAttackDescriptor;

    [HideInInspector] public ParticleSystem critMuzzleEffect;

    float nextTracer;
}
