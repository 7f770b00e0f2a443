// Stand-in for Unity's engine: textures, materials, meshes, lights, cameras and sound, without a renderer or a sound card.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32, RGBA32 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    // (0,0) is the bottom-left pixel.
    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here; Unity clamps or repeats
        /// according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height) pixels[y * width + x] = color;
        }

        /// <summary>
        /// Does nothing here; in Unity, Apply uploads changed pixels to the graphics card, while
        /// this stub's GetPixel reads the array directly.
        /// </summary>
        public void Apply() { }
    }

    public class Material : Object
    {
        Dictionary<string, Vector2> offsets = new();
        Dictionary<string, Texture> textures = new();

        internal Material() { }

        internal Material Copy() => new Material { offsets = new(offsets), textures = new(textures) };
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out Vector2 value) ? value : Vector2.zero;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture value) ? value : null;
    }

    // As in Unity, a copy shares its prefab's material until `material` makes one of its own.
    public class Renderer : Component
    {
        Material shared;
        internal Material own;

        public bool enabled = true;
        public Material sharedMaterial => shared ??= new Material();
        public Material material => own ??= shared = sharedMaterial.Copy();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Mesh : Object
    {
        internal int version;
        Vector3[] meshVertices = new Vector3[0];
        int[] meshTriangles = new int[0];

        public Vector3[] vertices { get => meshVertices; set { meshVertices = value; version++; } }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get => meshTriangles; set { meshTriangles = value; version++; } }

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            triangles = new int[0];
        }

        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        Mesh own;

        public Mesh mesh => own ??= new Mesh();
    }

    public enum LightShadows { None, Hard }

    public class Light : Behaviour
    {
        public LightShadows shadows;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first enabled camera here, ignoring tags; Unity's Camera.main is the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    // The speaker prints "♪ ClipName" when a clip starts.
    public class AudioSource : Behaviour
    {
        internal static TextWriter speaker = Console.Out;
        float playingUntil;

        public float volume = 1f;
        public bool isPlaying => Time.time < playingUntil;

        public void PlayOneShot(AudioClip clip)
        {
            speaker.WriteLine("♪ " + clip.name);
            playingUntil = Math.Max(playingUntil, Time.time + clip.length);
        }

        public void Stop() => playingUntil = 0f;
    }
}
