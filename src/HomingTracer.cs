/*
 * Projectile that flies along its forward axis, periodically picks the nearest visible living
 * player in front of it and turns toward them. Cast starts it and makes it ignore the shooter's
 * colliders. Update steers and moves it until its range runs out. OnCollisionEnter stops it on the
 * world layer or on another player, and sends a hit RPC only when Cast was told it hits. Init puts
 * all flight state back to its starting values.
 */
using UnityEngine;

public class HomingTracer : BulletTracer
{
    /// <summary>
    /// Once set, all further movement and collision handling is skipped.
    /// </summary>
    bool didHit = false;
    bool doesHit = false;
    NetworkedPlayer target = null;
    float nextHitTargetAcquire = 0f;
    /// <summary>
    /// Seconds between target scans, so FindObjectsOfType runs at most ten times a second.
    /// </summary>
    const float targetAcquirePeriod = 0.1f;
    /// <summary>
    /// Stays true until a first target is found, widening the search cone for that first pick only.
    /// </summary>
    bool firstTarget = true;
    Vector3 lastPos = Vector3.zero;

    public override void Init()
    {
        base.Init();
        didHit = false;
        doesHit = false;
        firstTarget = true;
        target = null;
        lastPos = Vector3.zero;
        nextHitTargetAcquire = 0f;
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
    }

    void OnCollisionEnter(Collision c)
    {
        if (didHit)
            return;
        if (c.collider.gameObject.layer == worldLayer)
        {
            if (destroyEffect != null)
            {
                ObjectPoolManager.CreatePooled(destroyEffect, transform.position, transform.rotation);
            }
            adjustedSpeed = 0f;
            // Slot 1 of destroyJobs serves world hits and range expiry, while slot 2 serves player
            // hits.
            destroyJobs[1] = new Job(WaitThenDestroy(timeToLive, true), true);
            didHit = true;
            SoundManager.PlaySoundAt(hitSound, transform.position, 0.5f);
        }
        else
        {
            NetworkedPlayer np = c.collider.gameObject.GetComponent<NetworkedPlayer>();
            if (np != null && np != shooter)
            {
                if (doesHit)
                {
                    // The RPC goes to the view's owner, or to the master client when the view has
                    // none. The send is flushed at once instead of waiting for the next network
                    // tick.
                    np.photonView.RPC("HitCheck", np.photonView.owner != null ? np.photonView.owner : PhotonNetwork.masterClient, damage, transform.position, transform.forward, shooter.photonView.viewID, shooter.AiPhotonViewId(), 0.0, PhotonNetwork.time, lastingEffectMask);
                    PhotonNetwork.SendOutgoingCommands();
                }
                if (destroyEffect != null)
                {
                    ObjectPoolManager.CreatePooled(destroyEffect, transform.position, transform.rotation);
                }
                adjustedSpeed = 0f;
                destroyJobs[2] = new Job(WaitThenDestroy(timeToLive, true), true);
                didHit = true;
                SoundManager.PlaySoundAt(hitSound, transform.position, 0.5f);
            }
        }
        
    }

    protected override void Update()
    {
        // A speed of 0 marks a stopped tracer, whether from a hit, from range expiry or from never
        // having been cast.
        if (didHit || adjustedSpeed <= 0)
            return;

        // Past its range the tracer stops and schedules destruction after timeToLive, the same as
        // a world hit.
        if (adjustedSpeed != 0f && distanceTravelled > range)
        {
            destroyJobs[1] = new Job(WaitThenDestroy(timeToLive, true), true);
            adjustedSpeed = 0;
            return;
        }

        if (Time.time >= nextHitTargetAcquire)
        {
            target = null;
            NetworkedPlayer[] players = FindObjectsOfType<NetworkedPlayer>();
            for (int i = 0; i < players.Length; i++)
            {
                NetworkedPlayer np = players[i];
                if (!np.IsAlive() || np == shooter)
                    continue;
                Vector3 toPlayer = np.transform.position + (Vector3.up * 0.5f) - transform.position;
                // The angle is measured on the horizontal plane only, so a height difference alone
                // cannot push a player out of the cone.
                float angle = Vector3.Angle(new Vector3(transform.forward.x, 0, transform.forward.z), new Vector3(toPlayer.x, 0, toPlayer.z));
                float visibleAngle = firstTarget ? 85 : 60;
                if (angle <= visibleAngle)
                {
                    // Line of sight is tested with a ray against the world layer only, so players
                    // and other objects never block it.
                    bool visible = !Physics.Raycast(transform.position, toPlayer.normalized, toPlayer.magnitude, 1 << worldLayer);
                    // Among the visible players in the cone, the one closest to its aim point,
                    // half a unit above the pivot, wins.
                    if (visible && (target == null || toPlayer.sqrMagnitude < (target.transform.position + (Vector3.up * 0.5f) - transform.position).sqrMagnitude))
                    {
                        target = np;
                        firstTarget = false;
                    }
                    
                }
            }
            nextHitTargetAcquire = Time.time + targetAcquirePeriod;
        }
        if (target != null && !target.IsAlive())
            target = null;
        if (target != null)
        {
            Vector3 toTarget = target.transform.position + (Vector3.up * 0.5f) - transform.position;
            // Turns by at most 360 degrees per second, which at 60 frames a second is about 6
            // degrees per frame.
            if(toTarget != Vector3.zero)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toTarget, Vector3.up), Time.deltaTime * 360f);
        }
        float step = Time.deltaTime * adjustedSpeed;
        distanceTravelled += step;
        transform.position += transform.forward * step;
    }

    /// <summary>
    /// Starts the flight at full speed. Collisions with every shooter collider are ignored so the
    /// tracer cannot hit its origin.
    /// </summary>
    public override void Cast(bool doesHit, Collider[] ignore = null)
    {
        adjustedSpeed = speed;

        foreach (Collider c in shooter.GetComponentsInChildren<Collider>())
        {
            Physics.IgnoreCollision(GetComponent<Collider>(), c);
        }
        this.doesHit = doesHit;
    }
}
