// The host's part: starts the plug-in here as the mod loader does at game start, loads the title scene, then runs
// the commands of a script (or stdin), one a line. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Exits with 2 when no game directory is given, else with 0 once the script or stdin ends.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <game-dir> [script]");
            return 2;
        }
        string gameDir = Path.GetFullPath(args[0]);
        Paths.ConfigPath = Path.Combine(gameDir, "BepInEx", "config");
        // Set before Build because StartScene.GamePath joins its paths under GameDir.
        StartScene.GameDir = gameDir;
        List<BaseUnityPlugin> plugins = Chainloader.Load(Assembly.Load("ValheimMenu"));
        StartScene.Build();

        TextReader input = args.Length > 1 ? new StreamReader(args[1]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // Only the first space splits, so the argument keeps its inner spaces: "set A | B | x
            // y" gives rest "A | B | x y".
            string[] w = line.Split(' ', 2);
            string rest = w.Length > 1 ? w[1].Trim() : "";
            switch (w[0])
            {
                case "frames":
                    // frames 60 runs sixty steps of 1/60 s, one simulated second; a count of zero
                    // or less runs none, and a non-number throws.
                    for (int i = int.Parse(rest, CultureInfo.InvariantCulture); i > 0; i--) Host.Step(1f / 60f);
                    break;
                case "mouse":
                    string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // Invariant culture makes '.' the decimal point on any locale; fewer than two
                    // numbers throws.
                    Input.SetMouse(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                    break;
                case "down":
                case "up":
                    Input.SetButton(w[0] == "down");
                    break;
                case "key":
                    Input.PressKey(rest);
                    break;
                case "press":
                    // Takes the first button whose GameObject name equals the argument, as in
                    // "press StartGame"; onClick.Invoke calls its listeners directly.
                    Button button = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None).FirstOrDefault(b => b.gameObject.name == rest);
                    if (button == null) Console.WriteLine("no active button " + rest);
                    else button.onClick.Invoke();
                    break;
                case "set":
                    // Each plug-in's config is tried in turn until one accepts, so "no setting"
                    // means a part count other than three, no such entry in any plug-in, or a
                    // value that does not parse as the entry's type.
                    string[] p = rest.Split('|').Select(s => s.Trim()).ToArray();
                    if (p.Length != 3 || !plugins.Any(pl => pl.Config.TrySetSerialized(p[0], p[1], p[2])))
                        Console.WriteLine("no setting " + rest);
                    break;
                case "dump":
                    Host.Dump(rest.Length == 0 ? null : rest, Console.Out);
                    break;
                case "leave":
                    Host.UnloadScene("main");
                    break;
                case "quit":
                    // Reading goes on afterwards, and every later set reports no setting because
                    // the list is now empty.
                    foreach (BaseUnityPlugin pl in plugins) UnityEngine.Object.DestroyImmediate(pl.gameObject);
                    plugins.Clear();
                    break;
                default:
                    Console.WriteLine("unknown command " + w[0]);
                    break;
            }
        }
        return 0;
    }
}
