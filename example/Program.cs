using System;
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host: plays Unity's part. Builds a scene in code, runs the player loop and reads the
    /// player's commands from standard input, one per line (typed, or piped from a file).
    /// Usage: Example.exe [scene]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The scenes the host can build, by name. Each scene's builder adds its line here.
        /// </summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>
        {
            { "dungeon", DungeonScene.Build },
            { "vr-hub", () => VRScenes.Start(0) },
            { "vr-game", () => VRScenes.Start(1) },
            { "vr-death", () => VRScenes.Start(2) },
        };

        public static int Main(string[] args)
        {
            bool echo = Console.IsInputRedirected;
            // The dungeon toolkit's scene unless another is named.
            Console.WriteLine(Commands.Run("scene " + (args.Length > 0 ? args[0] : "dungeon")));
            string line;
            while (!StandIn.HasQuit && (line = Console.ReadLine()) != null)
            {
                if (echo && line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line);
                }
                string output = Commands.Run(line);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            // The end of the input quits as the window's close would: OnApplicationQuit runs.
            Application.Quit();
            return 0;
        }
    }
}
