/*
 * Once a lobbed projectile lands, it digs in, attacks on several timers and finally bursts; all of
 * this runs only on the server. OnProjectileImpact handles the first impact: it freezes the body,
 * sinks it into world geometry, turns off the components that moved it in flight, and fires an
 * optional landing blast with effects and screen shake. FixedUpdate then runs separate countdowns
 * for contact damage, seeker spray, artillery, a warning flare that speeds up, and a one-time
 * pre-explosion pulse, all measured against EntrenchTime. Burst is hooked in Awake to the
 * ProjectileImpactExplosion event; its burst flag stops FixedUpdate and releases a final ring of
 * artillery and seekers. Nearly all damage scales from the owner's CharacterBody damage, but the
 * landing blast uses the projectile's own ProjectileDamage.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// Everything a Singularity does once it hits the ground.
    ///
    /// It burrows into the surface, spitting seekers and firing artillery the whole time, until
    /// it bursts.
    /// </summary>
    public class SingularityEntrench : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Number of artillery shells in the final burst, spread evenly around a full turn.
        /// </summary>
        public int artilleryCount = 6;
        /// <summary>
        /// Number of seekers released at the burst, each in a random direction.
        /// </summary>
        public int burstSeekers = 16;
        /// <summary>
        /// Sets the landing blast radius and the size of every pulse, flare and shake range.
        /// </summary>
        public float radius = 30f;
        /// <summary>
        /// Percent of the owner's damage dealt each second, split into quarter-second blasts.
        /// </summary>
        public float contactDamagePerSecond = 100f;

        /// <summary>
        /// Starts at zero, so the first contact blast fires on the first entrenched tick.
        /// </summary>
        private float contactTimer;

        private ProjectileController controller;
        private ProjectileDamage damage;
        private Rigidbody rb;
        /// <summary>
        /// Set once by the first server impact; FixedUpdate does nothing until it is true.
        /// </summary>
        private bool entrenched;
        /// <summary>
        /// Set once by Burst; it ends all per-tick behaviour in FixedUpdate.
        /// </summary>
        private bool burst;
        /// <summary>
        /// Makes sure the pre-explosion pulse fires once per projectile.
        /// </summary>
        private bool preExploded;
        /// <summary>
        /// Starts at zero and is not reset on impact, so the first seeker fires on the first
        /// entrenched tick.
        /// </summary>
        private float sprayTimer;
        private float artilleryTimer;
        private float flareTimer;
        /// <summary>
        /// Time since impact; compared with EntrenchTime to drive the flare and the last warning.
        /// </summary>
        private float entrenchedFor;

        private void Awake()
        {
            controller = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
            rb = GetComponent<Rigidbody>();

            var impact = GetComponent<ProjectileImpactExplosion>();
            if (impact)
            {
                // Burst is only reached through this event, so a prefab without
                // ProjectileImpactExplosion keeps spraying and never bursts; the event arguments
                // are ignored.
                impact.OnProjectileExplosion += (blast, result) => Burst();
            }
        }

        // Each spray event is offset by a random fraction of up to Randomness, so the volleys
        // pulse rather than tick.
        private static float Jitter(float interval)
        {
            // Scales the interval by a random factor within ±Randomness. For example, Randomness
            // 0.3 on a 2 s interval gives 1.4 to 2.6 s. A Randomness above 1 can give negative
            // values, which is why the in-loop callers clamp the result.
            return interval * Random.Range(1f - JailerPlugin.EntrenchRandomness.Value,
                                           1f + JailerPlugin.EntrenchRandomness.Value);
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Only the first impact on the server counts; later contacts and clients are ignored.
            if (entrenched || !NetworkServer.active)
            {
                return;
            }
            entrenched = true;

            if (rb)
            {
                // Kinematic with zero velocity, so physics can no longer move it once it is
                // entrenched.
                rb.velocity = Vector3.zero;
                rb.isKinematic = true;
            }

            // Falls back to straight up when the impact gives no normal.
            Vector3 normal = impactInfo.estimatedImpactNormal == Vector3.zero
                ? Vector3.up
                : impactInfo.estimatedImpactNormal.normalized;

            // Dig into the surface by a fraction of its size, when the surface is world.
            bool onWorld = impactInfo.collider &&
                           (1 << impactInfo.collider.gameObject.layer & LayerIndex.world.mask) != 0;
            // Taken before the sink, so the blast, pulses, splatter and shakes centre on the
            // contact point rather than the buried position.
            Vector3 position = transform.position;
            if (onWorld)
            {
                // Sinks along the surface normal by scale × depth. For example, a scale of 4 with
                // depth 0.5 buries it 2 units.
                transform.position -= normal * transform.lossyScale.x *
                    JailerPlugin.EntrenchDepth.Value;
            }

            // It is sitting still from here, so stop what moved it while it was lobbed.
            ProjectileSimple simple = GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.enabled = false;
            }
            foreach (AntiGravityForce anti in GetComponents<AntiGravityForce>())
            {
                anti.enabled = false;
            }

            // The first artillery shot waits one jittered interval, unlike spray and contact
            // damage, which fire on the next tick.
            artilleryTimer = Jitter(JailerPlugin.EntrenchArtilleryInterval.Value);

            // Strikes everything around it as it lands.
            if (damage && JailerPlugin.EntrenchImpactDamage.Value > 0f)
            {
                // Flat damage with no falloff, as a percent of the projectile's damage. For
                // example, 100 damage at EntrenchImpactDamage 300 gives 300 everywhere inside
                // radius. The team falls back to Player when there is no team filter.
                new BlastAttack
                {
                    attacker = controller ? controller.owner : null,
                    inflictor = gameObject,
                    teamIndex = controller && controller.teamFilter
                        ? controller.teamFilter.teamIndex
                        : TeamIndex.Player,
                    position = position,
                    radius = radius,
                    baseDamage = damage.damage * JailerPlugin.EntrenchImpactDamage.Value / 100f,
                    baseForce = 1500f,
                    crit = damage.crit,
                    procCoefficient = 1f,
                    procChainMask = controller ? controller.procChainMask : default,
                    falloffModel = BlastAttack.FalloffModel.None,
                    damageType = damage.damageType,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                }.Fire();
            }

            // Three pulses at 0.3, 0.8 and 1.0 of the radius, layered from the centre outwards.
            JailerHive.Pulse(JailerHive.EntrenchEffect, position, radius * 0.3f);
            JailerHive.Pulse(JailerSkillsExtra.ArrivalEffect, position, radius * 0.8f);
            JailerHive.Pulse(JailerSkillsExtra.BlastEffect, position, radius);
            if (onWorld && JailerSkillsExtra.Splatter)
            {
                // Projects world forward onto the surface plane to get a tangent, or world up on a
                // wall facing forward or back, so the splatter lies flat on floors and walls alike.
                EffectManager.SpawnEffect(JailerSkillsExtra.Splatter, new EffectData
                {
                    origin = position,
                    rotation = Quaternion.LookRotation(JailerHive.SurfaceHeading(normal).normalized, normal),
                    scale = JailerPlugin.SpecialSplatterSize.Value * 3f,
                }, true);
            }

            // One strong event as it lands, then a steady rumble for everything it does next.
            ShakeEmitter.CreateSimpleShakeEmitter(position, new Wave
            {
                amplitude = 8f,
                frequency = 18f,
                cycleOffset = 0f,
            }, 0.6f, radius * 4f, true);
            // A weaker shake that lasts exactly EntrenchTime, running alongside the countdown to
            // the burst.
            ShakeEmitter.CreateSimpleShakeEmitter(position, new Wave
            {
                amplitude = 2.5f,
                frequency = 15f,
                cycleOffset = 0f,
            }, JailerPlugin.EntrenchTime.Value, radius * 3f, false);
        }

        private void FixedUpdate()
        {
            // Nothing happens before the impact, after the burst, or off the server.
            if (!NetworkServer.active || !entrenched || burst)
            {
                return;
            }
            entrenchedFor += Time.fixedDeltaTime;
            float window = JailerPlugin.EntrenchTime.Value;

            // It keeps damaging while it is buried.
            contactTimer -= Time.fixedDeltaTime;
            // Adding 0.25 rather than resetting keeps any leftover time, so the rate stays at four
            // blasts per second.
            if (contactTimer <= 0f && contactDamagePerSecond > 0f)
            {
                contactTimer += 0.25f;
                GameObject owner = controller ? controller.owner : null;
                CharacterBody ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
                if (ownerBody)
                {
                    DamageTypeCombo contactType = DamageType.Generic;
                    contactType.damageSource = DamageSource.Special;
                    // Each blast deals a quarter of the per-second damage. For example, owner
                    // damage 20 at 100 per second gives 5 per blast and 20 per second. The radius
                    // tracks size: a scale of 4 gives 3.9.
                    new BlastAttack
                    {
                        attacker = owner,
                        inflictor = gameObject,
                        teamIndex = ownerBody.teamComponent.teamIndex,
                        position = transform.position,
                        radius = transform.lossyScale.x * 0.6f + 1.5f,
                        baseDamage = ownerBody.damage * contactDamagePerSecond / 100f * 0.25f,
                        baseForce = 0f,
                        crit = false,
                        procCoefficient = 0.25f,
                        falloffModel = BlastAttack.FalloffModel.None,
                        damageType = contactType,
                        attackerFiltering = AttackerFiltering.NeverHitSelf,
                    }.Fire();
                }
            }

            // The window is floored at 0.1 s to avoid dividing by zero. For example, 3 s into a 6
            // s window gives progress 0.5.
            float progress = Mathf.Clamp01(entrenchedFor / Mathf.Max(0.1f, window));

            sprayTimer -= Time.fixedDeltaTime;
            // The interval is floored at 0.05 s, so a tiny or negative jitter cannot fire many
            // seekers in one tick.
            if (sprayTimer <= 0f)
            {
                // Up-biased, or half the shots would seek into the ground.
                sprayTimer += Mathf.Max(0.05f, Jitter(JailerPlugin.EntrenchSprayInterval.Value));
                Vector3 direction = JailerHive.RandomDirection();
                if (direction.y < 0.1f)
                {
                    // For example, (1, 0, 0) becomes (1, 0.5, 0) and normalises to about (0.89,
                    // 0.45, 0).
                    direction = (direction + Vector3.up * 0.5f).normalized;
                }
                FireSeekerFrom(direction);
            }

            artilleryTimer -= Time.fixedDeltaTime;
            // An interval of zero or less turns off periodic artillery, though the timer keeps
            // counting down.
            if (artilleryTimer <= 0f && JailerPlugin.EntrenchArtilleryInterval.Value > 0f)
            {
                artilleryTimer += Mathf.Max(0.1f, Jitter(JailerPlugin.EntrenchArtilleryInterval.Value));
                // Periodic shells go out at a random yaw, unlike the evenly spaced ring in Burst.
                FireArtillery(Random.Range(0f, 360f));
                JailerHive.Pulse(JailerHive.PulseEffect,
                    transform.position + Vector3.up * 2f, radius * 0.2f);
            }

            // A visible heartbeat that picks up pace as it approaches the burst, so it is obvious
            // what is about to happen and where.
            flareTimer -= Time.fixedDeltaTime;
            if (flareTimer <= 0f)
            {
                // Assigned rather than added, so a late flare does not catch up. The interval
                // shrinks from 0.6 s to 0.1 s; at progress 0.5 it is 0.35 s. The size grows from
                // 0.1 to 0.6 of the radius, so 3 to 18 at radius 30.
                flareTimer = Mathf.Lerp(0.6f, 0.1f, progress);
                JailerHive.Pulse(JailerSkillsExtra.ReadyFlare, transform.position,
                    Mathf.Lerp(radius * 0.1f, radius * 0.6f, progress));
            }

            // A last warning shortly before the burst.
            if (!preExploded && window - entrenchedFor <= 1.2f)
            {
                // If EntrenchTime is 1.2 s or less, this fires on the very first entrenched tick.
                preExploded = true;
                JailerHive.Pulse(JailerHive.PreExplosionEffect, transform.position,
                    radius * 0.5f);
            }
        }

        private void Burst()
        {
            // Does not require entrenched, so an explosion before any impact still bursts; the
            // flag makes repeat events do nothing.
            if (burst || !NetworkServer.active)
            {
                return;
            }
            burst = true;

            Vector3 position = transform.position;

            // The payoff the rumble built towards.
            JailerHive.Pulse(JailerSkillsExtra.ArrivalEffect, position, radius * 1.5f);
            JailerHive.Pulse(JailerHive.FinaleEffect, position, radius);
            JailerHive.Pulse(JailerSkillsExtra.BlastEffect, position, radius * 1.3f);
            JailerHive.Pulse(JailerSkillsExtra.StrideFlash, position, radius * 0.8f);
            JailerHive.Pulse(JailerSkillsExtra.ReadyFlare, position, radius);

            ShakeEmitter.CreateSimpleShakeEmitter(position, new Wave
            {
                amplitude = 14f,
                frequency = 20f,
                cycleOffset = 0f,
            }, 1f, radius * 6f, true);

            // Seekers use unbiased random directions here, so some may head downwards, unlike the
            // up-biased spray.
            for (int i = 0; i < burstSeekers; i++)
            {
                FireSeekerFrom(JailerHive.RandomDirection());
            }

            for (int i = 0; i < artilleryCount; i++)
            {
                // Even spacing plus ±20° of noise. For example, a count of 6 aims near 0, 60, 120,
                // 180, 240 and 300 degrees.
                FireArtillery(i * 360f / Mathf.Max(1, artilleryCount) + Random.Range(-20f, 20f));
            }
        }

        /// <summary>
        /// One piece of artillery, lobbed upwards at the given yaw, scaled to the owner's damage.
        /// </summary>
        private void FireArtillery(float yaw)
        {
            GameObject owner = controller ? controller.owner : null;
            CharacterBody ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            // Fires nothing without a living owner body or a loaded barrage prefab.
            if (!ownerBody || !JailerSkillsExtra.BarrageProjectile)
            {
                return;
            }

            DamageTypeCombo type = DamageType.Nullify;
            type.damageSource = DamageSource.Special;
            // A random pitch of 45–70°. Cosine on the horizontal and sine on the vertical give a
            // unit vector; for example, 60° gives forward × 0.5 plus up × 0.87.
            float pitch = Random.Range(45f, 70f) * Mathf.Deg2Rad;
            Vector3 direction = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward * Mathf.Cos(pitch)
                + Vector3.up * Mathf.Sin(pitch);

            // Spawns above the centre by 2 plus half the scale, clear of the buried body. The
            // speed is the secondary speed × SpawnedArtillerySpeed × a random 0.7–1.2; the crit
            // comes from the projectile, not a new roll.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = JailerSkillsExtra.BarrageProjectile,
                position = transform.position + Vector3.up * (2f + transform.lossyScale.x * 0.5f),
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = owner,
                damage = ownerBody.damage * JailerPlugin.SecondaryDamage.Value / 100f,
                force = 400f,
                crit = damage && damage.crit,
                damageTypeOverride = type,
                useSpeedOverride = true,
                _speedOverride = JailerPlugin.SecondarySpeed.Value
                    * JailerPlugin.SpawnedArtillerySpeed.Value * Random.Range(0.7f, 1.2f),
            });
        }

        private void FireSeekerFrom(Vector3 direction)
        {
            // Needs both the controller (for owner and proc mask) and ProjectileDamage (for crit),
            // as well as an owner body below.
            if (!controller || !damage)
            {
                return;
            }

            GameObject owner = controller.owner;
            CharacterBody ownerBody = owner ? owner.GetComponent<CharacterBody>() : null;
            if (!ownerBody)
            {
                return;
            }

            DamageTypeCombo type = DamageType.Nullify;
            type.damageSource = DamageSource.Special;

            // Spawns 2 units out along the direction and raised by 1 plus half the scale, so
            // seekers start outside the buried orb.
            JailerHive.FireSeeker(transform.position + direction * 2f + Vector3.up * (1f + transform.lossyScale.x * 0.5f),
                direction,
                owner,
                ownerBody.damage * JailerPlugin.HiveSeekerDamage.Value / 100f,
                damage.crit,
                type,
                controller.procChainMask);
        }
    }
}
