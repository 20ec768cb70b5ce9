using System;
using System.IO;
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// A premade block of tiles the V2 generator places whole: data is indexed [level, x, y] like
    /// MapHolder's, and the anchor is the model's tile that joins the corridor it is placed from.
    /// type names the model for the per-type counts of GenerationRequirements.
    /// </summary>
    public class Model
    {
        public string type;
        public TileType[,,] data;
        public int width;
        public int height;
        public int levels;
        public int anchorX;
        public int anchorY;
        public int anchorLevel;

        public static Model ImportFromFile(string path)
        {
            StreamReader reader = new StreamReader(path);
            Model model = Read(reader);
            reader.Close();
            return model;
        }

        /// <summary>
        /// With loadFromRes the model is read from the Resources text asset of the same file name
        /// under PDTFiles/Saved Data/Models, where ArchiveModelsForBuild puts it.
        /// </summary>
        public static Model ImportFromFile(string path, bool loadFromRes)
        {
            if (!loadFromRes)
            {
                return ImportFromFile(path);
            }
            TextAsset asset = (TextAsset)Resources.Load("PDTFiles/Saved Data/Models/" + Path.GetFileNameWithoutExtension(path), typeof(TextAsset));
            return Read(new StringReader(asset.text));
        }

        public static void ExportToFile(Model model, string path)
        {
            StreamWriter writer = new StreamWriter(path);
            writer.WriteLine("ModelType =" + model.type);
            writer.WriteLine("Width =" + model.width);
            writer.WriteLine("Height =" + model.height);
            writer.WriteLine("Levels =" + model.levels);
            writer.WriteLine("AnchorX =" + model.anchorX);
            writer.WriteLine("AnchorY =" + model.anchorY);
            writer.WriteLine("AnchorLevel =" + model.anchorLevel);
            writer.WriteLine("-");
            MapHolder.WriteTiles(writer, model.data, model.width, model.height, model.levels);
            writer.Close();
        }

        private static Model Read(TextReader reader)
        {
            Model model = new Model();
            model.type = reader.ReadLine().Replace("ModelType =", "");
            model.width = Int32.Parse(reader.ReadLine().Replace("Width =", ""));
            model.height = Int32.Parse(reader.ReadLine().Replace("Height =", ""));
            model.levels = Int32.Parse(reader.ReadLine().Replace("Levels =", ""));
            model.anchorX = Int32.Parse(reader.ReadLine().Replace("AnchorX =", ""));
            model.anchorY = Int32.Parse(reader.ReadLine().Replace("AnchorY =", ""));
            model.anchorLevel = Int32.Parse(reader.ReadLine().Replace("AnchorLevel =", ""));
            reader.ReadLine();
            model.data = MapHolder.ReadTiles(reader, model.width, model.height, model.levels);
            return model;
        }
    }
}
