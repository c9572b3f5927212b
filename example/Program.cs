/*
 * Loads BuildAnywhere.dll from the app's folder, prints the plugin details the loader reports,
 * then lists every Harmony-patched method.
 */
using BuildAnywhere.Example;
using HarmonyLib;

PluginLoader.Load(Path.Combine(AppContext.BaseDirectory, "BuildAnywhere.dll"),
    plugin => Console.WriteLine($"{plugin.GUID} {plugin.Name} {plugin.Version}"));
foreach (var method in Harmony.GetAllPatchedMethods())
    Console.WriteLine($"patched: {method.DeclaringType.Name}.{method.Name}");
