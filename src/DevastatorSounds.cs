/*
 * Reads three cannon sound names from the base game's state definitions into static fields, once,
 * on first use. PlayAt sounds a one-shot at a fixed point through a temporary object. Callers run
 * LookUp before reading the names; a failed read leaves them null.
 */
using EntityStates.VoidMegaCrab.Weapon;
using RoR2;
using UnityEngine;

namespace VeldaLix
{
    /// <summary>
    /// The Void Reaver's cannon sounds, exactly as the game defines them — read from the game's own
    /// state definitions the first time they're needed.
    /// </summary>
    internal static class DevastatorSounds
    {
        /// <summary>
        /// Set before reading, so a failed lookup is never retried.
        /// </summary>
        private static bool lookedUp;

        public static string Charge;
        public static string Fire;
        public static string WhiteFire;

        public static void LookUp()
        {
            if (lookedUp) return;
            lookedUp = true;

            try
            {
                var charge = new ChargeCrabBlackCannon();
                // Filled from the catalog first so the sound fields carry the game's values.
                EntityStateCatalog.InitializeStateFields(charge);
                Charge = charge.soundName;                // ChargeCrabCannonBase

                var fire = new FireCrabBlackCannon();
                EntityStateCatalog.InitializeStateFields(fire);
                Fire = fire.attackSound;                  // FireCrabCannonBase

                var fireWhite = new FireCrabWhiteCannon();
                EntityStateCatalog.InitializeStateFields(fireWhite);
                WhiteFire = fireWhite.attackSound;        // FireCrabCannonBase
            }
            catch (System.Exception e)
            {
                JailerPlugin.Log.LogWarning("Couldn't read the Devastator's sounds: " + e.Message);
            }

            JailerPlugin.Log.LogDebug($"Devastator cannon sounds: charge '{Charge}', fire '{Fire}'.");
        }

        /// <summary>A one-shot sound at a point — for the departure blast, where nothing is moving to carry it.</summary>
        public static void PlayAt(string sound, Vector3 position)
        {
            // A null or empty name, as after a failed lookup, plays nothing.
            if (string.IsNullOrEmpty(sound)) return;

            // A fresh object placed at the point gives the sound a position that does not follow
            // the body.
            var emitter = new GameObject("VeldaLixSoundEmitter");
            emitter.transform.position = position;
            Util.PlaySound(sound, emitter);
            // Kept around long enough for the sound to play out.
            Object.Destroy(emitter, 5f);
        }
    }
}
