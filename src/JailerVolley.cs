/*
 * Builds the volley's content once at load: a homing lance cloned from the MegaCrab's white cannon
 * bolt, an attachable stuck-bolt effect, a stacking debuff and the skill definition. It also hooks
 * server-side deaths. On a server, a fired lance reaches LatchOnImpact, which either leaves a
 * WallLatch in terrain or adds a latch to the victim's Infestation. The Infestation keeps the
 * debuff count equal to its latches and, through OnCharacterDeath, hatches them all when the
 * victim dies. Create must run before any lance is fired, because the firing state, the latch code
 * and the buff count all read these static fields.
 */
using RoR2;
using RoR2.Projectile;
using RoR2BepInExPack;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;

namespace VeldaLix
{
    /// <summary>
    /// Hatchling volley. Each lance latches to the first thing it hits. While latched to a victim it
    /// deals a steady trickle of damage. When the victim dies, or when the latch runs out, each latch
    /// may hatch a barnacle, so repeat volleys on a single target stack up.
    /// </summary>
    internal static class JailerVolley
    {
        public static GameObject Lance;
        public static GameObject LatchedVisual;
        public static BuffDef InfestedBuff;
        public static RoR2.Skills.SkillDef VolleyDef;
        public static string FireSound;

        /// <summary>
        /// Blocks until the addressable asset has loaded, so Create runs straight through and every
        /// field is set when it returns.
        /// </summary>
        private static T Load<T>(string path) => Addressables.LoadAssetAsync<T>(path).WaitForCompletion();

        public static void Create()
        {
            // a lance is the MegaCrab's white cannon bolt; drop the stick and the fuse, and home toward enemies
            Lance = PrefabAPI.InstantiateClone(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidMegaCrab.MegaCrabWhiteCannonProjectile_prefab), "VeldaLixHatchlingLance");
            foreach (var sticky in Lance.GetComponents<ProjectileStickOnImpact>())
                UnityEngine.Object.DestroyImmediate(sticky);
            foreach (var fuse in Lance.GetComponents<ProjectileFuse>())
                UnityEngine.Object.DestroyImmediate(fuse);
            JailerSkills.SetGravity(Lance, 0f);

            var simple = Lance.GetComponent<ProjectileSimple>();
            if (simple)
            {
                // FireHatchlingVolley passes this same configured speed as a speed override, so
                // the prefab and the fired lance agree.
                simple.desiredForwardSpeed = JailerPlugin.VolleySpeed.Value;
                simple.lifetime = 6f;
            }

            // the bolt dies on whatever it hits and fires no children of its own
            var explosion = Lance.GetComponent<ProjectileImpactExplosion>();
            if (explosion)
            {
                // With fireChildren off and no child prefab, contact only runs the 2-unit blast
                // and destroys the bolt. With timerAfterImpact off, no fuse starts after contact.
                // The 6-second lifetime matches ProjectileSimple, so a lance that never hits
                // expires at the same moment either way.
                explosion.destroyOnEnemy = true;
                explosion.destroyOnWorld = true;
                explosion.fireChildren = false;
                explosion.childrenProjectilePrefab = null;
                explosion.blastRadius = 2f;
                explosion.lifetime = 6f;
                explosion.timerAfterImpact = false;
            }

            var homing = Lance.AddComponent<SeekerHoming>();
            // Range and turn rate are read from config once, here, when the prefab is built.
            homing.range = JailerPlugin.VolleyHomingRange.Value;
            homing.turnRate = JailerPlugin.VolleyHomingStrength.Value;

            // latch the first thing it hits — enemy or terrain
            Lance.AddComponent<LatchOnImpact>();

            ContentAddition.AddProjectile(Lance);

            // the stuck bolt, drawn while it's in someone; mirrors the MegaCrab's stick weapon
            var stuckPrefab = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidMegaCrab.MegaCrabWhiteCannonStuckGhost_prefab);
            if (stuckPrefab)
            {
                // Cloned without network registration because it is spawned as an effect. Its
                // ghost controllers are stripped since it never serves as a projectile's ghost
                // here.
                LatchedVisual = PrefabAPI.InstantiateClone(stuckPrefab, "VeldaLixLatchedVisual", false);
                foreach (var ghost in LatchedVisual.GetComponents<ProjectileGhostController>())
                    UnityEngine.Object.DestroyImmediate(ghost);

                var attach = LatchedVisual.GetComponent<EffectComponent>();
                if (!attach) attach = LatchedVisual.AddComponent<EffectComponent>();
                // Parenting to the referenced transform lets LatchOnImpact pin the visual to a
                // hurt box through SetHurtBoxReference, so it rides along with a moving victim.
                // Because position and scale are not applied, it keeps the impact point and its
                // own size.
                attach.parentToReferencedTransform = true;
                attach.positionAtReferencedTransform = false;
                attach.applyScale = false;

                if (!LatchedVisual.GetComponent<VFXAttributes>())
                    LatchedVisual.AddComponent<VFXAttributes>();

                // the visual lasts as long as a latch does
                var timer = LatchedVisual.GetComponent<DestroyOnTimer>();
                if (!timer) timer = LatchedVisual.AddComponent<DestroyOnTimer>();
                // Both kinds of latch last VolleyDuration, so the stuck bolt disappears about when
                // its latch hatches. The duration is read once, here.
                timer.duration = JailerPlugin.VolleyDuration.Value;

                // If the stuck ghost asset fails to load, LatchedVisual stays null and both latch
                // paths skip their visual.
                ContentAddition.AddEffect(LatchedVisual);
            }

            // one stack per latch on the victim
            InfestedBuff = ScriptableObject.CreateInstance<BuffDef>();
            InfestedBuff.name = "VeldaLixInfested";
            // Infestation.UpdateBuff sets the stack count directly to its number of latches, so
            // three live latches show three stacks and the count falls as latches expire.
            InfestedBuff.canStack = true;
            InfestedBuff.isDebuff = true;
            InfestedBuff.buffColor = new Color(0.75f, 0.45f, 1f);
            // The icon is borrowed from BroodPassive.CounterBuff when that exists; otherwise the
            // buff has no icon.
            InfestedBuff.iconSprite = BroodPassive.CounterBuff ? BroodPassive.CounterBuff.iconSprite : null;
            ContentAddition.AddBuffDef(InfestedBuff);

            // This event fires only on the server, which matches the server-only latch
            // bookkeeping.
            GlobalEventManager.onCharacterDeathServer += OnCharacterDeath;

            // the skill itself
            ContentAddition.AddEntityState<FireHatchlingVolley>(out _);
            VolleyDef = JailerSkillsExtra.MakeSkill("VeldaLixHatchlingVolley", "SPECIAL_ALT", typeof(FireHatchlingVolley),
                "Weapon", JailerPlugin.VolleyCooldown.Value, JailerSkillsExtra.IconOf(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.SwingMelee_asset));
            // Each stock is one lance. With VolleyCount 3 the skill holds up to three charges and
            // refills one per cooldown; a configured value of 0 or less still gives one charge.
            VolleyDef.baseMaxStock = Mathf.Max(1, JailerPlugin.VolleyCount.Value);
            VolleyDef.rechargeStock = 1;
            // Because using the skill does not reset the cooldown, a recharge in progress keeps
            // running while chained lances spend stock. With mustKeyPress off, a held key keeps
            // firing.
            VolleyDef.resetCooldownTimerOnUse = false;
            VolleyDef.mustKeyPress = false;
        }

        /// <summary>
        /// A latched victim just died: every latch on it hatches around its body.
        /// </summary>
        private static void OnCharacterDeath(DamageReport report)
        {
            // Only victims that were latched at some point carry an Infestation, and HatchAll
            // itself ignores a second call for the same body.
            if (!report.victimBody)
                return;

            var infestation = report.victimBody.GetComponent<Infestation>();
            if (!infestation)
                return;

            infestation.HatchAll(report.victimBody);
        }
    }

    /// <summary>
    /// Attached to a lance. The first thing it hits becomes the latch target: a living enemy gets a
    /// latch in its infestation; terrain gets a wall latch that hatches on its own timer.
    /// </summary>
    public class LatchOnImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        private bool done;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Latch state exists only on the server. The done flag makes a lance that reports
            // several impacts latch once.
            if (done || !NetworkServer.active)
                return;
            done = true;

            var hurtBox = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            var victim = hurtBox ? hurtBox.healthComponent : null;

            var proj = GetComponent<ProjectileController>();
            var go = proj ? proj.owner : null;
            var owner = go ? go.GetComponent<CharacterBody>() : null;
            // Without a living owner body nothing latches, because every latch and every hatch
            // credits that body.
            if (!owner)
                return; // no owner: nothing to latch for

            // When the impact carries no normal, the reverse of the lance's heading stands in, so
            // a wall latch faces back toward where the lance came from.
            var normal = impactInfo.estimatedImpactNormal == Vector3.zero
                ? -transform.forward
                : impactInfo.estimatedImpactNormal.normalized;
            var hit = impactInfo.collider;
            // The collider's layer becomes a single bit (layer 3 gives 8), and a nonzero AND with
            // the world mask marks the hit as terrain.
            var onWall = hit && ((1 << hit.gameObject.layer) & LayerIndex.world.mask) != 0;

            // terrain gets a latch of its own that hatches on a timer
            if (!victim && onWall)
            {
                var latch = new GameObject("VeldaLixWallLatch").AddComponent<WallLatch>();
                latch.owner = owner;
                latch.point = impactInfo.estimatedPointOfImpact;
                latch.normal = normal;
                // The hatch time is the impact time plus VolleyDuration; an impact at 100 with a
                // duration of 8 rolls to hatch at 108.
                latch.hatchAt = Time.time + JailerPlugin.VolleyDuration.Value;

                // the stuck bolt, facing into the surface
                if (JailerVolley.LatchedVisual)
                    EffectManager.SpawnEffect(JailerVolley.LatchedVisual, new EffectData
                    {
                        origin = impactInfo.estimatedPointOfImpact,
                        rotation = Util.QuaternionSafeLookRotation(-normal),
                    }, true);

                return;
            }

            // anything that isn't a living enemy body is ignored
            if (!victim || !victim.alive || !victim.body)
                return;
            // Hits on the owner's own team never latch.
            if (victim.body.teamComponent.teamIndex == owner.teamComponent.teamIndex)
                return;

            var infestation = victim.body.GetComponent<Infestation>();
            // The Infestation is added on the victim's first latch and reused for every later
            // lance.
            if (!infestation)
                infestation = victim.body.gameObject.AddComponent<Infestation>();
            infestation.AddLatch(owner);

            if (JailerVolley.LatchedVisual)
            {
                var data = new EffectData
                {
                    origin = impactInfo.estimatedPointOfImpact,
                    rotation = transform.rotation,
                };
                // The hurt box reference lets the visual parent itself to the part that was hit.
                // Its rotation is the lance's heading at impact.
                data.SetHurtBoxReference(hurtBox);
                EffectManager.SpawnEffect(JailerVolley.LatchedVisual, data, true);
            }
        }
    }
}
