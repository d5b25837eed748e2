/*
 * Static helpers: a network reachability check and a random 16-character key of lowercase letters
 * and digits.
 */
using UnityEngine;

public static class Utilities
{
    public static bool HasInternetConnection()
    {
        bool isConnected = false;
        // Any reachability other than NotReachable counts as connected.
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork || Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            isConnected = true;
        }

        return isConnected;
    }

    public static string GetUniqueKey()
    {
        string stringChars = "abcdefghijklmnopqrstuvwxyz0123456789";
        int length = 16;

        string stringResult = string.Empty;

        for (int i = 0; i < length; i++)
        {
            // Each character is picked on its own from the 36 symbols with Unity's Random.
            stringResult += stringChars[Random.Range(0, stringChars.Length)];
        }

        return stringResult;
    }
}
