// Stand-in for BepInEx, the plug-in loader: only what Separate Floating uses of it.
// The host (example/) creates the plug-in and calls its Awake as BepInEx and Unity do.
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>The plug-in's name, which its log is written under.</summary>
        public string Name { get; }

        /// <summary>
        /// This stub drops guid and version, which BepInEx keeps.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => Name = name;
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        /// <summary>Writes to the console, as BepInEx's console log does.</summary>
        public void LogInfo(object data) => Console.Error.WriteLine($"[Info: {SourceName}] {data}");
    }
}
