/*
 * Gives each orbiting drone its motion and its attack. Every frame, Update pulls the drone's pivot
 * in toward its body when geometry blocks the path to the reference pivot, spins the rotors and
 * wanders the yaw. About twice a second, on the owner's client only, it picks the first visible
 * living rival within 5 units and sends the attack and hit RPCs. Kill turns the rotors and frame
 * into loose physics debris.
 */
using UnityEngine;

public class Drone : MonoBehaviour {

    [SerializeField] Transform realPivot;

    [SerializeField] Transform referencePivot;

    [SerializeField] LayerMask castMask;
    [SerializeField] Transform[] rotors;

    [SerializeField] public Transform muzzleTransform;

    [SerializeField] int droneIndex;

    [SerializeField] LayerMask attackMask;
    [SerializeField] float damage;

    [SerializeField] Transform droneFrame;

    /// <summary>
    /// Found in Start from the parents; Update does nothing while it is null or the owner is dead.
    /// </summary>
    NetworkedPlayer owner;
        
    void Start () {
        owner = GetComponentInParent<NetworkedPlayer>();
        controller = GetComponentInParent<Drones>();

        // A random Perlin sample row per drone, so drones on one player wander their yaw
        // independently.
        rotationOffset = Random.Range(0f, 100f);
    }

    float rotationOffset;

    Drones controller;

    /// <summary>
    /// Detaches each rotor and the frame, gives them rigidbodies and convex mesh colliders, flings
    /// them and destroys them after 2–3 s (rotors) or 4–5 s (frame). Inactive drones are left
    /// untouched.
    /// </summary>
    public void Kill () {
        if (!gameObject.activeSelf)
            return;

        foreach (var rotor in rotors) {
            var rb = rotor.gameObject.AddComponent<Rigidbody>();
            rb.mass = 0.1f;
            var mc = rotor.gameObject.AddComponent<MeshCollider>();
            mc.sharedMesh = rotor.GetComponentInChildren<MeshFilter>().sharedMesh;
            mc.convex = true;
            Util.SetLayerRecursively(rotor.gameObject, LayerMask.NameToLayer("Gibs"));
            rb.velocity = Quaternion.Euler(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)) * Vector3.up * 20f;
            rb.angularVelocity = Vector3.up * 10000f;
            rotor.SetParent(null);
            Destroy(rotor.gameObject, Random.Range(2f, 3f));
        }
        // Emptying the array stops the rotor loop in Update from touching the detached rotor
        // objects.
        rotors = new Transform[0];

        var rbFrame = droneFrame.gameObject.AddComponent<Rigidbody>();
        rbFrame.mass = 0.5f;
        var mcFrame = droneFrame.gameObject.AddComponent<MeshCollider>();
        mcFrame.sharedMesh = droneFrame.GetComponent<MeshFilter>().sharedMesh;
        mcFrame.convex = true;
        Util.SetLayerRecursively(droneFrame.gameObject, LayerMask.NameToLayer("Gibs"));
        rbFrame.velocity = Vector3.up;
        rbFrame.angularVelocity = Random.rotation * Vector3.forward * 30f;
        droneFrame.transform.SetParent(null);
        Destroy(droneFrame.gameObject, Random.Range(4f, 5f));
    }

    Vector3 refVec;
    RaycastHit hit;
    Vector3 targetPivotPosition;

    void Update () {
        if (owner == null || !owner.IsAlive())
            return;
        // Sphere-cast from the drone root toward the reference pivot. On a hit the target is
        // scaled by the free fraction of the path: a 4-unit path blocked at 1 unit gives 25% of
        // the reference local position.
        refVec = referencePivot.position - transform.position;
        if(Physics.SphereCast(transform.position, 0.5f, refVec, out hit, refVec.magnitude, castMask, QueryTriggerInteraction.Ignore))
            targetPivotPosition = referencePivot.localPosition * hit.distance / refVec.magnitude;
        else
            targetPivotPosition = referencePivot.localPosition;

        // Eases toward the target at 8 × deltaTime, so the pivot slides in and out rather than
        // snapping.
        if(realPivot.localPosition != targetPivotPosition)
            realPivot.localPosition = Vector3.Lerp(realPivot.localPosition, targetPivotPosition, 8f * Time.deltaTime);

        for (int i = 0; i < rotors.Length; i++)
            rotors[i].transform.localRotation = Quaternion.Euler(0f, ((Time.time * 10000f) % 360f), 0f);

        // The yaw comes from Perlin noise on this drone's own row, so it drifts smoothly through
        // 0–360 degrees.
        realPivot.rotation = Quaternion.Euler(0f, Mathf.PerlinNoise(rotationOffset, Time.time * 0.5f) * 360f, 0f);

        if (Time.time > nextAttackChance) {
            // Only the owning client chooses targets, so each attack is sent once and not once per
            // client.
            if (owner != null && owner.photonView != null && owner.photonView.isMine && owner.IsAlive()) {
                Collider[] cols = Physics.OverlapSphere(transform.position, 5f, attackMask, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < cols.Length; i++) {
                    NetworkedPlayer p = cols[i].GetComponentInParent<NetworkedPlayer>();
                    if (p != null && p != owner && p.IsAlive()) {
                        Vector3 attackerToTarget = p.transform.position - muzzleTransform.position;
                        // A castMask hit between the muzzle and the target means no line of sight,
                        // so that target is passed over.
                        if (!Physics.Raycast(muzzleTransform.position, attackerToTarget, attackerToTarget.magnitude, castMask, QueryTriggerInteraction.Ignore)) {
                            RaycastHit hit;
                            if (Physics.Raycast(muzzleTransform.position, attackerToTarget, out hit, attackerToTarget.magnitude, attackMask, QueryTriggerInteraction.Ignore)) {
                                // If the first attackMask hit on the line is the owner's own
                                // collider, this target is skipped and the next one is tried.
                                if (hit.collider.GetComponentInParent<NetworkedPlayer>() == owner)
                                    continue;
                            }

                            owner.photonView.RPC("DoDroneAttack", PhotonTargets.All, p.photonView.viewID, droneIndex);
                            // The hit check goes to the master client for AI players and to the
                            // target's owner otherwise. The break that follows limits each attack
                            // chance to one target.
                            p.photonView.RPC("HitCheck", p is AIPlayer ? PhotonNetwork.masterClient : p.photonView.owner, damage, p.transform.position, attackerToTarget.normalized, owner.photonView.viewID, owner.AiPhotonViewId(), 0d, PhotonNetwork.time, 0);
                            break;
                        }
                    }
                }
            }
            // The next chance is set even when nothing was fired at, so scans run every 0.5–0.6 s.
            nextAttackChance = Time.time + Random.Range(0.5f, 0.6f);
        }
    }

    float nextAttackChance;
}
