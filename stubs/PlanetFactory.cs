// Stand-in of the game Dyson Sphere Program for the plugin's host: the planet's factory, its belts and
// reform areas, and the player with its package. Not the game's code.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum EPlanetType
{
    None,
    Gas,
}

public class PlanetData
{
    public EPlanetType type;
    public float realRadius = 200f;
}

public struct EntityData
{
    public int protoId;
    public Vector3 pos;
    public Quaternion rot;
    public int beltId, inserterId, splitterId;
}

public class PlanetFactory
{
    // The sand that flattening one point by one unit of height moves.
    public const int sandPerHeight = 100;

    public int index;
    public PlanetData planet = new PlanetData();
    public EntityData[] entityPool = new EntityData[64];
    public int[] entityConnPool = new int[64 * 16];
    public int[] prebuildConnPool = new int[64 * 16];
    public CargoTraffic cargoTraffic = new CargoTraffic();
    public PlatformSystem platformSystem = new PlatformSystem();

    // An object's 16 slots each hold the id of the object that they connect to.
    public void ReadObjectConn(int objId, int slot, out bool isOutput, out int otherObjId, out int otherSlot)
    {
        isOutput = false;
        otherSlot = 0;
        otherObjId = objId > 0 ? entityConnPool[objId * 16 + slot] : prebuildConnPool[-objId * 16 + slot];
    }

    // The sand that flattening the points to the ground level takes: negative gives sand back.
    public int ComputeFlattenTerrainReform(Vector3[] points, Vector3 center, float radius, int pointsCount)
    {
        float height = 0f;
        for (int i = 0; i < pointsCount; i++)
            height += planet.realRadius + 0.2f - points[i].magnitude;
        return Mathf.RoundToInt(height * sandPerHeight);
    }

    // The stand-in has no terrain to reshape.
    public void FlattenTerrainReform(Vector3 center, float radius, int reformSize, bool veinBuried)
    {
    }
}

public class CargoTraffic
{
    public BeltComponent[] beltPool = new BeltComponent[64];
    public CargoPath[] pathPool = new CargoPath[16];

    public CargoPath GetCargoPath(int id) => pathPool[id];
}

public struct BeltComponent
{
    public int entityId;
    public int segPathId, segIndex, segPivotOffset, segLength;
}

public class CargoPath
{
    public List<int> belts = new List<int>();
    public Vector3[] pointPos = Array.Empty<Vector3>();
    public Quaternion[] pointRot = Array.Empty<Quaternion>();

    public int pathLength => pointPos.Length;
}

// The foundation type and colour of each reform area.
public class PlatformSystem
{
    readonly int[] reformTypes = new int[256];
    readonly int[] reformColors = new int[256];

    public int GetReformType(int index) => reformTypes[index];
    public int GetReformColor(int index) => reformColors[index];
    public void SetReformType(int index, int type) => reformTypes[index] = type;
    public void SetReformColor(int index, int color) => reformColors[index] = color;
}

public class Mecha
{
    public float buildArea = 80f;
}

public class Player
{
    public Vector3 position;
    public Mecha mecha = new Mecha();
    public StorageComponent package = new StorageComponent();
    public PlanetData planetData;
    public int planetId;
    public int inhandItemCount;
    public int sandCount;

    public void UseHandItems(int count) => inhandItemCount -= count;
    public void SetSandCount(int count) => sandCount = count;
}

// The items of a package, counted by item id.
public class StorageComponent
{
    public readonly Dictionary<int, int> counts = new Dictionary<int, int>();

    public int GetItemCount(int itemId) => counts.TryGetValue(itemId, out int count) ? count : 0;

    // Takes count items of itemId and leaves in count what it took: nothing when short, unless takeIfNotEnough.
    public void TakeTailItems(ref int itemId, ref int count, bool takeIfNotEnough)
    {
        int have = GetItemCount(itemId);
        if (have < count && !takeIfNotEnough)
            count = 0;
        count = Math.Min(count, have);
        counts[itemId] = have - count;
    }
}
