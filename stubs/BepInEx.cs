// Stand-in for the BepInEx 5 loader's API that the plugin uses: the plugin attribute, the plugin
// base class with its log source, and the plugins folder. It loads nothing: the host (the example
// or a test) sets Paths.PluginPath and adds the plugin to a GameObject, as the loader does.
using System;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            // The log source is named after the plugin's own BepInPlugin name, as the loader does.
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
        }
    }

    public static class Paths
    {
        // The game's plugins folder; the host sets it.
        public static string PluginPath { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);

        public void LogError(object data) => Log("Error", data);

        // One console line in the loader's form, e.g. "[Info   :Source] text".
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }
}
