/*
 * Fires the charged orb. On every copy it plays the fire sounds and muzzle effects, shakes the
 * camera, and adds recoil and an airborne push, all scaled by the charge fraction. On the
 * authority it also picks the tier, speed and start point and launches the projectile. The state
 * then lasts a fixed time scaled by attack speed.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// The release: the Void Reaver's cannon fire sound, a muzzle flash sized by how long you held,
    /// the kick, and the singularity — the projectile of the tier the charge reached.
    /// </summary>
    public class FireBroodOrb : BaseSkillState
    {
        private const string Muzzle = "ClawMuzzle";

        /// <summary>How far the charge got, 0..1 — chosen by the charge state, carried to the server.</summary>
        public float charge;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();

            // 1.2 seconds at attack speed 1; at 2 the release lasts 0.6.
            duration = 1.2f / attackSpeedStat;
            // Aim mode held through the release.
            StartAimMode(duration + 1f);
            if (!string.IsNullOrEmpty(JailerAttack.FireLayer))
                PlayAnimation(JailerAttack.FireLayer, JailerAttack.FireState, JailerAttack.FireRate, duration + 0.6f);

            // The Void Reaver's cannon fire sound, and the attack's own.
            DevastatorSounds.LookUp();
            if (!string.IsNullOrEmpty(DevastatorSounds.Fire))
                Util.PlaySound(DevastatorSounds.Fire, gameObject);
            if (!string.IsNullOrEmpty(JailerAttack.FireSound))
                Util.PlaySound(JailerAttack.FireSound, gameObject);

            // The effects are sized by how long you held.
            float power = Mathf.Lerp(1f, 2.5f, charge);

            Transform firingMuzzle = FindModelChild(Muzzle);
            // Without the claw muzzle, the effects fall back to the body's core.
            Vector3 origin = firingMuzzle ? firingMuzzle.position : characterBody.corePosition;

            // power runs from 1 to 2.5 with charge: at 0.5 it is 1.75, making the muzzle flash 7,
            // the other flash 10.5, the shake amplitude 5.25 and the airborne push 2625.
            if (FloodDetails.MuzzleFlash)
                EffectManager.SpawnEffect(FloodDetails.MuzzleFlash, new EffectData
                {
                    origin = origin,
                    rotation = Util.QuaternionSafeLookRotation(GetAimRay().direction),
                    scale = 4f * power,
                }, false);
            if (JailerSkillsExtra.StrideFlash)
                EffectManager.SpawnEffect(JailerSkillsExtra.StrideFlash,
                    new EffectData { origin = origin, scale = 6f * power }, false);
            ShakeEmitter.CreateSimpleShakeEmitter(
                origin,
                new Wave { amplitude = 3f * power, frequency = 20f },
                0.3f, 30f * power, true);

            // The kick — recoil, and a push against the aim while airborne.
            AddRecoil(-6f * power, -8f * power, -1.5f, 1.5f);
            if (characterMotor && !isGrounded)
                characterMotor.ApplyForce(-GetAimRay().direction * (1500f * power), true, false);

            // Only the authority launches the projectile; other copies stop after the effects.
            if (!isAuthority) return;

            // The tier, speed and lift the charge reached.
            int tier = Singularity.TierIndex(charge);
            // Speed goes from the max-speed config toward the min-speed config as charge rises, so
            // a full orb flies at the min-speed value.
            float orbSpeed = Singularity.Lerp(JailerPlugin.SpecialMaxSpeed, JailerPlugin.SpecialMinSpeed, charge);
            // Turns the fraction back into charge seconds so Lifted matches the held orb: with min
            // 1 and max 3, a charge of 0.5 gives 2.
            float orbCharge = Mathf.Lerp(JailerPlugin.SpecialMinCharge.Value, JailerPlugin.SpecialMaxCharge.Value, charge);

            // Fired from where the held orb sat: in front of the claw along the lifted aim.
            Vector3 orbOrigin = firingMuzzle
                ? firingMuzzle.position
                : GetAimRay().origin;              // nothing to aim at: from the eyes
            if (firingMuzzle)
            {
                // The same standoff formula as the held orb, at the size this charge reached.
                float orbScale = Singularity.Lerp(JailerPlugin.SpecialMinSize, JailerPlugin.SpecialMaxSize, charge);
                float standoff = JailerPlugin.SpecialHeldOrbDistance.Value
                    * Mathf.Max(1f, orbScale / Mathf.Max(0.1f, JailerPlugin.SpecialMinSize.Value));
                orbOrigin = firingMuzzle.position + Singularity.Lifted(GetAimRay().direction, orbCharge) * standoff;
            }

            // The arc toward the aim for the tier's gravity, then lifted like the held orb.
            Vector3 aim = JailerAim.ArcFrom(this, orbOrigin, orbSpeed, Singularity.TierGravity[tier], false);
            aim = Singularity.Lifted(aim, orbCharge);

            // Counted as the special skill's damage.
            DamageTypeCombo damageType = DamageType.Generic;
            // Tagged with the special skill's damage source.
            damageType.damageSource = DamageSource.Special;
            // Damage is the damage stat times the interpolated percent over 100; the speed
            // override makes the projectile fly at orbSpeed.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = Singularity.Tiers[tier],
                position = orbOrigin,
                rotation = Util.QuaternionSafeLookRotation(aim),
                owner = gameObject,
                damage = damageStat * Singularity.Lerp(JailerPlugin.SpecialMinDamage, JailerPlugin.SpecialMaxDamage, charge) / 100f,
                force = 2000f * power,
                crit = RollCrit(),
                damageTypeOverride = damageType,
                useSpeedOverride = true,
                _speedOverride = orbSpeed,
            });
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The authority leaves after duration, whatever the input.
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Sent with the state so the server and other clients size their effects from the same
            // charge.
            writer.Write(charge);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charge = reader.ReadSingle();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
