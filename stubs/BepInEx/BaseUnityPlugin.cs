// Stand-in for the BepInEx mod loader's plug-in base class, plug-in attribute, plug-in info and paths.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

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

        internal string GUID { get; }
        internal string Name { get; }
        internal string Version { get; }
    }

    public class PluginInfo
    {
        internal PluginInfo(BepInPlugin metadata)
        {
            Metadata = metadata;
        }

        public BepInPlugin Metadata { get; }
    }

    public static class Paths
    {
        // The host sets it to <game-dir>/BepInEx/config; until then the working directory's.
        public static string ConfigPath { get; internal set; } =
            Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo(metadata);
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }

        protected ManualLogSource Logger { get; }

        // Get-only auto-property: plug-ins may rewrite its backing field by name.
        public ConfigFile Config { get; }
    }
}
