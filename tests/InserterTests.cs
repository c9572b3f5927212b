/*
 * Aim puts the build action into inserter stage 1 with a start object, the object under the cursor
 * and a mouse ray straight down, runs one update and returns the single preview, whose ends, slots
 * and condition the tests then check. Building places an entity with one insert slot, so the slot
 * positions and facings set up each case. The Stage0 test walks the step before that, the pick of
 * the start object.
 */
using UnityEngine;
using Xunit;
using static BuildAnywhere.Tests.World;

namespace BuildAnywhere.Tests;

public class InserterTests
{
    readonly PlayerAction_Build build = World.New();

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.05f, $"{actual} is not {expected}");

    // A building at z whose one insert slot, a unit along z from its centre, faces yaw degrees.
    int Building(int id, float z, float slotZ, float slotYaw) => build.Add(id, 2300 + id, At(0f, z), 0f,
        new PrefabDesc { insertPoses = [new Pose(new Vector3(0f, 0f, slotZ), Quaternion.Euler(0f, slotYaw, 0f))] });

    // Stage 1: the inserter from the start object to the object under the cursor, the mouse looking down on it.
    BuildPreview Aim(int startObjId, int castObjId, Vector3 cursor)
    {
        build.handPrefabDesc = new PrefabDesc();
        build.controller.cmd = new CommandState { mode = 3, stage = 1 };
        build.startObjId = startObjId;
        build.startTarget = build.GetObjectPose(startObjId).position;
        build.castObjId = castObjId;
        build.cursorTarget = cursor;
        // The ray starts 20 units above the cursor and points straight down, so it meets the
        // cursor point.
        build.currMouseRay = new Ray(cursor + new Vector3(0f, 20f, 0f), new Vector3(0f, -1f, 0f));
        build.DetermineBuildPreviews();
        // Assert.Single fails unless the update made exactly one preview.
        return Assert.Single(build.buildPreviews);
    }

    [Fact]
    public void BetweenSlotsFacingEachOtherTheInserterRunsFromSlotToSlot()
    {
        VFInput.readyToBuild = true;
        // The filter chosen in the inserter tip should reach the preview as its filterId.
        UIRoot.instance.uiGame.inserterBuildTip.selectedFilter = 9;
        // Building 1's slot sits at z 1 facing +z and building 2's at z 2 facing back, so the
        // slots face each other one unit apart and the inserter spans z 1 to z 2.
        var preview = Aim(Building(1, 0f, 1f, 0f), Building(2, 3f, -1f, 180f), At(0f, 3f));
        Assert.Equal(EBuildCondition.Ok, preview.condition);
        Near(At(0f, 1f), preview.lpos);
        Near(At(0f, 2f), preview.lpos2);
        Assert.Equal((1, 0, 1), (preview.inputObjId, preview.inputFromSlot, preview.inputToSlot));
        Assert.Equal((2, 0, 0), (preview.outputObjId, preview.outputFromSlot, preview.outputToSlot));

        var tip = UIRoot.instance.uiGame.inserterBuildTip;
        Assert.True(tip.active && tip.input && tip.output);
        Near(new Vector3(0f, 0f, 1f), tip.direction);
        Assert.Equal((1, 9), (tip.outputEntityId, preview.filterId));
    }

    [Fact]
    public void FromABuildingToABeltTheInserterEndsOnTheBeltPath()
    {
        // A 21-point belt path along z 3 from x -10.5 to 9.5; the belt under the cursor is at
        // segment 12, which is x 1.5.
        build.factory.cargoTraffic.pathPool[1] = new CargoPath
        {
            belts = [1],
            pointPos = Enumerable.Range(0, 21).Select(i => At(i - 10.5f, 3f)).ToArray(),
            pointRot = Enumerable.Range(0, 21).Select(i => Maths.SphericalRotation(At(i - 10.5f, 3f), 90f)).ToArray(),
        };
        build.factory.cargoTraffic.beltPool[1] = new BeltComponent { entityId = 2, segPathId = 1, segIndex = 12, segLength = 1 };
        build.Add(2, 2001, At(1.5f, 3f), 90f);
        build.factory.entityPool[2].beltId = 1;

        var preview = Aim(Building(1, 0f, 1f, 0f), 2, At(1.5f, 3f));
        Assert.Equal(EBuildCondition.Ok, preview.condition);
        Near(At(0f, 1f), preview.lpos);
        // The end lands where the path passes straight ahead of the slot, at x 0 between points 10
        // and 11, pulled 0.15 toward the planet's centre.
        Near(At(0f, 3f) * (1f - 0.15f / 200f), preview.lpos2);
        Assert.Equal((2, -1, -2), (preview.outputObjId, preview.outputToSlot, preview.outputOffset));
        Assert.Equal((1, 0), (preview.inputObjId, preview.inputFromSlot));
    }

    [Fact]
    public void BetweenSlotsBentTooFarTheBestIsShownWithBadDirection()
    {
        // Building 2's slot is now turned 90 degrees, across the line between the two slots rather
        // than facing back along it.
        var preview = Aim(Building(1, 0f, 1f, 0f), Building(2, 3f, -1f, 90f), At(0f, 3f));
        Assert.Equal(EBuildCondition.BadDirection, preview.condition);
        Near(At(0f, 1f), preview.lpos);
        Assert.Equal((1, 2), (preview.inputObjId, preview.outputObjId));
    }

    [Fact]
    public void OnTheStartObjectItselfThereIsNoInserter()
    {
        // The cursor is over the start object itself, so there is nothing for an inserter to join.
        var preview = Aim(Building(1, 0f, 1f, 0f), 1, At(0f, 0f));
        Assert.Equal(EBuildCondition.NotInserter, preview.condition);
        Assert.Equal(1, preview.inputObjId);
    }

    [Fact]
    public void Stage0PicksTheStartObjectAndSaysWhatIsWrong()
    {
        build.controller.cmd.mode = 3;
        build.handPrefabDesc = new PrefabDesc();
        build.castObjId = build.Add(3, 2303, At(0f, 5f), 0f, new PrefabDesc());
        build.DetermineBuildPreviews();
        Assert.Equal(("物体出入货物", true), (build.cursorText, build.cursorWarning));

        // Cleared first so that the next assertion shows the warning raised again.
        build.cursorWarning = false;
        build.cursorValid = false;
        build.castObjId = -3;
        build.DetermineBuildPreviews();
        Assert.Equal(("已建成物体", true), (build.cursorText, build.cursorWarning));

        build.cursorValid = true;
        // A building with an insert slot: with confirm pressed, the pick moves the command to
        // stage 1 and records the building as the start object.
        build.castObjId = Building(1, 0f, 1f, 0f);
        VFInput._buildConfirm = World.Pressed;
        build.DetermineBuildPreviews();
        Assert.Equal("选择起始物体", build.cursorText);
        Assert.Equal((1, 1), (build.controller.cmd.stage, build.startObjId));
    }
}
