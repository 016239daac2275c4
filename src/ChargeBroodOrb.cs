/*
 * Grows a held orb at the claw while the special button is down, measuring charge as age times
 * attack speed. The charge becomes ready at the minimum and marks each tier reached with a
 * restarted charge sound and a flare. It beats a shake every half second and goes full at the
 * maximum. The authority latches the release and, once ready, hands the clamped charge fraction to
 * FireBroodOrb. OnExit removes the aim override, the orb, the swirl and the sound.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// The singularity's charge: the orb grows at the claw the longer you hold; the tier steps thrum
    /// and flash (the Devastator's cannon charge sound); release once ready fires the singularity.
    /// </summary>
    public class ChargeBroodOrb : BaseSkillState
    {
        private const string Muzzle = "ClawMuzzle";

        private float minTime, maxTime;
        private bool ready, full, released;
        private Transform claw;
        private GameObject heldOrb, chargeEffect;
        private Vector3 heldOrbBaseScale;
        private uint chargeSoundId;
        private RoR2.AimAnimator aimAnimator;
        private RoR2.AimAnimator.DirectionOverrideRequest aimLift;   // raises the aim animation while we charge
        /// <summary>
        /// The last tier and half-second beat already announced; -1 lets the first ones fire.
        /// </summary>
        private int lastStep = -1, lastHalfStep = -1;

        /// <summary>
        /// Attack speed scales charge: at 1.5, two real seconds count as 3.
        /// </summary>
        private float Charge => age * attackSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            JailerAttack.LookUp();

            minTime = JailerPlugin.SpecialMinCharge.Value;
            // maxTime is never below minTime, even if the config sets them the other way round.
            maxTime = Mathf.Max(minTime, JailerPlugin.SpecialMaxCharge.Value);

            // Aim mode held through the whole charge.
            StartAimMode(maxTime + 2f);

            // The raise at charge speed.
            if (!string.IsNullOrEmpty(JailerAttack.ChargeLayer))
                PlayAnimation(JailerAttack.ChargeLayer, JailerAttack.ChargeState, JailerAttack.ChargeRate, Mathf.Max(0.3f, minTime / attackSpeedStat));

            // The Void Reaver's charge sound, or the attack's own when that's missing.
            DevastatorSounds.LookUp();
            if (!string.IsNullOrEmpty(DevastatorSounds.Charge))
                chargeSoundId = Util.PlaySound(DevastatorSounds.Charge, gameObject);
            else if (!string.IsNullOrEmpty(JailerAttack.ChargeSound))
                chargeSoundId = Util.PlaySound(JailerAttack.ChargeSound, gameObject);

            // The body's aim follows the lift.
            aimAnimator = GetAimAnimator();
            // The override recomputes the lifted aim each time the animator asks, so mouse
            // movement still steers it.
            if (aimAnimator) aimLift = aimAnimator.RequestDirectionOverride(() =>
                Singularity.Lifted(GetAimRay().direction, Charge));   // the mouse keeps steering the aim below

            claw = FindModelChild(Muzzle);
            if (claw)
            {
                if (JailerSkillsExtra.HeldOrb)
                {
                    heldOrb = Object.Instantiate(JailerSkillsExtra.HeldOrb, claw.position, claw.rotation, claw);
                    heldOrbBaseScale = JailerSkillsExtra.HeldOrb.transform.localScale * JailerPlugin.SpecialHeldOrbSize.Value;
                    heldOrb.transform.localScale = heldOrbBaseScale * 0.1f;
                }
                if (JailerSkillsExtra.ChargeSwirl)
                {
                    chargeEffect = Object.Instantiate(JailerSkillsExtra.ChargeSwirl, claw.position, claw.rotation, claw);
                    var scaleDuration = chargeEffect.GetComponent<RoR2.ScaleParticleSystemDuration>();
                    // The swirl lasts the real time to full charge: max 3 at attack speed 1.5
                    // gives 2 seconds.
                    if (scaleDuration) scaleDuration.newDuration = maxTime / attackSpeedStat;
                }
            }
        }

        public override void Update()
        {
            base.Update();
            if (!heldOrb) return;

            // Present from the start — small, reaching the minimum size at readiness, then growing with
            // the charge fraction, which holds at full size past the maximum.
            float scale = Charge < minTime
                ? Mathf.Lerp(0.1f, JailerPlugin.SpecialMinSize.Value, Charge / Mathf.Max(0.01f, minTime))
                : Singularity.Lerp(JailerPlugin.SpecialMinSize, JailerPlugin.SpecialMaxSize, Singularity.Fraction(Charge));
            // With minTime 1 and MinSize 1, a charge of 0.5 sets the orb to lerp(0.1, 1, 0.5) =
            // 0.55 of its base scale. The standoff stays at the distance config up to MinSize, and
            // an orb twice MinSize sits twice as far out.
            heldOrb.transform.localScale = heldOrbBaseScale * scale;

            // The bigger the orb, the further it sits from the claw.
            float standoff = JailerPlugin.SpecialHeldOrbDistance.Value
                * Mathf.Max(1f, scale / Mathf.Max(0.1f, JailerPlugin.SpecialMinSize.Value));

            // The orb sits in front of the claw, along the lifted aim.
            if (claw)
                heldOrb.transform.position = claw.position + Singularity.Lifted(GetAimRay().direction, Charge) * standoff;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!ready && Charge >= minTime)
            {
                ready = true;
                Flare(3f);
                // Tier 0 counts as announced at readiness, so the first step sound comes at tier
                // 1.
                lastStep = 0;
            }

            // Each tier the charge reaches: the charge sound starts again and the flare pops.
            if (ready && !full && JailerPlugin.SpecialStepSound.Value)
            {
                // Step sounds and half-second beats both run only between ready and full, and only
                // with the step-sound config on.
                float f = Singularity.Fraction(Charge);
                int step = Singularity.TierIndex(f);
                if (step > lastStep)
                {
                    lastStep = step;
                    // The running charge sound is stopped before it restarts, so only one plays.
                    AkSoundEngine.StopPlayingID(chargeSoundId);
                    string sound = !string.IsNullOrEmpty(DevastatorSounds.Charge) ? DevastatorSounds.Charge : JailerAttack.ChargeSound;
                    if (!string.IsNullOrEmpty(sound)) chargeSoundId = Util.PlaySound(sound, gameObject);
                    // The flare grows with the fraction, from 3 toward 8 at full.
                    Flare(3f + 5f * f);
                }

                // And every half second of charge: the attack's charge sound on every other beat, and a
                // shake that grows with the charge.
                int half = Mathf.FloorToInt((Charge - minTime) * 2f);
                // half counts half-seconds since readiness: 1.2 charge past minTime gives
                // floor(2.4) = 2. Odd beats add the attack's charge sound, once per charge second,
                // and every beat shakes at 0.5 plus 3 times the fraction.
                if (half > lastHalfStep)
                {
                    lastHalfStep = half;
                    if (half % 2 == 1 && !string.IsNullOrEmpty(JailerAttack.ChargeSound))
                        Util.PlaySound(JailerAttack.ChargeSound, gameObject);
                    if (claw)
                        ShakeEmitter.CreateSimpleShakeEmitter(claw.position,
                            new Wave { amplitude = 0.5f + 3f * f, frequency = 25f },
                            0.4f, 25f, true);
                }
            }

            // Checked on every copy; reaching max stops the charge sound and ends the step and
            // beat block above.
            if (!full && Charge >= maxTime)
            {
                full = true;
                Flare(8f);
                AkSoundEngine.StopPlayingID(chargeSoundId);
            }

            // Only the authority reads input and changes state, and a release is latched even
            // before readiness.
            if (!isAuthority) return;

            // The button let go — remembered, even before readiness.
            if (inputBank && !inputBank.skill4.down) released = true;

            // Fires once ready and released; a release before readiness fires as soon as it's ready.
            if (ready && released)
                outer.SetNextState(new FireBroodOrb { charge = Singularity.Fraction(Charge) });
        }

        private void Flare(float scale)
        {
            // Centred on the held orb when it exists, else on the claw; not transmitted, so each
            // copy spawns its own.
            if (claw && JailerSkillsExtra.ReadyFlare)
                EffectManager.SpawnEffect(JailerSkillsExtra.ReadyFlare,
                    new EffectData { origin = heldOrb ? heldOrb.transform.position : claw.position, scale = scale }, false);
        }

        public override void OnExit()
        {
            // Removed so the animator stops lifting the aim once the charge ends.
            if (aimAnimator && aimLift != null) aimAnimator.RemoveRequest(aimLift);

            if (heldOrb) Destroy(heldOrb);
            if (chargeEffect) Destroy(chargeEffect);
            // Also stopped here, which covers an exit before full charge.
            AkSoundEngine.StopPlayingID(chargeSoundId);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
