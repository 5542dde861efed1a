/*
 * Checks the reflection camera frame by frame. The tests cover its mirrored position and off-axis
 * projection cut to the glass, what it draws, and which texture it renders into. They also check
 * that the texture size follows the glass on screen, that renders are throttled and skipped when
 * out of range, and that shadows can be switched off for the reflection alone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Tests;

public sealed class ReflectionTests : Game
{
    private static readonly string[] OwnParts = { "Player Head", "Player Body", "Player Arms" };

    [Fact]
    public void EachFrameRendersFromTheEyeMirroredThroughTheGlass()
    {
        Example.Level level = Start();
        Frames(3);

        Camera reflection = level.Reflection;
        Assert.Equal(3, reflection.RenderCount);
        // The eye starts 1.58 m in front of the glass, at x = -22.5, so its image lies at -24.08 -
        // 1.58 = -25.66. The near plane is then at the glass.
        Near(new Vector3(-25.66f, 2.2f, 0.3f), level.Truck.InverseTransformPoint(reflection.transform.position));
        Assert.Equal(1.58f, reflection.nearClipPlane, 3);
        // Cut to the glass, which lies 0.15 m right of and below the eye: 2.25 m wide, 2.2 m high.
        Matrix4x4 projection = reflection.projectionMatrix;
        Assert.Equal(2f * 1.58f / 2.25f, projection.m00, 3);
        // m02 is (right + left) / width. The glass centre is 0.15 m to the side of the eye, so
        // right + left = 0.3. m12 has the same form with the height, and its sign is negative
        // because the centre lies below the eye.
        Assert.Equal(0.3f / 2.25f, projection.m02, 3);
        Assert.Equal(-0.3f / 2.2f, projection.m12, 3);
        Assert.Same(reflection.targetTexture, level.Mirror.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
        // The mirror itself must not appear in its own reflection.
        Assert.DoesNotContain("Truck Mirror", reflection.LastDrawn);
    }

    [Fact]
    public void ReflectionShowsThePlayerWhoStaysShadowsOnlyForTheGame()
    {
        Example.Level level = Start();
        Frames(1);

        Assert.All(OwnParts, part => Assert.Contains(part, level.Reflection.LastDrawn));
        // The player's parts appear in the reflection only, while their renderers stay
        // shadows-only for the game's view.
        Assert.All(OwnParts, part => Assert.DoesNotContain(part, level.MainCamera.LastDrawn));
        List<Renderer> renderers = new List<Renderer>();
        level.Visuals.GetComponentsInChildren(false, renderers);
        Assert.All(renderers, renderer => Assert.Equal(ShadowCastingMode.ShadowsOnly, renderer.shadowCastingMode));
    }

    [Theory]
    [InlineData(-22.5f, 0f, 1f, 15f, 1344, 1312)]
    [InlineData(4.92f, 0f, 0.25f, 30f, 32, 32)]
    [InlineData(-23.88f, 0f, 2f, 15f, 4096, 4096)]
    // Looking along the wall, two corners are behind the eye: the ceiling in the glass's shape.
    [InlineData(-22.5f, 90f, 1f, 15f, 3840, 3776)]
    public void TextureFollowsTheGlassOnScreenInStepsOf32(float eyeX, float lookSide, float scale, float maxDistance, int width, int height)
    {
        Example.Level level = Start("[Performance]", $"ResolutionScale = {scale}", $"MaxDistance = {maxDistance}");
        level.PutEye(new Vector3(eyeX, 2.2f, 0.3f));
        level.Look(0f, lookSide);
        Frames(1);

        RenderTexture texture = level.Reflection.targetTexture;
        Assert.Equal((width, height), (texture.width, texture.height));
    }

    [Fact]
    public void UpdateEveryNFramesThrottlesTheRenders()
    {
        Example.Level level = Start("[Performance]", "UpdateEveryNFrames = 3");
        Frames(9);

        // With a render every third frame, nine frames give three renders.
        Assert.Equal(3, level.Reflection.RenderCount);
    }

    [Theory]
    [InlineData(-8f)]
    [InlineData(-24.5f)]
    public void EyeBeyondMaxDistanceOrBehindTheGlassRendersNothing(float eyeX)
    {
        Example.Level level = Start();
        // At x = -8 the eye is 16.08 m from the glass, beyond MaxDistance, and at -24.5 it is
        // behind the glass.
        level.PutEye(new Vector3(eyeX, 2.2f, 0.3f));
        Frames(3);

        Assert.Equal(0, level.Reflection.RenderCount);
    }

    [Fact]
    public void ReflectionShadowsOffTurnsShadowsOffForThatRenderOnly()
    {
        Example.Level level = Start("[Performance]", "ReflectionShadows = false");
        Frames(1);

        Assert.False(level.Reflection.LastRenderHadShadows);
        Assert.True(level.MainCamera.LastRenderHadShadows);
        // The global shadow setting is back at All afterwards, so the switch covers only the
        // reflection's render.
        Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
    }
}
