using System;
using System.IO;
using Example;
using ProceduralDungeonToolkit.Scripts;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the tests share: the repository's data and the host's commands.
    /// </summary>
    static class TestHost
    {
        // The repository's root, found up from the test binaries; Assets under it is
        // Application.dataPath, as when the host runs there.
        internal static readonly string Repo = FindRepo();
        internal static readonly string Assets = Path.Combine(Repo, "Assets");

        static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "Assets")) || !Directory.Exists(Path.Combine(dir, "src")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        // Runs a host command; a command the host refuses fails the test.
        internal static string Do(string line)
        {
            string output = Commands.Run(line);
            Assert.False(output.StartsWith("error"), line + " -> " + output);
            return output;
        }

        // The dungeon scene as the host builds it, on the repository's data, after its first frame.
        internal static DungeonGenerator Scene()
        {
            StandIn.Reset();
            StandIn.LogToConsole = false;
            StandIn.DataPath = Assets;
            Program.Scenes["dungeon"]();
            Do("frames 1");
            return GameObject.Find("Map").GetComponent<DungeonGenerator>();
        }
    }
}
