// Stand-in for EasyTouch (global namespace) and its Gesture: the touch events, raised by the
// host's touch command through RaiseTouch.
using System;
using UnityEngine;

public class Gesture
{
    public int fingerIndex;
    public Vector2 position;

    public Vector2 NormalizedPosition()
    {
        return new Vector2(position.x / Screen.width, position.y / Screen.height);
    }
}

public static class EasyTouch
{
    public static event Action<Gesture> On_TouchStart;
    public static event Action<Gesture> On_Swipe;
    public static event Action<Gesture> On_TouchUp;

    /// <summary>Forgets the handlers, as a new start of the program does.</summary>
    internal static void Reset()
    {
        On_TouchStart = null;
        On_Swipe = null;
        On_TouchUp = null;
    }

    /// <summary>A touch of a finger at a normalized screen position; phase is "down", "move" or "up".</summary>
    public static void RaiseTouch(int finger, float x, float y, string phase)
    {
        Gesture gesture = new Gesture { fingerIndex = finger, position = new Vector2(x * Screen.width, y * Screen.height) };
        Action<Gesture> handler = phase switch
        {
            "down" => On_TouchStart,
            "move" => On_Swipe,
            "up" => On_TouchUp,
            _ => throw new ArgumentException("touch phase must be down, move or up: " + phase)
        };
        handler?.Invoke(gesture);
    }
}
