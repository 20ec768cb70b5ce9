/*
 * Exercises MapGeneratorV2 through xUnit facts: a shared helper builds a seeded map from one fixed
 * argument list, and each test then checks a later step on that map's data array. The steps
 * checked are the seed's repeatability and connectivity after clearInaccessibleAreas,
 * removeAllDeadends, the requirement bounds and the MapInfo read back after generation, and
 * trigger carving on a map saved and reloaded from disk. The static MapGeneratorV2.requirements is
 * set just around one Generate call and put back to null right after, so other tests generate
 * without bounds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProceduralDungeonToolkit.Scripts;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GeneratorV2Tests
    {
        // generateMap as DungeonGenerator.GenerateTileMap calls it, on three levels with stairs,
        // rooms, tall rooms, large corridors and corridors grown from rooms.
        static MapGeneratorV2 Generate(int seed, List<Model> models = null, float largeCorridors = 0.1f)
        {
            MapGeneratorV2 g = new MapGeneratorV2(seed, 50, 50, 3, models);
            // models != null turns its flag on only for a call that passes models; largeCorridors
            // is forwarded second to last, 0.1 unless a test passes another share.
            g.generateMap(true, true, true, true, 25, 25, 0.1f, 0.1f, 0.02f, 0.1f, 0.05f, 1, false, false, true, true,
                models != null, false, 0.3f, PScale.NoScalingDefault(), 40, TileType.Ending, 0, 0, false, 0.3f, 0.3f,
                2, 2, 2, 2, largeCorridors, 0.2f);
            return g;
        }

        static List<TileType> Tiles(MapGeneratorV2 g)
        {
            // data is indexed [level, x, y]; Cast walks the multidimensional array in row-major
            // order and flattens every level into one list for counting.
            return g.data.Cast<TileType>().ToList();
        }

        // Job 2: the same seed gives the same map and another seed another. The map holds one
        // Spawn, the Ending, rooms and stairs; after clearInaccessibleAreas the spawn reaches
        // every filled tile through the six neighbours, as DungeonGenerator's flood search does,
        // and a stray tile is gone. Every corridor is large here, so its turns are crossed too.
        [Fact]
        public void SeedRepeatsTheMapAndTheSpawnReachesEveryTile()
        {
            MapGeneratorV2 a = Generate(29, null, 1);
            // Assert.Equal compares the two arrays element by element, so a single differing tile
            // between two seed 29 runs fails it.
            Assert.Equal(a.data, Generate(29, null, 1).data);
            Assert.NotEqual(a.data, Generate(30, null, 1).data);
            List<TileType> tiles = Tiles(a);
            Assert.Equal(1, tiles.Count(t => t == TileType.Spawn));
            Assert.Contains(TileType.Ending, tiles);
            Assert.Contains(TileType.Stairs, tiles);
            Assert.True(tiles.Contains(TileType.Room) || tiles.Contains(TileType.Room2));

            // Fills the corner of level 0 with a corridor tile that the test treats as stray; the
            // next assertions expect clearInaccessibleAreas to empty it.
            a.data[0, 0, 0] = TileType.Corridor;
            a.clearInaccessibleAreas();
            // The holder reads the same [level, x, y] layout, which the search below indexes
            // through m.data and m.outOfBounds.
            MapHolder m = MapGeneratorV2.ToMapHolder(a.data, a.width, a.height, a.levels, MapGeneratorV2.seed);
            Assert.Equal(TileType.Empty, m.data[0, 0, 0]);
            HashSet<(int, int, int)> seen = new HashSet<(int, int, int)>();
            Queue<(int x, int y, int l)> work = new Queue<(int, int, int)>();
            // Every Spawn becomes a start point, though the count above allows just one.
            for (int l = 0; l < m.levels; l++)
                for (int x = 0; x < m.width; x++)
                    for (int y = 0; y < m.height; y++)
                        if (m.data[l, x, y] == TileType.Spawn) work.Enqueue((x, y, l));
            while (work.Count > 0)
            {
                var p = work.Dequeue();
                // outOfBounds is tested first, so the short-circuiting || never indexes data
                // outside the map; seen.Add fails for a tile already visited, which keeps the
                // queue finite although neighbours are enqueued without checks.
                if (m.outOfBounds(p.x, p.y, p.l) || m.data[p.l, p.x, p.y] == TileType.Empty || !seen.Add(p)) continue;
                work.Enqueue((p.x + 1, p.y, p.l));
                work.Enqueue((p.x - 1, p.y, p.l));
                work.Enqueue((p.x, p.y + 1, p.l));
                work.Enqueue((p.x, p.y - 1, p.l));
                // Up and down are tried from any filled tile, not only from stairs.
                work.Enqueue((p.x, p.y, p.l + 1));
                work.Enqueue((p.x, p.y, p.l - 1));
            }
            // tiles was counted before the stray tile was planted, so equality also needs
            // clearInaccessibleAreas to have removed nothing else and the generated map to have
            // been connected already.
            Assert.Equal(tiles.Count(t => t != TileType.Empty), seen.Count);
        }

        // A corridor end is a corridor tile with at most one filled neighbour on its level.
        [Fact]
        public void RemoveAllDeadendsLeavesNoCorridorEnd()
        {
            MapGeneratorV2 g = Generate(7);
            // Seed 0 is passed only as the holder's seed here. ends(before) is evaluated after
            // removeAllDeadends, so the first assertion expects this holder to keep the tiles as
            // they were.
            MapHolder before = MapGeneratorV2.ToMapHolder(g.data, g.width, g.height, g.levels, 0);
            g.removeAllDeadends();
            MapHolder after = MapGeneratorV2.ToMapHolder(g.data, g.width, g.height, g.levels, 0);
            System.Func<MapHolder, int> ends = m =>
            {
                int n = 0;
                for (int l = 0; l < m.levels; l++)
                    for (int x = 0; x < m.width; x++)
                        for (int y = 0; y < m.height; y++)
                        {
                            TileNeighborhood t = m.getNeighbors3D(x, y, l);
                            // ERROR counts like Empty as no neighbour: a corridor with a single
                            // west neighbour counts one and is an end, and a corridor with none is
                            // one as well.
                            if (t.center == TileType.Corridor && new[] { t.north, t.south, t.east, t.west }.Count(s => s != TileType.Empty && s != TileType.ERROR) <= 1) n++;
                        }
                return n;
            };
            Assert.True(ends(before) > 0);
            Assert.Equal(0, ends(after));
            // Spawn and Ending must outlast the removal.
            Assert.Contains(TileType.Spawn, Tiles(g));
            Assert.Contains(TileType.Ending, Tiles(g));
        }

        // The requirements loop compares currentMapInfo with the bounds (-1 is none); a model
        // type stops being placed at its maximum.
        [Fact]
        public void RequirementsBoundTilesEndDistanceAndModels()
        {
            // A one-level 3 by 3 block; anchorX 1 and anchorY 0 are passed as given.
            Model block = new Model() { type = "vault", width = 3, height = 3, levels = 1, anchorX = 1, anchorY = 0, data = new TileType[1, 3, 3] };
            // i / 3 and i % 3 cover each cell once, for example i = 5 writes [0, 1, 2].
            foreach (int i in Enumerable.Range(0, 9)) block.data[0, i / 3, i % 3] = TileType.BossRoom;
            GenerationRequirements req = new GenerationRequirements(new List<Model>() { block });
            req.maximumModelRequirements["vault"] = 1;
            MapGeneratorV2.requirements = req;
            MapGeneratorV2 g = Generate(11, new List<Model>() { block });
            MapGeneratorV2.requirements = null;
            // currentMapInfo is static too and holds what the last Generate measured.
            MapGeneratorV2.MapInfo info = MapGeneratorV2.currentMapInfo;
            // Nine BossRoom tiles are one full placement of the block, and the maximum of 1 kept a
            // second from being placed.
            Assert.Equal(9, Tiles(g).Count(t => t == TileType.BossRoom));
            Assert.Equal(1, info.modelTypeCount["vault"]);
            Assert.Equal(Tiles(g).Count(t => t != TileType.Empty), info.tilecount);
            Assert.True(info.endDistance > 0);

            // Null requirements are met by any info.
            Assert.True(MapGeneratorV2.MapRequirementsMet(info, null));
            Assert.True(MapGeneratorV2.MapRequirementsMet(info, req));
            req.minimumTileCount = info.tilecount;
            req.maxEndDistance = info.endDistance;
            // A minimum and a maximum equal to the measured value both pass, so the bounds are
            // inclusive.
            Assert.True(MapGeneratorV2.MapRequirementsMet(info, req));
            req.maximumTileCount = info.tilecount - 1;
            Assert.False(MapGeneratorV2.MapRequirementsMet(info, req));
            // Each bound is put back before the next is tightened, so each false result comes from
            // one bound alone.
            req.maximumTileCount = -1;
            req.minEndDistance = info.endDistance + 1;
            Assert.False(MapGeneratorV2.MapRequirementsMet(info, req));
            req.minEndDistance = -1;
            // One vault was placed, below a minimum of 2.
            req.minimumModelRequirements["vault"] = 2;
            Assert.False(MapGeneratorV2.MapRequirementsMet(info, req));
        }

        // Job 3: a saved map's corridor triggers are carved from the trigger's tile on, into a
        // copy: the loaded tiles stay as they were for the next try.
        [Fact]
        public void SavedMapTriggersAreCarvedIntoACopy()
        {
            // One level of 20 by 20, indexed [level, x, y]: Spawn at (5, 10) with a corridor east
            // of it at (6, 10).
            TileType[,,] tiles = new TileType[1, 20, 20];
            tiles[0, 5, 10] = TileType.Spawn;
            tiles[0, 6, 10] = TileType.Corridor;
            List<PGTrigger> triggers = new List<PGTrigger>()
            {
                new PGTrigger(new Vector3(7, 10, 0), Orientation.Eastbound, PGTrigger.TYPE_ADDCORRIDOR, false),
                new PGTrigger(new Vector3(5, 10, 0), Orientation.Southbound, PGTrigger.TYPE_ADDSECRETCORRIDOR, false)
            };
            // Saving and loading through a temporary file means the triggers passed on are those
            // LoadMap read back; the file is deleted once LoadMap returns.
            string path = Path.GetTempFileName();
            new MapHolder().saveMap(path, tiles, 20, 20, 1, 5, triggers);
            MapHolder m = MapHolder.LoadMap(path);
            File.Delete(path);

            // The result is read with the same [level, x, y] layout.
            TileType[,,] done = MapGeneratorV2.convertV2DataToMapHolder(MapGeneratorV2.processPremadeMapTriggers(m.data, 5, m.triggers,
                new List<Model>(), 0, 0, 0, 0, 0, 0, false, false, 0, 0, true, 0, 0, 4, null, 2, 2, 0, 0, 0, 0, 0));
            // The eastbound trigger at x 7 fills x 7 through 10, four tiles, and x 11 stays empty.
            for (int x = 7; x <= 10; x++)
            {
                Assert.Equal(TileType.Corridor, done[0, x, 10]);
            }
            Assert.Equal(TileType.Empty, done[0, 11, 10]);
            // The southbound one from (5, 10) fills y 9 down to 6, so Southbound runs toward
            // smaller y.
            for (int y = 6; y <= 9; y++)
            {
                Assert.Equal(TileType.SecretCorridor, done[0, 5, y]);
            }
            // (7, 10) is a corridor in done but still empty in m.data.
            Assert.Equal(TileType.Empty, m.data[0, 7, 10]);
        }
    }
}
