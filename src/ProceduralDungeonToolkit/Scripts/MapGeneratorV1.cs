using System.IO;
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// Builds a multi-level tile map. Every random choice comes from r, so the same seed, options
    /// and call order reproduce the same map.
    /// </summary>
    public class MapGeneratorV1
    {
        public bool wait = false;
        public bool goalplaced = false;

        public int nextSpnX;
        public int nextSpnY;
        public int lastgoalx;
        public int lastgoaly;
        /// <summary>
        /// Indexed [level, x, y] during generation. Both inner sizes are equal, so the load and
        /// save loops that use [h, y, x] cover the same range.
        /// </summary>
        public TileType[,,] map;
        public int[] genmap;

        public int levels;
        public int currentLevel;

        public int mapsize;
        public int corridors;
        public int seed;

        public float endchance;
        public float branchchance;
        public float stairchance;
        public float roomchance;

        [SerializeField]
        private short[,] roommap;

        private System.Random r;

        //  Constructor where the map will be generated with the specified options
        public MapGeneratorV1(int size, int seed, int levels, float endchance, float branchchance, float stairchance, float roomchance)
        {
            mapsize = size;
            this.levels = levels;
            // For generation
            this.endchance = endchance;
            this.branchchance = branchchance;
            this.stairchance = stairchance;
            this.roomchance = roomchance;

            // Two extra cells per axis keep indices up to mapsize+1 valid for the neighbour reads
            // in growRooms and cleanFakeEntrances.
            map = new TileType[levels, size + 2, size + 2];
            genmap = new int[levels];
            this.seed = seed;
            r = new System.Random(seed);
            clear(); //Create map filled with Empty tiles
            // Generation starts at the map centre, e.g. size 64 gives (32, 32).
            lastgoalx = mapsize / 2;
            lastgoaly = mapsize / 2;

            // Starts on the middle level, e.g. 5 levels gives level 2 and 1 level gives 0.
            currentLevel = levels / 2;
        }

        //  Constructor where the map will wait till an external call
        public MapGeneratorV1()
        {

        }

        //  Sets every tile to Empty
        public void clear()
        {
            for (int y = 0; y < mapsize; y++)
            {
                for (int x = 0; x < mapsize; x++)
                {
                    for (int h = 0; h < levels; h++)
                    {
                        map[h, y, x] = TileType.Empty; // Set default value
                    }
                    // These resets sit inside the tile loop, so with mapsize 0 they keep their old
                    // values.
                    goalplaced = false;
                    wait = false;
                    corridors = 0;
                }
            }

            for (int h = 0; h < levels; h++)
            {
                genmap[h] = 0;
            }

            lastgoalx = mapsize / 2;
            lastgoaly = mapsize / 2;
        }

        // Generate the map from the starting point with the specified rule set
        public void generateMap(int roomrand, int roomsize)
        {
            // Retries until some level holds a Corridor tile. Earlier attempts are not cleared,
            // and r keeps advancing, so each retry differs while the whole run stays
            // seed-determined.
            do
            {
                // Corridor reach grows with level: mapsize * (1 + 4 * currentLevel). Size 50 on
                // level 2 allows up to 450 steps. Borders and occupied tiles still stop a corridor
                // sooner.
                generateCorridor(lastgoalx, lastgoaly, mapsize + mapsize * (currentLevel * 4), 1, 0, currentLevel);
                generateCorridor(lastgoalx, lastgoaly, mapsize + mapsize * (currentLevel * 4), -1, 0, currentLevel);
                generateCorridor(lastgoalx, lastgoaly, mapsize + mapsize * (currentLevel * 4), 0, 1, currentLevel);
                generateCorridor(lastgoalx, lastgoaly, mapsize + mapsize * (currentLevel * 4), 0, -1, currentLevel);
                // Written after the corridors so Spawn replaces the Corridor tile the walks
                // started on.
                map[currentLevel, lastgoalx, lastgoaly] = TileType.Spawn;
                growRooms(roomsize, roomrand);
            } while (!confirmGeneration());
            // Runs after all rooms exist, so it can tell which entrances gained a room.
            cleanFakeEntrances();
        }

        // Check whether or not there is a Corridor type somewhere in the generated map
        public bool confirmGeneration()
        {
            for (int y = 0; y < mapsize; y++)
            {
                for (int x = 0; x < mapsize; x++)
                {
                    for (int h = 0; h < levels; h++)
                    {
                        if (map[h, y, x] == TileType.Corridor)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        // Go to the next level of the generated map
        public void nextLevel()
        {
            // Wraps past the last level, e.g. with 3 levels, level 2 goes to 0.
            if (++currentLevel >= levels)
                currentLevel = 0;
        }

        // Generate a level at the specified position of the generated map
        public bool generateAt(int spawnx, int spawny, int level)
        {
            // On a failed check nothing is drawn and false is returned. Corridors here use plain
            // mapsize as length, not the level-scaled length of generateMap.
            bool invalid = false;
            invalid = invalid ? true : (level < 0 || level >= levels); // stop generation if level is invalid //
            invalid = invalid ? true : (spawnx < 0 || spawnx >= mapsize); // stop generation if invalid x //
            invalid = invalid ? true : (spawny < 0 || spawny > mapsize); // stop generation if invalid y //
            if (!invalid)
            {
                generateCorridor(spawnx, spawny, mapsize, 1, 0, level);
                generateCorridor(spawnx, spawny, mapsize, -1, 0, level);
                generateCorridor(spawnx, spawny, mapsize, 0, 1, level);
                generateCorridor(spawnx, spawny, mapsize, 0, -1, level);
            }
            return !invalid;
        }



        // Generate a staircase in the direction d at horizontal or vertical with the staircase going up or down in level lvld
        public void generateStaircase(int x, int y, int currentLevel, int d, int lvld, bool horizontal)
        {
            // Either case would address a level outside the map array.
            if (currentLevel == 0 && lvld < 0)
                return; // the ground floor can't have a staircase going down ( 0 = highest floor )

            if (currentLevel == levels - 1 && lvld > 0)
                return; // the top floor can't have a staircase going up //

            // Keeps x and y between 5 and mapsize-5. After the ±1 shift below, the 3x3 block spans
            // at least 3 to mapsize-3 and stays inside the map.
            if ((x) <= 4 || (y) <= 4 || (x) >= (mapsize - 4) || (y) >= (mapsize - 4))
                return;

            // The target level gets corridors from the same point first, so the staircase tiles
            // written below override them.
            generateAt(x, y, currentLevel + lvld);

            if (horizontal)
                y += d;
            else
                x += d;


            // Main Tiles
            if (lvld > 0) // if we're going up
            {
                map[currentLevel, x, y] = TileType.Stairs;
                map[currentLevel + lvld, x, y] = TileType.Stairs;
            }
            else
            {
                map[currentLevel, x, y] = TileType.Stairs;
                map[currentLevel + lvld, x, y] = TileType.Stairs;
            }
            // Extra Tiles
            map[currentLevel, x + 1, y] = TileType.Staircase;
            map[currentLevel + lvld, x + 1, y] = TileType.Staircase;

            map[currentLevel, x - 1, y] = TileType.Staircase;
            map[currentLevel + lvld, x - 1, y] = TileType.Staircase;


            map[currentLevel, x + 1, y + 1] = TileType.Staircase;
            map[currentLevel + lvld, x + 1, y + 1] = TileType.Staircase;

            map[currentLevel, x, y + 1] = TileType.Staircase;
            map[currentLevel + lvld, x, y + 1] = TileType.Staircase;

            map[currentLevel, x - 1, y + 1] = TileType.Staircase;
            map[currentLevel + lvld, x - 1, y + 1] = TileType.Staircase;


            map[currentLevel, x + 1, y - 1] = TileType.Staircase;
            map[currentLevel + lvld, x + 1, y - 1] = TileType.Staircase;

            map[currentLevel, x, y - 1] = TileType.Staircase;
            map[currentLevel + lvld, x, y - 1] = TileType.Staircase;

            map[currentLevel, x - 1, y - 1] = TileType.Staircase;
            map[currentLevel + lvld, x - 1, y - 1] = TileType.Staircase;




        }


        // Generate a corridor horizontal / vertical , with the direction d , and the length specified , (corridors have a 1/10 chance to meet the lengthmax)     
        public void generateCorridor(int sx, int sy, int length, int horizontal, int vertical, int currentLevel)
        {
            int x = sx, y = sy;

            // start outside the map.
            if (sx < 0 || sx >= mapsize || sy < 0 || sy >= mapsize)
                return;

            // The start tile is set to Corridor whatever it held before.
            map[currentLevel, x, y] = TileType.Corridor;

            for (int i = 1; i < length; ++i)
            {
                x = sx + (i) * horizontal;
                y = sy + (i) * vertical;

                // Tiles at index 0 or mapsize-1 end the walk untouched.
                if (x <= 0 || x >= mapsize - 1 || y <= 0 || y >= mapsize - 1)
                {
                    return;
                }
                // Index 1 and mapsize-2 are forced Empty, so walked corridor tiles stay within 2
                // to mapsize-3.
                if ((x) <= 1 || (x) >= (mapsize - 2) || (y) <= 1 || (y) >= (mapsize - 2))
                {
                    map[currentLevel, x, y] = TileType.Empty;
                    return;
                }

                // Stopping at any occupied tile lets corridors join others but never cross them.
                if (map[currentLevel, x, y] != TileType.Empty) { return; }           // Don't Overwrite other objects //

                // About 1 in 18/endchance per tile, e.g. endchance 2 gives about 1 in 9.
                // 18/endchance must be at least 1, or the modulus becomes 0.
                if ((r.Next(1000)) % (int)(18 / endchance) == 0)                     //  1/18 chance to set tile to empty
                {
                    map[currentLevel, x, y] = TileType.Empty;
                    return;
                }
                else
                    map[currentLevel, x, y] = TileType.Corridor;

                // Counts every tile set to Corridor, including those in branches. clear resets it.
                corridors++;


                // The modulus is rolled per tile between 4 and 12/branchchance + 3. With
                // branchchance 1 that is 4 to 15.
                if ((r.Next(1000)) % ((r.Next((int)(12 / branchchance)) + 4)) == 0)  //  1/12 chance to branch , not including checking all four branches at once, or the functions choosing not to set tiles
                {
                    int t = 0;
                    if (r.Next(10) % 2 == 0)
                    {
                        t = 1;
                    }
                    else
                    {
                        t = -1;
                    }
                    if (horizontal != 0)
                    {
                        generateCorridor(x, y + t, ((length / 2)), 0, t, currentLevel);
                        // The modulus here is a float. With branchchance 1 it is 10, about 1 in
                        // 10.
                        if ((r.Next(1000)) % (10 / branchchance) == 0)// 1/18 chance to branch a second time , at the same location , with no chance of sub branches for deep engulf perspective
                        {
                            generateCorridor(x, y - t, ((length / 2)), 0, -t, currentLevel);
                        }
                    }
                    else
                    {
                        generateCorridor(x + t, y, (length / 2), t, 0, currentLevel);
                        if ((r.Next(1000)) % (10 / branchchance) == 0)// 1/18 chance to branch a second time , at the same location , with no chance of sub branches for deep engulf perspective
                        {
                            generateCorridor(x - t, y, (length / 2), -t, 0, currentLevel);
                        }
                    }
                    wait = true; // Causes the stretch of corridor to branch without stopping the engine processes extreme branching occurances
                }
                else
                {
                    wait = false;
                }

                // About 1 in 4/roomchance. The entrance goes one tile to either side of the
                // corridor and overwrites whatever was there. 4/roomchance must be at least 1.
                if ((r.Next(1000)) % (int)(4 / roomchance) == 0) // 1/4 chance to make a room entrance
                {
                    int t = 0;
                    if (r.Next(100) % 2 == 0)
                    {
                        t = 1;
                    }
                    else
                    {
                        t = -1;
                    }
                    if (horizontal != 0)
                    {
                        if (r.Next(100) % 2 == 0)
                        {
                            map[currentLevel, x, y + t] = TileType.Entrance; //create an entrance horizontal
                        }
                        else
                        {
                            map[currentLevel, x, y + t] = TileType.Entrance2; //create an entrance horizontal
                        }
                    }
                    else
                    {
                        if (r.Next(100) % 2 == 0)
                        {
                            map[currentLevel, x + t, y] = TileType.Entrance; //create an entrance vertical
                        }
                        else
                        {
                            map[currentLevel, x + t, y] = TileType.Entrance2; //create an entrance vertical
                        }
                    }
                }


                // About 1 in 150/stairchance, e.g. 1 in 150 at stairchance 1. Up or down is picked
                // at random, and the stairs are offset one tile along x.
                if ((r.Next(1000)) % (int)(150 / stairchance) == 0) //create a staircase 
                {

                    int t = r.Next(10) % 2 == 0 ? 1 : -1;
                    int l = r.Next(10) % 2 == 0 ? 1 : -1;
                    generateStaircase(x, y, currentLevel, t, l, false);

                }

                // Values 0, 710 and so on up to 9940 match, so 15 of 10000, about 1 in 667. A
                // later goal overwrites lastgoalx and lastgoaly, so the last one placed is where
                // the next generateMap starts.
                if (r.Next(10000) % 710 == 0)
                {
                    //Scope so that if there are multiple ending points , then the last one generated is the one that gets there finalized with the spawn point
                    map[currentLevel, x, y] = TileType.Ending; /// set goal / end.
                    lastgoalx = x; // Store the location of the goalx for the next level
                    lastgoaly = y;  //                         ditto for goaly
                    goalplaced = true;
                    return;
                }
            }
        }

        // cleanup function to ensure rooms don't improperly generate at incorrect entrances
        public void cleanFakeEntrances()
        {
            for (int y = 0; y < mapsize; y++)
            {
                for (int x = 0; x < mapsize; x++)
                {
                    for (int h = 0; h < levels; h++)
                    {
                        if (map[h, y, x] == TileType.Entrance || map[h, y, x] == TileType.Entrance2)
                        {
                            if (map[h, y - 1, x] != TileType.Room
                                && map[h, y + 1, x] != TileType.Room
                                && map[h, y, x + 1] != TileType.Room
                                && map[h, y, x - 1] != TileType.Room
                                && map[h, y - 1, x] != TileType.Room2
                                && map[h, y + 1, x] != TileType.Room2
                                && map[h, y, x + 1] != TileType.Room2
                                && map[h, y, x - 1] != TileType.Room2)
                            {
                                map[h, y, x] = TileType.Empty;
                            }
                        }
                    }
                }
            }
        }

        //Loop through the entire map , look for Entrance tiles , if found , randomly grow the size and shape of the entrance tile area
        public void growRooms(int roomsize, int roomrand)
        {
            bool blocked;
            for (int y = 0; y <= mapsize; y++)
            {
                for (int x = 0; x <= mapsize; x++)
                {
                    for (int h = levels; h >= 0; h--)
                    {
                        blocked = false;
                        if (x >= (roomsize + roomrand) && x <= (mapsize - (roomsize + roomrand)) &&
                            y >= (roomsize + roomrand) && y <= (mapsize - (roomsize + roomrand)) && 
                            h >= 0 && h <= (levels - 1))
                        {


                            if (map[h, x, y] == TileType.Entrance || map[h, x, y] == TileType.Entrance2)
                            {

                                // An entrance boxed in on all four sides is removed instead of
                                // grown.
                                if (map[h, x - 1, y] != TileType.Empty &&
                                 map[h, x + 1, y] != TileType.Empty &&
                                 map[h, x, y + 1] != TileType.Empty &&
                                 map[h, x, y - 1] != TileType.Empty
                                )
                                {
                                    map[h, x, y] = TileType.Empty;
                                }
                                else
                                {
                                    if (map[h, x, y] == TileType.Entrance) //  top tile of entrance
                                    {

                                        // The upper bounds are re-rolled on every loop test, so
                                        // room edges come out ragged and each room uses a varying
                                        // number of draws from r.
                                        for (int j = -(r.Next(roomrand) + roomsize); j <= (r.Next(roomrand) + roomsize); j++) // for room random + roomsize , add tiles in the x direction
                                        {
                                            for (int i = -(r.Next(roomrand) + roomsize); i <= (r.Next(roomrand) + roomsize); i++) // same , but y direction
                                            {
                                                blocked = false; //blocked = false
                                                for (int k = -1; k <= 1; k++)
                                                {
                                                    for (int c = -1; c <= 1; c++)
                                                    {
                                                        // A cell is left alone if any of its 3x3 neighbours
                                                        // is a corridor, a tile of the other room type, or a
                                                        // staircase. This keeps a gap between rooms of
                                                        // different types, while rooms of the same type can
                                                        // merge.
                                                        if (map[h, x + j + k, y + i + c] == TileType.Corridor ||
                                                            map[h, x + j + k, y + i + c] == TileType.Room2 ||
                                                            map[h, x + j + k, y + i + c] == TileType.Entrance2 ||
                                                            map[h, x + j + k, y + i + c] == TileType.Staircase)
                                                        {
                                                            blocked = true;                                           // So that rooms dont EAT other stuff
                                                        }
                                                    }
                                                }
                                                if (!blocked)
                                                    map[h, x + j, y + i] = (r.Next(1000)) % 20 == 0 ? TileType.Chest : TileType.Room; // type = room , except for 1/20 chance to make chest
                                            }
                                        }
                                    }

                                    if (map[h, x, y] == TileType.Entrance2) //  same thing except for second type of room
                                    {
                                        for (int j = -(r.Next(roomrand) + roomsize); j <= (r.Next(roomrand) + roomsize); j++)
                                        {
                                            for (int i = -(r.Next(roomrand) + roomsize); i <= (r.Next(roomrand) + roomsize); i++)
                                            {
                                                blocked = false;
                                                for (int k = -1; k <= 1; k++)
                                                {
                                                    for (int c = -1; c <= 1; c++)
                                                    {
                                                        if (map[h, x + j + k, y + i + c] == TileType.Corridor ||
                                                            map[h, x + j + k, y + i + c] == TileType.Room ||
                                                            map[h, x + j + k, y + i + c] == TileType.Entrance ||
                                                            map[h, x + j + k, y + i + c] == TileType.Staircase)
                                                        {
                                                            blocked = true;                                           // So that Rooms Don't EAT other stuff
                                                        }
                                                    }
                                                }
                                                if (!blocked)
                                                    map[h, x + j, y + i] = (r.Next(1000)) % 20 == 0 ? TileType.Chest : TileType.Room2; // type = room2 , except for 1/20 chance to make chest
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        //  saves map to the path of the specified TileType[] with the mapsize and seed for tracking / storage
        public void saveMap(string path, TileType[,,] data, int mapsize, int seed, int levels)
        {
            using StreamWriter writer = new StreamWriter(path);
            writer.WriteLine("Mapsize =" + mapsize);
            writer.WriteLine("Seed =" + seed);
            writer.WriteLine("Levels =" + levels);
            writer.WriteLine("-");
            for (int h = 0; h < levels; h++)
            {
                for (int y = 0; y < mapsize; y++)
                {
                    for (int x = 0; x < mapsize; x++)
                    {
                        writer.WriteLine(((short)data[h, y, x]).ToString());
                    }
                }
            }
            writer.Close();
        }


        //  Loads the map from the path , setting this classes local mapdata to that of the saved file , ready for recreation
        public void loadMap(string path)
        {
            using StreamReader reader = new StreamReader(path);

            //Get Header Values

            string ms = (reader.ReadLine().Replace("Mapsize =", ""));
            string se = (reader.ReadLine().Replace("Seed =", ""));
            string lv = (reader.ReadLine().Replace("Levels =", ""));
            int loadedMapSize = 0, loadedSeed = 0, loadedLevels = 0;
            try { loadedMapSize = int.Parse(ms); } catch { Debug.Log("Map Corrupted / " + ms); throw; }
            try { loadedSeed = int.Parse(se); } catch { Debug.Log("Map Corrupted / " + se); throw; }
            try { loadedLevels = int.Parse(lv); } catch { Debug.Log("Map Corrupted / " + lv); throw; }

            // Skips the "-" separator.
            reader.ReadLine();

            TileType[,,] temp = new TileType[loadedLevels, loadedMapSize + 2, loadedMapSize + 2];
            for (int h = 0; h < loadedLevels; h++)
            {
                for (int y = 0; y < loadedMapSize; y++)
                {
                    for (int x = 0; x < loadedMapSize; x++)
                    {
                        try { temp[h, y, x] = (TileType)(short.Parse(reader.ReadLine())); } catch { Debug.Log("Map Corrupted"); throw; }

                    }
                }
            }
            reader.Close();

            mapsize = loadedMapSize;
            seed = loadedSeed;
            r = new System.Random(loadedSeed);
            levels = loadedLevels;
            genmap = new int[loadedLevels];
            map = temp;

        }

        /// <summary>
        /// Same parsing as loadMap, reading from text instead of a file.
        /// </summary>
        public void loadMapFromString(string text)
        {
            StringReader reader = new StringReader(text);

            //Get Header Values

            string ms = (reader.ReadLine().Replace("Mapsize =", ""));
            string se = (reader.ReadLine().Replace("Seed =", ""));
            string lv = (reader.ReadLine().Replace("Levels =", ""));
            int loadedMapSize = 0, loadedSeed = 0, loadedLevels = 0;
            try { loadedMapSize = int.Parse(ms); } catch { Debug.Log("Map Corrupted / " + ms); throw; }
            try { loadedSeed = int.Parse(se); } catch { Debug.Log("Map Corrupted / " + se); throw; }
            try { loadedLevels = int.Parse(lv); } catch { Debug.Log("Map Corrupted / " + lv); throw; }

            reader.ReadLine();

            TileType[,,] temp = new TileType[loadedLevels, loadedMapSize + 2, loadedMapSize + 2];
            for (int h = 0; h < loadedLevels; h++)
            {
                for (int y = 0; y < loadedMapSize; y++)
                {
                    for (int x = 0; x < loadedMapSize; x++)
                    {
                        try { temp[h, y, x] = (TileType)(short.Parse(reader.ReadLine())); } catch { Debug.Log("Map Corrupted"); throw; }

                    }
                }
            }

            mapsize = loadedMapSize;
            seed = loadedSeed;
            r = new System.Random(loadedSeed);
            levels = loadedLevels;
            genmap = new int[loadedLevels];
            map = temp;
        }
    }
}
