/*
 * Drives the foundation brush through DetermineBuildPreviews on a fresh world per test. The
 * constructor lays a 2x2 brush over four areas, Confirm presses the build key for one update, and
 * each test reads the sand, foundation counts, painted areas and tips that update left. Tests that
 * expect a refusal set back the count they lowered before AssertNothingChanged, so that one check
 * compares against the constructor's figures.
 */
using UnityEngine;
using Xunit;

namespace BuildAnywhere.Tests;

public class FoundationTests
{
    const int Foundation = 1131;
    readonly PlayerAction_Build build = World.New();

    // A 2x2 reform brush at the player's feet over reform areas 3 to 6, whose points stand at the given height.
    public FoundationTests()
    {
        build.controller.cmd.mode = 4;
        build.handItem = new ItemProto { ID = Foundation, BuildMode = 4 };
        build.player.position = new Vector3(0f, 200f, 0f);
        build.reformCenterPoint = new Vector3(0f, 200f, 5f);
        build.reformSize = 2;
        build.reformPointsCount = 4;
        build.reformType = 2;
        build.reformColor = 5;
        for (int i = 0; i < 4; i++)
        {
            build.reformIndices[i] = 3 + i;
            // Each point lies at radius 199.7, 0.3 under the ground of the radius-200 planet, and
            // this brush spends sand; FlatteningHighGroundGivesSandBack moves the points to 200.7
            // and gets sand back instead.
            build.reformPoints[i] = new Vector3(i, 199.7f, 0f).normalized * 199.7f;
        }
        build.player.sandCount = 1000;
        // Painting four areas takes the three foundations in hand first and then one from the ten
        // in the package, leaving 0 and 9.
        build.player.inhandItemCount = 3;
        build.player.package.counts[Foundation] = 10;
    }

    void Confirm()
    {
        VFInput._buildConfirm = World.Pressed;
        build.DetermineBuildPreviews();
    }

    void AssertNothingChanged()
    {
        Assert.Equal(1000, build.player.sandCount);
        Assert.Equal(3, build.player.inhandItemCount);
        Assert.Equal(10, build.player.package.GetItemCount(Foundation));
        // Area 3 still reading type 0 shows that nothing was painted.
        Assert.Equal(0, build.factory.platformSystem.GetReformType(3));
    }

    [Fact]
    public void AConfirmPaintsTheAreasAndSpendsSandAndFoundationsHandFirst()
    {
        Confirm();
        Assert.Equal("沙土消耗 200 个沙土\n改造大小2x2", build.cursorText);
        Assert.Equal(800, build.player.sandCount);
        for (int area = 3; area <= 6; area++)
        {
            Assert.Equal(2, build.factory.platformSystem.GetReformType(area));
            Assert.Equal(5, build.factory.platformSystem.GetReformColor(area));
        }
        Assert.Equal(0, build.factory.platformSystem.GetReformType(7));
        Assert.Equal(0, build.player.inhandItemCount);
        Assert.Equal(9, build.player.package.GetItemCount(Foundation));
        Assert.Equal(4, GameMain.statistics.production.factoryStatPool[0].consumeRegister[Foundation]);
        Assert.Equal([Foundation], GameMain.gameScenario.builtItems);

        // A second update with the confirm input still set spends no more sand.
        build.DetermineBuildPreviews();
        Assert.Equal(800, build.player.sandCount);
    }

    [Fact]
    public void FlatteningHighGroundGivesSandBack()
    {
        for (int i = 0; i < 4; i++)
            build.reformPoints[i] = build.reformPoints[i].normalized * 200.7f;
        Confirm();
        Assert.Equal("沙土获得 200 个沙土\n改造大小2x2", build.cursorText);
        Assert.Equal(1200, build.player.sandCount);
    }

    [Fact]
    public void ShortOfSandNothingChanges()
    {
        build.player.sandCount = 100;
        Confirm();
        Assert.Equal("沙土不足", UIRealtimeTip.text);
        // 100 sand is short of the 200 the brush needs; the count is put back so that
        // AssertNothingChanged compares against 1000.
        build.player.sandCount = 1000;
        AssertNothingChanged();
    }

    [Fact]
    public void ShortOfFoundationsNothingChanges()
    {
        // With the package empty only the three in hand remain, one short of the four areas.
        build.player.package.counts[Foundation] = 0;
        Confirm();
        Assert.Equal("物品不足", UIRealtimeTip.text);
        build.player.package.counts[Foundation] = 10;
        AssertNothingChanged();
    }

    [Fact]
    public void BeyondTheBuildAreaTheBrushWarns()
    {
        // The centre moves about 100 units from the player, outside the build area.
        build.reformCenterPoint = new Vector3(0f, 200f, 100f);
        Confirm();
        Assert.Equal("目标超出范围", build.cursorText);
        Assert.True(build.cursorWarning);
        Assert.Equal(ECursor.Forbidden, UICursor.cursor);
        AssertNothingChanged();
    }

    [Fact]
    public void TheSizeKeysStopAt1And10()
    {
        build.reformSize = 9;
        VFInput._reformPlusKey = World.Pressed;
        // The key stays held across both updates and each update steps the size once, so 9 reaches
        // 10 and stays there, and 2 falls to 1 and stays there.
        build.DetermineBuildPreviews();
        build.DetermineBuildPreviews();
        Assert.Equal(10, build.reformSize);

        build.reformSize = 2;
        VFInput._reformPlusKey = default;
        VFInput._reformMinusKey = World.Pressed;
        build.DetermineBuildPreviews();
        build.DetermineBuildPreviews();
        Assert.Equal(1, build.reformSize);
    }
}
