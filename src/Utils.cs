/*
 * Logging entry points with empty bodies, so every Log, LogWarning, LogError and LogInfo call
 * discards its argument; m_logLevel is not read here.
 */
using UnityEngine;

public class Utils
{
    private static LogLevel m_logLevel = LogLevel.DEBUG;

    public static void Log(string p_string) {}

    public static void LogWarning(string p_string) {}

    public static void LogError(string p_string) {}

    public static void LogInfo(string p_string) {}

    public static void Log(object p_string) {}

    public static void LogWarning(object p_string) {}

    public static void LogError(object p_string) {}

    public static void LogInfo(object p_string) {}
}
