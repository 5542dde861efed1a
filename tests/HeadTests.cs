/*
 * Checks, through the Game base, how a look moves the avatar. With the mirror on, a look of 40 up
 * and 30 sideways must turn the head 20 up and 30 sideways, and the upper body 10 up and 15
 * sideways. A disabled mirror or a menu avatar must leave both at identity.
 */
using UnityEngine;
using Xunit;

namespace Tests;

public sealed class HeadTests : Game
{
    [Fact]
    public void HeadAndUpperBodyFollowTheLookWhileAMirrorExists()
    {
        Example.Level level = Start();
        Frames(1);
        level.Look(40f, 30f);
        Frames(1);

        PlayerAvatarVisuals visuals = level.Visuals;
        // eulerAngles lie in [0, 360), so the expected angles are written as positive values; a
        // downward turn would read as, for example, 340.
        Near(new Vector3(20f, 0f, 0f), visuals.headUpTransform.localRotation.eulerAngles);
        Near(new Vector3(10f, 0f, 0f), visuals.bodyTopUpTransform.localRotation.eulerAngles);
        Near(new Vector3(0f, 30f, 0f), visuals.headSideTransform.localRotation.eulerAngles);
        Near(new Vector3(0f, 15f, 0f), visuals.bodyTopSideTransform.localRotation.eulerAngles);
    }

    [Theory]
    [InlineData("Enabled = false", false)]
    [InlineData("Enabled = true", true)]
    public void HeadStaysWithoutAMirrorAndForAMenuAvatar(string enabled, bool menuAvatar)
    {
        Example.Level level = Start("[Mirror]", enabled);
        level.Visuals.isMenuAvatar = menuAvatar;
        Frames(1);
        level.Look(40f, 30f);
        Frames(1);

        Assert.Equal(Quaternion.identity, level.Visuals.headUpTransform.localRotation);
        Assert.Equal(Quaternion.identity, level.Visuals.bodyTopSideTransform.localRotation);
    }
}
