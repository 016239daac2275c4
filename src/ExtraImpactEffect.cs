/*
 * Lets a projectile spawn one transmitted effect at its estimated point of impact, on its first
 * hit and on the server only.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// Spawns one authored effect where the projectile hits — once, on the server that owns hits.
    /// </summary>
    public class ExtraImpactEffect : MonoBehaviour, IProjectileImpactBehavior
    {
        public GameObject effectPrefab;
        public float scale = 5f;

        /// <summary>
        /// Latches after the first impact, so later impacts spawn nothing.
        /// </summary>
        private bool done;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (done || !NetworkServer.active || !effectPrefab) return;
            done = true;

            EffectManager.SpawnEffect(effectPrefab, new EffectData
            {
                origin = impactInfo.estimatedPointOfImpact,
                scale = scale,
            }, true);
        }
    }
}
