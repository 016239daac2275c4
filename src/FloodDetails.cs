/*
 * Reads the muzzle flash of Void Fiend's charged Flood shot from the base game's state definition
 * into a static field, once, the first time it is read. A failed read leaves it null.
 */
using EntityStates.VoidSurvivor.Weapon;
using RoR2;
using UnityEngine;

namespace VeldaLix
{
    /// <summary>
    /// The flash of Void Fiend's charged Flood shot, exactly as the game defines it — read from the
    /// game's own state definition the first time it's needed.
    /// </summary>
    internal static class FloodDetails
    {
        /// <summary>
        /// Set before reading, so a failed lookup is never retried.
        /// </summary>
        private static bool lookedUp;
        private static GameObject muzzleFlash;

        /// <summary>Looked up on the first read, so callers need no LookUp of their own.</summary>
        public static GameObject MuzzleFlash
        {
            get
            {
                LookUp();
                return muzzleFlash;
            }
        }

        private static void LookUp()
        {
            if (lookedUp) return;
            lookedUp = true;

            try
            {
                var fire = new FireMegaBlasterBig();
                // Filled from the catalog first so the field carries the game's value.
                EntityStateCatalog.InitializeStateFields(fire);
                muzzleFlash = fire.muzzleflashEffectPrefab;
            }
            catch (System.Exception e)
            {
                JailerPlugin.Log.LogWarning("Couldn't read the Flood shot's muzzle flash: " + e.Message);
            }

            JailerPlugin.Log.LogDebug($"Flood muzzle flash: '{(muzzleFlash ? muzzleFlash.name : null)}'.");
        }
    }
}
