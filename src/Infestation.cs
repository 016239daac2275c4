/*
 * Tracks the latches on one victim, and does all of it on the server. Each AddLatch appends one
 * entry with its own expiry. FixedUpdate hatches expired entries one at a time and deals a
 * half-second damage tick for every live entry. HatchAll empties the list when the victim dies.
 * After every change, the victim's debuff count is set to the number of entries.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// The state a victim carries once at least one lance is latched to it. Each latch deals damage
    /// every tick until it expires, then may hatch a barnacle under the victim.
    ///
    /// One entry per lance rather than one shared timer, so a stream of overlapping lances pays out a
    /// stream of barnacles.
    /// </summary>
    public class Infestation : MonoBehaviour
    {
        /// <summary>
        /// owner is the body credited with the tick damage and the hatch; expiresAt is a Time.time
        /// value.
        /// </summary>
        private struct Latch
        {
            public CharacterBody owner;
            public float expiresAt;
        }

        private readonly List<Latch> latches = new List<Latch>();
        private CharacterBody body;
        private float tickTimer;
        /// <summary>
        /// Set by HatchAll so that a death pays out only once.
        /// </summary>
        private bool hatched;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        public void AddLatch(CharacterBody owner)
        {
            // Every call adds an independent entry, so two lances that hit a second apart also
            // expire a second apart.
            latches.Add(new Latch { owner = owner, expiresAt = Time.time + JailerPlugin.VolleyDuration.Value });
            UpdateBuff();
        }

        private void FixedUpdate()
        {
            // After the victim dies nothing ticks or expires here; the remaining entries are left
            // for HatchAll.
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive)
                return;

            var removed = false;
            // Walking backwards lets RemoveAt drop entries without skipping the one that shifts
            // into the freed slot.
            for (var i = latches.Count - 1; i >= 0; i--)
            {
                if (latches[i].owner && Time.time < latches[i].expiresAt)
                    continue;
                // An expired entry with a living owner hatches at index 0, right under the victim.
                // An entry whose owner is gone is dropped without hatching.
                if (latches[i].owner) HatchOne(latches[i].owner, body, 0); // its own barnacle, dropped under it
                latches.RemoveAt(i);
                removed = true;
            }

            if (removed)
                UpdateBuff();
            if (latches.Count == 0)
                return;

            // The timer starts at zero, so the first tick lands on the first frame that has
            // latches. Adding 0.5 instead of resetting carries any overshoot into the next
            // interval.
            tickTimer -= Time.fixedDeltaTime;
            if (tickTimer > 0f)
                return;
            tickTimer += 0.5f;

            // The loop runs over a copy because a killing tick can reach HatchAll through the
            // death event, and HatchAll clears the list. The alive check then keeps the remaining
            // latches from hitting a corpse.
            foreach (var latch in latches.ToArray())
            {
                if (!latch.owner || !body.healthComponent.alive)
                    continue;

                // Each latch ticks on its own. With owner damage 12 and VolleyDotPerSecond 50, one
                // tick deals 12 × 50 / 100 × 0.5 = 3, or 6 per second per latch, with a 0.1 proc
                // coefficient.
                DamageTypeCombo damageType = DamageType.DoT;
                damageType.damageSource = DamageSource.Special;

                // the configured value is percent of damage per second; a tick is half a second
                body.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = latch.owner.gameObject,
                    inflictor = latch.owner.gameObject,
                    damage = latch.owner.damage * JailerPlugin.VolleyDotPerSecond.Value / 100f * 0.5f,
                    crit = false,
                    position = body.corePosition,
                    procCoefficient = 0.1f,
                    damageColorIndex = DamageColorIndex.Poison,
                    damageType = damageType,
                });
            }
        }

        private void UpdateBuff()
        {
            // Sets an absolute count rather than adding or removing stacks, so after HatchAll
            // empties the list it also clears the debuff.
            if (body && JailerVolley.InfestedBuff)
                body.SetBuffCount(JailerVolley.InfestedBuff.buffIndex, latches.Count);
        }

        /// <summary>
        /// The victim is dead: one hatch attempt per latch, spread around the body. Runs only once.
        /// </summary>
        public void HatchAll(CharacterBody victim)
        {
            if (hatched || !NetworkServer.active)
                return;
            hatched = true;

            // latches whose owner is gone hatch nothing
            latches.RemoveAll(l => !l.owner);
            // Ownerless entries are removed first, so the remaining indexes run 0, 1, 2 and the
            // first kept latch is the one placed under the body.
            for (var i = 0; i < latches.Count; i++)
                HatchOne(latches[i].owner, victim, i);
            latches.Clear();
            UpdateBuff();
        }

        /// <summary>
        /// One latch's barnacle. The first lands right under the victim; later ones land on a ring
        /// further out so a stack hatching at once spreads over the ground.
        /// </summary>
        private static void HatchOne(CharacterBody owner, CharacterBody victim, int index)
        {
            if (!NetworkServer.active || !owner || !victim)
                return;

            var foot = victim.footPosition;
            // Index 0 lands within a unit circle around the feet. Index n takes a random direction
            // at a distance between 2 and 3 plus the victim's radius plus n; radius 1 and index 2
            // give 2 to 6 units.
            var ring = index == 0
                ? Random.insideUnitCircle
                : Random.insideUnitCircle.normalized * Random.Range(2f, 3f + victim.radius + index);
            // The probe starts 8 units above the chosen spot and looks 40 units down for terrain.
            // If it finds none, the barnacle sits at the victim's feet facing up.
            var point = foot + new Vector3(ring.x, 8f, ring.y);
            var floor = foot;
            var normal = Vector3.up;
            if (Physics.Raycast(point, Vector3.down, out var hit, 40f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                floor = hit.point;
                normal = hit.normal;
            }

            // only this share of the latches hatch a barnacle at all
            if (Random.value * 100f >= JailerPlugin.VolleyBarnacleChance.Value)
                return;

            // This is reached only when the roll is under VolleyBarnacleChance. With a chance of
            // 25, a random value of 0.2 gives 20 and hatches, while 0.3 gives 30 and hatches
            // nothing.
            BroodHatchery.Hatch(owner, floor, normal, JailerPlugin.SpecialSplatterSize.Value * 0.5f);
        }
    }
}
