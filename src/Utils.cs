/*
 * wr passes a string to Debug.Log only while the static LOGGING_ON flag is true.
 */
using UnityEngine;

public class Utils {
    public static bool LOGGING_ON = true;
    public static bool NETWORKING_ON = true;

    public static void wr (string s) {
        if (LOGGING_ON) Debug.Log(s);
    }
}
