/*
 * Runs a text-driven session against the example level. It loads the plug-in, then the level, and
 * reads standard input one line at a time until input ends. Each line is split into a command word
 * and numeric arguments, and the command either advances the engine, moves or turns the eye, or
 * prints state. The show command prints every active part under the mirror with its pose in the
 * truck's frame, then the reflection camera's clip planes, projection, texture and render count,
 * and then the avatar's head and upper-body angles. Every number goes through Number, so the
 * printed text does not depend on the machine's culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Example;

/// <summary>
/// Starts the plug-in and the level, then runs one command a line from standard input.
/// </summary>
internal static class Program
{
    private const string Usage = "Commands: frames N | eye X Y Z | look UP SIDE | show";

    /// <summary>
    /// ReadLine gives null only at the end of input, so the loop ends there and never on an empty
    /// line. An empty line has no first word and falls to default.
    /// </summary>
    private static void Main()
    {
        Level.LoadPlugin();
        Level level = Level.Load();
        for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Each word after the command becomes a float, or NaN when it does not parse in the
            // invariant culture. So "eye 1 x 2" still gives three numbers but fails valid.
            float[] numbers = words.Skip(1)
                .Select(word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? number : float.NaN).ToArray();
            bool valid = !numbers.Any(float.IsNaN);
            switch (words.FirstOrDefault())
            {
                // The count is parsed again as an int because numbers holds floats. "frames 2.5"
                // passes the length check but fails int.TryParse, and a case whose when clause
                // fails falls to default and prints Usage. A negative count runs no frames.
                case "frames" when numbers.Length == 1 && int.TryParse(words[1], out int frames):
                    for (int i = 0; i < frames; i++) Engine.Frame();
                    break;
                case "eye" when numbers.Length == 3 && valid:
                    level.PutEye(new Vector3(numbers[0], numbers[1], numbers[2]));
                    break;
                case "look" when numbers.Length == 2 && valid:
                    level.Look(numbers[0], numbers[1]);
                    break;
                // show takes no arguments, so "show 1" prints Usage.
                case "show" when numbers.Length == 0:
                    Show(level);
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
        }
    }

    /// <summary>
    /// What the screen shows, one fact a line, positions and rotations in the truck's space.
    /// </summary>
    private static void Show(Level level)
    {
        Transform mirror = level.Mirror;
        // A Unity object converts to false when it is null or destroyed, so a removed mirror
        // prints none.
        if (!mirror) Console.WriteLine("mirror: none");
        else ShowMirror(level, mirror);

        PlayerAvatarVisuals visuals = level.Visuals;
        Console.WriteLine($"main camera drew: {string.Join(", ", level.MainCamera.LastDrawn)}");
        Console.WriteLine($"avatar head: up {Text(Degrees(visuals.headUpTransform.localRotation))}, side {Text(Degrees(visuals.headSideTransform.localRotation))}");
        Console.WriteLine($"avatar upper body: up {Text(Degrees(visuals.bodyTopUpTransform.localRotation))}, side {Text(Degrees(visuals.bodyTopSideTransform.localRotation))}");
    }

    private static void ShowMirror(Level level, Transform mirror)
    {
        Transform truck = level.Truck;
        List<Transform> parts = new List<Transform>();
        // With includeInactive false, the list holds the mirror itself and its active descendants
        // only.
        mirror.GetComponentsInChildren(false, parts);
        foreach (Transform part in parts)
        {
            // Position and rotation are given in the truck's frame. InverseTransformPoint converts
            // the point, and Inverse(truck.rotation) times the world rotation gives the turn
            // relative to the truck. Scale stays local.
            string line = $"{part.name}: position {Text(truck.InverseTransformPoint(part.position))}, " +
                          $"rotation {Text(Degrees(Quaternion.Inverse(truck.rotation) * part.rotation))}, scale {Text(part.localScale)}";
            Vector3[] vertices = part.GetComponent<MeshFilter>()?.sharedMesh.vertices;
            // Size is the mesh's extent in X and Y in the mesh's own space, before localScale,
            // which is printed separately.
            if (vertices != null) line += $", size {Number(vertices.Max(v => v.x) - vertices.Min(v => v.x))} x {Number(vertices.Max(v => v.y) - vertices.Min(v => v.y))}";
            Light light = part.GetComponent<Light>();
            if (light) line += $", light {light.type} intensity {Number(light.intensity)} angle {Number(light.spotAngle)} range {Number(light.range)}";
            BoxCollider box = part.GetComponent<BoxCollider>();
            if (box) line += $", box collider center {Text(box.center)} size {Text(box.size)}";
            Console.WriteLine($"{line}, layer {LayerMask.LayerToName(part.gameObject.layer)}");
        }

        Camera reflection = level.Reflection;
        Console.WriteLine($"reflection camera: position {Text(truck.InverseTransformPoint(reflection.transform.position))}, " +
                          $"near {Number(reflection.nearClipPlane)}, far {Number(reflection.farClipPlane)}");
        Console.WriteLine($"reflection projection: {reflection.projectionMatrix}");
        RenderTexture texture = reflection.targetTexture;
        Console.WriteLine(texture ? $"reflection texture: {texture.width} x {texture.height}" : "reflection texture: none");
        Console.WriteLine($"mirror material shows: {mirror.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name}");
        Console.WriteLine($"reflection renders: {reflection.RenderCount}, shadows in the last: {(reflection.LastRenderHadShadows ? "on" : "off")}");
        Console.WriteLine($"reflection drew: {string.Join(", ", reflection.LastDrawn)}");
    }

    /// <summary>
    /// Each angle in (-180, 180].
    /// </summary>
    private static Vector3 Degrees(Quaternion rotation)
    {
        Vector3 angles = rotation.eulerAngles;
        return new Vector3(Signed(angles.x), Signed(angles.y), Signed(angles.z));
    }

    /// <summary>
    /// Maps [0, 360) onto (-180, 180]. For example, 270 gives -90, while 180 stays 180.
    /// </summary>
    private static float Signed(float degrees) => degrees > 180f ? degrees - 360f : degrees;

    private static string Text(Vector3 v) => $"({Number(v.x)}, {Number(v.y)}, {Number(v.z)})";

    /// <summary>
    /// Two decimals, and no minus sign on a value that rounds to zero.
    /// </summary>
    private static string Number(float value) => (MathF.Round(value, 2) + 0f).ToString("F2", CultureInfo.InvariantCulture);
}
