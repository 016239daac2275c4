/*
 * Registers a utility skill whose state, VoidDash, winds up, dashes along the ground while hidden
 * and unhittable, and ends in a blast. Create loads the trail effect, registers the state and
 * builds the skill definition, so it must run before the state is used because BeginDash reads
 * Trail. Each timing, speed and radius comes from config, falling back to values read once from
 * False Son's step into static fields that all dashes share. The flash and shake play locally on
 * each machine, while the damage and pulse effects happen only on the server.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// A fast lunge along the ground, trailing the Void Rift effect, that ends in a blast.
    /// </summary>
    internal static class JailerDash
    {
        public static SkillDef DashDef;
        public static GameObject Trail;

        public static void Create()
        {
            // Blocks until the effect has loaded; BeginDash skips the trail if this stays null.
            Trail = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidBlinkVfx_prefab).WaitForCompletion();

            // The state type must be registered with the game before a skill can run it.
            ContentAddition.AddEntityState<VoidDash>(out _);

            DashDef = JailerSkillsExtra.MakeSkill(
                "VeldaLixVoidRift",
                "UTILITY_ALT",
                typeof(VoidDash),
                "Body",
                JailerPlugin.DashCooldown.Value,
                JailerSkillsExtra.IconOf(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidBlinkDown_asset));
            DashDef.interruptPriority = InterruptPriority.PrioritySkill;
            DashDef.isCombatSkill = false;
            DashDef.cancelSprintingOnActivation = false;
            // Max keeps at least one stock, e.g. a config value of 0 still gives 1.
            DashDef.baseMaxStock = Mathf.Max(1, JailerPlugin.DashStocks.Value);
            DashDef.rechargeStock = 1;
            // Using a stock while others recharge does not restart the recharge timer.
            DashDef.resetCooldownTimerOnUse = false;
        }
    }

    /// <summary>
    /// The lunge itself: a wind-up, then a dash during which the Jailer is hidden and
    /// cannot be hit, then a blast where it ends. Timings, speed and blast radius follow
    /// False Son's step unless the config sets them.
    /// </summary>
    public class VoidDash : BaseSkillState
    {
        /// <summary>
        /// Static, so False Son's values are looked up once for all dashes rather than on every
        /// use.
        /// </summary>
        private static bool lookedUp;

        private float prep;
        private float dash;
        /// <summary>
        /// Direction fixed at OnEnter; steering during the dash does not change it.
        /// </summary>
        private Vector3 dashVector;
        /// <summary>
        /// Set in BeginDash, and OnExit undoes the hiding and fires the blast only when it is true,
        /// so the counters always stay balanced.
        /// </summary>
        private bool dashing;
        private CharacterModel characterModel;
        private HurtBoxGroup hurtBoxGroup;
        private GameObject trail;

        // Reads False Son's step values once; the defaults below stay if that fails.
        private static void LookUpFalseSon()
        {
            if (lookedUp)
            {
                return;
            }
            // The flag is set before the try, so a failed read is not repeated and the defaults
            // below are kept.
            lookedUp = true;

            try
            {
                // Only positive values replace a default, so a zero or unset field leaves the
                // default in place.
                if (EntityStates.FalseSon.StepBrothers.dashPrepDuration > 0f)
                {
                    fsPrep = EntityStates.FalseSon.StepBrothers.dashPrepDuration;
                }
                if (EntityStates.FalseSon.StepBrothers.dashDuration > 0f)
                {
                    fsDash = EntityStates.FalseSon.StepBrothers.dashDuration;
                }
                if (EntityStates.FalseSon.StepBrothers.speedCoefficient > 0f)
                {
                    fsSpeed = EntityStates.FalseSon.StepBrothers.speedCoefficient;
                }
                if (EntityStates.FalseSon.StepBrothers.blastRadius > 0f)
                {
                    fsRadius = EntityStates.FalseSon.StepBrothers.blastRadius;
                }
            }
            catch (System.Exception e)
            {
                JailerPlugin.Log.LogWarning("Couldn't read False Son's step: " + e.Message);
            }

            JailerPlugin.Log.LogDebug(string.Format(
                "False Son's step: wind-up {0}s, dash {1}s, speed x{2}, blast radius {3}m.",
                fsPrep, fsDash, fsSpeed, fsRadius));
        }

        private static float fsPrep = 0.15f;
        private static float fsDash = 0.3f;
        private static float fsSpeed = 8f;
        private static float fsRadius = 8f;

        /// <summary>
        /// The blast's radius: the config's, or else False Son's.
        /// </summary>
        private float Radius => JailerPlugin.DashBlastRadius.Value > 0f
            ? JailerPlugin.DashBlastRadius.Value
            : fsRadius;

        public override void OnEnter()
        {
            base.OnEnter();

            LookUpFalseSon();
            // A wind-up of exactly 0 is allowed and starts the dash on the first tick; a negative
            // value falls back to False Son's.
            prep = JailerPlugin.DashWindup.Value >= 0f ? JailerPlugin.DashWindup.Value : fsPrep;
            dash = JailerPlugin.DashTime.Value > 0f ? JailerPlugin.DashTime.Value : fsDash;

            // A pressed direction wins; with none pressed it is the aim direction,
            // flattened onto the ground.
            Vector3 dir = inputBank ? inputBank.moveVector : Vector3.zero;
            // A squared length under 0.01 means a stick push under 0.1 counts as no input.
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = inputBank ? inputBank.aimDirection : transform.forward;
            }
            // Flattening keeps the dash on the ground, e.g. aim (0, 0.8, 0.6) becomes (0, 0, 1);
            // aiming straight up leaves nothing and falls back to facing.
            dir.y = 0.0f;
            dashVector = dir.sqrMagnitude > 0.001f ? dir.normalized : transform.forward;

            if (GetModelTransform())
            {
                characterModel = GetModelTransform().GetComponent<CharacterModel>();
                hurtBoxGroup = GetModelTransform().GetComponent<HurtBoxGroup>();
            }

            // Zeroing velocity holds the character still through the wind-up.
            if (characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Runs once, since dashing then stays true.
            if (!dashing && fixedAge >= prep)
            {
                BeginDash();
            }

            if (dashing && characterMotor)
            {
                // Speed is the move speed times the dash factor times the range scale, e.g. 7 × 8
                // × 1 = 56 m/s, about 16.8 m over a 0.3 s dash.
                float speed = moveSpeedStat
                    * (JailerPlugin.DashSpeed.Value > 0f ? JailerPlugin.DashSpeed.Value : fsSpeed)
                    * JailerPlugin.DashRangeScale.Value;
                characterMotor.rootMotion += dashVector * speed * Time.fixedDeltaTime;
                // Vertical velocity is cleared each tick so the dash keeps its height instead of
                // falling or rising.
                characterMotor.velocity.y = 0f;
            }

            // Only the authority ends the state, after wind-up plus dash, e.g. 0.15 + 0.3 = 0.45
            // s, and OnExit then fires the blast.
            if (isAuthority && fixedAge >= prep + dash)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Starts the dash: the sound and flash, hiding the model and its hurt boxes,
        /// the trail, and on the server an effect where it leaves.
        /// </summary>
        private void BeginDash()
        {
            dashing = true;
            Vector3 here = characterBody.corePosition;
            // The sound lookup runs before each play.
            DevastatorSounds.LookUp();
            DevastatorSounds.PlayAt(DevastatorSounds.Fire, here);
            Flash(here);

            if (characterModel)
            {
                // Counters rather than flags, so other effects that hide the model or its hurt
                // boxes stack with this; OnExit takes one back off each.
                characterModel.invisibilityCount++;
            }
            if (hurtBoxGroup)
            {
                hurtBoxGroup.hurtBoxesDeactivatorCounter++;
            }
            if (JailerDash.Trail)
            {
                // Parented to the character so the trail follows the dash.
                trail = Object.Instantiate(JailerDash.Trail, here, Util.QuaternionSafeLookRotation(dashVector));
                trail.transform.parent = transform;
            }

            if (NetworkServer.active)
            {
                // The departure pulse uses half the blast radius, e.g. 8 m gives 4 m.
                JailerHive.Pulse(JailerSkillsExtra.DepartureEffect, here, Radius * 0.5f);
            }
        }

        public override void OnExit()
        {
            // If the state ends during the wind-up, nothing was hidden, so there is nothing to
            // undo and no blast.
            if (dashing)
            {
                if (characterModel)
                {
                    characterModel.invisibilityCount--;
                }
                if (hurtBoxGroup)
                {
                    hurtBoxGroup.hurtBoxesDeactivatorCounter--;
                }
                if (trail)
                {
                    EntityStates.EntityState.Destroy(trail);
                }

                Vector3 here = characterBody.corePosition;
                Flash(here);
                Erupt(here);
            }

            if (characterMotor)
            {
                // Clears any leftover velocity so the character stops where the dash ended.
                characterMotor.velocity = Vector3.zero;
            }

            base.OnExit();
        }

        /// <summary>
        /// The stride flash and a short camera shake at the given point.
        /// </summary>
        private void Flash(Vector3 at)
        {
            // transmit is false, so the flash is drawn only on this machine; each machine running
            // the state draws its own.
            if (JailerSkillsExtra.StrideFlash)
            {
                EffectManager.SpawnEffect(
                    JailerSkillsExtra.StrideFlash,
                    new EffectData
                    {
                        origin = at,
                        rotation = Util.QuaternionSafeLookRotation(dashVector),
                        scale = 6f
                    },
                    transmit: false);
            }

            // The shake has amplitude 2 at 20 Hz, lasts 0.25 s and reaches 30 m.
            ShakeEmitter.CreateSimpleShakeEmitter(
                at,
                new Wave { amplitude = 2f, frequency = 20f, cycleOffset = 0f },
                0.25f,
                30f,
                true);
        }

        /// <summary>
        /// The blast where the dash ends, with its effects. Server only.
        /// </summary>
        private void Erupt(Vector3 center)
        {
            // Clients and bodies already gone skip the blast, so damage is dealt once, by the
            // server.
            if (!NetworkServer.active || !characterBody)
            {
                return;
            }

            float radius = Radius;

            // Tagging the damage source as Utility lets the hit be treated as coming from the
            // utility skill.
            DamageTypeCombo damageType = DamageType.Generic;
            damageType.damageSource = DamageSource.Utility;

            // There is no falloff, so every target in range takes full damage, e.g. damage stat 12
            // with a setting of 400 gives 48.
            var blast = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = teamComponent.teamIndex,
                position = center,
                radius = radius,
                baseDamage = damageStat * JailerPlugin.DashBlastDamage.Value / 100f,
                baseForce = 800f,
                crit = RollCrit(),
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = damageType,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            blast.Fire();

            // The blast effect fills the full radius, and a departure pulse at 70% sits inside it,
            // e.g. 5.6 m for an 8 m blast.
            JailerHive.Pulse(JailerSkillsExtra.BlastEffect, center, radius);
            JailerHive.Pulse(JailerSkillsExtra.DepartureEffect, center, radius * 0.7f);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only a state of Death priority can interrupt the dash, so the restore and blast in
            // OnExit are not cut short by other skills.
            return InterruptPriority.Death;
        }
    }
}
