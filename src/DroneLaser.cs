/*
 * Draws a short-lived drone laser beam. Show places every line renderer between the two points,
 * restores its cached width, aims and plays the muzzle flash, plays the shot sound and hands the
 * object back to the pool after timeToLive. Update then narrows the beams toward zero.
 */
using UnityEngine;

public class DroneLaser : MonoBehaviour {

    [SerializeField] LineRenderer[] lineRenderers;

    [SerializeField] float timeToLive;

    [SerializeField] GameObject muzzleFlash;

    /// <summary>
    /// Widths cached in Awake, because Update shrinks widthMultiplier and a reused object must
    /// start at full width again.
    /// </summary>
    float[] defaultWidths;

    void Awake () {
        defaultWidths = new float[lineRenderers.Length];
        for (int i = 0; i < lineRenderers.Length; i++)
            defaultWidths[i] = lineRenderers[i].widthMultiplier;
    }

    public void Show (Vector3 startPoint, Vector3 endPoint) {
        for (int i = 0; i < lineRenderers.Length; i++) {
            lineRenderers[i].numPositions = 2;
            lineRenderers[i].SetPosition(0, startPoint);
            lineRenderers[i].SetPosition(1, endPoint);
            lineRenderers[i].widthMultiplier = defaultWidths[i];
        }
        muzzleFlash.transform.position = startPoint;
        muzzleFlash.transform.rotation = Quaternion.LookRotation(endPoint - startPoint);
        foreach (var particle in muzzleFlash.GetComponentsInChildren<ParticleSystem>())
            particle.Play();
        SoundManager.PlaySoundAt(GameSound.Gameplay_DroneShot, startPoint, 1f);
        ObjectPoolManager.DestroyPooled(gameObject, timeToLive);
    }

    void Update () {
        for (int i = 0; i < lineRenderers.Length; i++)
            lineRenderers[i].widthMultiplier = Mathf.MoveTowards(lineRenderers[i].widthMultiplier, 0f, 1f * Time.deltaTime);
    }
}
