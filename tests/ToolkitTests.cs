using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProceduralDungeonToolkit.Scripts;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ToolkitTests
    {
        // Job 1: the legacy generator, as DungeonGenerator.GenerateTileMap runs it.
        [Fact]
        public void LegacyGeneratorRepeatsItsSeedAndHoldsSpawnAndCorridors()
        {
            MapGeneratorV1 a = new MapGeneratorV1(40, 1234, 3, 1, 1, 1, 1);
            a.generateMap(2, 2);
            MapGeneratorV1 b = new MapGeneratorV1(40, 1234, 3, 1, 1, 1, 1);
            b.generateMap(2, 2);
            Assert.Equal(a.map, b.map);
            List<TileType> tiles = a.map.Cast<TileType>().ToList();
            Assert.Contains(TileType.Spawn, tiles);
            Assert.Contains(TileType.Corridor, tiles);
        }

        [Fact]
        public void TileGroupsMatchTheirMembersOnly()
        {
            Assert.True(TileTypeUtils.IsTileTypeMatching(TileType.ANYROOM, TileType.Room_RaisedStairs));
            Assert.False(TileTypeUtils.IsTileTypeMatching(TileType.ANYROOM, TileType.Corridor));
            Assert.True(TileTypeUtils.IsTileTypeMatching(TileType.WALKABLE, TileType.Stairs));
            Assert.False(TileTypeUtils.IsTileTypeMatching(TileType.WALKABLE, TileType.Empty));
            Assert.False(TileTypeUtils.IsTileTypeMatching(TileType.ANYENTRANCE_NOT_SECRET, TileType.SecretEntrance));
            Assert.True(TileTypeUtils.IsTileTypeMatching(TileType.NOREQUIREMENT, TileType.ERROR));
            Assert.False(TileTypeUtils.IsTileTypeMatching(TileType.Room, TileType.Room2));
        }

        // Job 4: a turned pattern must require at each turned offset what the northbound pattern
        // requires at the offset, by DungeonGenerator's own offset turns (1806-1826): southbound
        // (x, y) -> (-x, -y), eastbound (y, -x), westbound (-y, x); north is y+1.
        [Fact]
        public void TurnedPatternsFollowTheGeneratorsOffsetTurns()
        {
            NeighborRequirements north = new NeighborRequirements() { north = TileType.Corridor, northeast = TileType.Room, east = TileType.Room2,
                southeast = TileType.Chest, south = TileType.Stairs, southwest = TileType.Spawn, west = TileType.Ending, northwest = TileType.Entrance,
                center = TileType.BossRoom, xOffset = 1, yOffset = 2 };
            System.Func<int, int, int[]>[] turns = { (x, y) => new[] { -x, -y }, (x, y) => new[] { y, -x }, (x, y) => new[] { -y, x } };
            for (int t = 0; t < 3; t++)
            {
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
                Assert.Equal(new[] { 1, 2 }, new int[] { r.xOffset, r.yOffset });
            }
        }

        private static TileType At(NeighborRequirements r, int x, int y)
        {
            TileType[,] grid = { { r.southwest, r.west, r.northwest }, { r.south, r.center, r.north }, { r.southeast, r.east, r.northeast } };
            return grid[x + 1, y + 1];
        }

        // Jobs 3 and 5: what saveMap writes, LoadMap and LoadMapFromString read back.
        [Fact]
        public void SavedMapReadsBackWithItsTriggers()
        {
            TileType[,,] data = new TileType[2, 4, 3];
            data[1, 3, 2] = TileType.Spawn;
            data[0, 1, 0] = TileType.BossRaised;
            List<PGTrigger> triggers = new List<PGTrigger>() { new PGTrigger(new Vector3(3, 2, 1), Orientation.Westbound, PGTrigger.TYPE_ADDCORRIDOR, false) };
            string path = Path.GetTempFileName();
            new MapHolder().saveMap(path, data, 4, 3, 2, 77, triggers);
            foreach (MapHolder m in new[] { MapHolder.LoadMap(path), MapHolder.LoadMapFromString(File.ReadAllText(path)) })
            {
                Assert.Equal(data, m.data);
                Assert.Equal(new[] { 4, 3, 2, 77 }, new[] { m.width, m.height, m.levels, m.seed });
                PGTrigger t = Assert.Single(m.triggers);
                Assert.Equal(new object[] { 3f, 2f, 1f, Orientation.Westbound, PGTrigger.TYPE_ADDCORRIDOR, false }, new object[] { t.pos.x, t.pos.y, t.pos.z, t.orientation, t.type, t.iexec });
            }
            new MapHolder().saveMap(path, data, 4, 3, 2, 77, null);
            Assert.Null(MapHolder.LoadMap(path).triggers);
            File.Delete(path);
        }

        [Fact]
        public void ExportedModelImportsEqual()
        {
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
    }
}
