/*
 * Checks the plugin as the shared World loaded it: which game methods it patched, that
 * PluginLoader finds plugin classes and calls Awake where one is public, and how Alt and Ctrl
 * override the build conditions and grid snapping.
 */
using BepInEx;
using BuildAnywhere.Example;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace BuildAnywhere.Tests;

public class PluginTests
{
    readonly PlayerAction_Build build = World.New();

    [Fact]
    public void LoadingPatchesTheSixGameMethods()
    {
        string[] expected =
        [
            "PlayerAction_Build.PrepareBuild", "PlayerAction_Build.CheckBuildConditions", "PlayerAction_Build.DetermineBuildPreviews",
            "UIDysonBrush_Node.CheckCondition", "UIDysonBrush_Node._OnUpdate", "UIDysonBrush_Frame.CheckCondition",
        ];
        // Only methods with at least one patch owner count, and both lists are sorted so that
        // order does not matter.
        var patched = Harmony.GetAllPatchedMethods()
            .Where(method => Harmony.GetPatchInfo(method).Owners.Count > 0)
            .Select(method => $"{method.DeclaringType.Name}.{method.Name}");
        Assert.Equal(expected.Order(), patched.Order());
    }

    [BepInPlugin("test.public", "PublicAwake", "1")]
    public class PublicAwake { public static bool awoken; public void Awake() => awoken = true; }

    [BepInPlugin("test.none", "NoAwake", "1")]
    public class NoAwake { }

    [Fact]
    public void LoadingCallsAPublicAwakeAndPassesAPluginWithout()
    {
        var found = new List<string>();
        PluginLoader.Load(typeof(PluginTests).Assembly.Location, info => found.Add(info.GUID));
        Assert.Equal(["test.none", "test.public"], found.Order());
        Assert.True(PublicAwake.awoken);
    }

    [Fact]
    public void AltBuildsWhateverTheConditionsSay()
    {
        build.AddBuildPreview(new BuildPreview { condition = EBuildCondition.BadDirection });
        Assert.False(build.CheckBuildConditions());
        VFInput.alt = true;
        Assert.True(build.CheckBuildConditions());
    }

    [Fact]
    public void CtrlPlacesAnyBuildingOffTheGrid()
    {
        var offGrid = new Vector3(1.3f, 200.4f, 2.6f);
        build.handPrefabDesc = new PrefabDesc();
        build.cursorTarget = offGrid;
        build.PrepareBuild();
        // Without Ctrl the cursor snaps, so 1.3, 200.4 and 2.6 become 1, 200 and 3.
        Assert.Equal(new Vector3(1f, 200f, 3f), build.cursorTarget);

        VFInput.control = true;
        build.cursorTarget = offGrid;
        build.PrepareBuild();
        Assert.Equal(offGrid, build.cursorTarget);

        // With no prefab in hand, Ctrl no longer keeps the point and it snaps again.
        build.handPrefabDesc = null;
        build.PrepareBuild();
        Assert.Equal(new Vector3(1f, 200f, 3f), build.cursorTarget);
    }
}
