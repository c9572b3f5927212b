// Stand-in of the game Dyson Sphere Program for the plugin's host: the build action and its previews,
// with the members that BuildAnywhere calls and the state they read or write. Not the game's code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public abstract class PlayerAction
{
    public PlayerController controller = new PlayerController();
    public Player player;
}

public class PlayerController
{
    public CommandState cmd;
}

public struct CommandState
{
    public int mode;
    public int stage;
    public Vector3 target;
}

public class PlayerAction_Build : PlayerAction
{
    public struct SlotPoint
    {
        public int objId;
        public Pose pose;
        public int slotIdx;
    }

    public struct PosePair
    {
        public bool valid;
        public int startObjId, startSlot, startOffset;
        public Pose startPose;
        public int endObjId, endSlot, endOffset;
        public Pose endPose;
        public float bias;
    }

    // The PrefabDesc of each proto id.
    public static readonly Dictionary<int, PrefabDesc> prefabDescs = new Dictionary<int, PrefabDesc>();

    public PlanetFactory factory;
    public PlanetAuxData planetAux = new PlanetAuxData();
    public ItemProto handItem;
    public PrefabDesc handPrefabDesc;
    public int copyRecipeId, copyFilterId;

    public bool cursorValid, cursorWarning, waitConfirm;
    public string cursorText;
    public Vector3 cursorTarget;
    public Ray currMouseRay;
    public int castObjId;
    public Vector3 castObjPos;

    public Pose previewPose = new Pose(Vector3.zero, Quaternion.identity);
    public List<BuildPreview> buildPreviews = new List<BuildPreview>();
    public float yaw;
    public int modelOffset;
    public bool multiLevelCovering;

    public int reformSize = 1, reformType, reformColor, reformPointsCount;
    public int[] reformIndices = new int[100];
    public Vector3[] reformPoints = new Vector3[100];
    public Vector3 reformCenterPoint, reformChangedPoint;
    public bool reformMouseOnDown, inReformOperation, veinBuried;

    public int startObjId;
    public Vector3 startTarget;
    public int altitude;
    public int beltMovePath;
    public float beltMovePathTime;
    public Vector3 groundTestMovement;
    public bool keepSectionInfo, showConnGraph;
    public ConnGizmoGraph connGraph = new ConnGizmoGraph();
    public Vector3[] snappedPoints = new Vector3[1024];
    public int snappedPointCount;
    public int[] tmp_conn = new int[16];

    public List<SlotPoint> startSlots = new List<SlotPoint>();
    public List<SlotPoint> endSlots = new List<SlotPoint>();
    public List<PosePair> posePairs = new List<PosePair>();

    // A belt's four insert slots, facing the four ways.
    public Pose[] belt_slots =
    {
        new Pose(Vector3.zero, Quaternion.Euler(0f, 0f, 0f)),
        new Pose(Vector3.zero, Quaternion.Euler(0f, 90f, 0f)),
        new Pose(Vector3.zero, Quaternion.Euler(0f, 180f, 0f)),
        new Pose(Vector3.zero, Quaternion.Euler(0f, 270f, 0f)),
    };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PrepareBuild()
    {
        // The game's vein-miner branch: a vein miner placed while the grid is ignored stays off the grid.
        if (handPrefabDesc != null && VFInput._ignoreGrid && handPrefabDesc.minerType == EMinerType.Vein)
            return;
        cursorTarget = planetAux.Snap(cursorTarget, projectToOrbit: false, snapToAxis: false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckBuildConditions()
    {
        foreach (BuildPreview preview in buildPreviews)
        {
            if (preview.condition != EBuildCondition.Ok)
                return false;
        }
        return true;
    }

    // The game's own previews; the plugin replaces this method.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DetermineBuildPreviews()
    {
    }

    public void ClearBuildPreviews() => buildPreviews.Clear();
    public void AddBuildPreview(BuildPreview preview) => buildPreviews.Add(preview);
    public void RemoveBuildPreview(int index) => buildPreviews.RemoveAt(index);

    public Pose GetObjectPose(int objId) => objId > 0
        ? new Pose(factory.entityPool[objId].pos, factory.entityPool[objId].rot)
        : new Pose(Vector3.zero, Quaternion.identity);

    public int GetObjectProtoId(int objId) => objId > 0 ? factory.entityPool[objId].protoId : 0;

    public PrefabDesc GetPrefabDesc(int objId) => prefabDescs.TryGetValue(GetObjectProtoId(objId), out PrefabDesc desc) ? desc : null;

    public Pose[] GetLocalGates(int objId) => GetPrefabDesc(objId)?.slotPoses ?? Array.Empty<Pose>();
    public Pose[] GetLocalInserts(int objId) => GetPrefabDesc(objId)?.insertPoses ?? Array.Empty<Pose>();

    public bool ObjectIsBelt(int objId) => objId > 0 && factory.entityPool[objId].beltId > 0;
    public bool ObjectIsSplitter(int objId) => objId > 0 && factory.entityPool[objId].splitterId > 0;
}

public class ConnGizmoGraph
{
    public readonly List<Vector3> points = new List<Vector3>();

    public void SetPointCount(int count) => points.RemoveRange(count, points.Count - count);
    public void AddPoint(Vector3 pos, uint color) => points.Add(pos);
}

public enum EBuildCondition
{
    Ok,
    NeedGate,
    NeedConn,
    BadDirection,
    ConflictingConn,
    NeedOtherGate,
    NotInserter,
}

public class BuildPreview
{
    public ItemProto item;
    public PrefabDesc desc;
    public int recipeId, filterId;
    public EBuildCondition condition;
    public bool needModel, isConnNode, ignoreCollider, willCover;
    public int coverObjId;
    public Vector3 lpos, lpos2;
    public Quaternion lrot = Quaternion.identity, lrot2 = Quaternion.identity;
    public BuildPreview input, output;
    public int inputObjId, inputFromSlot, inputToSlot, inputOffset;
    public int outputObjId, outputFromSlot, outputToSlot, outputOffset;

    public static BuildPreview CreateSingle(ItemProto item, PrefabDesc desc, bool urgentModel) =>
        new BuildPreview { item = item, desc = desc };

    public void ResetInfos() => condition = EBuildCondition.Ok;
}

public class Proto
{
    public int ID;
}

public class ItemProto : Proto
{
    public int BuildMode;
}

public enum EMinerType
{
    None = 0,
    Vein = 2,
}

public class PrefabDesc
{
    public EMinerType minerType;
    public bool isStation, multiLevel, multiLevelAllowRotate;
    public Vector3 lapJoint;
    public Pose[] slotPoses = Array.Empty<Pose>();
    public Pose[] insertPoses = Array.Empty<Pose>();
}

public struct InputValue
{
    public bool onDown, pressing;

    public static implicit operator bool(InputValue value) => value.pressing;
}

// The keys as the host sets them.
public static class VFInput
{
    public static bool control, alt, onGUI, readyToBuild;
    public static InputValue _buildConfirm, _rotate, _counterRotate, _tabKey, _switchBeltsPath;
    public static InputValue _reformPlusKey, _reformMinusKey, _upArrow, _dnArrow, _zeroKey;

    public static bool _ignoreGrid { get; set; }

    // Uses up the press, so that nothing else takes it this frame.
    public static void UseRtsConfirm() => _buildConfirm.onDown = false;
}

// The planet's grid: a whole unit a step.
public class PlanetAuxData
{
    public Vector3 Snap(Vector3 pos, bool projectToOrbit, bool snapToAxis) =>
        new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));

    public int SnapLineNonAlloc(Vector3 begin, Vector3 end, ref int path, Vector3[] snaps)
    {
        Vector3 from = Snap(begin, false, false), to = Snap(end, false, false);
        Vector3 step = (to - from).normalized;
        int count = Math.Min(Mathf.RoundToInt(Vector3.Distance(from, to)) + 1, snaps.Length);
        for (int i = 0; i < count; i++)
            snaps[i] = Snap(from + step * i, false, false);
        return count;
    }
}
