/*
 * Runs one barrage round as a timed sequence. OnEnter scales every timing by attack speed, and
 * FixedUpdate starts the arm animation after the windup, fires at the release point, then either
 * spends stock to chain into a new state or returns to main. Only the authority fires the
 * projectile and decides on chaining or exit, while sound, flash and recoil play on every copy of
 * the state. The chained flag is sent over the network so that every copy uses the same shortened
 * timing.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    // The Void Barrage (secondary): a windup, then the arm animation, releasing one Flood orb on an arc toward the aim
    // point. Holding the key while stock remains chains the next round after the follow-up delay, skipping the windup and
    // opening mid-animation; otherwise the state returns to main after the recovery.
    public class FireVoidBarrage : BaseSkillState
    {
        private const string Muzzle = "ClawMuzzle";
        /// <summary>
        /// Scaled by attack speed in OnEnter, like every other timing.
        /// </summary>
        private const float ChainLeadIn = 0.12f; // how much of the release a chained round carries over

        public bool chained;
        private float windup;
        private float release;             // seconds from the animation's start to the orb coming off his hand
        private float animLength;
        private float skipped;             // chained rounds open mid-animation
        private bool animStarted;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            JailerAttack.LookUp();
            // For example, a 0.5 s windup at 2× attack speed takes 0.25 s.
            windup = chained ? 0f : JailerPlugin.SecondaryWindup.Value / attackSpeedStat;
            animLength = JailerPlugin.SecondaryArmAnimation.Value / attackSpeedStat;
            release = JailerPlugin.SecondaryReleasePoint.Value / attackSpeedStat;
            // A chained round jumps into the animation so that it fires ChainLeadIn after
            // entering. For example, with a 0.6 s release at 1× speed, skipped = 0.48, which gives
            // fireTime = 0.12.
            skipped = chained ? Mathf.Max(0f, release - ChainLeadIn / attackSpeedStat) : 0f;
            // The extra 1 s keeps the character facing the aim until the state ends.
            StartAimMode(windup + animLength + 1f);
            // Chained rounds skip the windup animation and the charge sound.
            if (chained) { return; }
            if (windup > 0f && !string.IsNullOrEmpty(JailerAttack.ChargeLayer))
            {
                PlayAnimation(JailerAttack.ChargeLayer, JailerAttack.ChargeState, JailerAttack.ChargeRate, windup, 0f);
            }
            if (!string.IsNullOrEmpty(JailerAttack.ChargeSound))
            {
                Util.PlaySound(JailerAttack.ChargeSound, gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The check uses >=, so a zero windup starts the animation on the first tick.
            if (!animStarted && fixedAge >= windup)
            {
                animStarted = true;
                if (!string.IsNullOrEmpty(JailerAttack.FireLayer))
                {
                    PlayAnimation(JailerAttack.FireLayer, JailerAttack.FireState, JailerAttack.FireRate, animLength, 0f);
                    Animator animator = GetModelAnimator();
                    if (chained && skipped > 0f && animator)
                    {
                        // Jumps to normalized time skipped / animLength; for example, 0.48 / 1.0
                        // starts at 48%.
                        animator.Play(JailerAttack.FireState, animator.GetLayerIndex(JailerAttack.FireLayer), skipped / animLength);
                    }
                }
            }
            float fireTime = windup + release - skipped;
            // The fired flag limits this to one release per state.
            if (animStarted && !fired && fixedAge >= fireTime)
            {
                Fire();
            }
            // Only the authority reads input and changes state, and those changes reach the other
            // copies through the network.
            if (!isAuthority) { return; }
            GenericSkill secondary = skillLocator ? skillLocator.secondary : null;
            if (fired && fixedAge >= fireTime + JailerPlugin.SecondaryFollowUpDelay.Value / attackSpeedStat
                && inputBank && inputBank.skill2.down && secondary && secondary.stock > 0)
            {
                // Still held with stock left: the next round chains on.
                secondary.DeductStock(1);
                // Restarts the recharge so the magazine only refills after the barrage ends.
                secondary.rechargeStopwatch = 0f;
                outer.SetNextState(new FireVoidBarrage() { chained = true });
                return;
            }
            // Recovery lasts at least the follow-up delay plus 0.1 s, so the chain check can run
            // before the state exits. For example, a recovery of 0.2 with a follow-up delay of 0.3
            // waits 0.4 s.
            float recovery = Mathf.Max(JailerPlugin.SecondaryRecovery.Value, JailerPlugin.SecondaryFollowUpDelay.Value + 0.1f) / attackSpeedStat;
            if (fired && fixedAge >= fireTime + recovery)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Lets the other copies skip the windup and use the same shortened timing.
            writer.Write(chained);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            chained = reader.ReadBoolean();
        }

        private void Fire()
        {
            fired = true;
            if (!string.IsNullOrEmpty(JailerAttack.FireSound))
            {
                Util.PlaySound(JailerAttack.FireSound, gameObject);
            }
            if (JailerAttack.MuzzleFlash)
            {
                EffectManager.SimpleMuzzleFlash(JailerAttack.MuzzleFlash, gameObject, Muzzle, false);
            }
            AddRecoil(-1.5f, -2f, -0.5f, 0.5f);
            // Only the authority spawns the projectile; the effects above play everywhere.
            if (!isAuthority) { return; }

            Vector3 direction, firingPosition;
            // The arc uses the same speed as the speed override below, so the orb lands on the aim
            // point before spread is applied.
            direction = JailerAim.ArcFromMuzzle(this, Muzzle, JailerPlugin.SecondarySpeed.Value, JailerPlugin.SecondaryGravity.Value, out firingPosition);
            // Adds a random deviation of up to SecondarySpread degrees.
            direction = Util.ApplySpread(direction, 0f, JailerPlugin.SecondarySpread.Value, 1f, 1f, 0f, 0f);
            DamageTypeCombo damageType = DamageType.Nullify;
            damageType.damageSource = DamageSource.Secondary;
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo()
            {
                projectilePrefab = JailerSkillsExtra.BarrageProjectile,
                position = firingPosition,
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = gameObject,
                damage = damageStat * JailerPlugin.SecondaryDamage.Value / 100f,
                force = 400f,
                crit = RollCrit(),
                damageTypeOverride = damageType,
                useSpeedOverride = true,
                _speedOverride = JailerPlugin.SecondarySpeed.Value,
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only a PrioritySkill or higher can cut a round short.
            return InterruptPriority.PrioritySkill;
        }
    }
}
