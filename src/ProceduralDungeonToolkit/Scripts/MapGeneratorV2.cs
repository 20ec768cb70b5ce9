using System;
using System.Collections.Generic;

namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// The second map generator. Corridors grow one tile per step, each carried by a CorridorInfo
    /// that rolls its own branch, turn, end, room, stairs and model chances. data is indexed
    /// [x, y, level]; ToMapHolder and convertV2DataToMapHolder turn it into MapHolder's
    /// [level, x, y]. Every random choice comes from one System.Random seeded from the static seed
    /// when generateMap starts, so the same seed and settings give the same map.
    /// </summary>
    public class MapGeneratorV2
    {
        /// <summary>
        /// What the last generation produced, in the terms GenerationRequirements bounds. The end
        /// distance is the walk in tiles from the spawn to the end tile.
        /// </summary>
        public class MapInfo
        {
            public int tilecount;
            public int endDistance;
            public Dictionary<string, int> modelTypeCount = new Dictionary<string, int>();
        }

        public static int seed;
        public static GenerationRequirements requirements;
        public static MapInfo currentMapInfo = new MapInfo();

        public TileType[,,] data;
        public int width;
        public int height;
        public int levels;

        // The four neighbours on a level, then above and below.
        private static readonly int[,] around = { { 1, 0, 0 }, { -1, 0, 0 }, { 0, 1, 0 }, { 0, -1, 0 }, { 0, 0, 1 }, { 0, 0, -1 } };

        private List<Model> models;
        private System.Random r;
        private PScale scaling;
        private int startLevel;
        // Corridors waiting to be carved, taken from the front.
        private LinkedList<CorridorInfo> pending = new LinkedList<CorridorInfo>();

        public MapGeneratorV2(int seed, int width, int height, int levels, List<Model> models)
        {
            MapGeneratorV2.seed = seed;
            this.width = width;
            this.height = height;
            this.levels = levels;
            this.models = models ?? new List<Model>();
            data = new TileType[width, height, levels];
        }

        public static void SetSeed(int s)
        {
            seed = s;
        }

        /// <summary>
        /// Builds a new map: the spawn at (sx, sy) on the middle level, a corridor from it in each
        /// enabled direction, every corridor carved until none is left, then the end tile on the
        /// corridor tile with the longest walk from the spawn. Branches take the count and
        /// max-length offsets only with useOffsets. A corridor and the branches it spawns share
        /// one count, so maxlength bounds the walk from the spawn.
        /// </summary>
        public void generateMap(bool north, bool south, bool east, bool west, int sx, int sy,
            float branch, float turn, float end, float room, float stairs, float model, bool priority,
            bool showoffmode, bool singleBranchMode, bool singleBranchChanceMode, bool useModels,
            bool planeMode, float csavoid, PScale scaling, int maxlength, TileType endTile,
            int cto, int mlo, bool useOffsets, float endRooms, float tallRooms, int tallRoomMaxHeight,
            int tallRoomMinHeight, int roomsize, int roomrand, float largeCorridors, float growFromRooms)
        {
            r = new System.Random(seed);
            data = new TileType[width, height, levels];
            startLevel = levels / 2;
            CorridorInfo c = settings(branch, turn, end, room, stairs, model, csavoid, priority, planeMode,
                maxlength, useOffsets ? cto : 0, useOffsets ? mlo : 0, endRooms, tallRooms, tallRoomMaxHeight,
                tallRoomMinHeight, roomsize, roomrand, largeCorridors, growFromRooms);
            begin(scaling);
            c.showoffmode = showoffmode;
            c.singleBranchMode = singleBranchMode;
            c.singleBranchChanceMode = singleBranchChanceMode;
            c.useModels = useModels;

            data[sx, sy, startLevel] = TileType.Spawn;
            if (north)
            {
                startCorridor(c, sx, sy, startLevel, 0, 1, false);
            }
            if (south)
            {
                startCorridor(c, sx, sy, startLevel, 0, -1, false);
            }
            if (east)
            {
                startCorridor(c, sx, sy, startLevel, 1, 0, false);
            }
            if (west)
            {
                startCorridor(c, sx, sy, startLevel, -1, 0, false);
            }
            carveAll();

            int[] far;
            int[,,] dist = floodDistances(sx, sy, startLevel, out far);
            if (far != null)
            {
                data[far[0], far[1], far[2]] = endTile;
            }
            updateMapInfo(far == null ? 0 : dist[far[0], far[1], far[2]]);
        }

        /// <summary>
        /// Carves a saved map's triggers into a copy of its tiles (given [level, x, y]) with the
        /// generateMap rules and returns the result in V2's [x, y, level] layout. A trigger at
        /// (pos.x, pos.y) on level pos.z faces its orientation; on an empty tile the trigger's tile
        /// is the first one it fills, on a filled tile the work starts beside it. Triggers whose
        /// iexec is set have run already and are skipped. The triggers are not changed, so each
        /// call starts again from the saved tiles.
        /// </summary>
        public static TileType[,,] processPremadeMapTriggers(TileType[,,] mapData, int seed, List<PGTrigger> triggers,
            List<Model> models, float branch, float turn, float end, float room, float stairs, float model,
            bool priority, bool cleanDeadends, int mlo, int cto, bool planeMode, float endRooms, float csavoid,
            int maxlength, PScale scaling, int roomsize, int roomrand, float tallRooms, int tallRoomMaxHeight,
            int tallRoomMinHeight, float largeCorridors, float growFromRooms)
        {
            MapGeneratorV2 g = new MapGeneratorV2(seed, mapData.GetLength(1), mapData.GetLength(2), mapData.GetLength(0), models);
            g.r = new System.Random(seed);
            for (int l = 0; l < g.levels; l++)
            {
                for (int x = 0; x < g.width; x++)
                {
                    for (int y = 0; y < g.height; y++)
                    {
                        g.data[x, y, l] = mapData[l, x, y];
                    }
                }
            }
            int sx, sy, ex, ey, el;
            int[] far;
            bool spawned = g.findTile(TileType.Spawn, out sx, out sy, out g.startLevel);
            CorridorInfo c = settings(branch, turn, end, room, stairs, model, csavoid, priority, planeMode,
                maxlength, cto, mlo, endRooms, tallRooms, tallRoomMaxHeight, tallRoomMinHeight, roomsize, roomrand,
                largeCorridors, growFromRooms);
            g.begin(scaling);
            c.singleBranchMode = true;
            c.singleBranchChanceMode = true;
            c.useModels = true;

            foreach (PGTrigger t in triggers)
            {
                if (t.iexec)
                {
                    continue;
                }
                int x = (int)t.pos.x, y = (int)t.pos.y, l = (int)t.pos.z;
                int dh = t.orientation == Orientation.Eastbound ? 1 : t.orientation == Orientation.Westbound ? -1 : 0;
                int dv = t.orientation == Orientation.Northbound ? 1 : t.orientation == Orientation.Southbound ? -1 : 0;
                if (g.data[x, y, l] == TileType.Empty)
                {
                    x -= dh;
                    y -= dv;
                }
                switch (t.type)
                {
                    case PGTrigger.TYPE_ADDCORRIDOR:
                    case PGTrigger.TYPE_ADDSECRETCORRIDOR:
                        g.startCorridor(c, x, y, l, dh, dv, t.type == PGTrigger.TYPE_ADDSECRETCORRIDOR);
                        break;
                    case PGTrigger.TYPE_ADDRANDROOM:
                        g.placeRoom(x, y, l, dh, dv, c);
                        break;
                    case PGTrigger.TYPE_ADDRANDMODL:
                        g.placeModel(x, y, l, dh, dv);
                        break;
                }
            }
            g.carveAll();
            if (cleanDeadends)
            {
                g.removeAllDeadends();
            }

            int endDistance = 0;
            if (spawned && g.findTile(TileType.Ending, out ex, out ey, out el))
            {
                endDistance = Math.Max(g.floodDistances(sx, sy, g.startLevel, out far)[ex, ey, el], 0);
            }
            g.updateMapInfo(endDistance);
            return g.data;
        }

        /// <summary>
        /// Empties corridor and stair tiles that lead nowhere (see deadEnd) until none is left.
        /// </summary>
        public void removeAllDeadends()
        {
            Stack<int[]> work = new Stack<int[]>();
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int l = 0; l < levels; l++)
                    {
                        if (deadEnd(x, y, l))
                        {
                            work.Push(new int[] { x, y, l });
                        }
                    }
                }
            }
            // Emptying a tile can leave a neighbour as the new end.
            while (work.Count > 0)
            {
                int[] p = work.Pop();
                if (!deadEnd(p[0], p[1], p[2]))
                {
                    continue;
                }
                data[p[0], p[1], p[2]] = TileType.Empty;
                for (int i = 0; i < 6; i++)
                {
                    work.Push(new int[] { p[0] + around[i, 0], p[1] + around[i, 1], p[2] + around[i, 2] });
                }
            }
        }

        /// <summary>
        /// Empties every tile the spawn cannot reach, moving between filled tiles through the six
        /// neighbours (the four on the level, above and below), as DungeonGenerator's flood
        /// search does. A map without a spawn is left as it is.
        /// </summary>
        public void clearInaccessibleAreas()
        {
            int sx, sy, sl;
            if (!findTile(TileType.Spawn, out sx, out sy, out sl))
            {
                return;
            }
            int[] far;
            int[,,] dist = floodDistances(sx, sy, sl, out far);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int l = 0; l < levels; l++)
                    {
                        if (dist[x, y, l] < 0)
                        {
                            data[x, y, l] = TileType.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the tile count, the end distance and each model type's count lie within the
        /// requirements' bounds, where a negative bound means none; true without requirements.
        /// </summary>
        public static bool MapRequirementsMet(MapInfo info, GenerationRequirements requirements)
        {
            if (requirements == null)
            {
                return true;
            }
            bool met = within(info.tilecount, requirements.minimumTileCount, requirements.maximumTileCount)
                && within(info.endDistance, requirements.minEndDistance, requirements.maxEndDistance);
            int count;
            foreach (KeyValuePair<string, int> max in requirements.maximumModelRequirements)
            {
                info.modelTypeCount.TryGetValue(max.Key, out count);
                met = met && within(count, -1, max.Value);
            }
            foreach (KeyValuePair<string, int> min in requirements.minimumModelRequirements)
            {
                info.modelTypeCount.TryGetValue(min.Key, out count);
                met = met && within(count, min.Value, -1);
            }
            return met;
        }

        public static MapHolder ToMapHolder(TileType[,,] data, int width, int height, int levels, int seed)
        {
            return new MapHolder(convertV2DataToMapHolder(data), width, height, levels, seed);
        }

        /// <summary>
        /// [x, y, level] to MapHolder's [level, x, y].
        /// </summary>
        public static TileType[,,] convertV2DataToMapHolder(TileType[,,] data)
        {
            TileType[,,] m = new TileType[data.GetLength(2), data.GetLength(0), data.GetLength(1)];
            for (int x = 0; x < data.GetLength(0); x++)
            {
                for (int y = 0; y < data.GetLength(1); y++)
                {
                    for (int l = 0; l < data.GetLength(2); l++)
                    {
                        m[l, x, y] = data[x, y, l];
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Starts the map info over (each model type at 0) and takes the per-level scaling; null
        /// scales nothing.
        /// </summary>
        private void begin(PScale scaling)
        {
            this.scaling = scaling ?? PScale.NoScalingDefault();
            currentMapInfo = new MapInfo();
            foreach (Model m in models)
            {
                currentMapInfo.modelTypeCount[m.type] = 0;
            }
        }

        private void updateMapInfo(int endDistance)
        {
            currentMapInfo.endDistance = endDistance;
            currentMapInfo.tilecount = 0;
            foreach (TileType t in data)
            {
                if (t != TileType.Empty)
                {
                    currentMapInfo.tilecount++;
                }
            }
        }

        /// <summary>
        /// A chance (or length) on level l. With a scaling mode other than 0 it is multiplied by
        /// the factor once for each level between l and the spawn's level.
        /// </summary>
        private float scaled(float value, float factor, int l)
        {
            return scaling.mode == 0 ? value : value * (float)Math.Pow(factor, Math.Abs(l - startLevel));
        }

        /// <summary>
        /// Queues a copy of from at (x, y, l) heading (dh, dv), which rolls its own large-corridor
        /// chance. With priority it goes before the corridors already waiting, so the newest
        /// branches grow first; without, after them, so the map grows evenly.
        /// </summary>
        private CorridorInfo startCorridor(CorridorInfo from, int x, int y, int l, int dh, int dv, bool secret)
        {
            CorridorInfo c = from.Clone();
            c.x = x;
            c.y = y;
            c.l = l;
            c.dh = dh;
            c.dv = dv;
            c.prevdh = 0;
            c.prevdv = 0;
            c.secret = secret;
            c.large = r.NextDouble() < c.largeCorridors;
            if (c.priority)
            {
                pending.AddFirst(c);
            }
            else
            {
                pending.AddLast(c);
            }
            return c;
        }

        private void carveAll()
        {
            while (pending.Count > 0)
            {
                CorridorInfo c = pending.First.Value;
                pending.RemoveFirst();
                while (carveStep(c))
                {
                }
            }
        }

        /// <summary>
        /// Carves the tile ahead of c (or a flight of stairs there) and rolls what happens at the
        /// new tile: end (with an end room), side room, model, branch, turn. Returns false once
        /// the corridor is done. It stops at the map's border ring and where a tile is taken,
        /// joining what is there. A large corridor is three tiles wide; its side rooms, models
        /// and branches start from its side tiles.
        /// </summary>
        private bool carveStep(CorridorInfo c)
        {
            int nx = c.x + c.dh, ny = c.y + c.dv;
            // Self-avoidance: about to touch other tiles, the corridor turns away or stops.
            if (crowded(nx, ny, c) && r.NextDouble() < scaled(c.csavoid, scaling.cval, c.l))
            {
                if (!turnCorridor(c, true))
                {
                    return false;
                }
                nx = c.x + c.dh;
                ny = c.y + c.dv;
            }
            if (!inside(nx, ny) || data[nx, ny, c.l] != TileType.Empty)
            {
                return false;
            }
            if (!c.planeMode && r.NextDouble() < scaled(c.stairs, scaling.sval, c.l) && addStairs(c, nx, ny))
            {
                return true;
            }
            data[nx, ny, c.l] = c.secret ? TileType.SecretCorridor : TileType.Corridor;
            for (int side = -1; side <= 1 && c.large; side += 2)
            {
                carveIfEmpty(c, nx + side * c.dv, ny + side * c.dh);
            }
            c.x = nx;
            c.y = ny;
            c.currentCount++;

            if (r.NextDouble() < scaled(c.end, scaling.eval, c.l)
                || (c.maxlength > 0 && c.currentCount >= scaled(c.maxlength, scaling.mlval, c.l)))
            {
                if (r.NextDouble() < c.endRooms)
                {
                    placeRoom(c.x, c.y, c.l, c.dh, c.dv, c);
                }
                return false;
            }
            int w = c.large ? 1 : 0;
            int s = r.Next(2) == 0 ? 1 : -1;
            if (r.NextDouble() < scaled(c.room, scaling.rval, c.l))
            {
                placeRoom(c.x + w * s * c.dv, c.y + w * s * c.dh, c.l, s * c.dv, s * c.dh, c);
            }
            if (c.useModels && models.Count > 0 && r.NextDouble() < scaled(c.model, scaling.mval, c.l))
            {
                placeModel(c.x - w * s * c.dv, c.y - w * s * c.dh, c.l, -s * c.dv, -s * c.dh);
            }

            // singleBranchMode branches to one side only; otherwise both sides may branch, on one
            // roll with singleBranchChanceMode or on a roll each without it. A new branch and its
            // parent skip the next branch roll, so branches do not run side by side.
            if (c.justBranched)
            {
                c.justBranched = false;
            }
            else
            {
                bool hit = false;
                s = r.Next(2) == 0 ? 1 : -1;
                for (int i = 0; i < (c.singleBranchMode ? 1 : 2); i++, s = -s)
                {
                    if (i == 0 || !c.singleBranchChanceMode)
                    {
                        hit = r.NextDouble() < scaled(c.branch, scaling.bval, c.l);
                    }
                    if (hit)
                    {
                        CorridorInfo b = startCorridor(c, c.x + w * s * c.dv, c.y + w * s * c.dh, c.l, s * c.dv, s * c.dh, c.secret);
                        b.currentCount += c.cto;
                        if (b.maxlength > 0)
                        {
                            b.maxlength += c.mlo;
                        }
                        b.justBranched = true;
                        c.justBranched = true;
                    }
                }
            }
            if (r.NextDouble() < scaled(c.turn, scaling.tval, c.l))
            {
                turnCorridor(c, false);
            }
            return true;
        }

        /// <summary>
        /// Turns c a quarter. A corridor that turned before turns back to its earlier heading, so
        /// it keeps its general direction; otherwise the side is random. When avoiding, only a
        /// heading whose next tile is free and touches nothing is taken, and false means there
        /// was none. A large corridor moves onto its side tile first, carving it, so the turn keeps its width.
        /// </summary>
        private bool turnCorridor(CorridorInfo c, bool avoiding)
        {
            int s = r.Next(2) == 0 ? 1 : -1;
            int dh = s * c.dv, dv = s * c.dh;
            if ((c.prevdh != 0 || c.prevdv != 0) && c.prevdh * c.dh + c.prevdv * c.dv == 0)
            {
                dh = c.prevdh;
                dv = c.prevdv;
            }
            if (avoiding && !free(c, dh, dv))
            {
                dh = -dh;
                dv = -dv;
                if (!free(c, dh, dv))
                {
                    return false;
                }
            }
            c.prevdh = c.dh;
            c.prevdv = c.dv;
            c.dh = dh;
            c.dv = dv;
            if (c.large)
            {
                c.x += dh;
                c.y += dv;
                carveIfEmpty(c, c.x, c.y);
            }
            return true;
        }

        /// <summary>
        /// Carves (x, y) on c's level with c's corridor tile when it is inside and empty, as a
        /// large corridor's side tiles are.
        /// </summary>
        private void carveIfEmpty(CorridorInfo c, int x, int y)
        {
            if (inside(x, y) && data[x, y, c.l] == TileType.Empty)
            {
                data[x, y, c.l] = c.secret ? TileType.SecretCorridor : TileType.Corridor;
            }
        }

        private bool free(CorridorInfo c, int dh, int dv)
        {
            return inside(c.x + dh, c.y + dv) && data[c.x + dh, c.y + dv, c.l] == TileType.Empty && !crowded(c.x + dh, c.y + dv, c);
        }

        /// <summary>
        /// True when a tile beside (x, y) on c's level, other than the one c stands on, is filled.
        /// </summary>
        private bool crowded(int x, int y, CorridorInfo c)
        {
            for (int i = 0; i < 4; i++)
            {
                int ax = x + around[i, 0], ay = y + around[i, 1];
                if ((ax != c.x || ay != c.y) && onMap(ax, ay, c.l) && data[ax, ay, c.l] != TileType.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        private bool onMap(int x, int y, int l)
        {
            return x >= 0 && x < width && y >= 0 && y < height && l >= 0 && l < levels;
        }

        /// <summary>
        /// Inside the map's outer ring, which stays empty so every tile can have its walls.
        /// </summary>
        private bool inside(int x, int y)
        {
            return x >= 1 && x < width - 1 && y >= 1 && y < height - 1;
        }

        /// <summary>
        /// Stairs at (nx, ny) to the level above or below (chosen at random, the other one at the
        /// top or bottom): the Stairs tile on the lower level with a Staircase above it, and c goes
        /// on from there on the new level. False, with nothing placed, when the tiles are taken.
        /// </summary>
        private bool addStairs(CorridorInfo c, int nx, int ny)
        {
            int dl = r.Next(2) == 0 ? 1 : -1;
            if (c.l + dl < 0 || c.l + dl >= levels)
            {
                dl = -dl;
            }
            int tl = c.l + dl;
            if (tl < 0 || tl >= levels || !inside(nx + c.dh, ny + c.dv)
                || data[nx, ny, tl] != TileType.Empty || data[nx + c.dh, ny + c.dv, tl] != TileType.Empty)
            {
                return false;
            }
            int low = Math.Min(c.l, tl);
            data[nx, ny, low] = TileType.Stairs;
            data[nx, ny, low + 1] = TileType.Staircase;
            c.x = nx;
            c.y = ny;
            c.l = tl;
            c.currentCount++;
            return true;
        }

        /// <summary>
        /// A room behind an entrance at (x + dh, y + dv): roommin to roommax tiles to each side of
        /// the entrance's line and 2 * (roommin to roommax) + 1 deep, with one free tile kept
        /// between it and everything else. Entrance and Room, or Entrance2 and Room2, with a
        /// Chest on one floor tile in 20, as the legacy generator lays them. A tall room repeats
        /// its tiles on the levels above. Nothing is placed unless the room and its margin are
        /// free. With the growFromRooms chance a corridor leaves through the far wall.
        /// </summary>
        private void placeRoom(int x, int y, int l, int dh, int dv, CorridorInfo c)
        {
            int half = c.roommin + r.Next(c.roommax - c.roommin + 1);
            int depth = 2 * (c.roommin + r.Next(c.roommax - c.roommin + 1)) + 1;
            int tall = 1;
            if (!c.planeMode && r.NextDouble() < c.tallRooms)
            {
                tall = Math.Max(1, Math.Min(levels - l, c.tallRoomMinHeight + r.Next(Math.Max(0, c.tallRoomMaxHeight - c.tallRoomMinHeight) + 1)));
            }
            // a runs away from the corridor (1 is the entrance's row), s across it.
            for (int h = l; h < l + tall; h++)
            {
                for (int a = 1; a <= depth + 2; a++)
                {
                    for (int s = -half - 1; s <= half + 1; s++)
                    {
                        if (!inside(x + a * dh + s * dv, y + a * dv + s * dh) || data[x + a * dh + s * dv, y + a * dv + s * dh, h] != TileType.Empty)
                        {
                            return;
                        }
                    }
                }
            }
            bool second = r.Next(2) == 0;
            data[x + dh, y + dv, l] = second ? TileType.Entrance2 : TileType.Entrance;
            for (int h = l; h < l + tall; h++)
            {
                for (int a = 2; a <= depth + 1; a++)
                {
                    for (int s = -half; s <= half; s++)
                    {
                        data[x + a * dh + s * dv, y + a * dv + s * dh, h] = (h == l && r.Next(20) == 0) ? TileType.Chest : second ? TileType.Room2 : TileType.Room;
                    }
                }
            }
            if (r.NextDouble() < c.growFromRooms)
            {
                startCorridor(c, x + (depth + 1) * dh, y + (depth + 1) * dv, l, dh, dv, c.secret);
            }
        }

        /// <summary>
        /// A random model whose type is under its maximum, placed unturned with its anchor tile at
        /// (x + dh, y + dv) on level l, only where every tile it fills is free.
        /// </summary>
        private void placeModel(int x, int y, int l, int dh, int dv)
        {
            List<Model> allowed = new List<Model>();
            int max;
            foreach (Model m in models)
            {
                if (requirements == null || !requirements.maximumModelRequirements.TryGetValue(m.type, out max)
                    || max < 0 || currentMapInfo.modelTypeCount[m.type] < max)
                {
                    allowed.Add(m);
                }
            }
            if (allowed.Count == 0)
            {
                return;
            }
            Model model = allowed[r.Next(allowed.Count)];
            int ox = x + dh - model.anchorX, oy = y + dv - model.anchorY, ol = l - model.anchorLevel;
            for (int pass = 0; pass < 2; pass++)
            {
                for (int ml = 0; ml < model.levels; ml++)
                {
                    for (int mx = 0; mx < model.width; mx++)
                    {
                        for (int my = 0; my < model.height; my++)
                        {
                            if (model.data[ml, mx, my] == TileType.Empty)
                            {
                                continue;
                            }
                            if (pass == 1)
                            {
                                data[ox + mx, oy + my, ol + ml] = model.data[ml, mx, my];
                            }
                            else if (ol + ml < 0 || ol + ml >= levels || !inside(ox + mx, oy + my) || data[ox + mx, oy + my, ol + ml] != TileType.Empty)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            currentMapInfo.modelTypeCount[model.type]++;
        }

        /// <summary>
        /// A corridor or stair tile with at most one way on: its filled neighbours on its level,
        /// plus the tile above if it is a Stairs tile and itself if the tile below is one.
        /// </summary>
        private bool deadEnd(int x, int y, int l)
        {
            TileType t = onMap(x, y, l) ? data[x, y, l] : TileType.Empty;
            if (t != TileType.Corridor && t != TileType.SecretCorridor && t != TileType.Stairs && t != TileType.Staircase)
            {
                return false;
            }
            int n = 0;
            for (int i = 0; i < 4; i++)
            {
                if (onMap(x + around[i, 0], y + around[i, 1], l) && data[x + around[i, 0], y + around[i, 1], l] != TileType.Empty)
                {
                    n++;
                }
            }
            if (t == TileType.Stairs && l + 1 < levels && data[x, y, l + 1] != TileType.Empty)
            {
                n++;
            }
            if (l > 0 && data[x, y, l - 1] == TileType.Stairs)
            {
                n++;
            }
            return n <= 1;
        }

        /// <summary>
        /// Steps from (sx, sy, sl) to every filled tile it reaches through the six neighbours;
        /// -1 where it does not reach. far is the Corridor tile reached last, the farthest one
        /// (null if none), as tiles are reached in order of distance.
        /// </summary>
        private int[,,] floodDistances(int sx, int sy, int sl, out int[] far)
        {
            far = null;
            int[,,] dist = new int[width, height, levels];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int l = 0; l < levels; l++)
                    {
                        dist[x, y, l] = -1;
                    }
                }
            }
            Queue<int[]> work = new Queue<int[]>();
            dist[sx, sy, sl] = 0;
            work.Enqueue(new int[] { sx, sy, sl });
            while (work.Count > 0)
            {
                int[] p = work.Dequeue();
                for (int i = 0; i < 6; i++)
                {
                    int x = p[0] + around[i, 0], y = p[1] + around[i, 1], l = p[2] + around[i, 2];
                    if (onMap(x, y, l) && dist[x, y, l] < 0 && data[x, y, l] != TileType.Empty)
                    {
                        dist[x, y, l] = dist[p[0], p[1], p[2]] + 1;
                        work.Enqueue(new int[] { x, y, l });
                        if (data[x, y, l] == TileType.Corridor)
                        {
                            far = new int[] { x, y, l };
                        }
                    }
                }
            }
            return dist;
        }

        /// <summary>
        /// The first tile of type t, scanning x, then y, then level.
        /// </summary>
        private bool findTile(TileType t, out int x, out int y, out int l)
        {
            for (x = 0; x < width; x++)
            {
                for (y = 0; y < height; y++)
                {
                    for (l = 0; l < levels; l++)
                    {
                        if (data[x, y, l] == t)
                        {
                            return true;
                        }
                    }
                }
            }
            x = y = l = 0;
            return false;
        }

        private static bool within(int value, int min, int max)
        {
            return (min < 0 || value >= min) && (max < 0 || value <= max);
        }

        /// <summary>
        /// The settings every corridor of a generation starts from. Rooms span roomsize to
        /// roomsize + roomrand tiles to each side of their entrance.
        /// </summary>
        private static CorridorInfo settings(float branch, float turn, float end, float room, float stairs, float model,
            float csavoid, bool priority, bool planeMode, int maxlength, int cto, int mlo, float endRooms, float tallRooms,
            int tallRoomMaxHeight, int tallRoomMinHeight, int roomsize, int roomrand, float largeCorridors,
            float growFromRooms)
        {
            CorridorInfo c = new CorridorInfo();
            c.branch = branch;
            c.turn = turn;
            c.end = end;
            c.room = room;
            c.stairs = stairs;
            c.model = model;
            c.csavoid = csavoid;
            c.priority = priority;
            c.planeMode = planeMode;
            c.maxlength = maxlength;
            c.cto = cto;
            c.mlo = mlo;
            c.endRooms = endRooms;
            c.tallRooms = tallRooms;
            c.tallRoomMaxHeight = tallRoomMaxHeight;
            c.tallRoomMinHeight = tallRoomMinHeight;
            c.roommin = roomsize;
            c.roommax = roomsize + roomrand;
            c.largeCorridors = largeCorridors;
            c.growFromRooms = growFromRooms;
            return c;
        }
    }
}
