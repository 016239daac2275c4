/*
 * Runs the server-side logic of the seed projectiles. VoidGarden keeps one live garden per owner.
 * Every half second it hits enemies in a blast and heals the owner, and it hatches barnacles that
 * BarnacleDecay wears down once the garden collapses. EssenceSeed instances register in a static
 * list, so OnCharacterDeath can find every seed in range of an enemy death, cut its countdown and
 * send an EssenceFlight projectile to it. EssenceFlight moves without physics and calls Swallow on
 * arrival. When a seed's countdown runs out it waits a short delay, calls JailerSeeds.HatchBig on
 * nearby ground and destroys itself.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    // Garden lingers where it lands, hurting enemies, healing its owner and hatching barnacles
    public class VoidGarden : MonoBehaviour
    {
        /// <summary>
        /// Shared across all gardens and keyed by owner body, so a new garden can find and collapse
        /// the owner's previous one. Entries are removed in OnDestroy only while they still point
        /// at that garden.
        /// </summary>
        private static readonly Dictionary<CharacterBody, VoidGarden> current = new Dictionary<CharacterBody, VoidGarden>();
        /// <summary>
        /// Barnacles hatched by this garden. Dead or missing entries are pruned before each hatch,
        /// so the count only covers live ones.
        /// </summary>
        private readonly List<CharacterMaster> barnacles = new List<CharacterMaster>();

        private ProjectileController controller;
        private CharacterBody owner;
        /// <summary>
        /// tickTimer starts at zero, so the first damage and heal pulse fires on the first tick
        /// after the delay. hatchTimer is set in Start.
        /// </summary>
        private float age, tickTimer, hatchTimer;
        private bool collapsed, announced;

        private void Start()
        {
            controller = GetComponent<ProjectileController>();
            // Everything past this point runs on the server only. On clients owner stays null, so
            // FixedUpdate does nothing there.
            if (!NetworkServer.active) return;
            owner = controller && controller.owner ? controller.owner.GetComponent<CharacterBody>() : null;
            if (!owner) return;

            // only one live garden at a time
            VoidGarden previous;
            // previous != this guards against a garden collapsing itself if it is already stored
            // for this owner.
            if (current.TryGetValue(owner, out previous) && previous && previous != this)
                previous.Collapse();
            current[owner] = this;

            // The countdown only runs once the arming delay is over, so the first hatch comes after
            // the delay plus one random interval. Later hatches use only the random interval.
            hatchTimer = Random.Range(JailerPlugin.GardenHatchMin.Value, JailerPlugin.GardenHatchMax.Value);
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || collapsed || !owner) return;
            age += Time.fixedDeltaTime;
            // The garden stays idle until GardenDelay has passed. The announcement, damage, heal
            // and hatch countdown all start after that.
            if (age < JailerPlugin.GardenDelay.Value) return;

            float r = JailerPlugin.GardenRadius.Value;
            // Plays the arrival effects and the camera shake once, on the first tick after the
            // delay.
            if (!announced)
            {
                announced = true;
                JailerHive.Pulse(JailerHive.EntrenchEffect, transform.position, r * 0.5f);
                JailerHive.Pulse(JailerSkillsExtra.ArrivalEffect,   transform.position, r * 0.6f);
                JailerHive.Pulse(JailerSkillsExtra.ReadyFlare,      transform.position, r * 0.4f);
                JailerHive.Pulse(JailerSkillsExtra.BlastEffect,     transform.position, r);
                ShakeEmitter.CreateSimpleShakeEmitter(transform.position,
                    new Wave { amplitude = 6f, frequency = 15f, cycleOffset = 0f }, 0.8f, r * 3f, true);
            }

            tickTimer -= Time.fixedDeltaTime;
            if (tickTimer <= 0f)
            {
                // Adding 0.5 instead of resetting to 0.5 keeps the half-second rhythm even when a
                // tick overshoots.
                tickTimer += 0.5f;

                DamageTypeCombo dmg = DamageType.Generic;
                dmg.damageSource = DamageSource.Special;

                // Each blast deals half the per-second percentage, since ticks are 0.5 s apart.
                // For example, owner damage 12 and GardenDamagePerSecond 200 give 12 × 200 / 100 ×
                // 0.5 = 12 per tick, or 24 per second. There is no falloff, so the whole radius
                // takes full damage.
                new BlastAttack
                {
                    attacker = owner.gameObject,
                    inflictor = gameObject,
                    teamIndex = owner.teamComponent.teamIndex,
                    position = transform.position,
                    radius = r,
                    baseDamage = owner.damage * JailerPlugin.GardenDamagePerSecond.Value / 100f * 0.5f,
                    baseForce = 0f,
                    crit = false,
                    procCoefficient = 0.1f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    damageColorIndex = DamageColorIndex.Void,
                    damageType = dmg,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();

                // The owner is healed only while alive and with its core inside the garden radius.
                // A heal percentage of 4 per second gives 2% of max health per tick.
                if (owner.healthComponent && owner.healthComponent.alive &&
                    (owner.corePosition - transform.position).sqrMagnitude <= r * r)
                    owner.healthComponent.HealFraction(JailerPlugin.GardenHealPerSecond.Value / 100f * 0.5f, default(ProcChainMask));
            }

            hatchTimer -= Time.fixedDeltaTime;
            if (hatchTimer <= 0f)
            {
                // Each hatch is followed by a fresh random interval between GardenHatchMin and
                // GardenHatchMax.
                hatchTimer = Random.Range(JailerPlugin.GardenHatchMin.Value, JailerPlugin.GardenHatchMax.Value);
                // Barnacles whose master is gone or whose body has died no longer count toward the
                // cap.
                barnacles.RemoveAll(b => !b || !b.GetBody());

                // When the cap is reached this hatch is skipped, but the timer has already been
                // reset, so the next try comes after another full interval.
                if (barnacles.Count < JailerPlugin.GardenMaxBarnacles.Value)
                {
                    Vector3 spot, normal;
                    // The spot is looked for within 85% of the radius, so new barnacles appear
                    // inside the damage zone.
                    JailerSeeds.GroundNear(transform.position, r * 0.85f, out spot, out normal);
                    // A null result from Hatch is not stored.
                    CharacterMaster b = BroodHatchery.Hatch(owner, spot, normal, JailerPlugin.SpecialSplatterSize.Value * 0.5f);
                    if (b) barnacles.Add(b);
                }
            }
        }

        // Ends the garden and leaves its barnacles to decay
        public void Collapse()
        {
            // The collapsed flag makes repeat calls harmless and stops FixedUpdate from doing
            // anything before the destroy takes effect.
            if (collapsed) return;
            collapsed = true;
            foreach (CharacterMaster m in barnacles)
            {
                CharacterBody b = m ? m.GetBody() : null;
                // The check stops a barnacle from getting a second decay component.
                if (b && !b.GetComponent<BarnacleDecay>())
                    b.gameObject.AddComponent<BarnacleDecay>();
            }
            barnacles.Clear();
            JailerHive.Pulse(JailerSkillsExtra.BlastEffect, transform.position, 6f);
            Object.Destroy(gameObject);
        }

        /// <summary>
        /// The entry is removed only if it still points to this garden, so a newer garden that
        /// replaced it keeps its place. An owner body destroyed first still has its entry removed.
        /// </summary>
        private void OnDestroy()
        {
            VoidGarden g;
            if (owner is not null && current.TryGetValue(owner, out g) && g == this) current.Remove(owner);
        }
    }

    /// <summary>
    /// Added to barnacles left behind by a collapsed garden. On the server it deals a share of
    /// their full combined health every quarter second until they die.
    /// </summary>
    public class BarnacleDecay : MonoBehaviour
    {
        private CharacterBody body;
        private float timer;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void FixedUpdate()
        {
            // Decay stops as soon as the body is dead, so no damage is dealt to a corpse.
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive)
                return;

            timer -= Time.fixedDeltaTime;
            if (timer > 0f) return;
            // timer starts at zero, so the first hit lands on the first server tick. After that
            // one lands every 0.25 s.
            timer += 0.25f;

            // For example, full combined health 400 and GardenDecayPerSecond 10 give 400 × 10 /
            // 100 × 0.25 = 10 per tick, which is 10% of health per second. The flags skip armor
            // and one-shot protection, and with no attacker and a proc coefficient of 0 the hits
            // trigger nothing.
            body.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = null,
                inflictor = gameObject,
                damage = body.healthComponent.fullCombinedHealth * JailerPlugin.GardenDecayPerSecond.Value / 100f * 0.25f,
                position = body.corePosition,
                procCoefficient = 0f,
                damageColorIndex = DamageColorIndex.Void,
                damageType = DamageType.BypassArmor | DamageType.BypassOneShotProtection | DamageType.Silent
            });
        }
    }

    // Each enemy that dies near the seed shortens its hatch time and sends essence flying
    // to it. When the time runs out the seed hatches a big barnacle.
    public class EssenceSeed : MonoBehaviour
    {
        /// <summary>
        /// All live seeds, so the static death handler can reach them. A seed is added only when
        /// its owner resolved on the server, and it removes itself in OnDestroy.
        /// </summary>
        private static readonly List<EssenceSeed> seeds = new List<EssenceSeed>();

        private ProjectileController controller;
        private CharacterBody owner;
        /// <summary>
        /// Holds seconds left before hatching. Each kill takes off BroodSeedTimePerKill, and time
        /// passing takes off the rest.
        /// </summary>
        private float remaining = -1f;
        private bool hatching;
        private float hatchAt;

        private void Start()
        {
            controller = GetComponent<ProjectileController>();
            if (!NetworkServer.active) return;

            owner = controller && controller.owner ? controller.owner.GetComponent<CharacterBody>() : null;
            if (owner) seeds.Add(this);

            // The countdown is set even when owner is null, though such a seed is not in the list
            // and its FixedUpdate returns early.
            remaining = JailerPlugin.BroodSeedHatchTime.Value;
        }

        private void OnDestroy()
        {
            seeds.Remove(this);
        }

        /// <summary>
        /// Takes a death report and feeds every seed that is eligible. The server check and the
        /// victimBody check come first, because the position is read from the victim body.
        /// </summary>
        public static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active || !report.victimBody) return;
            Vector3 pos = report.victimBody.corePosition;
            float range = JailerPlugin.BroodSeedRange.Value;

            // The loop runs over a copy of the list, so changes to the list while it runs cannot
            // break it.
            foreach (EssenceSeed seed in seeds.ToArray())
            {
                // Seeds already hatching, or whose owner is gone, ignore further kills.
                if (!seed || seed.hatching || !seed.owner) continue;
                // Deaths on the seed owner's own team do not count.
                if (report.victimTeamIndex == seed.owner.teamComponent.teamIndex) continue;
                // Squared distances avoid a square root. For example, a range of 30 accepts kills
                // within 900 squared units.
                if ((pos - seed.transform.position).sqrMagnitude > range * range) continue;
                seed.Absorb(pos);
            }
        }

        private void Absorb(Vector3 from)
        {
            // remaining may go below zero, and the hatch still starts only once.
            remaining -= JailerPlugin.BroodSeedTimePerKill.Value;
            // The essence projectile is fired from the corpse toward the seed with zero damage.
            // Its target field lets EssenceFlight find the seed.
            if (JailerSeeds.Essence)
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = JailerSeeds.Essence,
                    position = from,
                    rotation = Util.QuaternionSafeLookRotation(transform.position - from),
                    owner = owner ? owner.gameObject : null,
                    damage = 0f,
                    target = gameObject
                });

            // A kill that ends the countdown adds a one-second delay, giving the essence time to
            // fly in before the hatch.
            if (remaining <= 0f) StartHatching(1f);
        }

        private void StartHatching(float delay)
        {
            // Only the first call sets hatchAt, so later kills or the timer cannot push the hatch
            // back.
            if (hatching) return;
            hatching = true;
            hatchAt = Time.time + delay;
        }

        public void Swallow()
        {
            // the flare grows as the seed nears hatching
            float ripeness = 1f - Mathf.Clamp01(remaining / Mathf.Max(1f, JailerPlugin.BroodSeedHatchTime.Value));
            // For example, with a hatch time of 20 and 5 seconds remaining, ripeness is 0.75, giving
            // a flare scale of 6.5. Max(1, …) prevents dividing by zero, and a negative remaining
            // value clamps to the full scale of 8.
            JailerHive.Pulse(JailerSkillsExtra.ReadyFlare, transform.position, Mathf.Lerp(2f, 8f, ripeness));
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !owner) return;

            if (!hatching)
            {
                // Time keeps running down even with no kills, so a seed always hatches within
                // BroodSeedHatchTime.
                remaining -= Time.fixedDeltaTime;
                if (remaining <= 0f) StartHatching(0f);
                return;
            }

            // hatchAt uses Time.time, so the delay set in StartHatching is measured in game time.
            if (Time.time < hatchAt) return;
            // The flag is cleared before hatching, and the object is destroyed straight after, so
            // this branch runs once.
            hatching = false;
            if (owner)
            {
                Vector3 spot, normal;
                JailerSeeds.GroundNear(transform.position, 0.5f, out spot, out normal);
                JailerSeeds.HatchBig(owner, spot, normal);
            }
            Object.Destroy(gameObject);
        }
    }

    // Essence flying back to its seed, one projectile per kill so they arrive one by one
    public class EssenceFlight : MonoBehaviour
    {
        /// <summary>
        /// Comes from the projectile and points to the seed that fired essence toward it.
        /// </summary>
        private ProjectileTargetComponent target;
        private float age;

        private void Start()
        {
            target = GetComponent<ProjectileTargetComponent>();

            Rigidbody body = GetComponent<Rigidbody>();
            // Physics and colliders are turned off so the essence passes through everything, and
            // FixedUpdate moves it by hand.
            if (body) body.isKinematic = true;
            foreach (Collider c in GetComponentsInChildren<Collider>()) c.enabled = false;
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active) return;
            age += Time.fixedDeltaTime;

            Transform t = target ? target.target : null;
            // The essence is destroyed if its seed is gone, for example after hatching, or after 6
            // seconds so none can drift forever.
            if (!t || age > 6f)
            {
                Object.Destroy(gameObject);
                return;
            }

            Vector3 toward = t.position - transform.position;
            float step = JailerPlugin.EssenceSpeed.Value * Time.fixedDeltaTime;
            // It counts as arrived when the next step plus a 0.5 margin would reach the target, so
            // it never overshoots and loops back.
            if (toward.magnitude <= step + 0.5f)
            {
                EssenceSeed seed = t.GetComponent<EssenceSeed>();
                if (seed) seed.Swallow();
                Object.Destroy(gameObject);
                return;
            }

            // The essence moves a fixed EssenceSpeed units per second straight at the seed's
            // current position and faces the way it moves.
            transform.position += toward.normalized * step;
            transform.rotation = Util.QuaternionSafeLookRotation(toward);
        }
    }
}
