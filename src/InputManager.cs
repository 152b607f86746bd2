/*
 * Runs two on-screen touch sticks: the first finger down on the left half of the screen drives
 * movement, and the first on the right half drives aiming. The EasyTouch start, swipe and up
 * events record normalized start and current positions in static fields and place the stick
 * graphics. The static MoveInput, AttackInput and Fire read those fields, and Freeze blocks all
 * three. Releasing the right finger after a drag stores the drag as a fire vector that Fire hands
 * out once. Reset and OnDisable clear the stored input.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    static InputManager inputManager = null;

    [SerializeField]
    GameObject leftThumb;

    [SerializeField]
    GameObject leftArrow;

    [SerializeField]
    GameObject leftOrigin;

    [SerializeField]
    GameObject leftBlockPivot;

    [SerializeField]
    GameObject leftBlock;

    /// <summary>
    /// Angle of the left stick in degrees, offset so that pointing straight up is 0.
    /// </summary>
    float leftThumbAngle;
    Vector3 leftThumbVector;

    [SerializeField]
    GameObject rightThumb;

    [SerializeField]
    GameObject rightArrow;

    [SerializeField]
    GameObject rightOrigin;

    [SerializeField]
    GameObject rightBlockPivot;

    [SerializeField]
    GameObject rightBlock;

    float rightThumbAngle;
    Vector3 rightThumbVector;

    [SerializeField]
    Canvas uiCanvas;

    /// <summary>
    /// Finger index that owns the move stick; -1 means the stick is free, and a second finger on
    /// the left half is ignored while one is held.
    /// </summary>
    int moveIndex = -1;
    /// <summary>
    /// Static so the static accessors can read it; values are normalized screen positions from 0 to
    /// 1.
    /// </summary>
    static Vector2 moveStart;
    static Vector2 curMove;

    int attackIndex = -1;
    static Vector2 attackStart;
    static Vector2 curAttack;
    /// <summary>
    /// Pending fire vector, set when the right finger is released and cleared by the first Fire
    /// call that reads it.
    /// </summary>
    public static Vector2 fireInput;

    /// <summary>
    /// Blocks only the accessors; touches are still tracked while frozen.
    /// </summary>
    static bool freeze;

    public static InputManager Instance()
    {
        return inputManager;
    }

    /// <summary>
    /// Handlers are attached while the component is enabled. OnDestroy removes them again, which
    /// has no effect if they are already gone.
    /// </summary>
    void OnEnable()
    {
        EasyTouch.On_TouchStart += OnTouchStart;
        EasyTouch.On_Swipe += OnTouchMove;
        EasyTouch.On_TouchUp += OnTouchEnd;
    }

    void OnDisable()
    {
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_Swipe -= OnTouchMove;
        EasyTouch.On_TouchUp -= OnTouchEnd;
        // Zeroes the stored input so no drag or pending shot carries over past disabling.
        fireInput = attackStart = curAttack = moveStart = curMove = Vector2.zero;
    }

    void OnDestroy()
    {
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_Swipe -= OnTouchMove;
        EasyTouch.On_TouchUp -= OnTouchEnd;
    }

    void Awake()
    {
        inputManager = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        Reset();
    }

    /// <summary>
    /// Clears all input, hides both sticks and releases both finger claims.
    /// </summary>
    public void Reset()
    {
        attackStart = curAttack = fireInput = moveStart = curMove = Vector2.zero;
        leftThumb.SetActive(false);
        leftOrigin.SetActive(false);
        rightThumb.SetActive(false);
        rightOrigin.SetActive(false);
        moveIndex = -1;
        attackIndex = -1;
    }
    
    void OnTouchStart(Gesture g)
    {
        Vector2 pos = g.NormalizedPosition();

        // The screen splits at half width; a touch at exactly 0.5 goes to the attack side.
        if (pos.x < 0.5f && moveIndex == -1)
        {
            moveStart = curMove = pos;
            moveIndex = g.fingerIndex;

            leftOrigin.SetActive(true);
            leftThumb.SetActive(true);

            // Normalized positions are scaled by the canvas pixel size to screen pixels, then
            // mapped through the canvas camera into world space. Both sticks use the left thumb's
            // depth for this.
            leftOrigin.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(moveStart.x * uiCanvas.pixelRect.width, moveStart.y * uiCanvas.pixelRect.height, leftThumb.transform.position.z));
            leftThumb.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(curMove.x * uiCanvas.pixelRect.width, curMove.y * uiCanvas.pixelRect.height, leftThumb.transform.position.z));

            // Subtracting 90 makes the angle zero when the thumb is straight above the origin, and
            // adding 90 back points the arrow along the drag.
            leftThumbAngle = Util.AngleSigned(Vector3.right, leftThumb.transform.position - leftOrigin.transform.position, Vector3.forward) - 90f;

            leftBlockPivot.transform.localRotation = Quaternion.Euler(0, 0, leftThumbAngle);
            leftArrow.transform.rotation = Quaternion.Euler(0, 0, leftThumbAngle + 90);

            // The block and arrow appear only once the thumb is farther from the origin than the
            // block is. At touch start the thumb sits on the origin, so both begin hidden.
            if(Vector3.SqrMagnitude(leftThumb.transform.position - leftOrigin.transform.position) <= Vector3.SqrMagnitude(leftBlock.transform.position - leftOrigin.transform.position))
            {
                leftArrow.transform.localScale = Vector3.zero;
                leftBlock.SetActive(false);
            }
            else
            {
                leftBlock.SetActive(true);
                leftThumbVector = uiCanvas.transform.InverseTransformVector(leftThumb.transform.position - leftBlock.transform.position);
                // The arrow's length is the thumb's distance past the block in canvas units
                // divided by 110, clamped to 0 to 2. A distance of 165 units gives 1.5, and 300
                // units is capped at 2.
                leftArrow.transform.localScale = new Vector3(Mathf.Clamp(leftThumbVector.magnitude / 110, 0f, 2f), 1, 1);
            }
        }
        else if (pos.x >= 0.5f && attackIndex == -1)
        {
            attackStart = curAttack = pos;
            attackIndex = g.fingerIndex;

            rightOrigin.SetActive(true);
            rightThumb.SetActive(true);

            rightOrigin.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(attackStart.x * uiCanvas.pixelRect.width, attackStart.y * uiCanvas.pixelRect.height, leftThumb.transform.position.z));
            rightThumb.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(curAttack.x * uiCanvas.pixelRect.width, curAttack.y * uiCanvas.pixelRect.height, leftThumb.transform.position.z));

            rightThumbAngle = Util.AngleSigned(Vector3.right, rightThumb.transform.position - rightOrigin.transform.position, Vector3.forward) - 90f;
            rightBlockPivot.transform.localRotation = Quaternion.Euler(0, 0, rightThumbAngle);
            rightArrow.transform.rotation = Quaternion.Euler(0, 0, rightThumbAngle + 90);

            if (Vector3.SqrMagnitude(rightThumb.transform.position - rightOrigin.transform.position) <= Vector3.SqrMagnitude(rightBlock.transform.position - rightOrigin.transform.position))
            {
                rightArrow.transform.localScale = Vector3.zero;
                rightBlock.SetActive(false);
            }
            else
            {
                rightBlock.SetActive(true);
                rightThumbVector = uiCanvas.transform.InverseTransformVector(rightThumb.transform.position - rightBlock.transform.position);
                rightArrow.transform.localScale = new Vector3(Mathf.Clamp(rightThumbVector.magnitude / 110, 0f, 2f), 1, 1);
            }
        }
    }

    void OnTouchMove(Gesture g)
    {
        Vector2 pos = g.NormalizedPosition();

        // Only a finger that has claimed a stick moves it; all other swipes are ignored.
        if (g.fingerIndex == moveIndex)
        {
            curMove = pos;

            leftThumb.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(curMove.x * uiCanvas.pixelRect.width, curMove.y * uiCanvas.pixelRect.height, leftThumb.transform.position.z));

            leftThumbAngle = Util.AngleSigned(Vector3.right, leftThumb.transform.position - leftOrigin.transform.position, Vector3.forward) - 90f;

            leftBlockPivot.transform.localRotation = Quaternion.Euler(0, 0, leftThumbAngle);
            leftArrow.transform.rotation = Quaternion.Euler(0, 0, leftThumbAngle + 90);

            if (Vector3.SqrMagnitude(leftThumb.transform.position - leftOrigin.transform.position) <= Vector3.SqrMagnitude(leftBlock.transform.position - leftOrigin.transform.position))
            {
                leftArrow.transform.localScale = Vector3.zero;
                leftBlock.SetActive(false);
            }
            else
            {
                leftBlock.SetActive(true);
                leftThumbVector = uiCanvas.transform.InverseTransformVector(leftThumb.transform.position - leftBlock.transform.position);
                leftArrow.transform.localScale = new Vector3(Mathf.Clamp(leftThumbVector.magnitude / 110, 0f, 2f), 1, 1);
            }
        }
        else if (g.fingerIndex == attackIndex)
        {
            curAttack = pos;

            rightThumb.transform.position = uiCanvas.worldCamera.ScreenToWorldPoint(new Vector3(curAttack.x * uiCanvas.pixelRect.width, curAttack.y * uiCanvas.pixelRect.height, leftThumb.transform.position.z));

            rightThumbAngle = Util.AngleSigned(Vector3.right, rightThumb.transform.position - rightOrigin.transform.position, Vector3.forward) - 90f;
            rightBlockPivot.transform.localRotation = Quaternion.Euler(0, 0, rightThumbAngle);
            rightArrow.transform.rotation = Quaternion.Euler(0, 0, rightThumbAngle + 90);

            if (Vector3.SqrMagnitude(rightThumb.transform.position - rightOrigin.transform.position) <= Vector3.SqrMagnitude(rightBlock.transform.position - rightOrigin.transform.position))
            {
                rightArrow.transform.localScale = Vector3.zero;
                rightBlock.SetActive(false);
            }
            else
            {
                rightBlock.SetActive(true);
                rightThumbVector = uiCanvas.transform.InverseTransformVector(rightThumb.transform.position - rightBlock.transform.position);
                rightArrow.transform.localScale = new Vector3(Mathf.Clamp(rightThumbVector.magnitude / 110, 0f, 2f), 1, 1);
            }
        }
    }

    public void OnTouchEnd(Gesture g)
    {
        Vector2 pos = g.NormalizedPosition();

        if (g.fingerIndex == moveIndex)
        {
            moveIndex = -1;

            moveStart = curMove = Vector2.zero;

            leftOrigin.SetActive(false);
            leftThumb.SetActive(false);
        }
        else if (g.fingerIndex == attackIndex)
        {
            attackIndex = -1;

            // A release with no drag stores no fire vector, so a tap does not fire and any earlier
            // unread vector stays pending.
            if (attackStart != curAttack)
            {
                fireInput = curAttack - attackStart;
            }

            attackStart = curAttack = Vector2.zero;

            rightOrigin.SetActive(false);
            rightThumb.SetActive(false);
        }
    }

    /// <summary>
    /// Raw drag from the touch start in normalized screen units, not a unit vector: dragging from
    /// (0.2, 0.3) to (0.3, 0.3) returns (0.1, 0).
    /// </summary>
    public static Vector2 MoveInput()
    {
        if (freeze)
            return Vector2.zero;
        return curMove - moveStart;
    }

    /// <summary>
    /// Unit aim direction; it is zero when there is no drag, because normalizing a zero vector
    /// gives zero.
    /// </summary>
    public static Vector2 AttackInput()
    {
        if (freeze)
            return Vector2.zero;
        return (curAttack - attackStart).normalized;
    }

    /// <summary>
    /// Returns the pending fire vector once and clears it. While frozen it returns zero but leaves
    /// the vector pending for after Unfreeze.
    /// </summary>
    public static Vector2 Fire()
    {
        if (freeze)
            return Vector2.zero;
        if (fireInput != Vector2.zero)
        {
            Vector2 output = fireInput;
            fireInput = Vector2.zero;
            return output;
        }
        return Vector2.zero;
    }

    public static void Freeze()
    {
        freeze = true;
    }

    public static void Unfreeze()
    {
        freeze = false;
    }
}
