/*
 * Holds a player's three drones and turns them around the player at 40 degrees per second. The
 * starting angle comes from Photon network time, so every client shows the same orbit angle.
 * AddDrone turns on and spaces the drones for an upgrade level. DoFireEffect shows a pooled laser
 * from one drone's muzzle, and KillDrones gibs them all.
 */
using UnityEngine;

public class Drones : MonoBehaviour {

    [SerializeField] Drone[] drones;
    [SerializeField] DroneLaser droneLaserPrefab;

    bool hasDrone;

    float firstPhotonTime;
    float firstPhotonRotation;

    float firstSystemTime;

    void Start () {
        firstPhotonTime = (float) PhotonNetwork.time;
        // Sets the orbit phase from shared network time. With network time 100 s, the phase is
        // 4000 mod 360 = 40 degrees.
        firstPhotonRotation = (firstPhotonTime * 40f) % 360f;
        firstSystemTime = Time.time;
    }

    void Update () {
        if (hasDrone)
            transform.rotation = Quaternion.Euler(0f, (((Time.time - firstSystemTime) * 40f) + firstPhotonRotation) % 360f, 0f);
    }

    /// <summary>
    /// Spreads the active drones evenly: 1 at 0 degrees, 2 at 0 and 180, 3 at 0, 120 and 240. Any
    /// other level changes nothing.
    /// </summary>
    public void AddDrone (int level) {
        switch (level) {
            case 1:
                drones[0].gameObject.SetActive(true);
                drones[0].transform.localRotation = Quaternion.identity;
                hasDrone = true;
                break;
            case 2:
                drones[0].gameObject.SetActive(true);
                drones[1].gameObject.SetActive(true);
                drones[0].transform.localRotation = Quaternion.identity;
                drones[1].transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                hasDrone = true;
                break;
            case 3:
                drones[0].gameObject.SetActive(true);
                drones[1].gameObject.SetActive(true);
                drones[2].gameObject.SetActive(true);
                drones[0].transform.localRotation = Quaternion.identity;
                drones[1].transform.localRotation = Quaternion.Euler(0f, 120f, 0f);
                drones[2].transform.localRotation = Quaternion.Euler(0f, 240f, 0f);
                hasDrone = true;
                break;
        }
    }

    public void DoFireEffect (int droneIndex, NetworkedPlayer targetPlayer) {
        // Indices outside 0–2 or a missing target are ignored, as are drones that are not active.
        if (droneIndex < 0 || droneIndex > 2 || targetPlayer == null)
            return;
        if (drones[droneIndex].gameObject.activeSelf) {
            DroneLaser laser = ObjectPoolManager.CreatePooled(droneLaserPrefab.gameObject, transform.position, transform.rotation).GetComponent<DroneLaser>();
            // The beam ends 1 unit above the target's root position.
            laser.Show(drones[droneIndex].muzzleTransform.position, targetPlayer.transform.position + Vector3.up);
        }
    }


    public void KillDrones () {
        foreach (var drone in drones) {
            // Kill itself skips inactive drones, so only the active ones break apart.
            drone.Kill();
        }
    }
}
