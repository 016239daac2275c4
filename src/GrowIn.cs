/*
 * Hides an object by setting its scale to zero when it starts, then grows it back to the scale it
 * started with over duration seconds, using a SmoothStep ease-in and ease-out.
 */
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    // Swells in from nothing to its full scale over the duration
    public class GrowIn : MonoBehaviour
    {
        public float duration = 0.5f;

        private Vector3 fullScale;
        private float age;

        private void Start()
        {
            fullScale = transform.localScale;
            transform.localScale = Vector3.zero;
        }

        private void Update()
        {
            if (age >= duration) return;
            age += Time.deltaTime;
            // Clamp01 caps the ratio at 1, so the last frame lands exactly on fullScale even if
            // age overshoots duration. For example, with duration 0.5 and age 0.25 the ratio is
            // 0.5 and SmoothStep gives half scale.
            transform.localScale = fullScale * Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / duration));
        }
    }
}
