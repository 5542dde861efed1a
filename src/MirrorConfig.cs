/*
 * Binds the mirror's settings into a "Mirror" section for size, placement and extras and a
 * "Performance" section for reflection cost. It raises LayoutChanged only when a setting that
 * shapes the built mirror changes. Those settings are read once, when the mirror is created, so a
 * change to one needs a rebuild. The Performance entries are read again on every reflection
 * render, so they take effect without one.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace TruckMirror;

internal sealed class MirrorConfig
{
    /// <summary>
    /// Checked in MirrorSpawner.Respawn: when false, the old mirror is removed and no new one is
    /// built.
    /// </summary>
    public readonly ConfigEntry<bool> Enabled;
    public readonly ConfigEntry<float> Width;
    public readonly ConfigEntry<float> Height;
    public readonly ConfigEntry<float> HeightAboveFloor;
    public readonly ConfigEntry<float> SideOffset;
    public readonly ConfigEntry<bool> Frame;
    public readonly ConfigEntry<Color> Tint;
    public readonly ConfigEntry<bool> Lamp;
    public readonly ConfigEntry<float> LampIntensity;
    /// <summary>
    /// When 0, Build skips the blocker entirely.
    /// </summary>
    public readonly ConfigEntry<float> KeepDistance;

    /// <summary>
    /// These four are left out of the layout list below because the reflection code reads them on
    /// each render.
    /// </summary>
    public readonly ConfigEntry<float> ResolutionScale;
    public readonly ConfigEntry<bool> ReflectionShadows;
    /// <summary>
    /// With 3, a render happens only once Time.frameCount is at least 3 past the last successful
    /// render.
    /// </summary>
    public readonly ConfigEntry<int> UpdateEveryNFrames;
    /// <summary>
    /// Compared against the eye's distance along the mirror's normal, not the straight-line
    /// distance.
    /// </summary>
    public readonly ConfigEntry<float> MaxDistance;

    public MirrorConfig(ConfigFile config)
    {
        Enabled = config.Bind("Mirror", "Enabled", true, "Show the mirror in the truck");
        Width = config.Bind("Mirror", "Width", 2.25f, new ConfigDescription(
            "Mirror width in meters. The wall is free for about 2.4 m between the charging station on the left and the pipe on the right; a wider mirror is partly hidden behind them",
            new AcceptableValueRange<float>(0.5f, 3.25f)));
        Height = config.Bind("Mirror", "Height", 2.2f, new ConfigDescription(
            "Mirror height in meters (a robot is about 1.7 m tall)",
            new AcceptableValueRange<float>(0.5f, 3.5f)));
        // Together with Height this sets the mirror's centre: 0.25 + 2.2 / 2 = 1.35 m above the
        // truck floor with the defaults.
        HeightAboveFloor = config.Bind("Mirror", "HeightAboveFloor", 0.25f, new ConfigDescription(
            "Gap between the floor and the bottom of the mirror, meters",
            new AcceptableValueRange<float>(0.2f, 1.5f)));
        // Becomes the mirror's local Z inside the truck.
        SideOffset = config.Bind("Mirror", "SideOffset", 0.15f, new ConfigDescription(
            "Shift to the right (as seen when facing the mirror), meters; the default centers it on the free wall",
            new AcceptableValueRange<float>(-1.5f, 1.5f)));
        Frame = config.Bind("Mirror", "Frame", true, "Dark frame around the mirror");
        // Multiplied into the reflection through the material colour, which is set only when the
        // mirror is built.
        Tint = config.Bind("Mirror", "Tint", new Color(0.93f, 0.96f, 0.96f), "Color the reflection is multiplied by (a real mirror is slightly darker and greener)");
        Lamp = config.Bind("Mirror", "Lamp", true, "Lamp above the mirror, lighting whoever stands in front of it");
        LampIntensity = config.Bind("Mirror", "LampIntensity", 2.5f, new ConfigDescription(
            "Brightness of the lamp",
            new AcceptableValueRange<float>(0f, 8f)));
        KeepDistance = config.Bind("Mirror", "KeepDistance", 0.35f, new ConfigDescription(
            "Invisible barrier in front of the mirror, meters: without it you can walk up close enough for your robot's head to poke through the mirror. 0 turns it off. Only blocks you, not items",
            new AcceptableValueRange<float>(0f, 1f)));
        ResolutionScale = config.Bind("Performance", "ResolutionScale", 1f, new ConfigDescription(
            "Reflection pixels per game pixel: 1 matches the game's own pixelated resolution",
            new AcceptableValueRange<float>(0.25f, 2f)));
        ReflectionShadows = config.Bind("Performance", "ReflectionShadows", true, "Render shadows in the reflection (the truck lights cast shadows again for the mirror camera)");
        UpdateEveryNFrames = config.Bind("Performance", "UpdateEveryNFrames", 1, new ConfigDescription(
            "Redraw the reflection every N frames",
            new AcceptableValueRange<int>(1, 10)));
        MaxDistance = config.Bind("Performance", "MaxDistance", 15f, new ConfigDescription(
            "Don't redraw the reflection farther than this from the mirror, meters (the game's fog ends at 15 m)",
            new AcceptableValueRange<float>(2f, 30f)));

        // Entries whose change requires rebuilding the mirror.
        ConfigEntryBase[] layout = { Enabled, Width, Height, HeightAboveFloor, SideOffset, Frame, Tint, Lamp, LampIntensity, KeepDistance };
        config.SettingChanged += (_, args) =>
        {
            // The handler fires for every entry in the file; IndexOf filters out the others.
            if (Array.IndexOf(layout, args.ChangedSetting) >= 0) LayoutChanged?.Invoke();
        };
    }

    /// <summary>
    /// Plugin subscribes MirrorSpawner.Respawn here.
    /// </summary>
    public event Action LayoutChanged;
}
