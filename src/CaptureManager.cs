/*
 * Remembers, for the current match, whether a kill capture was taken and whether a good one was,
 * and keeps a copy of the last capture saved from the capture camera's render texture.
 */
using UnityEngine;

public static class CaptureManager
{
    private static bool hasCapture;
    private static bool hasGoodCapture;
    private static Texture2D capture;

    public static void Reset()
    {
        hasCapture = false;
        hasGoodCapture = false;
    }

    public static bool HasGoodCapture()
    {
        return hasGoodCapture;
    }

    public static void CapturedGood()
    {
        hasCapture = true;
        hasGoodCapture = true;
    }

    public static void Captured()
    {
        hasCapture = true;
    }

    public static void SaveCapture(RenderTexture renderTexture)
    {
        if (renderTexture == null)
        {
            return;
        }
        if (capture != null)
        {
            Object.Destroy(capture);
        }
        capture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
        RenderTexture.active = renderTexture;
        capture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
        capture.Apply();
        RenderTexture.active = null;
    }
}
