/*
 * On a projectile's first server-side impact, it spawns an arrival ring, a screen shake and a
 * splatter. It then sends out a set number of seekers and evenly spread artillery shells, credited
 * to the projectile's owner and reusing its crit roll. A projectile that also carries
 * SingularityEntrench does nothing here.
 */
using RoR2;
using RoR2.Projectile;
using RoR2BepInExPack;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using UnityEngine.AddressableAssets;

namespace VeldaLix
{
    /// <summary>
    /// On impact, shows the arrival effect and a splatter, then pushes out seekers and artillery shells.
    /// </summary>
    public class HatchBarnacleOnImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// seekers and artillery are counts. radius sets the arrival effect's scale, and four times
        /// radius sets the shake's reach.
        /// </summary>
        public int seekers = 2;     // seekers it pushes out on impact
        public int artillery;       // arcing shells it throws around it
        public float radius = 12f;
        public float splatterSize = 3f;

        private bool done;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (done || !NetworkServer.active)
                return;
            // a projectile that entrenches gets no swarm of its own
            if (GetComponent<SingularityEntrench>())
                return;
            // done is set after the entrench check and before the owner check, so an ownerless
            // projectile is spent on its first impact.
            done = true;

            var proj = GetComponent<ProjectileController>();
            var dmg = GetComponent<ProjectileDamage>();
            var go = proj ? proj.owner : null;
            if (!go)
                return;

            var point = impactInfo.estimatedPointOfImpact;
            var hit = impactInfo.collider;
            // Without an impact normal, straight up is used for the seeker push and for the
            // splatter.
            var normal = impactInfo.estimatedImpactNormal == Vector3.zero
                ? Vector3.up
                : impactInfo.estimatedImpactNormal.normalized;
            var onWall = hit && ((1 << hit.gameObject.layer) & LayerIndex.world.mask) != 0;

            // the arrival ring and a ripple shake
            if (JailerSkillsExtra.ArrivalEffect)
                EffectManager.SpawnEffect(JailerSkillsExtra.ArrivalEffect, new EffectData { origin = point, scale = radius }, true);
            ShakeEmitter.CreateSimpleShakeEmitter(point, new Wave { amplitude = 5f, frequency = 20f, cycleOffset = 0f },
                0.5f, radius * 4f, true);

            // off a wall the splatter sits on the wall; otherwise it is dropped onto the floor below
            var floor = point;
            var up = normal;
            // The floor probe starts one unit above the impact and reaches 60 units down. With no
            // terrain below, the splatter stays at the impact point with the impact normal.
            if (!onWall && Physics.Raycast(point + Vector3.up, Vector3.down, out var floorHit, 60f,
                  LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                floor = floorHit.point;
                up = floorHit.normal;
            }

            // Projecting world forward onto the surface gives the splatter a heading that lies in
            // the surface, with its up along the surface normal; world up is projected instead on
            // a wall facing forward or back.
            if (JailerSkillsExtra.Splatter && splatterSize > 0f)
                EffectManager.SpawnEffect(JailerSkillsExtra.Splatter, new EffectData
                {
                    origin = floor,
                    // laid flat on the surface it landed on
                    rotation = Quaternion.LookRotation(JailerHive.SurfaceHeading(up).normalized, up),
                    scale = splatterSize,
                }, true);

            var crit = dmg && dmg.crit;
            // proj is non-null here because go came from it. Its proc chain mask is carried to
            // every seeker.
            var chain = proj.procChainMask;
            // seed a little above the surface so the first spread isn't buried in it
            var origin = point + normal * 1.5f;

            for (var i = 0; i < seekers; i++)
            {
                var dir = JailerHive.RandomDirection();
                // A direction with less than 0.1 along the normal, such as one aimed into a wall,
                // is averaged with the normal so it leaves the surface.
                if (Vector3.Dot(dir, normal) < 0.1f)
                    dir = (dir + normal).normalized; // nothing tries to start behind the surface
                JailerHive.SpecialSeeker(origin, dir, go, crit, chain);
            }

            // Shells go out at even angles with up to 25 degrees of jitter either way, so four
            // shells start near 0, 90, 180 and 270. Max(1, …) only guards the division, because
            // with zero shells the loop never runs.
            for (var i = 0; i < artillery; i++)
                JailerHive.SpecialArtillery(origin + Vector3.up, i * 360f / Mathf.Max(1, artillery) + Random.Range(-25f, 25f), go, crit);
        }
    }
}
