using BuildAnywhere.Example;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BuildAnywhere.Tests;

// The stand-in world that the tests play in: the plugin started once a run, as the example starts it,
// and the host's static state laid anew for each test.
public static class World
{
    /// <summary>
    /// Both flags are set, so a check on either the press or the hold sees it.
    /// </summary>
    public static readonly InputValue Pressed = new() { onDown = true, pressing = true };

    /// <summary>
    /// Runs once per test run. The plugin is loaded from the test output folder, and the per-plugin
    /// callback is ignored.
    /// </summary>
    static World() => PluginLoader.Load(Path.Combine(AppContext.BaseDirectory, "BuildAnywhere.dll"), _ => { });

    // The point at x, z on the planet's ground near its north pole.
    public static Vector3 At(float x, float z) => new(x, 200f, z);

    // A build action on a fresh planet of radius 200, the cursor valid, nothing in hand.
    public static PlayerAction_Build New()
    {
        // Tests share these statics and run one at a time; every VFInput field gets a fresh
        // default instance of its type.
        foreach (var field in typeof(VFInput).GetFields())
            field.SetValue(null, Activator.CreateInstance(field.FieldType));
        VFInput._ignoreGrid = false;
        Input.mousePosition = Vector3.zero;
        Array.Clear(Input.mouseButtonDown);
        UIBlockZone.blocked = false;
        UICursor.cursor = default;
        UIRealtimeTip.text = null;
        UIRoot.instance = new UIRoot();
        GameMain.history = new GameHistoryData();
        GameMain.gameScenario = new GameScenarioLogic();
        GameMain.statistics = new GameStatData();
        PlayerAction_Build.prefabDescs.Clear();
        var factory = new PlanetFactory();
        return new PlayerAction_Build { factory = factory, player = new Player { planetData = factory.planet }, cursorValid = true };
    }

    // Places an entity of the proto whose prefab is desc at pos, turned yaw degrees about the up there.
    public static int Add(this PlayerAction_Build build, int id, int protoId, Vector3 pos, float yaw, PrefabDesc desc = null)
    {
        // With desc null, any desc already stored for protoId in this test is kept.
        if (desc != null)
            PlayerAction_Build.prefabDescs[protoId] = desc;
        // The rotation is the yaw turned about the up at pos, as the build code computes it.
        build.factory.entityPool[id] = new EntityData { protoId = protoId, pos = pos, rot = Maths.SphericalRotation(pos, yaw) };
        return id;
    }
}
