/*
 * The standard tracer prefab's component and the base of the seeking tracers. FireEffect copies a
 * shot's descriptor onto it, then calls Init and Cast. Each frame it flies along its forward at
 * its speed, casting a ray over the step: a wall (layer 10) stops it, or turns it once with
 * ricochet; a living player other than its shooter is hit; a piercing tracer goes on through
 * players and walls.
 * Only the copy that does hits (the authority's) sends HitCheck and explosion damage; every copy
 * shows the impacts. Stopped or past its range, it goes back to its pool after timeToLive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletTracer : MonoBehaviour
{
    public enum BulletType
    {
        BASIC,
        BASIC_PIERCING,
        BASIC_EXPLOSIVE,
        BASIC_EXPLOSIVE_PIERCING,
        SEEKING,
        SEEKING_PIERCING,
        SEEKING_EXPLOSIVE,
        SEEKING_EXPLOSIVE_PIERCING
    }

    public NetworkedPlayer shooter;
    public float range = Mathf.Infinity;
    public bool ricochet;
    public bool piercing;
    public bool seeking;
    public bool explosive;
    public BulletType bulletType;
    public int dmgIncrease;
    public bool laser;
    public bool fire;
    public bool tar;
    public int healthDrain;
    public int critLevel;
    public float damage;
    public int lastingEffectMask;

    [SerializeField] protected float speed = 30f;
    [SerializeField] protected float timeToLive = 0.5f;
    // The impact prefab; when it carries an ImpactEffect, each impact is shown through it.
    [SerializeField] protected GameObject destroyEffect;
    [SerializeField] protected GameSound hitSound = GameSound.Gameplay_Impact_Standard;
    [SerializeField] private float explosionRadius = 2f;
    [SerializeField] private float critMultiplier = 2f;

    protected float adjustedSpeed;
    protected float distanceTravelled;
    // Pending hand-backs to the pool: 1 after a wall or the range, 2 after a player; Init kills them all.
    protected Job[] destroyJobs = new Job[3];

    protected const int worldLayer = 10;
    private const float crossing = 0.01f;
    private int playerMask;
    private bool doesHit;
    private bool ricocheted;
    private Collider[] ignored;
    private List<NetworkedPlayer> hitPlayers = new List<NetworkedPlayer>();

    protected virtual void Start()
    {
        playerMask = 1 << LayerMask.NameToLayer("Players");
    }

    public virtual void Init()
    {
        for (int i = 0; i < destroyJobs.Length; i++)
        {
            if (destroyJobs[i] != null)
            {
                destroyJobs[i].Kill();
                destroyJobs[i] = null;
            }
        }
        adjustedSpeed = speed;
        distanceTravelled = 0f;
        doesHit = false;
        ricocheted = false;
        ignored = null;
        hitPlayers.Clear();
    }

    public virtual void Cast(bool doesHit, Collider[] ignore = null)
    {
        this.doesHit = doesHit;
        ignored = ignore;
        adjustedSpeed = speed;
    }

    protected virtual void Update()
    {
        if (adjustedSpeed <= 0f)
        {
            return;
        }
        Vector3 from = transform.position;
        Vector3 dir = transform.forward;
        float step = Mathf.Min(Time.deltaTime * adjustedSpeed, range - distanceTravelled);
        RaycastHit hit;
        // A ray that starts inside a collider misses it, so stepping just past a hit goes on through it.
        while (adjustedSpeed > 0f && Physics.Raycast(from, dir, out hit, step, playerMask | (1 << worldLayer), QueryTriggerInteraction.Ignore))
        {
            Vector3 point = hit.point;
            distanceTravelled += hit.distance;
            step -= hit.distance;
            from = point + dir * crossing;
            if (hit.collider.gameObject.layer == worldLayer)
            {
                bool turn = ricochet && !ricocheted;
                Impact(point, dir, false, piercing && !turn, turn);
                if (turn)
                {
                    dir = Vector3.Reflect(dir, hit.normal);
                    from = point + hit.normal * crossing;
                    transform.rotation = Quaternion.LookRotation(dir);
                    ricocheted = true;
                }
                else if (!piercing)
                {
                    Stop(point, 1);
                }
                continue;
            }
            NetworkedPlayer np = hit.collider.GetComponentInParent<NetworkedPlayer>();
            if (np != null && np != shooter && np.IsAlive() && !hitPlayers.Contains(np) && (ignored == null || System.Array.IndexOf(ignored, hit.collider) < 0))
            {
                hitPlayers.Add(np);
                bool crit = PerkManager.CritCheck(critLevel);
                if (doesHit && shooter != null)
                {
                    SendHit(np, crit ? damage * critMultiplier : damage, point, dir, lastingEffectMask);
                }
                Impact(point, dir, crit, piercing, false);
                if (!piercing)
                {
                    Stop(point, 2);
                }
            }
        }
        if (adjustedSpeed > 0f)
        {
            transform.position = from + dir * step;
            distanceTravelled += step;
            if (distanceTravelled >= range)
            {
                Stop(transform.position, 1);
            }
        }
    }

    private void Stop(Vector3 point, int job)
    {
        transform.position = point;
        adjustedSpeed = 0f;
        destroyJobs[job] = new Job(WaitThenDestroy(timeToLive, true), true);
    }

    private void Impact(Vector3 point, Vector3 dir, bool crit, bool pierced, bool turned)
    {
        if (destroyEffect != null)
        {
            ImpactEffect effect = ObjectPoolManager.CreatePooled(destroyEffect, point, Quaternion.LookRotation(-dir)).GetComponent<ImpactEffect>();
            if (effect != null && (pierced || turned))
            {
                effect.PierceAndOrRicochet(pierced, turned, explosive);
            }
            else if (effect != null)
            {
                effect.Impact(laser, fire, explosive, tar, crit);
            }
        }
        if (explosive && doesHit && shooter != null)
        {
            List<NetworkedPlayer> blasted = new List<NetworkedPlayer>();
            foreach (Collider c in Physics.OverlapSphere(point, explosionRadius, playerMask, QueryTriggerInteraction.Ignore))
            {
                NetworkedPlayer np = c.GetComponentInParent<NetworkedPlayer>();
                if (np != null && np != shooter && np.IsAlive() && !blasted.Contains(np))
                {
                    blasted.Add(np);
                    SendHit(np, PerkManager.ExplosionDamage(), point, np.transform.position - point, 0);
                }
            }
        }
    }

    private void SendHit(NetworkedPlayer np, float dmg, Vector3 point, Vector3 direction, int effectMask)
    {
        np.photonView.RPC("HitCheck", np is AIPlayer ? PhotonNetwork.masterClient : np.photonView.owner, dmg, point, direction, shooter.photonView.viewID, shooter.AiPhotonViewId(), 0.0, PhotonNetwork.time, effectMask);
        PhotonNetwork.SendOutgoingCommands();
    }

    protected IEnumerator WaitThenDestroy(float wait, bool pooled)
    {
        yield return new WaitForSeconds(wait);
        if (this != null)
        {
            if (pooled)
            {
                ObjectPoolManager.DestroyPooled(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
