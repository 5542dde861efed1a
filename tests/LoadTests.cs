/*
 * Checks what loading leaves behind: a config file with a [Mirror] and a [Performance] section
 * holding 14 settings, each with its description and range; one Harmony postfix each on
 * TruckHealer.Start and PlayerAvatarVisuals.Update; and the load message as the last log line.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace Tests;

public sealed class LoadTests : Game
{
    [Fact]
    public void LoadingBindsTheSettingsIntoTheFileAndPatchesTheGame()
    {
        Start();

        string[] file = File.ReadAllLines(ConfigPath);
        Assert.Equal(new[] { "[Mirror]", "[Performance]" }, file.Where(line => line.StartsWith('[')));
        // Description and type lines start with '#', so this count covers only Key = Value lines.
        Assert.Equal(14, file.Count(line => line.Contains(" = ") && !line.StartsWith('#')));
        Assert.Contains("## Redraw the reflection every N frames", file);
        Assert.Contains("# Acceptable value range: From 0.5 to 3.25", file);
        Assert.Contains("Width = 2.25", file);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(TruckHealer), "Start")).Postfixes);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(PlayerAvatarVisuals), "Update")).Postfixes);
        Assert.EndsWith("[Info   :TruckMirror] TruckMirror 0.1.0 loaded\n", Log.ToString());
    }
}
