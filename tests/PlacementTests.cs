/*
 * Checks the mirror that the healer's first frame builds. The tests cover its pose on the truck's
 * front wall, the glass width, the four frame pieces, the lamp, and a blocker on the
 * PlayerOnlyCollision layer. They also check which settings leave parts out, when the wall
 * collider's position is used or rejected, and that a healer outside any truck places nothing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

public sealed class PlacementTests : Game
{
    [Fact]
    public void HealerStartPlacesTheMirrorOnTheFrontWallOfItsTruck()
    {
        Example.Level level = Start();
        Frames(1);

        Transform mirror = level.Mirror;
        // The default wall is at x = -24.13 in the truck's space, and the mirror stands 0.05 m in
        // from it, at -24.08.
        Near(new Vector3(-24.08f, 2.05f, 0.15f), level.Truck.InverseTransformPoint(mirror.position));
        // The glass faces its -Z, into the truck along the truck's +X.
        Near(level.Truck.rotation * Vector3.right, -mirror.forward);
        Assert.Equal(2.25f, GlassWidth(level), 3);
        Assert.Equal(4, Names(mirror).Count(name => name == "Truck Mirror Frame"));
        Assert.Contains("Truck Mirror Lamp Glow", Names(mirror));
        Assert.Equal(2.5f, mirror.Find("Truck Mirror Lamp Light").GetComponent<Light>().intensity);
        BoxCollider barrier = mirror.Find("Truck Mirror Blocker").GetComponent<BoxCollider>();
        Assert.Equal(LayerMask.NameToLayer("PlayerOnlyCollision"), barrier.gameObject.layer);
        Near(new Vector3(2.85f, 2f, 0.35f), barrier.size);
        // mirror.position formats through Vector3.ToString with two decimals, which is the text
        // the log line must contain.
        Assert.Contains($"Mirror placed in Truck at {mirror.position}", Log.ToString());
    }

    [Theory]
    [InlineData("Enabled = false", "Truck Mirror")]
    [InlineData("Frame = false", "Truck Mirror Frame")]
    [InlineData("Lamp = false", "Truck Mirror Lamp Light")]
    [InlineData("KeepDistance = 0", "Truck Mirror Blocker")]
    public void SettingsLeaveOutWhatTheyTurnOff(string setting, string leftOut)
    {
        Example.Level level = Start("[Mirror]", setting);
        Frames(1);

        Assert.DoesNotContain(leftOut, Names(level.Truck));
    }

    [Theory]
    [InlineData(0.2f, false, -23.88f, null)]
    [InlineData(1f, false, -24.08f, "Truck: front wall at x=-23.13, expected -24.13; using the default")]
    [InlineData(0f, true, -24.08f, "Truck: no Mesh/Truck Body/Colliders/Front Wall collider, using the default wall position")]
    public void MirrorStandsOnTheWallColliderUnlessItIsMissingOrFarOff(float shift, bool noCollider, float expectedX, string warning)
    {
        Example.Level level = Start();
        Transform wall = level.Truck.Find("Mesh/Truck Body/Colliders/Front Wall");
        wall.localPosition += new Vector3(shift, 0f, 0f);
        // DestroyImmediate removes the collider before the first frame, rather than at the end of
        // a frame.
        if (noCollider) Object.DestroyImmediate(wall.GetComponent<BoxCollider>());
        Frames(1);

        Assert.Equal(expectedX, level.Truck.InverseTransformPoint(level.Mirror.position).x, 3);
        if (warning != null) Assert.Contains($"[Warning:TruckMirror] {warning}", Log.ToString());
        else Assert.DoesNotContain("Warning", Log.ToString());
    }

    [Fact]
    public void HealerOutsideAnyTruckPlacesNoMirror()
    {
        Example.Level level = Start();
        // Passing true keeps the healer's world position while taking it out of the truck's
        // hierarchy.
        level.Healer.transform.SetParent(null, true);
        Frames(1);

        Assert.False(level.Mirror);
        Assert.Contains("[Warning:TruckMirror] No truck around Truck Healer, no mirror", Log.ToString());
    }
}
