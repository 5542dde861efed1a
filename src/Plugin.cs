/*
 * The BepInEx entry point stores the logger and settings, wires layout changes to
 * MirrorSpawner.Respawn, starts the config watcher, and then applies the Harmony patches.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace TruckMirror;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "dalrolio.repo.truckmirror";
    public const string Name = "TruckMirror";
    public const string Version = "0.1.0";

    internal static ManualLogSource Log;
    internal static MirrorConfig Settings;

    private void Awake()
    {
        Log = Logger;
        Settings = new MirrorConfig(Config);
        Settings.LayoutChanged += MirrorSpawner.Respawn;

        ConfigWatcher.Start(Config);

        // Comes after Settings is assigned, because the patched code reads Plugin.Settings.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

        Log.LogInfo($"{Name} {Version} loaded");
    }
}
