using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using HarmonyLib;
using TruckMirror;
using UnityEngine;
using Xunit;

// The engine stand-in is global state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Each test starts from an empty scene in a folder of its own, and loads the plug-in and the level as
/// the example does.
/// </summary>
public abstract class Game : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("truckmirror").FullName;
    private readonly string home = Directory.GetCurrentDirectory();
    private readonly TextWriter console = Console.Out;
    protected readonly StringWriter Log = new StringWriter();

    protected Game()
    {
        Engine.Reset();
        // Patches outlive a test, and a second PatchAll would apply each twice.
        new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
        Directory.SetCurrentDirectory(folder);
        Console.SetOut(Log);
    }

    protected string ConfigPath => Path.Combine(folder, "BepInEx", "config", Plugin.Guid + ".cfg");

    /// <summary>
    /// Starts the game with these lines already in the config file.
    /// </summary>
    protected Level Start(params string[] config)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllLines(ConfigPath, config);
        Level.LoadPlugin();
        return Level.Load();
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    /// <summary>
    /// Writes a new value into the config file while the game runs, as a player would.
    /// </summary>
    protected void Write(string key, string value)
    {
        IEnumerable<string> lines = File.ReadAllLines(ConfigPath).Select(line => line.StartsWith(key + " =") ? $"{key} = {value}" : line);
        File.WriteAllLines(ConfigPath, lines.ToList());
    }

    protected static float GlassWidth(Level level)
    {
        Vector3[] corners = level.Mirror.GetComponent<MeshFilter>().sharedMesh.vertices;
        return corners.Max(corner => corner.x) - corners.Min(corner => corner.x);
    }

    protected static List<string> Names(Transform root)
    {
        List<Transform> all = new List<Transform>();
        root.GetComponentsInChildren(false, all);
        return all.Select(part => part.name).ToList();
    }

    protected static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.01f, $"expected {expected}, got {actual}");
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.SetCurrentDirectory(home);
        Directory.Delete(folder, true);
    }
}
