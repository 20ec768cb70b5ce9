/*
 * Feeds minimap data into the material of a UI Image: the tile type colors, the tile grid packed
 * into a Texture2DArray with one slice per floor, and the player's grid cell. Callers push the
 * colors and the map through the Send methods. Update only resends the position, throttled by a
 * frame counter, once the DungeonGenerator reports generated. The position math converts this
 * object's world position into cell indices using the generator's nodeSize, floorHeight and map
 * dimensions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Experimental.Rendering;

namespace ProceduralDungeonToolkit.Scripts
{
    public class ShaderMinimapManager : MonoBehaviour
    {
        public DungeonGenerator gen;
        public UnityEngine.UI.Image rend; //Renderer on which shaders are rendered

        public int positionUpdateDelay = 60;
        int positionUpdateCounter;

        public void Start()
        {

        }

        public void Update()
        {
            if (gen.generated)
            {
                // positionUpdateCounter counts 0 to 60 before it resets, so at the default the
                // position is sent once every 61 frames.
                if (positionUpdateCounter++ >= positionUpdateDelay)
                {
                    SendPlayerPositionToShader();
                    positionUpdateCounter = 0;
                }
            }
        }

        public void SendColorsToShader(Color[] colors)
        {
            rend.material.SetColorArray("_TypeColors", colors); //Sends colors from the dungoen generator, instead of doing that by hand
        }

        public void SendMapToShader(TileType[,,] data, int w, int h, int l)
        {
            // _MapSize gets the larger side, so a 40 by 25 map sends 40.
            rend.material.SetInt("_MapSize", (w > h ? w : h)); //Send map properties
            rend.material.SetTexture("_MapData", CreateTextureArray(data, w, h, l));
        }

        public void SendPlayerPositionToShader()
        {
            rend.material.SetVector("_DrawPos", GetPositionRelativeToMap());
        }

        public static Texture2DArray CreateTextureArray(TileType[,,] mapData, int mapWidth, int mapHeight, int mapFloors)
        {
            Texture2DArray t = new Texture2DArray(mapWidth, mapHeight, mapFloors, GraphicsFormat.R32G32B32A32_SFloat, TextureCreationFlags.None);
            t.anisoLevel = 0;
            t.filterMode = FilterMode.Point;

            for (int f = 0; f < mapFloors; f++)
            {
                Color[] data = new Color[mapWidth * mapHeight];

                for (int i = 0; i < mapWidth; i++)
                {
                    for (int j = 0; j < mapHeight; j++)
                    {
                        // mapData is indexed [floor, x, y]. Pixels are laid out with x as the
                        // column, at index i + j * mapWidth.
                        data[i + j * mapWidth] = UIntToColor32((uint)mapData[f,i,j]);
                    }
                }

                t.SetPixels(data, f);
            }

            t.Apply();
            return t;
        }

        public static Color32 UIntToColor32(uint val)
        {
            // Each byte of the value goes to one channel, low byte first. For example, 258 gives r
            // 2, g 1, b 0, a 0. Stored as Color, each channel becomes byte/255.
            return new Color32(
                (byte)(val << 24 >> 24),
                (byte)(val << 16 >> 24),
                (byte)(val << 8 >> 24),
                (byte)(val >> 24));
        }

        public uint ColorToUInt(Color32 val)
        {
            // Inverse of UIntToColor32: it packs r into the low byte and a into the high byte.
            return (uint)val.r + ((uint)val.g << 8) + ((uint)val.b << 16) + ((uint)val.a << 24);
        }

        public Vector4 GetPositionRelativeToMap()
        {
            // Example with nodeSize.x 4, position x 5 and width 20: floor((5 + 2) / 4) = 1, plus
            // 10 gives 11, and the returned x is 12 after the +1.
            int x = (int)Mathf.Floor((transform.position.x + gen.nodeSize.x / 2) / gen.nodeSize.x) + gen.m.width / 2;
            // A floor's vertical step is nodeSize.y plus twice floorHeight. The floor index goes
            // in the vector's third component.
            int y = (int)Mathf.Floor((transform.position.y + gen.nodeSize.y / 2) / (gen.nodeSize.y + gen.floorHeight* 2));
            int z = (int)Mathf.Floor((transform.position.z + gen.nodeSize.z / 2) / gen.nodeSize.z) + gen.m.height / 2;
            return new Vector4(x + 1, z + 1, y, 0);
        }
    }
}
