// Stand-in for the Unity engine's drawing state: cameras, renderers, materials, textures, lights and
// colliders. It keeps what is set on them and does the math of a camera, but draws nothing: a camera's
// render tells the objects it would draw, as Unity does, and remembers which they were.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine;

public sealed class Camera : Behaviour
{
    /// <summary>
    /// The screen's size in pixels, for a camera that draws to the screen.
    /// </summary>
    private const int ScreenWidth = 1920;
    private const int ScreenHeight = 1080;

    public static Camera main => Engine.Live<Camera>().FirstOrDefault(camera => camera.enabled && camera.gameObject.tag == "MainCamera");
    public static Camera current { get; private set; }

    /// <summary>
    /// Vertical, in degrees.
    /// </summary>
    public float fieldOfView = 60f;
    public float nearClipPlane = 0.3f;
    public float farClipPlane = 1000f;
    public Matrix4x4 projectionMatrix;
    public RenderTexture targetTexture;
    public int cullingMask = -1;
    public bool useOcclusionCulling = true;
    public DepthTextureMode depthTextureMode;
    public bool allowMSAA = true;

    /// <summary>
    /// What the renders so far did, for the host to show (not Unity API).
    /// </summary>
    public int RenderCount { get; private set; }
    public bool LastRenderHadShadows { get; private set; }
    public List<string> LastDrawn { get; } = new List<string>();

    public int pixelWidth => targetTexture ? targetTexture.width : ScreenWidth;
    public int pixelHeight => targetTexture ? targetTexture.height : ScreenHeight;

    /// <summary>
    /// Takes the other camera's settings and pose.
    /// </summary>
    public void CopyFrom(Camera other)
    {
        fieldOfView = other.fieldOfView;
        nearClipPlane = other.nearClipPlane;
        farClipPlane = other.farClipPlane;
        projectionMatrix = other.projectionMatrix;
        targetTexture = other.targetTexture;
        cullingMask = other.cullingMask;
        useOcclusionCulling = other.useOcclusionCulling;
        depthTextureMode = other.depthTextureMode;
        allowMSAA = other.allowMSAA;
        transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
    }

    /// <summary>
    /// The view here always follows the camera's transform, so there is no other view to drop.
    /// </summary>
    public void ResetWorldToCameraMatrix()
    {
    }

    /// <summary>
    /// Pixels from the bottom left of the camera's image; z is the depth in front of the camera.
    /// </summary>
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        Vector3 view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
        float halfHeight = view.z * MathF.Tan(fieldOfView * MathF.PI / 360f);
        float halfWidth = halfHeight * pixelWidth / pixelHeight;
        return new Vector3((view.x / halfWidth + 1f) * pixelWidth / 2f, (view.y / halfHeight + 1f) * pixelHeight / 2f, view.z);
    }

    /// <summary>
    /// Sends OnWillRenderObject to what this camera would draw: renderers on a layer of its culling
    /// mask that are neither turned off nor shadows only.
    /// </summary>
    public void Render()
    {
        List<Renderer> drawn = Engine.Live<Renderer>()
            .Where(renderer => (cullingMask & 1 << renderer.gameObject.layer) != 0 && !renderer.forceRenderingOff &&
                               renderer.shadowCastingMode != ShadowCastingMode.ShadowsOnly)
            .ToList();

        Camera outer = current;
        current = this;
        try
        {
            foreach (MonoBehaviour behaviour in drawn.SelectMany(renderer => renderer.gameObject.components.OfType<MonoBehaviour>()).ToList())
            {
                if (behaviour && behaviour.enabled) Engine.Send(behaviour, "OnWillRenderObject");
            }
        }
        finally
        {
            current = outer;
        }

        RenderCount++;
        LastRenderHadShadows = QualitySettings.shadows != ShadowQuality.Disable;
        LastDrawn.Clear();
        LastDrawn.AddRange(drawn.Select(renderer => renderer.name));
    }
}

public struct LayerMask
{
    /// <summary>
    /// The game's layers that are asked for by name, by number.
    /// </summary>
    private static readonly string[] Layers = { "Default", "", "", "", "", "UI", "", "", "", "PlayerOnlyCollision", "PlayerVisualsLocal" };

    /// <summary>
    /// -1 for a name that is no layer, as in Unity.
    /// </summary>
    public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Layers, layerName);

    public static string LayerToName(int layer) => layer >= 0 && layer < Layers.Length ? Layers[layer] : "";
}

public static class QualitySettings
{
    public static ShadowQuality shadows = ShadowQuality.All;
}

public static class SystemInfo
{
    /// <summary>
    /// Every format is supported here, as nothing is drawn.
    /// </summary>
    public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
}

public sealed class Shader : Object
{
    /// <summary>
    /// The game's built-in shaders that are asked for. Any other name is not found.
    /// </summary>
    private static readonly string[] BuiltIn = { "UI/Default", "Standard" };

    private Shader()
    {
    }

    public static Shader Find(string name) => Array.IndexOf(BuiltIn, name) >= 0 ? new Shader { name = name } : null;
}

public sealed class Material : Object
{
    /// <summary>
    /// The shader and its properties matter only to drawing, which this stand-in does not do.
    /// </summary>
    public Material(Shader shader)
    {
    }

    public Color color;
    public int renderQueue;
    public Texture mainTexture;

    public void SetFloat(string name, float value)
    {
    }

    public void SetVector(string name, Vector4 value)
    {
    }
}

public class Texture : Object
{
    public int width;
    public int height;
}

public sealed class Texture2D : Texture
{
    public static Texture2D blackTexture { get; } = new Texture2D { name = "black" };
    public static Texture2D whiteTexture { get; } = new Texture2D { name = "white" };
}

public sealed class RenderTexture : Texture
{
    public FilterMode filterMode;
    public TextureWrapMode wrapMode;

    public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
        new RenderTexture { name = $"Temporary {width}x{height} {format}", width = width, height = height };

    /// <summary>
    /// There is no pool to give it back to here, so it is destroyed.
    /// </summary>
    public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
}

public sealed class Mesh : Object
{
    public Vector3[] vertices;
    public Vector2[] uv;
    public Color[] colors;
    public Vector3[] normals;
    public int[] triangles;

    /// <summary>
    /// Bounds serve only the culling that this stand-in does not do.
    /// </summary>
    public void RecalculateBounds()
    {
    }
}

public sealed class MeshFilter : Component
{
    public Mesh sharedMesh;
}

public class Renderer : Component
{
    public Material sharedMaterial;
    public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
    public bool receiveShadows = true;
    public LightProbeUsage lightProbeUsage;
    public ReflectionProbeUsage reflectionProbeUsage;
    public MotionVectorGenerationMode motionVectorGenerationMode;
    public bool forceRenderingOff;
}

public sealed class MeshRenderer : Renderer
{
}

public sealed class Light : Behaviour
{
    public LightType type;
    public float spotAngle;
    public float range;
    public float intensity;
    public Color color;
    public LightShadows shadows;
}

public class Collider : Component
{
}

public sealed class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;
}

public enum HideFlags { HideAndDontSave = 61 }
public enum PrimitiveType { Cube = 3 }
public enum ShadowQuality { Disable, All = 2 }
public enum DepthTextureMode { None }
public enum RenderTextureFormat { ARGB32, RGB111110Float = 22 }
public enum FilterMode { Point }
public enum TextureWrapMode { Clamp = 1 }
public enum MotionVectorGenerationMode { ForceNoMotion = 2 }
public enum LightType { Spot }
public enum LightShadows { None }
