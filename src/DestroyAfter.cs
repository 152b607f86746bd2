/*
 * Hands its object back a set time after Start (to its pool, or destroys it when no pool made it);
 * a pooled object that is reused starts again. PreDestroy, where the object has one, runs first.
 */
using UnityEngine;
using System.Collections;

public class DestroyAfter : MonoBehaviour
{
    [SerializeField]
    private float after = 1f;

    protected virtual void Start()
    {
        StartCoroutine(WaitThenDestroy());
    }

    IEnumerator WaitThenDestroy()
    {
        yield return new WaitForSeconds(after);
        SendMessage("PreDestroy", SendMessageOptions.DontRequireReceiver);
        ObjectPoolManager.DestroyPooled(gameObject);
    }
}
