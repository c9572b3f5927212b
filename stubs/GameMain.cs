// Stand-in of the game Dyson Sphere Program for the plugin's host: the game's globals, its UI and the
// helpers that BuildAnywhere calls. The UI keeps what it was last given. Not the game's code.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameMain
{
    public static GameHistoryData history = new GameHistoryData();
    public static GameScenarioLogic gameScenario = new GameScenarioLogic();
    public static GameStatData statistics = new GameStatData();
}

public class GameHistoryData
{
    public float dysonNodeLatitude = 90f;
}

public class GameScenarioLogic
{
    public int plannedDysonNodes;
    public readonly List<int> builtItems = new List<int>();

    public void NotifyOnPlanDysonNode() => plannedDysonNodes++;
    public void NotifyOnBuild(int planetId, int itemId) => builtItems.Add(itemId);
}

public class GameStatData
{
    public ProductionStatistics production = new ProductionStatistics();
}

public class ProductionStatistics
{
    public FactoryProductionStat[] factoryStatPool = { new FactoryProductionStat() };
}

public class FactoryProductionStat
{
    public int[] consumeRegister = new int[12000];
}

public static class StringTranslate
{
    public static string Translate(string key) => key;
}

public static class VFAudio
{
    // Plays nothing.
    public static void Create(string name, Transform follow, Vector3 pos)
    {
    }
}

public enum ECursor
{
    Default,
    Brush,
    Forbidden,
    Reform,
    Unfold,
    Refract,
}

public static class UICursor
{
    public static ECursor cursor;

    public static void SetCursor(ECursor value) => cursor = value;
}

public static class UIRealtimeTip
{
    public static string text;

    public static void Popup(string tip, bool playSound, int delay) => text = tip;
}

public static class UIBlockZone
{
    public static bool blocked;
}

public class UIRoot
{
    public static UIRoot instance = new UIRoot();

    public UIGame uiGame = new UIGame();
}

public class UIGame
{
    public UIBeltBuildTip beltBuildTip = new UIBeltBuildTip();
    public UIInserterBuildTip inserterBuildTip = new UIInserterBuildTip();

    public void OpenBeltBuildTip() => beltBuildTip.active = true;
    public void CloseBeltBuildTip() => beltBuildTip.active = false;
    public void OpenInserterBuildTip() => inserterBuildTip.active = true;
    public void CloseInserterBuildTip() => inserterBuildTip.active = false;
}

public class UIBeltBuildTip
{
    public bool active;
    public Vector3 position;
    public int outputEntityId, outputSlotId;

    public void SetOutputEntity(int entityId, int slotId = -1)
    {
        outputEntityId = entityId;
        outputSlotId = slotId;
    }

    // The tip's filter follows the entity's: the stand-in shows no filter.
    public void SetFilterToEntity()
    {
    }
}

public class UIInserterBuildTip
{
    public bool active;
    public PrefabDesc desc;
    public Vector3 direction, position, position1, position2;
    public bool input, output, inputBelt, outputBelt;
    public int tryFindFilter, selectedFilter, outputEntityId;

    public void SetOutputEntity(int entityId) => outputEntityId = entityId;
}

public static class Maths
{
    // Up along pos, turned by angle degrees about it.
    public static Quaternion SphericalRotation(Vector3 pos, float angle)
    {
        Vector3 up = pos.normalized;
        Quaternion fromUp = up.y < -0.99999f ? new Quaternion(1f, 0f, 0f, 0f) : new Quaternion(up.z, 0f, -up.x, 1f + up.y).normalized;
        return fromUp * Quaternion.Euler(0f, angle, 0f);
    }

    public static Vector3 Forward(this Quaternion rotation) => rotation * Vector3.forward;
}

public static class Kit
{
    // Where the point's projection falls on the line from begin (0) to end (1).
    public static float ClosestPoint2Straight(Vector3 begin, Vector3 end, Vector3 point)
    {
        Vector3 line = end - begin;
        return Vector3.Dot(point - begin, line) / line.sqrMagnitude;
    }

    // The closest points of the line through a0, a1 and the line through b0, b1.
    public static void ClosestPoint(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1, out Vector3 onA, out Vector3 onB)
    {
        Vector3 u = a1 - a0, v = b1 - b0, w = a0 - b0;
        float a = Vector3.Dot(u, u), b = Vector3.Dot(u, v), c = Vector3.Dot(v, v), d = Vector3.Dot(u, w), e = Vector3.Dot(v, w);
        float denominator = a * c - b * b;
        bool parallel = denominator <= 1E-06f * a * c;
        onA = a0 + u * (parallel ? 0f : (b * e - c * d) / denominator);
        onB = b0 + v * (parallel ? e / c : (a * e - b * d) / denominator);
    }
}

namespace NGPT
{
    public static class Assert
    {
        public static void True(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("Assert.True failed");
        }

        public static void Positive(int value)
        {
            if (value <= 0)
                throw new InvalidOperationException("Assert.Positive failed: " + value);
        }

        public static void NotNull(object obj)
        {
            if (obj == null)
                throw new InvalidOperationException("Assert.NotNull failed");
        }
    }
}
