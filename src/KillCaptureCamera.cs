using UnityEngine;

/// <summary>
/// This class takes screenshots of the player after kills.
/// </summary>
public class KillCaptureCamera : MonoBehaviour
{
    // Camera to use
    private Camera camera;
    // Reference to the instance of this monobehaviour
    private static KillCaptureCamera kcc;
        
    /// <summary>
    /// Make a static reference to the monobehaviour instance,
    /// and get the camera.
    /// </summary>
    private void Awake()
    {
        kcc = this;
        camera = GetComponent<Camera>();
    }

    /// <summary>
    /// Take a screenshot.
    /// </summary>
    /// <param name="position">Position of the killer</param>
    /// <param name="target">Position of the kill receiver</param>
    /// <param name="good">Whether it is a maximally entertaining screenshot or not</param>
    public static void Capture(Vector3 position, Vector3 target, bool good)
    {
        // If we don't have a capture camera, or we want an ordinary capture and we already have a good one, exit.
        if (kcc == null || (!good && CaptureManager.HasGoodCapture()))
        {
            return;
        }

        // Make our capture camera look at the target from the direction of the killer
        if (kcc.camera != null)
        {
            kcc.transform.parent.position = target;
            kcc.transform.parent.forward = (target - position).normalized;
            kcc.transform.localPosition = new Vector3(0, 0, -(target - position).magnitude);
            
            // Try to make sure the player is not blocking the shot
            int iteration = 0;
            while (Physics.Raycast(kcc.transform.position - kcc.transform.forward * 5, kcc.transform.forward, Mathf.Abs(kcc.transform.localPosition.z) + 5, 1024) && iteration < 12)
            {
                kcc.transform.parent.Rotate(new Vector3(0, 30, 0));
                iteration++;
            }

            // Render
            kcc.camera.Render();

            // If it was a good capture, let the capture manager know that so the UI can adjust (if necessary)
            if (good)
            {
                CaptureManager.CapturedGood();
            } else {
                CaptureManager.Captured();
            }
        }
    }

    /// <summary>
    /// Save the kill capture.  This must be called after the render texture has finished rendering or it will be blank.
    /// </summary>
    public static void SaveCapture()
    {
        if (kcc != null)
        {
            CaptureManager.SaveCapture(kcc.camera.targetTexture);
        }
    }
}
