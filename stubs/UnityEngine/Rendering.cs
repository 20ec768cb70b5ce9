// Stands in for the Unity engine (UnityEngine.dll): rendering, audio, animation, particles, lights and terrain. A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---------------- rendering / audio / animation / particles / lights ----------------
    public class Renderer : Component
    {
        public bool enabled
        {
            get => false;
            set
            {
            }
        }

        public Material material
        {
            get => null;
            set
            {
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public void SetPositions(Vector3[] positions)
        {
        }

        public void SetPosition(int index, Vector3 position)
        {
        }

        public void SetWidth(float start, float end)
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh
        {
            get => null;
            set
            {
            }
        }
    }

    public sealed class Mesh : Object
    {
    }

    public sealed class TextMesh : Component
    {
        public string text
        {
            get => null;
            set
            {
            }
        }
    }

    public class Shader : Object
    {
        public static int PropertyToID(string name) => 0;
    }

    public class Material : Object
    {
        public Texture mainTexture
        {
            get => null;
            set
            {
            }
        }

        public void SetFloat(int nameID, float value)
        {
        }

        public void SetInt(string name, int value)
        {
        }

        public void SetTexture(string name, Texture value)
        {
        }

        public void SetVector(string name, Vector4 value)
        {
        }

        public void SetColorArray(string name, Color[] values)
        {
        }
    }

    public enum FilterMode
    {
        Point = 0
    }

    public class Texture : Object
    {
        public virtual int width
        {
            get => 0;
            set
            {
            }
        }

        public virtual int height
        {
            get => 0;
            set
            {
            }
        }

        public FilterMode filterMode
        {
            get => default;
            set
            {
            }
        }

        public int anisoLevel
        {
            get => 0;
            set
            {
            }
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }
    }

    public sealed class Texture2DArray : Texture
    {
        public Texture2DArray(int width, int height, int depth, UnityEngine.Experimental.Rendering.GraphicsFormat format, UnityEngine.Experimental.Rendering.TextureCreationFlags flags)
        {
        }

        public void SetPixels(Color[] colors, int arrayElement)
        {
        }

        public void Apply()
        {
        }
    }

    public class TextAsset : Object
    {
        public string text => null;
    }

    public sealed class Light : Behaviour
    {
        public float intensity
        {
            get => 0;
            set
            {
            }
        }

        public float range
        {
            get => 0;
            set
            {
            }
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioSource : AudioBehaviour
    {
        public AudioClip clip
        {
            get => null;
            set
            {
            }
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    public sealed class Animation : Behaviour
    {
        public bool isPlaying => false;

        public bool Play(string animation) => false;
        public bool IsPlaying(string name) => false;
    }

    public sealed class ParticleSystem : Component
    {
        public EmissionModule emission => default;

        public struct EmissionModule
        {
            public bool enabled
            {
                get => false;
                set
                {
                }
            }
        }
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData
        {
            get => null;
            set
            {
            }
        }
    }

    public sealed class TerrainData : Object
    {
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
