/*
 * Stand-in only: the world the host keeps. One local host that is server and authority, ticked by
 * a fixed step: Start, FixedUpdate, physics, Update and LateUpdate of live behaviours, then the
 * destroys that fell due. Physics moves rigidbodies by their velocity under gravity and reports a
 * projectile's new contacts with the ground or another team's hurtboxes to its
 * IProjectileImpactBehaviors. The log records what the host saw, each entry with the world time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Host
    {
        public const float Step = 0.02f;

        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        private static readonly List<Event> events = new List<Event>();
        private static readonly List<string> errors = new List<string>();
        private static readonly Stack<bool> assetScopes = new Stack<bool>();

        public static IReadOnlyList<Event> Events => events;
        /// <summary>Exceptions thrown by the mod's messages and the errors it logged.</summary>
        public static IReadOnlyList<string> Errors => errors;
        public static GameObject Ground { get; private set; }

        internal static bool BuildingAssets => assetScopes.Count > 0 && assetScopes.Peek();
        /// <summary>Set while the host spawns what it logs in its own words (projectiles, bodies).</summary>
        internal static bool Quiet;

        internal static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            Quiet = true;
            try { return Object.Instantiate(prefab, position, rotation); }
            finally { Quiet = false; }
        }

        internal static IDisposable AssetScope(bool building)
        {
            assetScopes.Push(building);
            return new Scope(() => assetScopes.Pop());
        }

        /// <summary>Empties the world and every host catalog, seeds Random, and lays the ground.</summary>
        public static void Reset(int seed = 1)
        {
            foreach (var mb in behaviours.ToArray()) if (mb) Object.DestroyImmediate(mb.gameObject);
            Colliders.Clear(); Bodies.Clear(); behaviours.Clear(); pendingStart.Clear(); doomed.Clear();
            events.Clear(); errors.Clear(); assetScopes.Clear();
            Time.time = 0f;
            Quiet = false;
            UnityEngine.Random.InitState(seed);
            Game.Reset();
            Ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            Ground.AddComponent<GroundCollider>();
            new GameObject("ProjectileManager").AddComponent<ProjectileManager>();
        }

        /// <summary>The host has finished loading: the catalogs are built and RoR2Application.onLoad fires.</summary>
        public static void FinishLoading() => Game.FinishLoading();

        /// <summary>
        /// Each tick is one frame with exactly one FixedUpdate, and deltaTime is fixed at the 0.02
        /// s step. In Unity, deltaTime is the measured frame time, and a frame may run zero or
        /// several FixedUpdates.
        /// </summary>
        public static void Tick()
        {
            Time.deltaTime = Time.fixedDeltaTime = Step;
            Time.time += Step;
            StartPending();
            Each(m => m.FixedUpdate);
            StartPending();
            StepPhysics();
            StartPending();
            Each(m => m.Update);
            Each(m => m.LateUpdate);
            var due = doomed.Where(d => d.at <= Time.time + 1e-4f).ToList();
            doomed.RemoveAll(d => d.at <= Time.time + 1e-4f);
            foreach (var (obj, _) in due) Object.DestroyImmediate(obj);
            behaviours.RemoveAll(b => !b);
        }

        /// <summary>Ticks until the world time reaches the given second, calling beforeTick ahead of each tick.</summary>
        public static void RunUntil(float seconds, Action beforeTick = null)
        {
            while (Time.time < seconds - Step * 0.5f)
            {
                beforeTick?.Invoke();
                Tick();
            }
        }

        public static void Record(string kind, string name, params (string key, object value)[] fields)
            => events.Add(new Event(Time.time, kind, name, fields));

        internal static void Fail(Object source, string what, Exception e)
        {
            var text = $"{Clean(source ? source.name : "?")} {what}: {e.GetType().Name}: {e.Message}";
            errors.Add(text);
            Record("error", text);
            Console.Error.WriteLine("[Error  :Host] " + text + Environment.NewLine + e.StackTrace);
        }

        internal static void LogError(string text) => errors.Add(text);

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            pendingStart.Add(mb);
        }

        internal static void ScheduleDestroy(Object obj, float delay) => doomed.Add((obj, Time.time + delay));

        /// <summary>A name as the log shows it: without Unity's "(Clone)".</summary>
        public static string Clean(string name) => name?.Replace("(Clone)", "");

        private static void StartPending()
        {
            foreach (var mb in pendingStart.ToArray())
            {
                if (!mb) { pendingStart.Remove(mb); continue; }
                if (!mb.isActiveAndEnabled) continue;
                pendingStart.Remove(mb);
                mb.started = true;
                mb.Send(mb.Messages.Start);
            }
        }

        private static void Each(Func<Messages, System.Reflection.MethodInfo> pick)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb && mb.started && mb.isActiveAndEnabled) mb.Send(pick(mb.Messages));
        }

        /// <summary>A collider that can be hit: live, enabled, and not a hurtbox whose body is hidden or dead.</summary>
        internal static bool Solid(Collider c)
        {
            if (!c || !c.enabled || !c.gameObject.activeInHierarchy || c.gameObject.IsPrefab) return false;
            var box = c.GetComponent<HurtBox>();
            return !box || box.Active;
        }

        /// <summary>
        /// Only projectiles with an enabled SphereCollider test for contact, and only against
        /// sphere colliders and a flat ground at y = 0. Every other rigidbody passes through
        /// everything, unlike Unity's physics, which collides all colliders.
        /// </summary>
        private static void StepPhysics()
        {
            float dt = Step;
            foreach (var rb in Bodies.ToArray())
            {
                if (!rb || rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
                if (rb.useGravity) rb.velocity += Physics.gravity * dt;
                Vector3 from = rb.transform.position, to = from + rb.velocity * dt;
                var projectile = rb.GetComponent<ProjectileController>();
                var shape = rb.GetComponent<SphereCollider>();
                if (!projectile || !shape || !shape.enabled)
                {
                    rb.transform.position = to;
                    continue;
                }
                float radius = shape.WorldRadius;
                var team = projectile.teamFilter ? projectile.teamFilter.teamIndex : TeamIndex.None;
                Collider hit = null;
                float best = float.MaxValue;
                foreach (var c in Colliders.ToArray())
                {
                    if (rb.touching.Contains(c) || !Hittable(c, projectile, team)) continue;
                    float t = Sweep(from, to, radius, c);
                    if (t >= 0f && t < best) { best = t; hit = c; }
                }
                if (hit != null)
                {
                    var at = from + (to - from) * best;
                    rb.transform.position = at;
                    // A projectile stops dead at its first contact. Unity's physics instead
                    // resolves a contact by the colliders and their materials.
                    rb.velocity = Vector3.zero;
                    rb.touching.Add(hit);
                    Impact(projectile, hit, at, radius);
                }
                else rb.transform.position = to;
                rb.touching.RemoveAll(c => !c || Sweep(rb.transform.position, rb.transform.position, radius + 0.05f, c) < 0f);
            }
        }

        private static bool Hittable(Collider c, ProjectileController projectile, TeamIndex team)
        {
            if (!Solid(c)) return false;
            if (c is GroundCollider) return true;
            var box = c.GetComponent<HurtBox>();
            return box && box.healthComponent && box.teamIndex != team && box.healthComponent.gameObject != projectile.owner;
        }

        /// <summary>The fraction of the move from → to at which a sphere of this radius first touches c, or -1.</summary>
        private static float Sweep(Vector3 from, Vector3 to, float radius, Collider c)
        {
            if (c is GroundCollider)
            {
                if (from.y - radius <= 0f) return 0f;
                return to.y - radius <= 0f ? (from.y - radius) / (from.y - to.y) : -1f;
            }
            if (!(c is SphereCollider s)) return -1f;
            Vector3 m = from - s.transform.position, seg = to - from;
            float reach = radius + s.WorldRadius, cc = m.sqrMagnitude - reach * reach;
            if (cc <= 0f) return 0f;
            float a = seg.sqrMagnitude, b = Vector3.Dot(m, seg);
            if (a < 1e-12f || b * b - a * cc < 0f) return -1f;
            float t = (-b - Mathf.Sqrt(b * b - a * cc)) / a;
            return t >= 0f && t <= 1f ? t : -1f;
        }

        private static void Impact(ProjectileController projectile, Collider c, Vector3 at, float radius)
        {
            Vector3 point, normal;
            if (c is GroundCollider) { point = new Vector3(at.x, 0f, at.z); normal = Vector3.up; }
            else
            {
                normal = (at - c.transform.position).normalized;
                point = c.transform.position + normal * ((SphereCollider)c).WorldRadius;
            }
            var box = c.GetComponent<HurtBox>();
            Record("impact", Clean(projectile.name), ("on", box ? Clean(box.healthComponent.name) : "ground"), ("at", point));
            var info = new ProjectileImpactInfo { collider = c, estimatedPointOfImpact = point, estimatedImpactNormal = normal };
            foreach (var behaviour in projectile.GetComponents<IProjectileImpactBehavior>())
            {
                if (behaviour is Behaviour b && !b.enabled) continue;
                try { behaviour.OnProjectileImpact(info); }
                catch (Exception e) { Fail(projectile, behaviour.GetType().Name + ".OnProjectileImpact", e); }
            }
        }

        private sealed class Scope : IDisposable
        {
            private readonly Action onDispose;
            public Scope(Action onDispose) { this.onDispose = onDispose; }
            public void Dispose() => onDispose();
        }
    }

    /// <summary>One thing the host saw: its time, kind (fire, impact, blast, damage, death, effect, sound,
    /// summon, buff, teleport, recharge...), the name it concerns, and its values.</summary>
    public sealed class Event
    {
        public Event(float time, string kind, string name, (string key, object value)[] fields)
        {
            Time = time; Kind = kind; Name = name;
            foreach (var (key, value) in fields) Fields[key] = value;
        }

        public float Time { get; }
        public string Kind { get; }
        public string Name { get; }
        public Dictionary<string, object> Fields { get; } = new Dictionary<string, object>();

        public float Number(string key) => Convert.ToSingle(Fields[key], CultureInfo.InvariantCulture);
        public string Text(string key) => Fields.TryGetValue(key, out var v) ? Format(v) : null;

        public override string ToString()
            => $"{Time,7:0.00}  {Kind,-9} {Name}" + string.Concat(Fields.Select(f => $"  {f.Key}={Format(f.Value)}"));

        private static string Format(object value) => value switch
        {
            float f => f.ToString("0.##", CultureInfo.InvariantCulture),
            double d => d.ToString("0.##", CultureInfo.InvariantCulture),
            Vector3 v => string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#}, {2:0.#})", v.x, v.y, v.z),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };
    }
}
