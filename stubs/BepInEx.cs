// Stand-in of BepInEx 5 for the plugin's host: the attribute and base class that a plugin declares.
// Loading plugins is the host's part (example/).
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin
    {
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
    }
}
