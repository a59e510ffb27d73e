/*
 * Process-wide settings and status flags, shared through static fields with no instance. The
 * initializers give the starting state: tuning mode on, zoom at 100, no ECU connection, offline
 * and playback modes off. config has no initializer, so it is null until it is assigned.
 */
using UnityEngine;

public static class GridFlags
{
    public static bool mTuningMode = true;
    public static float zoomFactor = 100;
    public static bool gridManipMode = false;
    public static bool autoSelectMode = false;
    public static bool labelAllPoints = false;
    public static bool gridDataChanged = false;
    public static bool syncedWithECU = false;
    public static bool offlineMode = false;
    public static bool playbackMode = false;
    public static string ECUCodeVersion = "Not Connected";
    public static bool simulateDataLogger = false;
    public static string ECUCodeTree = "0";
    public static string ECUConfigDataLayoutVersion = "0";
    public static int ECUCodeVersionInt = 0;
    public static string TunerVersion = "1.32F";
    public static int serialErrors = 0;
    public static bool message = false;
    public static string messageText = string.Empty;
    public static bool xmlEnabled = true;
    public static bool showSummary = false;
    /// <summary>
    /// volatile makes each read fetch the current value instead of a cached one. This matters if
    /// more than one thread touches the counter.
    /// </summary>
    public static volatile int UDPPackets = 0;
    public static bool dynoInterfaceEnabled = false;
    public static string appDirectory = string.Empty;
    public static TunerConfig config;
    public static bool loadConfigData;
}
