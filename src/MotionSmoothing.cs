/*
 * Copies the value of the Slider on the same GameObject into the static value field, in Awake and
 * on each OnValueChange call.
 */
using UnityEngine;
using UnityEngine.UI;

public class MotionSmoothing : MonoBehaviour
{
    public static float value;

    void Awake()
    {
        value = GetComponent<Slider>().value;
    }

    public void OnValueChange(float val)
    {
        value = val;
    }
}
