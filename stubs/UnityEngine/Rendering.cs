// Stands in for the Unity engine (UnityEngine.dll): rendering, audio, animation, particles, lights and terrain. A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---------------- rendering ----------------
    public class Renderer : Component
    {
        private Material m_Material;

        public bool enabled { get; set; } = true;

        // Never null: a renderer with none assigned gets a material of its own on first read.
        public Material material
        {
            get => m_Material ?? (m_Material = new Material());
            set => m_Material = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public void SetPositions(Vector3[] positions)
        {
            m_Positions = (Vector3[])positions.Clone();
        }

        // An index outside the current positions is ignored, as the engine only reports it.
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Length)
                m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) => m_Positions[index];

        public void SetWidth(float start, float end)
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        // The same name always gives the same id, distinct from every other name's.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids.Add(name, id);
                }
                return id;
            }
        }
    }

    // Keeps every property it is given by its id (names go through Shader.PropertyToID); textures
    // and colour arrays read back, and one never set reads as null.
    public class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        private T Get<T>(int nameID) => properties.TryGetValue(nameID, out object v) && v is T t ? t : default;

        public void SetFloat(int nameID, float value) => properties[nameID] = value;

        public void SetInt(string name, int value) => properties[Shader.PropertyToID(name)] = (float)value;

        public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));

        public void SetVector(string name, Vector4 value) => properties[Shader.PropertyToID(name)] = value;

        public void SetColorArray(string name, Color[] values) => properties[Shader.PropertyToID(name)] = (Color[])values.Clone();
        public Color[] GetColorArray(string name) => (Get<Color[]>(Shader.PropertyToID(name)))?.Clone() as Color[];
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    // A pixel buffer of width * height colours, row by row from the bottom (y = 0).
    public sealed class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y) => pixels[y * width + x];

        public void Apply()
        {
        }
    }

    // depth slices of width * height colours each.
    public sealed class Texture2DArray : Texture
    {
        private readonly Color[][] slices;

        public Texture2DArray(int width, int height, int depth, UnityEngine.Experimental.Rendering.GraphicsFormat format, UnityEngine.Experimental.Rendering.TextureCreationFlags flags)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            slices = new Color[depth][];
            for (int i = 0; i < depth; i++)
                slices[i] = new Color[width * height];
        }

        public int depth { get; }

        public void SetPixels(Color[] colors, int arrayElement)
        {
            Array.Copy(colors, slices[arrayElement], slices[arrayElement].Length);
        }

        public void Apply()
        {
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    // ---------------- lights / particles / terrain ----------------
    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public sealed class ParticleSystem : Component
    {
        private bool emissionEnabled = true;

        // Each read gives a new handle; writes through any copy of it reach this system.
        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            private readonly ParticleSystem owner;

            internal EmissionModule(ParticleSystem owner)
            {
                this.owner = owner;
            }

            public bool enabled
            {
                get => owner.emissionEnabled;
                set => owner.emissionEnabled = value;
            }
        }
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
    }

    public sealed class TerrainData : Object
    {
    }

    // ---------------- audio / animation ----------------
    // A played clip or animation lasts this many seconds of Time.time, then stops by itself.
    internal static class PlayTime
    {
        internal const float ClipSeconds = 1f;
    }

    public sealed class AudioClip : Object
    {
    }

    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioSource : AudioBehaviour
    {
        private bool playing;
        private float startTime;

        public AudioClip clip { get; set; }

        public bool isPlaying => playing && clip != null && Time.time < startTime + PlayTime.ClipSeconds;

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    // Any clip name plays; playing one stops the one before.
    public sealed class Animation : Behaviour
    {
        private string current;
        private float startTime;

        public bool isPlaying => current != null && Time.time < startTime + PlayTime.ClipSeconds;

        public bool Play(string animation)
        {
            current = animation;
            startTime = Time.time;
            return true;
        }

        public bool IsPlaying(string name) => isPlaying && current == name;
    }
}

namespace UnityEngine.Rendering
{
    internal enum RenderingPlaceholder
    {
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        R32G32B32A32_SFloat = 51
    }

    [Flags]
    public enum TextureCreationFlags
    {
        None = 0
    }
}

namespace UnityEngine.Events
{
    internal enum EventsPlaceholder
    {
    }
}

namespace UnityEngine.Audio
{
    internal enum AudioPlaceholder
    {
    }
}
