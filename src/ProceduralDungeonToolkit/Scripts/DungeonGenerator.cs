/*
 * Builds a playable dungeon from a 3D grid of TileType values and keeps it running in a Unity
 * scene. GenerateTileMap fills the MapHolder m in one of three ways: from the legacy generator,
 * from MapGeneratorV2 (optionally retried until generation requirements pass), or from a saved
 * map. PlaceObjectsOnTile then turns each (level, x, y) cell into a node GameObject whose first
 * child holds walls, floors, furniture and pattern-matched custom objects. The whole pass runs in
 * one call through PerformGenerateRoutine, or is spread across frames by Update driving
 * PerformSmoothGenerateRoutine; both end with avoidance priorities, item spawners, player
 * placement, mobs and a navmesh rebuild. All random choices draw from the shared static rand in
 * cell order, so the same seed, settings and call order reproduce the same layout, while after
 * generation Update keeps nodes near tmboOrigin active through a depth-limited flood search.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using NavmeshScripts;
using System.Collections.Generic;
using ProceduralDungeonToolkit.Multiplayer;
using System;
using Random = UnityEngine.Random;

namespace ProceduralDungeonToolkit.Scripts {
    
    /// <summary>
    /// Runs as a scene component: Start may start an immediate build, Update drives the
    /// frame-by-frame build and runtime node activation, and the GUI link calls
    /// GenerateFromOfflineGUI, GenerateFromOnlineGUI and RemoveGeneratedMapAndReset. Most public
    /// fields are inspector settings read at call time, so changing them between builds changes the
    /// next layout.
    /// </summary>
    public class DungeonGenerator : MonoBehaviour {
        
        
        
        /// <summary>
        /// Each add toggle is checked twice: PlaceObjectsOnTile tests it before choosing a spot,
        /// and the matching new method returns null when it is off. InitializeGenerator sets
        /// canGenerateWithPrefabs when any toggle is on or a custom object resolves to a prefab.
        /// </summary>
        [Header("Object Toggles")]
        [Space(5)]
        public bool addFloor = true;
        public bool addCeiling = true;
        public bool addWall = true;

        /// <summary>
        /// Offsets added to the node center before a piece is moved, in world units for 3-unit
        /// nodes. For pieces with a Relative flag the offset is written as if the piece faced
        /// south; for example the torch's z of -1.48 becomes +1.48 on a north wall (direction -1),
        /// and north is the +z side because j+1 maps to a larger z in getNodeCenter.
        /// </summary>
        [Header("Object Translations")]
        [Space(5)]
        public Vector3 floorTranslation = new Vector3(0, -2f,  0); 
        public Vector3 ceilingTranslation = new Vector3( 0 ,  2f,  0);
        public Vector3 wallTranslation = new Vector3( 0 ,  0   ,  0);
        public Vector3 entranceTranslation = new Vector3( 0 ,  -2f ,   0);
        public Vector3 stairsTranslation = new Vector3( 0 ,  1f ,   0);
        public Vector3 torchTranslation = new Vector3( 0 ,  .2f  ,   -1.48f);
        public Vector3 drawerTranslation = new Vector3(0 ,  -.5f  ,   -1.2f);
        public Vector3 smallDrawerTranslation = new Vector3(0 ,  -1.5f  ,   -1.2f);
        public Vector3 barrelTranslation = new Vector3(0 ,  -1.5f  ,   -1f);
        public Vector3 barrelBunchTranslation = new Vector3(0 ,  -1.5f  ,   -1f);
        public Vector3 paintTranslation = new Vector3(0 ,  .2f  ,   -1.5f);
        public Vector3 tableTranslation = new Vector3( 0 ,  0  ,   0f);
        public Vector3 cellTranslation = new Vector3( 0 , 0   ,   -1.2f);
        public Vector3 firepitTranslation = new Vector3(0 , -1.4f   , 0);

        /// <summary>
        /// When a Relative flag is true the offset is turned to the chosen wall: a vertical
        /// placement multiplies x and z by direction, a horizontal one maps (x, y, z) to
        /// (-z·direction, y, x·direction) and yaws the piece by -90·direction degrees. Example:
        /// torch (0, .2, -1.48) on a west wall (direction -1, horizontal) becomes (-1.48, .2, 0),
        /// toward the i-1 side. When false the offset is used as written.
        /// </summary>
        public bool torchRelative = true;
        public bool drawerRelative = true;
        public bool smallDrawerRelative = true;
        public bool barrelRelative = true;
        public bool barrelBunchRelative = true;
        public bool paintRelative = true;
        public bool cellRelative = true;

        [SerializeField]
        private Quaternion lookrotation;

        /// <summary>
        /// Both sizes feed every generator: MapGeneratorV1.generateMap receives (roomrand,
        /// roomsize), and MapGeneratorV2 and the premade trigger processing receive them as
        /// roomsize, roomrand.
        /// </summary>
        [Range(1, 5)]
        public int roomsize = 2;
        [Range(1, 5)]
        public int roomrand = 2;

        /// <summary>
        /// Number of levels requested from the generators; GenerateTileMap overwrites it with the
        /// level count of a loaded map.
        /// </summary>
        [Range(1, 10)]
        public int maxFloors = 1;

        /// <summary>
        /// Object the player spawn moves and whose components get an inventory reset and minimap
        /// data. When it is null at the end of generation it is replaced by tmboOrigin;
        /// PositionCull also measures from it.
        /// </summary>
        [Header("Pooling Origin ( Player )")]
        public GameObject player;

        /// <summary>
        /// Prefabs cloned by the new methods. Each clone is parented under the node's first child;
        /// a child named Navmap is moved to GlobalNavmap, and a clone with a SpawnableMob component
        /// is moved there too.
        /// </summary>
        [Space(5)]
        [Header("Object Slots")]
        public GameObject floor;
        public GameObject ceiling;
        public GameObject solidwall;
        public GameObject door;
        public GameObject drawer;
        public GameObject sdrawer;
        public GameObject barrel;
        public GameObject barrelbunch;
        public GameObject table;
        public GameObject cell;
        public GameObject cell2;
        public GameObject torch;
        public GameObject paint1;
        public GameObject paint2;
        public GameObject stairs;
        public GameObject firepit;
        /// <summary>
        /// Replaced with a fresh empty scene object by InitializeGenerator; newCustomObject uses it
        /// as the starting value of its local result.
        /// </summary>
        public GameObject emptyObject;

        /// <summary>
        /// Toggles for the remaining built-in pieces; all default to off, so with only floor,
        /// ceiling and walls on the layout gets no doors or furniture.
        /// </summary>
        public bool addEntrances = false;
        public bool addDrawer = false;
        public bool addSmallDrawer = false;
        public bool addBarrel = false;
        public bool addBarrelBunch = false;
        public bool addTable = false;
        public bool addCell = false;
        public bool addCell2 = false;
        public bool addTorch = false;
        public bool addPaint = false;
        public bool addPaint2 = false;
        public bool addStairs = false;
        public bool addFirepit = false;

        /// <summary>
        /// Loaded from Resources in InitializeGenerator, replacing any inspector value. Its
        /// list.customObjects is read by position: newCustomObject indexes it with CustomObject.id,
        /// and PriorityChecking maps names to those same ids.
        /// </summary>
        [Space(5)]
        [Header("Custom Objects")]
        [Header("Use Custom Editor by importing the Dependencies package")]
        public CustomObjectListContainer customObjectContainer;

        [Header("Performance Settings")]
        [Space(5)]
        [Range(2, 50)]
        public int bufferSize = 5;
        [SerializeField]
        private Vector3 direction;
        /// <summary>
        /// One node GameObject per cell, indexed [level, x, y] like m.data. PlaceObjectsOnTile sets
        /// each entry and sets it back to null when nothing was placed, so loops over nodes must
        /// skip nulls.
        /// </summary>
        public GameObject[,,] nodes;

        public ArrayList activeitems = new ArrayList();
        public ArrayList inactiveitems = new ArrayList();

        [SerializeField]
        private Vector3 setposition;
        [HideInInspector]
        public bool firstStart = true;

        /// <summary>
        /// Current map: data[level, x, y] of TileType plus width, height, levels, seed and optional
        /// triggers. GenerateTileMap replaces it on each run, and every later step reads its sizes.
        /// </summary>
        public MapHolder m;

        /// <summary>
        /// When true, GenerateTileMap loads currentMapPath instead of generating; in a player build
        /// the path only needs to be non-empty, because the map comes from the Level text asset
        /// that ArchiveMapForBuild writes.
        /// </summary>
        public bool useSavedMap = false;
        public string currentMapPath = null;

        public CustomItem[] customItems;

        /// <summary>
        /// File paths of V2 model definitions, read from ModelList by LoadModelList. Being static,
        /// it and compiledModelLibrary are shared by every generator instance in the process.
        /// </summary>
        public static List<string> modelLibrary = new List<string>();
        /// <summary>
        /// Parsed models from CompileModels. InitializeGenerator switches on v2noModelMode when
        /// this ends up empty.
        /// </summary>
        public static List<Model> compiledModelLibrary = new List<Model>();
        [Header("Map Settings")]
        [Space(5)]
        public int seed;
        public int itemSeed;
        /// <summary>
        /// Grid size in tiles. The legacy generator is given only width and m takes its mapsize for
        /// both dimensions; a loaded map overwrites both fields.
        /// </summary>
        [Range(10, 1000)]
        public int width;
        [Range(10, 1000)]
        public int height;
        /// <summary>
        /// Player tile coordinates computed by PositionCull.
        /// </summary>
        private int px;
        private int py;
        public bool buildmode = false;

        public bool randomSeedMode = false;
        /// <summary>
        /// Parameters for the legacy MapGeneratorV1 only, passed as corridor ending, branching,
        /// staircase and room chances.
        /// </summary>
        [Header("Advanced Map Settings")]
        [Space(5)]
        [Range(0, 2f)]
        public float
            corridorBranching;
        [Space(5)]
        [Range(0, 2f)]
        public float
            corridorEnding;
        [Space(5)]
        [Range(0, 2f)]
        public float
            staircaseChance;
        [Space(5)]
        [Range(0, 2f)]
        public float
            roomChance;

        /// <summary>
        /// MapGeneratorV2 parameters. loadSettingsFile overwrites them from the settings text and
        /// saveSettings writes them back, so inspector edits made before InitializeGenerator runs
        /// are replaced by the saved values.
        /// </summary>
        [Header("V2 Map Settings")]
        [Space(5)]
        [Range(0, 1.0f)]
        public float
            v2Branch;
        [Space(5)]
        [Range(0, 1.0f)]
        public float
            v2Turn;
        [Space(5)]
        [Range(0, 1.0f)]
        public float
            v2End;
        [Space(5)]
        [Range(0, 1.0f)]
        public float
            v2Room;
        [Space(5)]
        [Range(0, 1.0f)]
        public float
            v2Stairs;
        [Space(5)]
        [Range(0, 1.0f)]
        public float
            v2Model;
        [Space(5)]
        [Range(0, 1.0f)]
        public float
            v2Csavoid;
        [Space(5)]
        public bool
            v2Planar;
        [Space(5)]
        public bool v2Priority;
        /// <summary>
        /// Makes V2 generation run with no model list. InitializeGenerator turns it on when no
        /// model compiles.
        /// </summary>
        public bool v2noModelMode;

        /// <summary>
        /// Runs removeAllDeadends on the finished V2 map; for premade maps it is passed into
        /// trigger processing instead.
        /// </summary>
        public bool v2CleanDeadends;

        public int v2MaxLengthOffset;
        public int v2CountOffset;
        public float v2EndRooms;

        /// <summary>
        /// Offset switch, parameter scaling and corridor length are passed straight through to
        /// MapGeneratorV2.
        /// </summary>
        public bool v2UseOffsets;
        public PScale v2ParameterScaling;
        public int v2CorridorMaxLength;

        //Tall Rooms
        public float v2TallRooms;
        /// <summary>
        /// Tall-room bounds; the file branch of loadSettingsFile falls back to 0 on a bad line
        /// while the Resources branch falls back to 1.
        /// </summary>
        public int v2TallRoomMaxHeight;
        public int v2TallRoomMinHeight;

        public float v2SpawnCorridorsFromRooms = 0;

        public float v2LargeCorridors;

        /// <summary>
        /// Requirement set checked after each V2 attempt when v2UseRequirements is on.
        /// loadSettingsFile rebuilds it from the settings text, so inspector values are replaced
        /// whenever settings load.
        /// </summary>
        [SerializeField]
        public GenerationRequirements v2GenerationRequirements = null;
        [SerializeField]
        public bool v2UseRequirements;
        /// <summary>
        /// Result of the final requirements check in GenerateTileMap.
        /// </summary>
        public static bool v2RequirementsMet = false;
        /// <summary>
        /// Attempts made in the current GenerateTileMap call; reset to 0 at its start.
        /// </summary>
        public static int v2CurrentTries = 0;
        /// <summary>
        /// Recomputed from the client and server flags on every Update while generation is
        /// incomplete; it picks the spawn method and whether a loaded map's seed or the shared seed
        /// is used.
        /// </summary>
        public static bool MultiplayerMode = false;
        /// <summary>
        /// Polled by Update once a map exists; when set and prefabs can be placed, the layout is
        /// deleted, rebuilt in one call and the flag cleared.
        /// </summary>
        public static bool RegenerateRequest = false;
        /// <summary>
        /// Upper bound on requirement retries. The retry loops are do-while, so at 0 or 1 exactly
        /// one attempt runs.
        /// </summary>
        [SerializeField]
        public int v2MaxGenTries;

        /// <summary>
        /// Parent for moved Navmap children and mobs. Its LocalNavMeshBuilder is rebuilt after each
        /// generation, and its children are destroyed when the layout is removed.
        /// </summary>
        [SerializeField]
        public GameObject GlobalNavmap;
        /// <summary>
        /// Per-column flags for PositionCull and PositionUNCull: true means the column's nodes may
        /// be switched off. Sized from width and height when InitializeGenerator runs.
        /// </summary>
        private bool[,] unloadmap;
        /// <summary>
        /// Settings path under the project's data folder; it is the same file that
        /// Resources.Load("PDTFiles/Saved Data/Settings") reads, so ArchiveSettingsForBuild keeps
        /// the two in step.
        /// </summary>
        public static string DEFAULT_SETTINGS_PATH {
            get {
                return Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/Settings.txt";
            }
        }
        /// <summary>
        /// Shared random source for layout details and V2 reseeding. It is created in
        /// InitializeGenerator and recreated for loaded maps; every furniture, torch, custom object
        /// and spawn choice draws from it in cell order, so adding or skipping one draw shifts
        /// every later choice.
        /// </summary>
        public static System.Random rand;
        /// <summary>
        /// Activation budget for PositionCull in smooth mode: the pass stops once poolIterations
        /// reaches this number.
        /// </summary>
        public int PoolingSmoothingIterations = 30;
        /// <summary>
        /// Spawn tile coordinates as (x, y, level), filled by findSpawns.
        /// </summary>
        public List<Vector3> spawns;
        /// <summary>
        /// When true, InitializeGenerator rescales the built-in translations once and
        /// ProcessRandomPositionAndRotation rescales custom object translations.
        /// </summary>
        public bool scaleTranslation = false;
        /// <summary>
        /// World size of one tile. getNodeCenter and worldPosToTileIndex use it, and
        /// scaleTranslationToNode divides it by translationNodeSize.
        /// </summary>
        public Vector3 nodeSize = new Vector3(3,   3,    3);
        /// <summary>
        /// Extra vertical spacing: each level is nodeSize.y + 2·floorHeight apart and level 0 is
        /// lifted by 2·floorHeight.
        /// </summary>
        public float floorHeight = 1;
        /// <summary>
        /// Node size the default translations were written for. With nodeSize (6,6,6) and this at
        /// (3,3,3), a scaled floor offset (0,-2,0) becomes (0,-4,0).
        /// </summary>
        public Vector3 translationNodeSize = new Vector3(3,    3,    3);
        /// <summary>
        /// Path given to the last loadSettingsFile call; GenerateTileMap checks whether it exists
        /// before V2 generation.
        /// </summary>
        public string lastSettingsFilePath;
        /*
         * The size of your scaled object -- smallest possible scale under ideal conditions.
         * Used when scaling generated object grid ( Node ) so translations are consistent.
         * Default scales assume 3x3 pieces under assumption of 1x1x1 'Pathway' and 'Floor' pieces in the LowPolyKit.
         */
        public List<GameObject> spawnedMobs;
        /// <summary>
        /// Count of nodes switched on by PositionCull, compared with PoolingSmoothingIterations in
        /// smooth mode.
        /// </summary>
        protected int poolIterations = 0;
        /// <summary>
        /// Selects the quarter-node offset used by spawnPlayerMPMode; values outside 0 to 3,
        /// including the default -1, give no offset.
        /// </summary>
        public static int SpawnPositionOffsetID = -1;
        /// <summary>
        /// Reset to 0 at the start of each build.
        /// </summary>
        public static int SpawnableMobCount = 0;

        /// <summary>
        /// Scratch values shared by ProcessRandomPositionAndRotation and the new methods; each
        /// placement overwrites them, so they describe only the most recent object.
        /// </summary>
        public Vector3 currentTranslationV3;
        public Vector4 currentTranslationV4;
        public Vector3 currentRotation;
        /// <summary>
        /// Random factor in [0, 1) drawn per custom object placement and applied to both the random
        /// translation and the random rotation ranges.
        /// </summary>
        public float currentScale;
        /// <summary>
        /// Set in InitializeGenerator when a toggled custom object resolves to a prefab.
        /// </summary>
        bool objectFound = false;
        bool playerErrorCaught;
        /// <summary>
        /// Set once by InitializeGenerator; gates tile placement in PerformGenerateRoutine and in
        /// the smooth build, and the regeneration path in Update.
        /// </summary>
        bool canGenerateWithPrefabs = false;

        /// <summary>
        /// Cells handled per frame by the smooth build. A 100 x 100 map with 2 levels has 20000
        /// cells, so placement takes 80 frames.
        /// </summary>
        private int tilesPerStep = 250;

        /// <summary>
        /// Local center of cell (i, j, l) measured from the generator; callers place objects at the
        /// generator position and translate by this. With nodeSize (3,3,3), floorHeight 1 and
        /// m.width 100: i = 50 gives x = 150 - 150 = 0, l = 0 gives y = 2 and l = 1 gives y = 2 + 5
        /// = 7. m.width/2 is integer division, so width 101 also centers on 50.
        /// </summary>
        public Vector3 getNodeCenter(int i, int j, int l) {
            return new Vector3(
                (i  *  nodeSize.x  - m.width/2  *  nodeSize.x),
                (floorHeight*2  +  l  *   (nodeSize.y  +  floorHeight*2)  ),
                (j  *  nodeSize.z  - m.height/2 * nodeSize.z));
        }

        public static string basepath = "/Saved Data/PDTFiles/Required Objects/";

        /// <summary>
        /// Scene object holding prefabs. With removeCollectionAtLaunch it is switched on during
        /// generation, because GameObject.Find only returns active objects and custom object slots
        /// are resolved by name, then switched off again at the end.
        /// </summary>
        public GameObject prefabCollection;
        public bool removeCollectionAtLaunch = false;
        [SerializeField]
        public bool requirementsDebug = false;

        /// <summary>
        /// Chooses MapGeneratorV1 over MapGeneratorV2 when no saved map is used.
        /// </summary>
        public bool useLegacyMapGenerator = true;

        /// <summary>
        /// For one custom object on one cell: pattern index to the facings (direction, horizontal)
        /// under which it matched. Rebuilt for each custom object in PlaceObjectsOnTile.
        /// </summary>
        public Dictionary<int,List<MatchedPatternInfo>> currentObjectMatchedPatterns;
        public List<MatchedPatternInfo> currentInfoList;
        public MatchedPatternInfo lastPatternInfo;
        /// <summary>
        /// Loop-exit flag shared by the First, Last and Any selection modes.
        /// </summary>
        public bool stopLoop;
        /// <summary>
        /// Misses counted by the Any selection mode; ten misses end its search.
        /// </summary>
        public int failCount;

        /// <summary>
        /// Enables flood-search activation: only nodes reachable from tmboOrigin's tile within
        /// tmboDistance steps stay active.
        /// </summary>
        [SerializeField]
        public bool usetmbo = false;
        /// <summary>
        /// Depth limit of the flood search, in steps between neighbouring non-empty tiles.
        /// </summary>
        [SerializeField]
        public int tmboDistance = 9;
        /// <summary>
        /// Deepest search pass at which an entrance tile may still be expanded; past it the search
        /// does not continue through doors.
        /// </summary>
        [SerializeField]
        public int tmboDoorDistance;
        /// <summary>
        /// Object whose position picks the flood search start tile; also the fallback player.
        /// </summary>
        [SerializeField]
        public GameObject tmboOrigin;
        /// <summary>
        /// Tiles returned by the latest flood search, as (x, y, level).
        /// </summary>
        List<Vector3> tmboLastSearch;

        /// <summary>
        /// Passed as the first four arguments of MapGeneratorV2.generateMap.
        /// </summary>
        public bool v2genNorth = true;

        public bool v2genSouth = true;

        public bool v2genEast = true;

        public bool v2genWest = true;

        /// <summary>
        /// Cells with a non-empty tile and a live node, stored as (x, y, level); nodes is indexed
        /// [level, x, y], so users write nodes[(int)v.z, (int)v.x, (int)v.y].
        /// </summary>
        List<Vector3> nonEmptyNodes;

        StartingItem startingItem;
        /// <summary>
        /// Count of nonEmptyNodes; the list is only assigned at the end of generation.
        /// </summary>
        public int nonEmptyNodeCount {
            get {
                return nonEmptyNodes.Count;
            }
        }
        /// <summary>
        /// Tile index of tmboOrigin at the last flood pass; Update reruns the search when the
        /// origin enters another tile.
        /// </summary>
        Vector3 tmboLastExecution; 
        /// <summary>
        /// usetmbo value at the last toggle pass, used to notice it being switched.
        /// </summary>
        bool lastTMBOState;
        /// <summary>
        /// Forces one toggle pass on the next Update; set after generation and when usetmbo
        /// changes.
        /// </summary>
        public bool tmboUpdateFlag = false;

        [SerializeField]
        public bool debugMode;
        public bool showSeed;

        /// <summary>
        /// Read from the LockedDoors settings line and written back by saveSettings.
        /// </summary>
        [SerializeField]
        public static float lockedDoors = 0f;
        /// <summary>
        /// Set when a new map is built.
        /// </summary>
        public bool mapRedrawFlag;

        [SerializeField]
        public bool useObjectCulling = true;
        /// <summary>
        /// When set, Start runs PerformGenerateRoutine in one frame.
        /// </summary>
        [SerializeField]
        public bool generateOnPlay;
        /// <summary>
        /// When true, each idle AreaSpawner3D is started after placement and the smooth build waits
        /// until no spawner is idle or active.
        /// </summary>
        [SerializeField]
        public bool fillAreaSpawnersOnGenerate;

        /// <summary>
        /// InitializeGenerator work is done once; the flag stays set across regeneration and
        /// RemoveGeneratedMapAndReset.
        /// </summary>
        public bool warm;
        /// <summary>
        /// A layout exists; Update only runs flood activation and regeneration while this is true.
        /// </summary>
        public bool generated;
        /// <summary>
        /// Drops the type of compiledModelLibrary[i] from both the maximum and the minimum model
        /// requirements; a type absent from a dictionary leaves it unchanged.
        /// </summary>
        public void RemoveTemplateFromRequirements(int i) {
            v2GenerationRequirements.maximumModelRequirements.Remove(compiledModelLibrary[i].type);
            v2GenerationRequirements.minimumModelRequirements.Remove(compiledModelLibrary[i].type);
        }

        /// <summary>
        /// Caches the UI link first, since the smooth build and GenerateFromOfflineGUI read its
        /// fields.
        /// </summary>
        void Start() {
            ui = GetComponent<GeneratorUILink>();
            if (generateOnPlay){
                PerformGenerateRoutine();
            }
        }

        /// <summary>
        /// Fraction of placement done, 0 to 1, mirrored to the progress bar.
        /// </summary>
        public float generationProgress = 0;
        public GeneratorUILink ui;
        /// <summary>
        /// Stage flags of PerformSmoothGenerateRoutine, set in order as each stage finishes;
        /// RemoveGeneratedMapAndReset clears them all so the next build starts from the first
        /// stage.
        /// </summary>
        bool beginSmoothGeneration = false;
        bool initStepFinished = false;
        bool generateStepFinished = false;
        bool finalStepFinished = false;
        bool progressUpdateStepFinished = false;
        bool areaSpawnerFillupStepFinished = false;
        /// <summary>
        /// Set when the whole build has finished; Update stops calling the smooth routine then.
        /// </summary>
        public bool generationCompleted = false; 

        private bool mapRedrawn;
        /// <summary>
        /// Cursor of the smooth build: the next cell to place, advanced level first, then y, then
        /// x.
        /// </summary>
        private int lastX;
        private int lastY;
        private int lastL;
        /// <summary>
        /// Either flag turns on MultiplayerMode in Update.
        /// </summary>
        public bool generatorClientMode;
        public bool generatorServerMode;
        /// <summary>
        /// Registry for networked interactive objects; RegisterInteractiveObjects adds each one and
        /// receives its NetworkID.
        /// </summary>
        public GeneratorMPLink mplink;
        /// <summary>
        /// Networked objects indexed by the NetworkID that mplink returns.
        /// </summary>
        public INetworkObject[] iobjects;
        /// <summary>
        /// Seed of the V2 attempt that produced the kept map; copied into seed after the retry
        /// loop.
        /// </summary>
        public int LastUsedSeed;
        /// <summary>
        /// True when the last placed cell got no objects and its node was destroyed.
        /// </summary>
        public bool lastNodeEmpty;
        /// <summary>
        /// Trigger-processed map of the latest requirement attempt on a premade map.
        /// </summary>
        public TileType[,,] tempData;

        /// <summary>
        /// Per frame: advances the smooth build until it reports completion, keeps the cursor free
        /// during a build, and once a layout exists keeps flood activation current and answers
        /// regeneration requests.
        /// </summary>
        void Update() {

            if (!generationCompleted && beginSmoothGeneration)
            {
                // One stage per call; true only when every stage, including any wait for area
                // spawners, is done.
                generationCompleted = PerformSmoothGenerateRoutine();
                
            }

            // While building, multiplayer keeps running when the window loses focus, and the
            // cursor stays visible and unlocked.
            if (!generationCompleted)
            {
                MultiplayerMode = generatorClientMode || generatorServerMode;
                if (MultiplayerMode)
                {
                    Application.runInBackground = true;
                }
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
            if (generated){

                // Switching usetmbo either way forces a pass, so turning it off reactivates every
                // listed node.
                if (usetmbo != lastTMBOState){
                    tmboUpdateFlag = true;
                }
                // Tile indices are compared as (x, y, level), so movement inside one tile triggers
                // nothing; a pass also runs whenever the update flag is set.
                if ((usetmbo && worldPosToTileIndex(tmboOrigin.transform.position) != tmboLastExecution) || tmboUpdateFlag){
                    if (usetmbo){
                        // With usetmbo off no search runs, and performTMBOToggle switches every
                        // listed node on.
                        tmboLastSearch = performTMBOFloodSearch(worldPosToTileIndex(tmboOrigin.transform.position), tmboDistance);
                    }
                    performTMBOToggle();


                    // Stored after the toggle, so later frames see no change until the origin
                    // enters another tile.
                    tmboLastExecution = worldPosToTileIndex(tmboOrigin.transform.position);
                    tmboUpdateFlag = false;

                    lastTMBOState = usetmbo;

                }

                // Regeneration rebuilds in one frame: old children go first, then
                // PerformGenerateRoutine reuses the warm initialization instead of reloading
                // files.
                if (RegenerateRequest && canGenerateWithPrefabs) {
                    DeleteGeneratedLayout();
                    PerformGenerateRoutine();
                    mapRedrawFlag = true;
                    RegenerateRequest = false;
                }
            }
        }

        /// <summary>
        /// Starts a single-player smooth build. An empty seed field sets randomSeedMode and seed 0,
        /// so GenerateTileMap picks a tick-count seed; text such as "42" sets seed 42 with
        /// randomSeedMode off. beginSmoothGeneration is set first, so the next Update starts the
        /// build.
        /// </summary>
        public void GenerateFromOfflineGUI() {
            PlayerActionManager.networkedMode = false;
            beginSmoothGeneration = true;
            
            seed = ((randomSeedMode = String.IsNullOrEmpty(ui.seedField.text)) == true) ? 0 : int.Parse(ui.seedField.text);
        }
        /// <summary>
        /// Starts a networked smooth build without touching seed, so the value already in seed is
        /// used.
        /// </summary>
        public void GenerateFromOnlineGUI() {
            PlayerActionManager.networkedMode = true;
            beginSmoothGeneration = true;
        }
        /*
         * Initialize Generator Settings. Called Before Generation Actual Begins.
         * 
         */
        private void InitializeGenerator() {
            // Runs once: loads custom objects, settings and models, resolves prefab slots, seeds
            // rand and decides whether any prefab can be placed.
            if (!warm){
                objectFound = false;
                emptyObject = new GameObject("emptyobject");

                // Resources.Load returns null when the asset is absent, which leads to the
                // fallback below.
                customObjectContainer = Resources.Load("PDTFiles/Saved Data/CustomObjects", typeof(CustomObjectListContainer)) as CustomObjectListContainer;
                if (customObjectContainer == null || customObjectContainer.list.customObjects == null) {
                    Debug.Log("Custom Objects File Corrupt or Missing - Open the Toolkit GUI to create a new Save File");
                    // An empty list stands in, so the dungeon is built from the built-in pieces.
                    customObjectContainer = ScriptableObject.CreateInstance<CustomObjectListContainer>();
                }

                UpgradeObjects();
                SaveAsset(customObjectContainer);
                // loadFromRes is true, so settings always come from the Settings text asset in
                // Resources; the path argument is only recorded in lastSettingsFilePath.
                loadSettingsFile(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/Settings.txt", true);
                // Settings are read before the model list, so the requirement set built inside
                // loadSettingsFile uses whatever modelLibrary held beforehand.
                if (!v2noModelMode) {
                    LoadModelList(true);
                    CompileModels();
                }
                // With no compiled model, V2 generation falls back to no-model mode.
                if (compiledModelLibrary.Count == 0) {
                    v2noModelMode = true;
                }
                //Conduct a consistency check to see if the object the object referenced by the name stored
                //in prefabName is the same object stored in the scene under the variable slot. If it is not
                //we need to prioritize the object that the prefabName stored object refers to, because this
                //is in fact the true reference point for the prefab we want to work with and is what is actually
                //stored in the file. This is done to prevent false warnings that objects are missing when they are actually
                //not.
                for (int i =0; i < customObjectContainer.list.customObjects.Length; i++) {
                    CustomObject temp = customObjectContainer.list.customObjects[i];
                    // Only toggled entries count. An entry with a slot counts as found; one
                    // without is looked up by its stored prefabName, and a match both fills the
                    // slot and refreshes the name.
                    if (temp.toggle) {
                        if (temp == null) {
                            Debug.Log("Custom Object Null - Open the PDT GUI to toggle off or fix the custom object list");
                        }
                        else if (temp.slot != null) {
                            objectFound = true;
                        }
                        else {

                            if (!String.IsNullOrEmpty(temp.prefabName)) {
                                 temp.slot = GameObject.Find(temp.prefabName);
                               
                            }

                            if (temp.slot != null && !String.IsNullOrEmpty(temp.slot.name)) {
                                temp.prefabName = temp.slot.name;
                                 objectFound = true;
                            }
                        }
                    }
                }

                //Generate the seed to use.
                if ((randomSeedMode && generateOnPlay) || seed == 0) {
                    seed = System.Environment.TickCount;
                }
                // Seeded once here; a loaded map reseeds it, otherwise regenerations continue the
                // same sequence.
                rand = new System.Random (seed);
                unloadmap = new bool[width, height];

                // Scaling runs here only, behind the warm flag, so the translations are scaled
                // once rather than compounding on each build.
                if (scaleTranslation) {
                    initNodeScaledTranslations();
                }


                // Any enabled built-in piece or any found custom object allows placement.
                if ((objectFound || addWall || addFloor || addCeiling
                    || addEntrances || addTorch || addDrawer
                    || addSmallDrawer || addBarrel || addCell || addCell2 ||
                    addStairs || addPaint || addPaint2 || addBarrelBunch || addFirepit)) {
                    canGenerateWithPrefabs = true;
                }

                // Set last, so an exception earlier in this method leaves initialization to run
                // again on the next call.
                warm = true;
            }
        }

        /**
         * Handles gameobject/node activation, spider and player spawning, and map generation/initialization.
         */
        private void PerformGenerateRoutine() {
            // Builds everything in one call; PerformSmoothGenerateRoutine runs the same steps
            // spread over frames.
            if (!warm)  {
                InitializeGenerator();
            }
            // Prefab collection on while slots may be looked up by name.
            if (removeCollectionAtLaunch) {
                prefabCollection.SetActive(true);
            }
                // Per-run lists and static registries are reset so objects from an earlier build
                // are not counted again.
                spawns = new List<Vector3>();
                spawnedMobs = new List<GameObject>(100);
                SpawnableMobCount = 0;
                CustomItemSpawner.activeSpawners.Clear();

                LightLevelChecker.lightCheckers.Clear();
                SpawnableMob.mapPoints = null;
                CustomItemSpawner.uniqueItemsGenerated.Clear();

                // Tile map and node placement are skipped entirely when no prefab can be placed.
                if (canGenerateWithPrefabs) {
                    GenerateTileMap();
                    GenerateEnvironment();
                }

                // PriorityChecking inspects placed objects, so it must follow placement and
                // precede item spawning.
                PriorityChecking();
                CustomItemSpawner.SpawnItems();

                if (fillAreaSpawnersOnGenerate) {
                    // Each Begin is expected to take the spawner out of the idle list. The loop
                    // runs until the list is empty; with no idle spawner it does nothing.
                    while (AreaSpawner3D.idleSceneSpawners.Count > 0) {
                        AreaSpawner3D.idleSceneSpawners[0].Begin();
                    }
                }

                // The player falls back to the flood origin.
                if (player == null) {
                        player = tmboOrigin;
                }
                if (player != null) {
                    // findSpawns appends to the list reset above; spawnPlayer then picks one entry
                    // with rand.
                    findSpawns();
                    spawnPlayer();
                    if (player.GetComponent<PlayerInventory>() != null) {
                        player.GetComponent<PlayerInventory>().ResetInventory();
                    }

                    // The minimap gets the type colors and the whole tile map with its dimensions.
                    if (player.GetComponent<ShaderMinimapManager>()) {
                        player.GetComponent<ShaderMinimapManager>().SendColorsToShader(DrawMap.getTypeColorArray());
                        player.GetComponent<ShaderMinimapManager>().SendMapToShader(m.data, m.width, m.height, m.levels);
                    }
                }

                // Every placed child goes through UnlinkNavmapAndMobs again, moving any Navmap
                // children and mobs still inside a node under GlobalNavmap and collecting the mobs
                // for spawnMobs.
                UnlinkTaggedObjects();

                // Mobs are spawned after the player is placed.
                spawnMobs();

                int c = 0;

                foreach (GameObject g in nodes) {
                    if (g != null) {
                        if (g.name.Contains("Node")) {
                            c++;
                        }
                    }
                }

                // Collection off again once all lookups are done.
                if (removeCollectionAtLaunch) prefabCollection.SetActive(false);

                // Taken after placement, so destroyed empty nodes are excluded; flood toggling
                // iterates this list.
                nonEmptyNodes = getMapNonEmptyNodes();
                // The navmesh is rebuilt after all Navmap pieces sit under GlobalNavmap.
                GlobalNavmap.GetComponent<LocalNavMeshBuilder>().UpdateNavMesh(false);
                if (usetmbo) {
                    tmboUpdateFlag = true;
                }
                // Setting generationCompleted keeps Update from starting the smooth build on top
                // of this one.
                generated = generationCompleted = true;
                if (player.GetComponent<PlayerActionManager>() != null && player.GetComponent<PlayerActionManager>().hasPauseMenu) {
                    player.GetComponent<PlayerActionManager>().SetPauseMode(false,true);
                }

        }

        /**
         * Handles gameobject/node activation, spider and player spawning, and map generation/initialization.
         */
        private bool PerformSmoothGenerateRoutine() {


            // Returns after only showing the progress UI, so it is drawn before the heavy
            // initialization frame.
            if (!progressUpdateStepFinished) {
                ui.progress.gameObject.SetActive(true);
                ui.progressInfo.text = "Generating Tile Map...";
                progressUpdateStepFinished = true;
                return false;
            }
            if (!initStepFinished) {
                mapRedrawFlag = true;
                // Same one-time initialization as the immediate path.
                if (!warm) {
                    InitializeGenerator();
                }
                if (removeCollectionAtLaunch) prefabCollection.SetActive(true);

                
                spawns = new List<Vector3>();
                spawnedMobs = new List<GameObject>(100);
                SpawnableMobCount = 0;
                CustomItemSpawner.activeSpawners.Clear();

                LightLevelChecker.lightCheckers.Clear();
                SpawnableMob.mapPoints = null;
                CustomItemSpawner.uniqueItemsGenerated.Clear();

                // The tile map is built here whether or not prefabs can be placed.
                GenerateTileMap();

                // Sized after GenerateTileMap, which may have replaced width, height and the level
                // count with those of a loaded map.
                nodes = new GameObject[m.levels, width, height];
                initStepFinished = true; 
                return false;
            }

            //Generate maps and objects.
            if (!generateStepFinished)
            {

                ui.progressInfo.text = "Building Level Environment...";
                // Without placeable prefabs this stage does nothing and control falls through to
                // the final stage in the same frame.
                if (canGenerateWithPrefabs)
                {

                    // Cell order matches GenerateEnvironment's loops (x outer, then y, level
                    // inner), so the same seed draws rand in the same order and gives the same
                    // layout as the immediate path.
                    for (int i = 0; i < tilesPerStep; i++)
                    {
                        PlaceObjectsOnTile(lastX, lastY, lastL);
                        lastL++;

                        if (lastL >= m.levels)
                        {
                            lastL = 0;
                            lastY++;
                            if (lastY >= height)
                            {
                                lastY = 0;
                                lastX++;
                                if (lastX >= width)
                                {
                                    // Past the last column placement is done; the label names the
                                    // next stage.
                                    if (fillAreaSpawnersOnGenerate) { 
                                        ui.progressInfo.text = "Filling Area Spawners...";
                                    }
                                    else
                                    {
                                        ui.progressInfo.text = "Finalizing...";
                                    }
                                    generateStepFinished = true;
                                    return false;
                                }
                            }
                        }
                    }

                    // Progress counts finished columns and rows: width 100, height 100 and the
                    // cursor at x 25, y 50 give (2500 + 50) / 10000 = 0.255.
                    UpdateGenerationProgress((float)(lastX * height + lastY) / (width * height));
                    return false;
                }
            }
            // The final stage mirrors the tail of PerformGenerateRoutine, with networked spawning
            // and object registration added.
            if (!finalStepFinished)
            {
                PriorityChecking();
                CustomItemSpawner.SpawnItems();

                    if (fillAreaSpawnersOnGenerate) {
                        while (AreaSpawner3D.idleSceneSpawners.Count > 0) {
                            AreaSpawner3D.idleSceneSpawners[0].Begin();
                        }
                    }
                
                if (player==null) {
                    player = tmboOrigin;
                }
                if (player != null) {
                    findSpawns();
                    // Networked players get a quarter-node offset from the spawn center, chosen by
                    // SpawnPositionOffsetID.
                    if (!MultiplayerMode) {
                        spawnPlayer();
                    }
                    else {
                        spawnPlayerMPMode(DungeonGenerator.SpawnPositionOffsetID);
                    }

                    if (player.GetComponent<PlayerInventory>() != null) {
                        player.GetComponent<PlayerInventory>().ResetInventory();
                    }

                    if (player.GetComponent<ShaderMinimapManager>()) {
                        player.GetComponent<ShaderMinimapManager>().SendColorsToShader(DrawMap.getTypeColorArray());
                        player.GetComponent<ShaderMinimapManager>().SendMapToShader(m.data, m.width, m.height, m.levels);
                    }
                }
                
                UnlinkTaggedObjects();
               
                spawnMobs();

                int c = 0;

                foreach (GameObject g in nodes) {
                    if (g != null) {
                        if (g.name.Contains("Node")) {
                            c++;
                        }
                    }
                }

                if (removeCollectionAtLaunch) prefabCollection.SetActive(false);

                nonEmptyNodes = getMapNonEmptyNodes();
                if (MultiplayerMode)
                {
                    // Registration reads nonEmptyNodes, so it runs after that list is built.
                    RegisterInteractiveObjects();
                }
                
                GlobalNavmap.GetComponent<LocalNavMeshBuilder>().UpdateNavMesh(false);
                if (usetmbo) {
                    tmboUpdateFlag = true;
                }
                finalStepFinished = true;
            }
            // Runs on this and every later call until the build is done.
            if (finalStepFinished) {
                // With area spawner filling on, the build waits until no spawner is active or
                // idle.
                areaSpawnerFillupStepFinished = (AreaSpawner3D.activeSceneSpawners.Count == 0 && AreaSpawner3D.idleSceneSpawners.Count == 0);
                if (!areaSpawnerFillupStepFinished && fillAreaSpawnersOnGenerate) {
                    return false;
                }

                // UI hidden and the map flagged as generated.
                ui.progress.gameObject.SetActive(false);
                ui.progressInfo.text = "";
                generated = true;

                if (player.GetComponent<PlayerActionManager>() != null && player.GetComponent<PlayerActionManager>().hasPauseMenu)
                {
                    player.GetComponent<PlayerActionManager>().SetPauseMode(false, true);
                }
            }

            // The player is switched on only once the build reports done.
            player.SetActive(true);
            return true;

        }
        /*
         * Initializes generator with default translations. Default translations are equal to the sizes of LowPoly Kit's default node size.
         * A node represents the size of your own object that is used to make up the grid the generator uses to place translations.
         * If you are using the LowPolyKit, or if your objects are scaled the same way, you may not need to change anything. Otherwise, set
         * your translations, or set scaleTranslation to true in order to let the Dungeon Toolkit scale them for you.
         */
        private void initTranslations() {
            // Defaults for 3-unit nodes. The Vector4 values convert implicitly to the Vector3
            // fields, keeping x, y and z; the torch default becomes (0, .2, 0).
            floorTranslation = new Vector3(0, -2f, 0);
            ceilingTranslation = new Vector3(0, 2f, 0);
            wallTranslation = new Vector3(0, 0f, 0);
            entranceTranslation = new Vector3(0, -2f, 0);
            stairsTranslation = new Vector3(0, 1f, 0);
            torchTranslation = new Vector4(0, .2f, 0f, 1.52f);
            drawerTranslation = new Vector4(0, -.5f, 0f, 1.2f);
            smallDrawerTranslation = new Vector4(0, -1.5f, 0f, 1.2f);
            barrelTranslation = new Vector4(0, -1.5f, 0f, 1.0f);
            barrelBunchTranslation = new Vector4(0, -1.5f, 0f, 1.0f);
            paintTranslation = new Vector4(0, .2f, 0f, -1.5f);
            tableTranslation = new Vector3(0, 0f, 0f);
            cellTranslation = new Vector4(0, 0f, 0f, 1.2f);
            firepitTranslation = new Vector3(0, -1.4f, 0);
        }

        /// <summary>
        /// Rescales each built-in offset by nodeSize / translationNodeSize per axis. The V4 calls
        /// receive the Vector3 fields as Vector4 with w = 0 and convert back dropping w, so they
        /// scale x, y and z exactly as scaleTranslationToNode does.
        /// </summary>
        private void initNodeScaledTranslations() {
            floorTranslation = scaleTranslationToNode(floorTranslation);
            ceilingTranslation = scaleTranslationToNode(ceilingTranslation);
            wallTranslation = scaleTranslationToNode(wallTranslation);
            entranceTranslation = scaleTranslationToNode(entranceTranslation);
            stairsTranslation = scaleTranslationToNode(stairsTranslation);
            torchTranslation = scaleTranslationToNodeV4(torchTranslation,true);
            drawerTranslation = scaleTranslationToNodeV4(drawerTranslation, true);
            smallDrawerTranslation = scaleTranslationToNodeV4(smallDrawerTranslation, true);
            barrelTranslation = scaleTranslationToNodeV4(barrelTranslation, true);
            barrelBunchTranslation = scaleTranslationToNodeV4(barrelBunchTranslation, true);
            paintTranslation = scaleTranslationToNodeV4(paintTranslation, true);
            tableTranslation = scaleTranslationToNodeV4(tableTranslation, true);
            cellTranslation = scaleTranslationToNodeV4(cellTranslation, true);
            firepitTranslation = scaleTranslationToNode(firepitTranslation);
        }


        /**
         * Transforms a world position Vector3 to a tile position Vector3. Performs y(height) calculations
         * as well. 
         */

        public Vector3 ti;
        /// <summary>
        /// Maps a world position to (x, y, level), the same ordering nonEmptyNodes uses, and also
        /// stores it in ti. With nodeSize 3, floorHeight 1 and m.width and m.height 100, position
        /// (0, 7, 0) gives x = floor(1.5 / 3) + 50 = 50, level = floor(8.5 / 5) = 1 and y = 50. The
        /// level is clamped into 0 to levels-1; x and y are not clamped.
        /// </summary>
        public Vector3 worldPosToTileIndex(Vector3 wpos) {
            ti = new Vector3();
            ti.x = (int)Mathf.Floor((wpos.x + nodeSize.x/2.0f) / nodeSize.x) + m.width/2;
            ti.z = (int)Mathf.Floor((wpos.y + nodeSize.y/2.0f) / (nodeSize.y + floorHeight*2));
            ti.y = (int)Mathf.Floor((wpos.z + nodeSize.z/2.0f) / nodeSize.z) + m.height/2;
            if (ti.z < 0) {
                ti.z = 0;
            }
            if (ti.z >= m.levels) {
                ti.z = (m.levels-1);
            }
            return ti;
        }
        /**
         * Performs a modified breadth first search starting at the specified tile index. This method will search
         * in the 3 spatial dimensions in no particular order. The maxDist variable will control how many links away
         * the search can go. Higher values can yield much higher computational cost but will produce a better flood
         * search in all directions.
         */
        public List<Vector3> performTMBOFloodSearch(Vector3 start, int maxDist){
            //Current best queue.
            List<Vector3> visited =  new List<Vector3>();
            //List for the next pass to expand with, and the current working list.
            List<Vector3> workingset = new List<Vector3>();
            List<Vector3> nextworkingset = new List<Vector3>();

            // The start is listed even when its tile is empty.
            visited.Add(start);
            workingset.Add(start);


            //Begin search loop.
            Vector3 temp;
            TileNeighborhood n;
            // Breadth first by layers: each pass expands only the tiles the previous pass added,
            // so after maxDist passes every tile within maxDist steps of the start is listed.
            // visited is a List, so each Contains is a linear scan.
            for (int depth = 0; depth < maxDist; depth++){
                foreach (Vector3 c in workingset){
                    n = m.getNeighbors3D((int)c.x, (int)c.y, (int)c.z);
                    // An entrance tile is expanded only while depth is at most tmboDoorDistance;
                    // it is still listed, so the door stays active. Example: with tmboDoorDistance
                    // 2, a door first reached three steps away is listed, but nothing beyond it is
                    // added through it.
                    if ((!TileTypeUtils.IsTileTypeMatching(TileType.ANYENTRANCE,n.center) || depth <= tmboDoorDistance)) {
                        // Neighbour offsets: north is y+1, south y-1, west x-1, east x+1, above
                        // level+1, below level-1; only neighbours matching NONEMPTY are followed.
                        if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.north)) {
                            temp = new Vector3(c.x, (c.y + 1), c.z);
                            if (!visited.Contains(temp)) {
                                visited.Add(temp);
                                nextworkingset.Add(temp);
                            }
                        }

                        if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.south)) {
                            temp = new Vector3(c.x, (c.y - 1), c.z);
                            if (!visited.Contains(temp)) {
                                visited.Add(temp);
                                nextworkingset.Add(temp);
                            }
                        }

                        if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.west)) {
                            temp = new Vector3((c.x - 1), (c.y), c.z);
                            if (!visited.Contains(temp)) {
                                visited.Add(temp);
                                nextworkingset.Add(temp);
                            }
                        }

                        if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.east)) {
                            temp = new Vector3((c.x + 1), (c.y), c.z);
                            if (!visited.Contains(temp)) {
                                visited.Add(temp);
                                nextworkingset.Add(temp);
                            }
                        }
                        if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.above)) {
                            temp = new Vector3(c.x , c.y, (c.z +1));
                            if (!visited.Contains(temp)) {
                                visited.Add(temp);
                                nextworkingset.Add(temp);
                            }
                        }

                        if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.below)) {
                            temp = new Vector3(c.x , c.y, (c.z -1));
                            if (!visited.Contains(temp)) {
                                visited.Add(temp);
                                nextworkingset.Add(temp);
                            }
                        }
                    } 
                }
                //Swap next working set into current, clear the next working set and iterate again.
                workingset = nextworkingset;
                nextworkingset = new List<Vector3>();
            }
            return visited;
        }


        /// <summary>
        /// Same expansion without a depth limit or door rule: it runs until a pass adds nothing,
        /// returning every non-empty tile connected to the start. The visited check lets each tile
        /// enter a frontier once, so the loop ends on any finite map.
        /// </summary>
        public List<Vector3> performLimitlessFloodSearch(Vector3 start) {
            //Current best queue.
            List<Vector3> visited =  new List<Vector3>();
            //List for the next pass to expand with, and the current working list.
            List<Vector3> workingset = new List<Vector3>();
            List<Vector3> nextworkingset = new List<Vector3>();

            visited.Add(start);
            workingset.Add(start);


            //Begin search loop.
            Vector3 temp;
            TileNeighborhood n;
            do {
                foreach (Vector3 c in workingset){
                    n = m.getNeighbors3D((int)c.x, (int)c.y, (int)c.z);

                    if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.north)) {
                        temp = new Vector3(c.x, (c.y + 1), c.z);
                        if (!visited.Contains(temp)) {
                            visited.Add(temp);
                            nextworkingset.Add(temp);
                        }
                    }

                    if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.south)) {
                        temp = new Vector3(c.x, (c.y - 1), c.z);
                        if (!visited.Contains(temp)) {
                            visited.Add(temp);
                            nextworkingset.Add(temp);
                        }
                    }

                    if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.west)) {
                        temp = new Vector3((c.x - 1), (c.y), c.z);
                        if (!visited.Contains(temp)) {
                            visited.Add(temp);
                            nextworkingset.Add(temp);
                        }
                    }

                    if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.east)) {
                        temp = new Vector3((c.x + 1), (c.y), c.z);
                        if (!visited.Contains(temp)) {
                            visited.Add(temp);
                            nextworkingset.Add(temp);
                        }
                    }
                    if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.above)) {
                        temp = new Vector3(c.x , c.y, (c.z +1));
                        if (!visited.Contains(temp)) {
                            visited.Add(temp);
                            nextworkingset.Add(temp);
                        }
                    }

                    if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,n.below)) {
                        temp = new Vector3(c.x , c.y, (c.z -1));
                        if (!visited.Contains(temp)) {
                            visited.Add(temp);
                            nextworkingset.Add(temp);
                        }
                    }
                }
                //Swap next working set into current, clear the next working set and iterate again.
                workingset = nextworkingset;
                nextworkingset = new List<Vector3>();
            }while (workingset.Count > 0);

            return visited;
        }
        /**
         * Disables every non empty node that is not in the search list produced by the flood search.
         * All other nodes, or all nodes when TMBO is off, are made active.
         */
        public void performTMBOToggle(){
            //Check list of nonempty nodes first. Will typically result in faster performance.
            foreach (Vector3 l in nonEmptyNodes) {
                // Vectors are (x, y, level) while nodes is [level, x, y], hence the reordered
                // indices. With usetmbo off every node in the list is switched on.
                if (!usetmbo || tmboLastSearch.Contains(l)) {
                    nodes[(int)l.z, (int)l.x , (int)l.y].SetActive(true);
                }
                else {
                    nodes[(int)l.z, (int)l.x ,(int)l.y].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Requires a live node as well as a non-empty tile, so cells whose node was destroyed for
        /// being empty are left out.
        /// </summary>
        public List<Vector3> getMapNonEmptyNodes() {
            List<Vector3> temp = new List<Vector3>();
            for (int i = 0; i < m.width; i++) {
                for (int j = 0; j < m.height; j++) {
                    for (int l = 0; l < m.levels; l++) {
                        if (TileTypeUtils.IsTileTypeMatching(TileType.NONEMPTY,m.data[l,i,j]) && nodes[l,i,j] != null) {
                            temp.Add(new Vector3(i,j,l));
                        }
                    }
                }
            }
            return temp;
        }

        /**
         * Deletes the generated layout and the objects linked to the navmap.
         */
        void DeleteGeneratedLayout() {

            // Destroy takes effect after the current frame, so childCount and the child indices
            // stay stable while this loop runs.
            for (int i = 0; i < gameObject.transform.childCount; i++) {
                Destroy(gameObject.transform.GetChild(i).gameObject);
            }

            for (int i = 0; i < GlobalNavmap.transform.childCount; i++) {
                Destroy(GlobalNavmap.transform.GetChild(i).gameObject);
            }
            generated = false;
        }

        /**
         * Performs positional culling and uncull routines. It first activates all cullable objects that are in
         * a bounding box of size (buffer)(2 x 2)centered at the world position Vector3 (px,py). Then it decides
         * if any objects outside of this bounding box need to be disabled because they've trespassed beyond its
         * borders thus having possibly left the field of view.
         */
        void PositionCull(int buffer, bool smooth) {
            // Resets every column to switch-off, then this pass marks the window columns to keep,
            // so PositionUNCull leaves them on.
            initUnloadMaps();
            try {
                // The player's offset from the generator is divided by 3 and shifted by 1.5 before
                // flooring: 4.5 units gives floor(1.5 + 1.5) = 3. Without a player this throws;
                // the message is logged once and px, py keep their previous values.
                px = (int)Mathf.Floor((player.transform.position.x  - this.gameObject.transform.position.x) / 3.0f + 1.5f);
                py = (int)Mathf.Floor((player.transform.position.z  - this.gameObject.transform.position.z) / 3.0f + 1.5f);
            }catch {
                if (!playerErrorCaught) {
                    Debug.Log("You must assing a GameObject to the \"Pooling Origin\" parameter under Performance Options in order to use PDT's Object Pooling.");
                    playerErrorCaught = true;
                }
            }
            // The window spans -buffer to buffer-1 around the player: buffer 5 covers 10 x 10
            // columns on every level.
            for (int i = -buffer; i < buffer; i++) {
                for (int j = -buffer; j < buffer; j++) {
                    for (int l = 0; l < m.levels; l++) {
                        try {
                            // Half the grid is added back, since tile indices start at the map
                            // corner while px, py are relative to the generator.
                            int tilex = (px + i + (width / 2));
                            int tiley = (py + j + (height/2));
                            if (tilex >= 0 && tilex < width * 2 || tiley >= 0 && tiley < height * 2) {


                                // The column is marked to keep before the bounds test; an index
                                // outside unloadmap throws and is absorbed by the catch below.
                                unloadmap[tilex, tiley] = false;



                                //Return if tile requested is out of bounds.
                                if (tilex < 0 || tilex >= width || tiley < 0 || tiley >= height) continue;
                                //Return if node already active.
                                if (nodes[l, tilex, tiley].activeInHierarchy) continue;

                                // Only activations count toward the smoothing budget.
                                nodes[l, tilex, tiley].SetActive(true);
                                poolIterations++;
                            }

                        }
                        catch {
                            //Node does not exist or some other error occured. just ignore it.
                            //Had to do this because this could be multilevel, and the "x" as
                            //a vector 3 would be the dimensions of the whole map. Level 2 wouldn't exist
                            //therefore it couldn't call ".activeinHierarchy".

                        }
                    }
                    // In smooth mode the pass ends once the budget is reached, checked after each
                    // full column of levels.
                    if (smooth) {
                        if (poolIterations >= PoolingSmoothingIterations) {
                            return;
                        }
                    }
                }
            }
        }

        /**
         * performPositionUnCull handles the disabling of nodes that are outside of the
         * bounding box as defined by the procedure performPositionCull().
         */
        void PositionUNCull() {
            // Switches off the nodes of columns still marked by initUnloadMaps and clears each
            // mark. The outer ring of columns is skipped, and the try spans the whole sweep, so an
            // exception ends the pass at that column.
            try {
                for (int i = 1; i < width - 1; i++) {
                    for (int j = 1; j < height - 1; j++) {
                        if (unloadmap[i, j]) {
                            for (int l = 0; l < m.levels; l++) {
                                if (nodes[l, i, j].activeInHierarchy) {
                                    if (unloadmap[i, j]) {
                                        nodes[l, i, j].SetActive(false);
                                    }
                                }
                            }
                            //Once a node has been set inactive it doesn't need to be checked anymore.
                            unloadmap[i, j] = false;
                        }
                    }
                }
            }
            catch {
                
            }
        }

        /**
         * initializes the cull check map before performing cull routine.
         */
        private void initUnloadMaps() {
            // Does nothing before InitializeGenerator has created the map.
            if (unloadmap == null) return;

            //Assume all unloaded maps need to be set active so in the event that a node needed for map smoothing was inactive
            //we don't shut it off after we turn in on.
            //Could just invert the maps, but setting everything up each pass is better in case of modification.
            //Thus modification of this system will not cause headaches due to inverted map entries.
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {
                    try {
                        unloadmap[i, j] = true;
                    }
                    catch {
                        continue;
                    }

                }
            }

        }

        /**
         * Generates map data, gameobject instances representing tile/node environment map, and applies
         * colors to the map for use with the minimap shaders.
         */

        private void GenerateTileMap() {
            // Produces m from one of three sources: the legacy generator, MapGeneratorV2, or a
            // saved map with optional trigger processing. The try counter and progress start fresh
            // on each call.
            v2CurrentTries = 0;
            generationProgress = 0;
            if (!useSavedMap) {
                // Random mode replaces the seed per build in single player; in multiplayer the
                // seed is left alone so every peer builds from the shared value.
                if (randomSeedMode && !MultiplayerMode) {
                    seed = System.Environment.TickCount;
                }
                if (useLegacyMapGenerator) {
                    // The legacy generator gets only width, and m takes its mapsize for both width
                    // and height.
                    MapGeneratorV1 mpg = new MapGeneratorV1(width, seed, maxFloors, corridorEnding, corridorBranching, staircaseChance, roomChance);
                    mpg.generateMap(roomrand, roomsize);
                    m = new MapHolder(mpg.map, mpg.mapsize, mpg.mapsize, mpg.levels, mpg.seed);
                    if (debugMode) {
                        Debug.Log("Map Generated!" + mpg.map.GetLength(0) + " / " + m.data.GetLength(0));
                    }
                }
                else {
                    // When the last settings path no longer exists, settings are reloaded, and
                    // loadFromRes true makes that read the Resources copy.
                    if (!File.Exists(lastSettingsFilePath)) {
                        loadSettingsFile(lastSettingsFilePath, true);
                    }
                    // Model paths come from the Resources model list here.
                    LoadModelList(true);//MPG2
                    MapGeneratorV2 mpg2;
                    // No-model mode passes null instead of parsed models.
                    if (v2noModelMode) {
                        mpg2 = new MapGeneratorV2(seed, width, height, maxFloors, null);
                    }
                    else {
                        mpg2 = new MapGeneratorV2(seed, width, height, maxFloors, GetCompiledModels(modelLibrary));
                    }
                    if (v2UseRequirements) {
                        MapGeneratorV2.requirements = v2GenerationRequirements;
                        // Each pass records the seed it generates with, generates, then reseeds
                        // MapGeneratorV2 from rand for the next pass; the while condition checks
                        // the map just made. Example: v2MaxGenTries 3 with every map failing gives
                        // three maps, seed set to the third pass's seed, and MapGeneratorV2.seed
                        // already moved past it.
                        do {
                            LastUsedSeed = MapGeneratorV2.seed;
                            if (requirementsDebug && debugMode && v2CurrentTries > 0) {
                                Debug.Log("Iteration #" + v2CurrentTries +  " failed to meet requirements!");
                            }
                            v2CurrentTries++;
                            // Generation starts at the grid center (width/2, height/2); the three
                            // boolean literals and TileType.Ending are fixed arguments.
                            mpg2.generateMap(v2genNorth, v2genSouth, v2genEast, v2genWest,
                                width/2, height/2, v2Branch, v2Turn, v2End, v2Room, v2Stairs,
                                v2Model, v2Priority, false, true, true,
                                !v2noModelMode, v2Planar, v2Csavoid, v2ParameterScaling, v2CorridorMaxLength, TileType.Ending,
                                v2CountOffset, v2MaxLengthOffset, v2UseOffsets, v2EndRooms, v2TallRooms,
                                v2TallRoomMaxHeight, v2TallRoomMinHeight, roomsize, roomrand, v2LargeCorridors, v2SpawnCorridorsFromRooms);
                            MapGeneratorV2.SetSeed(rand.Next());
                            if (requirementsDebug && debugMode) {
                                Debug.Log("Trying generator iteration #" + v2CurrentTries + " using seed " + MapGeneratorV2.seed);
                            }
                        } while (!MapGeneratorV2.MapRequirementsMet(MapGeneratorV2.currentMapInfo, MapGeneratorV2.requirements) && v2CurrentTries < v2MaxGenTries); 
                        seed = LastUsedSeed;
                        // The assignment comes first in the &&, so v2RequirementsMet is set
                        // whether or not debugging is on.
                        if ((v2RequirementsMet = MapGeneratorV2.MapRequirementsMet(MapGeneratorV2.currentMapInfo, MapGeneratorV2.requirements)) && requirementsDebug && debugMode) {
                            Debug.Log("Requirements met after " + v2CurrentTries + " iterations");
                        }
                        else if(requirementsDebug && debugMode){
                            Debug.Log("Failed to meet requirements after " + v2CurrentTries + " iterations");
                        }

                        
                    }
                    else {
                        mpg2.generateMap(v2genNorth, v2genSouth, v2genEast, v2genWest,
                            width / 2, height / 2, v2Branch, v2Turn, v2End, v2Room, v2Stairs,
                            v2Model, v2Priority, false, true, true,
                            !v2noModelMode, v2Planar, v2Csavoid, v2ParameterScaling, v2CorridorMaxLength, TileType.Ending,
                            v2CountOffset, v2MaxLengthOffset, v2UseOffsets, v2EndRooms, v2TallRooms,
                            v2TallRoomMaxHeight, v2TallRoomMinHeight, roomsize, roomrand, v2LargeCorridors, v2SpawnCorridorsFromRooms);


                    }
                    // Dead-end removal and inaccessible-area clearing run once on the kept map,
                    // after the requirement check.
                    if (v2CleanDeadends) {
                        mpg2.removeAllDeadends();
                    }
                    mpg2.clearInaccessibleAreas();
                    if (debugMode && showSeed)
                    {
                        Debug.Log("Generated Map Seed : " + MapGeneratorV2.seed);
                    }

                    // MapGeneratorV2.seed is stored with the map; after the retry loop it holds
                    // the value reseeded by the last pass.
                    m = MapGeneratorV2.ToMapHolder(mpg2.data, mpg2.width, mpg2.height, mpg2.levels, MapGeneratorV2.seed);
                }
            }
            else {
                // With an empty path nothing is loaded and m keeps its previous map.
                if (!String.IsNullOrEmpty(currentMapPath)) {
                    if (!Application.isEditor) {
                        // Player builds read the Level text asset that ArchiveMapForBuild writes;
                        // the editor reads the file at currentMapPath.
                        String tempstr = ((TextAsset)Resources.Load("PDTFiles/Saved Data/Level")).text;
                        m = new MapHolder();
                        m = MapHolder.LoadMapFromString(tempstr);
                        Debug.Log("Map Loaded From Build Archive");
                    }
                    else {
                        m = new MapHolder();
                        m = MapHolder.LoadMap(currentMapPath);
                    }
                    // Size fields follow the loaded map so node arrays and loops match it.
                    width = m.width;
                    height = m.height;
                    maxFloors = m.levels;

                    if (!MultiplayerMode)
                    {
                        // Single player uses the map's seed, or a tick count when it is 0;
                        // multiplayer writes the shared seed into the map instead.
                        seed = m.seed == 0 ? System.Environment.TickCount : m.seed;
                    }
                    else
                    {
                        m.seed = seed;
                    }
                    // rand and MapGeneratorV2 are reseeded so object placement follows this seed.
                    rand = new System.Random(seed);
                    MapGeneratorV2.seed = seed;

                    // Only maps with triggers are processed further; models are compiled first.
                    if (m.triggers != null)
                    {
                        CompileModels();
                        if (v2UseRequirements) {
                            MapGeneratorV2.requirements = v2GenerationRequirements;
                            do
                            {
                                LastUsedSeed = MapGeneratorV2.seed;
                                if (requirementsDebug && debugMode && v2CurrentTries > 0)
                                {
                                    Debug.Log("Iteration #" + v2CurrentTries + " failed to meet requirements!");
                                }
                                v2CurrentTries++;

                                // Each attempt processes the original m.data, which is replaced
                                // only after the loop, so attempts do not build on each other.
                                tempData = MapGeneratorV2.convertV2DataToMapHolder(MapGeneratorV2.processPremadeMapTriggers(m.data, LastUsedSeed, m.triggers, GetCompiledModels(modelLibrary), v2Branch, v2Turn, v2End, v2Room, v2Stairs,
                                    v2Model, v2Priority, v2CleanDeadends, v2MaxLengthOffset, v2CountOffset, v2Planar, v2EndRooms, v2Csavoid,
                                    v2CorridorMaxLength, v2ParameterScaling, roomsize, roomrand,
                                    v2TallRooms, v2TallRoomMaxHeight, v2TallRoomMinHeight, v2LargeCorridors, v2SpawnCorridorsFromRooms));
                                MapGeneratorV2.SetSeed(rand.Next());
                                if (requirementsDebug && debugMode)
                                {
                                    Debug.Log("Trying generator iteration #" + v2CurrentTries + " using seed " + MapGeneratorV2.seed);
                                }

                            } while (!MapGeneratorV2.MapRequirementsMet(MapGeneratorV2.currentMapInfo, MapGeneratorV2.requirements) && v2CurrentTries < v2MaxGenTries);
                            m.data = tempData;
                            seed = LastUsedSeed;
                            if ((v2RequirementsMet = MapGeneratorV2.MapRequirementsMet(MapGeneratorV2.currentMapInfo, MapGeneratorV2.requirements)) && requirementsDebug && debugMode)
                            {
                                Debug.Log("Requirements met after " + v2CurrentTries + " iterations");
                                Debug.Log("Tile Count : " + MapGeneratorV2.currentMapInfo.tilecount);
                                foreach (string key in MapGeneratorV2.currentMapInfo.modelTypeCount.Keys)
                                {
                                    Debug.Log("Model \"" + key + "\" : " + MapGeneratorV2.currentMapInfo.modelTypeCount[key] + " / " + MapGeneratorV2.requirements.maximumModelRequirements[key]);
                                }
                            }
                            else if (requirementsDebug && debugMode)
                            {
                                Debug.Log("Failed to meet requirements after " + v2CurrentTries + " iterations");
                                // With both debug flags on, a failed run returns here after m.data
                                // has taken the last attempt.
                                return;
                            }
                        }
                        else {
                            // Without requirements the triggers are processed once with the
                            // current seed.
                            m.data = MapGeneratorV2.convertV2DataToMapHolder(MapGeneratorV2.processPremadeMapTriggers(m.data, seed, m.triggers, GetCompiledModels(modelLibrary), v2Branch, v2Turn, v2End, v2Room, v2Stairs,
                                v2Model, v2Priority, v2CleanDeadends, v2MaxLengthOffset, v2CountOffset, v2Planar, v2EndRooms, v2Csavoid,
                                v2CorridorMaxLength, v2ParameterScaling, roomsize, roomrand,
                                v2TallRooms, v2TallRoomMaxHeight, v2TallRoomMinHeight, v2LargeCorridors, v2SpawnCorridorsFromRooms));
                        }

                    }
                }
            }


        }

        private void GenerateEnvironment() {
            // A fresh array each run; cells are visited x outer, then y, level inner.
            nodes = new GameObject[m.levels, width, height];
            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {
                    for (int l = 0; l < m.levels; l++) {
                        PlaceObjectsOnTile(i, j, l);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the center cell and its ten neighbours on the same level and directly above and
        /// below. North is j+1, east i+1, above l+1. An index outside m.data throws and the catch
        /// stores ERROR, which is how map edges and the top and bottom levels appear: at i = 0,
        /// west, northwest and southwest are ERROR.
        /// </summary>
        private void TryGetNeighbors(int i, int j, int l, ref TileType center, ref TileType north, ref TileType northeast, ref TileType northwest, ref TileType east, ref TileType west, ref TileType south, ref TileType southeast, ref TileType southwest, ref TileType above, ref TileType below) {
            //Could get huge. Realtively low calc cost though, so why not.
            try {
                center = m.data[l, i, j];
            } catch {
                center = TileType.ERROR;
            }
            try {
                north = m.data[l, i, j + 1];
            } catch {
                north = TileType.ERROR;
            }
            try {
                northeast = m.data[l, i + 1, j + 1];
            } catch {
                northeast = TileType.ERROR;
            }
            try {
                northwest = m.data[l, i - 1, j + 1];
            } catch {
                northwest = TileType.ERROR;
            }
            try {
                south = m.data[l, i, j - 1];
            } catch {
                south = TileType.ERROR;
            }
            try {
                southeast = m.data[l, i + 1, j - 1];
            } catch {
                southeast = TileType.ERROR;
            }
            try {
                southwest = m.data[l, i - 1, j - 1];
            } catch {
                southwest = TileType.ERROR;
            }
            try {
                west = m.data[l, i - 1, j];
            } catch {
                west = TileType.ERROR;
            }
            try {
                east = m.data[l, i + 1, j];
            } catch {
                east = TileType.ERROR;
            }
            try{
            above = m.data[l+1, i, j];
            }catch {
                above = TileType.ERROR;
            }
            try {
                below = m.data[l-1, i, j];
            } catch {
                below = TileType.ERROR;
            }
        }

        /// <summary>
        /// Builds cell (i, j, l): creates its node with a NodeObjects child, adds built-in pieces
        /// chosen from neighbour types and one rand draw, then tests each custom object's patterns,
        /// and destroys the node if nothing was placed. Each call consumes rand, so callers visit
        /// cells in a fixed order.
        /// </summary>
        private void PlaceObjectsOnTile(int i, int j, int l) {
            // The cell's own indices are saved because custom object pattern checks move i, j and
            // l to offset tiles.
            int n, nodeL = l, nodeI = i, nodeJ = j;
            TileType center = TileType.NOTLOADED,
                    north = TileType.NOTLOADED,
                    east = TileType.NOTLOADED,
                    west = TileType.NOTLOADED,
                    south = TileType.NOTLOADED,
                    southeast = TileType.NOTLOADED,
                    northeast = TileType.NOTLOADED,
                    southwest = TileType.NOTLOADED,
                    northwest = TileType.NOTLOADED,
                    above = TileType.NOTLOADED,
                    below = TileType.NOTLOADED;
            bool horizontal = false;
            bool neighborsFromOffset = false;
            List<OrientationEnum> availableOrientations = new List<OrientationEnum>();
            OrientationEnum[] patternDirections = { OrientationEnum.Northbound, OrientationEnum.Southbound, OrientationEnum.Eastbound, OrientationEnum.Westbound };

            // One draw in 0 to 199 decides every built-in furniture choice for this cell through
            // its remainders.
            n = rand.Next(200);

            //Init Game obj
            nodes[l, i, j] = new GameObject();
            GameObject nodeObjects = new GameObject();
            // NodeObjects is the node's first child; placement, PriorityChecking and
            // UnlinkTaggedObjects reach it through GetChild(0).
            nodeObjects.transform.parent = nodes[l, i, j].transform; ;
            nodeObjects.name = "NodeObjects";
            nodes[l, i, j].name = "Node ( " + i + " , " + j + " )";
            nodes[l, i, j].transform.parent = this.gameObject.transform;
            nodes[l, i, j].SetActive(true);
            //get map adjacency map ( neighbor map )

            TryGetNeighbors(i, j, l, ref center, ref north, ref northeast, ref northwest,
                        ref east, ref west, ref south, ref southeast, ref southwest,
                        ref above, ref below);


            // An empty cell gets a wall when any of its eight same-level neighbours is a real
            // non-empty tile; ERROR neighbours beyond the map edge do not count.
            if (center == TileType.Empty) {
                if ((north != TileType.Empty && north != TileType.ERROR)
                    || (northeast != TileType.Empty && northeast != TileType.ERROR)
                    || (northwest != TileType.Empty && northwest != TileType.ERROR)
                    || (east != TileType.Empty && east != TileType.ERROR)
                    || (west != TileType.Empty && west != TileType.ERROR)
                    || (southeast != TileType.Empty && southeast != TileType.ERROR)
                    || (south != TileType.Empty && south != TileType.ERROR)
                    || (southwest != TileType.Empty && southwest != TileType.ERROR)) {
                    if (addWall) {
                        newWall(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject);
                    }
                }
            }
            // Floors, ceilings and torches go on every tile that is neither Stairs nor Empty.
            switch (center) {
                case TileType.Stairs:
                break;
                case TileType.Empty:
                break;
                default:
                    if (addFloor) {
                        // A tile directly above a Stairs tile gets no floor.
                        if (below != TileType.Stairs) {
                            newFloor(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, true);
                        }
                    }

                    if (addCeiling) {
                        newFloor(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, false);
                    }

                    if (addTorch) {
                        // Torches go only on tiles that are not rooms or entrances. Each empty
                        // side is tried with a 1-in-10 draw; && short-circuits, so a draw happens
                        // only for empty sides and the number of draws depends on the layout.
                        if (center != TileType.Room && center != TileType.Room2 && center != TileType.Entrance && center != TileType.Entrance2) {
                            // West and east are horizontal placements with direction -1 and 1;
                            // north and south are vertical with -1 and 1.
                            if (west == TileType.Empty && (rand.Next(10) < 1)) {
                                newTorch(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, true);
                            }
                            if (east == TileType.Empty && (rand.Next(10) < 1)) {
                                newTorch(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true);
                            }
                            if (north == TileType.Empty && (rand.Next(10) < 1)) {
                                newTorch(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, false);
                            }
                            if (south == TileType.Empty && (rand.Next(10) < 1)) {
                                newTorch(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                            }
                        }
                    }
                    break;
            }


            // Stairs tiles get a floor whatever lies below, plus the stairs piece.
            if (center == TileType.Stairs) {
                if (addFloor) {
                    newFloor(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, true);
                }
                if (addStairs) {
                    newStairs(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                }
            }

            if ((center == TileType.Entrance || center == TileType.Entrance2) && addEntrances) {
                // A door needs a wall pair: north and south empty gives the door turned 90
                // degrees, otherwise east and west empty gives it unturned; with neither pair
                // there is no door.
                if (north == TileType.Empty && south == TileType.Empty) {
                    newEntrance(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true);
                }
                else if (east == TileType.Empty && west == TileType.Empty) {
                    newEntrance(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                }
            }
            if (TileTypeUtils.IsTileTypeMatching(TileType.ANYROOM, center)) {
                // Room furniture only on a ground surface: nothing below, a BossRaised tile below,
                // or the bottom level.
                if (below == TileType.Empty || below == TileType.BossRaised || l == 0) {
                    // n % 10 == 0 matches 20 of the 200 values. A table also needs all eight
                    // neighbours non-Empty; ERROR is not Empty, so the map edge does not block it.
                    if (n % 10 == 0) {
                        if (addTable) {
                            if (east != TileType.Empty && west != TileType.Empty
                               && north != TileType.Empty && south != TileType.Empty
                               && southeast != TileType.Empty && southwest != TileType.Empty
                               && northeast != TileType.Empty && northwest != TileType.Empty) {
                                newTable(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                            }
                        }
                    }
                    // n % 11 == 0 matches 19 values; a firepit needs the four sides non-Empty.
                    // Painting 1 below shares this test.
                    if (n % 11 == 0) {
                        if (addFirepit) {
                            if (east != TileType.Empty && west != TileType.Empty
                               && north != TileType.Empty && south != TileType.Empty) {
                                newFirepit(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                            }
                        }
                    }
                    // n % 6 == 0 picks a drawer: a large one when n % 4 == 0 too (n a multiple of
                    // 12) and addDrawer is on, otherwise a small one. Example: n = 24 gives a
                    // drawer, n = 42 a small drawer.
                    if (n % 6 == 0) {
                        if (addDrawer || addSmallDrawer) {
                            if (addDrawer && n % 4 == 0) {
                                // The first empty side wins, checked north, south, west, east;
                                // with no empty side no piece is placed.
                                if (north == TileType.Empty) {
                                    newDrawer(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, false);
                                }
                                else if (south == TileType.Empty) {
                                    newDrawer(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                                }
                                else if (west == TileType.Empty) {
                                    newDrawer(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, true);
                                }
                                else if (east == TileType.Empty) {
                                    newDrawer(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true);
                                }
                            }
                            else {
                                if (addSmallDrawer) {
                                    if (north == TileType.Empty) {
                                        newSmallDrawer(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, false);
                                    }
                                    else if (south == TileType.Empty) {
                                        newSmallDrawer(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                                    }
                                    else if (west == TileType.Empty) {
                                        newSmallDrawer(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, true);
                                    }
                                    else if (east == TileType.Empty) {
                                        newSmallDrawer(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true);
                                    }
                                }
                            }
                        }
                    }
                    else if (addBarrel && n % 7 == 0) {
                        if (north == TileType.Empty) {
                            newBarrel(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, false);
                        }
                        else if (south == TileType.Empty) {
                            newBarrel(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                        }
                        else if (west == TileType.Empty) {
                            newBarrel(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, true);
                        }
                        else if (east == TileType.Empty) {
                            newBarrel(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true);
                        }
                    }
                    else if (addBarrelBunch && n % 8 == 0) {
                        if (north == TileType.Empty) {
                            newBarrelBunch(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, false);
                        }
                        else if (south == TileType.Empty) {
                            newBarrelBunch(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                        }
                        else if (west == TileType.Empty) {
                            newBarrelBunch(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, true);
                        }
                        else if (east == TileType.Empty) {
                            newBarrelBunch(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true);
                        }
                    }
                    // Painting 1 on n % 11 == 0, painting 2 on n % 12 == 0 otherwise; the add
                    // flags for paintings are checked inside newPainting1 and newPainting2.
                    if (n % 11 == 0) {
                        if (north == TileType.Empty) {
                            newPainting1(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, false);
                        }
                        else if (south == TileType.Empty) {
                            newPainting1(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                        }
                        else if (west == TileType.Empty) {
                            newPainting1(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, true);
                        }
                        else if (east == TileType.Empty) {
                            newPainting1(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true);
                        }
                    }
                    else if (n % 12 == 0) {
                        if (north == TileType.Empty) {
                            newPainting2(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, false);
                        }
                        else if (south == TileType.Empty) {
                            newPainting2(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false);
                        }
                        else if (west == TileType.Empty) {
                            newPainting2(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, true);
                        }
                        else if (east == TileType.Empty) {
                            newPainting2(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true);
                        }
                    }
                    if (addCell || addCell2) {
                        // A cell goes on each side whose three other sides are empty, so a
                        // dead-end tile can get one cell and an isolated tile up to four. Planar
                        // mode additionally needs Empty or ERROR above and below.
                        if (!v2Planar) {
                            if (south == TileType.Empty && west == TileType.Empty
                                && east == TileType.Empty) {
                                // n is passed so newCell can choose between the two cell prefabs
                                // by parity.
                                newCell(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false, n);
                            }
                            if (north == TileType.Empty && west == TileType.Empty
                                && east == TileType.Empty) {
                                newCell(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, false, n);
                            }
                            if (north == TileType.Empty && south == TileType.Empty
                                && east == TileType.Empty) {
                                newCell(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true, n);
                            }
                            if (north == TileType.Empty && south == TileType.Empty
                                && west == TileType.Empty) {
                                newCell(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, true, n);
                            }
                        }
                        else {
                            if (south == TileType.Empty && west == TileType.Empty
                                && east == TileType.Empty) {
                                if (above == TileType.Empty || above == TileType.ERROR) {
                                    if ((below == TileType.Empty) || below == TileType.ERROR) {
                                        newCell(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, false, n);
                                    }
                                }
                            }
                            if (north == TileType.Empty && west == TileType.Empty
                                && east == TileType.Empty) {
                                if (above == TileType.Empty || above == TileType.ERROR) {
                                    if ((below == TileType.Empty) || below == TileType.ERROR) {
                                        newCell(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, false, n);
                                    }
                                }
                            }
                            if (north == TileType.Empty && south == TileType.Empty
                                && east == TileType.Empty) {
                                if (above == TileType.Empty || above == TileType.ERROR) {
                                    if ((below == TileType.Empty) || below == TileType.ERROR) {
                                        newCell(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, 1, true, n);
                                    }
                                }
                            }
                            if (north == TileType.Empty && south == TileType.Empty
                                && west == TileType.Empty) {
                                if (above == TileType.Empty || above == TileType.ERROR) {
                                    if ((below == TileType.Empty) || below == TileType.ERROR) {
                                        newCell(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject, -1, true, n);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Each custom object, toggled or not, draws its own n, so adding an object changes
            // rand use for every later cell.
            foreach (CustomObject customObj in customObjectContainer.list.customObjects) {
                n = rand.Next(200);

                //Basic patterns still need to be checked, but they will be converted into an extended pattern in memory.
                if (customObj.toggle) {
                    // Chance test: n/200 <= scaledChance. With scaledChance 0.25, n from 0 to 50
                    // pass, 51 of 200. Objects with useChance off skip the test.
                    if ((((float)n / 200f) <= customObj.scaledChance) || !customObj.useChance) {
                        currentObjectMatchedPatterns = new Dictionary<int, List<MatchedPatternInfo>>();
                        // matchStates[k] counts patterns matched for one facing: key 1 Northbound,
                        // 2 Southbound, 3 Eastbound, 4 Westbound (dirIndex + 1).
                        Dictionary<int,int> matchStates = new Dictionary<int, int>();
                        matchStates.Add(1,0);
                        matchStates.Add(2,0);
                        matchStates.Add(3,0);
                        matchStates.Add(4,0);
                        // Chosen facing for Random orientation; stays Automatic when no facing
                        // qualifies.
                        var orientation = OrientationEnum.Automatic;
                        for (int patterni = 0; patterni < customObj.extraPatterns.Count; patterni++) {
                            // Indices restart at the cell for each pattern.
                            l = nodeL;
                            i = nodeI;
                            j = nodeJ;

                            // A pattern with an offset is tested against the tile at that offset.
                            // neighborsFromOffset records that the neighbour values are now for a
                            // shifted tile, so the next pattern without an offset reloads the
                            // node's own neighbours.
                            if ((customObj.extraPatterns[patterni].levelOffset) != 0 || (customObj.extraPatterns[patterni].xOffset) != 0 ||
                                (customObj.extraPatterns[patterni].yOffset) != 0) {
                                l += customObj.extraPatterns[patterni].levelOffset;
                                i += customObj.extraPatterns[patterni].xOffset;
                                j += customObj.extraPatterns[patterni].yOffset;
                                TryGetNeighbors(i, j, l, ref center, ref north, ref northeast, ref northwest,
                                    ref east, ref west, ref south, ref southeast, ref southwest,
                                    ref above, ref below);
                                neighborsFromOffset = true;
                            }
                            else if (neighborsFromOffset) {
                                TryGetNeighbors(i, j, l, ref center, ref north, ref northeast, ref northwest,
                                    ref east, ref west, ref south, ref southeast, ref southwest,
                                    ref above, ref below);
                                neighborsFromOffset = false;
                            }

                            bool requirementsMet = false;
                            int direction = 0;
                            bool rotated = false;
                            horizontal = false;

                            availableOrientations = new List<OrientationEnum>();
                            // Working copy of the pattern, so the stored pattern stays untouched
                            // while rotated variants are built.
                            customObj.genRequirements = (NeighborRequirements)customObj.extraPatterns[patterni].Clone();
                            NeighborRequirements originalRequirements = (NeighborRequirements)customObj.genRequirements.Clone();
                            // A fixed facing (neither Automatic nor Random) replaces the facing
                            // found by matching.
                            var orientationSet = (customObj.orientation != OrientationEnum.Automatic && customObj.orientation != OrientationEnum.Random) ? true : false;

                            //The pattern is checked northbound first. Auto directional objects then also check the
                            //southbound, eastbound and westbound variants of the pattern.
                            for (int dirIndex = 0; dirIndex < patternDirections.Length; dirIndex++) {
                                var directionOfPattern = patternDirections[dirIndex];
                                if (directionOfPattern != OrientationEnum.Northbound) {
                                    rotated = true;
                                    // An offset pattern is rotated along with its requirements.
                                    // For offset (x 0, y 1), one tile north: Southbound reads j-1,
                                    // Eastbound i+1, Westbound i-1. The level offset stays as
                                    // applied above.
                                    if (customObj.genRequirements.xOffset != 0 || customObj.genRequirements.yOffset != 0) {
                                        j = nodeJ;
                                        i = nodeI;
                                        switch (directionOfPattern) {
                                            case OrientationEnum.Southbound:
                                                j -= customObj.genRequirements.yOffset;
                                                i -= customObj.genRequirements.xOffset;
                                                break;
                                            case OrientationEnum.Eastbound:
                                                i += customObj.genRequirements.yOffset;
                                                j -= customObj.genRequirements.xOffset;
                                                break;
                                            case OrientationEnum.Westbound:
                                                i -= customObj.genRequirements.yOffset;
                                                j += customObj.genRequirements.xOffset;
                                                break;
                                        }
                                        TryGetNeighbors(i, j, l, ref center, ref north, ref northeast, ref northwest,
                                            ref east, ref west, ref south, ref southeast, ref southwest,
                                            ref above, ref below);
                                        // Indices return to the cell; only the neighbour values
                                        // keep the rotated offset.
                                        j = nodeJ;
                                        i = nodeI;
                                    }
                                    // Each variant starts from the original pattern, so rotations
                                    // do not stack.
                                    customObj.genRequirements = (NeighborRequirements)originalRequirements.Clone();
                                    switch (directionOfPattern) {
                                        case OrientationEnum.Southbound:
                                            customObj.genRequirements.initSouthboundVariant();
                                            break;
                                        case OrientationEnum.Eastbound:
                                            customObj.genRequirements.initEastboundVariant();
                                            break;
                                        case OrientationEnum.Westbound:
                                            customObj.genRequirements.initWestboundVariant();
                                            break;
                                    }
                                }

                                // Every slot must match its neighbour or carry NOREQUIREMENT; the
                                // below slot is checked only through IsTileTypeMatching.
                                requirementsMet = (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.northeast, northeast) || customObj.genRequirements.northeast == TileType.NOREQUIREMENT)
                                    && (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.north, north) || customObj.genRequirements.north == TileType.NOREQUIREMENT)
                                    && (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.northwest, northwest) || customObj.genRequirements.northwest == TileType.NOREQUIREMENT)
                                    && (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.east, east) || customObj.genRequirements.east == TileType.NOREQUIREMENT)
                                    && (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.center, center) || customObj.genRequirements.center == TileType.NOREQUIREMENT)
                                    && (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.west, west) || customObj.genRequirements.west == TileType.NOREQUIREMENT)
                                    && (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.southeast, southeast) || customObj.genRequirements.southeast == TileType.NOREQUIREMENT)
                                    && (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.south, south) || customObj.genRequirements.south == TileType.NOREQUIREMENT)
                                    && (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.southwest, southwest) || customObj.genRequirements.southwest == TileType.NOREQUIREMENT)
                                    && (TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.above, above) || customObj.genRequirements.above == TileType.NOREQUIREMENT)
                                    && TileTypeUtils.IsTileTypeMatching(customObj.genRequirements.below, below);

                                //if 'invertedPatternMode' is false (default), the object will spawn if the pattern is matched                               
                                //if set to true, it will have the opposite behavior. if the pattern is matched, the object will NOT spawn. You must also specify it in
                                //the 'extended Pattern' definition in order to take action on the spawning of an object based on a pattern match status.
                                //EXAMPLE #1 -- True        Pattern isn't true | don't spawn
                                //EXAMPLE #2 -- False       Pattern isnt' false | don't spawn
                                //EXAMPLE #3 -- True        Pattern is true | spawn Object
                                //EXAMPLE #4 -- False       Pattern is false | spawn Object
                                if (requirementsMet || customObj.autoDirectional) {
                                    // A facing is counted when the match result differs from
                                    // invertedPatternMode, and only if it matched or the object is
                                    // auto-directional.
                                    if (requirementsMet != customObj.genRequirements.invertedPatternMode) {
                                        matchStates[dirIndex + 1]++;
                                    }
                                }
                                // A matched facing sets the placement: Eastbound and Westbound are
                                // horizontal, Northbound and Westbound use direction -1, the
                                // others 1.
                                if (requirementsMet && !orientationSet) {
                                    horizontal = (directionOfPattern == OrientationEnum.Eastbound || directionOfPattern == OrientationEnum.Westbound);
                                    direction = (directionOfPattern == OrientationEnum.Northbound || directionOfPattern == OrientationEnum.Westbound) ? -1 : 1;
                                }

                                //An unmatched direction moves straight on to the next variant.
                                if (!requirementsMet && customObj.autoDirectional && directionOfPattern != OrientationEnum.Westbound) {
                                    continue;
                                }

                                // A fixed orientation sets direction and horizontal regardless of
                                // which variant matched.
                                if (orientationSet) { 
                                    switch (customObj.orientation) {
                                        case OrientationEnum.Northbound:
                                            direction = -1;
                                            horizontal = false;
                                            break;
                                        case OrientationEnum.Southbound:
                                            direction = 1;
                                            horizontal = false;
                                            break;
                                        case OrientationEnum.Westbound:
                                            direction = -1;
                                            horizontal = true;
                                            break;
                                        case OrientationEnum.Eastbound:
                                            direction = 1;
                                            horizontal = true;
                                            break;
                                    }
                                }

                                // The facing is recorded under the pattern index whenever the
                                // match result differs from invertedPatternMode.
                                if (customObj.genRequirements.invertedPatternMode != requirementsMet) {
                                    lastPatternInfo = new MatchedPatternInfo();
                                    lastPatternInfo.direction = direction;
                                    lastPatternInfo.horizontal = horizontal;
                                    if (!currentObjectMatchedPatterns.ContainsKey(patterni)) {
                                        currentInfoList = new List<MatchedPatternInfo>();
                                        currentInfoList.Add(lastPatternInfo);
                                        currentObjectMatchedPatterns.Add(patterni,currentInfoList);
                                    }
                                    else {
                                        currentObjectMatchedPatterns.TryGetValue(patterni,out currentInfoList);
                                        currentInfoList.Add(lastPatternInfo);
                                        currentObjectMatchedPatterns[patterni] = currentInfoList;
                                    }
                                        
                                }

                                if (rotated) {
                                    customObj.genRequirements = (NeighborRequirements)originalRequirements.Clone();
                                }

                                // Objects that are not auto-directional test only the Northbound
                                // variant.
                                if (!customObj.autoDirectional) {
                                    break;
                                }
                            }
                        }

                        // Placement happens at the cell itself even for offset patterns.
                        l = nodeL;
                        i = nodeI;
                        j = nodeJ;

                        //EXAMPLE on how to correctly make use of the new patterns.
                        if (currentObjectMatchedPatterns.Keys.Count > 0) {

                            // Random orientation collects the facings that qualify: under
                            // All_Required every pattern must have matched that facing, in the
                            // other modes one match is enough. One facing is then drawn with rand.
                            if (customObj.orientation == OrientationEnum.Random) {
                                availableOrientations = new List<OrientationEnum>();
                                if (customObj.extraPatternMode == PatternSelectionMode.All_Required) {
                                    if (matchStates[1] == customObj.extraPatterns.Count) {
                                        availableOrientations.Add(OrientationEnum.Northbound);
                                    }
                                    if (matchStates[2] == customObj.extraPatterns.Count) {
                                        availableOrientations.Add(OrientationEnum.Southbound);
                                    }
                                    if (matchStates[3] == customObj.extraPatterns.Count) {
                                        availableOrientations.Add(OrientationEnum.Eastbound);
                                    }
                                    if (matchStates[4] == customObj.extraPatterns.Count) {
                                        availableOrientations.Add(OrientationEnum.Westbound);
                                    }
                                }
                                else {
                                    if (matchStates[1] > 0) {
                                        availableOrientations.Add(OrientationEnum.Northbound);
                                    }
                                    if (matchStates[2] > 0) {
                                        availableOrientations.Add(OrientationEnum.Southbound);
                                    }
                                    if (matchStates[3] > 0) {
                                        availableOrientations.Add(OrientationEnum.Eastbound);
                                    }
                                    if (matchStates[4] > 0) {
                                        availableOrientations.Add(OrientationEnum.Westbound);
                                    }
                                }

                                if(availableOrientations.Count > 0) { 
                                    orientation = availableOrientations[rand.Next(availableOrientations.Count)];
                                }
                            }

                            // The selection mode decides which recorded matches become objects.
                            switch (customObj.extraPatternMode) {


                                // This option makes multiple objects with respect to how many patterns are added.
                                case PatternSelectionMode.All:


                                    // All: one object per recorded facing of every matched
                                    // pattern, so two patterns matching northbound give two
                                    // objects.
                                    for (int r = 0; r < customObj.extraPatterns.Count; r++) {
                                            if (currentObjectMatchedPatterns.ContainsKey(r)) {
                                            currentObjectMatchedPatterns.TryGetValue(r, out currentInfoList);
                                            foreach (MatchedPatternInfo currentInfo in currentInfoList) {
                                                if (customObj.orientation == OrientationEnum.Random) {
                                                      // For Random orientation only records with the
                                                      // chosen facing are placed; when no facing
                                                      // qualified, orientation is still Automatic and the
                                                      // default case skips every record.
                                                      switch(orientation){
                                                        case OrientationEnum.Northbound: 
                                                            if (currentInfo.horizontal || currentInfo.direction != -1) continue;
                                                        break;
                                                        case OrientationEnum.Southbound:
                                                            if (currentInfo.horizontal || currentInfo.direction != 1) continue;
                                                        break;
                                                        case OrientationEnum.Westbound:
                                                            if (!(currentInfo.horizontal) || currentInfo.direction != -1) continue;
                                                            break;
                                                        case OrientationEnum.Eastbound:
                                                            if (!(currentInfo.horizontal) || currentInfo.direction != 1) continue;
                                                        break;
                                                        default:
                                                            continue;
                                                    }
                                                }

                                                newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                       customObj.id, currentInfo.direction, currentInfo.horizontal);
                                            }
                                        }
                                    }
                                break;

                                //This mode will only ever make 1 object. It will only ever match the first actually matched pattern.
                                case PatternSelectionMode.First:
                                    // First: places the records of the lowest-index pattern that
                                    // placed something, then stops.
                                    for (int r = 0; r < customObj.extraPatterns.Count; r++) {
                                        if (currentObjectMatchedPatterns.ContainsKey(r)) {
                                            currentObjectMatchedPatterns.TryGetValue(r, out currentInfoList);
                                            foreach (MatchedPatternInfo currentInfo in currentInfoList) {

                                                if (customObj.orientation == OrientationEnum.Random) {
                                                    switch(orientation){
                                                        case OrientationEnum.Northbound: 
                                                            if (currentInfo.horizontal || currentInfo.direction != -1) continue;
                                                        break;
                                                        case OrientationEnum.Southbound:
                                                            if (currentInfo.horizontal || currentInfo.direction != 1) continue;
                                                        break;
                                                        case OrientationEnum.Westbound:
                                                            if (!(currentInfo.horizontal) || currentInfo.direction != -1) continue;
                                                            break;
                                                        case OrientationEnum.Eastbound:
                                                            if (!(currentInfo.horizontal) || currentInfo.direction != 1) continue;
                                                        break;
                                                        default:
                                                            continue;
                                                    }
                                                }
                                                newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                       customObj.id, currentInfo.direction, currentInfo.horizontal);
                                                stopLoop = true;
                                            }
                                        } else {
                                            stopLoop = false;
                                        }
                                        if (stopLoop) break;
                                    }

                                break;

                                //This mode only sorts by first to last attempt to match. The rest will be ignored.
                                case PatternSelectionMode.Last:
                                    // Last: the same search from the highest pattern index down.
                                    for (int r = (customObj.extraPatterns.Count - 1); r >= 0; r--)  {

                                        if (currentObjectMatchedPatterns.ContainsKey(r)) {
                                            currentObjectMatchedPatterns.TryGetValue(r, out currentInfoList);
                                            foreach (MatchedPatternInfo currentInfo in currentInfoList) {

                                                if (customObj.orientation == OrientationEnum.Random) {
                                                    switch(orientation){
                                                        case OrientationEnum.Northbound: 
                                                            if (currentInfo.horizontal || currentInfo.direction != -1) continue;
                                                        break;
                                                        case OrientationEnum.Southbound:
                                                            if (currentInfo.horizontal || currentInfo.direction != 1) continue;
                                                        break;
                                                        case OrientationEnum.Westbound:
                                                            if (!(currentInfo.horizontal) || currentInfo.direction != -1) continue;
                                                            break;
                                                        case OrientationEnum.Eastbound:
                                                            if (!(currentInfo.horizontal) || currentInfo.direction != 1) continue;
                                                        break;
                                                        default:
                                                            continue;
                                                    }
                                                }

                                                newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                       customObj.id, currentInfo.direction, currentInfo.horizontal);
                                                stopLoop = true;
                                            }
                                        }
                                        else {
                                            stopLoop = false;
                                        }
                                        if (stopLoop) break;
                                    }
                                break;

                                //This mode only sorts by random attempt match. The rest will be ignored.
                                //Failcount is here to prevent lockup caused by the order of the for loop being shuffled.
                                case PatternSelectionMode.Any:

                                    // Any: tries random pattern indices until one places an
                                    // object; a drawn index with no record counts as a miss, and
                                    // ten misses end the search. With three patterns of which only
                                    // index 2 matched, each draw has a one-in-three chance of
                                    // hitting it.
                                    failCount = 0;
                                    do {
                                        int r = rand.Next(customObj.extraPatterns.Count);
                                        if (currentObjectMatchedPatterns.ContainsKey(r)) {
                                            currentObjectMatchedPatterns.TryGetValue(r, out currentInfoList);
                                            foreach (MatchedPatternInfo currentInfo in currentInfoList) {

                                                if (customObj.orientation == OrientationEnum.Random) {
                                                    switch(orientation){
                                                        case OrientationEnum.Northbound: 
                                                            if (currentInfo.horizontal || currentInfo.direction != -1) continue;
                                                        break;
                                                        case OrientationEnum.Southbound:
                                                            if (currentInfo.horizontal || currentInfo.direction != 1) continue;
                                                        break;
                                                        case OrientationEnum.Westbound:
                                                            if (!(currentInfo.horizontal) || currentInfo.direction != -1) continue;
                                                            break;
                                                        case OrientationEnum.Eastbound:
                                                            if (!(currentInfo.horizontal) || currentInfo.direction != 1) continue;
                                                        break;
                                                        default:
                                                            continue;
                                                    }
                                                }
                                               
                                                newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                       customObj.id, currentInfo.direction, currentInfo.horizontal);
                                                stopLoop = true;
                                            }
                                        }
                                        else {

                                            failCount++;
                                            stopLoop = false;
                                        }
                                       
                                       
                                        if (stopLoop) break;
                                    } while (failCount < 10);
                                  
                                    break;
                                //This option will only create the object if all patterns were matched.
                                case PatternSelectionMode.All_Required:

                                    bool allNorth = true;
                                    bool allSouth = true;
                                    bool allEast = true;
                                    bool allWest = true;
                                    stopLoop = false;
                                    // A facing qualifies only when every pattern matched it.
                                    allNorth = matchStates[1] == customObj.extraPatterns.Count;
                                    allSouth = matchStates[2] == customObj.extraPatterns.Count;
                                    allEast = matchStates[3] == customObj.extraPatterns.Count;
                                    allWest = matchStates[4] == customObj.extraPatterns.Count;

                                    // With a fixed or automatic orientation, one object is placed
                                    // per qualifying facing, up to four.
                                    if (customObj.orientation != OrientationEnum.Random) { 
                                        if (allNorth) {
                                            newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                   customObj.id, -1, false);
                                        } 
                                         if (allSouth) {
                                            newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                   customObj.id, 1, false);
                                        } 
                                         if (allEast) {
                                            newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                  customObj.id, 1, true);
                                        }
                                        if (allWest) {
                                            newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                  customObj.id, -1, true);
                                        }
                                    }
                                    else if(availableOrientations.Count > 0) {
                                        // Random orientation draws a facing again from the
                                        // qualifying list and places one object.
                                        orientation = availableOrientations[rand.Next(availableOrientations.Count)];
                                        switch (orientation) {
                                            case OrientationEnum.Northbound: 
                                                newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                   customObj.id, -1, false);
                                            break;
                                            case OrientationEnum.Southbound: 
                                                newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                   customObj.id, 1, false);
                                            break;
                                            case OrientationEnum.Eastbound: 
                                                newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                   customObj.id, 1, true);
                                            break;
                                            case OrientationEnum.Westbound: 
                                                newCustomObject(i, j, l, nodes[l, i, j].transform.GetChild(0).gameObject,
                                                  customObj.id, -1, true);
                                            break;
                                        }
                                    }
                                break;
                            }
                        }
                    }
                }
            }


            // l, i and j are back at the cell, so this checks the cell's own node.
            lastNodeEmpty = nodes[l,i,j].transform.GetChild(0).gameObject.transform.childCount == 0;

            // A node with no placed child is destroyed and its slot set to null at once; the
            // object itself goes away at frame end.
            if (nodes[l, i, j].transform.GetChild(0).childCount == 0) {
                Destroy(nodes[l, i, j]);
                nodes[l, i, j] = null;
            }
        }
         #region WorldspaceTranslationMethods
        //Short Hand Methods for Placing Tiles. Streamlines the per object call so this isn't a giant mess anymore.
        private GameObject newCustomObject(int i, int j, int l, GameObject node, int id, int direction, bool horizontal) {
            // id is used as an index into customObjects, so an object's id must equal its position
            // in the list.
            if (customObjectContainer.list.customObjects[id] == null) {
                return null;
            }
            CustomObject customObjInfo = customObjectContainer.list.customObjects[id];
            if (!customObjInfo.toggle) return null;
            GameObject node1 = emptyObject;

            // A slot that is not set is looked up by prefabName among active scene objects.
            if (customObjInfo.slot == null) {
                customObjInfo.slot = GameObject.Find(customObjInfo.prefabName);
                if (customObjectContainer.list.customObjects[id].slot == null) {
                    try {
                        customObjectContainer.list.customObjects[id].slot = GameObject.Find(customObjInfo.prefabName);
                    }
                    catch {
                        Debug.LogError("Error trying to self correct custom object!");
                    }
                }
            }


            //Figure out what variation to use if any. Examine the list of variations first.
            float varChance = (float)rand.NextDouble();
            // Variation choice: varChance is one draw; each variation whose chance exceeds it
            // replaces the base, and after each replacement a coin flip may end the scan. Example:
            // varChance 0.3 with A (0.5) then B (0.8) picks A, then B if the flip does not stop.
            GameObject genobj = customObjInfo.slot;

            for (int i0 = 0; i0 < customObjInfo.variations.Count; i0++) {
                // A variation with no object but a prefabName is looked up by name; one with
                // neither is skipped.
                if (customObjInfo.variations[i0].obj == null) {

                    if (!String.IsNullOrEmpty(customObjInfo.variations[i0].prefabName)) {
                        //try to recover the object by name reference.
                        customObjInfo.variations[i0].obj = GameObject.Find(customObjInfo.variations[i0].prefabName);

                    }
                    else
                    {
                        Debug.Log("Invalid or Empty Object Variation Detected. Ignoring.");
                        continue;
                    }
                    
                }
                if (customObjInfo.variations[i0].chance > varChance) {
                    genobj = customObjInfo.variations[i0].obj;
                    if (rand.Next(100) >= 50) break;
                }
            }

            //Set the object to the one randomly chosen.
             try {
            // A failed Instantiate, for example with no resolved object, logs and places nothing.
            node1 = Instantiate(genobj);
             } catch {
            Debug.LogError("Error trying to generate custom object! " + customObjInfo.prefabName);
            return null;
             }

            //Disable spawnable mob until we are ready to spawn it or the coroutines will go berserk.
            if (node1.GetComponent<SpawnableMob>() != null) {
                node1.GetComponent<SpawnableMob>().enabled = false;
            }

            // The prefab's own rotation is saved and applied last, after the facing turns.
            Vector3 lookrotation = node1.transform.rotation.eulerAngles;
            Vector3 nodeCenter = getNodeCenter(i, j, l);
            // Rotation is cleared so the following Translate moves along world axes.
            node1.transform.rotation = Quaternion.identity;

            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            // Starts at the generator position, then is parented under NodeObjects.
            node1.transform.parent = node.transform;
            // Named after the chosen prefab; "(Clone)" is appended at the end, giving the name
            // form PriorityChecking searches for.
            node1.name = genobj.name;


            // A zero translation with a nonzero oldTranslation is converted to (x, y, -w).
            if (customObjInfo.translation == Vector3.zero && customObjInfo.oldTranslation != Vector4.zero) {
                Debug.Log("Old Translation Parameters Found, Restoring as Vector3 ");
                customObjInfo.translation = new Vector3(customObjInfo.oldTranslation.x, customObjInfo.oldTranslation.y, -customObjInfo.oldTranslation.w);
            }

            //Get random translation values
            ProcessRandomPositionAndRotation(customObjInfo, horizontal);

            // Relative offsets turn with the facing as for built-in pieces: horizontal maps (x, y,
            // z) to (-z·direction, y, x·direction), vertical multiplies x and z by direction.
            if (customObjInfo.relativeTranslation) {
                if (horizontal) {
                    currentTranslationV3 = new Vector3(-currentTranslationV3.z * direction, currentTranslationV3.y, currentTranslationV3.x * direction);
                }
                else {
                    currentTranslationV3 = new Vector3(currentTranslationV3.x * direction, currentTranslationV3.y, currentTranslationV3.z * direction);
                }
            }
            node1.transform.Translate(nodeCenter + currentTranslationV3);

            // A nonzero relative rotation is turned the same way, then a fixed Eastbound,
            // Southbound or Westbound orientation adds 90, 180 or 270 degrees of yaw.
            if (customObjInfo.relativeRotation && customObjInfo.rotation != Vector3.zero) {
                if (horizontal) {
                    currentRotation = new Vector3(-currentRotation.z * direction, currentRotation.y, currentRotation.x * direction);

                }
                else {
                    currentRotation = new Vector3(currentRotation.x * direction, currentRotation.y, currentRotation.z * direction);

                }
                switch (customObjInfo.orientation)
                {
                    case OrientationEnum.Eastbound:
                        currentRotation.y += 90;
                        break;
                    case OrientationEnum.Southbound:
                        currentRotation.y += 180;
                        break;
                    case OrientationEnum.Westbound:
                        currentRotation.y += 270;
                        break;
                }
            }
            node1.transform.rotation = Quaternion.Euler(currentRotation);

            

            //Type specific rotations
            if (horizontal) {
                // Facing turn: horizontal placements yaw by -90·direction, and a vertical
                // placement with direction -1 yaws 180 degrees.
                node1.transform.Rotate(0, 90 * -direction, 0); //Initialize local direction
            }
            else {
                if (direction < 0) {
                    node1.transform.Rotate(0, 180, 0); //Initialize local direction
                }
            }

            node1.transform.Rotate(lookrotation);
            node1.name = node1.name + "(Clone)";
            return node1;
        }



        /// <summary>
        /// Doors use entranceTranslation without turning it; only horizontal placements are rotated
        /// 90 degrees.
        /// </summary>
        private GameObject newEntrance(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addEntrances) return null;

            GameObject node1 = Instantiate(door);
            Vector3 nodeCenter = getNodeCenter(i, j, l);
            node1.SetActive(true);

            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.parent = node.transform;
            currentTranslationV3 = entranceTranslation;


            node1.transform.Translate(nodeCenter + currentTranslationV3);

            if (horizontal) {
                node1.transform.Rotate(0, 90, 0);
            }
            UnlinkNavmapAndMobs(node1);
            return node1;
        }

        /// <summary>
        /// Walls sit at the cell center with wallTranslation and no facing, and are marked static.
        /// </summary>
        private GameObject newWall(int i, int j, int l, GameObject node) {
            if (!addWall) return null;

            GameObject node1 = Instantiate(solidwall);
            Vector3 nodeCenter = getNodeCenter(i, j, l);
            node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent = node.transform;

            currentTranslationV3 = wallTranslation;
            node1.transform.Translate(nodeCenter + currentTranslationV3);
            node1.isStatic = true;

            return node1;
        }

        /// <summary>
        /// Stairs sit at the center with stairsTranslation and identity rotation.
        /// </summary>
        private GameObject newStairs(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addStairs) return null;

            GameObject node1 = Instantiate(stairs);
            Vector3 nodeCenter = getNodeCenter(i, j, l);
            node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent = node.transform;

            currentTranslationV3 = stairsTranslation;
            node1.transform.Translate(nodeCenter + currentTranslationV3);
            UnlinkNavmapAndMobs(node1);
            return node1;
        }


        /// <summary>
        /// Torch placement follows the relative scheme described at the Relative flags; without it
        /// the offset is used unturned and a message is logged.
        /// </summary>
        private GameObject newTorch(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addTorch) return null;

            GameObject node1 = Instantiate (torch);
            Vector3 nodeCenter = getNodeCenter(i, j, l);
            node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.parent = node.transform;
                        currentTranslationV3 = torchTranslation;

            if (torchRelative) {
                if (horizontal) {
                    currentTranslationV3 =  (new Vector3(-currentTranslationV3.z * direction, currentTranslationV3.y, currentTranslationV3.x * direction));
                    node1.transform.Translate(nodeCenter+currentTranslationV3);
                    node1.transform.Rotate(new Vector3(0, (90*-direction), 0));
                }
                else {
                    currentTranslationV3 =  (new Vector3(currentTranslationV3.x * direction, currentTranslationV3.y, currentTranslationV3.z * direction));
                    node1.transform.Translate(nodeCenter+currentTranslationV3);
                    if (direction < 0) {
                        node1.transform.Rotate(new Vector3(0, 180, 0));
                    }
                }
            }
            else {
                Debug.Log("Wtf");
                node1.transform.Translate(nodeCenter+currentTranslationV3);
            }
            UnlinkNavmapAndMobs(node1);
            return node1;
        }

        /// <summary>
        /// Translate runs while the rotation is identity, so the offset is along world axes; the
        /// facing turn follows it.
        /// </summary>
        private GameObject newDrawer(int i, int j, int l, GameObject node, int direction, bool horizontal ){
            if (!addDrawer) return null;

            GameObject node1 = Instantiate(drawer);
            node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent = node.transform;

            Vector3 nodeCenter = getNodeCenter(i, j, l);
            currentTranslationV3 = drawerTranslation;
            if (drawerRelative) {
                if (horizontal) {
                    currentTranslationV3 =  (new Vector3(-currentTranslationV3.z * direction, currentTranslationV3.y, currentTranslationV3.x * direction));
                    node1.transform.Translate(nodeCenter+currentTranslationV3);
                    node1.transform.Rotate(new Vector3(0, (90*-direction), 0));
                }
                else {
                    currentTranslationV3 =  (new Vector3(currentTranslationV3.x * direction, currentTranslationV3.y, currentTranslationV3.z * direction));
                    node1.transform.Translate(nodeCenter+currentTranslationV3);
                    if (direction < 0) {
                        node1.transform.Rotate(new Vector3(0, 180, 0));
                    }
                }
            }
            else {
                node1.transform.Translate(nodeCenter+currentTranslationV3);
            }
            UnlinkNavmapAndMobs(node1);
            return node1;
        }

        /// <summary>
        /// Same scheme as the drawer with smallDrawerTranslation; the clone is marked static.
        /// </summary>
        private GameObject newSmallDrawer(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addSmallDrawer) return null;

            GameObject node1 = Instantiate(sdrawer);
            node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent = node.transform;

            Vector3 nodeCenter = getNodeCenter(i, j, l);
            currentTranslationV3 = smallDrawerTranslation;
            if (smallDrawerRelative) {
                if (horizontal) {
                    currentTranslationV3 = (new Vector3(-currentTranslationV3.z * direction, currentTranslationV3.y, currentTranslationV3.x * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    node1.transform.Rotate(new Vector3(0, (90 * -direction), 0));
                }
                else {
                    currentTranslationV3 = (new Vector3(currentTranslationV3.x * direction, currentTranslationV3.y, currentTranslationV3.z * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    if (direction < 0) {
                        node1.transform.Rotate(new Vector3(0, 180, 0));
                    }
                }
            }
            else {
                node1.transform.Translate(nodeCenter + currentTranslationV3);
            }
            node1.isStatic = true;
            UnlinkNavmapAndMobs(node1);
            return node1;
        }

        /// <summary>
        /// Same scheme with barrelTranslation; the clone is marked static.
        /// </summary>
        private GameObject newBarrel(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addBarrel) return null;

            GameObject node1 = Instantiate(barrel);
            node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent = node.transform;

            Vector3 nodeCenter = getNodeCenter(i, j, l);
            currentTranslationV3 = barrelTranslation;
            if (barrelRelative) {
                if (horizontal) {
                    currentTranslationV3 = (new Vector3(-currentTranslationV3.z * direction, currentTranslationV3.y, currentTranslationV3.x * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    node1.transform.Rotate(new Vector3(0, (90 * -direction), 0));
                }
                else {
                    currentTranslationV3 = (new Vector3(currentTranslationV3.x * direction, currentTranslationV3.y, currentTranslationV3.z * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    if (direction < 0) {
                        node1.transform.Rotate(new Vector3(0, 180, 0));
                    }
                }
            }
            else {
                node1.transform.Translate(nodeCenter + currentTranslationV3);
            }
            node1.isStatic = true;
            UnlinkNavmapAndMobs(node1);
            return node1;
        }

        /// <summary>
        /// Same scheme with barrelBunchTranslation; the clone is marked static.
        /// </summary>
        private GameObject newBarrelBunch(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addBarrelBunch) return null;

            GameObject node1 = Instantiate(barrelbunch);
            node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent = node.transform;

            Vector3 nodeCenter =  getNodeCenter(i, j, l);
            currentTranslationV3 = barrelBunchTranslation;
            if (barrelBunchRelative) {
                if (horizontal) {
                    currentTranslationV3 = (new Vector3(-currentTranslationV3.z * direction, currentTranslationV3.y, currentTranslationV3.x * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    node1.transform.Rotate(new Vector3(0, (90 * -direction), 0));
                }
                else {
                    currentTranslationV3 = (new Vector3(currentTranslationV3.x * direction, currentTranslationV3.y, currentTranslationV3.z * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    if (direction < 0) {
                        node1.transform.Rotate(new Vector3(0, 180, 0));
                    }
                }
            }
            else {
                node1.transform.Translate(nodeCenter + currentTranslationV3);
            }
            node1.isStatic = true;
            UnlinkNavmapAndMobs(node1);
            return node1;
        }

        /// <summary>
        /// Firepits have no facing: cell center plus firepitTranslation.
        /// </summary>
        private GameObject newFirepit(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addFirepit) return null;

            GameObject node1 =Instantiate(firepit);
        node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent=node.transform;

            Vector3 nodeCenter =  getNodeCenter(i, j, l);
            currentTranslationV3 = firepitTranslation;
            node1.transform.Translate(nodeCenter+currentTranslationV3);
            node1.isStatic = true;
            UnlinkNavmapAndMobs(node1);
            return node1;
        }

        /// <summary>
        /// Paintings skip UnlinkNavmapAndMobs here; UnlinkTaggedObjects still passes over them
        /// after placement.
        /// </summary>
        private GameObject newPainting1(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addPaint) return null;

            GameObject node1 =Instantiate(paint1);
        node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent = node.transform;

            Vector3 nodeCenter =  getNodeCenter(i, j, l);
            currentTranslationV3 = paintTranslation;
            if (paintRelative) {
                if (horizontal) {
                    currentTranslationV3 = (new Vector3(-currentTranslationV3.z * direction, currentTranslationV3.y, currentTranslationV3.x * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    node1.transform.Rotate(new Vector3(0, (90 * -direction), 0));
                }
                else {
                    currentTranslationV3 = (new Vector3(currentTranslationV3.x * direction, currentTranslationV3.y, currentTranslationV3.z * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    if (direction < 0) {

                        node1.transform.Rotate(new Vector3(0, 180, 0));
                    }
                }
            }
            else {
                node1.transform.Translate(nodeCenter+currentTranslationV3);
            }
            node1.isStatic = true;
            return node1;
        }

        /// <summary>
        /// Uses the same paintTranslation and paintRelative as painting 1.
        /// </summary>
        private GameObject newPainting2(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addPaint2) return null;

            GameObject node1 = Instantiate(paint2);
            node1.SetActive(true);
            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent = node.transform;

            Vector3 nodeCenter = getNodeCenter(i, j, l);
            currentTranslationV3 = paintTranslation;
            if (paintRelative) {
                if (horizontal) {
                    currentTranslationV3 = (new Vector3(-currentTranslationV3.z * direction, currentTranslationV3.y, currentTranslationV3.x * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    node1.transform.Rotate(new Vector3(0, (90 * -direction), 0));
                }
                else {
                    currentTranslationV3 = (new Vector3(currentTranslationV3.x * direction, currentTranslationV3.y, currentTranslationV3.z * direction));
                    node1.transform.Translate(nodeCenter + currentTranslationV3);
                    if (direction < 0) {

                        node1.transform.Rotate(new Vector3(0, 180, 0));
                    }
                }
            }
            else {
                node1.transform.Translate(nodeCenter + currentTranslationV3);
            }
            node1.isStatic = true;
            return node1;
        }

        /// <summary>
        /// Tables get a random quarter turn: rand.Next(4) · 90 gives 0, 90, 180 or 270 degrees.
        /// </summary>
        private GameObject newTable(int i, int j, int l, GameObject node, int direction, bool horizontal) {
            if (!addTable) return null;

            GameObject node1 = Instantiate(table);
            node1.SetActive(true);

            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent=node.transform;

            //Get translation data, randomize z axis if need be.

            Vector3 nodeCenter = getNodeCenter(i, j, l);
            currentTranslationV3 = tableTranslation;
            node1.transform.Translate(nodeCenter+currentTranslationV3);
            node1.transform.Rotate(0, rand.Next(4) * 90, 0);
            UnlinkNavmapAndMobs(node1);
            return node1;
        }


        /// <summary>
        /// Even n with addCell gives cell; otherwise cell2 when addCell2 is on, else nothing.
        /// Example: n = 13 with only addCell on places nothing.
        /// </summary>
        private GameObject newCell(int i, int j, int l, GameObject node, int direction, bool horizontal, int n) {
            GameObject node1;
            if ((n % 2) == 0 && addCell) {
                node1 = Instantiate(cell);
            } else if (addCell2){
                node1 = Instantiate(cell2);
            }else {
                return null;
            }
            node1.SetActive(true);

            //Initialize Object Scope
            node1.transform.position = this.gameObject.transform.position;
            node1.transform.rotation = Quaternion.identity;
            node1.transform.parent=node.transform;


            //Get translation data, randomize z axis if need be.
            Vector3 nodeCenter =  getNodeCenter(i, j, l);
            currentTranslationV3 = cellTranslation;
            if (cellRelative) {
                if (horizontal) {
                    currentTranslationV3 = (new Vector3(-currentTranslationV3.z * direction, currentTranslationV3.y, currentTranslationV3.x * direction));
                    node1.transform.Translate(nodeCenter+currentTranslationV3);
                    node1.transform.Rotate(new Vector3(0, (90 * -direction), 0));
                }
                else {
                    currentTranslationV3 = (new Vector3(currentTranslationV3.x * direction, currentTranslationV3.y, currentTranslationV3.z * direction));
                    node1.transform.Translate(nodeCenter+currentTranslationV3);
                    if (direction < 0) {
                        node1.transform.Rotate(new Vector3(0, 180, 0));
                    }
                }
            }
            else {
                node1.transform.Translate(nodeCenter+currentTranslationV3);
            }
            UnlinkNavmapAndMobs(node1);
            return node1;
        }


        /// <summary>
        /// flr true places the floor with floorTranslation, false the ceiling with
        /// ceilingTranslation.
        /// </summary>
        private GameObject newFloor(int i, int j, int l, GameObject node, bool flr) {
            if (!addFloor && !addCeiling) return null;

            GameObject node1;
            Vector3 nodeCenter = getNodeCenter(i, j, l);

            if (flr) {
                node1 = Instantiate(floor);
                node1.SetActive(true);
                node1.transform.parent = node.transform;
                node1.transform.position = this.gameObject.transform.position;
                node1.transform.Translate(nodeCenter+floorTranslation);
            }
            else {
                node1 = Instantiate(ceiling);
                node1.SetActive(true);
                node1.transform.parent = node.transform;
                node1.transform.position = this.gameObject.transform.position;
                node1.transform.Translate(nodeCenter+ceilingTranslation);
            }


            // Navmap and NavmapCollider children move under GlobalNavmap. Transform.Find returns
            // null for an absent child, the next access throws and the catch ends the move, so
            // without a Navmap child the NavmapCollider also stays in place.
            try {
                node1.transform.Find("Navmap").transform.parent = GlobalNavmap.transform;
                node1.transform.Find("NavmapCollider").transform.parent = GlobalNavmap.transform;
            }catch{
            }
            node1.isStatic = true;
            UnlinkNavmapAndMobs(node1);
            return node1;
        }


        #endregion

        /// <summary>
        /// Undoes a build for the GUI: clears the stage flags and cursor, destroys nodes and navmap
        /// children, unpauses and deactivates the player and reactivates the prefab collection.
        /// warm stays set, so the next build skips initialization.
        /// </summary>
        public void RemoveGeneratedMapAndReset() {
            generationCompleted = false;

            beginSmoothGeneration = false;
            initStepFinished = false; 
            progressUpdateStepFinished = false;
            areaSpawnerFillupStepFinished = false;
            generateStepFinished = false;
            finalStepFinished = false;

            lastX = 0;
            lastY = 0;
            lastL = 0;
            UpdateGenerationProgress(0);

            generated = false;
            foreach (GameObject n in nodes) {
               Destroy(n);
            }
            foreach (Transform t in GlobalNavmap.transform) {
                Destroy(t.gameObject);
            }
            
            if (player.GetComponent<PlayerActionManager>() != null && player.GetComponent<PlayerActionManager>().hasPauseMenu) {
                player.GetComponent<PlayerActionManager>().SetPauseMode(false,false);
            }
            player.SetActive(false);
            prefabCollection.SetActive(true);
        }

        /// <summary>
        /// Registers every InteractiveObject under the listed nodes with mplink and stores its
        /// network component in iobjects at the returned NetworkID.
        /// </summary>
        public void RegisterInteractiveObjects()
        {
            // Array size is GeneratorMPLink.IOBJECT_LIMIT; NetworkIDs index it directly.
            iobjects = new INetworkObject[GeneratorMPLink.IOBJECT_LIMIT];
            //Initialize any objects that need to be multiplayer synchronized.
            InteractiveObject[] objs;
            INetworkObject networkObject = null;
            mplink.InitInteractiveObjects();
            foreach (Vector3 t in nonEmptyNodes)
            {
                objs = nodes[(int)t.z, (int)t.x, (int)t.y].GetComponentsInChildren<InteractiveObject>();
                for (int i = 0; i < objs.Length; i++)
                {
                    // An object whose NetworkType matches none of these cases reuses networkObject
                    // from the previous iteration.
                    switch (objs[i].NetworkType)
                    {
                        case (ObjectTypeFlags.LootChest):
                            networkObject = objs[i].obj.GetComponent<LootableChest>();
                            break;
                        case (ObjectTypeFlags.Door):
                            networkObject = objs[i].obj.GetComponent<DoorOpener>();
                            break;
                        case (ObjectTypeFlags.ItemSpawner):
                            networkObject = objs[i].obj.GetComponent<CustomItemSpawner>();
                            break;
                        case (ObjectTypeFlags.Switch):
                            networkObject = objs[i].obj.GetComponent<ToggleLever>();
                            break;
                        case (ObjectTypeFlags.Torch):
                            networkObject = objs[i].obj.GetComponent<InteractiveTorch>();
                            break;
                        case (ObjectTypeFlags.Lamp):
                            networkObject = objs[i].obj.GetComponent<InteractiveLamp>();
                            break;
                    }
                    objs[i].NetworkID = mplink.AddInteractiveObject(networkObject.GetNetworkState());
                    iobjects[objs[i].NetworkID] = networkObject;
                }               
            }
        }

        public void UpdateGenerationProgress(float value) {
            generationProgress = value;
            ui.progress.value = value;
        } 

        /// <summary>
        /// Keys are "prefab:objectName" for the base prefab and for each variation prefab, all
        /// mapping to the object's id. Dictionary.Add throws on a repeated key, so two entries
        /// sharing a prefab and a name fail here.
        /// </summary>
        public static Dictionary<string, int> CreateCustomObjectLookupTable(CustomObject[] objects) {
            Dictionary<string, int> cmap = new Dictionary<string,int>();
            foreach (CustomObject temp in objects) {
                cmap.Add(temp.prefabName + ":" + temp.name, temp.id);
                foreach (CustomObjectVariation tvar in temp.variations) {
                    cmap.Add(tvar.prefabName + ":" + temp.name, temp.id);
                }
            }
            return cmap;
        }

        /// <summary>
        /// Resolves avoidance between custom objects on each cell, skipping the outer ring. For a
        /// toggled object present in a node (base or variation clone) with useAvoidanceList, each
        /// sibling named in its avoidance list is compared by globalPriority: a lower one is
        /// destroyed, an equal or higher one destroys this object and ends its scan. Example:
        /// priority 5 against 3 removes the sibling; 5 against 5 removes this object.
        /// </summary>
        public void PriorityChecking() {
            Dictionary<String, int> lookupmap = CreateCustomObjectLookupTable(customObjectContainer.list.customObjects);
            for (int i = 1; i < m.width - 1; i++) {
                for (int j = 1; j < m.height - 1; j++) {
                    for (int l = 0; l < m.levels; l++) {
                        if (nodes[l, i, j] == null) continue;

                        // Parse through every object
                        foreach (CustomObject c in customObjectContainer.list.customObjects) {
                            if (c.toggle) {
                                // Create a copy of the variations from the default object and add a blank variation object.
                                // The default version of this object will be checked through this. The null suffix will never appear
                                // in the hierarchy because it's just an empty container.
                                // Doing this will basically allow us to unify all possible versions of this object to be checked into a single
                                // parsing loop, eliminating the need for one huge nested loop for every variation check to be performed.
                                List<CustomObjectVariation> allpossiblevariations = new List<CustomObjectVariation>(c.variations.ToArray());
                                CustomObjectVariation baseVariation = new CustomObjectVariation();
                                baseVariation.prefabName = c.prefabName;
                                allpossiblevariations.Add(baseVariation);
                                //Parse through all possible variations/subtypes/the object templates defined by the list of parameters
                                //in each customobject.
                                foreach (CustomObjectVariation variation in allpossiblevariations) {
                                    //Check the hierarchy on the 0th index child. all placed things are grouped here under an empty object
                                    if (nodes[l, i, j].transform.GetChild(0).Find(variation.prefabName + "(Clone)") != null) {
                                        //Dereference and parse the custom object "might avoid" list.
                                        if (c.useAvoidanceList) {
                                            if (c.AvoidanceDebug) {
                                                Debug.Log("Checking Avoidance List for " + c.name);
                                            }
                                            string foundname;
                                            int foundpriority;
                                            bool destroyedSelf = false;
                                            // Destroy is deferred, so destroyed siblings keep
                                            // their index and stay findable until the frame ends.
                                            for (int k = 0; k < nodes[l, i, j].transform.GetChild(0).childCount; k++) {
                                                //If all hope is lost/priorities are the same, fall back to Last In First Declared rule.
                                                //last one in the hierarchy wins and gets destroyed.
                                                if (c.avoidanceList.Contains(foundname = nodes[l, i, j].transform.GetChild(0).GetChild(k).gameObject.name.Replace("(Clone)", ""))) {
                                                    if (c.AvoidanceDebug) {
                                                        Debug.Log("Found Object To Avoid! " + foundname);
                                                    }
                                                    // Matching is by prefab name only; every entry
                                                    // sharing that prefab is compared in turn.
                                                    foreach (string s in lookupmap.Keys) {
                                                        if (s.Split(':')[0] == foundname) {
                                                            if ((foundpriority = customObjectContainer.list.customObjects[lookupmap[s]].globalPriority) < c.globalPriority) {
                                                                if (c.AvoidanceDebug) {
                                                                    Debug.Log(c.name + " : " + c.globalPriority + " Destroying offending object of lower priority!" + foundname + " : " + foundpriority);
                                                                }
                                                                Destroy(nodes[l, i, j].transform.GetChild(0).GetChild(k).gameObject);
                                                            }
                                                            else {
                                                                if (c.AvoidanceDebug) {
                                                                    Debug.Log(c.name + " : " + c.globalPriority + " Offending object priority higher, destroying self! " + foundname + " : " + foundpriority);
                                                                }
                                                                Destroy(nodes[l, i, j].transform.GetChild(0).Find(variation.prefabName + "(Clone)").gameObject);
                                                                destroyedSelf = true;
                                                                break;
                                                            }         
                                                        }
                                                    }
                                                    if (destroyedSelf) break;
                                                }
                                                else {
                                                    if (c.AvoidanceDebug) {
                                                        Debug.Log("Avoidance List Does Not Contain This Object. " + foundname);
                                                    }
                                                }
                                            }
                                        }
                                        //End avoidance parsing
                                    }
                                }
                            }
                        }
                        // End custom object parsing 
                    }
                }               
            }
        }

        /// <summary>
        /// Appends (x, y, level) for every Spawn tile; spawns must already be a list, which the
        /// build routines create.
        /// </summary>
        public void findSpawns() {
            for (int i = 0; i < m.width; i++) {
                for (int j = 0; j < m.height; j++) {
                    for (int l = 0; l < m.levels; l++) {
                        if (m.data[l, i, j] == TileType.Spawn) {
                            spawns.Add(new Vector3(i, j, l));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks a random spawn and adds a quarter-node corner offset per id: with nodeSize 3, id 0
        /// gives (-0.75, 0, 0.75) and id 3 gives (0.75, 0, -0.75). With no Spawn tile the player is
        /// not moved.
        /// </summary>
        public void spawnPlayerMPMode(int id) {
            if (this.spawns.Count == 0) {
                return;
            }
            int r = rand.Next(this.spawns.Count);
            Vector3 spawn = new Vector3(this.spawns[r].x, this.spawns[r].y, this.spawns[r].z);
            int i = (int)spawn.x;
            int j = (int)spawn.y;
            int l = (int)spawn.z;

            Vector3 offset = Vector3.zero;

            switch (id) {
                
                case (0):
                offset = new Vector3(-(nodeSize.x/4f),0f,nodeSize.z/4f);
                break;
                
                case (1):
                offset = new Vector3(-(nodeSize.x / 4f), 0f, -(nodeSize.z / 4f));
                break;
                
                case (2):
                offset = new Vector3((nodeSize.x / 4f), 0f,nodeSize.z / 4f);
                break;
                
                case (3):
                offset = new Vector3((nodeSize.x / 4f), 0f,-(nodeSize.z / 4f));
                break;

                }

            // The player is deactivated around the move and reactivated at the cell center plus
            // the generator position.
            player.SetActive(false);
            player.transform.position = getNodeCenter(i, j, l)+offset + transform.position;
            player.SetActive(true);
        }

        /// <summary>
        /// Same as spawnPlayerMPMode without the offset.
        /// </summary>
        public void spawnPlayer() {
            if (this.spawns.Count == 0) {
                return;
            }
            int r = rand.Next(this.spawns.Count);
            Vector3 spawn = new Vector3(this.spawns[r].x, this.spawns[r].y, this.spawns[r].z);
            int i = (int)spawn.x;
            int j = (int)spawn.y;
            int l = (int)spawn.z;

            player.SetActive(false);
            player.transform.position = getNodeCenter(i, j, l) + transform.position;
            player.SetActive(true);
        }

        /// <summary>
        /// Calls Spawn on each mob collected by UnlinkNavmapAndMobs.
        /// </summary>
        public void spawnMobs() {
            foreach (GameObject g in spawnedMobs) {
                g.GetComponent<SpawnableMob>().Spawn();
            }
        }
        /// <summary>
        /// Moves a Navmap child under GlobalNavmap, with an absent one ignored through the catch. A
        /// clone carrying SpawnableMob is itself moved under GlobalNavmap, enabled and listed for
        /// spawnMobs, so deactivating its node no longer affects it.
        /// </summary>
        public void UnlinkNavmapAndMobs(GameObject obj) {
            try{
            obj.transform.Find("Navmap").transform.parent = GlobalNavmap.transform;
            }catch{}
            if (obj.GetComponent<SpawnableMob>() != null) {
                obj.transform.parent = GlobalNavmap.transform;
                obj.SetActive(true);
                obj.GetComponent<SpawnableMob>().enabled = true;
                spawnedMobs.Add(obj);
            }
        }

        /// <summary>
        /// min + r·(max - min) with r in [0, 1): min 2, max 6 and r 0.25 give 3.
        /// </summary>
        public float GetRandomFloatRange(float min, float max) {
            return min + ((float)rand.NextDouble()*(max - min));
        }

        /// <summary>
        /// Sets currentTranslationV3 and currentRotation for one custom object. One draw,
        /// currentScale, multiplies both random parts before the base values are added.
        /// </summary>
        public void ProcessRandomPositionAndRotation(CustomObject objinfo, bool horizontal) {
            currentScale = (float)rand.NextDouble();

            if (objinfo.randTransToggle) {
                // Example: z range 0 to 2 with a draw of 0.5 gives 1; currentScale 0.4 makes it
                // 0.4, and a base z of 1 gives 1.4.
                currentTranslationV3 = new Vector3(GetRandomFloatRange(objinfo.minTranslation.x,objinfo.maxTranslation.x), GetRandomFloatRange(objinfo.minTranslation.y,objinfo.maxTranslation.y), GetRandomFloatRange(objinfo.minTranslation.z,objinfo.maxTranslation.z));
                currentTranslationV3 *= currentScale;
                currentTranslationV3 += objinfo.translation;
            }
            else {
                currentTranslationV3 = objinfo.translation;
            }

            // With scaleTranslation on, the result is replaced by the scaled base translation,
            // dropping the random part.
            if (scaleTranslation) {
                currentTranslationV3 = scaleTranslationToNode(objinfo.translation);
            }

            if (objinfo.randRotToggle) {
                // Rotation bounds are cast to int; System.Random.Next(min, max) excludes max and
                // throws when min is greater than max.
                currentRotation = new Vector3(rand.Next((int)objinfo.minRotation.x, (int)objinfo.maxRotation.x), rand.Next((int)objinfo.minRotation.y, (int)objinfo.maxRotation.y), rand.Next((int)objinfo.minRotation.z, (int)objinfo.maxRotation.z));
                currentRotation *= currentScale;
                currentRotation += objinfo.rotation;
            }
            else {
                currentRotation = objinfo.rotation;
            }
        }
        //Gets a vector3 representation of all tiles that aren't of them TileTypes.Empty in the map. Used for Array Generation.
        public Vector3[] getNonEmptyTiles() {
            // Every non-Empty tile as (x, y, level).
            List<Vector3> temp = new List<Vector3>();
            for (int j = 0; j < m.width; j++) {
                for (int k = 0; k < m.height; k++) {
                    for (int l = 0; l < m.levels; l++) {
                        if (m.data[l, j, k] != TileType.Empty) {
                            temp.Add(new Vector3(j, k, l));
                        }
                    }
                }
            }
            return temp.ToArray();
        }

        public Vector3[] getWalkableTiles() {
            List<Vector3> temp = new List<Vector3>();
            for (int j = 0; j < m.width; j++) {
                for (int k = 0; k < m.height; k++) {
                    for (int l = 0; l < m.levels; l++) {
                        if (m.data[l, j, k] != TileType.Empty) {
                            // A tile counts as walkable when nothing is below it: the bottom level
                            // or an Empty tile underneath. outOfBounds is checked first, so level
                            // 0 never reads m.data at -1.
                            if (m.outOfBounds(j, k, l - 1) || m.data[l - 1, j, k] == TileType.Empty) {
                                temp.Add(new Vector3(j, k, l));
                            }
                        }
                      }
                    }

                }
            return temp.ToArray();
        }

        /// <summary>
        /// Every tile whose type is in types, listed once even when types repeats a value.
        /// </summary>
        public Vector3[] getTilesOfTypes(params TileType[] types) {
            List<TileType> searchTypes = new List<TileType>(types);
            List<Vector3> temp = new List<Vector3>();
            for (int j = 0; j < m.width; j++) {
                for (int k = 0; k < m.height; k++) {
                    for (int l = 0; l < m.levels; l++) {
                        foreach (TileType s in searchTypes) {
                            if (m.data[l, j, k] == s) {
                                temp.Add(new Vector3(j, k, l));
                                break;
                            }

                        }
                    }
                }
            }
            return temp.ToArray();
        }

        /// <summary>
        /// Passes every child of each live node's NodeObjects through UnlinkNavmapAndMobs, skipping
        /// the outer ring of cells.
        /// </summary>
        public void UnlinkTaggedObjects() {
            for (int i = 1; i < m.width - 1; i++) {
                for (int j = 1; j < m.height - 1; j++) {
                    for (int l = 0; l < m.levels; l++) {
                        if (nodes[l, i, j] == null) continue;
                        for (int k = 0; k < nodes[l, i, j].transform.GetChild(0).childCount; k++) {
                            UnlinkNavmapAndMobs(nodes[l, i, j].transform.GetChild(0).GetChild(k).gameObject);
                        }
                    }
                }
            }
        }

        #region math and util functions

        /// <summary>
        /// Per-axis scale by nodeSize / translationNodeSize; (0, -2, 0) with a ratio of 2 becomes
        /// (0, -4, 0).
        /// </summary>
        private Vector3 scaleTranslationToNode(Vector3 original) {
            return new Vector3(
                original.x * nodeSize.x / translationNodeSize.x,
                original.y * nodeSize.y / translationNodeSize.y,
                original.z * nodeSize.z / translationNodeSize.z);
        }

        /// <summary>
        /// x, y and z scale as in scaleTranslationToNode; w uses the x ratio when horizontal, else
        /// the z ratio.
        /// </summary>
        private Vector4 scaleTranslationToNodeV4(Vector4 original,bool horizontal) {
            //w component is over x component because orientations. for now.
            return new Vector4(
                original.x * nodeSize.x / translationNodeSize.x,
                original.y * nodeSize.y / translationNodeSize.y,
                original.z * nodeSize.z / translationNodeSize.z,
                horizontal ? (original.w * nodeSize.x / translationNodeSize.x):(original.w*nodeSize.z/translationNodeSize.z));
        }
    
        #endregion

        #region serialization
        public static void CreateAsset(ScriptableObject obj) {
        }
        public static void SaveAsset(ScriptableObject obj) {
        }
        public static void SaveAsset() {
        }

        /// <summary>
        /// Reads a text map: four header lines "Width =", "Height =", "Levels =", "Seed =", one
        /// skipped line, then one short per cell with level outermost, then x, then y. A bad header
        /// value logs and becomes 0; a bad cell logs and keeps the default TileType.
        /// </summary>
        public static TileType[,,] LoadMapAndData(String path, out int omapwidth, out int omapheight, out int ofloors, out int oseed, out System.Random orand) {
            StreamReader reader = new StreamReader(path);
            String tws = reader.ReadLine().Replace("Width =", "");
            String ths = reader.ReadLine().Replace("Height =", "");
            String lvs = reader.ReadLine().Replace("Levels =", "");
            String ss = reader.ReadLine().Replace("Seed =", "");

            int tw = 0, th = 0, seed = 0, flrs = 0;

            try {
                tw = Int32.Parse(tws);
            }
            catch {
                Debug.Log("Map Corrupted / " + tws);
            }
            try {
                th = Int32.Parse(ths);
            }
            catch {
                Debug.Log("Map Corrupted / " + ths);
            }

            try {
                seed = Int32.Parse(ss);
            }
            catch {
                Debug.Log("Map Corrupted / " + ss);
            }
            try {
                flrs = Int32.Parse(lvs);
            }
            catch {
                Debug.Log("Map Corrupted / " + lvs);
            }


            // Skips the line between the header and the cell values.
            reader.ReadLine();

            // A header that failed to parse leaves a zero dimension, giving an empty array.
            TileType[,,] omap = new TileType[flrs, tw, th];
            for (int l = 0; l < flrs; l++) {
                for (int j = 0; j < tw; j++) {
                    for (int k = 0; k < th; k++) {
                        try {
                            omap[l, j, k] = (TileType)short.Parse(reader.ReadLine());
                        }
                        catch {
                            Debug.Log("Map Corrupted");
                        }
                    }
                }
            }
            reader.Close();
            omapwidth = tw;
            omapheight = th;
            oseed = seed;
            // orand is a new System.Random on the read seed.
            orand = new System.Random(seed);
            ofloors = flrs;
            return omap;
        }

        #endregion
        #region archives
        /// <summary>
        /// Copies the selected saved map to the Resources Level text file that GenerateTileMap
        /// reads in player builds.
        /// </summary>
        public void ArchiveMapForBuild() {
            if (!string.IsNullOrEmpty(currentMapPath) && useSavedMap) {
                m = MapHolder.LoadMap(currentMapPath);
                m.saveMap(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/Level.txt", m.data, m.width, m.height, m.levels, m.seed, m.triggers);
            }
            else {
                Debug.Log("Cant Archive Level : No Map Selected");
            }
        }

        //Saves the model list files, as well as converting all referenced file paths to reference the file folder saved
        //in the designated source(the current project this is under.)
        public void ArchiveModelsForBuild() {
            // Copies each existing model file to Models/Model_N.txt and replaces modelLibrary with
            // the new paths; files that no longer exist are dropped. Example: a (exists), b
            // (absent), c (exists) become Model_0 and Model_1.
            int modelNumber = 0;
            bool modelfounddirectory = false;
            List<string> newmodelpathlist = new List<string>();
           
            if (!Directory.Exists( Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/Models")) {
                Directory.CreateDirectory(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/Models");
            }
            foreach (String s in modelLibrary) {
                if(File.Exists(s)) { 
                    newmodelpathlist.Add (Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/Models/Model_"+modelNumber +".txt");
                    //copy stuffs to new name and place. then set the string as the new reference.
                    Model.ExportToFile(Model.ImportFromFile(s), Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/Models/Model_" + modelNumber++ + ".txt");
                }
            }
            modelLibrary = newmodelpathlist;
            foreach (string f in Directory.GetFiles(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/Models/")) {
                modelfounddirectory = false;
                foreach (string s in modelLibrary) {
                    modelfounddirectory = f.Contains(Path.GetFileNameWithoutExtension(s));
                    if (modelfounddirectory) {
                        break;
                    }
                }   
            }
            // The new list is written to ModelList.txt.
            SaveModelList();
        }

        /// <summary>
        /// Copies the current CustomObjects asset to path, deleting an existing target first
        /// because File.Copy without overwrite throws when it exists; any failure is logged.
        /// </summary>
        static public void SaveCustomObjectsTo(String path) {
            if (String.IsNullOrEmpty(path)) return;
            try {
                if (File.Exists(path)) {
                    File.Delete(path);
                }
                File.Copy(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjects.asset", path);
            }
            catch {
                Debug.LogError("PDT ERROR : Could not save to selected destination.");
            }
        }
        /// <summary>
        /// Replaces CustomObjects.asset with the file at path. The previous asset is kept as
        /// CustomObjectsOLD.asset by way of a temporary OLDTEMP copy, which is put back if the copy
        /// from path fails.
        /// </summary>
        public void LoadCustomObjectsFrom(String path) {
            if (String.IsNullOrEmpty(path)) return;
            // Previous container reference kept for the catch to restore.
            CustomObjectListContainer tempcoll = customObjectContainer;
                try {
                    if (File.Exists(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLDTEMP.asset")) {
                        File.Delete(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLDTEMP.asset");
                    }
                    File.Copy(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjects.asset", Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLDTEMP.asset");
                    File.Delete(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjects.asset");
                    File.Copy(path, Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjects.asset");
                    if (File.Exists(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLD.asset")) {
                        File.Delete(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLD.asset");
                    }
                    File.Copy(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLDTEMP.asset", Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLD.asset");
                    File.Delete(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLDTEMP.asset");
                }
                catch (Exception e) {
                    //revert and show error
                    if (!File.Exists(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjects.asset") && File.Exists(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLDTEMP.asset")) {
                        // If the asset is gone but the temporary copy exists, the copy is put
                        // back.
                        File.Copy(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjectsOLDTEMP.asset", Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/CustomObjects.asset");
                    }
                    customObjectContainer = tempcoll;
                    Debug.LogError("PDT ERROR : Could not load the selected file.\n" + e.StackTrace);
                }
            // UpgradeObjects runs on the in-memory container whether or not the copy worked.
            UpgradeObjects();
            tempcoll = null;
            GC.Collect();
        }

        /// <summary>
        /// Brings stored custom objects to the pattern-list form: a null pattern list becomes
        /// empty, an empty one gets the single genRequirements pattern, and a nonzero genChance
        /// with useChance becomes scaledChance = genChance / 2 and is zeroed, so a second run
        /// changes nothing. Example: genChance 0.6 gives scaledChance 0.3.
        /// </summary>
        public void UpgradeObjects() {
            for (int i = 0; i < customObjectContainer.list.customObjects.Length; i++) {
                CustomObject n = customObjectContainer.list.customObjects[i];
                //do patch for 1.5
                #region patch 1.5
                if (n.extraPatterns == null) n.extraPatterns = new List<NeighborRequirements>(); 
                if (n.extraPatterns.Count == 0) {
                    n.extraPatterns.Add(n.genRequirements);
                }
                if (n.useChance == true && n.genChance != 0) {
                    n.scaledChance = n.genChance / 2;
                    n.genChance = 0;
                }
                customObjectContainer.list.customObjects[i] = n;
                #endregion
            }

        }
        #endregion

        #region Legacy Map Generator V2
        /// <summary>
        /// Parses every path into compiledModelLibrary; a file whose import throws is imported
        /// again with the second argument true.
        /// </summary>
        public static void CompileModels() {
            compiledModelLibrary = new List<Model>();
            foreach (String s in modelLibrary) {
                try {
                    compiledModelLibrary.Add(Model.ImportFromFile(s));
                }
                catch {
                    compiledModelLibrary.Add(Model.ImportFromFile(s, true));
                }
            }
        }

        /// <summary>
        /// Same parsing for any list, returned without touching compiledModelLibrary.
        /// </summary>
        public static List<Model> GetCompiledModels(List<String> modelLibrary) {
            List<Model> temp = new List<Model>();
            foreach (String s in modelLibrary) {
                try {
                    temp.Add(Model.ImportFromFile(s));
                }
                catch {
                    temp.Add(Model.ImportFromFile(s, true));
                }
            }
            return temp;
        }

        /// <summary>
        /// Writes a header line and one path per line; LoadModelList skips the header and stops at
        /// the first empty line.
        /// </summary>
        public void SaveModelList() {
            StreamWriter w = new StreamWriter(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/ModelList.txt");
            w.WriteLine("- Model List -");
            foreach (String s in modelLibrary) {
                w.WriteLine(s);
            }
            w.Close();
        }

        public void LoadModelList(bool loadFromRes) {
            StreamReader r;
            // In the editor with loadFromRes false the file is read; otherwise the ModelList text
            // asset from Resources.
            if (Application.isEditor&&!loadFromRes) {
                r = new StreamReader(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/ModelList.txt");
                r.ReadLine();
                String temp;
                modelLibrary = new List<string>();
                while (!String.IsNullOrEmpty(temp = r.ReadLine())) {
                    modelLibrary.Add(temp);
                }
                r.Close();
                return;
            }
            StringReader r1 = new StringReader(((TextAsset)Resources.Load("PDTFiles/Saved Data/ModelList", typeof(TextAsset))).text);
            String temp1;
            r1.ReadLine();
            modelLibrary = new List<string>();
            while (!String.IsNullOrEmpty(temp1 = r1.ReadLine())) {
                modelLibrary.Add(temp1);
            }
            r1.Close();
        }

        /**
         * Loads data of map generator version 2 from setting.txt. Does not generate a map, but passes values to the node/tile data manager
         * Mapgeneratorv2.cs
         */
        public void loadSettingsFile(String path, bool loadFromRes) {
            // Reads settings in the fixed line order saveSettings writes. Each read consumes one
            // line whether or not its key matches, so the order matters, and a line without its
            // expected key leaves that field unchanged.
            String temp;
            int objreqcount = 0;
            String modelType = null;
            int maxCount = 0;
            int minCount = 0;
            // The editor with loadFromRes false reads path; otherwise the Settings text asset in
            // Resources is parsed in the same layout.
            if (Application.isEditor&&!loadFromRes) {
                using StreamReader r = new StreamReader(path);
                r.ReadLine();
                #region Parsing Intensive Region
                // These first lines have no try block, so a missing line or a bad number throws
                // and aborts the load; the using closes the file.
                if ((temp = r.ReadLine()).Contains("Branch =")) {
                    v2Branch = float.Parse(temp.Replace("Branch =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
                if ((temp = r.ReadLine()).Contains("End =")) {
                    v2End = float.Parse(temp.Replace("End =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
                if ((temp = r.ReadLine()).Contains("Turn =")) {
                    v2Turn = float.Parse(temp.Replace("Turn =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
                if ((temp = r.ReadLine()).Contains("Room =")) {
                    v2Room = float.Parse(temp.Replace("Room =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
                if ((temp = r.ReadLine()).Contains("Stairs =")) {
                    v2Stairs = float.Parse(temp.Replace("Stairs =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
                if ((temp = r.ReadLine()).Contains("Model =")) {
                    v2Model = float.Parse(temp.Replace("Model =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
                if ((temp = r.ReadLine()).Contains("Priority =")) {
                    // Only the exact text TRUE after the key yields true; anything else gives
                    // false.
                    v2Priority = (temp.Replace("Priority =", "") == "TRUE") ? true : (temp.Replace("Priority =", "") == "FALSE") ? false : false;
                }
                if ((temp = r.ReadLine()).Contains("RemoveDeadends =")) {
                    v2CleanDeadends = (temp.Replace("RemoveDeadends =", "") == "TRUE") ? true : (temp.Replace("RemoveDeadends =", "") == "FALSE") ? false : false;
                }
                if ((temp = r.ReadLine()).Contains("NoModels =")) {
                    v2noModelMode = (temp.Replace("NoModels =", "") == "TRUE") ? true : (temp.Replace("NoModels =", "") == "FALSE") ? false : false;
                }
                // At end of file ReadLine returns null, the Contains call throws and the catch
                // sets the default, so settings absent at the end load with defaults.
                try {
                    if ((temp = r.ReadLine()).Contains("CSelfAvoid =")) {
                        v2Csavoid = float.Parse(temp.Replace("CSelfAvoid =", ""), System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                catch {
                    v2Csavoid = 0;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("PlanarMode =")) {
                        v2Planar = (temp.Replace("PlanarMode =", "") == "TRUE") ? true : (temp.Replace("PlanarMode =", "") == "FALSE") ? false : false;
                    }
                }
                catch {
                    v2Planar = false;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("CorridorMaxLength =")) {
                        v2CorridorMaxLength = Int32.Parse(temp.Replace("CorridorMaxLength =", ""));
                    }
                }
                catch {
                    v2CorridorMaxLength = 0;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("MaxLengthOffset =")) {
                        v2MaxLengthOffset = Int32.Parse(temp.Replace("MaxLengthOffset =", ""));
                    }
                }
                catch {
                    v2MaxLengthOffset = 0;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("CountOffset =")) {
                        v2CountOffset = Int32.Parse(temp.Replace("CountOffset =", ""));
                    }
                }
                catch {
                    v2CountOffset = 0;
                }

                //Tall Rooms
                try {
                    if ((temp = r.ReadLine()).Contains("TallRooms =")) {
                        v2TallRooms = float.Parse(temp.Replace("TallRooms =", ""), System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                catch {
                    v2TallRooms = 0;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("TallRoomMaxHeight =")) {
                        v2TallRoomMaxHeight = Int32.Parse(temp.Replace("TallRoomMaxHeight =", ""));
                    }
                }
                catch {
                    v2TallRoomMaxHeight = 0;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("TallRoomMinHeight =")) {
                        v2TallRoomMinHeight = Int32.Parse(temp.Replace("TallRoomMinHeight =", ""));
                    }
                }
                catch {
                    v2TallRoomMinHeight = 0;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("LockedDoors =")) {
                        lockedDoors = float.Parse(temp.Replace("LockedDoors =", ""), System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                catch {
                    lockedDoors = 0;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("LargeCorridors =")) {
                        v2LargeCorridors = float.Parse(temp.Replace("LargeCorridors =", ""), System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                catch {
                    v2LargeCorridors = 0;
                }

                try {
                    if ((temp = r.ReadLine()).Contains("GrowFromRooms =")) {
                        v2SpawnCorridorsFromRooms = float.Parse(temp.Replace("GrowFromRooms =", ""), System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                catch {
                    v2SpawnCorridorsFromRooms = 0;
                }


                // Skips the parameter scales header.
                r.ReadLine();

                // Scaling starts from PScale.NoScalingDefault, then each value is read; bad values
                // fall back to 0 for the mode and 1 for the factors.
                v2ParameterScaling = PScale.NoScalingDefault();
                //Intensive Region Done.
                    try {
                        if ((temp = r.ReadLine()).Contains("PScaleMode =")) {
                            v2ParameterScaling.mode = byte.Parse(temp.Replace("PScaleMode =", ""));
                        }
                    }
                    catch {
                        v2ParameterScaling.mode = 0;
                    }
                    try {
                        if ((temp = r.ReadLine()).Contains("BranchValue =")) {
                            v2ParameterScaling.bval = Single.Parse(temp.Replace("BranchValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch {
                        v2ParameterScaling.bval = 1;
                    }
                    try {
                        if ((temp = r.ReadLine()).Contains("TurnValue =")) {
                            v2ParameterScaling.tval = Single.Parse(temp.Replace("TurnValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch {
                        v2ParameterScaling.tval = 1;
                    }

                    try {
                        if ((temp = r.ReadLine()).Contains("EndValue =")) {
                            v2ParameterScaling.eval = Single.Parse(temp.Replace("EndValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch {
                        v2ParameterScaling.eval = 1;
                    }
                    try {
                        if ((temp = r.ReadLine()).Contains("RoomValue =")) {
                            v2ParameterScaling.rval = Single.Parse(temp.Replace("RoomValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch {
                        v2ParameterScaling.rval = 1;
                    }
                    try {
                        if ((temp = r.ReadLine()).Contains("StairsValue =")) {
                            v2ParameterScaling.sval = Single.Parse(temp.Replace("StairsValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch {
                        v2ParameterScaling.sval = 1;
                    }

                    try {
                        if ((temp = r.ReadLine()).Contains("ModelValue =")) {
                            v2ParameterScaling.mval = Single.Parse(temp.Replace("ModelValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch {
                        v2ParameterScaling.mval = 1;
                    }
                    try {
                        if ((temp = r.ReadLine()).Contains("CSAvoidValue =")) {
                            v2ParameterScaling.cval = Single.Parse(temp.Replace("CSAvoidValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch {
                        v2ParameterScaling.cval = 1;
                    }
                    try {
                        if ((temp = r.ReadLine()).Contains("MaxLengthValue =")) {
                            v2ParameterScaling.mlval = Single.Parse(temp.Replace("MaxLengthValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch {
                        v2ParameterScaling.mlval = 1;
                    }
                    #endregion
                    // Skips the generation requirements header.
                    r.ReadLine();
                // Requirements are rebuilt from modelLibrary as it stands at this call.
                v2GenerationRequirements = new GenerationRequirements(GetCompiledModels(modelLibrary));
                #region Generation Requirements Read
                // Tile counts and end distances fall back to -1 when unreadable.
                try {
                    if ((temp = r.ReadLine()).Contains("MaxTileCount =")) {
                        v2GenerationRequirements.maximumTileCount = Int32.Parse(temp.Replace("MaxTileCount =", ""));
                    }
                }
                catch {
                    v2GenerationRequirements.maximumTileCount = -1;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("MinTileCount =")) {
                        v2GenerationRequirements.minimumTileCount = Int32.Parse(temp.Replace("MinTileCount =", ""));
                    }
                }
                catch {
                    v2GenerationRequirements.minimumTileCount = -1;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("MaxEndDist =")) {
                        v2GenerationRequirements.maxEndDistance = Int32.Parse(temp.Replace("MaxEndDist =", ""));
                    }
                }
                catch {
                    v2GenerationRequirements.maxEndDistance = -1;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("MinEndDist =")) {
                        v2GenerationRequirements.minEndDistance = Int32.Parse(temp.Replace("MinEndDist =", ""));
                    }
                }
                catch {
                    v2GenerationRequirements.minEndDistance = -1;
                }
                try {
                    if ((temp = r.ReadLine()).Contains("ModelRequirementsCount =")) {
                        objreqcount = Int32.Parse(temp.Replace("ModelRequirementsCount =", ""));
                    }
                }
                catch {
                    objreqcount = 0;
                }
                // Each model requirement block is a header line plus ModelType, MaxCount and
                // MinCount lines. An unreadable count becomes -1; a type line that throws gives
                // null and the block is skipped.
                for (int i = 0; i < objreqcount; i++) {
                    r.ReadLine();
                    try {
                        if ((temp = r.ReadLine()).Contains("ModelType =")) {
                            modelType = temp.Replace("ModelType =", "");
                        }
                    }
                    catch {
                        modelType = null;
                    }
                    try {
                        if ((temp = r.ReadLine()).Contains("MaxCount =")) {
                            maxCount = Int32.Parse(temp.Replace("MaxCount =", ""));
                        }
                    }
                    catch {
                        maxCount = -1;
                    }
                    try {
                        if ((temp = r.ReadLine()).Contains("MinCount =")) {
                            minCount = Int32.Parse(temp.Replace("MinCount =", ""));
                        }
                    }
                    catch {
                        minCount = -1;
                    }
                    // Remove before Add, since Dictionary.Add throws on a type already present.
                    if (modelType != null) {
                        v2GenerationRequirements.maximumModelRequirements.Remove(modelType);
                        v2GenerationRequirements.maximumModelRequirements.Add(modelType, maxCount);
                        v2GenerationRequirements.minimumModelRequirements.Remove(modelType);
                        v2GenerationRequirements.minimumModelRequirements.Add(modelType, minCount);
                    }
                }
                #endregion
                lastSettingsFilePath = path;
                r.Close();
                return;
            }
            // Resource branch: same layout as the file branch; its tall-room heights fall back to
            // 1 rather than 0.
            StringReader r1 = new StringReader(((TextAsset)Resources.Load("PDTFiles/Saved Data/Settings", typeof(TextAsset))).text);
            r1.ReadLine();
            #region /Intensive Region
            if ((temp = r1.ReadLine()).Contains("Branch =")) {
                v2Branch = float.Parse(temp.Replace("Branch =", ""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if ((temp = r1.ReadLine()).Contains("End =")) {
                v2End = float.Parse(temp.Replace("End =", ""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if ((temp = r1.ReadLine()).Contains("Turn =")) {
                v2Turn = float.Parse(temp.Replace("Turn =", ""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if ((temp = r1.ReadLine()).Contains("Room =")) {
                v2Room = float.Parse(temp.Replace("Room =", ""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if ((temp = r1.ReadLine()).Contains("Stairs =")) {
                v2Stairs = float.Parse(temp.Replace("Stairs =", ""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if ((temp = r1.ReadLine()).Contains("Model =")) {
                v2Model = float.Parse(temp.Replace("Model =", ""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if ((temp = r1.ReadLine()).Contains("Priority =")) {
                v2Priority = (temp.Replace("Priority =", "") == "TRUE") ? true : (temp.Replace("Priority =", "") == "FALSE") ? false : false;
            }
            if ((temp = r1.ReadLine()).Contains("RemoveDeadends =")) {
                v2CleanDeadends = (temp.Replace("RemoveDeadends =", "") == "TRUE") ? true : (temp.Replace("RemoveDeadends =", "") == "FALSE") ? false : false;
            }
            if ((temp = r1.ReadLine()).Contains("NoModels =")) {
                v2noModelMode = (temp.Replace("NoModels =", "") == "TRUE") ? true : (temp.Replace("NoModels =", "") == "FALSE") ? false : false;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("CSelfAvoid =")) {
                    v2Csavoid = float.Parse(temp.Replace("CSelfAvoid =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2Csavoid = 0;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("PlanarMode =")) {
                    v2Planar = (temp.Replace("PlanarMode =", "") == "TRUE") ? true : (temp.Replace("PlanarMode =", "") == "FALSE") ? false : false;
                }
            }
            catch {
                v2Planar = false;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("CorridorMaxLength =")) {
                    v2CorridorMaxLength = Int32.Parse(temp.Replace("CorridorMaxLength =", ""));
                }
            }
            catch {
                v2CorridorMaxLength = 0;
            }

            try {
                if ((temp = r1.ReadLine()).Contains("MaxLengthOffset =")) {
                    v2MaxLengthOffset = Int32.Parse(temp.Replace("MaxLengthOffset =", ""));
                }
            }
            catch {
                v2MaxLengthOffset = 0;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("CountOffset =")) {
                    v2CountOffset = Int32.Parse(temp.Replace("CountOffset =", ""));
                }
            }
            catch {
                v2CountOffset = 0;
            }
            //Tall Rooms
            try {
                if ((temp = r1.ReadLine()).Contains("TallRooms =")) {
                    v2TallRooms = float.Parse(temp.Replace("TallRooms =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2TallRooms = 0;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("TallRoomMaxHeight =")) {
                    v2TallRoomMaxHeight = Int32.Parse(temp.Replace("TallRoomMaxHeight =", ""));
                }
            }
            catch {
                v2TallRoomMaxHeight = 1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("TallRoomMinHeight =")) {
                    v2TallRoomMinHeight = Int32.Parse(temp.Replace("TallRoomMinHeight =", ""));
                }
            }
            catch {
                v2TallRoomMinHeight = 1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("LockedDoors =")) {
                    lockedDoors = float.Parse(temp.Replace("LockedDoors =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                lockedDoors = 0;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("LargeCorridors =")) {
                    v2LargeCorridors = float.Parse(temp.Replace("LargeCorridors =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2LargeCorridors = 0;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("GrowFromRooms =")) {
                    v2SpawnCorridorsFromRooms = float.Parse(temp.Replace("GrowFromRooms =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2SpawnCorridorsFromRooms = 0;
            }
            r1.ReadLine();
            #endregion
            v2ParameterScaling = PScale.NoScalingDefault();
            //Intensive Region Done.
            #region null unsafe
            try {
                if ((temp = r1.ReadLine()).Contains("PScaleMode =")) {
                    v2ParameterScaling.mode = byte.Parse(temp.Replace("PScaleMode =", ""));
                }
            }
            catch {
                v2ParameterScaling.mode = 0;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("BranchValue =")) {
                    v2ParameterScaling.bval = Single.Parse(temp.Replace("BranchValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2ParameterScaling.bval = 1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("TurnValue =")) {
                    v2ParameterScaling.tval = Single.Parse(temp.Replace("TurnValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2ParameterScaling.tval = 1;
            }

            try {
                if ((temp = r1.ReadLine()).Contains("EndValue =")) {
                    v2ParameterScaling.eval = Single.Parse(temp.Replace("EndValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2ParameterScaling.eval = 1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("RoomValue =")) {
                    v2ParameterScaling.rval = Single.Parse(temp.Replace("RoomValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2ParameterScaling.rval = 1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("StairsValue =")) {
                    v2ParameterScaling.sval = Single.Parse(temp.Replace("StairsValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2ParameterScaling.sval = 1;
            }

            try {
                if ((temp = r1.ReadLine()).Contains("ModelValue =")) {
                    v2ParameterScaling.mval = Single.Parse(temp.Replace("ModelValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2ParameterScaling.mval = 1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("CSAvoidValue =")) {
                    v2ParameterScaling.cval = Single.Parse(temp.Replace("CSAvoidValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2ParameterScaling.cval = 1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("MaxLengthValue =")) {
                    v2ParameterScaling.mlval = Single.Parse(temp.Replace("MaxLengthValue =", ""), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch {
                v2ParameterScaling.mlval = 1;
            }
            #endregion
            r1.ReadLine();
            v2GenerationRequirements = new GenerationRequirements(GetCompiledModels(modelLibrary));
            #region Generation Requirements Read
            try {
                if ((temp = r1.ReadLine()).Contains("MaxTileCount =")) {
                    v2GenerationRequirements.maximumTileCount = Int32.Parse(temp.Replace("MaxTileCount =", ""));
                }
            }
            catch {
                v2GenerationRequirements.maximumTileCount = -1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("MinTileCount =")) {
                    v2GenerationRequirements.minimumTileCount = Int32.Parse(temp.Replace("MinTileCount =", ""));
                }
            }
            catch {
                v2GenerationRequirements.minimumTileCount = -1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("MaxEndDist =")) {
                    v2GenerationRequirements.maxEndDistance = Int32.Parse(temp.Replace("MaxEndDist =", ""));
                }
            }
            catch {
                v2GenerationRequirements.maxEndDistance = -1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("MinEndDist =")) {
                    v2GenerationRequirements.minEndDistance = Int32.Parse(temp.Replace("MinEndDist =", ""));
                }
            }
            catch {
                v2GenerationRequirements.minEndDistance = -1;
            }
            try {
                if ((temp = r1.ReadLine()).Contains("ModelRequirementsCount =")) {
                    objreqcount = Int32.Parse(temp.Replace("ModelRequirementsCount =", ""));
                }
            }
            catch {
                objreqcount = 0;
            }
            for (int i = 0; i < objreqcount; i++) {
                r1.ReadLine();
                try {
                    if ((temp = r1.ReadLine()).Contains("ModelType =")) {
                        modelType = temp.Replace("ModelType =", "");
                    }
                }
                catch {
                    modelType = null;
                }
                try {
                    if ((temp = r1.ReadLine()).Contains("MaxCount =")) {
                        maxCount = Int32.Parse(temp.Replace("MaxCount =", ""));
                    }
                }
                catch {
                    maxCount = -1;
                }
                try {
                    if ((temp = r1.ReadLine()).Contains("MinCount =")) {
                        minCount = Int32.Parse(temp.Replace("MinCount =", ""));
                    }
                }
                catch {
                    minCount = -1;
                }
                if (modelType != null) {
                    v2GenerationRequirements.maximumModelRequirements.Remove(modelType);
                    v2GenerationRequirements.maximumModelRequirements.Add(modelType, maxCount);
                    v2GenerationRequirements.minimumModelRequirements.Remove(modelType);
                    v2GenerationRequirements.minimumModelRequirements.Add(modelType, minCount);
                }
            }
            #endregion
            lastSettingsFilePath = path;
            r1.Close();
        }

        /// <summary>
        /// Writes settings in the order loadSettingsFile reads them, with numbers in
        /// InvariantCulture, so 0.5 is written as Branch =0.5 in any locale.
        /// </summary>
        public void saveSettings(String path) {
            if (File.Exists(path)) {
                File.Delete(path);
            }
            StreamWriter w1 = new StreamWriter(path);
            w1.WriteLine("GeneratorSettings");
            w1.WriteLine("Branch =" + v2Branch.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("End =" + v2End.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("Turn =" + v2Turn.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("Room =" + v2Room.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("Stairs =" + v2Stairs.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("Model =" + v2Model.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("Priority =" + ((v2Priority) ? "TRUE" : "FALSE"));
            w1.WriteLine("RemoveDeadends =" + ((v2CleanDeadends) ? "TRUE" : "FALSE"));
            w1.WriteLine("NoModels =" + ((v2noModelMode) ? "TRUE" : "FALSE"));
            w1.WriteLine("CSelfAvoid =" + v2Csavoid.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("PlanarMode =" + ((v2Planar) ? "TRUE" : "FALSE"));
            w1.WriteLine("CorridorMaxLength =" + v2CorridorMaxLength);
            w1.WriteLine("MaxLengthOffset =" + v2MaxLengthOffset);
            w1.WriteLine("CountOffset =" + v2CountOffset);
            w1.WriteLine("TallRooms =" + v2TallRooms.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("TallRoomMaxHeight =" + v2TallRoomMaxHeight);
            w1.WriteLine("TallRoomMinHeight =" + v2TallRoomMinHeight);
            w1.WriteLine("LockedDoors =" + lockedDoors.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("LargeCorridors =" + v2LargeCorridors.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("GrowFromRooms =" + v2SpawnCorridorsFromRooms.ToString(System.Globalization.CultureInfo.InvariantCulture));

            //Parameter Scales
            w1.WriteLine("- Parameter Scales -");
            // A null scaling object is replaced by the defaults, which are then saved.
            if (v2ParameterScaling == null) {
                v2ParameterScaling = PScale.NoScalingDefault();
            }
            w1.WriteLine("PScaleMode =" + v2ParameterScaling.mode.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("BranchValue =" + v2ParameterScaling.bval.ToString(System.Globalization.CultureInfo.InvariantCulture));
            w1.WriteLine("TurnValue =" + v2ParameterScaling.tval.ToString(System.Globalization.CultureInfo.InvariantCulture)); ;
            w1.WriteLine("EndValue =" + v2ParameterScaling.eval.ToString(System.Globalization.CultureInfo.InvariantCulture)); ;
            w1.WriteLine("RoomValue =" + v2ParameterScaling.rval.ToString(System.Globalization.CultureInfo.InvariantCulture)); ;
            w1.WriteLine("StairsValue =" + v2ParameterScaling.sval.ToString(System.Globalization.CultureInfo.InvariantCulture)); ;
            w1.WriteLine("ModelValue =" + v2ParameterScaling.mval.ToString(System.Globalization.CultureInfo.InvariantCulture)); ;
            w1.WriteLine("CSAvoidValue =" + v2ParameterScaling.cval.ToString(System.Globalization.CultureInfo.InvariantCulture)); ;
            w1.WriteLine("MaxLengthValue =" + v2ParameterScaling.mlval.ToString(System.Globalization.CultureInfo.InvariantCulture)); ;
            int maxCount;
            int minCount;
            //Generation Requirements
            if (v2GenerationRequirements == null)
                v2GenerationRequirements = new GenerationRequirements(GetCompiledModels(modelLibrary));
            // The requirements header is followed by tile counts, end distances and one block per
            // model type.
            w1.WriteLine("- Generation Requirements -");
            w1.WriteLine("MaxTileCount =" + v2GenerationRequirements.maximumTileCount);
            w1.WriteLine("MinTileCount =" + v2GenerationRequirements.minimumTileCount);
            w1.WriteLine("MaxEndDist =" + v2GenerationRequirements.maxEndDistance);
            w1.WriteLine("MinEndDist =" + v2GenerationRequirements.minEndDistance);
            // The count and the blocks follow maximumModelRequirements; a type absent from the
            // minimum map is written with MinCount 0, the TryGetValue default.
            w1.WriteLine("ModelRequirementsCount =" + v2GenerationRequirements.maximumModelRequirements.Keys.Count);
            foreach (string t in v2GenerationRequirements.maximumModelRequirements.Keys) {
                v2GenerationRequirements.maximumModelRequirements.TryGetValue(t, out maxCount);
                v2GenerationRequirements.minimumModelRequirements.TryGetValue(t, out minCount);
                w1.WriteLine("- Model Reqs Start -");
                w1.WriteLine("ModelType =" + t);
                w1.WriteLine("MaxCount =" + maxCount);
                w1.WriteLine("MinCount =" + minCount);
            }
            w1.Close();
        }

        /// <summary>
        /// Saves to the default path, which is the file read through Resources in builds.
        /// </summary>
        public void ArchiveSettingsForBuild() {
            saveSettings(DEFAULT_SETTINGS_PATH);
        }
        #endregion
    }
}
