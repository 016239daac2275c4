/*
 * Stand-in for the game's damage types and area attacks (RoR2). A BlastAttack hits each live
 * hurtbox of another team whose sphere reaches into its radius, once per body, and returns the hit
 * count; a SphereSearch finds hurtboxes the same way and filters and orders them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1u << 0,
        BypassArmor = 1u << 1,
        BypassOneShotProtection = 1u << 2,
        Silent = 1u << 3,
        DoT = 1u << 4,
        Nullify = 1u << 5,
        VoidDeath = 1u << 6,
    }

    [Flags]
    public enum DamageSource
    {
        NoneSpecified = 0,
        Primary = 1 << 0,
        Secondary = 1 << 1,
        Utility = 1 << 2,
        Special = 1 << 3,
    }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo { damageType = DamageType.Generic, damageSource = DamageSource.Special };

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo { damageType = damageType };
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) => new DamageTypeCombo { damageType = a.damageType | b, damageSource = a.damageSource };
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) => new DamageTypeCombo { damageType = a.damageType | b.damageType, damageSource = a.damageSource | b.damageSource };
        public override string ToString() => $"{damageType}/{damageSource}";
    }

    public enum DamageColorIndex { Default, Poison, Void }
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    /// <summary>Carried along unchanged: no procs run in the stand-in.</summary>
    public struct ProcChainMask { }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit;
        public Vector3 position;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public class BlastAttack
    {
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit;
        public ProcChainMask procChainMask;
        public FalloffModel falloffModel;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;

        public enum FalloffModel { None, Linear, SweetSpot }

        public struct Result
        {
            public int hitCount;
        }

        /// <summary>
        /// This stub never applies baseForce, unlike the game, whose blast also pushes the bodies
        /// it hits as well as damaging them.
        /// </summary>
        public Result Fire()
        {
            var victims = Hurtboxes.Within(position, radius)
                .Where(h => h.teamIndex != teamIndex && !(attackerFiltering == AttackerFiltering.NeverHitSelf && h.healthComponent.gameObject == attacker))
                .Select(h => h.healthComponent).Distinct().ToList();
            Host.Record("blast", Host.Clean(inflictor ? inflictor.name : attacker ? attacker.name : "?"), ("radius", radius), ("damage", baseDamage), ("hits", victims.Count), ("at", position));
            foreach (var victim in victims)
            {
                float falloff = falloffModel == FalloffModel.None ? 1f
                    : Mathf.Clamp(1f - Vector3.Distance(victim.body.corePosition, position) / Mathf.Max(0.01f, radius), 0.25f, 1f);
                victim.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = position,
                    procCoefficient = procCoefficient,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                });
            }
            return new Result { hitCount = victims.Count };
        }
    }

    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public int mask;
        /// <summary>
        /// queryTriggerInteraction is ignored in this stub, which matches hurtboxes only by layer
        /// mask and distance, while the game passes it to its physics sphere overlap.
        /// </summary>
        public QueryTriggerInteraction queryTriggerInteraction;
        private List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            candidates = Hurtboxes.Within(origin, radius).Where(h => (mask & (1 << h.gameObject.layer)) != 0).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(h => !teamMask.HasTeam(h.teamIndex));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
            return this;
        }

        public SphereSearch OrderCandidatesByDistance()
        {
            candidates = candidates.OrderBy(h => (h.transform.position - origin).sqrMagnitude).ToList();
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
    }

    internal static class Hurtboxes
    {
        /// <summary>Live hurtboxes whose sphere reaches within radius of the point.</summary>
        public static IEnumerable<HurtBox> Within(Vector3 point, float radius) => Host.Colliders.ToArray()
            .Where(Host.Solid)
            .Select(c => c.GetComponent<HurtBox>())
            .Where(h => h && Vector3.Distance(h.transform.position, point) - h.Radius <= radius);
    }
}
