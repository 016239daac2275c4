/*
 * Holds the projectile prefab and aiming gravity for each charge tier, plus the charge math the
 * charge and fire states share, reading config at call time.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace VeldaLix
{
    /// <summary>
    /// The singularity's charge tiers, and the charge math the charge and fire states share.
    /// </summary>
    internal static class Singularity
    {
        /// <summary>
        /// Indexed by TierIndex and parallel to TierGravity; both are read by index when firing.
        /// </summary>
        public static GameObject[] Tiers;
        public static float[] TierGravity;                 // the gravity each tier's arc is aimed with

        /// <summary>A value between two config endpoints, by a 0..1 fraction.</summary>
        public static float Lerp(ConfigEntry<float> from, ConfigEntry<float> to, float f)
            => Mathf.Lerp(from.Value, to.Value, f);

        /// <summary>How far along the charge is, 0..1 — clamped, so it holds at the end past the maximum.</summary>
        public static float Fraction(float chargeSeconds)
        {
            float min = JailerPlugin.SpecialMinCharge.Value;
            float max = JailerPlugin.SpecialMaxCharge.Value;
            // With min 1 and max 3, a charge of 2 seconds gives 0.5; a max not above min makes any
            // charge full.
            return max > min ? Mathf.Clamp01((chargeSeconds - min) / (max - min)) : 1f;
        }

        /// <summary>Which tier the charge fraction is at.</summary>
        public static int TierIndex(float f)
        {
            // Rounds to the nearest tier: four tiers and f = 0.4 give round(1.2), tier 1.
            return Mathf.Clamp(Mathf.RoundToInt(f * (Tiers.Length - 1)), 0, Tiers.Length - 1);
        }

        /// <summary>The direction raised toward straight up as the charge builds — for the held orb and the firing arc.</summary>
        public static Vector3 Lifted(Vector3 direction, float chargeSeconds)
        {
            float min = JailerPlugin.SpecialLiftStart.Value;
            float max = JailerPlugin.SpecialMaxCharge.Value;
            // Lift starts from its own config point. With MaxLift 30 and half the span reached,
            // the direction turns 15 degrees upward and keeps its length.
            float f = max > min ? Mathf.Clamp01((chargeSeconds - min) / (max - min)) : 0f;

            float degrees = JailerPlugin.SpecialMaxLift.Value * f;
            if (degrees <= 0f) return direction;
            return Vector3.RotateTowards(direction, Vector3.up, degrees * Mathf.Deg2Rad, 0f);
        }
    }
}
