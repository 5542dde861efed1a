// Stand-ins for the game's own classes: only the members that the plug-in reads or patches, with no
// game behaviour behind them. The host sets their fields as the game would.
using UnityEngine;

public class TruckHealer : MonoBehaviour
{
    /// <summary>
    /// The plug-in builds the mirror after it; the game's healing is not part of this stand-in.
    /// </summary>
    private void Start()
    {
    }
}

public class PlayerAvatar : MonoBehaviour
{
    /// <summary>
    /// The local player.
    /// </summary>
    public static PlayerAvatar instance;

    public bool isDisabled;
    public PlayerAvatarVisuals playerAvatarVisuals;
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    public bool isMenuAvatar;
    public bool expressionAvatar;
    public float showSelfOverrideTimer;
    public PlayerAvatar playerAvatar;
    public SpringFloat lookUpSpring = new SpringFloat();
    public SpringQuaternion lookSideSpring = new SpringQuaternion();
    public Transform headUpTransform;
    public Transform bodyTopUpTransform;
    public Transform headSideTransform;
    public Transform bodyTopSideTransform;

    /// <summary>
    /// The plug-in turns the head after it; the game's own animation is not part of this stand-in.
    /// </summary>
    private void Update()
    {
    }
}

/// <summary>
/// The player's vertical look, in degrees up.
/// </summary>
public class SpringFloat
{
    public float lastPosition;
}

/// <summary>
/// The player's sideways look.
/// </summary>
public class SpringQuaternion
{
    public bool setup;
    public Quaternion lastRotation = Quaternion.identity;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;

    public bool Generated;
}
