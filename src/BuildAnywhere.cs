/*
 * BepInEx plugin whose Awake applies every Harmony patch class declared in this assembly at
 * startup.
 */
using BepInEx;
using HarmonyLib;
using System.Reflection;

namespace BuildAnywhere
{
    [BepInPlugin("org.bepinex.plugins.buildanywhere", "BuildAnywhere", "1.4.0")]
    public class BuildAnywhere : BaseUnityPlugin
    {
        void Awake()
        {
            Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly());
        }
    }
}
