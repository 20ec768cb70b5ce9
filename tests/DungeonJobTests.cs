using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using NavmeshScripts;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using ProceduralDungeonToolkit.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test per dungeon toolkit job (shared/JOBS.md 1-14 and 24): each builds the host's
    /// dungeon scene and drives it with the host's commands, as the job's user does.
    /// </summary>
    public class DungeonJobTests
    {
        static readonly string Repo = FindRepo();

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
        static string Do(string line)
        {
            string output = Commands.Run(line);
            Assert.False(output.StartsWith("error"), line + " -> " + output);
            return output;
        }

        static DungeonGenerator Scene(string dataPath = null)
        {
            Do("scene dungeon");
            StandIn.LogToConsole = false;
            StandIn.DataPath = dataPath ?? Path.Combine(Repo, "Assets");
            Do("frames 1");
            return GameObject.Find("Map").GetComponent<DungeonGenerator>();
        }

        // Types the seed, clicks Generate and runs frames until the generator is done.
        static void Generate(DungeonGenerator gen, string seed)
        {
            Do("type SeedField " + seed);
            Do("click Map DungeonGenerator.GenerateFromOfflineGUI");
            Frames(() => gen.generationCompleted);
        }

        static void Frames(Func<bool> until, int max = 300)
        {
            for (int i = 0; i < max && !until(); i++)
            {
                StandIn.Frame();
            }
            Assert.True(until());
        }

        static GameObject Player => GameObject.Find("Player");

        static IEnumerable<T> Placed<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().Where(c => c.transform.root.name != "PrefabCollection");
        }

        // Stands the player where the object is (on its floor) and lets the triggers see it.
        static void WalkTo(Component target, Vector3 offset = default(Vector3))
        {
            Vector3 p = target.transform.position + offset;
            Do("move Player " + p.x + " " + (p.y + 1.05f) + " " + p.z);
            Do("frames 3");
        }

        static string Prompt => GameObject.Find("Prompt").GetComponent<Text>().text;

        static TileType TileUnderPlayer(DungeonGenerator gen)
        {
            Vector3 t = gen.worldPosToTileIndex(Player.transform.position);
            return gen.m.data[(int)t.z, (int)t.x, (int)t.y];
        }

        [Fact]
        public void Job01_LegacyGeneratorFromTheMenusSeed()
        {
            DungeonGenerator gen = Scene();
            Do("type SeedField 3000000000");
            Do("frames 1");
            Assert.Equal("2147483647", gen.ui.seedField.text);

            Do("type SeedField 1234");
            Do("click Map DungeonGenerator.GenerateFromOfflineGUI");
            var progress = new List<float>();
            Frames(() => { progress.Add(gen.ui.progress.value); return gen.generationCompleted; });
            Assert.Contains(progress, v => v > 0 && v < 1);
            TileType[,,] first = (TileType[,,])gen.m.data.Clone();
            var names = new HashSet<string>(gen.gameObject.GetComponentsInChildren<Transform>().Select(t => t.name));
            foreach (string n in new[] { "Node ( 15 , 15 )", "floor(Clone)", "ceiling(Clone)", "wall(Clone)", "door(Clone)", "torch(Clone)", "stairs(Clone)" })
            {
                Assert.Contains(n, names);
            }
            Assert.Equal(TileType.Spawn, TileUnderPlayer(gen));

            Do("click Map GeneratorUILink.ExitToMainMenu");
            Generate(gen, "1234");
            Assert.Equal(first, gen.m.data);
            Do("click Map GeneratorUILink.ExitToMainMenu");
            Generate(gen, "");
            Assert.True(gen.randomSeedMode);
            Assert.NotEqual(0, gen.seed);
        }

        [Fact]
        public void Job02_V2GeneratorFromTheShippedSettings()
        {
            DungeonGenerator gen = Scene();
            Do("set Map DungeonGenerator.useLegacyMapGenerator false");
            Generate(gen, "77");
            string settings = File.ReadAllText(DungeonGenerator.DEFAULT_SETTINGS_PATH);
            Assert.Contains("Branch =" + gen.v2Branch.ToString(System.Globalization.CultureInfo.InvariantCulture), settings);
            Vector3 spawn = gen.getTilesOfTypes(TileType.Spawn).First();
            Assert.Equal(gen.getNonEmptyTiles().Length, gen.performLimitlessFloodSearch(spawn).Count);
            Assert.Equal(TileType.Spawn, TileUnderPlayer(gen));

            // Requirements no map meets: the loop tries every seed it may, then gives up.
            Do("set Map DungeonGenerator.lastSettingsFilePath \"" + DungeonGenerator.DEFAULT_SETTINGS_PATH + "\"");
            gen.v2GenerationRequirements.minimumTileCount = 100000;
            Do("click Map GeneratorUILink.ExitToMainMenu");
            Generate(gen, "77");
            Assert.Equal(gen.v2MaxGenTries, DungeonGenerator.v2CurrentTries);
            Assert.False(DungeonGenerator.v2RequirementsMet);
        }

        [Fact]
        public void Job03_SavedMapWithATrigger()
        {
            DungeonGenerator gen = Scene();
            var data = new TileType[1, 20, 20];
            for (int x = 5; x <= 10; x++)
            {
                data[0, x, 10] = TileType.Corridor;
            }
            data[0, 5, 10] = TileType.Spawn;
            string path = Path.GetTempFileName();
            var trigger = new PGTrigger(new Vector3(10, 10, 0), Orientation.Eastbound, PGTrigger.TYPE_ADDCORRIDOR, false);
            new MapHolder().saveMap(path, data, 20, 20, 1, 5, new List<PGTrigger> { trigger });

            Do("set Map DungeonGenerator.useSavedMap true");
            Do("set Map DungeonGenerator.currentMapPath \"" + path + "\"");
            Generate(gen, "");
            Assert.Equal(20, gen.width);
            for (int x = 5; x <= 10; x++)
            {
                Assert.NotEqual(TileType.Empty, gen.m.data[0, x, 10]);
            }
            Assert.True(gen.getNonEmptyTiles().Length > 6);
            Assert.Equal(TileType.Spawn, TileUnderPlayer(gen));
            File.Delete(path);
        }
    }
}
