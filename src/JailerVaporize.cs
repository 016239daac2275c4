/*
 * Wraps HealthComponent damage handling. Before the original runs, a server checks whether the hit
 * comes from VeldaLixBody through an inflictor carrying SingularityMarker, and whether it is
 * estimated to kill an ordinary enemy that can be damaged. If so, it adds the void death flag, and
 * after the original runs it plays the void execute effect if the victim did die. The body index
 * is resolved after load, so nothing vaporizes before then.
 */
using RoR2;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// A heavy hit from the character that will kill an ordinary enemy vaporizes it instead, with the
    /// void execute effect.
    /// </summary>
    internal static class JailerVaporize
    {
        private static GameObject executeEffect;
        private static BodyIndex jailerIndex = BodyIndex.None;

        public static void Init()
        {
            executeEffect = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC1_CritGlassesVoid.CritGlassesVoidExecuteEffect_prefab).WaitForCompletion();

            RoR2Application.onLoad += () => jailerIndex = BodyCatalog.FindBodyIndex("VeldaLixBody");

            On.RoR2.HealthComponent.TakeDamageProcess += (orig, self, damageInfo) =>
            {
                // The decision is made before orig because orig changes the health it reads. The
                // effect waits until afterwards so it shows only for a death that actually
                // happened.
                var vaporize = false;
                if (NetworkServer.active && JailerPlugin.VaporizeKills.Value && IsJailerHeavyHit(damageInfo) && WillKill(self, damageInfo))
                {
                    damageInfo.damageType |= DamageType.VoidDeath;
                    vaporize = true;
                }

                orig(self, damageInfo);

                if (vaporize && self && !self.alive && executeEffect && self.body)
                    EffectManager.SpawnEffect(executeEffect, new EffectData
                    {
                        origin = self.body.corePosition,
                        scale = self.body.radius,
                    }, true);
            };
        }

        private static bool IsJailerHeavyHit(DamageInfo damageInfo)
        {
            // BodyIndex.None means either the body was not found or the catalog has not loaded
            // yet.
            if (jailerIndex == BodyIndex.None || !damageInfo.attacker)
                return false;

            var attacker = damageInfo.attacker.GetComponent<CharacterBody>();
            if (!attacker || attacker.bodyIndex != jailerIndex)
                return false;

            return damageInfo.inflictor && damageInfo.inflictor.GetComponent<SingularityMarker>();
        }

        private static bool WillKill(HealthComponent victim, DamageInfo damageInfo)
        {
            if (!victim || !victim.alive || !victim.body)
                return false;

            var body = victim.body;
            // Champions, player-controlled bodies, god mode and the two invulnerability buffs are
            // never vaporized.
            if (body.isChampion || body.isPlayerControlled)
                return false;
            if (victim.godMode || body.HasBuff(RoR2Content.Buffs.Immune) || body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                return false;

            var damage = damageInfo.damage;
            // A crit uses the attacker's crit multiplier, or 2 when there is no attacker body, so
            // 100 damage becomes 200.
            if (damageInfo.crit && damageInfo.attacker)
            {
                var attacker = damageInfo.attacker.GetComponent<CharacterBody>();
                damage *= attacker ? attacker.critMultiplier : 2f;
            }

            var armor = body.armor;
            // With 20 armor, 200 damage becomes 200 × 100 / 120 ≈ 167. Negative armor of −20
            // multiplies instead by 2 − 100 / 120 ≈ 1.17.
            damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            // The hit counts as killing when the adjusted damage reaches combinedHealth, which
            // already holds the barrier.
            return damage >= victim.combinedHealth;
        }
    }
}
