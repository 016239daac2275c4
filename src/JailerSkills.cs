/*
 * Builds the two primary skills at load time: two projectiles cloned from the same stock orb, each
 * given gravity settings and homing, and two skill definitions bound to the charge and stream
 * entity states and grouped into one skill family. The projectiles and the charge effect go into
 * static fields that the entity states read when they fire, so CreatePrimary must run before any
 * of those states is entered. SetGravity and MakeFamily are helpers called from CreatePrimary and
 * keep no state of their own.
 */
using R2API;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace VeldaLix;

internal static class JailerSkills {
    /// <summary>
    /// Blocks until the addressable asset has loaded, so every value CreatePrimary reads is ready
    /// on the very next line.
    /// </summary>
    static T Load<T>(string path) => Addressables.LoadAssetAsync<T>(path).WaitForCompletion();

    /// <summary>The primary's orb: a homing clone of the Void Survivor's small mega blaster projectile.</summary>
    public static GameObject PrimaryProjectile;
    /// <summary>The alternate primary's orb: a clone of the same projectile, enlarged.</summary>
    public static GameObject StreamProjectile;
    /// <summary>Spawned in the muzzle while the charge-up plays, the way the stock one does.</summary>
    public static GameObject ChargeEffect;
    public static SkillDef PrimaryDef, StreamDef;
    public static SkillFamily PrimaryFamily;

    public static void CreatePrimary() {
        var prefab = Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterSmallProjectile_prefab);
        // The edits below change only this copy and leave the stock projectile untouched.
        PrimaryProjectile = PrefabAPI.InstantiateClone(prefab, "VeldaLixVoidOrb");
        SetGravity(PrimaryProjectile, JailerPlugin.PrimaryGravity.Value);

        // Homing goes on this clone only. The stream clone below is made from the stock prefab,
        // not from this one, so it gets its own SeekerHoming with the same range but its own turn
        // rate.
        var homing = PrimaryProjectile.AddComponent<SeekerHoming>();
        homing.range = JailerPlugin.PrimaryHomingRange.Value;
        homing.turnRate = JailerPlugin.PrimaryHomingStrength.Value;
        ContentAddition.AddProjectile(PrimaryProjectile);

        StreamProjectile = PrefabAPI.InstantiateClone(prefab, "VeldaLixStreamOrb");
        SetGravity(StreamProjectile, JailerPlugin.PrimaryGravity.Value);
        JailerSkillsExtra.EnlargeFloodOrb(StreamProjectile, JailerPlugin.StreamSize.Value,
            RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterSmallGhost_prefab);

        var streamHoming = StreamProjectile.AddComponent<SeekerHoming>();
        streamHoming.range = JailerPlugin.PrimaryHomingRange.Value;
        streamHoming.turnRate = JailerPlugin.StreamHomingStrength.Value;
        ContentAddition.AddProjectile(StreamProjectile);

        // Loaded as-is and not cloned; ChargeVoidBlast instantiates it under the muzzle each time
        // a charge starts.
        ChargeEffect = Load<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_VoidJailer.VoidJailerChargeFire_prefab);

        ContentAddition.AddEntityState<ChargeVoidBlast>(out _);
        ContentAddition.AddEntityState<FireVoidBlast>(out _);

        PrimaryDef = ScriptableObject.CreateInstance<SkillDef>();
        PrimaryDef.skillName = "VeldaLixVoidBlast";
        PrimaryDef.name = "VeldaLixVoidBlast";
        PrimaryDef.skillNameToken = "VELDALIX_PRIMARY_NAME";
        PrimaryDef.skillDescriptionToken = "VELDALIX_PRIMARY_DESCRIPTION";
        PrimaryDef.keywordTokens = new[] { "VELDALIX_KEYWORD_NULLIFY" };
        PrimaryDef.icon = JailerSkillsExtra.IconOf(RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.ChargeMegaBlaster_asset);
        PrimaryDef.activationState = new SerializableEntityStateType(typeof(ChargeVoidBlast));
        PrimaryDef.activationStateMachineName = "Weapon";
        PrimaryDef.interruptPriority = InterruptPriority.Any;
        // With no cooldown, no stock required and none consumed, the skill is always ready, and
        // with mustKeyPress false, holding the key keeps triggering it.
        PrimaryDef.baseRechargeInterval = 0f;
        PrimaryDef.baseMaxStock = 1;
        PrimaryDef.rechargeStock = 1;
        PrimaryDef.requiredStock = 0;
        PrimaryDef.stockToConsume = 0;
        PrimaryDef.isCombatSkill = true;
        PrimaryDef.mustKeyPress = false;
        PrimaryDef.canceledFromSprinting = false;
        PrimaryDef.cancelSprintingOnActivation = true;
        ContentAddition.AddSkillDef(PrimaryDef);

        ContentAddition.AddEntityState<FireVoidStream>(out _);

        // Set up like PrimaryDef except for tokens, icon and activation state; holding the key is
        // handled inside FireVoidStream itself.
        StreamDef = ScriptableObject.CreateInstance<SkillDef>();
        StreamDef.skillName = "VeldaLixVoidStream";
        StreamDef.name = "VeldaLixVoidStream";
        StreamDef.skillNameToken = "VELDALIX_PRIMARY_ALT_NAME";
        StreamDef.skillDescriptionToken = "VELDALIX_PRIMARY_ALT_DESCRIPTION";
        StreamDef.keywordTokens = new[] { "VELDALIX_KEYWORD_NULLIFY" };
        StreamDef.icon = JailerSkillsExtra.IconOf(RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.FireHandBeam_asset);
        StreamDef.activationState = new SerializableEntityStateType(typeof(FireVoidStream));
        StreamDef.activationStateMachineName = "Weapon";
        StreamDef.interruptPriority = InterruptPriority.Any;
        StreamDef.baseRechargeInterval = 0f;
        StreamDef.baseMaxStock = 1;
        StreamDef.rechargeStock = 1;
        StreamDef.requiredStock = 0;
        StreamDef.stockToConsume = 0;
        StreamDef.isCombatSkill = true;
        StreamDef.mustKeyPress = false;
        StreamDef.canceledFromSprinting = false;
        StreamDef.cancelSprintingOnActivation = true;
        ContentAddition.AddSkillDef(StreamDef);

        // PrimaryDef is passed first, so it is the family's first variant.
        PrimaryFamily = MakeFamily("VeldaLixPrimaryFamily", PrimaryDef, StreamDef);
    }

    /// <summary>
    /// Wraps the given skills, in argument order, into a new registered SkillFamily whose variants
    /// have no unlockable and a viewable node named by the skill's name token; with no skills the
    /// family has no variants.
    /// </summary>
    internal static SkillFamily MakeFamily(string name, params SkillDef[] skills) {
        var family = ScriptableObject.CreateInstance<SkillFamily>();
        family.name = name;
        family.variants = new SkillFamily.Variant[skills.Length];
        for (int i = 0; i < skills.Length; i++) {
            family.variants[i] = new SkillFamily.Variant {
                skillDef = skills[i],
                unlockableDef = null,
                viewableNode = new ViewablesCatalog.Node(skills[i].skillNameToken, false, null)
            };
        }
        ContentAddition.AddSkillFamily(family);
        return family;
    }

    /// <summary>At zero or below the projectile flies straight; above that gravity applies, weakened by an
    /// <see cref="AntiGravityForce"/> whose coefficient is one minus the given value.</summary>
    internal static void SetGravity(GameObject projectile, float gravity) {
        var rb = projectile.GetComponent<Rigidbody>();
        // Without a Rigidbody the prefab is left exactly as it was, including its ProjectileSimple
        // settings.
        if (!rb) return;

        var antiGravity = projectile.GetComponent<AntiGravityForce>();
        if (gravity <= 0f) {
            rb.useGravity = false;
            // DestroyImmediate removes the component at once, so it is already gone when
            // CreatePrimary registers the prefab.
            if (antiGravity) UnityEngine.Object.DestroyImmediate(antiGravity);
        } else {
            rb.useGravity = true;
            // An existing AntiGravityForce is reused, so a second call leaves one component, not
            // two.
            if (!antiGravity) antiGravity = projectile.AddComponent<AntiGravityForce>();
            antiGravity.rb = rb;
            // A gravity of 0.25 gives a coefficient of 0.75; a gravity of 1 gives 0.
            antiGravity.antiGravityCoefficient = 1f - gravity;
        }

        // The velocity set at firing is kept for the whole flight.
        var simple = projectile.GetComponent<ProjectileSimple>();
        if (simple) {
            simple.updateAfterFiring = false;
            simple.enableVelocityOverLifetime = false;
        }
    }
}
