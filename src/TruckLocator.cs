using UnityEngine;

namespace TruckMirror;

/// <summary>
/// Finds the truck from one of its child objects, and its front wall.
/// </summary>
internal static class TruckLocator
{
    /// <summary>
    /// Truck-local floor height in meters. The mirror's floor gap is measured from here.
    /// </summary>
    public const float FloorY = 0.7f;
    /// <summary>
    /// Truck-local X of the front wall's face. Used when the collider is missing or differs by more
    /// than 0.5 m.
    /// </summary>
    private const float FrontWallX = -24.13f;
    private const string BodyPath = "Mesh/Truck Body";
    private const string FrontWallPath = "Mesh/Truck Body/Colliders/Front Wall";

    /// <summary>
    /// Walks up the hierarchy to the first object that holds the truck body.
    /// </summary>
    public static Transform FindRoot(Transform from)
    {
        for (Transform t = from; t; t = t.parent)
        {
            if (t.Find(BodyPath)) return t;
        }
        return null;
    }

    /// <summary>
    /// The front wall collider's largest X in the truck's space. The collider is a
    /// box in the wall's local space, so every corner is transformed. Falls back to
    /// the default position when the collider is missing or far from it.
    /// </summary>
    public static float FrontWallFaceX(Transform root)
    {
        Transform wall = root.Find(FrontWallPath);
        BoxCollider box = wall ? wall.GetComponent<BoxCollider>() : null;
        if (!box)
        {
            Plugin.Log.LogWarning($"{root.name}: no {FrontWallPath} collider, using the default wall position");
            return FrontWallX;
        }

        float face = float.MinValue;
        // Bits 0, 1 and 2 of i pick the sign on X, Y and Z, covering all eight corners. For
        // example, i = 5 gives (+, -, +).
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = box.center + Vector3.Scale(box.size / 2f,
                new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            // Goes through world space into truck space, so any rotation or scale on the wall or
            // its parents is included.
            face = Mathf.Max(face, root.InverseTransformPoint(box.transform.TransformPoint(corner)).x);
        }

        if (Mathf.Abs(face - FrontWallX) > 0.5f)
        {
            Plugin.Log.LogWarning($"{root.name}: front wall at x={face:F2}, expected {FrontWallX}; using the default");
            return FrontWallX;
        }
        return face;
    }
}
