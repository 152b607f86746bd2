/*
 * Dismiss deactivates the object this component sits on.
 */
using UnityEngine;

public class SignInBG : MonoBehaviour
{
    public void Dismiss()
    {
        gameObject.SetActive(false);
    }
}
