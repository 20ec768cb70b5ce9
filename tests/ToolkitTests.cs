/*
 * Checks the dungeon toolkit piece by piece, without building the host's scene. It covers the
 * seeded legacy generator and its save format, tile-group matching, turned neighbour patterns,
 * MapHolder and Model round trips through temporary files, and the shipped settings and colour
 * files. It also covers item pickup with the network state that follows it, and the navmesh
 * builder's sources and bounds. Tests that make scene objects call Engine first, so each starts
 * from a reset engine reading the repository's Assets. Static fields a test depends on, such as
 * DungeonGenerator.rand and NavMeshSourceTag.m_Meshes, are set or cleared inside that test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NavmeshScripts;
using ProceduralDungeonToolkit.Multiplayer;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using ProceduralDungeonToolkit.Scripts;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;
using static Tests.TestHost;

namespace Tests
{
    public class ToolkitTests
    {
        /// <summary>
        /// Ends in a slash, so a file name is appended directly, as with Settings.txt.
        /// </summary>
        static readonly string SavedData = Assets + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/";

        /// <summary>
        /// Takes the first three steps of TestHost.Scene but runs no scene and no frame. It must
        /// come before any GameObject is made, so earlier tests' objects are gone and data lookups
        /// read from the repository.
        /// </summary>
        static void Engine()
        {
            StandIn.Reset();
            StandIn.LogToConsole = false;
            StandIn.DataPath = Assets;
        }

        // Job 1: the legacy generator, as DungeonGenerator.GenerateTileMap runs it.
        [Fact]
        public void LegacyGeneratorRepeatsItsSeedAndHoldsSpawnAndCorridors()
        {
            // Both generators get the same arguments and seed 1234, so their maps must be equal.
            // Assert.Equal compares the two arrays element by element.
            MapGeneratorV1 a = new MapGeneratorV1(40, 1234, 3, 1, 1, 1, 1);
            a.generateMap(2, 2);
            MapGeneratorV1 b = new MapGeneratorV1(40, 1234, 3, 1, 1, 1, 1);
            b.generateMap(2, 2);
            Assert.Equal(a.map, b.map);
            // Cast flattens the three-dimensional map, so Contains and Count see every tile on
            // every level.
            List<TileType> tiles = a.map.Cast<TileType>().ToList();
            Assert.Contains(TileType.Spawn, tiles);
            Assert.Contains(TileType.Corridor, tiles);

            // Saved and loaded back, the map is the generator's own, and clear empties it.
            string path = Path.GetTempFileName();
            // Besides the map, the file gets the width 40, seed 1234 and roomsize 3. loaded is
            // built with no arguments, so its map can only come from the file.
            a.saveMap(path, a.map, 40, 1234, 3);
            MapGeneratorV1 loaded = new MapGeneratorV1();
            loaded.loadMap(path);
            File.Delete(path);
            Assert.Equal(a.map, loaded.map);
            loaded.clear();
            Assert.All(loaded.map.Cast<TileType>(), t => Assert.Equal(TileType.Empty, t));

            // With a spread of 1, a room is roomsize tiles each way from its entrance: 7 by 7 for
            // roomsize 3, less the 3 by 3 around the corridor tile beside the entrance. Corridors
            // end at once (end chance 18), so the entrance placed here is the only one.
            MapGeneratorV1 c = new MapGeneratorV1(40, 1234, 1, 18, 1, 1, 1);
            // The corridor sits directly below the entrance at (10, 10) on level 0. The 3 by 3
            // around it covers x 9 to 11 and y 8 to 10, so 49 - 9 = 40 tiles are room or chest.
            c.map[0, 10, 9] = TileType.Corridor;
            c.map[0, 10, 10] = TileType.Entrance;
            c.generateMap(1, 3);
            Assert.Equal(40, c.map.Cast<TileType>().Count(t => t == TileType.Room || t == TileType.Chest));
            // Row y 13 lies outside the excluded 3 by 3 (y 8 to 10), so all seven tiles from x 7
            // to 13 must be room or chest.
            for (int x = 7; x <= 13; x++)
            {
                Assert.Contains(c.map[0, x, 13], new[] { TileType.Room, TileType.Chest });
            }
        }

        [Fact]
        public void TileGroupsMatchTheirMembersOnly()
        {
            // Group values match their members, while a plain type matches only itself, so Room
            // does not match Room2. NOREQUIREMENT matches even ERROR.
            Assert.True(TileTypeUtils.IsTileTypeMatching(TileType.ANYROOM, TileType.Room_RaisedStairs));
            Assert.False(TileTypeUtils.IsTileTypeMatching(TileType.ANYROOM, TileType.Corridor));
            Assert.True(TileTypeUtils.IsTileTypeMatching(TileType.WALKABLE, TileType.Stairs));
            Assert.False(TileTypeUtils.IsTileTypeMatching(TileType.WALKABLE, TileType.Empty));
            Assert.False(TileTypeUtils.IsTileTypeMatching(TileType.ANYENTRANCE_NOT_SECRET, TileType.SecretEntrance));
            Assert.True(TileTypeUtils.IsTileTypeMatching(TileType.NOREQUIREMENT, TileType.ERROR));
            Assert.False(TileTypeUtils.IsTileTypeMatching(TileType.Room, TileType.Room2));
            Assert.True(TileTypeUtils.IsTileTypeMatching(TileType.WALKABLE_NOT_ROOM, TileType.Corridor));
            Assert.False(TileTypeUtils.IsTileTypeMatching(TileType.WALKABLE_NOT_ROOM, TileType.ToiletRoom));
        }

        // Job 4: a turned pattern must require at each turned offset what the northbound pattern
        // requires at the offset, by DungeonGenerator's own offset turns (1806-1826): southbound
        // (x, y) -> (-x, -y), eastbound (y, -x), westbound (-y, x); north is y+1.
        [Fact]
        public void TurnedPatternsFollowTheGeneratorsOffsetTurns()
        {
            // Each neighbour holds a different type, so a mix-up between any two positions fails.
            // The offsets 1 and 2 differ, so a swap of them would show.
            NeighborRequirements north = new NeighborRequirements() { north = TileType.Corridor, northeast = TileType.Room, east = TileType.Room2,
                southeast = TileType.Chest, south = TileType.Stairs, southwest = TileType.Spawn, west = TileType.Ending, northwest = TileType.Entrance,
                center = TileType.BossRoom, xOffset = 1, yOffset = 2 };
            // The turns come in the order south, east, west, matching t 0 to 2 below. For example,
            // the east turn sends north (0, 1) to (1, 0), so the eastbound pattern's east must be
            // Corridor.
            System.Func<int, int, int[]>[] turns = { (x, y) => new[] { -x, -y }, (x, y) => new[] { y, -x }, (x, y) => new[] { -y, x } };
            for (int t = 0; t < 3; t++)
            {
                // The pattern is cloned each time, so every turn starts from the northbound
                // pattern and not from the previous turn's result.
                NeighborRequirements r = (NeighborRequirements)north.Clone();
                if (t == 0) r.initSouthboundVariant();
                if (t == 1) r.initEastboundVariant();
                if (t == 2) r.initWestboundVariant();
                for (int x = -1; x <= 1; x++)
                {
                    for (int y = -1; y <= 1; y++)
                    {
                        int[] turned = turns[t](x, y);
                        Assert.Equal(At(north, x, y), At(r, turned[0], turned[1]));
                    }
                }
                // Turning moves the neighbour requirements but must leave xOffset and yOffset at 1
                // and 2.
                Assert.Equal(new[] { 1, 2 }, new int[] { r.xOffset, r.yOffset });
            }
        }

        /// <summary>
        /// The grid's first index runs west to east as x + 1, and its second runs south to north as
        /// y + 1. So At(r, 1, 1) reads grid[2, 2], the northeast field.
        /// </summary>
        private static TileType At(NeighborRequirements r, int x, int y)
        {
            TileType[,] grid = { { r.southwest, r.west, r.northwest }, { r.south, r.center, r.north }, { r.southeast, r.east, r.northeast } };
            return grid[x + 1, y + 1];
        }

        // Jobs 3 and 5: what saveMap writes, LoadMap and LoadMapFromString read back.
        [Fact]
        public void SavedMapReadsBackWithItsTriggers()
        {
            // The array dimensions are levels, width and height, matching the 4, 3, 2 passed to
            // saveMap. The Spawn tile sits in the last cell each way, at the far edge of the map.
            TileType[,,] data = new TileType[2, 4, 3];
            data[1, 3, 2] = TileType.Spawn;
            data[0, 1, 0] = TileType.BossRaised;
            List<PGTrigger> triggers = new List<PGTrigger>() { new PGTrigger(new Vector3(3, 2, 1), Orientation.Westbound, PGTrigger.TYPE_ADDCORRIDOR, false) };
            string path = Path.GetTempFileName();
            new MapHolder().saveMap(path, data, 4, 3, 2, 77, triggers);
            // Both readers parse the same file text and must agree on the map, the sizes, the seed
            // and the one trigger.
            foreach (MapHolder m in new[] { MapHolder.LoadMap(path), MapHolder.LoadMapFromString(File.ReadAllText(path)) })
            {
                Assert.Equal(data, m.data);
                Assert.Equal(new[] { 4, 3, 2, 77 }, new[] { m.width, m.height, m.levels, m.seed });
                PGTrigger t = Assert.Single(m.triggers);
                Assert.Equal(new object[] { 3f, 2f, 1f, Orientation.Westbound, PGTrigger.TYPE_ADDCORRIDOR, false }, new object[] { t.pos.x, t.pos.y, t.pos.z, t.orientation, t.type, t.iexec });
            }
            // A map saved with null triggers must read back with null, not with an empty list.
            new MapHolder().saveMap(path, data, 4, 3, 2, 77, null);
            Assert.Null(MapHolder.LoadMap(path).triggers);
            File.Delete(path);
        }

        [Fact]
        public void ExportedModelImportsEqual()
        {
            // anchorY is never set, so it must come back as 0.
            Model model = new Model() { type = "Hall", width = 3, height = 2, levels = 1, anchorX = 1, anchorLevel = 0, data = new TileType[1, 3, 2] };
            model.data[0, 1, 0] = TileType.Entrance;
            model.data[0, 2, 1] = TileType.Room;
            string path = Path.GetTempFileName();
            Model.ExportToFile(model, path);
            Model back = Model.ImportFromFile(path);
            File.Delete(path);
            Assert.Equal(new object[] { "Hall", 3, 2, 1, 1, 0, 0 }, new object[] { back.type, back.width, back.height, back.levels, back.anchorX, back.anchorY, back.anchorLevel });
            Assert.Equal(model.data, back.data);
        }

        // Issue 8: the shipped Settings.txt loads (from the file and through Resources, with the
        // model list's model found through Model's Resources fallback) and saves back the same.
        [Fact]
        public void ShippedSettingsLoadAndSaveBackUnchanged()
        {
            Engine();
            DungeonGenerator g = new GameObject("Map").AddComponent<DungeonGenerator>();
            // The model list is loaded before the settings, which name a model (SmallRoom, checked
            // at the end).
            g.LoadModelList(true);
            string saved = Path.GetTempFileName();
            // With false, the settings file is read by its path, and with true it goes through
            // Resources. Each pass overwrites the saved file, which must then match the shipped
            // text exactly.
            foreach (bool fromResources in new[] { false, true })
            {
                g.loadSettingsFile(SavedData + "Settings.txt", fromResources);
                g.saveSettings(saved);
                Assert.Equal(File.ReadAllText(SavedData + "Settings.txt"), File.ReadAllText(saved));
            }
            File.Delete(saved);
            Assert.Equal(new[] { "SmallRoom" }, g.v2GenerationRequirements.maximumModelRequirements.Keys.ToArray());
        }

        [Fact]
        public void ShippedMapColorsAreTheDefaults()
        {
            Engine();
            DrawMap.LoadTypeColors();
            Dictionary<TileType, Color> shipped = DrawMap.typeColors;
            DrawMap.LoadDefaultColors();
            // Comparing the key collections checks their order as well as their members.
            Assert.Equal(DrawMap.typeColors.Keys, shipped.Keys);
            // The file holds each component with seven digits (yellow's 0.92156863 as 0.9215686).
            foreach (KeyValuePair<TileType, Color> c in DrawMap.typeColors)
            {
                Color s = shipped[c.Key];
                // The four absolute differences are summed and must stay under 1e-6. Yellow's gap
                // of 0.92156863 - 0.9215686, about 3e-8, passes.
                Assert.True(System.Math.Abs(c.Value.r - s.r) + System.Math.Abs(c.Value.g - s.g) + System.Math.Abs(c.Value.b - s.b) + System.Math.Abs(c.Value.a - s.a) < 1e-6, c.Key.ToString());
            }
        }

        // Job 8: the player walks into an item's trigger, the prompt names the item, F puts it in
        // the inventory; its state travels in the object-state packet and, applied on another
        // peer's spawner, removes the item there without giving it.
        [Fact]
        public void ItemPickedUpWithFReachesTheInventoryAndTheOtherPeer()
        {
            Engine();
            // A fixed seed makes whatever item spawning draws from DungeonGenerator.rand repeat
            // from run to run.
            DungeonGenerator.rand = new System.Random(5);
            new GameObject("Map").AddComponent<DungeonGenerator>().customItems = new[] { new CustomItem() { type = "Gold Key", pickupable = true } };

            GameObject player = new GameObject("Player");
            // The player stays inactive while its components and their references are set, and is
            // switched on only once all are in place.
            player.SetActive(false);
            player.AddComponent<BoxCollider>();
            player.AddComponent<Rigidbody>().isKinematic = true;
            player.AddComponent<PlayerActionManager>().promptObj = new GameObject("Prompt").AddComponent<Text>().gameObject;
            player.AddComponent<PlayerInventory>().lamp = new GameObject("Lamp").AddComponent<Light>();
            // At x 20 the player is away from both spawners (at 0 and -20), so no spawner is
            // current until it moves.
            player.transform.position = new Vector3(20, 0, 0);
            player.SetActive(true);

            CustomItemSpawner here = Spawner(player, Vector3.zero);
            CustomItemSpawner there = Spawner(player, new Vector3(-20, 0, 0));
            CustomItemSpawner.SpawnItems();
            StandIn.Frames(3);
            PlayerActionManager actions = player.GetComponent<PlayerActionManager>();
            Assert.Null(actions.currentSpawner);

            player.transform.position = Vector3.zero;
            StandIn.Frames(3);
            Assert.Same(here, actions.currentSpawner);
            Assert.Equal("(F) - Pick up Gold Key", actions.promptObj.GetComponent<Text>().text);

            // F is tapped while the player stands in the trigger of the spawner at the origin.
            StandIn.Tap(KeyCode.F);
            StandIn.Frames(3);
            Assert.Equal(1, player.GetComponent<PlayerInventory>().goldKeys);
            Assert.Null(actions.currentSpawner);

            Packet p = PacketManager.DecompilePacket(new Packet(PacketManager.GetIObjectStatePacket(1, 0, here.GetNetworkState()).rawdata));
            Assert.Equal(InteractiveObjectState.STATE_ITEM, p.IOBJSTATE_STATE.type);
            there.ApplyNetworkState(p.IOBJSTATE_STATE);
            // After the state is applied, standing in the other spawner's trigger offers nothing,
            // and the key count stays at 1.
            player.transform.position = new Vector3(-20, 0, 0);
            StandIn.Frames(3);
            Assert.Null(actions.currentSpawner);
            Assert.Equal(1, player.GetComponent<PlayerInventory>().goldKeys);
        }

        /// <summary>
        /// Builds a spawner with a child trigger box at its own position. It is kept inactive until
        /// the player and trigger references are set.
        /// </summary>
        static CustomItemSpawner Spawner(GameObject player, Vector3 at)
        {
            GameObject go = new GameObject("ItemSpawner");
            go.SetActive(false);
            go.transform.position = at;
            GameObject zone = new GameObject("Trigger");
            zone.transform.parent = go.transform;
            zone.transform.localPosition = Vector3.zero;
            zone.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<InteractiveObject>();
            CustomItemSpawner s = go.AddComponent<CustomItemSpawner>();
            s.playerObj = player;
            s.trigger = zone.AddComponent<TriggerManager>();
            go.SetActive(true);
            return s;
        }

        // Job 24: the builder collects the tagged meshes (not untagged ones, nor a tag without a
        // mesh) and updates its navmesh over the dungeon's bounds.
        [Fact]
        public void NavMeshBuilderCollectsTheTaggedSourcesOverTheDungeon()
        {
            Engine();
            // m_Meshes is static, so it is cleared here to keep tags added by other tests out of
            // the count.
            NavMeshSourceTag.m_Meshes.Clear();
            DungeonGenerator g = new GameObject("Map").AddComponent<DungeonGenerator>();
            // The map is moved to x 100 so the offset shows in the bounds: (-15 + 12) / 2 = -1.5,
            // plus 100, gives 98.5, while z keeps its -1.5.
            g.transform.position = new Vector3(100, 0, 0);
            // The map is 10 by 6 with 2 levels, all Empty; only its size feeds the bounds.
            g.m = new MapHolder(new TileType[2, 10, 6], 10, 6, 2, 0);
            GameObject navmap = new GameObject("GlobalNavmap");
            LocalNavMeshBuilder builder = navmap.AddComponent<LocalNavMeshBuilder>();
            // Pieces 0 and 1 are tagged and have a mesh. Piece 2 has a mesh but no tag, and piece
            // 3 a tag but no mesh, which leaves two sources.
            for (int i = 0; i < 4; i++)
            {
                GameObject piece = new GameObject("Navmap");
                piece.transform.parent = navmap.transform;
                piece.AddComponent<MeshFilter>().sharedMesh = i == 3 ? null : new Mesh();
                if (i != 2)
                {
                    piece.AddComponent<NavMeshSourceTag>();
                }
            }
            builder.UpdateNavMesh(false);
            // m_NavMesh is private, so it is read through reflection.
            NavMeshData data = (NavMeshData)typeof(LocalNavMeshBuilder).GetField("m_NavMesh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(builder);
            Assert.Equal(2, data.sourceCount);
            // Nodes 3 apart, centred: x from -15 to 12, y at 2 and 7, z from -9 to 6.
            Assert.Equal(new Vector3(98.5f, 4.5f, -1.5f), data.sourceBounds.center);
        }
    }
}
