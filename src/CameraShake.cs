/*
 * Shakes the game camera sideways and up and down by up to strength units, easing to rest over
 * duration seconds. Each frame it takes back the last offset before adding the next one.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private Transform shaken;
    private Vector3 applied;
    private float strength;
    private float duration;
    private float timeLeft;

    public void Shake(float strength, float duration)
    {
        Camera camera = GameCamera.Instance();
        if (camera == null || duration <= 0f)
        {
            return;
        }
        if (shaken == null)
        {
            shaken = camera.transform;
        }
        this.strength = strength;
        this.duration = timeLeft = duration;
    }

    void LateUpdate()
    {
        if (shaken == null)
        {
            return;
        }
        shaken.position -= applied;
        timeLeft -= Time.deltaTime;
        float amount = timeLeft > 0f ? strength * timeLeft / duration : 0f;
        applied = shaken.right * Random.Range(-amount, amount) + shaken.up * Random.Range(-amount, amount);
        shaken.position += applied;
        if (timeLeft <= 0f)
        {
            shaken = null;
        }
    }
}
