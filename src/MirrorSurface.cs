/*
 * Builds the mirror object under the truck: a textured quad, an optional frame, a lamp with a
 * spotlight, and an invisible player-only barrier, all placed in the mirror's local space. Unity
 * calls OnWillRenderObject when the quad is about to be drawn for a camera. For the main camera,
 * it reflects the eye through the glass plane. It then renders a disabled camera with an off-axis
 * frustum into a temporary texture that the quad displays. The texture size follows how much of
 * the screen the mirror covers. Global state (shadow quality, the quad's renderer, the local
 * avatar's visibility) is changed only for the duration of that render and restored in a finally
 * block.
 */
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Rendering;

namespace TruckMirror;

/// <summary>
/// Draws a mirror on the inside of the truck's front wall: a plane that
/// re-renders the scene from the reflected viewpoint whenever the camera can see
/// it, minus its own geometry so it can't reflect itself forever.
/// </summary>
/// <remarks>
/// The reflection is rendered manually and the plane's own renderer is switched
/// off while it's being drawn.
/// </remarks>
internal sealed class MirrorSurface : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; MirrorSpawner and the avatar patch test it to know
    /// whether a mirror exists.
    /// </summary>
    public static MirrorSurface Instance { get; private set; }

    /// <summary>
    /// Layer bitmask cleared from the copied culling mask, so those layers never appear in the
    /// reflection.
    /// </summary>
    private const int HiddenLayers = 352;

    /// <summary>
    /// How far in front of the wall's face the glass sits.
    /// </summary>
    private const float WallGap = 0.05f;

    /// <summary>
    /// Local Z of the lamp housing's back; local +Z points toward the wall, which sits WallGap
    /// behind the glass.
    /// </summary>
    private const float WallZ = 0.026f;

    private const float FrameWidth = 0.06f;
    private const float FrameDepth = 0.05f;
    private const float LampDepth = 0.14f;

    private const float BlockerHeight = 2f;
    private const float MinEyeDistance = 0.05f;
    /// <summary>
    /// Texture sides are whole multiples of this, and never smaller.
    /// </summary>
    private const int SizeStep = 32;
    private const int MaxTextureSize = 4096;

    /// <summary>
    /// While this is set, the render below is happening and any nested one must
    /// not start another.
    /// </summary>
    private static bool rendering;

    private float width;
    private float height;
    private readonly Vector3[] screenCorners = new Vector3[4];
    private MeshRenderer surface;
    private Mesh mesh;
    private Material material;
    private Material frameMaterial;
    private Material glowMaterial;
    private Camera reflectionCamera;
    private RenderTexture texture;
    /// <summary>
    /// -1 means no render yet, so the first visible frame renders regardless of UpdateEveryNFrames.
    /// </summary>
    private int lastRenderFrame = -1;

    public static MirrorSurface Create(Transform truck)
    {
        Shader unlit = Shader.Find("UI/Default");
        if (!unlit)
        {
            Plugin.Log.LogError("Shader UI/Default not found, no mirror");
            return null;
        }

        MirrorConfig cfg = Plugin.Settings;
        GameObject host = new GameObject("Truck Mirror");
        host.transform.SetParent(truck, false);
        // With the defaults, Y is FloorY + 0.25 + 1.1 = FloorY + 1.35, and X is 0.05 in front of
        // the measured wall face.
        host.transform.localPosition = new Vector3(
            TruckLocator.FrontWallFaceX(truck) + WallGap,
            TruckLocator.FloorY + cfg.HeightAboveFloor.Value + cfg.Height.Value / 2f,
            cfg.SideOffset.Value);
        // Forward points along the truck's -X into the wall, so the quad's -Z face looks into the
        // truck.
        host.transform.localRotation = Quaternion.LookRotation(Vector3.left, Vector3.up);

        MirrorSurface mirror = host.AddComponent<MirrorSurface>();
        // The last argument is the floor's height relative to the mirror's centre, -1.35 with the
        // defaults, which the blocker uses.
        mirror.Build(unlit, cfg.Width.Value, cfg.Height.Value, -(cfg.HeightAboveFloor.Value + cfg.Height.Value / 2f));
        return mirror;
    }

    private void Awake()
    {
        // AddComponent runs Awake at once, so Instance already points to the new mirror while
        // Build runs.
        Instance = this;
    }

    private void Build(Shader shader, float w, float h, float floorY)
    {
        width = w;
        height = h;

        mesh = BuildQuad(w, h);
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;

        material = UnlitMaterial(shader, "Truck Mirror", Plugin.Settings.Tint.Value);
        // A placeholder until EnsureTexture assigns the first reflection.
        material.mainTexture = Texture2D.blackTexture;
        surface = gameObject.AddComponent<MeshRenderer>();
        surface.sharedMaterial = material;
        surface.shadowCastingMode = ShadowCastingMode.Off;
        surface.receiveShadows = false;
        surface.lightProbeUsage = LightProbeUsage.Off;
        surface.reflectionProbeUsage = ReflectionProbeUsage.Off;
        surface.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;

        GameObject cameraHost = new GameObject("Truck Mirror Camera");
        cameraHost.transform.SetParent(transform, false);
        reflectionCamera = cameraHost.AddComponent<Camera>();
        // Kept disabled so it draws only through the explicit Render call.
        reflectionCamera.enabled = false;

        if (Plugin.Settings.Frame.Value) BuildFrame(w, h);
        if (Plugin.Settings.Lamp.Value) BuildLamp(shader, w, h);
        if (Plugin.Settings.KeepDistance.Value > 0f) BuildBlocker(w, floorY, Plugin.Settings.KeepDistance.Value);
    }

    /// <summary>
    /// An unlit material of the game's GUI shader, depth tested like ordinary
    /// geometry.
    /// </summary>
    private static Material UnlitMaterial(Shader shader, string name, Color color)
    {
        // Queue 2450 is Unity's alpha-test queue, after opaque geometry and before transparent.
        Material material = new Material(shader)
        {
            name = name,
            color = color,
            renderQueue = 2450,
        };
        material.SetFloat("unity_GUIZTestMode", (float)CompareFunction.LessEqual);
        // The UI shader adds this to each texture sample; zero passes the reflection's colours
        // through unchanged.
        material.SetVector("_TextureSampleAdd", Vector4.zero);
        return material;
    }

    private static Mesh BuildQuad(float w, float h)
    {
        float hw = w / 2f;
        float hh = h / 2f;

        // The quad faces -Z. U is mirrored: the reflection camera looks out of the
        // mirror, so its right is the viewer's left.
        Mesh mesh = new Mesh
        {
            name = "Truck Mirror",
            vertices = new[]
            {
                new Vector3(-hw, -hh),
                new Vector3(hw, -hh),
                new Vector3(hw, hh),
                new Vector3(-hw, hh),
            },
            uv = new[]
            {
                new Vector2(1f, 0f),
                new Vector2(0f, 0f),
                new Vector2(0f, 1f),
                new Vector2(1f, 1f),
            },
            colors = new[] { Color.white, Color.white, Color.white, Color.white },
            normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back },
            triangles = new[] { 0, 3, 2, 0, 2, 1 },
        };
        // OnWillRenderObject fires only when these bounds are in view.
        mesh.RecalculateBounds();
        return mesh;
    }

    private void BuildFrame(float w, float h)
    {
        Material metal = DarkMetal();
        // The top and bottom bars are wider by two frame widths so they cover the corners; with w
        // = 2.25, each bar is 2.37 m wide.
        AddBox("Frame", new Vector3(0f, (h + FrameWidth) / 2f), new Vector3(w + FrameWidth * 2f, FrameWidth, FrameDepth), metal);
        AddBox("Frame", new Vector3(0f, -(h + FrameWidth) / 2f), new Vector3(w + FrameWidth * 2f, FrameWidth, FrameDepth), metal);
        AddBox("Frame", new Vector3(-(w + FrameWidth) / 2f, 0f), new Vector3(FrameWidth, h, FrameDepth), metal);
        AddBox("Frame", new Vector3((w + FrameWidth) / 2f, 0f), new Vector3(FrameWidth, h, FrameDepth), metal);
    }

    private void BuildLamp(Shader unlit, float w, float h)
    {
        float housingWidth = w * 0.6f;
        // The housing sits 0.04 m above the frame's top bar.
        float housingY = h / 2f + FrameWidth + 0.04f;
        // The housing's back sits at WallZ, just short of the wall behind the glass.
        float z = WallZ - LampDepth / 2f;

        AddBox("Lamp", new Vector3(0f, housingY + FrameWidth / 2f, z), new Vector3(housingWidth, FrameWidth, LampDepth), DarkMetal());
        glowMaterial = UnlitMaterial(unlit, "Truck Mirror Lamp", new Color(1f, 0.94f, 0.82f));
        glowMaterial.mainTexture = Texture2D.whiteTexture;
        AddBox("Lamp Glow", new Vector3(0f, housingY - 0.008f, z), new Vector3(housingWidth - 0.04f, 0.016f, 0.1f), glowMaterial);

        GameObject lightObject = new GameObject("Truck Mirror Lamp Light");
        lightObject.transform.SetParent(transform, false);
        // At the front of the housing, pointing down and out into the room.
        lightObject.transform.localPosition = new Vector3(0f, housingY - 0.05f, z - LampDepth / 2f);
        lightObject.transform.localRotation = Quaternion.LookRotation(new Vector3(0f, -1f, -1f), Vector3.up);

        Light lamp = lightObject.AddComponent<Light>();
        lamp.type = LightType.Spot;
        lamp.spotAngle = 120f;
        lamp.range = 4.5f;
        lamp.intensity = Plugin.Settings.LampIntensity.Value;
        lamp.color = new Color(1f, 0.92f, 0.8f);
        lamp.shadows = LightShadows.None;
    }

    private void BuildBlocker(float w, float floorY, float depth)
    {
        GameObject blocker = new GameObject("Truck Mirror Blocker");
        // only keeps you out
        blocker.layer = LayerMask.NameToLayer("PlayerOnlyCollision");
        blocker.transform.SetParent(transform, false);

        BoxCollider box = blocker.AddComponent<BoxCollider>();
        // The box starts at the floor, reaches 2 m up, extends depth metres in front of the glass,
        // and overhangs the mirror by 0.3 m on each side.
        box.center = new Vector3(0f, floorY + BlockerHeight / 2f, -depth / 2f);
        box.size = new Vector3(w + 0.6f, BlockerHeight, depth);
    }

    private Material DarkMetal()
    {
        // Created once and shared by the frame and lamp housing.
        if (frameMaterial) return frameMaterial;

        Shader standard = Shader.Find("Standard");
        if (!standard) standard = Shader.Find("Legacy Shaders/Diffuse");
        frameMaterial = new Material(standard)
        {
            name = "Truck Mirror Frame",
            color = new Color(0.1f, 0.1f, 0.11f),
        };
        frameMaterial.SetFloat("_Glossiness", 0.4f);
        frameMaterial.SetFloat("_Metallic", 0.6f);
        return frameMaterial;
    }

    private void AddBox(string name, Vector3 position, Vector3 size, Material boxMaterial)
    {
        GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The frame and lamp are visual only; DestroyImmediate removes the collider now instead of
        // at the end of the frame.
        Object.DestroyImmediate(box.GetComponent<Collider>());
        box.name = "Truck Mirror " + name;
        box.transform.SetParent(transform, false);
        box.transform.localPosition = position;
        box.transform.localScale = size;
        box.GetComponent<MeshRenderer>().sharedMaterial = boxMaterial;
    }

    private void OnWillRenderObject()
    {
        if (rendering) return;

        Camera eye = Camera.current;
        // Only the main camera triggers a reflection; the reflection camera and any others are
        // ignored.
        if (!eye || eye != Camera.main) return;

        if (lastRenderFrame >= 0 && Time.frameCount - lastRenderFrame < Plugin.Settings.UpdateEveryNFrames.Value) return;

        RenderReflection(eye);
    }

    private void RenderReflection(Camera eye)
    {
        MirrorConfig cfg = Plugin.Settings;
        Transform mirror = transform;
        // Points out of the glass into the room.
        Vector3 normal = -mirror.forward;
        Vector3 up = mirror.up;
        Vector3 mirrorPosition = mirror.position;

        Vector3 eyePosition = eye.transform.position;
        // Signed: negative when the eye is behind the mirror's plane.
        float eyeDistance = Vector3.Dot(eyePosition - mirrorPosition, normal);
        if (eyeDistance < MinEyeDistance) return;
        if (eyeDistance > cfg.MaxDistance.Value) return;

        EnsureTexture(TextureSize(eye));

        Camera cam = reflectionCamera;
        // CopyFrom also copies the eye's transform, which is overwritten below.
        cam.CopyFrom(eye);
        cam.enabled = false;
        cam.targetTexture = texture;
        cam.cullingMask = eye.cullingMask & ~HiddenLayers;
        cam.useOcclusionCulling = false;
        cam.depthTextureMode = DepthTextureMode.None;
        cam.allowMSAA = false;
        // Makes the view matrix follow the transform set next again.
        cam.ResetWorldToCameraMatrix();
        // The camera is placed behind the glass, as far behind it as the eye is in front, and
        // looks back out along the normal. With an eye 1.5 m away, it sits 1.5 m behind the glass
        // plane.
        cam.transform.SetPositionAndRotation(
            eyePosition - 2f * eyeDistance * normal,
            Quaternion.LookRotation(normal, up));

        // The frustum is cut to the mirror's rectangle as seen from the reflected
        // eye, so it follows the eye instead of staying centred on the mirror.
        Vector3 mirrorEye = mirrorPosition - cam.transform.position;
        // The camera's up equals the mirror's up, so these are the mirror centre's offsets in the
        // camera's own axes.
        float left = Vector3.Dot(mirrorEye, cam.transform.right);
        float bottom = Vector3.Dot(mirrorEye, up);
        // The camera faces straight along the normal, so a near plane at this distance lies on the
        // glass and clips the wall behind it.
        float near = eyeDistance;
        float far = Mathf.Max(eye.farClipPlane, near + 0.1f);

        cam.nearClipPlane = near;
        cam.farClipPlane = far;
        // An off-axis frustum framing exactly the mirror's rectangle at the near plane. With the
        // eye centred in front, left and bottom are 0 and the frustum spans ±w/2 by ±h/2.
        cam.projectionMatrix = Matrix4x4.Frustum(
            left - width / 2f, left + width / 2f,
            bottom - height / 2f, bottom + height / 2f,
            near, far);

        ShadowQuality shadows = QualitySettings.shadows;
        if (!cfg.ReflectionShadows.Value) QualitySettings.shadows = ShadowQuality.Disable;

        rendering = true;
        // Hides the glass from its own reflection.
        surface.forceRenderingOff = true;
        LocalAvatarReveal.Show();
        try
        {
            cam.Render();
            // Set only after a successful render, so an early return because the eye is too near
            // or too far retries on the next frame.
            lastRenderFrame = Time.frameCount;
        }
        finally
        {
            LocalAvatarReveal.Hide();
            surface.forceRenderingOff = false;
            rendering = false;
            QualitySettings.shadows = shadows;
        }
    }

    /// <summary>
    /// Texture size from how much of the screen the mirror covers, times the
    /// configured scale, clamped to twice the screen's larger side and to a fixed
    /// ceiling. When a corner of the mirror is behind the camera, the ceiling in
    /// the mirror's own shape is used instead.
    /// </summary>
    private Vector2Int TextureSize(Camera eye)
    {
        float scale = Plugin.Settings.ResolutionScale.Value;
        // For a 1920×1080 screen at scale 1, this gives min(3840, 4096) = 3840.
        float maxTexture = Mathf.Min(Mathf.Max(eye.pixelWidth, eye.pixelHeight) * 2f * scale, MaxTextureSize);

        Transform mirror = transform;
        Vector3 right = mirror.right * (width / 2f);
        Vector3 up = mirror.up * (height / 2f);
        Vector3 center = mirror.position;
        screenCorners[0] = eye.WorldToScreenPoint(center - right - up);
        screenCorners[1] = eye.WorldToScreenPoint(center + right - up);
        screenCorners[2] = eye.WorldToScreenPoint(center + right + up);
        screenCorners[3] = eye.WorldToScreenPoint(center - right + up);

        // A zero or negative z means the corner is behind the eye, and its screen position is
        // meaningless.
        bool behind = screenCorners[0].z <= 0 || screenCorners[1].z <= 0 ||
                      screenCorners[2].z <= 0 || screenCorners[3].z <= 0;

        float textureWidth, textureHeight;
        if (behind)
        {
            // With 2.25 × 2.2, the width gets the full cap and the height gets about 0.98 of it.
            textureWidth = maxTexture * Mathf.Min(1f, width / height);
            textureHeight = maxTexture * Mathf.Min(1f, height / width);
        }
        else
        {
            // Uses the longer of each pair of opposite edges, since perspective makes them differ.
            textureWidth = Mathf.Max(
                    Flat(screenCorners[1] - screenCorners[0]),
                    Flat(screenCorners[2] - screenCorners[3])) * scale;
            textureHeight = Mathf.Max(
                    Flat(screenCorners[3] - screenCorners[0]),
                    Flat(screenCorners[2] - screenCorners[1])) * scale;
        }

        return new Vector2Int(
            Snap(textureWidth, maxTexture),
            Snap(textureHeight, maxTexture));
    }

    private static float Flat(Vector3 v) => new Vector2(v.x, v.y).magnitude;

    /// <summary>
    /// Rounds up to a multiple of <see cref="SizeStep"/> and never below it, so
    /// small camera moves don't make <see cref="EnsureTexture"/> re-allocate.
    /// </summary>
    private static int Snap(float pixels, float max)
    {
        float clamped = Mathf.Min(pixels, max);
        // 100 px becomes ceil(3.125) × 32 = 128; 0 becomes 32.
        return Mathf.Max(SizeStep, Mathf.CeilToInt(clamped / SizeStep) * SizeStep);
    }

    private void EnsureTexture(Vector2Int size)
    {
        if (texture && texture.width == size.x && texture.height == size.y) return;

        if (texture) RenderTexture.ReleaseTemporary(texture);

        RenderTextureFormat format = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB111110Float)
            ? RenderTextureFormat.RGB111110Float
            : RenderTextureFormat.ARGB32;
        // Includes a 24-bit depth buffer so the reflection's geometry depth-sorts.
        texture = RenderTexture.GetTemporary(size.x, size.y, 24, format);
        // Point filtering keeps the reflection's pixels hard-edged.
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;

        material.mainTexture = texture;
    }

    private void OnDestroy()
    {
        // Destroy is deferred, so a new mirror may already have replaced Instance by the time this
        // runs.
        if (Instance == this) Instance = null;
        if (texture) RenderTexture.ReleaseTemporary(texture);
        // Meshes and materials made with new are not freed along with the GameObject.
        Destroy(material);
        if (frameMaterial) Destroy(frameMaterial);
        if (glowMaterial) Destroy(glowMaterial);
        Destroy(mesh);
    }
}
