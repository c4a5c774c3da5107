// Stand-in for the BepInEx chainloader: what the mod loader does with a plug-in assembly at game start.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    internal static class Chainloader
    {
        // Makes the manager object and adds every plug-in type of the assembly to it (Awake runs).
        internal static List<BaseUnityPlugin> Load(Assembly asm)
        {
            var go = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            var plugins = new List<BaseUnityPlugin>();
            foreach (var type in asm.GetTypes())
            {
                if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                if (type.GetCustomAttribute<BepInPlugin>() == null) continue;
                plugins.Add((BaseUnityPlugin)go.AddComponent(type));
            }
            return plugins;
        }
    }
}
