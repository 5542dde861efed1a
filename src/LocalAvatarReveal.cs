using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TruckMirror;

/// <summary>
/// Makes the player's own head, body and arms visible while the mirror is being
/// rendered. The local avatar's renderers on the "PlayerVisualsLocal" layer only
/// cast shadows by default — that is how a normal game camera avoids
/// photographing your own face.
/// </summary>
internal static class LocalAvatarReveal
{
    private static readonly List<Renderer> Found = new List<Renderer>();
    /// <summary>
    /// Renderers switched by Show; Hide restores exactly these and empties the list, so every Show
    /// must be followed by a Hide.
    /// </summary>
    private static readonly List<Renderer> Shown = new List<Renderer>();
    private static int localLayer = -1;

    public static void Show()
    {
        PlayerAvatar player = PlayerAvatar.instance;
        if (!player || player.isDisabled || !player.playerAvatarVisuals) return;

        if (localLayer < 0) localLayer = LayerMask.NameToLayer("PlayerVisualsLocal");

        player.playerAvatarVisuals.GetComponentsInChildren(false, Found);
        foreach (Renderer r in Found)
        {
            if (r.gameObject.layer != localLayer) continue;
            // Only shadows-only renderers are changed, so renderers that were already visible are
            // never reverted by Hide.
            if (r.shadowCastingMode != ShadowCastingMode.ShadowsOnly) continue;
            r.shadowCastingMode = ShadowCastingMode.On;
            Shown.Add(r);
        }
        Found.Clear();
    }

    public static void Hide()
    {
        foreach (Renderer r in Shown)
        {
            // Skips renderers destroyed since Show.
            if (r) r.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        }
        Shown.Clear();
    }
}
