// Stand-in for the Android side's ad and exit bridge, which is not rebuilt here: an ad request is
// written to the log, and leaving the game quits the application.
using UnityEngine;

public class Will_ToAndroid
{
    public static void ShowAD()
    {
        Debug.Log("[Android] ShowAD");
    }

    public static void ShowVideoAD()
    {
        Debug.Log("[Android] ShowVideoAD");
    }

    public static void ExitGame()
    {
        Application.Quit();
    }
}
