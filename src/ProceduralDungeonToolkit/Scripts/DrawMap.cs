/*
 * Draws a minimap of the generated dungeon into a square Texture2D shown by this object's UI
 * Image, redrawing from Update only when the player's grid cell changes or the generator raises
 * mapRedrawFlag. The first Update takes the size and tile data from the DungeonGenerator on
 * mapObject, finds the player and loads the tile colours. Each redraw converts the player's world
 * position to a cell, marks a square around it as explored, then colours every pixel from the tile
 * on the current floor, or on the floors just below and above in multiFloor mode. Tile colours
 * live in a static dictionary keyed by TileType, which ArchiveTypeColors writes to a text file and
 * LoadTypeColors reads back in the same line format.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Linq;

namespace ProceduralDungeonToolkit.Scripts{
//Draws a scrolling map depending on where the player is in the dungeon. 
//uses existing generated data for the dungeon to draw onto a 
//2d texture to display in a unity UI element.

    public class DrawMap : MonoBehaviour {

        /// <summary>
        /// Set to true by the first Update; while false, Update returns before drawing and the
        /// Image is never enabled.
        /// </summary>
        public bool drawmap;  

        /// <summary>
        /// Must carry a DungeonGenerator, which supplies the map size, tile data, cell size and
        /// mapRedrawFlag.
        /// </summary>
        public GameObject mapObject; 
        private DungeonGenerator gen; 
        /// <summary>
        /// If left unset, the first Update looks up an object named "Player"; if none exists, the
        /// map stays centred on a fixed cell.
        /// </summary>
        public GameObject playerObject; 
        private int width;
        private int height;
        private int levels;
        /// <summary>
        /// px and pz count cells from the dungeon centre, so the texture column is px + width/2 and
        /// the row is pz + height/2; py is a floor index.
        /// </summary>
        private int px;
        private int py;
        private int pz;
        private Vector3 player;
        /// <summary>
        /// Half-width of the square revealed around the player: 2 reveals a 5x5 block of cells.
        /// </summary>
        public int explorationRange;

        public Image image;
        private Texture2D texture;

        private TileType[,,] dungeon;
        

        /// <summary>
        /// Indexed [floor, x, z], the same order as the dungeon data, with two spare cells on each
        /// horizontal axis.
        /// </summary>
        private bool[,,] explorationmap;
        /// <summary>
        /// When false, the next updateExplorationMap call allocates a new, fully unexplored map.
        /// </summary>
        private bool expInit;
        public Color PlayerMarkerColor = Color.red;

        private TileType current;
        private TileType currentpy;
        public bool explorable = true; 
        public bool compassMode = true; // should the compass scroll, or be fixed?
        
        private Quaternion startRotation; 
        private bool playerFound;

        public bool multiFloor; //should the map draw the floors above and below the current level
        /// <summary>
        /// This flag and colorset are per-pixel scratch state for the multiFloor pass and are reset
        /// for every pixel.
        /// </summary>
        public bool tileFound;//indicates an occupied tile on the map has been found
        public bool colorset; //indicates a tile has been found, and the tile color has been set. 

        /// <summary>
        /// Colour of the pixel being built; each branch of the drawing loop overwrites it before
        /// SetPixel.
        /// </summary>
        Color c;
        public bool OverrideFloor;
        public int floorToShow;
        /// <summary>
        /// The larger of width and height; the texture is a square of tsize+2 pixels on each side.
        /// </summary>
        public int tsize;
        [HideInInspector]
        public static Color selectedTypeColor;
        [HideInInspector]
        public static TileType selectedTileType;

        /// <summary>
        /// Shared by every DrawMap instance; LoadTypeColors and LoadDefaultColors each replace the
        /// whole dictionary.
        /// </summary>
        public static Dictionary<TileType, Color> typeColors;
        public static Color cc;

        /// <summary>
        /// Cell (px, py, pz) of the last redraw, compared each frame to skip work while the player
        /// stays in one cell.
        /// </summary>
        private Vector3 lastDraw;
     
        void Start ()
        {
           
        }
         

         /// <summary>
         /// The array is sized width+2 by height+2 so that indices up to width and height, which
         /// updateExplorationMap accepts, stay in range.
         /// </summary>
         public void initExplorationMap(int width, int height, int levels){

            explorationmap = new bool[levels, width+2, height+2];

            for(int x = 0; x < width; x++){
                for(int z = 0; z < height; z++){
                    for(int y = 0; y < levels; y++){
                        explorationmap[y,x,z] = false;
                    }
                }
            }

            expInit = true;
        }

        
       /// <summary>
       /// x and y are texture coordinates (dungeon x and z), level is the floor index, and range is
       /// the reveal radius in cells.
       /// </summary>
       public void updateExplorationMap(int x,int y,int range, int level, int width, int height){
            if(!explorable){return;}
            // The first call allocates lazily. Update resets expInit during init and when the
            // generator raises mapRedrawFlag, so a new dungeon gets a fresh map.
            if(!expInit){initExplorationMap(width, height, levels);}

            // Range 0 marks only the given cell; any index error on the way is swallowed, so bad
            // input leaves the map unchanged.
            if(range == 0){
                if(level > levels || level < 0){return;}
                if(x < 0 ||  x > width || y < 0 || y > height){ return; }

                try{
                if(explorable && explorationmap[level, x,y] ){
                    return;
                }
            
                explorationmap[level,x,y] = true;
                } catch{
                }

                return;
            }

            // Marks a square of side 2*range+1: range 1 at (10,10) sets x 9..11 and z 9..11, nine
            // cells, skipping any that fall outside the bounds.
            for(int dx = -range; dx <= range; dx ++){
                for(int dy = -range; dy <= range; dy++){

                int temp_x = x + dx;
                int temp_z = y + dy;
                if(level < levels && level >= 0 && temp_x >= 0 && temp_x <= width && temp_z >= 0 && temp_z <= height){
                if(!explorable || explorationmap[level,temp_x,temp_z] == false){
                explorationmap[level,temp_x,temp_z] = true;
                }
                }

                }
            }

         }
      /// <summary>
      /// Public, so setting it to false from outside makes the next Update run the whole setup
      /// again.
      /// </summary>
      public bool init;
      void Update () {

           // One-time setup runs on the first frame.
           if(!init){
                drawmap = true;
                expInit = false;
                // Saved so compassMode can reset the map to this rotation on every drawn frame.
                startRotation = this.gameObject.transform.localRotation;
                gen = mapObject.GetComponent<DungeonGenerator>(); 
                if(playerObject == null ){
                    playerObject = GameObject.Find("Player");
                }
                if(playerObject != null){
                    playerFound = true;
                }
                width = gen.m.width;
                height = gen.m.height;
                levels = gen.m.levels;

                image = GetComponent<Image>();
                image.enabled = false;
     
                // Example: a 40x30 dungeon gives tsize 40 and a 42x42 texture, so non-square maps
                // leave unused transparent space.
                tsize = width >= height ? width : height;
                texture = new Texture2D(tsize+2,tsize+2);
                LoadTypeColors();
                init = true;
                // Forces the first frame after setup to draw even though the player has not moved.
                gen.mapRedrawFlag = true;
           } 
       
            // The dimensions are retried from mapObject's generator until it reports a non-zero size,
            // and nothing is drawn until then.
            if(width == 0 || levels == 0 || height == 0)
            {
            width = gen.width;
            height = gen.height;
            levels = gen.m.levels;
            return; 
            }       
            if(drawmap){
                image.enabled = true;

                if(playerFound){
                player = playerObject.transform.position;
                }
                if(compassMode){
                this.gameObject.transform.rotation = startRotation;
                }
                if(playerFound){
                // World position to cell: cells are centred on multiples of nodeSize, so with
                // nodeSize.x 4 a player at x 5 gives floor((5+2)/4) = 1.
                px = (int)Mathf.Floor( (player.x + gen.nodeSize.x/2) /  (gen.nodeSize.x ));
                // Floors are nodeSize.y + 2*floorHeight apart: with nodeSize.y 4 and floorHeight 1
                // the spacing is 6, so y 8 gives floor((8+2)/6) = 1.
                py = (int)Mathf.Floor( (player.y + gen.nodeSize.y/2)/(gen.nodeSize.y + gen.floorHeight*2 ) );
                pz = (int)Mathf.Floor( (player.z + gen.nodeSize.z/2) /  (gen.nodeSize.z));

                // A redraw happens only when the player's cell changes or the generator raises
                // mapRedrawFlag. The flag is cleared here, before any drawing, so each raise
                // triggers exactly one redraw; a raise means a new dungeon, so exploration starts
                // afresh.
                if(lastDraw == new Vector3(px,py,pz) && !gen.mapRedrawFlag){return;}else{if(gen.mapRedrawFlag){expInit = false;} gen.mapRedrawFlag = false;}
                
                // Clamps the floor to 0..levels-1 so a player above or below the dungeon still
                // sees the nearest floor.
                if(py < 0){ py = 0;  }
                if(py >= gen.m.levels){ py = (gen.m.levels -1); }
                 
                }else{
                // Without a player there is nothing to follow, so the view uses fixed centre cells
                // instead: the cell at the generator's origin on the middle floor.
                px = 0;
                py = levels/2;
                pz = 0;
                }

                //mark the area around the player as explored.
                if(explorable){
                // Exploration is marked on the player's own floor, before OverrideFloor swaps in a
                // different floor for drawing.
                updateExplorationMap(px+ width/2, pz+height/2, explorationRange, py, width, height);
                }
                // lastDraw records this overridden floor, so while floorToShow differs from the
                // player's floor the cell comparison above fails and the map redraws every frame.
                if(OverrideFloor){
                    py = floorToShow;
                }

                try{
                dungeon = gen.m.data;
                } catch{ ;}

                //Iterate over each tile in the array, and color accordingly.
                for(int x = 0; x < texture.width; x ++){
                    for(int z = 0; z < texture.height; z ++){

                        if(!multiFloor){    //non multifloor for overview or paper styled maps. 
                           try{ 
                            // Single-floor mode: empty tiles are transparent, others take their
                            // type colour.
                            if(dungeon[py,x,z] == TileType.Empty ){c = new Color(0,0,0,0); 
                            }else{
                               
                            c = getTypeColor(dungeon[py,x,z]);
                            }

                            // The player marker is applied before the exploration check, so it is
                            // hidden if its cell is unexplored.
                            if(px + width/2 == x && pz + height/2 == z){
                                c = PlayerMarkerColor; //color at player position
                            }
                            if(drawmap){
                                         if(explorable){
                                            if(explorationmap[py,x,z] == false){
                                               c = new Color(0,0,0, 0);// default transparent black
                                           }
                                            }    
                                        }else{
                                          c = new Color(0,0,0, 0);// default transparent black
                                    }

                            }catch{               
                            c = new Color(0,0,0, 0);// default transparent black
                            }

                        }else{
                        if(py >= 0 && py <levels){             
                            //Multilevel map around current position.
                            tileFound = false;
                            colorset = false;
                            // Visits the floor below, the current floor and the floor above in
                            // that order, stopping at the first iteration that sets colorset.
                            for(int i = py -1 ; i < py+2; i ++){

                                if(i >= 0 && i < levels && colorset == false){
                                    try{
                                        // Each array read is guarded separately, so an
                                        // out-of-range index counts as an empty tile instead of
                                        // aborting the pixel.
                                        current = dungeon[i,x,z];   //represents the floor above/below   
                                    }catch{
                                        current = TileType.Empty;
                                    }
                                    try{
                                        currentpy = dungeon[py,x,z]; //represents the current floor
                                    } catch{
                                        currentpy = TileType.Empty;
                                    }
                                    // Once any non-empty tile has been seen for this pixel, a
                                    // later empty floor no longer clears the colour.
                                    if(current != TileType.Empty ||  currentpy != TileType.Empty ){tileFound = true;}

                                    if(current == TileType.Empty ){
                                        if(tileFound == false){
                                            c = new Color(0,0,0, 0);// default transparent black
                                        }
                                    }else{
                                        // A non-empty neighbouring floor overwrites the colour
                                        // even when the current floor has a tile, so the floor
                                        // above can win.
                                        c = getTypeColor(current);
                                    }
                                
                                    if(px + width/2 == x && pz + height/2 == z){
                                        c = PlayerMarkerColor; //color at player position
                                        colorset = true; 
                                    }

                                    // Unexplored cells on the current floor are transparent
                                    // whatever the neighbouring floors hold.
                                    if(!drawmap || (explorable && explorationmap[py,x,z] == false)){
                                        c = new Color(0,0,0, 0);// default transparent black
                                        colorset = true;    
                                    }else if(i != py && currentpy == TileType.Empty && current != TileType.Empty){
                                        c = new Color(c.r*.2f,c.g*.2f,c.b*.2f);
                                        colorset = true;  
                                    }
                                }//end of valid input loop
                              }//end of for loop
                              }
                                } //end of non-multifloor.
                            // Written as column x, row z.
                            texture.SetPixel(x,z,c);

                    }
                 }
                // Point filtering keeps each cell a sharp square when the small texture is scaled
                // up.
                texture.filterMode = FilterMode.Point;
                // Apply uploads the SetPixel changes; without it the Image would show stale
                // pixels.
                texture.Apply();
                image.material.mainTexture = texture;
                // A white tint shows the texture's colours unchanged.
                image.color = new Color(1,1,1,1);

                lastDraw = new Vector3(px,py,pz);
            }
    
        }


        
        /// <summary>
        /// Builds a lookup indexed by each TileType's integer value; types with no entry stay at
        /// the default (0,0,0,0) and every value must be below 1023.
        /// </summary>
        public static Color[] getTypeColorArray(){
            
            if(typeColors == null){
                LoadTypeColors();
            }

            Color[] c = new Color[1023];


            foreach(TileType t in typeColors.Keys){
                c[(int)t] = typeColors[t];
            }
            return c;

        }

        /// <summary>
        /// Loads the built-in defaults only when no colours are loaded at all; a type missing from
        /// a loaded dictionary is drawn white.
        /// </summary>
        public static Color getTypeColor(TileType t){

            if(typeColors == null){
                LoadDefaultColors();
            }
            cc = Color.white; //default
            if(typeColors.ContainsKey(t)){
                //select Color
                typeColors.TryGetValue(t,out cc);          
            }
 
            return cc;
        }

        /// <summary>
        /// Gives every TileType value an entry, so getTypeColor never needs its white fallback
        /// after this runs.
        /// </summary>
        public static void LoadDefaultColors(){

            typeColors = new Dictionary<TileType, Color>();
            Color newC;
                //run through (int) values of each tiletype in enum, populate with default colors
            foreach(TileType t in Enum.GetValues(typeof(TileType))){
                switch(t){
                
                   case TileType.Empty:
                   newC = new Color(0,0,0, 0);// default transparent black
                   break;

                   case TileType.Stairs:
                   newC = Color.blue;
                   break;
                   
                   case TileType.Staircase:
                   newC = Color.blue;
                   break;
                   
                   case TileType.Room:
                   newC = Color.gray;
                   break;

                   case TileType.Room2:
                   newC = Color.gray;
                   break;

                   case TileType.BossRoom:
                   newC = Color.yellow;
                   break;

                   case TileType.Corridor:
                   newC = Color.white;
                   break;

                   case TileType.Entrance:
                   newC =  Color.white;
                   break;

                   case TileType.Entrance2:
                   newC = Color.white;
                   break;

                   case TileType.Spawn:
                   newC = Color.green;
                   break;

                   case TileType.SecretCorridor:
                   newC = new Color(.3f,.3f,.3f);
                   break;

                   case TileType.SecretEntrance:
                   newC = new Color(.4f,.4f,.4f);
                   break;

                    case TileType.Ending:
                   newC = new Color (1,0,0);
                   break;

                   default:
                   newC = Color.white;
                   break;

                }

                typeColors.Add(t,newC);

            }

        }

        /// <summary>
        /// Overwrites MapColors.txt under the project's data folder with the current dictionary,
        /// which must already be loaded.
        /// </summary>
        public static void ArchiveTypeColors(){

            if(File.Exists( Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/MapColors.txt")){
            File.Delete(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/MapColors.txt");
            }

            Color c;
            StreamWriter writer = new StreamWriter(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/MapColors.txt");

            writer.WriteLine("- Map HUD Color Data Archive -");

            // The count tells LoadTypeColors how many seven-line element blocks follow.
            writer.WriteLine("Count :" + typeColors.Keys.Count);

            foreach(TileType t in typeColors.Keys){
            typeColors.TryGetValue(t,out c);
            writer.WriteLine("- Element Start -");
            writer.WriteLine("TypeValue :" + (short)t);
            // The name is for readers only; LoadTypeColors skips this line and relies on
            // TypeValue.
            writer.WriteLine("TypeName :" + Enum.GetName(typeof(TileType),t));
            // Components are written and parsed with the invariant culture, so the file reads back
            // on any locale.
            writer.WriteLine("R :" + c.r.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteLine("G :" + c.g.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteLine("B :" + c.b.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteLine("A :" + c.a.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            writer.Close();
        }
      
         /// <summary>
         /// In the editor the text file is read straight from disk so archived changes show at
         /// once; otherwise the same file is loaded as a TextAsset from Resources.
         /// </summary>
         public static void LoadTypeColors(){ //imports color data from Resources/PDTFiles/Saved Data/MapColors.txt

            string l = "";
            // These values carry over between elements, so a block whose label is missing reuses
            // the previous element's value.
            short currentShort = -1; //short representation of each TileType
            TileType currentTileType = TileType.ERROR;
            float R = 0; 
            float G = 0;
            float B = 0; 
            float A = 0; 
            int count = 0;
         
            typeColors = new Dictionary<TileType, Color>();
            if(Application.isEditor){  

            StreamReader r = new StreamReader(Application.dataPath + "/Procedural Dungeon Toolkit/Resources/PDTFiles/Saved Data/MapColors.txt");
            
            r.ReadLine(); //skip header
            // If the count line is absent, count stays 0 and the dictionary stays empty, so every
            // type is drawn white.
            if((l = r.ReadLine()).Contains("Count :")){
                count = int.Parse(l.Replace("Count :",""));
            }
            for(int i = 0; i < count; i ++){
            
            // Skips the "- Element Start -" marker.
            r.ReadLine();

            if((l = r.ReadLine()).Contains("TypeValue :")){
                currentShort = short.Parse(l.Replace("TypeValue :",""));
            }
            currentTileType = (TileType)currentShort;

            
            // Skips the TypeName line.
            r.ReadLine(); 
            if((l = r.ReadLine()).Contains("R :")){
                R = float.Parse(l.Replace("R :",""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if((l = r.ReadLine()).Contains("G :")){
                G = float.Parse(l.Replace("G :",""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if((l = r.ReadLine()).Contains("B :")){
                B = float.Parse(l.Replace("B :",""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if((l = r.ReadLine()).Contains("A :")){
                A = float.Parse(l.Replace("A :",""), System.Globalization.CultureInfo.InvariantCulture);
            }

            // Add throws if the file lists the same type value twice.
            typeColors.Add(currentTileType,new Color(R, G, B, A));
            }

            r.Close();
            return;

            }
            // Same parsing as the editor branch, reading the text of the Resources asset instead
            // of the file.
            StringReader resourceReader = new StringReader(((TextAsset)Resources.Load("PDTFiles/Saved Data/MapColors", typeof(TextAsset))).text);

            resourceReader.ReadLine(); //skip header
            if((l = resourceReader.ReadLine()).Contains("Count :")){
                count = int.Parse(l.Replace("Count :",""));
            }

            for(int i = 0; i < count; i ++){
            
            resourceReader.ReadLine();

            if((l = resourceReader.ReadLine()).Contains("TypeValue :")){
                currentShort = short.Parse(l.Replace("TypeValue :",""));
            }
            currentTileType = (TileType)currentShort;

            
            resourceReader.ReadLine(); 
            if((l = resourceReader.ReadLine()).Contains("R :")){
                R = float.Parse(l.Replace("R :",""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if((l = resourceReader.ReadLine()).Contains("G :")){
                G = float.Parse(l.Replace("G :",""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if((l = resourceReader.ReadLine()).Contains("B :")){
                B = float.Parse(l.Replace("B :",""), System.Globalization.CultureInfo.InvariantCulture);
            }
            if((l = resourceReader.ReadLine()).Contains("A :")){
                A = float.Parse(l.Replace("A :",""), System.Globalization.CultureInfo.InvariantCulture);
            }

            // As in the editor branch, a duplicate type value makes Add throw.
            typeColors.Add(currentTileType,new Color(R, G, B, A));
            }

            resourceReader.Close();
            
         }

    }

}
