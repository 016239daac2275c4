/*
 * Reads the base game's blink range, timings, blast radius and sounds once into static fields. If
 * a read fails, built-in defaults stay in place. Range and Radius then pick between the config
 * value and the game's own. AimVoidStep runs on the authority: each frame it casts the aim ray at
 * world geometry, settles on level ground within reach and moves a ring there. When the button is
 * released or the aim time runs out, it hands the point to VoidStepTeleport, or returns to the
 * main state if no ground was found.
 */
using BepInEx.Configuration;
using EntityStates;
using EntityStates.FalseSon;
using EntityStates.VoidSurvivor;
using HG;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>The numbers and sounds of the base game's blink skill (EntityStates.FalseSon), read from this game's data.</summary>
    internal static class MeridianNumbers
    {
        /// <summary>
        /// Set before the reads, so LookUp's body runs at most once even when it throws; after a
        /// failure every later call returns at once and the defaults stay.
        /// </summary>
        private static bool lookedUp;

        /// <summary>
        /// These defaults stand whenever LookUp fails or the game's field reads zero or less.
        /// </summary>
        public static float MaxDistance = 60f;          // how far the aim can reach
        public static float MaxAimTime = 3f;            // how long you may stand aiming
        public static float VanishDelay = 0.2f;         // time before the teleport
        public static float ReappearDelay = 0.2f;       // time before reappearing
        public static float BlastRadius = 10f;          // the whirlwind on each side

        /// <summary>The blink's own sounds: the vanish sound and the reappear sound.</summary>
        public static string BeginSound;
        /// <summary>
        /// Both stay null when the read fails; every caller checks IsNullOrEmpty before playing
        /// them.
        /// </summary>
        public static string EndSound;

        /// <summary>
        /// Cheap to call on every state entry, since only the first call reads anything.
        /// </summary>
        public static void LookUp()
        {
            if (lookedUp) return;
            lookedUp = true;

            try
            {
                var aim = new MeridiansWillAim();
                // InitializeStateFields fills the fresh state's fields from the catalog's
                // configuration; without it the reads would see only the constructor's values.
                EntityStateCatalog.InitializeStateFields(aim);
                // Only positive values replace a default, so a zero or unset field leaves the
                // fallback in place.
                if (aim.maxDistanceForIndicator > 0f) MaxDistance = aim.maxDistanceForIndicator;
                if (aim.maxDuration > 0f) MaxAimTime = aim.maxDuration;

                var teleport = new MeridiansWillTeleport();
                EntityStateCatalog.InitializeStateFields(teleport);
                if (teleport.teleportDelayDuration > 0f) VanishDelay = teleport.teleportDelayDuration;
                if (teleport.endTeleportDelayDuration > 0f) ReappearDelay = teleport.endTeleportDelayDuration;
                if (teleport.blastRadius > 0f) BlastRadius = teleport.blastRadius;

                // The blink's sounds are plain fields on VoidBlinkBase, so we can read them straight off the state.
                var vanish = new VoidBlinkBase.VoidBlinkDown();
                EntityStateCatalog.InitializeStateFields(vanish);
                BeginSound = vanish.beginSoundString;
                EndSound = vanish.endSoundString;
            }
            catch (System.Exception e)
            {
                // Fields read before the exception keep their game values; the rest keep their
                // defaults.
                JailerPlugin.Log.LogWarning("Couldn't read Meridian's Will: " + e.Message);
            }

            JailerPlugin.Log.LogDebug($"Meridian's Will: range {MaxDistance}m, max aim {MaxAimTime}s, vanish {VanishDelay}s, reappear {ReappearDelay}s, blast radius {BlastRadius}m. Blink sounds: '{BeginSound}', '{EndSound}'.");
        }

        /// <summary>The range the step uses: the config value, or the game's own when the config is zeroed.</summary>
        public static float Range => JailerPlugin.UtilityRange.Value > 0f ? JailerPlugin.UtilityRange.Value : MaxDistance;

        /// <summary>The whirlwind each side raises (the config value, or the game's own).</summary>
        public static float Radius => JailerPlugin.UtilityBlastRadius.Value > 0f ? JailerPlugin.UtilityBlastRadius.Value : BlastRadius;
    }

    /// <summary>
    /// The step's aiming — a landing ring on the ground where the aim meets it, within reach.
    /// </summary>
    public class AimVoidStep : BaseSkillState
    {
        private GameObject indicator;
        private Vector3 target;
        private bool hasTarget;

        public override void OnEnter()
        {
            base.OnEnter();
            MeridianNumbers.LookUp();

            // Only the authority draws the indicator from its own aim, sized to the whirlwind it drops.
            if (isAuthority && JailerSkillsExtra.StepIndicator)
            {
                indicator = Object.Instantiate(JailerSkillsExtra.StepIndicator);
                // The ring's local scale is set to the blast radius on every axis, e.g. 10 for a
                // 10-unit whirlwind.
                indicator.transform.localScale = Vector3.one * MeridianNumbers.Radius;
            }

            // Run once here so hasTarget is already decided if the first FixedUpdate finds the
            // button released.
            UpdateTarget();
        }

        public override void Update()
        {
            base.Update();
            UpdateTarget();
        }

        /// <summary>Where the aim ray meets the ground, within reach — and the ring follows.</summary>
        private void UpdateTarget()
        {
            // Only the authority picks a point; other copies leave target unset, and the teleport
            // state receives it through serialization.
            if (!isAuthority) return;

            var aim = GetAimRay();
            float range = MeridianNumbers.Range;

            Vector3 point;
            Vector3 normal = Vector3.up;
            bool surface = false;
            // Where the beam strikes — what you're aiming for, and what counts as being in reach.
            if (Physics.Raycast(aim, out var hit, range, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                point = hit.point;
                normal = hit.normal;
                // A unit normal's y is the cosine of its tilt from vertical, so 0.5 accepts slopes
                // up to 60 degrees; anything steeper counts as a wall.
                surface = normal.y >= 0.5f;
            }
            else
            {
                // A miss puts the point in mid-air at full range with normal still up, so the drop
                // below starts one unit above it.
                point = aim.GetPoint(range);
            }

            // A wall has no level ground of its own — drop a ray through it to find the floor beneath.
            if (!surface)
            {
                // The probe starts one unit out from the struck face, along its normal, so it does
                // not begin inside the wall, and searches 200 units straight down.
                if (Physics.Raycast(point + normal * 1f, Vector3.down, out var under, 200f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    point = under.point;
                    normal = under.normal;
                }
                else
                {
                    // No floor within 200 units: no target and the ring is hidden, so a release
                    // now ends the skill with no step.
                    hasTarget = false;
                    if (indicator) indicator.SetActive(false);
                    return;
                }
            }

            target = point;
            hasTarget = true;
            if (indicator)
            {
                indicator.SetActive(true);
                indicator.transform.position = point;
                // Tilts the ring to lie flat on the ground found.
                indicator.transform.up = normal;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;

            // Still aiming while the button is held, and for no longer than the beam allows.
            if (!inputBank || !inputBank.skill3.down || fixedAge >= MeridianNumbers.MaxAimTime)
            {
                // The last valid point goes to the teleport state; if the ground probe failed on
                // the latest update, the skill ends with no step.
                if (hasTarget) outer.SetNextState(new VoidStepTeleport { target = target });
                else outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // The ring only exists on the authority, so other copies skip this.
            if (indicator) EntityState.Destroy(indicator);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
