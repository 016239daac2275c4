/*
 * Adds a barnacle roll to an exploding projectile. On the server, an explosion that hit at least
 * one target and carries the Secondary damage source rolls SecondaryBarnacleChance percent. On
 * success it hatches a barnacle for the projectile's owner on the ground below.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// On an exploding secondary projectile: when the blast hits anything, it may hatch a barnacle on
    /// the ground below it.
    /// </summary>
    public class ArtilleryBroodChance : MonoBehaviour
    {
        private void Awake()
        {
            // Subscribes once when the projectile spawns; without a ProjectileImpactExplosion the
            // component does nothing.
            var explosion = GetComponent<ProjectileImpactExplosion>();
            if (explosion)
                explosion.OnProjectileExplosion += OnExplosion;
        }

        private void OnExplosion(BlastAttack blast, BlastAttack.Result result)
        {
            if (!NetworkServer.active || result.hitCount <= 0)
                return;
            // The bitwise test counts any blast whose damage source includes the Secondary flag.
            if ((blast.damageType.damageSource & DamageSource.Secondary) == 0)
                return;
            if (Random.value * 100f >= JailerPlugin.SecondaryBarnacleChance.Value)
                return;

            var proj = GetComponent<ProjectileController>();
            var owner = proj && proj.owner ? proj.owner.GetComponent<CharacterBody>() : null;
            if (!owner)
                return;

            var floor = blast.position;
            var normal = Vector3.up;
            // The probe starts 2 units above the blast and reaches 40 units down. With no ground
            // below, the barnacle goes at the blast point facing up.
            if (Physics.Raycast(blast.position + Vector3.up * 2f, Vector3.down, out var hit, 40f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                floor = hit.point;
                normal = hit.normal;
            }

            BroodHatchery.Hatch(owner, floor, normal, JailerPlugin.SpecialSplatterSize.Value * 0.5f);
        }
    }
}
