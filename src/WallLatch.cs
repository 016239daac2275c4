/*
 * A timer for a lance stuck in terrain: polled every physics step until VolleyDuration has passed,
 * it then makes one server-side hatch roll and destroys itself.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// A lance stuck in terrain rather than in a body. When its time is up it may hatch a barnacle on
    /// the surface, then removes itself.
    /// </summary>
    public class WallLatch : MonoBehaviour
    {
        public CharacterBody owner;
        public Vector3 point;
        public Vector3 normal;
        public float hatchAt;

        /// <summary>
        /// Destroy runs wherever the object exists. The hatch happens only on a server with a
        /// living owner, at VolleyBarnacleChance percent.
        /// </summary>
        private void FixedUpdate()
        {
            if (Time.time < hatchAt)
                return;

            if (NetworkServer.active && owner && Random.value * 100f < JailerPlugin.VolleyBarnacleChance.Value)
                BroodHatchery.Hatch(owner, point, normal, JailerPlugin.SpecialSplatterSize.Value * 0.5f);

            Destroy(gameObject);
        }
    }
}
