/*
 * Shows a purple point light that warns how far a projectile will reach once it comes to rest.
 * Start adds a disabled light. Update measures how far the object moved since the last frame,
 * waits until it has moved once and then stayed still for 0.15 s, and from then on ramps the
 * light's brightness, pulse rate and range over EntrenchTime. Because glowingFor never resets, the
 * glow keeps running even if the object moves again.
 */
using EntityStates;
using RoR2.Networking;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace VeldaLix
{
    /// <summary>
    /// The Singularity's radius, as a light that is growing while it charges its entrenchment.
    ///
    /// It only shows once the Singularity has stopped moving. During the flight there is nothing to
    /// tell the player how big it is going to be; while it hangs somewhere to dig in, they can read
    /// exactly how much of the ground it is about to cover. The light then holds for the whole
    /// time it stays entrenched, brightening towards the burst so the moment is clear too.
    /// </summary>
    public class EntrenchGlow : MonoBehaviour
    {
        public float radius = 30f;

        private Light glow;
        private Vector3 lastPosition;
        private float stillFor;
        private float glowingFor;
        private bool moved;

        private void Start()
        {
            // Added at runtime, so the light only exists after Start runs; Update bails until
            // then.
            glow = gameObject.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = new Color(0.7f, 0.35f, 1f);
            glow.intensity = 0f;
            glow.range = radius;
            glow.shadows = LightShadows.None;
            glow.enabled = false;
            lastPosition = transform.position;
        }

        private void Update()
        {
            if (!glow)
            {
                return;
            }

            // This is distance per frame, not per second, so the thresholds below depend on frame
            // rate.
            float frameDistance = (transform.position - lastPosition).magnitude;
            lastPosition = transform.position;

            if (frameDistance > 0.05f)
            {
                moved = true;
            }
            // A projectile that spawns already still never glows until it has moved more than 0.05
            // in one frame.
            if (!moved)
            {
                return;
            }

            // Movement between 0.01 and 0.05 per frame resets the still timer without counting as
            // fresh movement.
            stillFor = frameDistance < 0.01f ? stillFor + Time.deltaTime : 0f;

            // Wait a moment before the build-up: a Singularity that hangs in the air for a frame
            // as it is lobbed, or slows to a stop an inch short of the point, should not flicker.
            if (stillFor < 0.15f && glowingFor <= 0f)
            {
                return;
            }

            glowingFor += Time.deltaTime;
            float progress = Mathf.Clamp01(glowingFor / Mathf.Max(0.1f, JailerPlugin.EntrenchTime.Value));

            // The pulse tightens as it approaches the burst, so it reads as a warning rather than
            // just a brighter version of the same thing.
            float pulse = 1f + 0.15f * Mathf.Sin(glowingFor * Mathf.Lerp(6f, 30f, progress));

            glow.enabled = true;
            // The squared progress keeps it dim early on. For example, progress 0.5 gives 11.5
            // before the pulse, and 1 gives 40.
            glow.intensity = Mathf.Lerp(2f, 40f, progress * progress) * pulse;
            // The range grows from half to twice the radius, so 15 to 60 at radius 30.
            glow.range = Mathf.Lerp(radius * 0.5f, radius * 2f, progress);
        }
    }
}
