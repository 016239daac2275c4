/*
 * Carries out the step in timed phases. On entry it vanishes at once: the departure blast and
 * effects fire, and the invisibility and hurtbox counters are raised. FixedUpdate moves the body
 * to target after VanishDelay and calls Reappear once VanishDelay plus ReappearDelay has passed,
 * which lowers the counters and fires the arrival blast. Blasts run only on the server, while
 * enemy counting, the move and leaving the state run only on the authority. Enemies found at both
 * ends are summed, and OnExit turns the total into a cooldown refund.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// The step itself, at Meridian's Will's own timing: vanish (sound, invisible, the streak glides
    /// across), reappear at the chosen spot (flash, the circles, the whirlwind).
    /// The model and hurtbox go invisible through the same counters the base game uses.
    /// </summary>
    public class VoidStepTeleport : BaseSkillState
    {
        /// <summary>Chosen by the authority, in the aim state.</summary>
        public Vector3 target;

        /// <summary>
        /// Each flag marks a phase as done so it runs once; OnExit reads vanished and reappeared to
        /// tell whether the counters are still raised.
        /// </summary>
        private bool vanished, teleported, reappeared;
        private Vector3 start;
        private GameObject streak;
        private int enemiesHit;                    // for the utility refund

        /// <summary>
        /// Either may be null when the model lacks the component; every use checks first.
        /// </summary>
        private CharacterModel characterModel;
        private HurtBoxGroup hurtBoxGroup;

        public override void OnEnter()
        {
            base.OnEnter();
            MeridianNumbers.LookUp();

            var model = GetModelTransform();
            if (model)
            {
                characterModel = model.GetComponent<CharacterModel>();
                hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
            }

            Vanish();
        }

        /// <summary>The enemies caught in the spot's sphere right now.</summary>
        private int CountEnemies(Vector3 center)
        {
            var search = new SphereSearch
            {
                origin = center,
                radius = MeridianNumbers.Radius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.Ignore,
            };
            search.RefreshCandidates();
            // Keeps only hurtboxes on teams hostile to this body's team.
            search.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(teamComponent.teamIndex));
            // One entry per body, so an enemy with several hurtboxes counts once.
            search.FilterCandidatesByDistinctHurtBoxEntities();
            return search.GetHurtBoxes().Length;
        }

        /// <summary>A camera shake at a spot, scaled by the config and the given strength.</summary>
        private void Shake(Vector3 position, float strength)
        {
            float amplitude = JailerPlugin.UtilityShake.Value * strength;
            // With a config of 1, the departure (strength 0.6) shakes at wave amplitude 2.4 and
            // the arrival at 4; a config of zero or less turns shaking off.
            if (amplitude <= 0f) return;

            var wave = new Wave { amplitude = 4f * amplitude, frequency = 25f, cycleOffset = 0f };
            // The shake reaches three blast radii, e.g. 30 units for a radius of 10.
            RoR2.ShakeEmitter.CreateSimpleShakeEmitter(position, wave, 0.35f, MeridianNumbers.Radius * 3f, true);
        }

        private void Vanish()
        {
            vanished = true;
            // The starting core position anchors both the streak's path and the departure blast.
            start = characterBody.corePosition;

            // The streak faces the arrival.
            if (JailerDash.Trail)
                streak = Object.Instantiate(JailerDash.Trail, start, Util.QuaternionSafeLookRotation(target - start));

            // Counted before the departure blast fires. The two ends are counted separately, so an
            // enemy inside both spheres counts twice.
            if (isAuthority) enemiesHit += CountEnemies(start);

            if (!string.IsNullOrEmpty(MeridianNumbers.BeginSound))
                Util.PlaySound(MeridianNumbers.BeginSound, gameObject);

            // The departure boom — the Devastator's cannon fire sound.
            DevastatorSounds.LookUp();
            DevastatorSounds.PlayAt(DevastatorSounds.Fire, start);

            SpawnFlash(start);
            Shake(start, 0.6f);

            // The departure blast, where we left — then he's gone.
            Blast(start, false);

            // Raised exactly once here and lowered exactly once, in Reappear or in OnExit, which
            // keeps the counters balanced.
            if (characterModel) characterModel.invisibilityCount++;
            if (hurtBoxGroup) hurtBoxGroup.hurtBoxesDeactivatorCounter++;
            if (characterMotor) characterMotor.velocity = Vector3.zero;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // He doesn't move under his own power while he's vanished.
            if (characterMotor) characterMotor.velocity = Vector3.zero;

            float vanish = MeridianNumbers.VanishDelay;

            // In transit, the streak rides along to the destination.
            if (streak)
            {
                // t runs from 0 to 1 over both delays, with the divisor floored at 0.05 so it is
                // never zero; with 0.2 + 0.2, at 0.1 s t is 0.25 and SmoothStep eases that to
                // about 0.156 of the way.
                float t = Mathf.Clamp01(fixedAge / Mathf.Max(0.05f, vanish + MeridianNumbers.ReappearDelay));
                streak.transform.position = Vector3.Lerp(start, target + Vector3.up * 1.5f, Mathf.SmoothStep(0f, 1f, t));
            }

            // The move happens once; only the authority calls TeleportHelper, while every copy
            // spawns the arrival flash.
            if (!teleported && fixedAge >= vanish)
            {
                teleported = true;
                if (isAuthority) TeleportHelper.TeleportBody(characterBody, target);
                SpawnFlash(target + Vector3.up * 1.5f);
            }

            if (teleported && !reappeared && fixedAge >= vanish + MeridianNumbers.ReappearDelay)
                Reappear();

            // Checked after Reappear on the same tick, so the state ends on the tick the step
            // completes.
            if (isAuthority && reappeared)
                outer.SetNextStateToMain();
        }

        /// <summary>Back into the world: visible first, then the effects.</summary>
        private void Reappear()
        {
            // Set first so OnExit will not lower the counters a second time.
            reappeared = true;

            if (characterModel) characterModel.invisibilityCount--;
            if (hurtBoxGroup) hurtBoxGroup.hurtBoxesDeactivatorCounter--;

            if (!string.IsNullOrEmpty(MeridianNumbers.EndSound))
                Util.PlaySound(MeridianNumbers.EndSound, gameObject);

            SpawnFlash(target + Vector3.up * 1.5f);
            Shake(target, 1f);

            // The enemies at the arrival count toward the refund too, counted before the arrival
            // blast like those at the departure, so the ones it kills are not missed.
            if (isAuthority) enemiesHit += CountEnemies(target);

            // The arrival blast.
            Blast(target, true);
            // The streak is kept for 0.3 seconds before being destroyed.
            if (streak) Object.Destroy(streak, 0.3f);
        }

        public override void OnExit()
        {
            // If the state ended some other way mid-blink, make sure he's back and targetable.
            if (vanished && !reappeared)
            {
                if (characterModel) characterModel.invisibilityCount--;
                if (hurtBoxGroup) hurtBoxGroup.hurtBoxesDeactivatorCounter--;
            }
            // Covers an exit while the streak still exists. The refund after it is enemies times
            // the per-hit config, e.g. 3 enemies at 0.5 gives 1.5 seconds set on a
            // DelayedUtilityRefund added to the body; nothing is added with no enemies or a zero
            // config.
            if (streak) Object.Destroy(streak, 0.3f);

            // The cooldown coming back — a share per enemy caught at either end.
            if (isAuthority && enemiesHit > 0 && JailerPlugin.UtilityRefundPerHit.Value > 0f)
                gameObject.AddComponent<DelayedUtilityRefund>().seconds = enemiesHit * JailerPlugin.UtilityRefundPerHit.Value;

            base.OnExit();
        }

        private void SpawnFlash(Vector3 position)
        {
            // Not transmitted, so each copy that runs the state spawns its own flash.
            if (JailerSkillsExtra.StrideFlash)
                EffectManager.SpawnEffect(JailerSkillsExtra.StrideFlash,
                    new EffectData { origin = position, scale = 8f }, false);
        }

        /// <summary>
        /// The blink's circles at a spot, like Meridian's Will's two blasts, and a blast of the
        /// skill's damage counted as the utility skill.
        /// </summary>
        private void Blast(Vector3 center, bool arriving)
        {
            // Server only, where the blast and the transmitted effects below are created once;
            // also skipped if the body is gone.
            if (!NetworkServer.active || !characterBody) return;

            float radius = MeridianNumbers.Radius;

            // The departure draws DepartureEffect at 0.6 of the radius. The arrival draws
            // ArrivalEffect at full radius plus DepartureEffect at 0.7, so with radius 10 the
            // circles are 6, or 10 and 7.
            if (arriving && JailerSkillsExtra.ArrivalEffect)
                EffectManager.SpawnEffect(JailerSkillsExtra.ArrivalEffect,
                    new EffectData { origin = center, scale = radius }, true);
            else if (!arriving && JailerSkillsExtra.DepartureEffect)
                EffectManager.SpawnEffect(JailerSkillsExtra.DepartureEffect,
                    new EffectData { origin = center, scale = radius * 0.6f }, true);

            if (arriving && JailerSkillsExtra.DepartureEffect)
                EffectManager.SpawnEffect(JailerSkillsExtra.DepartureEffect,
                    new EffectData { origin = center, scale = radius * 0.7f }, true);

            DamageTypeCombo stepDamage = DamageType.Generic;
            // Tagged with the utility skill's damage source.
            stepDamage.damageSource = DamageSource.Utility;

            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = teamComponent.teamIndex,
                position = center,
                radius = radius,
                baseDamage = damageStat * JailerPlugin.UtilityBlastDamage.Value / 100f,
                baseForce = 800f,
                crit = RollCrit(),
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = stepDamage,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();

            if (JailerSkillsExtra.BlastEffect)
                EffectManager.SpawnEffect(JailerSkillsExtra.BlastEffect,
                    new EffectData { origin = center, scale = radius }, true);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The point picked on the authority travels with the state, so the server and other
            // clients use the same arrival.
            writer.Write(target);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            target = reader.ReadVector3();
        }

        /// <summary>
        /// Only a death-level interrupt can end the blink, so ordinary skill and stun interrupts
        /// cannot cut it off mid-teleport.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
