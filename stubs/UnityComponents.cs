/*
 * Stand-in for UnityEngine's physics, rendering, networking and addressable-asset types. Physics
 * is plain: the ground is the plane y = 0 on the world layer, every other collider is a sphere, and
 * rigidbodies are moved by StandIn.Host's tick. Rendering types only hold their settings, and the
 * networking types describe one local host that is server and authority.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal override void OnWake() => Host.Colliders.Add(this);
        internal override void DestroyNow()
        {
            Host.Colliders.Remove(this);
            base.DestroyNow();
        }
    }

    /// <summary>Every collider but the ground is a sphere around its transform.</summary>
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public float WorldRadius => radius * Mathf.Abs(transform.lossyScale.x);
    }

    /// <summary>The ground: the plane y = 0.</summary>
    public class GroundCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;

        /// <summary>The colliders this body touches now, so an impact is reported once per contact.</summary>
        internal readonly List<Collider> touching = new List<Collider>();

        internal override void OnWake() => Host.Bodies.Add(this);
        internal override void DestroyNow()
        {
            Host.Bodies.Remove(this);
            base.DestroyNow();
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The starting gravity is -30 on y, while Unity's default project gravity is -9.81.
        /// </summary>
        public static Vector3 gravity { get; set; } = new Vector3(0f, -30f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Cast(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits.OrderBy(h => h.distance).First() : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Cast(ray, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            Vector3 o = ray.origin, d = ray.direction;
            foreach (var c in Host.Colliders)
            {
                // A trigger is skipped only for Ignore, so UseGlobal acts as Collide, like Unity
                // with its default setting that queries hit triggers.
                if (!Host.Solid(c) || (layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && query == QueryTriggerInteraction.Ignore) continue;
                if (c is GroundCollider)
                {
                    if (d.y >= -1e-6f || o.y < 0f) continue;
                    float t = o.y / -d.y;
                    if (t <= maxDistance) hits.Add(new RaycastHit { point = new Vector3(o.x + d.x * t, 0f, o.z + d.z * t), normal = Vector3.up, distance = t, collider = c });
                }
                else if (c is SphereCollider s)
                {
                    Vector3 m = o - s.transform.position;
                    float r = s.WorldRadius, b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
                    // A ray starting inside a sphere or pointing away from it gives no hit, as in
                    // Unity.
                    if (cc <= 0f || b > 0f || b * b - cc < 0f) continue;
                    float t = -b - Mathf.Sqrt(b * b - cc);
                    if (t > maxDistance) continue;
                    Vector3 p = o + d * t;
                    hits.Add(new RaycastHit { point = p, normal = (p - s.transform.position).normalized, distance = t, collider = c });
                }
            }
            return hits;
        }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; }
        public float intensity { get; set; }
        public float range { get; set; }
        public LightShadows shadows { get; set; }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    public class Animator : Behaviour
    {
        public string[] layers = { "Base Layer" };
        public string[] parameterNames = new string[0];
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public AnimatorControllerParameter[] parameters => parameterNames.Select(n => new AnimatorControllerParameter { name = n }).ToArray();
        public int GetLayerIndex(string layerName) => Array.IndexOf(layers, layerName);
        /// <summary>
        /// Any name is stored, even one missing from parameterNames, unlike Unity, which ignores an
        /// unknown parameter and logs a warning.
        /// </summary>
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        /// <summary>The state each layer plays, by name.</summary>
        public readonly Dictionary<int, string> playing = new Dictionary<int, string>();
        /// <summary>
        /// normalizedTime is ignored here. The state is only recorded as playing on that layer, and
        /// nothing is animated.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => playing[layer] = stateName;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
    }

    public class ParticleSystemRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class LODGroup : Component { }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }

    public class ParticleSystem : Component
    {
        public bool loop, playOnAwake = true;
        public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        /// <summary>
        /// These defaults differ from a new Unity particle system, which loops and has the stop
        /// action None.
        /// </summary>
        public ParticleSystemStopAction stopAction = ParticleSystemStopAction.Destroy;

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
            public ParticleSystemStopAction stopAction { get => system.stopAction; set => system.stopAction = value; }
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
        }
    }

    /// <summary>Missing art: textures and sprites are blank.</summary>
    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// The rect and pivot are ignored here. The sprite only takes the texture's name.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
    }
}

namespace UnityEngine.Networking
{
    /// <summary>One local host: always the server.</summary>
    public class NetworkServer
    {
        /// <summary>
        /// Fixed at true here, unlike UNet, where it is true only while a server is running.
        /// </summary>
        public static bool active => true;
    }

    /// <summary>
    /// The written bytes are kept in the stream and never read back here.
    /// </summary>
    public class NetworkWriter
    {
        private readonly BinaryWriter writer = new BinaryWriter(new MemoryStream());
        public void Write(float value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);
        public void Write(Vector3 value) { writer.Write(value.x); writer.Write(value.y); writer.Write(value.z); }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;
        public NetworkReader(byte[] data) { reader = new BinaryReader(new MemoryStream(data)); }
        public float ReadSingle() => reader.ReadSingle();
        public bool ReadBoolean() => reader.ReadBoolean();
        public Vector3 ReadVector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>The host's asset for the key, built once (StandIn.HostAssets).</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
            => new AsyncOperationHandle<TObject>(HostAssets.Load<TObject>(key as string));
    }

    public struct AsyncOperationHandle<TObject>
    {
        private readonly TObject result;
        internal AsyncOperationHandle(TObject result) { this.result = result; }
        public TObject WaitForCompletion() => result;
    }

    public class AssetReferenceT<TObject>
    {
        public AssetReferenceT(string guid) { AssetGUID = guid; }
        public string AssetGUID { get; }
    }
}
