/*
 * Deactivates its object after the set number of seconds, each time it is enabled. Unity stops the
 * coroutine if the object is deactivated first, so each enable starts a fresh timer.
 */
using UnityEngine;
using System.Collections;

public class HideAfter : MonoBehaviour
{
    [SerializeField]
    private float after;

    void OnEnable()
    {
        StartCoroutine(WaitThenHide(after));
    }

    IEnumerator WaitThenHide(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        gameObject.SetActive(false);
    }
}
