// Stands in for the Unity engine: cameras, renderers, particles, animators, audio, physics and art
// placeholders. Nothing is drawn, played or hit; each keeps the state it is given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object { }
    public class Texture2D : Object { }
    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class AnimationClip : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Vector2 mainTextureScale { get; set; } = new Vector2(1, 1);
        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        /// <summary>
        /// Both properties share one Material object here, while Unity's material getter makes and
        /// returns a per-renderer copy of the shared material on first use.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return material == null ? new Material[0] : new[] { material }; } set { material = value.FirstOrDefault(); } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, value); }
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider { }

    public static class Physics
    {
        /// <summary>
        /// This never hits anything and always returns a default hit, while Unity tests the ray
        /// against the scene's colliders.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = ~0)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }
        internal bool emissionEnabled = true;
        internal Color startColor = Color.white;
        internal List<Burst> bursts = new List<Burst>();

        public EmissionModule emission => new EmissionModule { system = this };
        public MainModule main => new MainModule { system = this };

        public void Play(bool withChildren = true) => ForAll(withChildren, p => p.isPlaying = true);

        public void Stop(bool withChildren = true) => ForAll(withChildren, p => { p.isPlaying = false; p.particleCount = 0; });

        /// <summary>
        /// Particles only accumulate here, with no lifetime or maximum, while Unity's particles
        /// expire and are capped by the system's max particles.
        /// </summary>
        public void Emit(int count) => particleCount += count;

        void ForAll(bool withChildren, Action<ParticleSystem> act)
        {
            foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                act(p);
            }
        }

        public struct Burst
        {
            public short maxCount;
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;

            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
            public Burst GetBurst(int index) => index < system.bursts.Count ? system.bursts[index] : default(Burst);
        }

        public struct MinMaxGradient
        {
            public Color color;

            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient { color = c };
        }

        public struct MainModule
        {
            internal ParticleSystem system;

            public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value.color; } }
        }
    }

    public class Animator : Behaviour
    {
        internal string state;

        public void Play(string stateName) => state = stateName;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Once set, isPlaying stays true until Play runs again without a clip, while Unity clears
        /// it when a non-looping clip finishes.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float aspect => (float)Screen.width / Screen.height;

        // The enabled camera tagged MainCamera.
        public static Camera main => GameObject.live.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        float Tan => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float w = Screen.width / 2f, h = Screen.height / 2f;
            return new Vector3(w + v.x / (v.z * Tan * aspect) * w, h + v.y / (v.z * Tan) * h, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float w = Screen.width / 2f, h = Screen.height / 2f;
            Vector3 v = new Vector3((s.x - w) / w * s.z * Tan * aspect, (s.y - h) / h * s.z * Tan, s.z);
            return transform.position + transform.rotation * v;
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            return new Ray(transform.position, ScreenToWorldPoint(new Vector3(s.x, s.y, 1)) - transform.position);
        }
    }
}
