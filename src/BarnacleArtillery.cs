/*
 * Runs the big barnacle's attack state. It holds a charge effect at the muzzle, then fires once,
 * then stays in recovery before returning to the main state. Animation, sound and effect names sit
 * in static fields that LookUp resolves on entry, and any empty one is skipped. Fire runs on every
 * machine for sound and visuals, but only the authority spawns the projectile. It lobs at the AI's
 * current enemy with a solved speed, or falls back to an arc along the aim ray.
 */
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    // Charges a shot held at the muzzle, then lobs it at whatever the AI is hunting.
    public partial class BarnacleArtillery : BaseSkillState
    {
        /// <summary>
        /// These are static, so the resolved names and effects are shared by every
        /// BarnacleArtillery instance.
        /// </summary>
        private static bool lookedUp;
        private static string chargeLayer, chargeState, chargeRate, chargeSound;
        private static string fireLayer, fireState, fireRate, fireSound;
        private static string muzzle;
        private static GameObject chargeVfx, muzzleFlash;
        private static float crossfade = 0.3f;

        private float chargeTime;
        private float recovery;
        private bool fired;

        private GameObject heldShot;

        public override void OnEnter()
        {
            base.OnEnter();
            LookUp();

            // Both phases get shorter with attack speed. For example, BigBarnacleChargeTime 2 at
            // 1.25 attack speed gives a 1.6 s charge and a 0.96 s recovery.
            chargeTime = JailerPlugin.BigBarnacleChargeTime.Value / attackSpeedStat;
            recovery = 1.2f / attackSpeedStat;

            if (!string.IsNullOrEmpty(chargeState))
                PlayCrossfade(chargeLayer, chargeState, chargeRate, chargeTime, Mathf.Max(crossfade, 0.25f));
            if (!string.IsNullOrEmpty(chargeSound)) Util.PlaySound(chargeSound, gameObject);

            Transform muzzleTransform = !string.IsNullOrEmpty(muzzle) ? FindModelChild(muzzle) : null;
            if (muzzleTransform && chargeVfx)
            {
                // The effect is parented to the muzzle so it follows the animation. It is scaled
                // by both the barnacle size and the held-shot multiplier.
                heldShot = Object.Instantiate(chargeVfx, muzzleTransform.position, muzzleTransform.rotation, muzzleTransform);
                heldShot.transform.localScale *= JailerPlugin.BigBarnacleSize.Value * JailerPlugin.BigBarnacleHeldShotSize.Value;
                ScaleParticleSystemDuration dur = heldShot.GetComponent<ScaleParticleSystemDuration>();
                // The charge particles are stretched to last the same time as the charge.
                if (dur) dur.newDuration = chargeTime;
            }
        }

        /// <summary>Reads the Void Barnacle's own attack animations, sounds, muzzle and effects off its
        /// states, once. Whatever can't be read stays empty and is skipped.</summary>
        private static void LookUp()
        {
            if (lookedUp) return;
            lookedUp = true;
            try
            {
                // Both states keep these in instance fields, so throwaway instances are filled by
                // InitializeStateFields with the states' configured values and then read.
                var charge = new EntityStates.VoidBarnacle.Weapon.ChargeFire();
                EntityStateCatalog.InitializeStateFields(charge);
                chargeLayer = charge.animationLayerName;
                chargeState = charge.animationStateName;
                chargeRate = charge.animationPlaybackRateName;
                chargeSound = charge.windUpSoundString;
                chargeVfx = charge.chargeVfxPrefab;
                if (charge.crossfadeDuration > 0f) crossfade = charge.crossfadeDuration;

                var fire = new EntityStates.VoidBarnacle.Weapon.Fire();
                EntityStateCatalog.InitializeStateFields(fire);
                fireLayer = fire.animationLayerName;
                fireState = fire.animationStateName;
                fireRate = fire.animationPlaybackRateName;
                fireSound = fire.attackSoundString;
                muzzleFlash = fire.muzzleflashEffectPrefab;
                muzzle = fire.muzzleName;
            }
            catch (System.Exception e)
            {
                JailerPlugin.Log.LogWarning($"Couldn't read the Void Barnacle's attack: {e.Message}");
            }
            JailerPlugin.Log.LogDebug($"Void Barnacle attack: charge '{chargeLayer}/{chargeState}', fire '{fireLayer}/{fireState}', muzzle '{muzzle}'.");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The fired flag makes sure the shot happens once, on the first tick at or past the
            // charge time.
            if (!fired && fixedAge >= chargeTime) Fire();

            // Only the authority moves the state machine on, and only after the full recovery that
            // follows the shot.
            if (isAuthority && fired && fixedAge >= chargeTime + recovery)
                outer.SetNextStateToMain();
        }

        private void Fire()
        {
            fired = true;
            // The held charge effect is removed as the real shot leaves.
            if (heldShot) EntityState.Destroy(heldShot);

            if (!string.IsNullOrEmpty(fireState))
                PlayCrossfade(fireLayer, fireState, fireRate, recovery, Mathf.Max(crossfade * 0.5f, 0.1f));
            if (!string.IsNullOrEmpty(fireSound)) Util.PlaySound(fireSound, gameObject);
            DevastatorSounds.LookUp();
            if (!string.IsNullOrEmpty(DevastatorSounds.Fire))
                Util.PlaySound(DevastatorSounds.Fire, gameObject);

            Transform muzzleTransform = !string.IsNullOrEmpty(muzzle) ? FindModelChild(muzzle) : null;
            if (muzzleFlash && muzzleTransform)
                EffectManager.SpawnEffect(muzzleFlash,
                    new EffectData { origin = muzzleTransform.position, rotation = muzzleTransform.rotation, scale = 2f * JailerPlugin.BigBarnacleSize.Value },
                    transmit: false);

            // Everything up to here is cosmetic. Only the authority spawns the projectile, and
            // only if its prefab exists.
            if (!isAuthority || !JailerSkillsExtra.BarrageProjectile) return;

            Ray aim = GetAimRay();
            // With no muzzle the shot starts 1.5 units along the aim ray.
            Vector3 from = muzzleTransform ? muzzleTransform.position : aim.origin + aim.direction * 1.5f;

            // Lob at whatever the AI is hunting, with the speed solved for the distance;
            // without a target, fall back to the arc along the aim.
            Vector3 lead;
            float speed = JailerPlugin.SecondarySpeed.Value;
            BaseAI ai = characterBody && characterBody.master ? characterBody.master.GetComponent<BaseAI>() : null;
            CharacterBody hunting = ai ? ai.currentEnemy.characterBody : null;
            float solved;
            // LobAt returns the launch direction and speed that reach the target at the set lob
            // angle and gravity. If it fails, ArcFrom builds a direction at SecondarySpeed
            // instead.
            if (hunting &&
                JailerAim.LobAt(from, hunting.corePosition, JailerPlugin.BigBarnacleLobAngle.Value,
                                JailerPlugin.SecondaryGravity.Value, out lead, out solved))
                speed = solved;
            else
                lead = JailerAim.ArcFrom(this, from, speed, JailerPlugin.SecondaryGravity.Value, true);

            // The Nullify damage type is used here, tagged as Special damage.
            DamageTypeCombo dmg = DamageType.Nullify;
            dmg.damageSource = DamageSource.Special;

            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = JailerSkillsExtra.BarrageProjectile,
                position = from,
                rotation = Util.QuaternionSafeLookRotation(lead),
                owner = gameObject,
                damage = damageStat * JailerPlugin.BigBarnacleDamage.Value / 100f,
                force = 400f,
                crit = RollCrit(),
                damageTypeOverride = dmg,
                useSpeedOverride = true,
                _speedOverride = speed
            });
        }

        public override void OnExit()
        {
            // Removes the held shot if the state is left before it fires.
            if (heldShot) EntityState.Destroy(heldShot);
            base.OnExit();
        }

        /// <summary>
        /// Only interrupts of priority Skill or higher can cut the attack short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
