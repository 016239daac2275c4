/*
 * Shared aiming math for the attack states. Every helper starts from the state's aim ray, and
 * GetAimPoint turns that ray into a world point by taking the nearest hit that isn't the firer.
 * FromMuzzle points straight at that point. ArcFrom and ArcFromMuzzle solve for the launch angle
 * at a fixed speed, while LobAt solves for the speed at a fixed angle toward any world point and
 * reports failure with false.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace VeldaLix
{
    // A handful of attacks all want the same arc math (lob somewhere, or fire with the muzzle clear of your own hitbox), so
    // it lives in one place.
    internal static class JailerAim
    {
        // From the muzzle toward where the aim hits, else along the view ray.
        public static void FromMuzzle(BaseState state, string muzzle, out Vector3 origin, out Vector3 direction)
        {
            Ray ray = state.GetAimRay();
            Transform tip = state.FindModelChild(muzzle);
            // Falls back to the ray origin when the model has no such child.
            origin = tip ? tip.position : ray.origin;
            direction = ray.direction;
            if (tip)
            {
                // The view ray starts elsewhere than the muzzle, so aim the muzzle at the point the view ray hits.
                Vector3 toAim = GetAimPoint(ray, state.gameObject) - origin;
                // A sqrMagnitude of 0.25 means 0.5 m; when the aim point is closer than that, the
                // view direction is kept because a normalized tiny vector would be unstable.
                if (toAim.sqrMagnitude > 0.25f) { direction = toAim.normalized; }
            }
        }

        // Wherever the aim hits, else far down the view ray (sky, a cliff face...). Hits on the firing body are skipped.
        public static Vector3 GetAimPoint(Ray aimRay, GameObject self)
        {
            // The ray may be shifted to match the camera, and the extra distance is added so the
            // 1000 m reach isn't shortened.
            aimRay = CameraRigController.ModifyAimRayIfApplicable(aimRay, self, out float extraDistance);
            float max = 1000f + extraDistance;
            Vector3 result = aimRay.GetPoint(max);
            float resultDistance = max;
            // RaycastAll returns hits in no particular order, so the loop keeps the nearest hit
            // that isn't the firer. Trigger colliders are ignored.
            foreach (RaycastHit hit in Physics.RaycastAll(aimRay, max, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                if (hit.distance >= resultDistance) { continue; }
                HurtBox box = hit.collider.GetComponent<HurtBox>();
                // Skips the firer's own hurtboxes, so shooting through your own body doesn't stop
                // the aim at the muzzle.
                if (box && box.healthComponent && box.healthComponent.gameObject == self) { continue; }
                resultDistance = hit.distance;
                result = hit.point;
            }
            return result;
        }

        // The launch speed and direction that land a shot fired at the given elevation angle on a world point, for shots
        // that settle by gravity rather than flying straight.
        public static bool LobAt(Vector3 origin, Vector3 target, float angleDegrees, float gravityMultiplier, out Vector3 direction, out float speed)
        {
            direction = Vector3.up;
            speed = 0f;
            Vector3 delta = target - origin;
            Vector3 ground = new Vector3(delta.x, 0f, delta.z);
            float reach = ground.magnitude;
            float gravity = -Physics.gravity.y * gravityMultiplier;
            float angle = angleDegrees * Mathf.Deg2Rad;
            // With launch height as zero, the target must sit below the elevation line; if it
            // doesn't, no arc at this angle reaches it.
            float drop = reach * Mathf.Tan(angle) - delta.y; // the arc falls below its launch line by the rise of the elevation line over there
            // Returns false when the target is almost straight above or below, when gravity is
            // nearly zero, or when the angle is too shallow to reach it.
            if (reach < 0.5f || gravity < 0.01f || drop <= 0.01f) { return false; }
            float cos = Mathf.Cos(angle);
            // Solves dy = x tanθ − g x² / (2 v² cos²θ) for v. For example, with g = 10, a reach of
            // 20, 45° and a flat target, drop = 20 and v = √(10·400/(2·0.5·20)) ≈ 14.1.
            speed = Mathf.Sqrt(gravity * reach * reach / (2f * cos * cos * drop));
            // Returns false above 1000 m/s, treating that target as unreachable.
            if (float.IsNaN(speed) || speed > 1000f) { return false; }
            // Combines the horizontal heading and the elevation into a unit vector.
            direction = ((ground / reach) * cos + Vector3.up * Mathf.Sin(angle)).normalized;
            return true;
        }

        // The muzzle as the firing point, plus a direction that lands a shot of this speed and gravity on the aim point.
        public static Vector3 ArcFromMuzzle(BaseState state, string muzzle, float speed, float gravityMultiplier, out Vector3 origin)
        {
            Transform tip = state.FindModelChild(muzzle);
            origin = tip ? tip.position : state.GetAimRay().origin;
            return ArcFrom(state, origin, speed, gravityMultiplier);
        }

        // A direction from origin that lands a shot of this speed and gravity on the aim point: the low arc by default,
        // the high one when highArc is set.
        public static Vector3 ArcFrom(BaseState state, Vector3 origin, float speed, float gravityMultiplier, bool highArc = false)
        {
            Ray ray = state.GetAimRay();
            Vector3 toAim = GetAimPoint(ray, state.gameObject) - origin;
            Vector3 ground = new Vector3(toAim.x, 0f, toAim.z);
            float reach = ground.magnitude;
            float gravity = -Physics.gravity.y * gravityMultiplier;
            // The fallback covers no gravity, a target straight above or below, or a near-zero
            // speed.
            if (gravity < 0.01f || reach < 0.1f || speed < 0.1f)
            {
                return toAim.sqrMagnitude > 0.01f ? toAim.normalized : ray.direction; // too close to the muzzle to arc: just point there
            }
            float v2 = speed * speed;
            // The discriminant of tanθ = (v² ± √(v⁴ − g(g x² + 2 y v²))) / (g x). For example,
            // with v = 20, g = 10, x = 20 and y = 0, inner = 120000, the low root gives about 15°
            // and the high root about 75°.
            float inner = v2 * v2 - gravity * (gravity * reach * reach + 2f * toAim.y * v2);
            // When inner is negative the point is out of reach at this speed, so it falls back to
            // 45°, the angle that flies farthest on flat ground.
            float angle = inner < 0f ? Mathf.PI / 4f : Mathf.Atan((v2 + (highArc ? 1f : -1f) * Mathf.Sqrt(inner)) / (gravity * reach));
            return ((ground / reach) * Mathf.Cos(angle) + Vector3.up * Mathf.Sin(angle)).normalized;
        }
    }
}
