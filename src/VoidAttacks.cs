/*
 * Implements the entity states behind the two primary skills, plus the lookups they share.
 * ChargeVoidBlast charges and then hands off to FireVoidBlast, which launches a volley of Nullify
 * orbs at once and plays out a recovery; FireVoidStream winds up and then fires single orbs on a
 * timer until the key is released. All three derive from JailerPrimaryState, which drops animation
 * calls while SingularityCharging reports a charge on the body. JailerAttack.LookUp copies
 * animation names, sounds, the muzzle flash and durations from the stock Jailer states into static
 * fields, and ChargeVoidBlast and FireVoidStream call it on entry before reading them.
 */
using EntityStates;
using EntityStates.VoidJailer.Weapon;
using RoR2;
using RoR2.Projectile;
using System;
using System.Text;
using UnityEngine;

namespace VeldaLix;

/// <summary>
/// States of the primary skill, using the Jailer's own attack animations.
/// </summary>
public abstract class JailerPrimaryState : BaseSkillState {
    /// <summary>
    /// Checked on every call rather than once on entry, so a charge that begins mid-state silences
    /// the animation calls that follow.
    /// </summary>
    bool Quiet => JailerAttack.SingularityCharging(gameObject);

    // While the Singularity charges, the primary leaves the model's animator alone.
    protected new void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration) {
        if (!Quiet) base.PlayAnimation(layerName, animationStateName, playbackRateParam, duration);
    }

    protected new void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) {
        if (!Quiet) base.PlayCrossfade(layerName, animationStateName, playbackRateParam, duration, crossfadeDuration);
    }

    /// <summary>
    /// Returning null makes the subclasses' null checks skip direct animator edits, such as
    /// FireVoidStream's playback-rate changes.
    /// </summary>
    protected new Animator GetModelAnimator() => Quiet ? null : base.GetModelAnimator();
}

/// <summary>
/// Reads the Jailer's own attack animations, sounds and muzzle flash off its entity states, and picks the
/// muzzle on the right hand.
/// </summary>
internal static class JailerAttack {
    /// <summary>
    /// Set before the reads, so a failed lookup is never retried; fields keep whatever was assigned
    /// before an exception and their defaults otherwise.
    /// </summary>
    static bool lookedUp;
    public static string ChargeLayer, ChargeState, ChargeRate, ChargeSound;
    public static string FireLayer, FireState, FireRate, FireSound;
    public static GameObject MuzzleFlash;
    /// <summary>
    /// Fallback timings in seconds, kept when the game's value is zero or below or could not be
    /// read.
    /// </summary>
    public static float ChargeDuration = 1.5f, FireDuration = 3f;

    public static string TentacleChargeLayer, TentacleChargeState, TentacleChargeRate;
    public static string TentacleFireLayer, TentacleFireState, TentacleFireRate;
    public static string TentacleExitLayer, TentacleExitState, TentacleExitRate;
    public static float TentacleExitDuration = 1f;

    /// <summary>
    /// False for a missing body or one with no state machine named Weapon, where the Singularity's
    /// charge runs; true only while that machine's current state is a ChargeBroodOrb.
    /// </summary>
    public static bool SingularityCharging(GameObject body) => body && EntityStateMachine
        .FindByCustomName(body, "Weapon") is { } weapon
        && weapon.state is ChargeBroodOrb;

    /// <summary>Reads the Jailer's own animation and muzzle details off its state classes, so the timing
    /// matches the asset instead of guessing it. Left at the defaults if the game's data is missing.</summary>
    public static void LookUp() {
        if (lookedUp) return;
        lookedUp = true;
        try {
            // The tentacle block is tried on its own, so if it throws, the claw details below can
            // still be read.
            TentacleChargeLayer = EntityStates.VoidJailer.Weapon.ChargeCapture.animationLayerName;
            TentacleChargeState = EntityStates.VoidJailer.Weapon.ChargeCapture.animationStateName;
            TentacleChargeRate = EntityStates.VoidJailer.Weapon.ChargeCapture.animationPlaybackRateName;
            // Capture2's values are instance fields, so a throwaway instance is filled by
            // InitializeStateFields with that state's configured values and then read.
            var capture = new Capture2();
            EntityStateCatalog.InitializeStateFields(capture);
            TentacleFireLayer = capture.animationLayerName;
            TentacleFireState = capture.animationStateName;
            TentacleFireRate = capture.animationPlaybackRateName;
            TentacleExitLayer = EntityStates.VoidJailer.Weapon.ExitCapture.animationLayerName;
            TentacleExitState = EntityStates.VoidJailer.Weapon.ExitCapture.animationStateName;
            TentacleExitRate = EntityStates.VoidJailer.Weapon.ExitCapture.animationPlaybackRateName;
            if (EntityStates.VoidJailer.Weapon.ExitCapture.duration > 0f) TentacleExitDuration = EntityStates.VoidJailer.Weapon.ExitCapture.duration;
            JailerPlugin.Log.LogDebug($"Tentacle animations: charge '{TentacleChargeLayer}/{TentacleChargeState}' ({EntityStates.VoidJailer.Weapon.ChargeCapture.duration}s), " +
                $"fire '{TentacleFireLayer}/{TentacleFireState}' ({capture.baseDuration}s), exit '{TentacleExitLayer}/{TentacleExitState}' ({TentacleExitDuration}s).");
        } catch (Exception e) {
            JailerPlugin.Log.LogWarning($"Couldn't read the Jailer's tentacle animations, using the claw ones: {e.Message}");
        }
        // If this block throws, the string fields left null are treated as absent by the states,
        // which check each one before playing it.
        try {
            ChargeLayer = EntityStates.VoidJailer.Weapon.ChargeFire.animationLayerName;
            ChargeState = EntityStates.VoidJailer.Weapon.ChargeFire.animationStateName;
            ChargeRate = EntityStates.VoidJailer.Weapon.ChargeFire.animationPlaybackRateName;
            ChargeSound = EntityStates.VoidJailer.Weapon.ChargeFire.attackSoundEffect;
            if (EntityStates.VoidJailer.Weapon.ChargeFire.baseDuration > 0f) ChargeDuration = EntityStates.VoidJailer.Weapon.ChargeFire.baseDuration;

            // Fire's sound, flash and duration are instance fields, read the same way as
            // Capture2's; its animation names are static.
            var fire = new EntityStates.VoidJailer.Weapon.Fire();
            EntityStateCatalog.InitializeStateFields(fire);
            FireLayer = EntityStates.VoidJailer.Weapon.Fire.animationLayerName;
            FireState = EntityStates.VoidJailer.Weapon.Fire.animationStateName;
            FireRate = EntityStates.VoidJailer.Weapon.Fire.animationPlaybackRateName;
            FireSound = fire.attackSoundString;
            MuzzleFlash = fire.effectPrefab;
            if (fire.baseDuration > 0f) FireDuration = fire.baseDuration;
        } catch (Exception e) {
            JailerPlugin.Log.LogWarning($"Couldn't read the Jailer's attack details: {e.Message}");
        }
        JailerPlugin.Log.LogDebug($"Jailer attack timing: charge {ChargeDuration}s, fire {FireDuration}s.");
    }

    /// <summary>The muzzle the primary fires from: the configured one, unless it is empty or "auto", in which
    /// case the muzzle or arm child furthest right of the body's centre, with muzzles preferred.</summary>
    public static string RightHandMuzzle(EntityStates.BaseState state) {
        string configured = JailerPlugin.PrimaryMuzzle.Value;
        // A configured name is returned without checking that the model has such a child.
        if (!string.IsNullOrEmpty(configured) && configured != "auto") return configured;
        ChildLocator locator = state.GetModelChildLocator();
        CharacterDirection direction = state.characterDirection;
        // Without a child locator or a facing direction there is nothing to measure, so the claw
        // muzzle name is used.
        if (!locator || !direction) return "ClawMuzzle";

        // Crossing world up with the facing direction gives the body's rightward horizontal axis
        // in Unity's left-handed space; each child's offset from the core projected onto it is
        // metres to the right, negative to the left.
        Vector3 rightAxis = Vector3.Cross(Vector3.up, direction.forward).normalized;
        Vector3 origin = state.characterBody.corePosition;

        string bestMuzzle = null;
        float bestRight = float.MinValue;
        var diagnostics = new StringBuilder("Right hand search (how far right of center, in meters): ");
        foreach (var pair in locator.transformPairs) {
            Transform transform = pair.transform;
            if (!transform) continue;
            float right = Vector3.Dot(transform.position - origin, rightAxis);
            // Every child is logged, including those the name filter below skips.
            diagnostics.Append($"{pair.name} {right:0.00}, ");
            if (!pair.name.Contains("Muzzle") && !pair.name.Contains("Arm")) continue;
            // The bonus only ranks candidates; a child must still lie strictly right of centre. An
            // arm 0.8 m right scores 0.8 and a muzzle 0.4 m right scores 0.9, so the muzzle is
            // chosen.
            float score = right + (pair.name.Contains("Muzzle") ? 0.5f : 0f); // muzzles win over bare arms
            if (right > 0f && score > bestRight) {
                bestRight = score;
                bestMuzzle = pair.name;
            }
        }
        // Used when no muzzle or arm child lies right of centre.
        bestMuzzle ??= "RightArm";
        JailerPlugin.Log.LogDebug(diagnostics + $"chosen: {bestMuzzle}");
        return bestMuzzle;
    }
}

/// <summary>
/// Charge up. After the charge time passes, hands off to <see cref="FireVoidBlast"/>.
/// </summary>
public class ChargeVoidBlast : JailerPrimaryState {
    /// <summary>
    /// Found from the first body to charge and then shared by every later ChargeVoidBlast, so later
    /// changes to the muzzle setting do not affect it.
    /// </summary>
    static string cachedMuzzle;

    /// <summary>
    /// Owned by this state and destroyed in OnExit, whether the charge finished or was interrupted.
    /// </summary>
    GameObject chargeEffect;
    float duration;

    public override void OnEnter() {
        base.OnEnter();
        JailerAttack.LookUp();
        cachedMuzzle ??= JailerAttack.RightHandMuzzle(this);

        // A configured time of zero or below falls back to the Jailer's own; either is divided by
        // attack speed, so 1.5 s at attack speed 1.5 charges in 1 s.
        float charge = JailerPlugin.PrimaryChargeTime.Value > 0f ? JailerPlugin.PrimaryChargeTime.Value : JailerAttack.ChargeDuration;
        duration = charge / attackSpeedStat;
        StartAimMode(duration + 2f);

        // The tentacle clip is preferred; the claw clip plays only when the tentacle lookup gave
        // no state name.
        if (!string.IsNullOrEmpty(JailerAttack.TentacleChargeState))
            PlayAnimation(JailerAttack.TentacleChargeLayer, JailerAttack.TentacleChargeState, JailerAttack.TentacleChargeRate, duration);
        else if (!string.IsNullOrEmpty(JailerAttack.ChargeLayer))
            PlayAnimation(JailerAttack.ChargeLayer, JailerAttack.ChargeState, JailerAttack.ChargeRate, duration);

        if (!string.IsNullOrEmpty(JailerAttack.ChargeSound)) Util.PlaySound(JailerAttack.ChargeSound, gameObject);

        Transform muzzleTransform = FindModelChild(cachedMuzzle);
        if (muzzleTransform && JailerSkills.ChargeEffect) {
            // Parented to the muzzle so it follows the hand, with its particle duration stretched
            // to the charge time when the effect supports that.
            chargeEffect = UnityEngine.Object.Instantiate(JailerSkills.ChargeEffect, muzzleTransform.position, muzzleTransform.rotation, muzzleTransform);
            var scaleDuration = chargeEffect.GetComponent<ScaleParticleSystemDuration>();
            if (scaleDuration) scaleDuration.newDuration = duration;
        }
    }

    public override void OnExit() {
        if (chargeEffect) EntityState.Destroy(chargeEffect);
        base.OnExit();
    }

    /// <summary>
    /// An interrupt of Skill priority or higher ends the charge before FixedUpdate hands off, and
    /// then no orb is fired.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;

    public override void FixedUpdate() {
        base.FixedUpdate();
        // Only the authority moves on, handing over the muzzle it charged at so the volley leaves
        // the same hand.
        if (isAuthority && fixedAge >= duration) {
            outer.SetNextState(new FireVoidBlast { muzzle = cachedMuzzle });
        }
    }
}

/// <summary>
/// Fire the void blast: fires the projectile(s) at once, then plays out the recovery.
/// </summary>
public class FireVoidBlast : JailerPrimaryState {
    float duration;
    /// <summary>
    /// Seconds the tentacle stays thrust out before retracting.
    /// </summary>
    float fireHold;
    /// <summary>
    /// Set once the exit clip has played, so FixedUpdate and OnExit play it at most once between
    /// them.
    /// </summary>
    bool retracted;
    /// <summary>
    /// ChargeVoidBlast always sets this; the default applies only to an instance made without it.
    /// </summary>
    public string muzzle = "ClawMuzzle";

    public override void OnEnter() {
        base.OnEnter();

        // Zero or below falls back to the Jailer's own duration; at attack speed 2 a 3 s recovery
        // lasts 1.5 s.
        float recoveryTime = JailerPlugin.PrimaryRecoveryTime.Value > 0f ? JailerPlugin.PrimaryRecoveryTime.Value : JailerAttack.FireDuration;
        duration = recoveryTime / attackSpeedStat;
        StartAimMode(duration + 1f);

        // Clamped to duration, so the retract in FixedUpdate begins before the state ends; the
        // tentacle clip plays over the hold, the claw clip over the whole recovery.
        fireHold = Mathf.Min(JailerPlugin.PrimaryFireHoldTime.Value / attackSpeedStat, duration);
        if (!string.IsNullOrEmpty(JailerAttack.TentacleFireState))
            PlayAnimation(JailerAttack.TentacleFireLayer, JailerAttack.TentacleFireState, JailerAttack.TentacleFireRate, fireHold);
        else if (!string.IsNullOrEmpty(JailerAttack.FireLayer))
            PlayAnimation(JailerAttack.FireLayer, JailerAttack.FireState, JailerAttack.FireRate, duration);

        // Sound, flash, recoil and bloom run on every client; from the authority check on, only
        // the owner continues, so each orb is spawned once.
        if (!string.IsNullOrEmpty(JailerAttack.FireSound)) Util.PlaySound(JailerAttack.FireSound, gameObject);

        if (JailerAttack.MuzzleFlash) EffectManager.SimpleMuzzleFlash(JailerAttack.MuzzleFlash, gameObject, muzzle, false);

        AddRecoil(-2f, -3f, -0.5f, 0.5f);
        characterBody.AddSpreadBloom(1f);

        if (!isAuthority) return;
        Ray aimRay = GetAimRay();
        // Fired from the visible muzzle rather than the hidden aim origin, which sits up and behind.
        Transform muzzleTransform = FindModelChild(muzzle);
        Vector3 fireOrigin = muzzleTransform ? muzzleTransform.position : aimRay.origin;
        Vector3 direction = aimRay.direction;
        if (muzzleTransform) {
            Vector3 toTarget = JailerAim.GetAimPoint(aimRay, gameObject) - fireOrigin;
            // An aim point within half a metre of the muzzle (squared distance 0.25) keeps the aim
            // ray's direction, so a zero or tiny offset is never normalized.
            if (toTarget.sqrMagnitude > 0.25f) direction = toTarget.normalized;
        }

        DamageTypeCombo damageTypeCombo = DamageType.Nullify;
        damageTypeCombo.damageSource = DamageSource.Primary;
        // At least one orb is fired even when the setting is zero or negative.
        int orbs = Mathf.Max(1, JailerPlugin.PrimaryOrbCount.Value);
        // The setting is a percentage: 20 gives ±0.2, so a base speed of 80 varies between 64 and
        // 96, floored at 1.
        float speedVariation = JailerPlugin.PrimarySpeedVariation.Value / 100f;
        // Rolled once, so the whole volley crits or none of it does.
        bool crit = RollCrit();
        for (int i = 0; i < orbs; i++) {
            Vector3 shot = Util.ApplySpread(direction, 0f, JailerPlugin.PrimarySpread.Value, 1f, 1f);
            float speed = JailerPlugin.PrimarySpeed.Value * (1f + UnityEngine.Random.Range(-speedVariation, speedVariation));
            // Damage treats the setting as a percent of the damage stat: 300 at a damage stat of
            // 12 gives 36 per orb.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo {
                projectilePrefab = JailerSkills.PrimaryProjectile,
                position = fireOrigin,
                rotation = Util.QuaternionSafeLookRotation(shot),
                owner = gameObject,
                damage = damageStat * JailerPlugin.PrimaryDamage.Value / 100f,
                force = 150f,
                crit = crit,
                damageTypeOverride = damageTypeCombo,
                useSpeedOverride = true,
                _speedOverride = Mathf.Max(1f, speed),
            });
        }
    }

    public override void FixedUpdate() {
        base.FixedUpdate();
        // Pulls the tentacle back once the hold is over.
        if (!retracted && fixedAge >= fireHold && !string.IsNullOrEmpty(JailerAttack.TentacleExitState)) {
            retracted = true;
            // The exit clip takes the Jailer's exit time over attack speed, cut to the recovery
            // left after the hold but at least 0.1 s: exit 1 s, duration 3 s, hold 0.5 s gives
            // min(1, 2.5) = 1 s. No authority check, so every client animates it.
            float exitTime = Mathf.Min(JailerAttack.TentacleExitDuration / attackSpeedStat, Mathf.Max(0.1f, duration - fireHold));
            PlayAnimation(JailerAttack.TentacleExitLayer, JailerAttack.TentacleExitState, JailerAttack.TentacleExitRate, exitTime);
        }
        if (isAuthority && fixedAge >= duration) {
            outer.SetNextStateToMain();
        }
    }

    public override void OnExit() {
        // Stopped mid-burst: still pull back, instead of freezing the head forward.
        if (!retracted && !string.IsNullOrEmpty(JailerAttack.TentacleExitState)) {
            // A fixed 0.3 s retract, not scaled by attack speed.
            PlayAnimation(JailerAttack.TentacleExitLayer, JailerAttack.TentacleExitState, JailerAttack.TentacleExitRate, 0.3f);
        }
        base.OnExit();
    }

    /// <summary>
    /// For the first 0.3 s only PrioritySkill or higher can interrupt the volley; after that Skill
    /// is enough.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => fixedAge < 0.3f ? InterruptPriority.PrioritySkill : InterruptPriority.Skill;
}

/// <summary>
/// The alternate primary: after a windup, fires the same Nullify orbs as a stream, a few times a second for
/// as long as the key is held.
/// </summary>
public class FireVoidStream : JailerPrimaryState {
    /// <summary>The right hand's barrel, matching the primary.</summary>
    static string cachedMuzzle;

    /// <summary>
    /// Windup and raise are the attack-speed-scaled phases before the first shot; shotTimer counts
    /// seconds down to the next orb.
    /// </summary>
    float windupTime, raiseTime; float shotTimer;
    /// <summary>
    /// Drives the every-Nth sound and flash.
    /// </summary>
    int shotsFired;
    bool thrustStarted;
    /// <summary>
    /// Set once the fire clip's rate is frozen, so the freeze happens only once.
    /// </summary>
    bool armHeld;

    public override void OnEnter() {
        base.OnEnter();
        JailerAttack.LookUp();
        cachedMuzzle ??= JailerAttack.RightHandMuzzle(this);
        windupTime = JailerPlugin.StreamWindupTime.Value / attackSpeedStat;
        raiseTime = JailerPlugin.StreamRaiseTime.Value / attackSpeedStat;
        // The first orb leaves when windup and raise are both over: 0.5 s and 0.3 s at attack
        // speed 1 give a first shot at 0.8 s.
        shotTimer = windupTime + raiseTime;
        StartAimMode(2f);

        // Only the charge-up clip plays at first; the thrust below starts once the windup time is up.
        if (windupTime > 0f && !string.IsNullOrEmpty(JailerAttack.TentacleChargeState))
            PlayCrossfade(JailerAttack.TentacleChargeLayer, JailerAttack.TentacleChargeState, JailerAttack.TentacleChargeRate, windupTime, 0.15f);
        else StartThrust();
    }

    void StartThrust() {
        thrustStarted = true;
        if (!string.IsNullOrEmpty(JailerAttack.TentacleFireState))
            PlayCrossfade(JailerAttack.TentacleFireLayer, JailerAttack.TentacleFireState, JailerAttack.TentacleFireRate, Mathf.Max(0.05f, raiseTime), 0.15f);
    }

    public override void FixedUpdate() {
        base.FixedUpdate();
        StartAimMode(1f);
        // Starts the thrust once the windup has passed, unless it already started on entry because
        // there was no windup or no charge clip.
        if (!thrustStarted && fixedAge >= windupTime) StartThrust();
        // Just before the release, freeze the tentacle at its raised pose.
        if (thrustStarted && !armHeld && fixedAge >= windupTime + raiseTime * 0.9f) {
            armHeld = true;
            // Zeroing the playback-rate parameter holds the fire clip at about 90% of the raise;
            // while the Singularity charges this animator is null and nothing is frozen.
            var animator = GetModelAnimator();
            if (animator && !string.IsNullOrEmpty(JailerAttack.TentacleFireRate)) animator.SetFloat(JailerAttack.TentacleFireRate, 0f);
        }
        shotTimer -= Time.fixedDeltaTime;
        if (shotTimer <= 0f) {
            // The interval is added to the leftover rather than replacing it, so overshoot carries
            // over and the average rate holds, with at most one orb per tick. At 5 shots per
            // second and attack speed 1.25 the interval is 0.16 s; rates below 0.1 count as 0.1.
            shotTimer += 1f / Mathf.Max(0.1f, JailerPlugin.StreamShotsPerSecond.Value) / attackSpeedStat;
            FireOrb();
        }
        // Releasing the key during windup or raise does not end the state; afterwards the
        // authority leaves as soon as the key is up, or at once with no input bank.
        if (isAuthority && fixedAge >= windupTime + raiseTime) {
            // Released: only once the key is let go.
            if (!inputBank || !inputBank.skill1.down) outer.SetNextStateToMain();
        }
    }

    void FireOrb() {
        // shotsFired starts at zero, so the first orb gets the sound and flash when enabled; with
        // every set to 3 they come on orbs 0, 3, 6 and so on, and zero or below turns them off.
        int soundEvery = JailerPlugin.StreamSoundEvery.Value;
        if (!string.IsNullOrEmpty(JailerAttack.FireSound) && soundEvery > 0 && shotsFired % soundEvery == 0)
            Util.PlaySound(JailerAttack.FireSound, gameObject);
        int flashEvery = JailerPlugin.StreamFlashEvery.Value;
        if (JailerAttack.MuzzleFlash && flashEvery > 0 && shotsFired % flashEvery == 0)
            EffectManager.SimpleMuzzleFlash(JailerAttack.MuzzleFlash, gameObject, cachedMuzzle, false);
        // Counted before the authority check, so the count advances on clients that spawn no orbs
        // too.
        shotsFired++;

        AddRecoil(-0.15f, -0.25f, -0.08f, 0.08f);
        characterBody.AddSpreadBloom(0.1f);

        if (!isAuthority) return;
        // FromMuzzle supplies the start point and direction from the cached muzzle; spread is
        // applied after.
        JailerAim.FromMuzzle(this, cachedMuzzle, out Vector3 fireOrigin, out Vector3 aimDirection);
        Vector3 direction = Util.ApplySpread(aimDirection, 0f, JailerPlugin.StreamSpread.Value, 1f, 1f);

        DamageTypeCombo damageTypeCombo = DamageType.Nullify;
        damageTypeCombo.damageSource = DamageSource.Primary;
        // Unlike the blast, crit is rolled per orb, and speed is the primary's base speed with no
        // variation or floor.
        ProjectileManager.instance.FireProjectile(new FireProjectileInfo {
            projectilePrefab = JailerSkills.StreamProjectile,
            position = fireOrigin,
            rotation = Util.QuaternionSafeLookRotation(direction),
            owner = gameObject,
            damage = damageStat * JailerPlugin.StreamDamage.Value / 100f,
            force = 150f,
            crit = RollCrit(),
            damageTypeOverride = damageTypeCombo,
            useSpeedOverride = true,
            _speedOverride = JailerPlugin.PrimarySpeed.Value
        });
    }

    public override void OnExit() {
        // Put the playback speed back before the recovery clip, or it plays at the frozen rate.
        var animator = GetModelAnimator();
        if (animator && !string.IsNullOrEmpty(JailerAttack.TentacleFireRate)) animator.SetFloat(JailerAttack.TentacleFireRate, 1f);
        // Recover back to neutral through the Jailer's own exit animation.
        if (!string.IsNullOrEmpty(JailerAttack.TentacleExitState))
            PlayCrossfade(JailerAttack.TentacleExitLayer, JailerAttack.TentacleExitState, JailerAttack.TentacleExitRate, 0.4f / attackSpeedStat, 0.15f);
        base.OnExit();
    }

    /// <summary>
    /// Skill priority or higher can interrupt the stream at any point, including the windup.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
}
