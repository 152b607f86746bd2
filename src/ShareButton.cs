/*
 * Holds the static isSharing flag true for five seconds after Share; each call starts its own
 * timer.
 */
using UnityEngine;
using System.Collections;

public class ShareButton : MonoBehaviour
{
    public static bool isSharing = false;

    public void Share()
    {
        isSharing = true;
        StartCoroutine(WaitThenSetNotSharing());
    }

    IEnumerator WaitThenSetNotSharing()
    {
        yield return new WaitForSeconds(5);
        isSharing = false;
    }
}
