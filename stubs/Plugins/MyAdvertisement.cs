// Stand-in for the ad, exit-dialog and account plug-in, an ad and sign-in service that is not rebuilt:
// there is no exit ad and no account here.
using System;
using UnityEngine;

public static class MyAdvertisement
{
    public static bool isAd() => false;
    public static void ExitGame() => Application.Quit();
    public static void ShowFullNormal() => Console.WriteLine("(a full-screen ad would show here)");
    public static string GetNameEmail() => "";
}
