/*
 * Entity state for a skill that launches a hive orb and lets the player chain another. OnEnter
 * works out windup, release and recovery times, all divided by attack speed, with windup skipped
 * when chained. FixedUpdate starts the fire animation after windup and calls Fire once at windup +
 * release. Fire plays sound, flash and recoil on every instance, but spawns the projectile only on
 * the authority. After firing, the authority either spends a stock to chain into a new instance
 * with chained set, or returns to the main state once recovery is over. chained is serialised so
 * remote copies skip the windup too.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// Releases a void orb that slows to a crawl and pulses out more orbs; pressing again once it
    /// is out chains a second one. The chained cast launches straight away, without charging.
    /// </summary>
    public class FireVoidHive : BaseSkillState
    {
        private const string Muzzle = "ClawMuzzle";

        // Set when we chain into this state rather than starting it ourselves.
        public bool chained;

        private float windup;
        private float release;
        private float recovery;
        private bool animStarted;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();

            JailerAttack.LookUp();

            // For example, a 1 s windup at attack speed 2 gives 0.5 s; a chained cast gives 0.
            windup = chained ? 0f : JailerPlugin.SecondaryWindup.Value / attackSpeedStat;
            release = JailerPlugin.SecondaryReleasePoint.Value / attackSpeedStat;
            // The floor of 0.3 s is applied before scaling, so high attack speed can still push
            // recovery below it.
            recovery = Mathf.Max(0.3f, JailerPlugin.SecondaryRecovery.Value) / attackSpeedStat;

            // Keeps aim mode for the whole state plus one extra second.
            StartAimMode(windup + release + recovery + 1f);

            if (windup > 0f && !string.IsNullOrEmpty(JailerAttack.ChargeLayer))
            {
                PlayAnimation(JailerAttack.ChargeLayer, JailerAttack.ChargeState,
                    JailerAttack.ChargeRate, windup);
            }
            if (!string.IsNullOrEmpty(JailerAttack.ChargeSound))
            {
                Util.PlaySound(JailerAttack.ChargeSound, gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // With no windup, the animation starts on the very first tick.
            if (!animStarted && fixedAge >= windup)
            {
                animStarted = true;
                if (!string.IsNullOrEmpty(JailerAttack.FireLayer))
                {
                    // Layered, so it does not stomp the run or idle it was played over.
                    PlayAnimation(JailerAttack.FireLayer, JailerAttack.FireState,
                        JailerAttack.FireRate,
                        JailerPlugin.SecondaryArmAnimation.Value / attackSpeedStat, 0f);
                }
            }

            // Runs on every instance, not just the authority, so each one plays its own sound,
            // flash and recoil; fired keeps it to once.
            if (animStarted && !fired && fixedAge >= windup + release)
            {
                Fire();
            }

            if (!isAuthority)
            {
                return;
            }

            GenericSkill skill = skillLocator ? skillLocator.secondary : null;

            // Pressing again after the follow-up delay chains another orb, as long as there is stock.
            if (fired && fixedAge >= windup + release + JailerPlugin.SecondaryFollowUpDelay.Value / attackSpeedStat
                && inputBank && inputBank.skill2.down
                && skill && skill.stock > 0)
            {
                skill.DeductStock(1);
                outer.SetNextState(new FireVoidHive { chained = true });
                return;
            }

            if (fired && fixedAge >= windup + release + recovery)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The write order must match OnDeserialize.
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

            if (!isAuthority)
            {
                return;
            }

            Vector3 position;
            Vector3 direction;
            JailerAim.FromMuzzle(this, Muzzle, out position, out direction);

            DamageTypeCombo damageType = DamageType.Nullify;
            damageType.damageSource = DamageSource.Secondary;

            // Damage is a percent of damageStat. For example, 12 damage at HiveDamage 250 gives
            // 30. Crit is rolled fresh for each cast.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = JailerHive.HiveOrb,
                position = position,
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = gameObject,
                damage = damageStat * JailerPlugin.HiveDamage.Value / 100f,
                force = 300f,
                crit = RollCrit(),
                damageTypeOverride = damageType,
                useSpeedOverride = true,
                _speedOverride = JailerPlugin.HiveSpeed.Value,
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only interrupts of PrioritySkill or higher can cut the state short.
            return InterruptPriority.PrioritySkill;
        }
    }
}
