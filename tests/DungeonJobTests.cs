/*
 * Runs the dungeon toolkit end to end, one xUnit fact per job, each starting from a fresh scene
 * from Scene and driving it with text commands through Do and with direct field access. Generate
 * types a seed and clicks Generate, and Frames advances StandIn.Frame until the generator reports
 * completion. Placed, WalkTo and Reach find generated components, stand the player on their tile
 * and keep one that the PlayerActionManager alone has in reach, and Press then taps a key for it.
 * UseObjects copies the asset tree to a new temporary folder and points StandIn.DataPath there, so
 * the files a test writes go into that copy. Tile positions are vectors of column, row and floor,
 * while the map array is indexed floor first, so lookups read data[z, x, y]. Static state such as
 * the current culture and DungeonGenerator.rand outlives a test, so Job05 restores the culture in
 * a finally block and Job13 builds its two peers one after the other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
using static Tests.TestHost;

namespace Tests
{
    /// <summary>
    /// One test per dungeon toolkit job (shared/JOBS.md 1-14 and 24): each builds the host's
    /// dungeon scene and drives it with the host's commands, as the job's user does.
    /// </summary>
    public class DungeonJobTests
    {
        // Types the seed, clicks Generate and runs frames until the generator is done.
        static void Generate(DungeonGenerator gen, string seed)
        {
            // The seed goes in through the seed field, not onto the generator, so the field's own
            // parsing runs first.
            Do("type SeedField " + seed);
            Do("click Map DungeonGenerator.GenerateFromOfflineGUI");
            // Frames checks completion before running any frame, so an already finished generator
            // costs no frames; otherwise it fails after its default of 300 frames.
            Frames(() => gen.generationCompleted);
        }

        /// <summary>
        /// Calls until once before any frame and again after each StandIn.Frame, and stops at the
        /// first true; with max 300 that is at most 300 frames and 301 checks. If it is still
        /// false, the assert fails with what as the message prefix, so callers that pass a name get
        /// a readable failure.
        /// </summary>
        static void Frames(Func<bool> until, int max = 300, string what = "")
        {
            bool done = until();
            for (int i = 0; i < max && !done; i++)
            {
                StandIn.Frame();
                done = until();
            }
            Assert.True(done, what + " still waiting after " + max + " frames");
        }

        /// <summary>
        /// Looked up by name on every access, so renaming or destroying the player object shows in
        /// later reads, which give null once nothing is named Player.
        /// </summary>
        static GameObject Player => GameObject.Find("Player");

        /// <summary>
        /// Goes through Player on each access, so it throws a null reference when no object named
        /// Player exists.
        /// </summary>
        static PlayerActionManager Actions => Player.GetComponent<PlayerActionManager>();

        /// <summary>
        /// Relative to an Assets folder; UseObjects and Job05 join it to a copied Assets root to
        /// reach the toolkit's saved data files.
        /// </summary>
        const string SavedData = "Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data";

        /// <summary>
        /// A copy of the shipped data whose custom object list holds the given objects, as the
        /// toolkit's editor saves it; the generator reads it when it first generates.
        /// </summary>
        static string UseObjects(params CustomObject[] objects)
        {
            // Each file path is from plus a relative tail, and that tail is appended to to, so the
            // tree is rebuilt one to one under a GUID-named temp folder; each call gets its own
            // folder, so no two calls share files.
            string from = Assets;
            string to = Path.Combine(Path.GetTempPath(), "dungeon-" + Guid.NewGuid().ToString("N"), "Assets");
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string copy = to + f.Substring(from.Length);
                // Creating the folder for every file covers nested folders;
                // Directory.CreateDirectory does nothing for a folder that already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(f, copy);
            }
            // Overwrites the copied list with only the given objects, serialized with JsonUtility
            // into the saved data folder of the copy.
            var container = new CustomObjectListContainer { list = new CustomObjectList { customObjects = objects } };
            File.WriteAllText(Path.Combine(to, SavedData, "CustomObjects.asset"), JsonUtility.ToJson(container));
            // Data reads now go to the copy; the returned path is the copy's Assets folder, which
            // Job05 uses to reach the saved files.
            StandIn.DataPath = to;
            return to;
        }

        // A custom object from the scene's template, placed where its tile and its north match.
        static CustomObject Custom(int id, string template, TileType center, TileType north = TileType.NOREQUIREMENT)
        {
            // Precondition: template must name a direct child of PrefabCollection, or Find returns
            // null and .gameObject throws.
            var o = new CustomObject(id, template, GameObject.Find("PrefabCollection").transform.Find(template).gameObject);
            o.toggle = true;
            // Only the first extra pattern is set: the tile itself and its north neighbour, with
            // north defaulting to NOREQUIREMENT; the other sides keep what the constructor gave
            // them.
            o.extraPatterns[0].center = center;
            o.extraPatterns[0].north = north;
            return o;
        }

        static IEnumerable<T> Placed<T>() where T : Component
        {
            // Templates under the PrefabCollection root are excluded, so the result holds
            // generated instances and any objects a test instantiates outside that root.
            return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().Where(c => c.transform.root.name != "PrefabCollection");
        }

        // Stands the player on the floor of the object's tile, at the object, and lets the
        // triggers see it.
        static void WalkTo(DungeonGenerator gen, Component target, Vector3 offset = default(Vector3))
        {
            // offset is in world space; callers pass one rotated by the target's rotation to stand
            // in front of or behind it.
            Vector3 p = target.transform.position + offset;
            // x and z come from the target, but the height is rebuilt from the tile's node centre,
            // the floor translation and a fixed 1.05, so the player stands at the tile's floor
            // level whatever height the target sits at.
            Vector3 t = gen.worldPosToTileIndex(p);
            float floor = gen.getNodeCenter((int)t.x, (int)t.y, (int)t.z).y + gen.floorTranslation.y + 1.05f;
            // Invariant formatting keeps a dot as the decimal separator in the command text under
            // any current culture.
            Do(FormattableString.Invariant($"move Player {p.x} {floor} {p.z}"));
            Do("frames 3");
        }

        // Walks to each placed object of the kind until one is the only thing in reach.
        static T Reach<T>(DungeonGenerator gen, Func<T, PlayerActionManager, bool> onlyThis) where T : Component
        {
            // Targets are tried in Placed order and the player stays at the first one that passes;
            // if none passes, the player is left at the last one tried and the exception names the
            // type.
            foreach (T target in Placed<T>())
            {
                WalkTo(gen, target);
                if (onlyThis(target, Actions))
                {
                    return target;
                }
            }
            throw new Exception("no " + typeof(T).Name + " alone in reach");
        }

        // Taps a key (down one frame, up the next) and lets the frame after see the result.
        static void Press(string key)
        {
            // Callers read Prompt or component state straight after Press, so they rely on these
            // three frames.
            Do("key tap " + key);
            Do("frames 3");
        }

        /// <summary>
        /// Text of the UI object named Prompt; the interaction tests compare it with exact strings
        /// such as "(F) - Open Door".
        /// </summary>
        static string Prompt => GameObject.Find("Prompt").GetComponent<Text>().text;

        static TileType TileUnderPlayer(DungeonGenerator gen)
        {
            // worldPosToTileIndex gives x as column, y as row and z as floor, while data is
            // indexed floor, column, row; every map lookup in these tests reorders in this way.
            Vector3 t = gen.worldPosToTileIndex(Player.transform.position);
            return gen.m.data[(int)t.z, (int)t.x, (int)t.y];
        }

        [Fact]
        public void Job01_LegacyGeneratorFromTheMenusSeed()
        {
            DungeonGenerator gen = Scene();
            // 3000000000 is above int.MaxValue, and the field must read 2147483647 after one
            // frame, so out-of-range input is clamped rather than rejected.
            Do("type SeedField 3000000000");
            Do("frames 1");
            Assert.Equal("2147483647", gen.ui.seedField.text);

            Do("type SeedField 1234");
            Do("click Map DungeonGenerator.GenerateFromOfflineGUI");
            var progress = new List<float>();
            // Progress is sampled at every check, including the one before the first frame; seeing
            // a value strictly between 0 and 1 shows that generation spans several frames.
            Frames(() => { progress.Add(gen.ui.progress.value); return gen.generationCompleted; });
            Assert.Contains(progress, v => v > 0 && v < 1);
            // Clone copies the array, so the later comparisons use this run's tiles whatever later
            // generations do to gen.m.data.
            TileType[,,] first = (TileType[,,])gen.m.data.Clone();
            var names = new HashSet<string>(gen.gameObject.GetComponentsInChildren<Transform>().Select(t => t.name));
            // Names expected among the generator's descendants: one node named by its coordinates
            // and one clone of each piece prefab.
            foreach (string n in new[] { "Node ( 15 , 15 )", "floor(Clone)", "ceiling(Clone)", "wall(Clone)", "door(Clone)", "torch(Clone)", "stairs(Clone)" })
            {
                Assert.Contains(n, names);
            }
            Assert.Equal(TileType.Spawn, TileUnderPlayer(gen));

            // Each later Generate starts from the main menu, reached by this click.
            Do("click Map GeneratorUILink.ExitToMainMenu");
            Generate(gen, "1234");
            Assert.Equal(first, gen.m.data);
            Do("click Map GeneratorUILink.ExitToMainMenu");
            // With an empty seed the generator switches to random seed mode and picks a seed; the
            // test only requires that seed to be non-zero.
            Generate(gen, "");
            Assert.True(gen.randomSeedMode);
            Assert.NotEqual(0, gen.seed);

            // Filling area spawners on generate, in a scene with none idle.
            Do("click Map GeneratorUILink.ExitToMainMenu");
            // With the idle spawner list emptied, filling spawners on generate finds none, and the
            // map must still equal the first run for seed 1234.
            AreaSpawner3D.idleSceneSpawners.Clear();
            Do("set Map DungeonGenerator.fillAreaSpawnersOnGenerate true");
            Generate(gen, "1234");
            Assert.Equal(first, gen.m.data);
        }

        [Fact]
        public void Job02_V2GeneratorFromTheShippedSettings()
        {
            DungeonGenerator gen = Scene();
            // Switches to the V2 generator; its parameters, v2Branch among them, are checked
            // against the shipped settings file below.
            Do("set Map DungeonGenerator.useLegacyMapGenerator false");
            Generate(gen, "77");
            string settings = File.ReadAllText(DungeonGenerator.DEFAULT_SETTINGS_PATH);
            // The settings text must contain "Branch =" followed directly by v2Branch in invariant
            // form; a branch of 0.5 would appear as "Branch =0.5".
            Assert.Contains("Branch =" + gen.v2Branch.ToString(System.Globalization.CultureInfo.InvariantCulture), settings);
            Vector3 spawn = gen.getTilesOfTypes(TileType.Spawn).First();
            // The limitless flood search from the spawn must reach as many tiles as there are
            // non-empty tiles, so every tile is connected to the spawn.
            Assert.Equal(gen.getNonEmptyTiles().Length, gen.performLimitlessFloodSearch(spawn).Count);
            Assert.Equal(TileType.Spawn, TileUnderPlayer(gen));

            // Requirements no map meets: the loop tries every seed it may, then gives up.
            Do("set Map DungeonGenerator.lastSettingsFilePath \"" + DungeonGenerator.DEFAULT_SETTINGS_PATH + "\"");
            gen.v2GenerationRequirements.minimumTileCount = 100000;
            Do("click Map GeneratorUILink.ExitToMainMenu");
            Generate(gen, "77");
            // The try counter and the requirements flag are static members of DungeonGenerator, so
            // after the build they hold the last run's values: the tries used up to v2MaxGenTries
            // and the requirements unmet.
            Assert.Equal(gen.v2MaxGenTries, DungeonGenerator.v2CurrentTries);
            Assert.False(DungeonGenerator.v2RequirementsMet);
        }

        [Fact]
        public void Job03_SavedMapWithATrigger()
        {
            DungeonGenerator gen = Scene();
            // The array is floor, column, row: one floor of 20 by 20. The loop lays a corridor
            // along row 10 from column 5 to 10, and the next line makes its west end the spawn.
            var data = new TileType[1, 20, 20];
            for (int x = 5; x <= 10; x++)
            {
                data[0, x, 10] = TileType.Corridor;
            }
            data[0, 5, 10] = TileType.Spawn;
            string path = Path.GetTempFileName();
            // The trigger sits at column 10, row 10, floor 0, the corridor's east end; it faces
            // east and is of the add-corridor type.
            var trigger = new PGTrigger(new Vector3(10, 10, 0), Orientation.Eastbound, PGTrigger.TYPE_ADDCORRIDOR, false);
            // After data come width 20, height 20, one level and seed 5, the same argument order
            // Job05 uses for saveMap.
            new MapHolder().saveMap(path, data, 20, 20, 1, 5, new List<PGTrigger> { trigger });

            Do("set Map DungeonGenerator.useSavedMap true");
            Do("set Map DungeonGenerator.currentMapPath \"" + path + "\"");
            // With useSavedMap set the map comes from the file, and width 20 is read back from it.
            Generate(gen, "");
            Assert.Equal(20, gen.width);
            for (int x = 5; x <= 10; x++)
            {
                Assert.NotEqual(TileType.Empty, gen.m.data[0, x, 10]);
            }
            // The six laid tiles alone would give six; more than six means the trigger added tiles
            // when the map was built.
            Assert.True(gen.getNonEmptyTiles().Length > 6);
            Assert.Equal(TileType.Spawn, TileUnderPlayer(gen));
            File.Delete(path);
        }

        [Fact]
        public void Job04_CustomObjectsWhereTheirPatternsMatch()
        {
            DungeonGenerator gen = Scene();
            CustomObject chest = Custom(0, "Chest", TileType.Chest);
            CustomObject lamp = Custom(1, "Lamp", TileType.Corridor, TileType.Empty);
            lamp.autoDirectional = true;
            lamp.useChance = true;
            // With useChance and a scaled chance of 0.3, placement on a matching tile is left to
            // chance; the lamp count check below relies on this.
            lamp.scaledChance = 0.3f;
            // An object whose prefab is not in the scene is skipped.
            CustomObject missing = Custom(2, "barrel", TileType.Corridor);
            // Set after Custom has found the barrel template, so only the prefab name points to
            // nothing.
            missing.prefabName = "NoSuchPrefab";
            UseObjects(chest, lamp, missing);
            Generate(gen, "99");
            // An object named emptyobject must exist after generation and have no parent; if Find
            // returned null, this line would throw.
            Assert.Null(GameObject.Find("emptyobject").transform.parent);

            Vector3[] chestTiles = gen.getTilesOfTypes(TileType.Chest);
            List<LootableChest> chests = Placed<LootableChest>().ToList();
            // Expects one chest per chest tile, each standing on one of those tiles.
            Assert.Equal(chestTiles.Length, chests.Count);
            Assert.All(chests, c => Assert.Contains(gen.worldPosToTileIndex(c.transform.position), chestTiles));
            // Each lamp stands on a corridor tile, turned to face away from the empty side it
            // matched, and only some of the tiles that match get one.
            List<InteractiveLamp> lamps = Placed<InteractiveLamp>().ToList();
            Assert.NotEmpty(lamps);
            int matching = 0;
            foreach (Vector3 t in gen.getTilesOfTypes(TileType.Corridor))
            {
                TileNeighborhood n = gen.m.getNeighbors3D((int)t.x, (int)t.y, (int)t.z);
                // Each empty side of each corridor tile is counted separately, so a corridor tile
                // with two empty sides counts twice; the number of lamps must stay below this
                // total.
                matching += new[] { n.north, n.south, n.east, n.west }.Count(x => x == TileType.Empty);
            }
            Assert.True(lamps.Count < matching);
            foreach (InteractiveLamp l in lamps)
            {
                Vector3 t = gen.worldPosToTileIndex(l.transform.position);
                Assert.Equal(TileType.Corridor, gen.m.data[(int)t.z, (int)t.x, (int)t.y]);
                Vector3 forward = l.transform.rotation * Vector3.forward;
                // The lamp's forward is rounded to one tile step, world x giving the column and
                // world z the row. A lamp facing world +z has forward (0,0,1), so behind = t −
                // (0,1,0), one row back, and that tile must be empty.
                Vector3 behind = t - new Vector3((float)Math.Round(forward.x), (float)Math.Round(forward.z), 0);
                Assert.Equal(TileType.Empty, gen.m.data[(int)t.z, (int)behind.x, (int)behind.y]);
            }
        }

        [Fact]
        public void Job05_ToolkitFilesReadBackWhatTheyWrite()
        {
            DungeonGenerator gen = Scene();
            // UseObjects also gives a private copy of all saved data, so the saves and deletes
            // below touch only the copy.
            string assets = UseObjects(Custom(0, "Chest", TileType.Chest));
            string dir = Path.GetDirectoryName(assets);
            string saved = Path.Combine(assets, SavedData);

            Do("call Map DungeonGenerator.loadSettingsFile \"" + DungeonGenerator.DEFAULT_SETTINGS_PATH + "\" false");
            // The values are changed after loading, saved to s.txt, zeroed and loaded back, so the
            // asserts pass only if the file carried them.
            gen.v2Branch = 0.37f;
            gen.v2TallRooms = 0.25f;
            Do("call Map DungeonGenerator.saveSettings \"" + Path.Combine(dir, "s.txt") + "\"");
            gen.v2Branch = gen.v2TallRooms = 0;
            Do("call Map DungeonGenerator.loadSettingsFile \"" + Path.Combine(dir, "s.txt") + "\" false");
            Assert.Equal(0.37f, gen.v2Branch);
            Assert.Equal(0.25f, gen.v2TallRooms);

            Do("call Map DungeonGenerator.LoadModelList false");
            // models keeps the list read from the shipped file; modelLibrary is replaced by a new
            // list below, so two separate lists are compared.
            List<string> models = DungeonGenerator.modelLibrary;
            // The file is deleted first, so the next load can only see what SaveModelList wrote.
            File.Delete(Path.Combine(saved, "ModelList.txt"));
            Do("call Map DungeonGenerator.SaveModelList");
            DungeonGenerator.modelLibrary = new List<string>();
            Do("call Map DungeonGenerator.LoadModelList false");
            Assert.NotEmpty(models);
            Assert.Equal(models, DungeonGenerator.modelLibrary);

            DrawMap.LoadDefaultColors();
            DrawMap.typeColors[TileType.Corridor] = new Color(0.25f, 0.5f, 0.75f, 1);
            // The colours read back also where the locale writes a decimal comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formatting writes 0.25 as "0,25", so archiving and loading under it checks
            // that the colour file survives a decimal comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Do("call DrawMap.ArchiveTypeColors");
                // With the table nulled, getTypeColor can only return what LoadTypeColors read
                // back.
                DrawMap.typeColors = null;
                Do("call DrawMap.LoadTypeColors");
            }
            finally
            {
                // Restored in finally because the culture is process-wide and the test classes run
                // one after another.
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(new Color(0.25f, 0.5f, 0.75f, 1), DrawMap.getTypeColor(TileType.Corridor));

            string list = File.ReadAllText(Path.Combine(saved, "CustomObjects.asset"));
            Do("call DungeonGenerator.SaveCustomObjectsTo \"" + Path.Combine(dir, "objects.asset") + "\"");
            // Replacing the saved list with "{}" means only the import below can bring the
            // original text back.
            File.WriteAllText(Path.Combine(saved, "CustomObjects.asset"), "{}");
            Do("call Map DungeonGenerator.LoadCustomObjectsFrom \"" + Path.Combine(dir, "objects.asset") + "\"");
            Assert.Equal(list, File.ReadAllText(Path.Combine(saved, "CustomObjects.asset")));
            // Importing from a file that does not exist leaves the saved list as it was.
            Do("call Map DungeonGenerator.LoadCustomObjectsFrom \"" + Path.Combine(dir, "none.asset") + "\"");
            Assert.Equal(list, File.ReadAllText(Path.Combine(saved, "CustomObjects.asset")));

            Generate(gen, "5");
            // Writes the generated map with its own size, seed and triggers; Level.txt in saved
            // data is then compared with it by tile data only.
            gen.m.saveMap(Path.Combine(dir, "map.txt"), gen.m.data, gen.m.width, gen.m.height, gen.m.levels, gen.m.seed, gen.m.triggers);
            Do("set Map DungeonGenerator.useSavedMap true");
            Do("set Map DungeonGenerator.currentMapPath \"" + Path.Combine(dir, "map.txt") + "\"");
            Do("call Map DungeonGenerator.ArchiveMapForBuild");
            Assert.Equal(MapHolder.LoadMap(Path.Combine(dir, "map.txt")).data, MapHolder.LoadMapFromString(File.ReadAllText(Path.Combine(saved, "Level.txt"))).data);
        }

        [Fact]
        public void Job06_MinimapShowsExploredTilesAndThePlayer()
        {
            DungeonGenerator gen = Scene();
            Generate(gen, "31");
            Do("frames 2");
            DrawMap map = GameObject.Find("Minimap").GetComponent<DrawMap>();
            // The texture has one pixel per tile on the player's floor, x by column and y by row.
            var texture = (Texture2D)map.image.material.mainTexture;
            Vector3 p = gen.worldPosToTileIndex(Player.transform.position);
            Assert.Equal(map.PlayerMarkerColor, texture.GetPixel((int)p.x, (int)p.y));
            int explored = 0, hidden = 0;
            for (int x = 0; x < gen.m.width; x++)
            {
                for (int y = 0; y < gen.m.height; y++)
                {
                    TileType t = gen.m.data[(int)p.z, x, y];
                    // The explored area is a square: a tile is near when both its column and its
                    // row lie within explorationRange. With range 3 and the player at (10,10),
                    // tile (13,7) is near and (14,10) is hidden.
                    bool near = Math.Abs(x - p.x) <= map.explorationRange && Math.Abs(y - p.y) <= map.explorationRange;
                    // Empty tiles and the player's own tile, which shows the marker, are skipped.
                    if (t == TileType.Empty || (x == (int)p.x && y == (int)p.y))
                    {
                        continue;
                    }
                    // Non-empty tiles outside the range must be fully transparent black.
                    Assert.Equal(near ? DrawMap.getTypeColor(t) : new Color(0, 0, 0, 0), texture.GetPixel(x, y));
                    explored += near ? 1 : 0;
                    hidden += near ? 0 : 1;
                }
            }
            Assert.True(explored > 0 && hidden > 0);

            Material shader = Player.GetComponent<ShaderMinimapManager>().rend.material;
            // The shader's _TypeColors array is indexed by the TileType number and must hold
            // DrawMap's colours; _MapData is a texture array with one layer per floor.
            Assert.Equal(DrawMap.getTypeColor(TileType.Corridor), shader.GetColorArray("_TypeColors")[(int)TileType.Corridor]);
            Assert.Equal(gen.m.levels, ((Texture2DArray)shader.GetTexture("_MapData")).depth);

            // A new game starts a fresh map: a far tile explored in the last one is hidden again.
            Vector3 far = gen.getMapNonEmptyNodes().First(t => t.z == p.z && Math.Abs(t.x - p.x) > 2 * map.explorationRange);
            Vector3 c = gen.getNodeCenter((int)far.x, (int)far.y, (int)far.z);
            Do(FormattableString.Invariant($"move Player {c.x} {c.y - 0.95f} {c.z}"));
            Do("frames 2");
            // The marker shown there confirms the tile was reached before the new game.
            Assert.Equal(map.PlayerMarkerColor, texture.GetPixel((int)far.x, (int)far.y));
            Do("click Map GeneratorUILink.ExitToMainMenu");
            Generate(gen, "31");
            Do("frames 2");
            // The texture object read earlier must now show the far tile as unexplored.
            Assert.Equal(new Color(0, 0, 0, 0), texture.GetPixel((int)far.x, (int)far.y));

            Press("M");
            Assert.False(map.gameObject.activeSelf);

            // An overview map with no player to follow shows the middle floor, marked at its centre.
            Player.name = "Hero";
            GameObject o = new GameObject("Overview");
            o.AddComponent<Image>();
            DrawMap overview = o.AddComponent<DrawMap>();
            overview.mapObject = gen.gameObject;
            overview.explorable = false;
            // One frame lets the new DrawMap build its texture.
            Do("frames 1");
            texture = (Texture2D)overview.image.material.mainTexture;
            // Integer division picks the middle floor and the centre tile; 3 floors and a 31 by 31
            // map give floor 1 and tile (15,15).
            int mid = gen.m.levels / 2, cx = gen.m.width / 2, cz = gen.m.height / 2;
            Assert.Equal(overview.PlayerMarkerColor, texture.GetPixel(cx, cz));
            for (int x = 0; x < gen.m.width; x++)
            {
                for (int y = 0; y < gen.m.height; y++)
                {
                    TileType t = gen.m.data[mid, x, y];
                    if (t != TileType.Empty && (x != cx || y != cz))
                    {
                        Assert.Equal(DrawMap.getTypeColor(t), texture.GetPixel(x, y));
                    }
                }
            }
        }

        [Fact]
        public void Job07_VisibilityFollowsTheOrigin()
        {
            DungeonGenerator gen = Scene();
            Generate(gen, "12");
            // TMBO is turned on after generation; two frames let the visibility apply.
            Do("set Map DungeonGenerator.usetmbo true");
            Do("frames 2");
            Vector3 at = gen.worldPosToTileIndex(Player.transform.position);
            // The flood search from the player's tile, limited to tmboDistance, gives the set of
            // nodes expected to be active.
            List<Vector3> near = gen.performTMBOFloodSearch(at, gen.tmboDistance);
            List<Vector3> filled = gen.getMapNonEmptyNodes();
            Assert.Contains(filled, t => !near.Contains(t));
            // Each non-empty node must be active exactly when it is in that set.
            Assert.All(filled, t => Assert.Equal(near.Contains(t), gen.nodes[(int)t.z, (int)t.x, (int)t.y].activeSelf));

            Vector3 far = filled.First(t => !near.Contains(t));
            Vector3 c = gen.getNodeCenter((int)far.x, (int)far.y, (int)far.z);
            Do(FormattableString.Invariant($"move Player {c.x} {c.y - 0.95f} {c.z}"));
            Do("frames 2");
            // The far node, inactive before the move, is now active, so the visible set follows
            // the player.
            Assert.True(gen.nodes[(int)far.z, (int)far.x, (int)far.y].activeSelf);

            Do("set Map DungeonGenerator.usetmbo false");
            Do("frames 2");
            // Turning TMBO off makes every node active again.
            Assert.All(filled, t => Assert.True(gen.nodes[(int)t.z, (int)t.x, (int)t.y].activeSelf));
        }

        [Fact]
        public void Job08_DoorsChestsItemsTorchesLeversAndKeys()
        {
            DungeonGenerator gen = Scene();
            // The door template is made gold before generation, and the tests below expect the
            // generated doors to be gold.
            Do("set PrefabCollection/door DoorOpener.isIron false");
            Do("set PrefabCollection/door DoorOpener.isGold true");
            CustomObject spawner = Custom(0, "ItemSpawner", TileType.Room);
            spawner.useChance = true;
            spawner.scaledChance = 0.2f;
            UseObjects(spawner, Custom(1, "Chest", TileType.Chest));
            // A single custom item type, a pickupable gold key, for the item spawners to offer.
            gen.customItems = new[] { new CustomItem { type = "Gold Key", pickupable = true } };
            // The template is kept so that lamps can be instantiated directly further down.
            GameObject lampTemplate = GameObject.Find("PrefabCollection").transform.Find("Lamp").gameObject;
            Generate(gen, "2024");
            PlayerInventory inventory = Player.GetComponent<PlayerInventory>();
            Text hud = GameObject.Find("ItemCount").GetComponent<Text>();

            // A gold door with no gold key stays shut; a picked up gold key opens it.
            DoorOpener door = Reach<DoorOpener>(gen, (d, a) => a.currentDoor == d && a.currentTorch == null && a.currentSpawner == null && d.LockSide);
            Assert.Equal("(F) - Use Gold Key", Prompt);
            Press("F");
            Assert.True(door.IsLocked);
            Reach<CustomItemSpawner>(gen, (s, a) => a.currentSpawner == s);
            Assert.Equal("(F) - Pick up Gold Key", Prompt);
            Press("F");
            Assert.Equal(1, inventory.goldKeys);
            Assert.Contains("Gold Keys : 1", hud.text);
            // Half a unit against the door's local forward, rotated into world space, stands the
            // player on the door's other face.
            WalkTo(gen, door, door.transform.rotation * new Vector3(0, 0, -0.5f));
            // This F spends the gold key to unlock the door; the next F opens it.
            Press("F");
            Assert.False(door.IsLocked);
            Assert.Equal(0, inventory.goldKeys);
            Assert.Equal("(F) - Open Door", Prompt);
            Press("F");
            Assert.True(door.IsOpen);

            // A chest spends a key, then opens and gives its items.
            Reach<LootableChest>(gen, (c, a) => a.currentChest == c && a.currentDoor == null && a.currentTorch == null && a.currentLever == null && a.currentSpawner == null);
            Assert.Equal("(F) - Unlock Chest", Prompt);
            Press("F");
            // Unlocking the chest leaves three regular keys.
            Assert.Equal(3, inventory.keys);
            Press("F");
            Assert.Equal("(F) - Close Chest", Prompt);
            // The door already spent the only gold key picked up, so a positive count means the
            // opened chest gave gold keys.
            Assert.True(inventory.goldKeys > 0);

            InteractiveTorch torch = Reach<InteractiveTorch>(gen, (t, a) => a.currentTorch == t && a.currentDoor == null && a.currentSpawner == null);
            Assert.Equal("(F) - Toggle Torch", Prompt);
            Press("F");
            // The torch starts lit, so one F clears both its flag and its light.
            Assert.False(torch.toggled);
            Assert.False(torch.transform.GetChild(0).GetComponent<Light>().enabled);

            ToggleLever lever = Reach<ToggleLever>(gen, (l, a) => a.currentLever == l && a.currentDoor == null && a.currentTorch == null && a.currentSpawner == null);
            // The cell that must open is the sibling named Cell under the lever's parent.
            CellOpener cell = lever.transform.parent.Find("Cell").GetComponent<CellOpener>();
            Press("F");
            Assert.True(cell.open);

            // A dry lamp lit on the other side of the network lights with that side's oil and
            // spends none of this player's oil tanks.
            InteractiveLamp lit = UnityEngine.Object.Instantiate(lampTemplate).GetComponent<InteractiveLamp>();
            InteractiveLamp dry = UnityEngine.Object.Instantiate(lampTemplate).GetComponent<InteractiveLamp>();
            lit.gameObject.SetActive(true);
            dry.gameObject.SetActive(true);
            // dry is toggled with no oil; the state from lit must then leave it toggled with 100
            // oil while the inventory's oil tanks stay as they were.
            dry.oilCount = 0;
            dry.ToggleLamp();
            int tanks = inventory.oiltanks;
            dry.ApplyNetworkState(lit.GetNetworkState());
            Assert.True(dry.toggled);
            Assert.Equal(100, dry.oilCount);
            Assert.Equal(tanks, inventory.oiltanks);

            // The lamp burns a unit of oil every two seconds while it is on; L, H, M and Escape
            // toggle the lamp, the HUD, the map and the pause menu; G builds a new dungeon.
            Do("frames 125");
            // After 125 frames the inventory shows 99 units of oil.
            Assert.Equal(99, inventory.oil);
            foreach (string key in new[] { "L", "H", "M", "Escape" })
            {
                // All four keys are tapped before the two frames that follow, and then each panel
                // is checked.
                Do("key tap " + key);
            }
            Do("frames 2");
            Assert.False(Actions.LampObject.activeSelf);
            Assert.False(Actions.canvas.activeSelf);
            Assert.True(Actions.pauseMenu.activeSelf);
            Do("key tap G");
            Do("frames 3");
            // Unity's bool operator is false for a destroyed object, so the new dungeon built by G
            // has destroyed the door found earlier.
            Assert.False(door);
        }

        [Fact]
        public void Job09_PropsAnimateWhenThePlayerEnters()
        {
            DungeonGenerator gen = Scene();
            // Levers on the tiles where cells stand, animated doors in the doorways.
            CustomObject lever = Custom(0, "Lever", TileType.ANYROOM);
            // The lever needs a room tile with empty south, west and east sides; north keeps
            // Custom's default of no requirement.
            lever.extraPatterns[0].south = lever.extraPatterns[0].west = lever.extraPatterns[0].east = TileType.Empty;
            UseObjects(lever, Custom(1, "AnimatedDoor", TileType.ANYENTRANCE));
            Generate(gen, "4");

            // The secret drawer's book is pulled and the drawer slides open.
            OpenCell drawer = GameObject.Find("SecretDrawer(Clone)").GetComponent<OpenCell>();
            // Walking up starts the book pull at once; the drawer's open flag and its Open
            // animation follow within 300 frames.
            WalkTo(gen, drawer);
            Assert.True(drawer.GetComponent<Animation>().IsPlaying("DrawerBookPull"));
            Frames(() => drawer.open, 300, "drawer");
            Assert.True(drawer.GetComponent<Animation>().IsPlaying("Open"));

            // Picks a lever whose parent also holds a cell clone, the cell this lever opens.
            LeverToggle pull = Placed<LeverToggle>().First(l => l.transform.parent.Find("cell(Clone)") != null);
            OpenCell cell = pull.transform.parent.Find("cell(Clone)").GetComponent<OpenCell>();
            WalkTo(gen, pull);
            Assert.True(pull.transform.Find("Handle").GetComponent<Animation>().IsPlaying("LeverUpToDown"));
            Frames(() => cell.open, 300, "cell");

            OpenDoorAnimated door = Placed<OpenDoorAnimated>().First();
            WalkTo(gen, door);
            Assert.True(door.GetComponent<Animation>().IsPlaying("Open"));

            Light torch = GameObject.Find("torch(Clone)").transform.GetChild(0).GetComponent<Light>();
            var seen = new HashSet<float>();
            // HashSet.Add returns true only for a new intensity, and && skips the count check on
            // repeats, so the wait ends when a fourth distinct intensity appears.
            Frames(() => seen.Add(torch.intensity) && seen.Count > 3, 300, "flicker");
        }

        [Fact]
        public void Job10_WalkTurnJumpCrouchLeanHolsterDraw()
        {
            DungeonGenerator gen = Scene();
            // The view pivot sits low, so a crouch takes it below the body's centre.
            Do("set Player/LeanPivot Transform.localPosition 0,0.1,0");
            // Euler angles read back in the range 0 to 360, so the −20 degree pitch set here reads
            // as 340.
            Do("set Player/LeanPivot/Camera Transform.localEulerAngles -20,0,0");
            Generate(gen, "8");
            Transform body = Player.transform, pivot = body.Find("LeanPivot"), hand = pivot.Find("Hand");
            // Waits until the controller reports it can jump, the test's sign of standing on the
            // ground, before recording the start.
            Frames(() => Player.GetComponent<CFPSController>().CANJUMP);
            Vector3 start = body.position;
            Vector3 pivotStart = pivot.localPosition;

            // The camera keeps the pitch it starts with (looking up here), and the body its yaw.
            Assert.Equal(340f, pivot.Find("Camera").eulerAngles.x, 2);
            Assert.Equal(0f, body.eulerAngles.y, 2);

            Do("mouse 45 0");
            Do("frames 1");
            // A mouse move of 45 on x turns the body to yaw 90, so forward is world +x.
            Assert.Equal(90f, body.eulerAngles.y, 2);
            Do("axis Vertical 1");
            Do("frames 30");
            Do("axis Vertical 0");
            // Thirty frames of forward input move the body more than one unit along x and leave z
            // unchanged to two places.
            Assert.True(body.position.x - start.x > 1f);
            Assert.Equal(start.z, body.position.z, 2);

            float ground = body.position.y;
            Do("key tap Space");
            Do("frames 10");
            // Ten frames after the jump the body is more than 0.3 above the recorded ground.
            Assert.True(body.position.y > ground + 0.3f);
            Frames(() => Player.GetComponent<CFPSController>().CANJUMP);

            // C crouches, stands back up and crouches again.
            foreach (float y in new[] { pivotStart.y - 0.3f, pivotStart.y, pivotStart.y - 0.3f })
            {
                Do("key tap C");
                Do("frames 90");
                Assert.Equal(y, pivot.localPosition.y, 3);
            }
            Do("key down Q");
            Do("frames 40");
            // Holding Q for 40 frames leans the pivot to 15 degrees about z.
            Assert.Equal(15f, pivot.localEulerAngles.z, 1);
            Do("key up Q");

            Do("key tap Alpha0");
            // Alpha0 holsters, deactivating the hand; Alpha1 draws it back.
            Frames(() => !hand.gameObject.activeSelf);
            Do("key tap Alpha1");
            Do("frames 2");
            Assert.True(hand.gameObject.activeSelf);
            // The drawn hand eases up from where it was holstered, never below it.
            Frames(() =>
            {
                // Each bound has 0.001 of slack around −0.8 and −0.3; the hand must reach exactly
                // (0.3, −0.3, 0.5) within 60 frames.
                Assert.InRange(hand.localPosition.y, -0.801f, -0.299f);
                return hand.localPosition == new Vector3(0.3f, -0.3f, 0.5f);
            }, 60, "draw");
        }

        [Fact]
        public void Job11_MobsSpawnWalkAndLightsReachThePlayer()
        {
            DungeonGenerator gen = Scene();
            CustomObject mob = Custom(0, "Monster", TileType.Corridor);
            mob.useChance = true;
            mob.scaledChance = 0.05f;
            UseObjects(mob);
            Generate(gen, "21");
            List<SpawnableMob> mobs = Placed<SpawnableMob>().ToList();
            Assert.NotEmpty(mobs);
            // The static spawnable mob count must equal the number of placed mobs.
            Assert.Equal(mobs.Count, DungeonGenerator.SpawnableMobCount);
            Assert.All(mobs, m =>
            {
                Assert.Equal("GlobalNavmap", m.transform.parent.name);
                Assert.True(m.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);
                Assert.Equal(Player, m.toFollow);
            });
            Dictionary<SpawnableMob, Vector3> start = mobs.ToDictionary(m => m, m => m.transform.position);
            Do("frames 70");
            // After 70 frames of movement each mob has an audio clip set.
            Assert.All(mobs, m => Assert.NotNull(m.GetComponent<AudioSource>().clip));
            // The mob that walked furthest faces the way it walked, and sees a player standing ahead.
            SpawnableMob walker = mobs.OrderByDescending(m => (m.transform.position - start[m]).magnitude).First();
            Vector3 walked = walker.transform.position - start[walker];
            walked.y = 0;
            // y is zeroed so the walk direction is horizontal; the player is placed 1.5 units
            // ahead of the walker's vision origin along it.
            Player.transform.position = walker.visionOrigin.transform.position + walked.normalized * 1.5f;
            Do("frames 2");
            // Seeing the player sets the agent's destination to the player's exact position.
            Assert.True(walker.GetComponent<UnityEngine.AI.NavMeshAgent>().destination == Player.transform.position);

            InteractiveTorch torch = Placed<InteractiveTorch>().First();
            // Stands one unit along the torch's forward, in front of it.
            WalkTo(gen, torch, torch.transform.rotation * Vector3.forward);
            Do("frames 10");
            Assert.True(LightLevelChecker.totalLightLevel > 0);
        }

        [Fact]
        public void Job12_DeathThenBackToTheMenu()
        {
            DungeonGenerator gen = Scene();
            Generate(gen, "3");
            Do("set GeneratorUILink.PlayerKilledFlag true");
            Do("frames 1");
            Assert.True(GameObject.Find("DeathCanvas") != null);
            // Player != null uses Unity's null comparison and is false when no object named Player
            // is found.
            Assert.False(Player != null);
            Assert.Null(GameObject.Find("MainMenu"));

            Do("click Map GeneratorUILink.ExitToMainMenu");
            Do("frames 1");
            Assert.True(GameObject.Find("MainMenu") != null);
            Assert.Null(GameObject.Find("DeathCanvas"));
            // Leaving to the menu also removes all of the generator's children and clears the
            // static kill flag, so later tests start with the player alive.
            Assert.Equal(0, gen.transform.childCount);
            Assert.False(GeneratorUILink.PlayerKilledFlag);
        }

        // Runs frames, giving the network threads time between them, until done.
        static void Until(Func<bool> done)
        {
            // Limited by 20 seconds of wall time rather than by frames, since the network threads
            // make progress in real time; the 2 ms sleeps give them turns.
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < end)
            {
                StandIn.Frame();
                System.Threading.Thread.Sleep(2);
            }
            // done is checked once more, so a timeout fails on the final state.
            Assert.True(done());
        }

        [Fact]
        public void Job13_LobbyNamesChatSeedAndStartGame()
        {
            // The host's scene, and the client's beside it (its map far off, as in a process of
            // its own).
            DungeonGenerator hostGen = Scene();
            // Runs the dungeon scene's setup a second time in the same world, so there are two
            // Maps; the one at index 1 is used as the client's.
            Program.Scenes["dungeon"]();
            Do("frames 1");
            DungeonGenerator clientGen = StandIn.FindAll("Map")[1].GetComponent<DungeonGenerator>();
            // This 1000 on x appears later as the offset between a host door and its mirror.
            clientGen.transform.position = new Vector3(1000, 0, 0);
            foreach (DungeonGenerator g in new[] { hostGen, clientGen })
            {
                // Both maps are set to 16 by 16 with one floor, so the same seed can give equal
                // tile data.
                g.width = g.height = 16;
                g.maxFloors = 1;
            }
            GeneratorMPLink host = hostGen.GetComponent<GeneratorMPLink>(), client = clientGen.GetComponent<GeneratorMPLink>();
            // Port 0 asks the OS for a free port; the listener stops at once so the host can bind
            // the same number.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            string port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();

            host.ServerPortField.text = port;
            host.Host();
            // 300 ms give the host's listener time to start before the client connects.
            System.Threading.Thread.Sleep(300);
            client.ClientIPField.text = "127.0.0.1";
            client.ClientPortField.text = port;
            client.Connect();
            try
            {
                // The default names are Host and Player, one per line with a trailing newline, and
                // both sides must show the same list.
                Until(() => host.hostPlayerList.text == "Host\nPlayer\n" && client.clientPlayerList.text == "Host\nPlayer\n");
                client.clientNameField.text = "Alice";
                client.ChangeName();
                host.hostNameField.text = "Bob";
                host.ChangeName();
                // Each side's name change must reach both lists, with the host's name first.
                Until(() => host.hostPlayerList.text == "Bob\nAlice\n" && client.clientPlayerList.text == "Bob\nAlice\n");
                client.clientChatInput.text = "hello";
                client.SendChatMessage();
                // The chat line starts with the sender's name and " : ", and both chat boxes must
                // end up with identical text.
                Until(() => host.serverChatBox.text.StartsWith("Alice : ") && host.serverChatBox.text.Contains("hello") && client.clientChatBox.text == host.serverChatBox.text);
                host.seedField.text = "4242";
                host.SetSeed();
                // The seed must reach the client's game parameter text.
                Until(() => client.clientGameParams.text == "Map Seed : 4242\n");

                // Both peers share this process's statics (DungeonGenerator.rand), so the client
                // builds after the host, as a process of its own would.
                clientGen.gameObject.SetActive(false);
                // The host builds while the client's object is inactive; the client is activated
                // only after the host has finished.
                host.StartGame();
                Until(() => hostGen.generationCompleted);
                clientGen.gameObject.SetActive(true);
                Until(() => clientGen.generationCompleted && client.client.gameStarted);
                Assert.Equal(4242, clientGen.seed);
                // With the same seed, both peers must hold the same tiles.
                Assert.Equal(hostGen.m.data, clientGen.m.data);
                GameObject clientPlayer = client.playerObject;
                // The server's player2 must follow the client's player to within 0.01.
                Until(() => (host.server.player2.transform.position - clientPlayer.transform.position).magnitude < 0.01f);

                // A door the host opens opens on the client.
                DoorOpener door = Reach<DoorOpener>(hostGen, (d, a) => a.currentDoor == d && !d.IsLocked && a.currentTorch == null && a.currentSpawner == null);
                Press("F");
                Assert.True(door.IsOpen);
                // iobjects is indexed by network ID; the mirror stands at the same place shifted
                // by the client map's offset of 1000 on x.
                DoorOpener mirror = (DoorOpener)clientGen.iobjects[door.GetNetworkID()];
                Assert.Equal(door.transform.position + new Vector3(1000, 0, 0), mirror.transform.position);
                Until(() => mirror.IsOpen);
            }
            finally
            {
                // Ends the busy send loops as their own code does (running cleared), closing no
                // socket under a blocked receive; the blocked threads are left to the process's end.
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                // running is private, so reflection sets it on both the Client and the Server.
                typeof(Client).GetField("running", flags).SetValue(client.client, false);
                typeof(Server).GetField("running", flags).SetValue(host.server, false);
                // Background threads do not keep the process alive after the tests end.
                client.client.tcpInThread.IsBackground = true;
                host.server.connectionListenerThread.IsBackground = true;
            }
        }

        [Fact]
        public void Job14_TranslationPreviewBoxAndClear()
        {
            Scene();
            // With IsPlaying false, the translation editor is driven outside play mode.
            Do("set StandIn.IsPlaying false");
            Do("set VisualTranslationEditor.active true");
            Do("set VisualTranslationEditor.currentTranslation 0,-1,0.5");
            Do("call VisualTranslationEditor.Initiate TranslationPreview");
            Transform preview = GameObject.Find("TranslationPreview").transform;
            // Seven children: per the scale checks below, indices 2 to 5 are walls, and index 6 is
            // the chest clone placed at the translation.
            Assert.Equal(7, preview.childCount);
            Assert.Equal(new Vector3(0, -1.5f, 0), preview.GetChild(0).localPosition);
            Assert.Equal(new Vector3(0, 0, 1.5f), preview.GetChild(4).localPosition);
            Assert.Equal("Chest(Clone)", preview.GetChild(6).name);
            Assert.Equal(new Vector3(0, -1, 0.5f), preview.GetChild(6).localPosition);
            Do("call VisualTranslationEditor.Clear");
            // Clear removes every child of the preview.
            Assert.Equal(0, preview.childCount);

            // The side walls, turned about z, span the node's height along their x; the front
            // and back walls, turned about x, along their z.
            Do("set VisualTranslationEditor.nodeSize 2,4,6");
            Do("call VisualTranslationEditor.Initiate TranslationPreview");
            for (int i = 2; i < 4; i++)
            {
                Assert.Equal(new Vector3(0.4f, 1, 0.6f), preview.GetChild(i).localScale);
            }
            for (int i = 4; i < 6; i++)
            {
                Assert.Equal(new Vector3(0.2f, 1, 0.4f), preview.GetChild(i).localScale);
            }
        }

        [Fact]
        public void Job24_NavmeshBuiltFromTheDungeonsNavmaps()
        {
            DungeonGenerator gen = Scene();
            Generate(gen, "6");
            Transform navmap = gen.GlobalNavmap.transform;
            // Iterating a Transform yields its direct children, so this counts the children of
            // GlobalNavmap named Navmap.
            int navmaps = navmap.Cast<Transform>().Count(t => t.name == "Navmap");
            Assert.True(navmaps > 0);
            // The builder's NavMeshData is private and is read through the field m_NavMesh by
            // reflection.
            var data = (UnityEngine.AI.NavMeshData)typeof(LocalNavMeshBuilder).GetField("m_NavMesh", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(navmap.GetComponent<LocalNavMeshBuilder>());
            // Expects one build source per navmap.
            Assert.Equal(navmaps, data.sourceCount);
            foreach (Vector3 t in gen.getNonEmptyTiles())
            {
                // A zero-size Bounds intersects only when its point lies within or on the source
                // bounds, so every non-empty tile's node centre must be inside the built area.
                Assert.True(data.sourceBounds.Intersects(new Bounds(gen.getNodeCenter((int)t.x, (int)t.y, (int)t.z), Vector3.zero)));
            }
        }
    }
}
