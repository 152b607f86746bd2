/*
 * Networked mine that its owner drops along an arc, arms on landing and detonates on contact, on
 * proximity or on a timer. Setup starts the drop, and Update moves the mine until it reaches the
 * target. TryExplode then checks once for nearby players, after which OnTriggerEnter or the
 * StartTimer coroutine can call Explode. Explode runs once per instance: it broadcasts
 * DoExplodeEffect to every client, sends HitCheck to each player in range and schedules
 * SafeDestroy. On clients that do not own the view, Update moves the mine toward the pose streamed
 * through OnPhotonSerializeView.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Mine : Photon.MonoBehaviour
{
    [SerializeField]
    private SphereCollider collider;

    [SerializeField]
    private ParticleSystem radiusEffect;

    [SerializeField]
    private GameObject explosionEffects, mineModel;

    [SerializeField]
    private Color friendlyColor;

    [SerializeField]
    private LayerMask explodeMask;

    [SerializeField]
    private float damage;

    /// <summary>
    /// Sampled with the drop's progress t in 0..1, and the result times 0.5 is the height added
    /// above the ground path, so a curve value of 1 lifts the mine half a unit.
    /// </summary>
    [SerializeField]
    private AnimationCurve dropArc;
    [SerializeField]
    private Transform blastCenter;

    [SerializeField]
    private float blastRadius;

    /// <summary>
    /// The model's authored scale, captured in Start before the model is shrunk to zero so Update
    /// can grow it back.
    /// </summary>
    private Vector3 fullModelScale;

    /// <summary>
    /// Set only by Setup; while it is null, OnTriggerEnter ignores contacts and Explode damages
    /// nobody.
    /// </summary>
    private NetworkedPlayer owner;

    /// <summary>
    /// exploded limits Explode to one run, dropping blocks trigger detonation until the arc ends,
    /// and initialized marks that the first streamed pose has been applied.
    /// </summary>
    private bool exploded = false, dropping = false, initialized;

    /// <summary>
    /// startBasePosition and targetBasePosition are the ground endpoints of the arc, basePosition
    /// is the current ground point, and syncedPosition is the last pose sent or received.
    /// </summary>
    private Vector3 startBasePosition,
                    basePosition,
                    targetBasePosition,
                    syncedPosition;

    private Quaternion startRotation, syncedRotation;
    private float endRotationAngle;
    private Vector3 endRotationAxis;

    /// <summary>
    /// Ground length of the drop, used to turn the distance travelled into progress t.
    /// </summary>
    private float distToTarget;

    /// <summary>
    /// Invoked on every client by Explode; hides the model, clears the radius ring and plays every
    /// particle system under explosionEffects.
    /// </summary>
    [PunRPC]
    private void DoExplodeEffect()
    {
        mineModel.SetActive(false);
        radiusEffect.Stop();
        radiusEffect.Clear();
        foreach (ParticleSystem effect in explosionEffects.GetComponentsInChildren<ParticleSystem>())
        {
            effect.Play();
        }
        SoundManager.PlaySoundAt(GameSound.Gameplay_MineExplode, transform.position, 0.6f);
    }

    // Use this for initialization
    void Start()
    {
        // The scale is captured before it is zeroed; Update grows it back at 5 units per second,
        // so a scale of 1 is reached in 0.2 s.
        fullModelScale = mineModel.transform.localScale;
        mineModel.transform.localScale = Vector3.zero;

        // The radius ring starts half a second later, and only if the model is still shown.
        StartCoroutine(WaitThenEnableRadiusEffect(0.5f));
        // Removes the mine after 10 seconds even if it never explodes.
        StartCoroutine(FailsafeDestroy(10));

        SoundManager.PlaySoundAt(GameSound.Gameplay_MineDrop, transform.position, 0.4f);
    }

    private IEnumerator FailsafeDestroy(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        StartCoroutine(SafeDestroy());
    }

    private IEnumerator WaitThenEnableRadiusEffect(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        if (mineModel != null && mineModel.activeInHierarchy && radiusEffect != null)
        {
            radiusEffect.Play();
        }
    }

    /// <summary>
    /// The owner writes position and then rotation on each send, and readers read them in the same
    /// order. The first pose received is applied directly, so the mine does not glide in from where
    /// it was spawned.
    /// </summary>
    protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            syncedPosition = transform.position;
            syncedRotation = transform.rotation;
            
            stream.SendNext(syncedPosition);
            stream.SendNext(syncedRotation);
        }
        else
        {
            syncedPosition = (Vector3)stream.ReceiveNext();
            syncedRotation = (Quaternion)stream.ReceiveNext();

            if (!initialized)
            {
                transform.position = syncedPosition;
                transform.rotation = syncedRotation;

                initialized = true;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!photonView.isMine)
        {
            // A gap of more than 5 units snaps. A smaller gap closes by a factor of 10 * deltaTime
            // per frame, about a sixth of the gap at 60 fps.
            if (Vector3.Distance(transform.position, syncedPosition) > 5)
            {
                transform.position = syncedPosition;
            }
            else
            {
                transform.position = Vector3.Lerp(transform.position, syncedPosition, 10 * Time.deltaTime);
            }
            transform.rotation = Quaternion.Slerp(transform.rotation, syncedRotation, 10 * Time.deltaTime);
        }
        else if (dropping)
        {
            if (basePosition != targetBasePosition)
            {
                // The ground point advances 2 units per second, and t is the fraction of
                // distToTarget covered. With distToTarget 4, after one second t is 0.5: the height
                // is dropArc(0.5) * 0.5 and the mine has made half of its 360-degree turn.
                basePosition = Vector3.MoveTowards(basePosition, targetBasePosition, 2 * Time.deltaTime);
                float t = Mathf.InverseLerp(0, distToTarget, Vector3.Distance(startBasePosition, basePosition));
                transform.position = basePosition + dropArc.Evaluate(t) * Vector3.up * 0.5f;
                transform.rotation = Quaternion.AngleAxis(Mathf.Lerp(0, endRotationAngle, t), endRotationAxis) * startRotation;
            }
            else
            {
                // On landing the drop ends and one proximity check runs; if nobody is in range,
                // the mine stays armed for OnTriggerEnter.
                dropping = false;
                TryExplode();
            }
        }

        if (mineModel.transform.localScale != fullModelScale)
        {
            mineModel.transform.localScale = Vector3.MoveTowards(mineModel.transform.localScale, fullModelScale, 5 * Time.deltaTime);
        }

        // Once the model is hidden or gone, the ring is stopped and cleared, since the delayed
        // coroutine may already have started it.
        if (mineModel == null || !mineModel.activeInHierarchy)
        {
            if (radiusEffect != null && radiusEffect.isPlaying)
            {
                radiusEffect.Stop();
                radiusEffect.Clear();
            }
        }
    }

    private IEnumerator FlickerCollider()
    {
        if (collider != null)
        {
            collider.enabled = false;
        }
        yield return new WaitForEndOfFrame();
        if (collider != null)
        {
            collider.enabled = true;
        }
    }

    public void Setup(NetworkedPlayer owner, Vector3 targetPos)
    {
        this.owner = owner;
        
        // A negative AiPhotonViewId on the owner tints the radius ring with friendlyColor.
        if (owner.AiPhotonViewId() < 0)
        {
            ParticleSystem.MainModule main = radiusEffect.main;
            main.startColor = friendlyColor;
        }

        dropping = true;
        startBasePosition = transform.position;
        basePosition = transform.position;
        targetBasePosition = targetPos;
        // A zero distance makes InverseLerp return 0, and the first Update lands the mine at once.
        distToTarget = Vector3.Distance(basePosition, targetBasePosition);
        startRotation = transform.rotation;
        endRotationAngle = 360;
        // The mine makes one full turn about its starting right axis over the course of the drop.
        endRotationAxis = transform.right;

        collider.enabled = true;
    }

    /// <summary>
    /// Explodes after timeout seconds; if the mine has already detonated, Explode returns
    /// immediately.
    /// </summary>
    public void StartTimer(float timeout)
    {
        StartCoroutine(WaitThenExplode(timeout));
    }

    private IEnumerator WaitThenExplode(float timeout)
    {
        yield return new WaitForSeconds(timeout);
        Explode();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Contacts are ignored while owner is unset, after detonation and during the drop.
        if (owner == null || exploded || dropping)
        {
            return;
        }

        // Any player whose hierarchy holds the touching collider counts, except the owner.
        NetworkedPlayer np = other.GetComponentInParent<NetworkedPlayer>();
        if (np != null && np != owner)
        {
            Explode();
        }
    }

    private void TryExplode()
    {
        Collider[] colliders;

        // Uses the same sphere and mask as Explode and ignores trigger colliders; the first
        // non-owner player found sets off the explosion.
        colliders = Physics.OverlapSphere(blastCenter.position, blastRadius, explodeMask, QueryTriggerInteraction.Ignore);

        foreach (Collider c in colliders)
        {
            NetworkedPlayer np = c.GetComponentInParent<NetworkedPlayer>();
            if (np != null && np != owner)
            {
                Explode();
                return;
            }
        }
    }

    private void Explode()
    {
        if (exploded)
        {
            return;
        }
        // The flag is set before anything else, so the contact, landing and timer paths cannot
        // detonate twice.
        exploded = true;
        photonView.RPC("DoExplodeEffect", PhotonTargets.All);

        // A player with several colliders inside the sphere is damaged only once.
        List<NetworkedPlayer> damagedPlayers = new List<NetworkedPlayer>();

        Collider[] colliders;

        colliders = Physics.OverlapSphere(blastCenter.position, blastRadius, explodeMask, QueryTriggerInteraction.Ignore);

        foreach (Collider c in colliders)
        {
            NetworkedPlayer np = c.GetComponentInParent<NetworkedPlayer>();
            if (np != null && np != owner && !damagedPlayers.Contains(np) && owner != null)
            {
                damagedPlayers.Add(np);
                
                // Hits on an AIPlayer go to the master client and others go to the player's owning
                // client; the direction argument points from the mine to the player.
                np.photonView.RPC("HitCheck", (np is AIPlayer) ? PhotonNetwork.masterClient : np.photonView.owner, damage, transform.position, np.transform.position - transform.position, owner.photonView.viewID, owner.AiPhotonViewId(), 0.0, PhotonNetwork.time, (int)CollisionResponse.None);
            }
        }

        // Removal starts 2 s after detonation so the effects can play.
        StartCoroutine(WaitThenDestroy(2f));
    }

    private IEnumerator WaitThenDestroy(float timeout)
    {
        yield return new WaitForSeconds(timeout);
        StartCoroutine(SafeDestroy());
    }
    /// <summary>
    /// Hides the mine and disables its colliders at once, then waits frame by frame until this
    /// client both owns the view and is master client before calling PhotonNetwork.Destroy.
    /// </summary>
    private IEnumerator SafeDestroy()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = false;
        }
        foreach (Collider col in GetComponentsInChildren<Collider>())
        {
            col.enabled = false;
        }

        while (this != null && gameObject != null && photonView != null && !(photonView.isMine && PhotonNetwork.isMasterClient))
        {
            yield return new WaitForEndOfFrame();
        }

        if (this != null && gameObject != null && photonView != null)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }
}
