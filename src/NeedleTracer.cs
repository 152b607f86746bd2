/*
 * Homing projectile built on BulletTracer. Every 0.1 s, Update picks the nearest living, unblocked
 * player other than the shooter inside a forward cone. It turns toward that player's point half a
 * unit up at up to 360 degrees per second and flies forward at adjustedSpeed. On its first
 * collision with the world or a player it stops, spawns the destroy effect and schedules removal;
 * Cast decides whether a player hit sends damage.
 */
using UnityEngine;

public class NeedleTracer : BulletTracer
{
    /// <summary>
    /// didHit ends homing and makes later collisions be ignored; doesHit, set by Cast, gates the
    /// damage RPC.
    /// </summary>
    private bool didHit;
    private bool doesHit;

    private NetworkedPlayer target;

    /// <summary>
    /// Widens the first search cone and is cleared once any target has been chosen.
    /// </summary>
    private bool firstTarget = true;

    /// <summary>
    /// Time of the next target scan; it is 0 after Start, so the first Update scans.
    /// </summary>
    private float nextHitTargetAcquire;
    private const float targetAcquirePeriod = 0.1f;

    private Vector3 lastPos = Vector3.zero;

    protected override void Start()
    {
        base.Start();
        didHit = false;
        firstTarget = true;
        lastPos = Vector3.zero;
        nextHitTargetAcquire = 0;
    }
    
	private void OnCollisionEnter(Collision c)
    {
        if (didHit)
        {
            return;
        }
        if (c.collider.gameObject.layer == worldLayer)
        {
            ObjectPoolManager.CreatePooled(destroyEffect, transform.position, transform.rotation);
            // A speed of zero freezes the needle where it struck until the delayed destroy.
            adjustedSpeed = 0;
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
                    // Targets whose view has no owner are sent to the master client, and
                    // SendOutgoingCommands pushes the RPC out right away.
                    np.photonView.RPC("HitCheck", np.photonView.owner ?? PhotonNetwork.masterClient, damage, transform.position, transform.forward, shooter.photonView.viewID, shooter.AiPhotonViewId(), 0.0, PhotonNetwork.time, lastingEffectMask);
                    PhotonNetwork.SendOutgoingCommands();
                }
                ObjectPoolManager.CreatePooled(destroyEffect, transform.position, transform.rotation);
                adjustedSpeed = 0;
                destroyJobs[2] = new Job(WaitThenDestroy(timeToLive, true), true);
                didHit = true;
                SoundManager.PlaySoundAt(hitSound, transform.position, 0.5f);
            }
        }
	}
	
	protected override void Update()
    {
        if (didHit)
        {
            return;
        }

        if (Time.time >= nextHitTargetAcquire)
        {
            target = null;
            foreach (NetworkedPlayer np in FindObjectsOfType<NetworkedPlayer>())
            {
                if (!np.IsAlive() || np == shooter)
                {
                    continue;
                }

                Vector3 distCheckFor = np.transform.position + Vector3.up * 0.5f - transform.position;
                // Only the horizontal angle counts: a player 10 units ahead and 10 to the side is
                // 45 degrees off and accepted, while one directly behind is 180 degrees off and
                // rejected.
                float angle = Vector3.Angle(new Vector3(transform.forward.x, 0, transform.forward.z), new Vector3(distCheckFor.x, 0, distCheckFor.z));
                
                // A world-layer hit along the line to the aim point hides that player.
                bool blocked = Physics.Raycast(transform.position, distCheckFor.normalized, distCheckFor.magnitude, 1 << worldLayer);

                if (angle <= (firstTarget ? 85 : 60) && !blocked)
                {
                    // Keeps the nearest candidate, compared by squared distance.
                    if (target == null || distCheckFor.sqrMagnitude < (target.transform.position + Vector3.up * 0.5f - transform.position).sqrMagnitude)
                    {
                        target = np;
                        firstTarget = false;
                    }
                }
            }
            nextHitTargetAcquire = Time.time + targetAcquirePeriod;
        }

        // A target that dies between scans is dropped at once, and the needle then flies straight.
        if (target != null && !target.IsAlive())
        {
            target = null;
        }

        if (target != null)
        {
            Vector3 direction = (target.transform.position + Vector3.up * 0.5f) - transform.position;
            if (direction != Vector3.zero)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction, Vector3.up), Time.deltaTime * 360);
            }
        }

        transform.position += transform.forward * Time.deltaTime * adjustedSpeed;
    }

    public override void Cast(bool doesHit, Collider[] ignore = null)
    {
        this.doesHit = doesHit;

        // Stops the needle from colliding with its own shooter.
        Physics.IgnoreCollision(GetComponent<Collider>(), shooter.GetComponent<Collider>());
    }
}
