/*
 * Edits the config file while the game runs and checks that the change takes effect once the
 * watcher's interval has passed. A layout setting such as Width rebuilds the mirror, a performance
 * setting applies without a rebuild, and Enabled = false removes the mirror and clears
 * MirrorSurface.Instance. Rebuilds are counted by how often the placement message appears in the
 * log.
 */
using System.Text.RegularExpressions;
using TruckMirror;
using UnityEngine;
using Xunit;

namespace Tests;

public sealed class LiveSettingsTests : Game
{
    /// <summary>
    /// Past the watcher's one-second interval.
    /// </summary>
    private const int OverASecond = Engine.FramesPerSecond + 10;

    [Fact]
    public void WrittenLayoutSettingRebuildsTheMirror()
    {
        Example.Level level = Start();
        Frames(1);
        Write("Width", "1.5");
        Frames(OverASecond);

        Assert.Contains("Config reloaded", Log.ToString());
        // Two placements means one on the first frame and one rebuild after the write.
        Assert.Equal(2, Placements());
        Assert.Equal(1.5f, GlassWidth(level), 3);
    }

    [Fact]
    public void WrittenPerformanceSettingTakesEffectWithoutRebuild()
    {
        Example.Level level = Start();
        Frames(1);
        Write("UpdateEveryNFrames", "2");
        Frames(OverASecond);
        int renders = level.Reflection.RenderCount;
        Frames(10);

        // A single placement shows that no rebuild happened.
        Assert.Equal(1, Placements());
        // With a render every second frame, ten frames add five renders. The count starts after
        // the reload, so renders at the old rate are not included.
        Assert.Equal(renders + 5, level.Reflection.RenderCount);
    }

    [Fact]
    public void WrittenEnabledFalseRemovesTheMirror()
    {
        Example.Level level = Start();
        Frames(1);
        Write("Enabled", "false");
        Frames(OverASecond);

        Assert.False(level.Mirror);
        Assert.False(MirrorSurface.Instance);
    }

    private int Placements() => Regex.Matches(Log.ToString(), "Mirror placed in Truck").Count;
}
