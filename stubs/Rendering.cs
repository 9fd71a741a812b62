// Stand-in for Unity: the camera's maths, and renderers, textures, particles, animation and audio as
// plain data holders (nothing is drawn or played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>The stand-in's fixed screen, in pixels.</summary>
        private const float ScreenWidth = 1920f, ScreenHeight = 1080f;

        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float aspect => ScreenWidth / ScreenHeight;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.Find<Camera>(false))
                    if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / ScreenWidth, position.y / ScreenHeight, position.z));

        /// <summary>
        /// Only an orthographic camera looking down the z axis is modelled: rotation and
        /// perspective are ignored and z is simply added to the camera's z, whereas Unity applies
        /// the camera's full transform and projection.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - 0.5f) * 2f * orthographicSize * aspect,
                c.y + (position.y - 0.5f) * 2f * orthographicSize, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) =>
            Vector3.Scale(WorldToViewportPoint(position), new Vector3(ScreenWidth, ScreenHeight, 1f));

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3((position.x - c.x) / (2f * orthographicSize * aspect) + 0.5f,
                (position.y - c.y) / (2f * orthographicSize) + 0.5f, position.z - c.z);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material material;
        public int sortingOrder;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] positions = { Vector3.zero, Vector3.forward };
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public Gradient colorGradient = new Gradient();

        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public sealed class Sprite : Object
    {
        private Texture2D texture;
        private Rect rect;
        private Vector2 pivot;
        private float pixelsPerUnit;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public sealed class Texture2D : Object
    {
        private readonly Color[] pixels;
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, pixels.Length);
        /// <summary>
        /// Apply does nothing here; in Unity it uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>
        /// Any name gives a new Shader in this stub, unlike Unity, which returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public sealed class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; }

        public Material(Shader shader) { this.shader = shader; }

        public Color color { get => colors.TryGetValue(ColorId, out Color c) ? c : Color.white; set => SetColor(ColorId, value); }
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public sealed class Gradient
    {
        private GradientColorKey[] colorKeys = new GradientColorKey[0];
        private GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public sealed class AnimationCurve
    {
        private readonly List<(float time, float value)> keys = new List<(float, float)>();

        /// <summary>
        /// A second key at a time that already has one is added here as well, whereas Unity adds
        /// nothing and returns -1.
        /// </summary>
        public int AddKey(float time, float value)
        {
            keys.Add((time, value));
            keys.Sort((a, b) => a.time.CompareTo(b.time));
            return keys.IndexOf((time, value));
        }
    }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere, Hemisphere, Cone, Box, Circle }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { this.constant = constant; curveMultiplier = 0f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constant = 0f; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time;
            public short minCount, maxCount;
            public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; }
        }

        public sealed class MainModule
        {
            public float duration = 5f;
            public bool loop = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
        }

        public sealed class EmissionModule
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f;
            private Burst[] bursts = new Burst[0];
            public void SetBursts(Burst[] bursts) => this.bursts = bursts;
        }

        public sealed class ShapeModule
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
        }

        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve radial;
        }

        public sealed class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        public sealed class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        [SerializeField] private bool playing;
        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();

        public bool isPlaying => playing;
        /// <summary>
        /// Play and Stop only set the flag that isPlaying reads: no particles are made, and Stop
        /// ignores withChildren and stopBehavior, which in Unity decide whether child systems stop
        /// and whether live particles are cleared.
        /// </summary>
        public void Play() => playing = true;
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => playing = false;
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
    }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name) hash = hash * 31 + c;
            return hash;
        }

        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(int id) => bools.TryGetValue(id, out bool value) && value;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        private float playingUntil = -1f;
        public float volume = 1f;

        /// <summary>No sound is made: the source only counts as playing for the clip's length.</summary>
        public bool isPlaying => Time.unscaledTime < playingUntil;
        public void PlayOneShot(AudioClip clip) => playingUntil = Math.Max(playingUntil, Time.unscaledTime + clip.length);
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Font : Object { }

    public static class Resources
    {
        /// <summary>
        /// Each call builds a new instance named after the path through the non-public
        /// parameterless constructor, where Unity hands back its existing built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            var resource = (T)Activator.CreateInstance(typeof(T), true);
            resource.name = path;
            return resource;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
