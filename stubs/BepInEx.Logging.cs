// Stand-in for BepInEx's log source: prints each line to the console, tagged with its level and source.
using System;

namespace BepInEx.Logging;

public sealed class ManualLogSource
{
    private readonly string source;

    public ManualLogSource(string sourceName)
    {
        source = sourceName;
    }

    public void LogInfo(object data) => Log("Info", data);
    public void LogWarning(object data) => Log("Warning", data);
    public void LogError(object data) => Log("Error", data);

    private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{source}] {data}");
}
