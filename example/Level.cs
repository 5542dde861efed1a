using TruckMirror;
using UnityEngine;
using UnityEngine.Rendering;

namespace Example;

/// <summary>
/// Plays the host's part: loads the plug-in as BepInEx would, and a level as the game would, with a
/// truck away from the origin and turned, its healer, the local player and the main camera at the
/// player's eye.
/// </summary>
public sealed class Level
{
    /// <summary>
    /// The player's eye above the feet, meters.
    /// </summary>
    private const float EyeHeight = 1.5f;

    private readonly PlayerAvatar player;
    private Vector3 eye = new Vector3(-22.5f, 2.2f, 0.3f);
    private float lookUp;
    private float lookSide;

    private Level(Transform truck, TruckHealer healer, PlayerAvatar player, Camera mainCamera)
    {
        Truck = truck;
        Healer = healer;
        this.player = player;
        MainCamera = mainCamera;
        PlaceEye();
    }

    public Transform Truck { get; }
    public TruckHealer Healer { get; }
    public Camera MainCamera { get; }
    public PlayerAvatarVisuals Visuals => player.playerAvatarVisuals;
    /// <summary>
    /// The plug-in's mirror in the truck, found by name as the game's hierarchy shows it; null while
    /// there is none.
    /// </summary>
    public Transform Mirror => Truck.Find("Truck Mirror");
    public Camera Reflection => Mirror.Find("Truck Mirror Camera").GetComponent<Camera>();

    /// <summary>
    /// As BepInEx does: the plug-in's component on an object of its own, whose Awake the engine sends.
    /// </summary>
    public static Plugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    /// <summary>
    /// Every object is made before the first frame, in which the engine starts the healer.
    /// </summary>
    public static Level Load()
    {
        Transform truck = Child("Truck", null);
        truck.SetPositionAndRotation(new Vector3(40f, 0f, -15f), Quaternion.Euler(0f, 30f, 0f));
        Transform body = Child("Truck Body", Child("Mesh", truck));
        body.gameObject.AddComponent<MeshRenderer>();
        Transform wall = Child("Front Wall", Child("Colliders", body));
        wall.localPosition = new Vector3(-24.23f, 2f, 0f);
        // 0.2 m thick, so its inner face is at x = -24.13.
        wall.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.2f, 3f, 3f);
        TruckHealer healer = Child("Truck Healer", Child("Cabin", truck)).gameObject.AddComponent<TruckHealer>();

        PlayerAvatar player = Child("Player", null).gameObject.AddComponent<PlayerAvatar>();
        PlayerAvatarVisuals visuals = Child("Player Visuals", player.transform).gameObject.AddComponent<PlayerAvatarVisuals>();
        PlayerAvatar.instance = player;
        player.playerAvatarVisuals = visuals;
        visuals.playerAvatar = player;
        visuals.bodyTopSideTransform = Child("Body Top Side", visuals.transform);
        visuals.bodyTopUpTransform = Child("Body Top Up", visuals.bodyTopSideTransform);
        visuals.headSideTransform = Child("Head Side", visuals.bodyTopUpTransform);
        visuals.headUpTransform = Child("Head Up", visuals.headSideTransform);
        visuals.lookSideSpring.setup = true;
        OwnPart("Player Body", visuals.bodyTopUpTransform);
        OwnPart("Player Arms", visuals.bodyTopUpTransform);
        OwnPart("Player Head", visuals.headUpTransform);

        Transform cameraHost = Child("Main Camera", null);
        cameraHost.gameObject.tag = "MainCamera";
        Camera mainCamera = cameraHost.gameObject.AddComponent<Camera>();

        LevelGenerator.Instance = Child("Level Generator", null).gameObject.AddComponent<LevelGenerator>();
        LevelGenerator.Instance.Generated = true;
        return new Level(truck, healer, player, mainCamera);
    }

    /// <summary>
    /// Puts the player's eye, the main camera, at a truck-local point, facing the front wall.
    /// </summary>
    public void PutEye(Vector3 truckLocal)
    {
        eye = truckLocal;
        PlaceEye();
    }

    /// <summary>
    /// The player looks up and to the right by these degrees: the camera turns, and the look springs
    /// hold the angles, as after the player's input.
    /// </summary>
    public void Look(float up, float side)
    {
        lookUp = up;
        lookSide = side;
        Visuals.lookUpSpring.lastPosition = up;
        Visuals.lookSideSpring.lastRotation = Quaternion.Euler(0f, side, 0f);
        PlaceEye();
    }

    private void PlaceEye()
    {
        Quaternion facingWall = Truck.rotation * Quaternion.LookRotation(Vector3.left, Vector3.up);
        player.transform.SetPositionAndRotation(Truck.TransformPoint(eye - Vector3.up * EyeHeight), facingWall);
        // Unity turns up for a negative angle about X.
        MainCamera.transform.SetPositionAndRotation(Truck.TransformPoint(eye), facingWall * Quaternion.Euler(-lookUp, lookSide, 0f));
    }

    private static Transform Child(string name, Transform parent)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent, false);
        return child;
    }

    /// <summary>
    /// The local player's own parts only cast shadows, so that the player's camera never sees them.
    /// </summary>
    private static void OwnPart(string name, Transform parent)
    {
        GameObject part = Child(name, parent).gameObject;
        part.layer = LayerMask.NameToLayer("PlayerVisualsLocal");
        part.AddComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.ShadowsOnly;
    }
}
