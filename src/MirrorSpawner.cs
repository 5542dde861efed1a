using UnityEngine;

namespace TruckMirror;

internal static class MirrorSpawner
{
    /// <summary>
    /// Remembered so that config-driven Respawn calls can rebuild inside it.
    /// </summary>
    private static Transform truck;

    public static void OnTruckReady(Transform healer)
    {
        truck = TruckLocator.FindRoot(healer);
        if (!truck)
        {
            Plugin.Log.LogWarning($"No truck around {healer.name}, no mirror");
            return;
        }
        Respawn();
    }

    /// <summary>
    /// Rebuilds the mirror. Does nothing beyond removing the old one when there is
    /// no truck yet or the mirror is turned off.
    /// </summary>
    public static void Respawn()
    {
        if (MirrorSurface.Instance)
        {
            // Destroy is deferred. The new mirror's Awake takes over Instance first, and the old
            // OnDestroy clears it only if it still holds itself.
            Object.Destroy(MirrorSurface.Instance.gameObject);
        }

        if (!truck || !Plugin.Settings.Enabled.Value) return;

        MirrorSurface mirror = MirrorSurface.Create(truck);
        if (mirror) Plugin.Log.LogInfo($"Mirror placed in {truck.name} at {mirror.transform.position}");
    }
}
