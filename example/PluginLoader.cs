using System.Reflection;
using BepInEx;

namespace BuildAnywhere.Example;

// Loads plugins as BepInEx does: each [BepInPlugin] class of the assembly is created and its Awake, public or not, called if it has one, as Unity does.
public static class PluginLoader
{
    public static void Load(string path, Action<BepInPlugin> found)
    {
        foreach (Type type in Assembly.LoadFrom(path).GetTypes())
        {
            BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
            if (info == null)
                continue;
            found(info);
            object plugin = Activator.CreateInstance(type);
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
        }
    }
}
