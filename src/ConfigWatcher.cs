using System;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace TruckMirror;

/// <summary>
/// Reloads the config file once a second if it was written to since the last look,
/// so edits made while the game runs take effect.
/// </summary>
internal sealed class ConfigWatcher : MonoBehaviour
{
    private const float Interval = 1f;

    private ConfigFile config;
    private DateTime lastWrite;
    private float nextCheck;

    public static void Start(ConfigFile config)
    {
        GameObject host = new GameObject("TruckMirror Config Watcher");
        // Together with DontDestroyOnLoad, this keeps the watcher alive across scene loads and out
        // of the hierarchy.
        host.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(host);

        ConfigWatcher watcher = host.AddComponent<ConfigWatcher>();
        watcher.config = config;
        // Taken at start, so the first check does not reload a file that nothing has written
        // since.
        watcher.lastWrite = LastWrite(config);
    }

    private void Update()
    {
        // Unscaled time keeps polling while the game is paused or time-scaled.
        if (Time.unscaledTime < nextCheck) return;
        nextCheck = Time.unscaledTime + Interval;

        DateTime write = LastWrite(config);
        if (write == lastWrite) return;

        lastWrite = write;
        config.Reload();
        Plugin.Log.LogInfo("Config reloaded");
    }

    private static DateTime LastWrite(ConfigFile config)
    {
        if (!File.Exists(config.ConfigFilePath)) return default;
        return File.GetLastWriteTimeUtc(config.ConfigFilePath);
    }
}
