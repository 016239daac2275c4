/*
 * Builds the Secondary, Utility and Special skill slots at load time. Each Create step clones game
 * prefabs, retunes them from the plugin's config values, registers them with the content system,
 * and then gathers a SkillDef and its sibling skills into a skill family. The static fields keep
 * the finished prefabs and definitions so the entity states can read them when firing. Shared
 * helpers enlarge orb visuals, add screen shake, build the ground splatter, and make skills that
 * refuse to cast while a Singularity is charging.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace VeldaLix
{
    // The Secondary, Utility and Special skills, and the projectiles and effects behind them.
    internal static class JailerSkillsExtra
    {
        /// <summary>
        /// The barrage orb prefab; FireVoidBarrage fires it.
        /// </summary>
        public static GameObject BarrageProjectile;
        /// <summary>
        /// Points at the smallest Singularity tier once CreateSpecial has run.
        /// </summary>
        public static GameObject CannonProjectile;
        public static GameObject Splatter;
        /// <summary>
        /// A ghost clone with its controllers removed, kept as a plain visual for an orb held while
        /// charging.
        /// </summary>
        public static GameObject HeldOrb;
        public static GameObject ChargeSwirl;
        public static GameObject ReadyFlare;
        public static GameObject BlastEffect;
        public static GameObject StrideFlash;
        public static GameObject StepIndicator;
        public static GameObject ArrivalEffect;
        public static GameObject DepartureEffect;
        public static SkillDef SecondaryDef;
        public static SkillDef UtilityDef;
        public static SkillDef SpecialDef;
        public static SkillFamily SecondaryFamily;
        public static SkillFamily UtilityFamily;
        public static SkillFamily SpecialFamily;

        /// <summary>
        /// Blocks until the addressable asset has loaded, so every Create step runs synchronously.
        /// </summary>
        private static T Load<T>(string path) { return Addressables.LoadAssetAsync<T>(path).WaitForCompletion(); }

        internal static Sprite IconOf(string skillPath)
        {
            // Returns null when the asset is missing or loading throws, so a skill gets no icon
            // instead of failing to build.
            try { SkillDef def = Load<SkillDef>(skillPath); return def ? def.icon : null; } catch { return null; }
        }

        public static void CreateAll()
        {
            // Loaded before the Create steps because CreateSecondary falls back to it when the
            // cloned orb has no explosion effect of its own.
            BlastEffect = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterExplosion_prefab);
            CreateSecondary();
            CreateUtility();
            CreateSpecial();
        }

        // Void Barrage: a barrage of enlarged Flood orbs, each one blowing up on impact.
        private static void CreateSecondary()
        {
            BarrageProjectile = PrefabAPI.InstantiateClone(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterBigProjectile_prefab), "VeldaLixBarrageOrb", true);
            // Uses the same gravity multiplier that FireVoidBarrage passes to the arc solver, so
            // the computed arc matches the orb's real flight.
            JailerSkills.SetGravity(BarrageProjectile, JailerPlugin.SecondaryGravity.Value);
            ProjectileSimple simple = BarrageProjectile.GetComponent<ProjectileSimple>();
            if (simple) { simple.lifetime = JailerPlugin.SecondaryLifetime.Value; }
            ProjectileImpactExplosion boom = BarrageProjectile.GetComponent<ProjectileImpactExplosion>();
            // Both lifetimes are set because either component can end the orb.
            if (boom) { boom.lifetime = JailerPlugin.SecondaryLifetime.Value; }
            EnlargeFloodOrb(BarrageProjectile, JailerPlugin.SecondarySize.Value);
            BarrageProjectile.AddComponent<ArtilleryBroodChance>();
            ProjectileImpactExplosion impactExplosion = BarrageProjectile.GetComponent<ProjectileImpactExplosion>();
            if (impactExplosion)
            {
                JailerPlugin.Log.LogDebug($"Barrage orb's original explosion radius: {impactExplosion.blastRadius}m.");
                float blastRadius = JailerPlugin.SecondaryRadius.Value;
                // The configured radius replaces the original radius, and the original is only
                // logged.
                impactExplosion.blastRadius = blastRadius;
                // A heavier detonation: the blast effect plus a screen shake.
                impactExplosion.explosionEffect = MakeShakingEffect(impactExplosion.explosionEffect ? impactExplosion.explosionEffect : BlastEffect, "VeldaLixBarrageExplosion", 3f * JailerPlugin.SecondaryShake.Value, blastRadius * 4.0f);
            }
            // The antimatter dissolve, scaled with the blast radius.
            ExtraImpactEffect vfx = BarrageProjectile.AddComponent<ExtraImpactEffect>();
            // The dissolve scales with the blast; for example, a 10 m radius gives a scale of 7.
            vfx.effectPrefab = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidMegaCrab.VoidMegacrabAntimatterExplosionSimple_prefab);
            vfx.scale = JailerPlugin.SecondaryRadius.Value * 0.7f;
            ContentAddition.AddProjectile(BarrageProjectile);

            ContentAddition.AddEntityState<FireVoidBarrage>(out _);
            SecondaryDef = MakeSkill("VeldaLixVoidBarrage", "SECONDARY", typeof(FireVoidBarrage), "Weapon", JailerPlugin.SecondaryCooldown.Value, IconOf(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.FireCorruptDisk_asset));
            SecondaryDef.keywordTokens = new[] { "VELDALIX_KEYWORD_NULLIFY" };
            // At least one stock, even when the configured count is zero or negative.
            SecondaryDef.baseMaxStock = Mathf.Max(1, JailerPlugin.SecondaryCount.Value);
            // Adds up to 999 stock per recharge, so a single finished recharge refills the whole
            // magazine.
            SecondaryDef.rechargeStock = 999;
            // Each use restarts the recharge timer, so the refill only comes after the barrage
            // stops.
            SecondaryDef.resetCooldownTimerOnUse = true;
            // Holding the key is enough to fire, and FireVoidBarrage uses this to chain rounds.
            SecondaryDef.mustKeyPress = false;
            SecondaryDef.interruptPriority = InterruptPriority.Skill;
            // Must run before the family is built, because the family reads JailerHive.HiveDef.
            JailerHive.Create();
            SecondaryFamily = JailerSkills.MakeFamily("VeldaLixSecondaryFamily", SecondaryDef, JailerHive.HiveDef);
        }

        // Void Step: the blink, with the dash beside it in the same slot.
        private static void CreateUtility()
        {
            StrideFlash = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidBlinkMuzzleflash_prefab);
            StepIndicator = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidJailer.VoidJailerAreaIndicator_prefab);
            ArrivalEffect = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidMegaCrab.VoidMegacrabAntimatterExplosion_prefab);
            DepartureEffect = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidMegaCrab.VoidMegacrabAntimatterExplosionSimple_prefab);
            ContentAddition.AddEntityState<AimVoidStep>(out _);
            ContentAddition.AddEntityState<VoidStepTeleport>(out _);
            UtilityDef = MakeSkill("VeldaLixVoidStep", "UTILITY", typeof(AimVoidStep), "Weapon", JailerPlugin.UtilityCooldown.Value, IconOf(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidBlinkDown_asset));
            // Uses a higher priority than the plain Skill default that MakeSkill sets.
            UtilityDef.interruptPriority = InterruptPriority.PrioritySkill;
            // Using the step doesn't count as a combat action.
            UtilityDef.isCombatSkill = false;
            UtilityDef.cancelSprintingOnActivation = false;
            UtilityDef.beginSkillCooldownOnSkillEnd = true; // counts from where you landed, not from stepping out
            // Must run before the family is built, because the family reads JailerDash.DashDef.
            JailerDash.Create();
            UtilityFamily = JailerSkills.MakeFamily("VeldaLixUtilityFamily", UtilityDef, JailerDash.DashDef);
        }

        // Singularity: graded tiers of Flood orbs, from small and quick to big and floaty; the most charged ones entrench.
        private static void CreateSpecial()
        {
            GameObject source = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterBigProjectile_prefab);
            GameObject heldGhost = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterBigGhost_prefab);
            if (heldGhost)
            {
                HeldOrb = PrefabAPI.InstantiateClone(heldGhost, "VeldaLixSingularityHeld", false);
                // Removes the ghost logic so the clone is only a visual that the charging state
                // can place itself.
                foreach (ProjectileGhostController controller in HeldOrb.GetComponents<ProjectileGhostController>()) { Object.DestroyImmediate(controller); }
            }
            ChargeSwirl = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorChargeMegaBlaster_prefab);
            ReadyFlare = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorReadyMegaBlaster_prefab);
            Splatter = MakeSplatterEffect();
            // A minimum of two keeps count - 1 at 1 or more, so the tier fraction below never
            // divides by zero.
            int count = Mathf.Clamp(JailerPlugin.SpecialSteps.Value, 2, 20);
            Singularity.Tiers = new GameObject[count];
            Singularity.TierGravity = new float[count];
            for (int i = 0; i < count; i++)
            {
                // For example, five tiers give t = 0, 0.25, 0.5, 0.75 and 1.
                float t = (float)i / (count - 1); // 0 = the smallest and quickest, 1 = the biggest and floatiest
                GameObject projectile = PrefabAPI.InstantiateClone(source, "VeldaLixSingularity" + (i + 1), true);
                EnlargeFloodOrb(projectile, Singularity.Lerp(JailerPlugin.SpecialMinSize, JailerPlugin.SpecialMaxSize, t));
                float radius = Singularity.Lerp(JailerPlugin.SpecialMinRadius, JailerPlugin.SpecialMaxRadius, t);
                // Removing the stick and fuse components means an orb only detonates on impact or
                // at the end of its lifetime.
                foreach (ProjectileStickOnImpact stick in projectile.GetComponents<ProjectileStickOnImpact>()) { Object.DestroyImmediate(stick); }
                foreach (ProjectileFuse fuse in projectile.GetComponents<ProjectileFuse>()) { Object.DestroyImmediate(fuse); }
                ProjectileImpactExplosion boom = projectile.GetComponent<ProjectileImpactExplosion>();
                if (boom)
                {
                    boom.destroyOnEnemy = true;     // burst on an enemy, not embed in it
                    boom.destroyOnWorld = true;     // ...and on the ground
                    boom.impactOnWorld = true;
                    boom.fireChildren = false;
                    boom.childrenProjectilePrefab = null;
                    boom.blastRadius = radius;      // the graded Special blast area
                    boom.blastDamageCoefficient = 1f;
                    boom.blastProcCoefficient = 1f;
                    boom.lifetime = 20f;
                    boom.timerAfterImpact = false;
                }
                // The ends are swapped compared with size, so tier 0 gets the maximum gravity and
                // the largest tier floats.
                float gravity = Singularity.Lerp(JailerPlugin.SpecialMaxGravity, JailerPlugin.SpecialMinGravity, t);
                // The gravity is stored per tier so the firing code can aim with the same value
                // the prefab uses.
                Singularity.TierGravity[i] = gravity;
                JailerSkills.SetGravity(projectile, gravity);
                ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
                if (simple)
                {
                    simple.desiredForwardSpeed = Singularity.Lerp(JailerPlugin.SpecialMaxSpeed, JailerPlugin.SpecialMinSpeed, t); // small tiers fire fast
                    simple.lifetime = 20f;
                }
                projectile.AddComponent<SingularityMarker>();
                // The charge time this tier stands for, spread evenly from the minimum to the
                // maximum charge.
                float charge = Mathf.Lerp(JailerPlugin.SpecialMinCharge.Value, JailerPlugin.SpecialMaxCharge.Value, t);
                HatchBarnacleOnImpact impact = projectile.AddComponent<HatchBarnacleOnImpact>();
                // For example, a 2 s charge at 3 seekers per second gives 6 seekers.
                impact.seekers = Mathf.RoundToInt(charge * JailerPlugin.SplatterSeekersPerSecond.Value); // seekers = charge seconds × rate
                // The charge gap between neighbouring tiers.
                float step = (JailerPlugin.SpecialMaxCharge.Value - JailerPlugin.SpecialMinCharge.Value) / Mathf.Max(1, count - 1);
                // Artillery grading stops one tier short of the entrench threshold, so the last
                // non-entrenching tier already gets the maximum. For example, with charges of 1 to
                // 3 s over five tiers, the step is 0.5; an entrench threshold of 2.5 gives
                // entrenchAt = 2.
                float entrenchAt = JailerPlugin.EntrenchAtCharge.Value > 0f ? JailerPlugin.EntrenchAtCharge.Value - step : JailerPlugin.SpecialMaxCharge.Value;
                // Continuing that example, the tiers at 1, 1.5, 2, 2.5 and 3 s get gradeSpan
                // values of 0, 0.5, 1, 1 and 1. If entrenchAt isn't above the minimum charge,
                // every tier gets 1.
                float gradeSpan = entrenchAt > JailerPlugin.SpecialMinCharge.Value ? Mathf.Clamp01((charge - JailerPlugin.SpecialMinCharge.Value) / (entrenchAt - JailerPlugin.SpecialMinCharge.Value)) : 1f;
                impact.artillery = Mathf.RoundToInt(Mathf.Lerp(JailerPlugin.SplatterArtilleryMin.Value, JailerPlugin.SplatterArtilleryMax.Value, gradeSpan));
                impact.radius = radius;
                // The splatter scales from ×1 on the smallest tier to ×3 on the largest.
                impact.splatterSize = JailerPlugin.SpecialSplatterSize.Value * Mathf.Lerp(1f, 3f, t); // small orbs leave a small splatter, big ones a bigger one
                // The 0.001 tolerance lets a tier whose interpolated charge lands just under the
                // threshold still entrench. A threshold of 0 or less turns entrenching off, and so
                // does a missing impact explosion.
                if (JailerPlugin.EntrenchAtCharge.Value > 0f && charge >= JailerPlugin.EntrenchAtCharge.Value - 0.001f && boom)
                {
                    // This grades the entrenching tiers among themselves; in the example above,
                    // the tiers at 2.5 and 3 s get 0 and 1.
                    float entrenchSpan = JailerPlugin.SpecialMaxCharge.Value > JailerPlugin.EntrenchAtCharge.Value
                        ? Mathf.Clamp01((charge - JailerPlugin.EntrenchAtCharge.Value) / (JailerPlugin.SpecialMaxCharge.Value - JailerPlugin.EntrenchAtCharge.Value)) : 1f;
                    // An entrenching orb survives contact, lingers for EntrenchTime after its
                    // first impact, and then detonates.
                    boom.destroyOnEnemy = false;
                    boom.destroyOnWorld = false;
                    boom.timerAfterImpact = true;
                    boom.lifetimeAfterImpact = JailerPlugin.EntrenchTime.Value;
                    SingularityEntrench entrench = projectile.AddComponent<SingularityEntrench>();
                    entrench.artilleryCount = Mathf.RoundToInt(Mathf.Lerp(JailerPlugin.EntrenchMinArtillery.Value, JailerPlugin.EntrenchMaxArtillery.Value, entrenchSpan));
                    entrench.burstSeekers = Mathf.RoundToInt(Mathf.Lerp(JailerPlugin.EntrenchMinSeekers.Value, JailerPlugin.EntrenchMaxSeekers.Value, entrenchSpan));
                    entrench.radius = radius;
                    entrench.contactDamagePerSecond = Mathf.Lerp(JailerPlugin.EntrenchContactMin.Value, JailerPlugin.EntrenchContactMax.Value, entrenchSpan);
                    projectile.AddComponent<EntrenchGlow>().radius = radius;
                }
                ContentAddition.AddProjectile(projectile);
                Singularity.Tiers[i] = projectile;
            }
            // Read after the loop, so every tier already exists.
            CannonProjectile = Singularity.Tiers[0];
            ContentAddition.AddEntityState<ChargeBroodOrb>(out _);
            ContentAddition.AddEntityState<FireBroodOrb>(out _);
            SpecialDef = MakeSkill("VeldaLixBroodOrb", "SPECIAL", typeof(ChargeBroodOrb), "Weapon", JailerPlugin.SpecialCooldown.Value, IconOf(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.CrushCorruption_asset));
            // The cooldown starts only when the charge-and-fire sequence ends.
            SpecialDef.beginSkillCooldownOnSkillEnd = true;
            JailerVolley.Create();
            // Both Create calls must finish before the family is built, because it reads their
            // defs.
            JailerSeeds.Create();
            SpecialFamily = JailerSkills.MakeFamily("VeldaLixSpecialFamily", SpecialDef, JailerVolley.VolleyDef, JailerSeeds.GardenDef, JailerSeeds.BroodDef);
        }

        // Scales a projectile's ghost into a bigger orb.
        internal static void EnlargeFloodOrb(GameObject projectile, float size, string ghostPath = null)
        {
            // The multiplication compounds with any existing scale.
            projectile.transform.localScale *= size; // also scales the projectile's own trigger
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            // Prefers the projectile's own ghost and only falls back to the given path or the
            // default orb ghost when the projectile has none.
            GameObject source = controller.ghostPrefab ? controller.ghostPrefab : Load<GameObject>(ghostPath ?? GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterBigGhost_prefab);
            if (!source)
            {
                JailerPlugin.Log.LogWarning($"Couldn't find the Flood orb's visual, so {projectile.name} won't look bigger.");
                return;
            }
            // Scales a clone so the shared ghost asset, and other projectiles using it, stay the
            // same size.
            GameObject ghost = PrefabAPI.InstantiateClone(source, projectile.name + "Ghost", false);
            ghost.transform.localScale *= size;
            controller.ghostPrefab = ghost;
            controller.ghostPrefabAddress = new UnityEngine.AddressableAssets.AssetReferenceT<GameObject>(""); // a clone isn't the asset at the original address
        }

        // A copy of a detonation effect with a screen shake added.
        private static GameObject MakeShakingEffect(GameObject source, string name, float strength, float radius)
        {
            // A null source makes the caller's explosion effect null as well.
            if (!source) { return null; }
            GameObject blast = PrefabAPI.InstantiateClone(source, name, false);
            // A strength of zero or less, for example a shake setting of 0, adds no shake.
            if (strength > 0f)
            {
                ShakeEmitter shake = blast.AddComponent<ShakeEmitter>();
                shake.shakeOnStart = true;
                // Shakes at 20 Hz, which fades over the 0.35 s duration because of the time decay.
                shake.wave = new Wave { amplitude = strength, frequency = 20f, cycleOffset = 0f }; // amplitude is the shove
                shake.duration = 0.35f;
                // The barrage passes four times its blast radius here, so players near the blast
                // feel it too.
                shake.radius = radius;
                shake.amplitudeTimeDecay = true;
            }
            ContentAddition.AddEffect(blast);
            return blast;
        }

        // The void splat effect, cloned as a scalable ground splatter that cleans itself up.
        private static GameObject MakeSplatterEffect()
        {
            GameObject source = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.PodVoidOpenSplat_prefab);
            if (!source)
            {
                JailerPlugin.Log.LogWarning("Couldn't find the void splat effect; no ground splatter.");
                return null;
            }
            GameObject splatter = PrefabAPI.InstantiateClone(source, "VeldaLixBroodSplat", false);
            EffectComponent stamp = splatter.GetComponent<EffectComponent>();
            // An EffectComponent is required for EffectManager to spawn the effect, so one is
            // added if the source lacks it.
            if (!stamp) { stamp = splatter.AddComponent<EffectComponent>(); }
            // With applyScale on, the scale passed when spawning sets the splatter's size.
            stamp.applyScale = true;
            // The splatter stays where it was spawned instead of following a referenced transform.
            stamp.positionAtReferencedTransform = false;
            stamp.parentToReferencedTransform = false;
            if (!splatter.GetComponent<VFXAttributes>()) { splatter.AddComponent<VFXAttributes>(); }
            // Adds a 12 s timer only when the clone has no way to remove itself, so spawned
            // splatters don't pile up.
            if (!splatter.GetComponent<DestroyOnTimer>() && !splatter.GetComponent<DestroyOnParticleEnd>()) { splatter.AddComponent<DestroyOnTimer>().duration = 12f; }
            List<string> parts = new List<string>();
            // Includes inactive children, and the log shows each component type only once.
            foreach (Component c in splatter.GetComponentsInChildren<Component>(true)) { parts.Add(c.GetType().Name); }
            JailerPlugin.Log.LogDebug("Void splat parts: " + string.Join(", ", parts.Distinct()));
            ContentAddition.AddEffect(splatter);
            return splatter;
        }

        // A skill with the common defaults that can't be cast while a Singularity is charging.
        internal static SkillDef MakeSkill(string name, string tokenPart, System.Type state, string machine, float cooldown, Sprite icon)
        {
            // Every skill made here, including the Special itself, is blocked while a Singularity
            // charges.
            NotWhileChargingSkillDef def = ScriptableObject.CreateInstance<NotWhileChargingSkillDef>();
            def.skillName = name;
            def.name = name;
            def.skillNameToken = "VELDALIX_" + tokenPart + "_NAME";
            def.skillDescriptionToken = "VELDALIX_" + tokenPart + "_DESCRIPTION";
            def.icon = icon;
            // Runs the given entity state on the named state machine.
            def.activationState = new SerializableEntityStateType(state);
            def.activationStateMachineName = machine;
            def.interruptPriority = InterruptPriority.Skill;
            def.baseRechargeInterval = cooldown;
            def.baseMaxStock = 1;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            def.isCombatSkill = true;
            // These are defaults that callers override after the call, as the Secondary does with
            // mustKeyPress.
            def.mustKeyPress = true;
            def.cancelSprintingOnActivation = true;
            // Stock is refilled whenever the skill is assigned to a slot.
            def.fullRestockOnAssign = true;
            ContentAddition.AddSkillDef(def);
            return def;
        }
    }

    // Refunds some of the utility's cooldown a moment after being added.
    public class DelayedUtilityRefund : MonoBehaviour
    {
        /// <summary>
        /// The number of seconds of recharge given to the utility slot.
        /// </summary>
        public float seconds;
        /// <summary>
        /// Waits 0.1 s before applying the refund.
        /// </summary>
        private float wait = 0.1f;
        private void Update()
        {
            wait -= Time.deltaTime;
            if (wait > 0f) { return; }
            SkillLocator locator = GetComponent<SkillLocator>();
            // Has no effect on an object with no SkillLocator or no utility slot, but the
            // component still removes itself.
            if (locator && locator.utility) { locator.utility.RunRecharge(seconds); }
            // Removing itself means the refund is applied only once.
            Destroy(this);
        }
    }

    // Can't be cast while a Singularity is charging.
    public class NotWhileChargingSkillDef : SkillDef
    {
        public override bool CanExecute(GenericSkill skillSlot)
        {
            // Both conditions must hold, so the base stock and state checks still apply.
            return base.CanExecute(skillSlot) && !JailerAttack.SingularityCharging(skillSlot.gameObject);
        }
    }
}
