/*
 * Bridges to the Android Java class named by JAVA_CLASS. It calls that class's static methods to
 * show or hide banner ads, show an interstitial ad and exit the game.
 */
using UnityEngine;

public class NativeClass
{
    private static string JAVA_CLASS = "com.jni.CallbackHelper";

    /// <summary>
    /// Only HomeBanner maps to "Home"; every other location is sent as "default".
    /// </summary>
    static string getLocationName(BannerLocation location)
    {
        if(location == BannerLocation.HomeBanner)
        {
            return "Home";
        }
        else
        {
            return "default";
        }
    }

    public static void ShowBanner(BannerLocation location)
    {
        Debug.Log("ShowBanner");

        // A new AndroidJavaClass handle is made on each call, only its static methods are used, and
        // it is disposed when the call ends.
        using AndroidJavaObject obj = new AndroidJavaClass(JAVA_CLASS);
        obj.CallStatic("showBanner", getLocationName(location));
    }

    public static void HideBanner(BannerLocation location)
    {
        Debug.Log("HideBanner");
        using AndroidJavaObject obj = new AndroidJavaClass(JAVA_CLASS);
        obj.CallStatic("hideBanner", getLocationName(location));
    }

    public static void ShowInterstitialAd()
    {

        Debug.Log("showInterstitialAd");
        using AndroidJavaObject obj = new AndroidJavaClass(JAVA_CLASS);
        obj.CallStatic("showInterstitialAd");
    }

    /// <summary>
    /// Unlike the ad calls, this writes no log before the Java call.
    /// </summary>
    public static void GameExit()
    {
        using AndroidJavaObject obj = new AndroidJavaClass(JAVA_CLASS);
        obj.CallStatic("gameExit");
    }
}
