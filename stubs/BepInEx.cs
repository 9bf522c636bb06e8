// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Bootstrap, BepInEx.Configuration): the
// plug-in base class and attributes, and the loader's part, Chainloader.LoadPlugins, which adds the
// given plug-in classes to one object kept across scene loads, dependencies first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID;
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID;
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) => this.DependencyGUID = DependencyGUID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) { }
    }

    public static class Paths
    {
        /// <summary>The loader's config folder; the host sets it.</summary>
        public static string ConfigPath;
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();

        private static GameObject Manager;

        /// <summary>
        /// Adds each plug-in class (one with BepInPlugin) as a component of the loader's object,
        /// after the plug-ins it depends on; one whose dependency is missing is skipped.
        /// </summary>
        public static void LoadPlugins(params Type[] pluginTypes)
        {
            if (!Manager)
            {
                Manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(Manager);
            }
            var pending = pluginTypes.ToList();
            for (bool loaded = true; loaded;)
            {
                loaded = false;
                foreach (Type type in pending.ToList())
                {
                    if (!type.GetCustomAttributes<BepInDependency>().All(d => PluginInfos.ContainsKey(d.DependencyGUID))) continue;
                    PluginInfos[type.GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo { Instance = (BaseUnityPlugin)Manager.AddComponent(type) };
                    pending.Remove(type);
                    loaded = true;
                }
            }
            foreach (Type type in pending) Console.WriteLine("BepInEx: " + type.Name + " skipped, a dependency is missing.");
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
