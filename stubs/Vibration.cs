// Stand-in for the phone's vibrator: a vibration is written to the log with its length.
using UnityEngine;

public static class Vibration
{
    public static void Vibrate(long milliseconds)
    {
        Debug.Log("[vibrate] " + milliseconds + " ms");
    }
}
