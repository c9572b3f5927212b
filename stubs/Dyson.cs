// Stand-in of the game Dyson Sphere Program for the plugin's host: the Dyson sphere editor's panel,
// drawing grid, layer and node and frame brushes. Not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class DysonSphereLayer
{
    public int gridMode;
    public float orbitRadius = 4000f;
    public Quaternion currentRotation = Quaternion.identity;
    public readonly List<Vector3> nodes = new List<Vector3>();
    // Each shell stood in for by the direction of its centre.
    public readonly List<Vector3> shells = new List<Vector3>();

    // Adds a node at pos and gives its id.
    public int NewDysonNode(int protoId, Vector3 pos)
    {
        nodes.Add(pos);
        return nodes.Count;
    }
}

public class UIDysonPanel
{
    public enum EBrushMode
    {
        Select,
        Node,
    }

    public EBrushMode brushMode = EBrushMode.Node;
    public UIDysonDrawingGrid[] drawingGrids = { new UIDysonDrawingGrid() };
    public Camera screenCamera = new Camera();
    public string brushCursorError;

    public void ShowBrushCursorError(string error) => brushCursorError = error;
}

public class UIDysonDrawingGrid
{
    public bool highlight;

    // The ray's first hit on the unit sphere.
    public bool RaySnap(Ray ray, out Vector3 pos)
    {
        float b = Vector3.Dot(ray.origin, ray.direction);
        float discriminant = b * b - ray.origin.sqrMagnitude + 1f;
        pos = Vector3.zero;
        if (discriminant < 0f)
            return false;
        float root = (float)System.Math.Sqrt(discriminant);
        float distance = -b - root >= 0f ? -b - root : -b + root;
        if (distance < 0f)
            return false;
        pos = ray.GetPoint(distance);
        return true;
    }
}

public class UIDysonBrush_Node
{
    public enum BuildCondition
    {
        Ok,
        Shell,
        NorthOfDesiredLatitude,
    }

    // Nodes closer than this, in degrees, collide.
    public const float minNodeAngle = 4f;
    // A shell covers this many degrees about its centre.
    public const float shellAngle = 10f;

    public UIDysonPanel dysonPanel = new UIDysonPanel();
    public DysonSphereLayer layer = new DysonSphereLayer();
    public int nodeProtoId;
    public GameObject preview = new GameObject();
    public Renderer previewRenderer = new Renderer();
    public Material previewWhiteMat = new Material(), previewOkMat = new Material(), previewErrMat = new Material();
    public Vector3 lastCalcPos;
    public bool collideWithOtherNodes, overrideWithOtherNodes;

    public void RecalcCollides(Vector3 posn)
    {
        lastCalcPos = posn;
        collideWithOtherNodes = layer.nodes.Exists(node => Vector3.Angle(node, posn) < minNodeAngle);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BuildCondition CheckCondition(Vector3 posn) =>
        layer.shells.Exists(shell => Vector3.Angle(shell, posn) < shellAngle) ? BuildCondition.Shell : BuildCondition.Ok;

    // The game's own brush; the plugin replaces this method.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnUpdate()
    {
    }
}

public class UIDysonBrush_Frame
{
    public enum BuildCondition
    {
        Ok,
        TooLong,
    }

    // The longest frame, in degrees of arc.
    public const float maxFrameAngle = 30f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BuildCondition CheckCondition(Vector3 beginn, Vector3 endn, int beginId, int endId) =>
        Vector3.Angle(beginn, endn) > maxFrameAngle ? BuildCondition.TooLong : BuildCondition.Ok;
}
