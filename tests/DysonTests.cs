using UnityEngine;
using Xunit;

namespace BuildAnywhere.Tests;

public class DysonTests
{
    readonly UIDysonBrush_Node brush = new();

    public DysonTests()
    {
        World.New();
        GameMain.history.dysonNodeLatitude = 30f;
        brush.dysonPanel.screenCamera.transform.position = new Vector3(0f, 0f, -5f);
    }

    // A click of the button at the point of the unit sphere that the mouse is over.
    void Click(Vector3 sphere, int button = 0)
    {
        Input.mousePosition = sphere;
        Input.mouseButtonDown[button] = true;
        brush._OnUpdate();
    }

    [Fact]
    public void AClickOnFreeSpherePlacesANode()
    {
        Click(new Vector3(0f, 0f, -1f));
        Assert.Equal([new Vector3(0f, 0f, -4000f)], brush.layer.nodes);
        Assert.Null(brush.dysonPanel.brushCursorError);
        Assert.Same(brush.previewOkMat, brush.previewRenderer.sharedMaterial);
        Assert.True(brush.preview.activeSelf);
        Assert.Equal(1, GameMain.gameScenario.plannedDysonNodes);
    }

    [Fact]
    public void NorthOfTheLatitudeLimitNoNodeIsPlacedEvenWithAlt()
    {
        foreach (bool alt in new[] { false, true })
        {
            VFInput.alt = alt;
            Click(new Vector3(0f, 0.8f, -0.6f));
            Assert.Empty(brush.layer.nodes);
            Assert.Equal("超出应力系统", brush.dysonPanel.brushCursorError);
            Assert.Same(brush.previewErrMat, brush.previewRenderer.sharedMaterial);
        }
    }

    [Fact]
    public void NextToANodeAClickIsRefusedWithoutAltAndPlacedWithIt()
    {
        brush.layer.nodes.Add(new Vector3(0f, 0f, -4000f));
        var beside = new Vector3(0f, 0.05f, -0.99875f);
        Click(beside);
        Assert.Single(brush.layer.nodes);
        Assert.Equal("布局太拥挤", brush.dysonPanel.brushCursorError);

        VFInput.alt = true;
        Click(beside);
        Assert.Equal(2, brush.layer.nodes.Count);
    }

    [Fact]
    public void OnAShellAClickIsRefusedWithoutAltAndPlacedWithIt()
    {
        brush.layer.shells.Add(new Vector3(0f, 0f, -1f));
        Click(new Vector3(0f, 0f, -1f));
        Assert.Empty(brush.layer.nodes);
        Assert.Equal("不能位于壳上", brush.dysonPanel.brushCursorError);

        VFInput.alt = true;
        Assert.Equal(UIDysonBrush_Node.BuildCondition.Ok, brush.CheckCondition(new Vector3(0f, 0f, -1f)));
        Click(new Vector3(0f, 0f, -1f));
        Assert.Single(brush.layer.nodes);
    }

    [Fact]
    public void OffTheSphereNothingIsPlaced()
    {
        Click(new Vector3(0f, 2f, -1f));
        Assert.Empty(brush.layer.nodes);
        Assert.Equal("超出绘制范围", brush.dysonPanel.brushCursorError);
        Assert.Same(brush.previewWhiteMat, brush.previewRenderer.sharedMaterial);
    }

    [Fact]
    public void ABlockedUiZoneHidesThePreview()
    {
        brush.preview.SetActive(true);
        UIBlockZone.blocked = true;
        Click(new Vector3(0f, 0f, -1f));
        Assert.Empty(brush.layer.nodes);
        Assert.False(brush.preview.activeSelf);
    }

    [Fact]
    public void ARightClickReturnsThePanelToSelect()
    {
        Click(new Vector3(0f, 0f, -1f), button: 1);
        Assert.Equal(UIDysonPanel.EBrushMode.Select, brush.dysonPanel.brushMode);
        Assert.Empty(brush.layer.nodes);
    }

    [Fact]
    public void AFrameTooLongIsNotOkWithoutAltAndOkWithIt()
    {
        var frame = new UIDysonBrush_Frame();
        var begin = new Vector3(0f, 0f, -1f);
        var end = new Vector3(1f, 0f, 0f);
        Assert.Equal(UIDysonBrush_Frame.BuildCondition.TooLong, frame.CheckCondition(begin, end, 1, 2));
        VFInput.alt = true;
        Assert.Equal(UIDysonBrush_Frame.BuildCondition.Ok, frame.CheckCondition(begin, end, 1, 2));
    }
}
