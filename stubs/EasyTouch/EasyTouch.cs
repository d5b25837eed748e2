// Stand-in for the EasyTouch asset: the touch events the game subscribes to, raised by the host program, written from the game's calls.
using UnityEngine;

/// <summary>What a touch handler receives.</summary>
public class Gesture
{
    /// <summary>Screen position of the touch, in pixels.</summary>
    public Vector2 position;

    /// <summary>End minus start of a swipe, in pixels.</summary>
    public Vector2 swipeVector;
}

/// <summary>Touch events; the host program raises them with Swipe and Tap.</summary>
public static class EasyTouch
{
    public delegate void TouchDownHandler(Gesture gesture);
    public delegate void SwipeEndHandler(Gesture gesture);
    public delegate void SimpleTapHandler(Gesture gesture);

    public static event TouchDownHandler On_TouchDown;
    public static event SwipeEndHandler On_SwipeEnd;
    public static event SimpleTapHandler On_SimpleTap;

    /// <summary>Host hook: a finger goes down at from and swipes to to.</summary>
    public static void Swipe(Vector2 from, Vector2 to)
    {
        TouchDownHandler down = On_TouchDown;
        if (down != null)
        {
            down(new Gesture { position = from });
        }
        SwipeEndHandler end = On_SwipeEnd;
        if (end != null)
        {
            end(new Gesture { position = to, swipeVector = to - from });
        }
    }

    /// <summary>Host hook: a short tap at the given screen position.</summary>
    public static void Tap(Vector2 at)
    {
        TouchDownHandler down = On_TouchDown;
        if (down != null)
        {
            down(new Gesture { position = at });
        }
        SimpleTapHandler tap = On_SimpleTap;
        if (tap != null)
        {
            tap(new Gesture { position = at });
        }
    }

    /// <summary>Host hook: forget every handler, e.g. before reloading a scene.</summary>
    public static void ClearHandlers()
    {
        On_TouchDown = null;
        On_SwipeEnd = null;
        On_SimpleTap = null;
    }
}
