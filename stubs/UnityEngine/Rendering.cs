// Stand-in for Unity's rendering, audio and animation components: plain state holders (nothing is drawn or played); Animator reports its last triggered state.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, float> props = new Dictionary<string, float>();
        public Color color = Color.white;
        public Texture mainTexture;
        public int renderQueue = 2000;
        public Material() { }
        public Material(Material source) { color = source.color; mainTexture = source.mainTexture; renderQueue = source.renderQueue; props = new Dictionary<string, float>(source.props); objName = source.objName; }
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetInt(string n, int v) => props[n] = v;
        public void EnableKeyword(string k) => props["kw:" + k] = 1;
        public void DisableKeyword(string k) => props.Remove("kw:" + k);
    }
    public class Font : Object { public Material material = new Material(); }
    public class Texture : Object { }
    public class Sprite : Object { }
    public class Mesh : Object { public Vector3[] vertices = new Vector3[0]; }
    public sealed class MeshFilter : Component
    {
        Mesh m; [System.NonSerialized] bool own;
        // Reading mesh gives this filter its own copy, as in Unity.
        public Mesh mesh { get { if (!own) { m = m == null ? new Mesh() : new Mesh { vertices = m.vertices }; own = true; } return m; } set { m = value; own = true; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material mat; [System.NonSerialized] bool own;
        // Reading material gives this renderer its own copy, as in Unity (clones start from the original's).
        public Material material { get { if (!own) { mat = mat == null ? new Material() : new Material(mat); own = true; } return mat; } set { mat = value; own = true; } }
    }
    public class MeshRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
    public sealed class TrailRenderer : Renderer { }
    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace = true;
        public int positionCount { get => points.Length; set => System.Array.Resize(ref points, value); }
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < points.Length; i++) points[i] = positions[i]; }
        public Vector3 GetPosition(int index) => points[index];
    }
    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public Font font = new Font();
    }
    public sealed class Terrain : Behaviour
    {
        public float heightmapPixelError = 5f, detailObjectDistance = 80f;
        public static Terrain activeTerrain => FindObjectOfType<Terrain>();
    }

    public class AudioClip : Object { public float length; public bool UnloadAudioData() => true; }
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, time;
        public bool mute;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }
    // Plays for its duration (seconds of game time) from its creation or Play.
    public sealed class ParticleSystem : Component
    {
        public float duration = 1f;
        [System.NonSerialized] float startedAt = Time.time;  // plays on creation
        public void Play() => startedAt = Time.time;
        public bool isPlaying => Time.time - startedAt < duration;
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state != null && state == name;
    }
    // Keeps its parameters; a trigger enters the state of the same name for stateLength seconds of game time, then the default state.
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public float stateLength = 1f;
        string state; float enteredAt;
        // Where a state's clip leaves the object's anchored position (the scene's animation data); reached when triggered.
        public readonly Dictionary<string, Vector2> clipEndPositions = new Dictionary<string, Vector2>();
        public void SetTrigger(string name)
        {
            state = name; enteredAt = Time.time;
            if (clipEndPositions.TryGetValue(name, out var end)) ((RectTransform)transform).anchoredPosition = end;
        }
        public void SetBool(string name, bool value) => bools[name] = value;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { state = Time.time - enteredAt < stateLength ? state : null };
    }
    public sealed class Animation : Behaviour { public string playing; public bool Play(string animation) { playing = animation; return true; } }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
}
