/*
 * Builds and registers the alternate secondary's prefabs at load time and drives them at runtime.
 * Create clones game assets into a slow orb, a small homing projectile and several effects, then
 * wraps a skill around the FireVoidHive state. Once fired, HiveEmitter runs on the orb on the
 * server: after a fixed fast phase it eases the orb down to crawl speed and pulses volleys of
 * seekers through JailerHive.FireSeeker. When the orb's explosion fires, it sends one last, larger
 * volley. SeekerHoming steers each seeker toward the nearest living enemy, and the static helpers
 * also launch seekers and barrage shells credited to the special skill.
 */
using BepInEx.Configuration;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2BepInExPack;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace VeldaLix {
    // Entropic Hive: a heavy orb that slows to a crawl, then releases Seeker projectiles.
    internal static class JailerHive {
        /// <summary>
        /// Shared prefabs stay null until Create runs; the effect fields stay null if their source
        /// asset is missing or has no EffectComponent, and every user checks for that.
        /// </summary>
        public static GameObject HiveOrb;
        public static GameObject Seeker;
        public static GameObject PulseEffect;
        public static GameObject EntrenchEffect;
        public static GameObject PulseBurstEffect;
        public static GameObject PreExplosionEffect;
        public static GameObject FinaleEffect;
        public static RoR2.Skills.SkillDef HiveDef;

        /// <summary>
        /// Blocks until the addressable asset has loaded, so Create returns with every prefab
        /// built.
        /// </summary>
        private static T Load<T>(string path) {
            return Addressables.LoadAssetAsync<T>(path).WaitForCompletion();
        }

        // Build all the game objects this patch uses.
        public static void Create() {
            // Seeker: the small void blaster bolt with its vanilla homing replaced.
            Seeker = PrefabAPI.InstantiateClone(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterSmallProjectile_prefab), "VeldaLixSeeker", true);
            // The seeker is based on a lobbed bolt; with gravity at zero it flies straight, which
            // is what SeekerHoming's speed-preserving steering expects.
            JailerSkills.SetGravity(Seeker, 0f);
            JailerSkillsExtra.EnlargeFloodOrb(Seeker, JailerPlugin.HiveSeekerSize.Value,
                GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterSmallGhost_prefab);
            var simple = Seeker.GetComponent<ProjectileSimple>();
            if (simple) {
                simple.desiredForwardSpeed = JailerPlugin.HiveSeekerSpeed.Value;
                // The projectile's lifetime and the explosion's lifetime are set to the same value
                // so the seeker ends on one timer.
                simple.lifetime = JailerPlugin.HiveSeekerLifetime.Value;
            }
            var explode = Seeker.GetComponent<ProjectileImpactExplosion>();
            if (explode) {
                explode.lifetime = JailerPlugin.HiveSeekerLifetime.Value;
            }
            // Swap the homing behavior for our own: steer toward the nearest enemy.
            foreach (var steer in Seeker.GetComponents<ProjectileSteerTowardTarget>()) {
                UnityEngine.Object.DestroyImmediate(steer);
            }
            foreach (var finder in Seeker.GetComponents<ProjectileSphereTargetFinder>()) {
                UnityEngine.Object.DestroyImmediate(finder);
            }
            var homing = Seeker.AddComponent<SeekerHoming>();
            homing.range = JailerPlugin.HiveHomingRange.Value;
            homing.turnRate = JailerPlugin.HiveHomingStrength.Value;
            // Registration has to follow every change, because the registered prefab is what the
            // projectile manager spawns and networks.
            ContentAddition.AddProjectile(Seeker);

            // Pulse flash of the Hive: the small blaster explosion with the jailer's shot sound and a
            // little screen shake.
            PulseEffect = MakeSoundEffect(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterExplosionSmall_prefab),
                "VeldaLixHivePulse", "Play_voidJailer_m1_shoot");
            // The same small explosion with the devastator's charge-up sound.
            EntrenchEffect = MakeSoundEffect(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterExplosionSmall_prefab),
                "VeldaLixEntrench", "Play_voidDevastator_m2_chargeUp");
            // The shake starts when the effect spawns, with amplitude decaying over 0.2 seconds,
            // and reaches players within 30 units.
            if (PulseEffect) {
                var shake = PulseEffect.AddComponent<ShakeEmitter>();
                shake.shakeOnStart = true;
                shake.wave = new Wave { amplitude = 1.2f, frequency = 20f, cycleOffset = 0f };
                shake.duration = 0.2f;
                shake.radius = 30f;
                shake.amplitudeTimeDecay = true;
            }
            if (PulseEffect) {
                PulseEffect.GetComponent<EffectComponent>().applyScale = true;
            }
            // A scalable copy of the big blaster explosion, shown with each pulse.
            var blaster = UsableEffect(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterExplosion_prefab);
            if (blaster) {
                PulseBurstEffect = PrefabAPI.InstantiateClone(blaster, "VeldaLixHivePulseBurst", false);
                PulseBurstEffect.GetComponent<EffectComponent>().applyScale = true;
                ContentAddition.AddEffect(PulseBurstEffect);
            }
            // Detonation effects: the void crab's pre-explosion and death explosion.
            PreExplosionEffect = UsableEffect(GameAssetPathsBetter.RoR2_DLC1_VoidMegaCrab.VoidMegaCrabDeathPreExplosion_prefab);
            // If the first death explosion cannot be used as an effect, the bomb explosion is
            // tried; if neither can, FinaleEffect stays null.
            FinaleEffect = UsableEffect(GameAssetPathsBetter.RoR2_DLC1_VoidMegaCrab.VoidMegaCrabDeathExplosion_prefab)
                ?? UsableEffect(GameAssetPathsBetter.RoR2_DLC1_VoidMegaCrab.VoidMegaCrabDeathBombExplosion_prefab);

            // The Hive orb itself: the big blaster bolt without gravity, resized and slowed.
            HiveOrb = PrefabAPI.InstantiateClone(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterBigProjectile_prefab), "VeldaLixHiveOrb", true);
            JailerSkills.SetGravity(HiveOrb, 0f);
            JailerSkillsExtra.EnlargeFloodOrb(HiveOrb, JailerPlugin.HiveSize.Value, null);
            var hiveMotion = HiveOrb.GetComponent<ProjectileSimple>();
            if (hiveMotion) {
                hiveMotion.desiredForwardSpeed = JailerPlugin.HiveSpeed.Value;
                // A spare second so the explosion's timer ends the orb, not the motion's.
                hiveMotion.lifetime = JailerPlugin.HiveLifetime.Value + 1f;
            }
            var hiveBlast = HiveOrb.GetComponent<ProjectileImpactExplosion>();
            if (hiveBlast) {
                hiveBlast.lifetime = JailerPlugin.HiveLifetime.Value;
                hiveBlast.destroyOnEnemy = true;
                hiveBlast.destroyOnWorld = true;
                // Stock child projectiles are turned off because HiveEmitter.Burst fires the
                // seekers in their place.
                hiveBlast.fireChildren = false;
                hiveBlast.childrenProjectilePrefab = null;
                hiveBlast.blastRadius = JailerPlugin.HiveRadius.Value;
            }
            // Slowdown, pulse and burst logic.
            HiveOrb.AddComponent<HiveEmitter>();
            ContentAddition.AddProjectile(HiveOrb);

            // The entity state has to be registered before the skill refers to its type.
            ContentAddition.AddEntityState<FireVoidHive>(out _);
            HiveDef = JailerSkillsExtra.MakeSkill("VeldaLixEntropicHive", "SECONDARY_ALT", typeof(FireVoidHive),
                "Weapon", JailerPlugin.HiveCooldown.Value,
                JailerSkillsExtra.IconOf(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.CrushHealth_asset));
            HiveDef.keywordTokens = new[] { "VELDALIX_KEYWORD_NULLIFY" };
            // Mathf.Max keeps a setting of zero or less from leaving the skill with no charges; a
            // setting of 0 gives 1 stock.
            HiveDef.baseMaxStock = Mathf.Max(1, JailerPlugin.HiveStocks.Value);
            // With mustKeyPress false, holding the key fires again as soon as a charge is ready.
            HiveDef.mustKeyPress = false;
        }

        // An addressable asset usable as an effect (has an EffectComponent), or null; the result is
        // logged either way.
        private static GameObject UsableEffect(string path) {
            var asset = Load<GameObject>(path);
            // The asset counts as usable only if it loaded and carries an EffectComponent, which
            // EffectManager needs in order to spawn it.
            bool ok = asset && asset.GetComponent<EffectComponent>();
            JailerPlugin.Log.LogDebug("Effect '" + path + "': " + (ok ? "usable" : "not usable as an effect") + ".");
            return ok ? asset : null;
        }

        // Clone an effect prefab with a (possibly different) sound and register it.
        private static GameObject MakeSoundEffect(GameObject source, string name, string sound) {
            // A missing source gives a null result, which Pulse quietly skips.
            if (!source) {
                return null;
            }
            var effect = PrefabAPI.InstantiateClone(source, name, false);
            var component = effect.GetComponent<EffectComponent>();
            // The component is added when the clone lacks one, so the sound and scale settings
            // always have a place to go.
            if (!component) {
                component = effect.AddComponent<EffectComponent>();
            }
            component.soundName = sound;
            component.applyScale = true;
            // A VFXAttributes component is added only when the clone has none.
            if (!effect.GetComponent<VFXAttributes>()) {
                effect.AddComponent<VFXAttributes>();
            }
            ContentAddition.AddEffect(effect);
            return effect;
        }

        // A pulse flash at a point: visual only, scaled by the given factor.
        public static void Pulse(GameObject effect, Vector3 position, float scale) {
            if (!effect) {
                return;
            }
            // The final true transmits the effect to clients, so calling this on the server is
            // enough for everyone to see it.
            EffectManager.SpawnEffect(effect, new EffectData { origin = position, scale = scale }, true);
        }

        // One Seeker from the given position along the given direction: server only.
        public static void FireSeeker(Vector3 position, Vector3 direction, GameObject owner,
                float damage, bool crit, DamageTypeCombo damageType, ProcChainMask procChainMask) {
            // Projectiles are spawned only by the server; on clients, and before Create has built
            // the seeker, this does nothing.
            if (!NetworkServer.active || !Seeker) {
                return;
            }
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo {
                projectilePrefab = Seeker,
                position = position,
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = owner,
                damage = damage,
                force = 100f,
                crit = crit,
                damageTypeOverride = damageType,
                procChainMask = procChainMask,
                useSpeedOverride = true,
                _speedOverride = Mathf.Max(1f, JailerPlugin.HiveSeekerSpeed.Value *
                    (1f + UnityEngine.Random.Range(-1f, 1f) * JailerPlugin.HiveSeekerSpeedVariation.Value / 100f))
            });
        }

        // A Seeker counted as a special-skill hit, with damage from the owner's body.
        public static void SpecialSeeker(Vector3 position, Vector3 direction, GameObject owner,
                bool crit, ProcChainMask procChainMask) {
            // With no owner body there is no damage stat to scale from, so no seeker is fired.
            var body = owner ? owner.GetComponent<CharacterBody>() : null;
            if (!body) {
                return;
            }
            // A fixed damage-type flag is cast through DamageType into a combo so that its
            // damageSource can be set to Special.
            var damageType = (DamageTypeCombo)(DamageType)(1L << 15);
            damageType.damageSource = DamageSource.Special;
            // Damage is a percentage of the owner's current damage: 300 with body damage 12 gives
            // 36.
            FireSeeker(position, direction, owner, body.damage * JailerPlugin.HiveSeekerDamage.Value / 100f,
                crit, damageType, procChainMask);
        }

        // One barrage shell counted as a special-skill hit, launched steeply upward along the given yaw.
        public static void SpecialArtillery(Vector3 position, float yaw, GameObject owner, bool crit) {
            var body = owner ? owner.GetComponent<CharacterBody>() : null;
            // The check needs an active server, a body for damage and a built barrage prefab; if
            // any is missing, nothing is fired.
            if (!NetworkServer.active || !body || !JailerSkillsExtra.BarrageProjectile) {
                return;
            }
            var damageType = (DamageTypeCombo)(DamageType)(1L << 15);
            damageType.damageSource = DamageSource.Special;
            // Steep but not vertical: the yaw decides where it comes down.
            float elevation = UnityEngine.Random.Range(45f, 70f) * Mathf.Deg2Rad;
            var direction = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward * Mathf.Cos(elevation)
                + Vector3.up * Mathf.Sin(elevation);
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo {
                projectilePrefab = JailerSkillsExtra.BarrageProjectile,
                position = position,
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = owner,
                damage = body.damage * JailerPlugin.SecondaryDamage.Value / 100f,
                force = 400f,
                crit = crit,
                damageTypeOverride = damageType,
                useSpeedOverride = true,
                _speedOverride = JailerPlugin.SecondarySpeed.Value * JailerPlugin.SpawnedArtillerySpeed.Value * UnityEngine.Random.Range(0.7f, 1.2f)
            });
        }

        /// <summary>
        /// A random unit direction with its downward part capped. For example, (0.6, -0.8, 0)
        /// clamps to (0.6, -0.3, 0) and normalizes to about (0.89, -0.45, 0), so steep downward
        /// shots come out flatter.
        /// </summary>
        public static Vector3 RandomDirection() {
            var direction = UnityEngine.Random.onUnitSphere;
            direction.y = Mathf.Clamp(direction.y, -0.3f, 1f);
            return direction.normalized;
        }

        /// <summary>
        /// A heading that lies in a surface: world forward projected onto it, or world up on a
        /// wall facing forward or back, where forward has no part in the surface.
        /// </summary>
        public static Vector3 SurfaceHeading(Vector3 normal) =>
            Vector3.ProjectOnPlane(Mathf.Abs(normal.z) > 0.9f ? Vector3.up : Vector3.forward, normal);
    }

    // Steers a straight-flying projectile toward the nearest living enemy inside range, at a capped turn rate.
    public class SeekerHoming : MonoBehaviour {
        public float range = 20f;
        /// <summary>
        /// The turn rate caps how far the heading can rotate each physics step: 150 at a
        /// 0.02-second step is 3 degrees.
        /// </summary>
        public float turnRate = 150f; // degrees per second

        private Rigidbody rb;
        private TeamFilter teamFilter;
        private HurtBox target;
        private float searchTimer;

        private void Awake() {
            rb = GetComponent<Rigidbody>();
            teamFilter = GetComponent<TeamFilter>();
        }

        private void FixedUpdate() {
            if (!NetworkServer.active || !rb) {
                return;
            }
            searchTimer -= Time.fixedDeltaTime;
            // A new target is searched every 0.2 seconds, and at once whenever the current target
            // is gone or dead, so the seeker switches to the nearest enemy as positions change.
            if (searchTimer <= 0f || !target || !target.healthComponent || !target.healthComponent.alive) {
                searchTimer = 0.2f;
                target = FindTarget();
            }
            if (!target) {
                return;
            }
            var velocity = rb.velocity;
            float speed = velocity.magnitude;
            // Below this speed the seeker has no usable heading, and dividing the velocity by its
            // magnitude would blow up.
            if (speed < 0.1f) {
                return;
            }
            var toTarget = (target.transform.position - transform.position).normalized;
            // RotateTowards turns the unit heading by at most the step angle, with a magnitude
            // change of 0; multiplying by the old speed keeps the seeker's speed unchanged while
            // it turns.
            var newDirection = Vector3.RotateTowards(velocity / speed, toTarget,
                turnRate * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f);
            rb.velocity = newDirection * speed;
            // The rotation follows the new heading so the model faces the way the seeker is
            // moving.
            transform.rotation = Util.QuaternionSafeLookRotation(newDirection);
        }

        private HurtBox FindTarget() {
            // With no TeamFilter the seeker cannot tell enemies from allies, so it does not home.
            if (!teamFilter) {
                return null;
            }
            var search = new SphereSearch {
                origin = transform.position,
                radius = range,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.Ignore
            };
            search.RefreshCandidates();
            // The search keeps only hurtboxes on teams hostile to the seeker's own, one per
            // entity, sorted nearest first. The loop then returns the first one still alive, or
            // null when none is in range.
            search.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(teamFilter.teamIndex));
            search.FilterCandidatesByDistinctHurtBoxEntities();
            search.OrderCandidatesByDistance();
            foreach (var hurtBox in search.GetHurtBoxes()) {
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive) {
                    return hurtBox;
                }
            }
            return null;
        }
    }

    // Drives the Hive orb on the server: after the fast phase it eases down to crawl speed and pulses seeker volleys.
    public class HiveEmitter : MonoBehaviour {
        private ProjectileController controller;
        private ProjectileDamage damage;
        private Rigidbody rb;
        /// <summary>
        /// The age and timers advance only on the server, because FixedUpdate returns early on
        /// clients.
        /// </summary>
        private float age;
        private float pulseTimer;
        private bool slowed;
        /// <summary>
        /// Once burst is set, the orb stops slowing and pulsing, and a second explosion callback
        /// fires no second volley.
        /// </summary>
        private bool burst;

        private void Awake() {
            controller = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
            rb = GetComponent<Rigidbody>();
            var explode = GetComponent<ProjectileImpactExplosion>();
            if (explode) {
                // The explosion component raises this event when the orb hits something or its
                // timer runs out, so both ways of ending lead into Burst.
                explode.OnProjectileExplosion += (blast, result) => Burst();
            }
        }

        private void FixedUpdate() {
            if (!NetworkServer.active || burst) {
                return;
            }
            age += Time.fixedDeltaTime;

            // The fast phase ends after a fixed time.
            float windDown = JailerPlugin.HiveFastTime.Value;
            if (!slowed && age >= windDown) {
                slowed = true;
                // Because the timer is zero, the pulse check below fires the first volley on the
                // same physics step that the crawl begins.
                pulseTimer = 0f; // the first volley leaves right away
            }

            if (!slowed || !rb) {
                return;
            }
            var velocity = rb.velocity;
            float speed = velocity.magnitude;
            float target = JailerPlugin.HiveCrawlSpeed.Value;
            if (speed > target + 0.01f) {
                // Eases down to the crawl speed and holds there.
                float newSpeed = Mathf.Lerp(speed, target, Mathf.Clamp01(Time.fixedDeltaTime / 0.5f) * 3f);
                // The direction is kept while only the magnitude shrinks, and Mathf.Max keeps the
                // speed from dropping below the crawl speed.
                rb.velocity = velocity / speed * Mathf.Max(target, newSpeed);
            }

            // Pulses while crawling: Seekers in random directions.
            pulseTimer -= Time.fixedDeltaTime;
            if (pulseTimer > 0f) {
                return;
            }
            // Adding the interval, instead of resetting to it, carries the overshoot into the next
            // pulse. The 0.1-second floor limits pulses to at most one every five steps at a
            // 0.02-second step.
            pulseTimer += Mathf.Max(0.1f, JailerPlugin.HivePulseInterval.Value);
            // The integer Random.Range excludes its upper bound, hence the +1: a minimum of 2 and
            // a maximum of 4 give 2, 3 or 4 seekers.
            int count = UnityEngine.Random.Range(JailerPlugin.HiveMinPerPulse.Value, JailerPlugin.HiveMaxPerPulse.Value + 1);
            JailerHive.Pulse(JailerHive.PulseEffect, transform.position, JailerPlugin.HivePulseEffectSize.Value);
            JailerHive.Pulse(JailerHive.PulseBurstEffect, transform.position, JailerPlugin.HivePulseEffectSize.Value);
            for (int i = 0; i < count; i++) {
                FireSeeker(JailerHive.RandomDirection());
            }
        }

        // Detonation: a large flash and the final seeker volley all around.
        private void Burst() {
            // The server check keeps clients, which also receive the explosion event, from trying
            // to fire seekers.
            if (burst || !NetworkServer.active) {
                return;
            }
            burst = true;
            // The flash grows with the orb: at HiveSize 3 it is drawn at scale 7.
            JailerHive.Pulse(JailerHive.PulseEffect, transform.position, 4f + JailerPlugin.HiveSize.Value);
            for (int i = 0; i < JailerPlugin.HiveBurstCount.Value; i++) {
                FireSeeker(JailerHive.RandomDirection());
            }
        }

        private void FireSeeker(Vector3 direction) {
            if (!controller || !damage) {
                return;
            }
            var owner = controller.owner;
            var ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            // Seekers scale from the owner's current damage when the owner still has a body, and
            // otherwise fall back to the orb's own stored damage.
            float seekerDamage = ownerBody ? ownerBody.damage * JailerPlugin.HiveSeekerDamage.Value / 100f : damage.damage;
            // Each seeker spawns along its direction at half a unit plus half the orb size from
            // the orb's center: at size 3 that is 2 units out. It inherits the orb's crit roll,
            // damage type and proc chain.
            float spawnDistance = 0.5f + JailerPlugin.HiveSize.Value * 0.5f;
            JailerHive.FireSeeker(transform.position + direction * spawnDistance, direction, owner, seekerDamage, damage.crit, damage.damageType, controller.procChainMask);
        }
    }
}
