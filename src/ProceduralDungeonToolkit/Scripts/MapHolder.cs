/*
 * Holds a layered tile grid with its size, seed and trigger list, and answers bounds and
 * neighbourhood lookups over it. It also saves and loads the grid as a line-based text file.
 * saveMap writes a header, then the tiles through WriteTiles, then the triggers, and Read parses
 * the same lines back in that order, taking the tiles through ReadTiles. The writer and reader
 * must therefore change together. LoadMap and LoadMapFromString only choose the source that Read
 * consumes, and Model files reuse WriteTiles and ReadTiles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// The tile map every generator hands to DungeonGenerator, indexed [level, x, y], with the
    /// triggers a saved map leaves for the V2 generator to fill (null when it has none).
    /// </summary>
    public class MapHolder
    {
        public TileType[,,] data;
        /// <summary>
        /// width, height and levels must match data's dimensions [levels, width, height], because
        /// getTile indexes data once outOfBounds passes on these fields alone.
        /// </summary>
        public int width;
        public int height;
        public int levels;
        public int seed;
        public List<PGTrigger> triggers;

        /// <summary>
        /// Leaves data and triggers null; Read fills the fields afterwards.
        /// </summary>
        public MapHolder()
        {

        }

        /// <summary>
        /// triggers is not set here and stays null.
        /// </summary>
        public MapHolder(TileType[,,] data, int width, int height, int levels, int seed)
        {
            this.data = data;
            this.width = width;
            this.height = height;
            this.levels = levels;
            this.seed = seed;
        }

        public bool outOfBounds(int x, int y, int l)
        {
            // Upper bounds are exclusive: with width 10, x = 9 is inside and x = 10 is out.
            return x < 0 || x >= width || y < 0 || y >= height || l < 0 || l >= levels;
        }

        /// <summary>
        /// North is y+1, east is x+1 and above is l+1. Neighbours outside the map read ERROR.
        /// </summary>
        public TileNeighborhood getNeighbors3D(int x, int y, int l)
        {
            TileNeighborhood n = new TileNeighborhood();
            n.center = getTile(x, y, l);
            n.north = getTile(x, y + 1, l);
            n.northeast = getTile(x + 1, y + 1, l);
            n.northwest = getTile(x - 1, y + 1, l);
            n.south = getTile(x, y - 1, l);
            n.southeast = getTile(x + 1, y - 1, l);
            n.southwest = getTile(x - 1, y - 1, l);
            n.east = getTile(x + 1, y, l);
            n.west = getTile(x - 1, y, l);
            n.above = getTile(x, y, l + 1);
            n.below = getTile(x, y, l - 1);
            return n;
        }

        private TileType getTile(int x, int y, int l)
        {
            return outOfBounds(x, y, l) ? TileType.ERROR : data[l, x, y];
        }

        /// <summary>
        /// Writes the layout DungeonGenerator.LoadMapAndData reads: four header lines, "-", one tile
        /// number per line (level, then x, then y), then the trigger count and one line per trigger.
        /// </summary>
        public void saveMap(string path, TileType[,,] data, int width, int height, int levels, int seed, List<PGTrigger> triggers)
        {
            // Writes the arguments, not this instance's fields.
            StreamWriter writer = new StreamWriter(path);
            writer.WriteLine("Width =" + width);
            writer.WriteLine("Height =" + height);
            writer.WriteLine("Levels =" + levels);
            writer.WriteLine("Seed =" + seed);
            writer.WriteLine("-");
            WriteTiles(writer, data, width, height, levels);
            // A null or empty list writes 0, and Read then leaves triggers null, so an empty list
            // comes back as null.
            writer.WriteLine("Triggers =" + (triggers == null ? 0 : triggers.Count));
            if (triggers != null)
            {
                foreach (PGTrigger t in triggers)
                {
                    // Invariant culture keeps the decimal point a '.', so it cannot collide with
                    // the ',' separators Read splits on. orientation goes out as its enum name for
                    // Enum.Parse, and iexec as TRUE or FALSE.
                    writer.WriteLine("Trigger =" + t.pos.x.ToString(CultureInfo.InvariantCulture) + "," + t.pos.y.ToString(CultureInfo.InvariantCulture) + ","
                        + t.pos.z.ToString(CultureInfo.InvariantCulture) + "," + t.orientation + "," + t.type + "," + (t.iexec ? "TRUE" : "FALSE"));
                }
            }
            writer.Close();
        }

        public static MapHolder LoadMap(string path)
        {
            StreamReader reader = new StreamReader(path);
            MapHolder m = Read(reader);
            reader.Close();
            return m;
        }

        public static MapHolder LoadMapFromString(string text)
        {
            return Read(new StringReader(text));
        }

        /// <summary>
        /// A file without a trigger section (or with none in it) gives null triggers.
        /// </summary>
        private static MapHolder Read(TextReader reader)
        {
            MapHolder m = new MapHolder();
            // Replace strips the label, so the line "Width =40" parses as 40.
            m.width = Int32.Parse(reader.ReadLine().Replace("Width =", ""));
            m.height = Int32.Parse(reader.ReadLine().Replace("Height =", ""));
            m.levels = Int32.Parse(reader.ReadLine().Replace("Levels =", ""));
            m.seed = Int32.Parse(reader.ReadLine().Replace("Seed =", ""));
            // Skips the "-" separator without checking it.
            reader.ReadLine();

            m.data = ReadTiles(reader, m.width, m.height, m.levels);

            string line = reader.ReadLine();
            // A null line, meaning input that ends right after the tiles, or an empty one reads as
            // no triggers.
            int count = String.IsNullOrEmpty(line) ? 0 : Int32.Parse(line.Replace("Triggers =", ""));
            if (count > 0)
            {
                m.triggers = new List<PGTrigger>();
                for (int i = 0; i < count; i++)
                {
                    string[] v = reader.ReadLine().Replace("Trigger =", "").Split(',');
                    Vector3 pos = new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
                    // Only the exact text TRUE sets iexec; any other value gives false.
                    m.triggers.Add(new PGTrigger(pos, (Orientation)Enum.Parse(typeof(Orientation), v[3]), short.Parse(v[4]), v[5] == "TRUE"));
                }
            }
            return m;
        }

        /// <summary>
        /// One tile number per line, level, then x, then y. Model files share this layout.
        /// </summary>
        internal static void WriteTiles(TextWriter writer, TileType[,,] data, int width, int height, int levels)
        {
            for (int l = 0; l < levels; l++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        // Cast to short so the number, not the enum name, is written for
                        // ReadTiles' short.Parse. With width 2, height 3 and one level, the six
                        // lines hold (x0,y0), (x0,y1), (x0,y2), (x1,y0) and so on.
                        writer.WriteLine(((short)data[l, x, y]).ToString());
                    }
                }
            }
        }

        internal static TileType[,,] ReadTiles(TextReader reader, int width, int height, int levels)
        {
            // The loop order must match WriteTiles exactly, since the lines carry no coordinates.
            TileType[,,] data = new TileType[levels, width, height];
            for (int l = 0; l < levels; l++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        data[l, x, y] = (TileType)short.Parse(reader.ReadLine());
                    }
                }
            }
            return data;
        }
    }
}
