/*
 * Runs the seed-firing skill. It plays the charge animation and sound, waits a windup that scales
 * with attack speed, then fires once, then holds through recovery before returning to the main
 * state. The skill slot's definition picks between the brood seed and the garden seed. The shot
 * arcs with the configured speed and gravity, so it drops onto the ground near the aim point.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    public class FireSeedShot : BaseSkillState
    {
        private const string Muzzle = "ClawMuzzle";

        private float windup;
        private float recovery;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            JailerAttack.LookUp();

            // For example, at 2.0 attack speed the windup is 0.25 s and the recovery is 0.4 s.
            windup = 0.5f / attackSpeedStat;
            recovery = 0.8f / attackSpeedStat;
            // Aim mode lasts one second longer than the skill, so the body keeps facing the target
            // just after the shot.
            StartAimMode(windup + recovery + 1f);

            if (!string.IsNullOrEmpty(JailerAttack.ChargeLayer))
                PlayAnimation(JailerAttack.ChargeLayer, JailerAttack.ChargeState, JailerAttack.ChargeRate, windup, 0f);
            if (!string.IsNullOrEmpty(JailerAttack.ChargeSound))
                Util.PlaySound(JailerAttack.ChargeSound, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The flag makes the shot fire exactly once, on the first tick past the windup.
            if (!fired && fixedAge >= windup) Fire();

            if (isAuthority && fired && fixedAge >= windup + recovery)
                outer.SetNextStateToMain();
        }

        private void Fire()
        {
            fired = true;

            if (!string.IsNullOrEmpty(JailerAttack.FireLayer))
                PlayAnimation(JailerAttack.FireLayer, JailerAttack.FireState, JailerAttack.FireRate, recovery + 0.5f, 0f);
            DevastatorSounds.LookUp();
            if (!string.IsNullOrEmpty(DevastatorSounds.Fire))
                Util.PlaySound(DevastatorSounds.Fire, gameObject);
            if (!string.IsNullOrEmpty(JailerAttack.FireSound))
                Util.PlaySound(JailerAttack.FireSound, gameObject);
            if (JailerAttack.MuzzleFlash)
                EffectManager.SimpleMuzzleFlash(JailerAttack.MuzzleFlash, gameObject, Muzzle, transmit: false);

            AddRecoil(-3f, -4f, -1f, 1f);

            // Sound, animation and recoil play on every machine, but only the authority spawns the
            // projectile.
            if (!isAuthority) return;

            // A slot set to BroodDef fires the brood seed. Any other slot, or none, fires the
            // garden seed.
            GameObject proj = activatorSkillSlot && activatorSkillSlot.skillDef == JailerSeeds.BroodDef
                ? JailerSeeds.BroodShot
                : JailerSeeds.GardenShot;

            // Arc it rather than firing flat, so it drops onto the ground around the aim point.
            Vector3 launchDir, muzzlePoint;
            // ArcFromMuzzle returns the launch direction and fills in muzzlePoint, which is then used
            // as the projectile's spawn position.
            launchDir = JailerAim.ArcFromMuzzle(this, Muzzle, JailerPlugin.SecondarySpeed.Value,
                                                JailerPlugin.SecondaryGravity.Value, out muzzlePoint);

            DamageTypeCombo dmg = DamageType.Generic;
            dmg.damageSource = DamageSource.Special;

            // The speed override matches the speed that ArcFromMuzzle used, so the flight path
            // matches the computed arc.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = proj,
                position = muzzlePoint,
                rotation = Util.QuaternionSafeLookRotation(launchDir),
                owner = gameObject,
                damage = damageStat * JailerPlugin.SeedShotDamage.Value / 100f,
                force = 600f,
                crit = RollCrit(),
                damageTypeOverride = dmg,
                useSpeedOverride = true,
                _speedOverride = JailerPlugin.SecondarySpeed.Value
            });
        }

        /// <summary>
        /// PrioritySkill is higher than Skill, so this shot is harder to interrupt than the big
        /// barnacle's attack.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
