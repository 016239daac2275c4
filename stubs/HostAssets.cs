/*
 * Stand-in only: the host's assets. Addressables.LoadAssetAsync(path) gets the asset for its path,
 * built once per path as an inert prefab with the components and named children the mod expects of
 * it: bodies with their health, team, skills, state machines and a model with a child locator;
 * masters with AI; projectiles with controller, damage, rigidbody, sphere collider, impact explosion
 * and ghost; effects; the void camp and its plants; skill defs with blank icons; textures. Missing
 * art is blank. The numbers are plain values for the stand-in, not the game's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using Paths = RoR2BepInExPack.GameAssetPathsBetter;

namespace StandIn
{
    public static class HostAssets
    {
        internal const string JailerMuzzleflash = "host/VoidJailerMuzzleflash", MegaBlasterMuzzleflash = "host/VoidSurvivorMegaBlasterMuzzleflash",
            BarnacleChargeVfx = "host/VoidBarnacleChargeVfx", BarnacleMuzzleflash = "host/VoidBarnacleMuzzleflash", PlainBody = "host/PlainEnemyBody";

        private static readonly Dictionary<string, object> cache = new Dictionary<string, object>();
        internal static readonly List<GameObject> Bodies = new List<GameObject>();

        public static T Load<T>(string key)
        {
            if (key == null) return default;
            if (!cache.TryGetValue(key, out var asset))
            {
                using (Host.AssetScope(true)) asset = Build(key);
                cache[key] = asset;
            }
            return asset is T t ? t : default;
        }

        internal static void Reset() { cache.Clear(); Bodies.Clear(); }

        /// <summary>A plain body of the given team, health and place, for the host to set against the survivor.</summary>
        public static CharacterBody SpawnPlainBody(string name, TeamIndex team, float health, Vector3 position)
        {
            var go = Host.Spawn(Load<GameObject>(PlainBody), position, Quaternion.LookRotation(new Vector3(-position.x, 0f, -position.z)));
            go.name = name;
            go.GetComponent<TeamComponent>().teamIndex = team;
            var body = go.GetComponent<CharacterBody>();
            body.baseMaxHealth = health;
            body.RecalculateStats();
            return body;
        }

        private static object Build(string key)
        {
            var name = Path.GetFileNameWithoutExtension(key);
            if (key.EndsWith(".png")) return new Texture2D(256, 256) { name = name };
            if (name == "VoidBarnaclePrimaryFamily") return BarnacleFamily();
            if (key.EndsWith(".asset")) return new SkillDef { name = name, skillName = name, icon = Sprite.Create(new Texture2D(128, 128) { name = name }, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f)) };
            switch (name)
            {
                case "VoidJailerBody": return JailerBody();
                case "VoidBarnacleBody": return BarnacleBody();
                case "PlainEnemyBody": return Body(name, 100f, 0f, 1f, 1f, new[] { "Center" });
                case "VoidBarnacleAllyMaster": return BarnacleMaster();
                case "VoidSurvivorMegaBlasterSmallProjectile":
                    return Projectile(name, 0.3f, 70f, 3f, Paths.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterSmallGhost_prefab, Paths.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterExplosionSmall_prefab,
                        typeof(ProjectileSteerTowardTarget), typeof(ProjectileSphereTargetFinder), typeof(ProjectileTargetComponent));
                case "VoidSurvivorMegaBlasterBigProjectile":
                    return Projectile(name, 0.5f, 60f, 8f, Paths.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterBigGhost_prefab, Paths.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterExplosion_prefab,
                        typeof(ProjectileStickOnImpact), typeof(ProjectileFuse));
                case "MegaCrabWhiteCannonProjectile":
                    return Projectile(name, 0.3f, 50f, 4f, "host/MegaCrabWhiteCannonGhost", Paths.RoR2_DLC1_VoidMegaCrab.VoidMegacrabAntimatterExplosionSimple_prefab,
                        typeof(ProjectileStickOnImpact), typeof(ProjectileFuse), typeof(AntiGravityForce));
                case "VoidBarnacleBullet":
                    return Projectile(name, 0.3f, 40f, 0f, "host/VoidBarnacleBulletGhost", null, typeof(ProjectileSingleTargetImpact), typeof(AntiGravityForce));
                case "VoidCamp": return Camp();
            }
            if (name.EndsWith("Ghost")) return Visual(name, typeof(ProjectileGhostController));
            if (name.StartsWith("VoidCamp")) return Visual(name, typeof(SphereCollider));
            if (name == "StandardCrosshair" || name == "VoidSurvivorPod" || name == "VoidJailerAreaIndicator" || name == "VoidBlinkVfx") return Visual(name);
            // Any key not matched above becomes a blank effect in this stub, unlike Addressables,
            // where a key that names no asset fails to load.
            return Effect(name, name.Contains("Charge") ? typeof(ScaleParticleSystemDuration) : null);
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name) { layer = parent.layer };
            child.transform.SetParentRaw(parent.transform);
            child.transform.localPosition = localPosition;
            return child;
        }

        private static GameObject Body(string name, float health, float regen, float radius, float coreHeight, string[] children)
        {
            var go = new GameObject(name);
            var body = go.AddComponent<CharacterBody>();
            body.baseMaxHealth = health;
            body.levelMaxHealth = health * 0.3f;
            body.baseRegen = regen;
            body.levelRegen = regen * 0.2f;
            body.bestFitRadius = radius;
            go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>();
            go.AddComponent<InputBankTest>();
            go.AddComponent<CharacterDirection>();
            body.coreTransform = Child(go, "Core", new Vector3(0f, coreHeight, 0f)).transform;

            var mdl = Child(go, "mdl" + name.Replace("Body", ""), Vector3.zero);
            mdl.AddComponent<CharacterModel>();
            var group = mdl.AddComponent<HurtBoxGroup>();
            var animator = mdl.AddComponent<Animator>();
            animator.layers = new[] { "Base Layer", "Gesture, Additive", "Gesture, Override", "Gesture" };
            animator.parameterNames = new[] { "aimPitchCycle", "aimYawCycle", "Fire.playbackRate", "Capture.playbackRate" };
            mdl.AddComponent<AimAnimator>();
            var locator = mdl.AddComponent<ChildLocator>();
            var pairs = new List<ChildLocator.NameTransformPair>();
            foreach (var child in children)
                pairs.Add(new ChildLocator.NameTransformPair { name = child, transform = Child(mdl, child, ChildPlace(child, coreHeight)).transform });
            locator.transformPairs = pairs.ToArray();
            go.AddComponent<ModelLocator>().modelTransform = mdl.transform;

            var hurt = Child(go, "HurtBox", new Vector3(0f, coreHeight, 0f));
            hurt.layer = LayerIndex.entityPrecise.intVal;
            hurt.AddComponent<SphereCollider>().radius = radius;
            var box = hurt.AddComponent<HurtBox>();
            box.healthComponent = go.GetComponent<HealthComponent>();
            box.hurtBoxGroup = group;
            body.mainHurtBox = box;
            Bodies.Add(go);
            return go;
        }

        /// <summary>Where a named model child sits: muzzles and arms on the right are at +x, the body faces +z.</summary>
        private static Vector3 ChildPlace(string child, float core) => child switch
        {
            "ClawMuzzle" => new Vector3(1.2f, core - 0.2f, 1.2f),
            "TentacleMuzzle" => new Vector3(0.3f, core + 0.8f, 1.4f),
            "RightArm" => new Vector3(1f, core, 0.2f),
            "LeftArm" => new Vector3(-1f, core, 0.2f),
            "Head" => new Vector3(0f, core + 1.2f, 0.6f),
            "MuzzleMouth" => new Vector3(0f, core + 0.4f, 0.6f),
            _ => new Vector3(0f, core, 0f),
        };

        private static EntityStateMachine Machine(GameObject go, string name, Type initial, Type main)
        {
            var machine = go.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = new SerializableEntityStateType(initial);
            machine.mainStateType = new SerializableEntityStateType(main);
            return machine;
        }

        private static GameObject JailerBody()
        {
            var go = Body("VoidJailerBody", 700f, 0f, 1.5f, 2.5f, new[] { "ClawMuzzle", "TentacleMuzzle", "RightArm", "LeftArm", "Head", "Center" });
            var body = go.GetComponent<CharacterBody>();
            body.baseArmor = 20f;
            body.baseMoveSpeed = 6f;
            body.baseDamage = 12f;
            body.levelDamage = 2.4f;
            go.AddComponent<CharacterMotor>();
            go.AddComponent<SetStateOnHurt>();
            go.AddComponent<DeathRewards>();
            var locator = go.AddComponent<SkillLocator>();
            locator.primary = go.AddComponent<GenericSkill>();
            locator.secondary = go.AddComponent<GenericSkill>();
            var machine = Machine(go, "Body", typeof(EntityStates.VoidJailer.SpawnState), typeof(GenericCharacterMain));
            go.AddComponent<NetworkStateMachine>().stateMachines = new[] { machine };
            return go;
        }

        private static GameObject BarnacleBody()
        {
            var go = Body("VoidBarnacleBody", 160f, 2f, 1f, 0.8f, new[] { "MuzzleMouth" });
            var skill = go.AddComponent<GenericSkill>();
            skill._skillFamily = Load<SkillFamily>(Paths.RoR2_DLC1_VoidBarnacle.VoidBarnaclePrimaryFamily_asset);
            go.AddComponent<SkillLocator>().primary = skill;
            Machine(go, "Body", typeof(GenericCharacterMain), typeof(GenericCharacterMain));
            Machine(go, "Weapon", typeof(Idle), typeof(Idle));
            return go;
        }

        private static SkillFamily BarnacleFamily()
        {
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = def.skillName = "VoidBarnaclePrimary";
            def.activationState = new SerializableEntityStateType(typeof(EntityStates.VoidBarnacle.Weapon.ChargeFire));
            def.activationStateMachineName = "Weapon";
            def.interruptPriority = InterruptPriority.Skill;
            def.baseRechargeInterval = 3f;
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = "VoidBarnaclePrimaryFamily";
            family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
            return family;
        }

        private static GameObject BarnacleMaster()
        {
            var go = new GameObject("VoidBarnacleAllyMaster");
            var master = go.AddComponent<CharacterMaster>();
            master.bodyPrefab = Load<GameObject>(Paths.RoR2_DLC1_VoidBarnacle.VoidBarnacleBody_prefab);
            master.teamIndex = TeamIndex.Player;
            go.AddComponent<Inventory>();
            go.AddComponent<BaseAI>();
            go.AddComponent<AISkillDriver>().selectionRequiresTargetLoS = true;
            go.AddComponent<AISkillDriver>().activationRequiresTargetLoS = true;
            return go;
        }

        private static GameObject Projectile(string name, float radius, float speed, float blastRadius, string ghost, string explosion, params Type[] extras)
        {
            var go = new GameObject(name) { layer = LayerIndex.projectile.intVal };
            go.AddComponent<ProjectileController>().ghostPrefab = Load<GameObject>(ghost);
            go.AddComponent<ProjectileDamage>();
            go.AddComponent<TeamFilter>();
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<SphereCollider>().radius = radius;
            var simple = go.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = speed;
            simple.lifetime = 5f;
            var boom = go.AddComponent<ProjectileImpactExplosion>();
            boom.blastRadius = blastRadius;
            boom.lifetime = 5f;
            boom.explosionEffect = Load<GameObject>(explosion);
            foreach (var extra in extras) go.AddComponent(extra);
            var anti = go.GetComponent<AntiGravityForce>();
            if (anti) { anti.rb = go.GetComponent<Rigidbody>(); anti.antiGravityCoefficient = 0.5f; go.GetComponent<Rigidbody>().useGravity = true; }
            return go;
        }

        private static GameObject Visual(string name, params Type[] extras)
        {
            var go = new GameObject(name);
            foreach (var extra in extras) go.AddComponent(extra);
            var mesh = Child(go, name + "Mesh", Vector3.zero);
            mesh.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, Vector3.one) };
            mesh.AddComponent<Renderer>().sharedMaterials = new[] { new Material("mat" + name) };
            return go;
        }

        private static GameObject Effect(string name, Type extra)
        {
            var go = new GameObject(name);
            go.AddComponent<EffectComponent>();
            go.AddComponent<VFXAttributes>();
            if (extra != null) go.AddComponent(extra);
            var particles = Child(go, "Particles", Vector3.zero);
            particles.AddComponent<ParticleSystem>();
            particles.AddComponent<ParticleSystemRenderer>();
            return go;
        }

        /// <summary>The void camp: its emitter base, the bubble (a sphere 20 m across in radius), particles, a light, and gameplay parts.</summary>
        private static GameObject Camp()
        {
            var go = new GameObject("VoidCamp");
            go.AddComponent<SphereCollider>().radius = 20f;
            go.AddComponent<TeamFilter>();
            var emitter = Child(go, "EmitterBase", Vector3.zero);
            emitter.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "EmitterBase", bounds = new Bounds(Vector3.zero, Vector3.one) };
            emitter.AddComponent<Renderer>().sharedMaterials = new[] { new Material("matVoidCampEmitter") };
            var bubble = Child(go, "Sphere", Vector3.zero);
            bubble.transform.localScale = Vector3.one * 40f;
            bubble.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Sphere", bounds = new Bounds(Vector3.zero, Vector3.one) };
            bubble.AddComponent<Renderer>().sharedMaterials = new[] { new Material("matVoidCampSphere") };
            foreach (var particles in new[] { "Range", "SubtleFog", "Motes" })
            {
                var p = Child(go, particles, Vector3.zero);
                p.AddComponent<ParticleSystem>();
                p.AddComponent<ParticleSystemRenderer>();
            }
            Child(go, "Light", Vector3.up).AddComponent<Light>();
            return go;
        }
    }
}
