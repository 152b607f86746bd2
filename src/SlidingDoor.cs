/*
 * Slides two door halves apart while anything on triggerMask is inside a sphere around this
 * object, and back together once it leaves, playing an open or close sound on each change. Update
 * detects the change, sets isMoving, and steps both doors every frame until the left door reaches
 * its target.
 */
using UnityEngine;

public class SlidingDoor : MonoBehaviour
{
    [SerializeField] private LayerMask triggerMask;
    [SerializeField] private float triggerRadius;
    [SerializeField] private Transform rightDoor;
    [SerializeField] private Transform leftDoor;
    [SerializeField] private float moveAmount;
    [SerializeField] private float moveTime;

    private bool isTriggered;
    private bool isMoving;

    private float rPos;
    private float lPos;

    /// <summary>
    /// The starting local x values are the closed positions; open targets lie moveAmount outward
    /// from them.
    /// </summary>
    void Start ()
    {
        rPos = rightDoor.localPosition.x;
        lPos = leftDoor.localPosition.x;
    }

    void Update ()
    {
        bool wasTriggered = isTriggered;
        isTriggered = Physics.CheckSphere(transform.position, triggerRadius, triggerMask);

        if(wasTriggered != isTriggered)
        {
            // If the state flips mid-slide, the doors reverse from wherever they are.
            isMoving = true;
            // Start moving
            if (isTriggered)
            {
                SoundManager.PlaySoundAt(GameSound.Gameplay_SnowDoor_Open, transform.position, 1.0f);
            }
            else
            {
                SoundManager.PlaySoundAt(GameSound.Gameplay_SnowDoor_Close, transform.position, 1.0f);
            }
        }

        if(isMoving)
        {
            // Speed is moveAmount/moveTime units per second; moveAmount 2 and moveTime 0.5 give 4,
            // so 0.4 per frame at deltaTime 0.1, and Min/Max clamp the last step onto the target.
            if(isTriggered)
            {
                //Open
                rightDoor.localPosition = new Vector3(Mathf.Max(rightDoor.localPosition.x - Time.deltaTime * moveAmount / moveTime, rPos - moveAmount), rightDoor.localPosition.y, rightDoor.localPosition.z);
                leftDoor.localPosition = new Vector3(Mathf.Min(leftDoor.localPosition.x + Time.deltaTime * moveAmount / moveTime, lPos + moveAmount), leftDoor.localPosition.y, leftDoor.localPosition.z);
                // Only the left door is tested; the clamp sets it exactly to the target, so the
                // equality check can succeed.
                if (leftDoor.localPosition.x == lPos + moveAmount)
                {
                    // Done moving
                    isMoving = false;
                }
            }
            else
            {
                //Close
                rightDoor.localPosition = new Vector3(Mathf.Min(rightDoor.localPosition.x + Time.deltaTime * moveAmount / moveTime, rPos), rightDoor.localPosition.y, rightDoor.localPosition.z);
                leftDoor.localPosition = new Vector3(Mathf.Max(leftDoor.localPosition.x - Time.deltaTime * moveAmount / moveTime, lPos), leftDoor.localPosition.y, leftDoor.localPosition.z);
                if (leftDoor.localPosition.x == lPos)
                {
                    // Done moving
                    isMoving = false;
                }
            }
        }
	}
}
