/*
 * Exercises DetermineBuildPreviews for placed buildings and dragged belts. Hold puts an item, a
 * prefab and a build mode in hand, and Drag confirms a belt's start in one update and moves the
 * cursor to its end in the next. Each test then reads the resulting previews, pose, yaw or
 * altitude. Zs reduces the previews to their z positions, which along the x 0 line show where belt
 * points were laid.
 */
using UnityEngine;
using Xunit;
using static BuildAnywhere.Tests.World;

namespace BuildAnywhere.Tests;

public class PreviewTests
{
    readonly PlayerAction_Build build = World.New();

    static float[] Zs(PlayerAction_Build build) => build.buildPreviews.Select(preview => preview.lpos.z).ToArray();

    // The building whose one gate, at the north pole, sits a unit north of its centre and faces north.
    int Building() => build.Add(1, 2303, At(0f, 0f), 0f, new PrefabDesc { slotPoses = [new Pose(new Vector3(0f, 0f, 1f), Quaternion.identity)] });

    void Hold(int item, PrefabDesc desc, int mode)
    {
        build.handItem = new ItemProto { ID = item };
        build.handPrefabDesc = desc;
        build.controller.cmd.mode = mode;
    }

    // A belt dragged from one point and object to another.
    void Drag(Vector3 from, int fromObj, Vector3 to, int toObj)
    {
        Hold(2001, new PrefabDesc(), 2);
        build.cursorTarget = from;
        build.castObjId = fromObj;
        VFInput._buildConfirm = World.Pressed;
        build.DetermineBuildPreviews();
        // Stage 1 means the belt's start was taken; confirm is then released so that the second
        // update only extends the belt.
        Assert.Equal(1, build.controller.cmd.stage);
        VFInput._buildConfirm = default;
        build.cursorTarget = to;
        build.castObjId = toObj;
        build.DetermineBuildPreviews();
    }

    [Fact]
    public void ABuildingPreviewTurns90DegreesAPressAnd3AFrameOffTheGrid()
    {
        Hold(2303, new PrefabDesc(), 1);
        build.copyRecipeId = 7;
        build.cursorTarget = At(3f, 4f);
        // Rotate stays pressed, so the two updates turn 90 degrees each, from 0 to 180.
        VFInput._rotate = World.Pressed;
        build.DetermineBuildPreviews();
        build.DetermineBuildPreviews();
        Assert.Equal(180f, build.yaw);
        var preview = Assert.Single(build.buildPreviews);
        Assert.Equal((2303, 7), (preview.item.ID, preview.recipeId));
        Assert.Equal(At(3f, 4f), build.previewPose.position);
        Assert.Equal(Maths.SphericalRotation(At(3f, 4f), 180f), build.previewPose.rotation);

        // Off the grid the same held key turns 3 degrees per update, from 180 to 183.
        VFInput._ignoreGrid = true;
        build.DetermineBuildPreviews();
        Assert.Equal(183f, build.yaw);
    }

    [Fact]
    public void ABuildingStacksOnAMultiLevelBuildingOfTheSameItem()
    {
        Hold(2101, new PrefabDesc { multiLevel = true, lapJoint = new Vector3(0f, 5f, 0f) }, 1);
        // The cast object is the same item as the one in hand, so the preview stacks on it, raised
        // by the prefab's lap joint of 5.
        build.castObjId = build.Add(1, 2101, At(0f, 0f), 0f);
        build.DetermineBuildPreviews();
        Assert.Equal(At(0f, 0f) + new Vector3(0f, 5f, 0f), build.previewPose.position);
        var preview = Assert.Single(build.buildPreviews);
        Assert.Equal((1, 15, 14), (preview.inputObjId, preview.inputFromSlot, preview.inputToSlot));
    }

    [Fact]
    public void OnAGasPlanetABuildingStandsHigherAndWithoutCursorItIsCleared()
    {
        Hold(2303, new PrefabDesc(), 1);
        build.player.planetData.type = EPlanetType.Gas;
        build.cursorTarget = At(0f, 0f);
        build.DetermineBuildPreviews();
        // On a gas planet a cursor at height 200 gives a preview at 205.
        Assert.Equal(new Vector3(0f, 205f, 0f), build.previewPose.position);

        build.cursorValid = false;
        build.DetermineBuildPreviews();
        Assert.Empty(build.buildPreviews);
    }

    [Fact]
    public void ABeltOverOpenGroundGivesChainedPreviewsOnTheSnappedPoints()
    {
        // The start at z 0.3 and the end at x 0.2, z 3.4 snap to the whole points 0 to 3, and each
        // preview links to the next through output.
        Drag(At(0f, 0.3f), 0, At(0.2f, 3.4f), 0);
        Assert.Equal([0f, 1f, 2f, 3f], Zs(build));
        for (int i = 0; i < 3; i++)
            Assert.Same(build.buildPreviews[i + 1], build.buildPreviews[i].output);
        Assert.All(build.buildPreviews, preview => Assert.Equal(EBuildCondition.Ok, preview.condition));
    }

    [Fact]
    public void WithCtrlThePointsLaidStayAndNewOnesAreLaidAtTheCursor()
    {
        Drag(At(0f, 0f), 0, At(0f, 3f), 0);
        VFInput.control = true;
        build.cursorTarget = At(0f, 5f);
        build.DetermineBuildPreviews();
        // The four points already laid stay, and two more previews both sit at the cursor's z 5.
        Assert.Equal([0f, 1f, 2f, 3f, 5f, 5f], Zs(build));
    }

    [Fact]
    public void ABeltJoinsTheGatesOfTheBuildingsAtEitherEnd()
    {
        // Starting on the building, the belt begins at its gate at z 1 rather than at the cursor's
        // z 0, and the first preview takes its input from the building's slot 0.
        Drag(At(0f, 0f), Building(), At(0f, 6f), 0);
        Assert.Equal([1f, 2f, 3f, 4f, 5f, 6f], Zs(build));
        var first = build.buildPreviews[0];
        Assert.Equal((1, 0, 1), (first.inputObjId, first.inputFromSlot, first.inputToSlot));
        Assert.All(build.buildPreviews, preview => Assert.Equal(EBuildCondition.Ok, preview.condition));

        // Stage is set back to 0 so that the next Drag starts a new belt.
        build.controller.cmd.stage = 0;
        // Reversed: ending on the building, the belt stops at the gate, and its last preview
        // outputs into slot 0.
        Drag(At(0f, 6f), 0, At(0f, 0f), 1);
        Assert.Equal([6f, 5f, 4f, 3f, 2f, 1f], Zs(build));
        var last = build.buildPreviews[^1];
        Assert.Equal((1, 0), (last.outputObjId, last.outputToSlot));
        Assert.All(build.buildPreviews, preview => Assert.Equal(EBuildCondition.Ok, preview.condition));
    }

    [Fact]
    public void ABeltDraggedAgainstAGateGetsBadDirection()
    {
        // The gate faces north but the drag goes south, so the belt leaves at z 1, reaches 2 and
        // turns back; the third preview, back at z 1, gets BadDirection.
        Drag(At(0f, 0f), Building(), At(0f, -6f), 0);
        Assert.Equal([1f, 2f, 1f, 0f], Zs(build).Take(4));
        Assert.Equal(EBuildCondition.BadDirection, build.buildPreviews[2].condition);
    }

    [Fact]
    public void ABeltFromAnObjectWithoutGatesNeedsAGate()
    {
        Hold(2001, new PrefabDesc(), 2);
        // The prefab has no slot poses, so the single stage-0 preview on this object gets
        // NeedGate.
        build.castObjId = build.Add(1, 2303, At(0f, 0f), 0f, new PrefabDesc());
        build.DetermineBuildPreviews();
        Assert.Equal(EBuildCondition.NeedGate, Assert.Single(build.buildPreviews).condition);
    }

    [Fact]
    public void TheBeltAltitudeStopsAt0And60()
    {
        Hold(2001, new PrefabDesc(), 2);
        build.altitude = 60;
        VFInput._upArrow = World.Pressed;
        // Held up at 60 or down at 0, the altitude does not move.
        build.DetermineBuildPreviews();
        Assert.Equal(60, build.altitude);
        build.altitude = 0;
        VFInput._upArrow = default;
        VFInput._dnArrow = World.Pressed;
        build.DetermineBuildPreviews();
        Assert.Equal(0, build.altitude);
    }

    [Fact]
    public void AnyOtherModeClearsThePreviewsAndClosesTheTips()
    {
        build.AddBuildPreview(new BuildPreview());
        UIRoot.instance.uiGame.OpenBeltBuildTip();
        UIRoot.instance.uiGame.OpenInserterBuildTip();
        // A prefab is in hand but no build mode is set, so the update leaves neither previews nor
        // open tips.
        build.handPrefabDesc = new PrefabDesc();
        build.DetermineBuildPreviews();
        Assert.Empty(build.buildPreviews);
        Assert.False(UIRoot.instance.uiGame.beltBuildTip.active);
        Assert.False(UIRoot.instance.uiGame.inserterBuildTip.active);
    }
}
