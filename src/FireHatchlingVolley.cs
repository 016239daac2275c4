/*
 * A skill state that fires one lance after a wind-up. Afterwards, on the authority, it either
 * chains into a new chained state while the special key is held and stock remains, or returns to
 * the main state once recovery has passed. Animation, sound, flash and recoil play on every
 * instance, but only the authority aims and fires the projectile. The chained flag is serialized
 * so that other instances also skip the wind-up.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// Fires one homing lance from the claw after a short wind-up. Holding the special key while
    /// stock is left chains straight into another lance, without the wind-up.
    /// </summary>
    public class FireHatchlingVolley : BaseSkillState
    {
        private const string Muzzle = "ClawMuzzle";

        public bool chained;

        private float windup, followUp, recovery;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Both lookups run before their fields are read in this state.
            JailerAttack.LookUp();
            DevastatorSounds.LookUp();

            // chained off the previous lance there is no wind-up to play
            windup = chained ? 0f : 0.3f / attackSpeedStat;
            // Timings scale with attack speed. At 1.5 attack speed, the 0.3 wind-up becomes 0.2
            // and an interval of 0.2 becomes a 0.133 follow-up; the interval is floored at 0.05
            // before scaling.
            followUp = Mathf.Max(0.05f, JailerPlugin.VolleyInterval.Value) / attackSpeedStat;
            // Recovery always exceeds the follow-up by at least 0.05, so the chaining window opens
            // before the state can exit. At 1.5 attack speed with a 0.2 interval, recovery is
            // max(0.3, 0.183) = 0.3.
            recovery = Mathf.Max(0.45f / attackSpeedStat, followUp + 0.05f);

            // Aim mode covers the wind-up and recovery plus one second of slack.
            StartAimMode(windup + recovery + 1f, false);

            if (chained)
                return;
            if (!string.IsNullOrEmpty(JailerAttack.ChargeLayer))
                PlayAnimation(JailerAttack.ChargeLayer, JailerAttack.ChargeState, JailerAttack.ChargeRate, windup, 0f);
            if (!string.IsNullOrEmpty(JailerAttack.ChargeSound))
                Util.PlaySound(JailerAttack.ChargeSound, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Fire runs on every instance so that effects play everywhere; it returns before the
            // projectile on non-authority instances.
            if (!fired && fixedAge >= windup)
                Fire();

            if (!isAuthority || !fired)
                return;

            var special = skillLocator ? skillLocator.special : null;
            if (fixedAge >= windup + followUp && inputBank && inputBank.skill4.down && special && special.stock > 0)
            {
                // The chained state is entered by this state rather than by the skill system, so
                // the stock is deducted here. With no stock left, the held key does nothing and
                // the state runs out its recovery.
                special.DeductStock(1);
                outer.SetNextState(new FireHatchlingVolley { chained = true });
                return;
            }

            if (fixedAge >= windup + recovery)
                outer.SetNextStateToMain();
        }

        private void Fire()
        {
            fired = true;

            if (!string.IsNullOrEmpty(JailerAttack.FireLayer))
                PlayAnimation(JailerAttack.FireLayer, JailerAttack.FireState, JailerAttack.FireRate, 0.8f / attackSpeedStat, 0f);
            if (!string.IsNullOrEmpty(DevastatorSounds.WhiteFire))
                Util.PlaySound(DevastatorSounds.WhiteFire, gameObject);
            if (!string.IsNullOrEmpty(JailerAttack.FireSound))
                Util.PlaySound(JailerAttack.FireSound, gameObject);
            if (JailerAttack.MuzzleFlash)
                EffectManager.SimpleMuzzleFlash(JailerAttack.MuzzleFlash, gameObject, Muzzle, false);
            AddRecoil(-1.5f, -2f, -0.5f, 0.5f);

            if (!isAuthority)
                return;

            // Aims from the claw muzzle, then spreads the direction by up to VolleySpread degrees.
            JailerAim.FromMuzzle(this, Muzzle, out var origin, out var direction);
            direction = Util.ApplySpread(direction, 0f, JailerPlugin.VolleySpread.Value, 1f, 1f, 0f, 0f);

            // Damage is VolleyImpactDamage percent of the damage stat, so 12 × 300 / 100 = 36. The
            // speed override repeats the configured speed.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = JailerVolley.Lance,
                position = origin,
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = gameObject,
                damage = damageStat * JailerPlugin.VolleyImpactDamage.Value / 100f,
                force = 300f,
                crit = RollCrit(),
                damageTypeOverride = DamageTypeCombo.GenericSpecial,
                useSpeedOverride = true,
                speedOverride = JailerPlugin.VolleySpeed.Value,
            });
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The flag is written and read in the same order, so it reaches the receiving instance
            // intact.
            writer.Write(chained);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            chained = reader.ReadBoolean();
        }

        /// <summary>
        /// States below skill priority cannot interrupt a lance in progress.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
