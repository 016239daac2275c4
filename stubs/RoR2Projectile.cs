/*
 * Stand-in for the game's projectiles (RoR2.Projectile). FireProjectile instantiates the prefab
 * with owner, team, damage, crit, damage type, speed and target; ProjectileSimple launches it along
 * its forward and ends it at its lifetime; ProjectileImpactExplosion blasts on impact or at its
 * lifetime (or a while after its first impact) and raises OnProjectileExplosion.
 */
using System;
using RoR2;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2.Projectile
{
    /// <summary>
    /// Only the fields this stub reads are present; the game's struct carries more, such as fuse
    /// and ghost overrides.
    /// </summary>
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit, useSpeedOverride;
        public DamageTypeCombo? damageTypeOverride;
        public ProcChainMask procChainMask;
        public float _speedOverride;
        public float speedOverride { get => _speedOverride; set => _speedOverride = value; }
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact, estimatedImpactNormal;
    }

    public class ProjectileController : MonoBehaviour
    {
        /// <summary>
        /// No ghost is spawned from ghostPrefab or ghostPrefabAddress here, unlike the game, which
        /// spawns the ghost as the projectile's visible model.
        /// </summary>
        public GameObject ghostPrefab;
        public AssetReferenceT<GameObject> ghostPrefabAddress;
        public GameObject owner;
        public ProcChainMask procChainMask;
        public TeamFilter teamFilter => GetComponent<TeamFilter>();
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 40f, lifetime = 5f;
        /// <summary>
        /// Nothing here reads enableVelocityOverLifetime, unlike the game, where it scales the
        /// speed over the projectile's life by a curve.
        /// </summary>
        public bool updateAfterFiring, enableVelocityOverLifetime;
        private float age;

        private void Start()
        {
            var rb = GetComponent<Rigidbody>();
            if (rb) rb.velocity = transform.forward * desiredForwardSpeed;
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (updateAfterFiring && GetComponent<Rigidbody>() is Rigidbody rb && rb) rb.velocity = transform.forward * desiredForwardSpeed;
            if (age >= lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float lifetime = 5f, lifetimeAfterImpact, blastRadius = 3f, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        /// <summary>
        /// Nothing here reads fireChildren and childrenProjectilePrefab, unlike the game, where the
        /// explosion also launches child projectiles.
        /// </summary>
        public bool timerAfterImpact, destroyOnEnemy = true, destroyOnWorld = true, impactOnWorld = true, fireChildren;
        public GameObject childrenProjectilePrefab, explosionEffect;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.None;

        public event Action<BlastAttack, BlastAttack.Result> OnProjectileExplosion;

        private float age, sinceImpact;
        private bool impacted, detonated;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (detonated) return;
            bool enemy = impactInfo.collider && impactInfo.collider.GetComponent<HurtBox>();
            if (!enemy && !impactOnWorld) return;
            impacted = true;
            if (enemy ? destroyOnEnemy : destroyOnWorld) Detonate();
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (impacted) sinceImpact += Time.fixedDeltaTime;
            if (timerAfterImpact && impacted && sinceImpact >= lifetimeAfterImpact || age >= lifetime) Detonate();
        }

        private void Detonate()
        {
            if (detonated) return;
            detonated = true;
            var controller = GetComponent<ProjectileController>();
            var damage = GetComponent<ProjectileDamage>();
            var team = controller ? controller.teamFilter : null;
            var blast = new BlastAttack
            {
                attacker = controller ? controller.owner : null,
                inflictor = gameObject,
                teamIndex = team ? team.teamIndex : TeamIndex.Neutral,
                position = transform.position,
                radius = blastRadius,
                baseDamage = damage ? damage.damage * blastDamageCoefficient : 0f,
                baseForce = damage ? damage.force : 0f,
                crit = damage && damage.crit,
                procCoefficient = blastProcCoefficient,
                procChainMask = controller ? controller.procChainMask : default,
                falloffModel = falloffModel,
                damageType = damage ? damage.damageType : default,
            };
            var result = blast.Fire();
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            OnProjectileExplosion?.Invoke(blast, result);
            Destroy(gameObject);
        }
    }

    public class ProjectileManager : MonoBehaviour
    {
        public static ProjectileManager instance { get; private set; }

        private void Awake() => instance = this;

        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            var info = fireProjectileInfo;
            var go = Host.Spawn(info.projectilePrefab, info.position, info.rotation);
            var controller = go.GetComponent<ProjectileController>();
            if (controller) { controller.owner = info.owner; controller.procChainMask = info.procChainMask; }
            var team = go.GetComponent<TeamFilter>();
            var ownerTeam = info.owner ? info.owner.GetComponent<TeamComponent>() : null;
            if (team) team.teamIndex = ownerTeam ? ownerTeam.teamIndex : TeamIndex.Neutral;
            var damage = go.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.crit = info.crit;
                damage.force = info.force;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
            var simple = go.GetComponent<ProjectileSimple>();
            if (simple && info.useSpeedOverride) simple.desiredForwardSpeed = info.speedOverride;
            var target = go.GetComponent<ProjectileTargetComponent>();
            if (target && info.target) target.target = info.target.transform;
            // Each shot is also logged through Host.Record, which the game's manager does not do.
            Host.Record("fire", Host.Clean(go.name), ("damage", info.damage), ("speed", simple ? simple.desiredForwardSpeed : 0f),
                ("by", Host.Clean(info.owner ? info.owner.name : "-")), ("at", info.position));
        }
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }

    /// <summary>
    /// These components have empty bodies and do nothing in this stub, unlike the game's versions,
    /// which fuse, stick, steer toward or find targets and drive the ghost.
    /// </summary>
    public class ProjectileFuse : MonoBehaviour { }
    public class ProjectileGhostController : MonoBehaviour { }
    public class ProjectileSingleTargetImpact : MonoBehaviour { }
    public class ProjectileSphereTargetFinder : MonoBehaviour { }
    public class ProjectileSteerTowardTarget : MonoBehaviour { }
    public class ProjectileStickOnImpact : MonoBehaviour { }
}
