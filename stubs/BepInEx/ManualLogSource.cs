// Stand-in for BepInEx's ManualLogSource (prints "[Level  :Source] text" and keeps the lines).
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        // Every line logged by any source, for tests to read or clear.
        internal static readonly List<string> Lines = new List<string>();

        internal ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        internal string SourceName { get; }

        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);

        void Log(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            Lines.Add(line);
            Console.Out.WriteLine(line);
        }
    }
}
