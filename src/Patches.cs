/*
 * Harmony postfixes. One hands the transform of a starting TruckHealer to MirrorSpawner, which
 * builds the mirror. The other, after each avatar-visuals Update, turns the local player's head
 * and upper body to follow their look while a mirror exists.
 */
using HarmonyLib;
using UnityEngine;

namespace TruckMirror;

[HarmonyPatch]
internal static class Patches
{
    [HarmonyPatch(typeof(TruckHealer), "Start")]
    [HarmonyPostfix]
    private static void TruckReady(TruckHealer __instance)
    {
        MirrorSpawner.OnTruckReady(__instance.transform);
    }

    /// <summary>
    /// Turns the local avatar's head and upper body with its look springs while a
    /// mirror exists, so the reflection looks where you look.
    /// </summary>
    [HarmonyPatch(typeof(PlayerAvatarVisuals), "Update")]
    [HarmonyPostfix]
    private static void LocalHeadFollowsLook(PlayerAvatarVisuals __instance)
    {
        // Skips menu and expression avatars, and any moment when an override is showing the player
        // their own avatar.
        if (!MirrorSurface.Instance || __instance.isMenuAvatar || __instance.expressionAvatar || __instance.showSelfOverrideTimer > 0f) return;

        PlayerAvatar player = __instance.playerAvatar;
        if (!player || player != PlayerAvatar.instance || player.isDisabled) return;
        if (!LevelGenerator.Instance || !LevelGenerator.Instance.Generated || !__instance.lookSideSpring.setup) return;

        float lookUp = __instance.lookUpSpring.lastPosition;
        // The head takes half of the look-up angle and the upper body a quarter; 40° gives 20° and
        // 10°.
        __instance.headUpTransform.localRotation = Quaternion.Euler(lookUp * 0.5f, 0f, 0f);
        __instance.bodyTopUpTransform.localRotation = Quaternion.Euler(lookUp * 0.25f, 0f, 0f);

        Quaternion lookSide = __instance.lookSideSpring.lastRotation;
        __instance.headSideTransform.localRotation = lookSide;
        // The head takes the full sideways turn and the upper body half of it.
        __instance.bodyTopSideTransform.localRotation = Quaternion.Slerp(Quaternion.identity, lookSide, 0.5f);
    }
}
