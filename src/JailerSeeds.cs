/*
 * Builds the prefabs and skill definitions behind two seed-planting specials once at load time,
 * and supplies the small components that run them during play. Create clones base-game assets
 * through blocking Addressables loads and registers them with ContentAddition. The seed
 * projectiles are built before the mortar shots, because each shot stores its seed prefab, and the
 * Essence projectile and the enlarged barnacle ally are built after them. At run time the shot's
 * PlantSeedOnImpact fires the seed once on the server, StaySeated pins it in place, and SeedDome
 * later reveals the dome and sprouts plants from the shared Decorations array. HatchBig summons
 * the ally and hands it to a tracker on the owner's master, and GroundNear finds a spot on the
 * ground by raycasting.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using BepInEx.Configuration;

namespace VeldaLix
{
    // Two special skills that each fire a mortar shot; where the shot lands it plants a seed:
    //   * Void Garden  - the seed becomes a little void-camp encampment with a dome and plants that
    //                    appear around it after a delay (the SeedDome/VoidGarden components run it).
    //   * Brood Seed   - the seed becomes a glowing orb (run by the EssenceSeed component) that
    //                    releases flying Essence.
    // The Essence is the Void Barnacle's bullet with its impact and movement components removed, and the
    // "Big Barnacle" is the Void Barnacle's body, rescaled and given its own primary skill.
    internal static class JailerSeeds
    {
        // The mortar shots and what they fire.
        public static GameObject GardenShot, BroodShot;          // projectile prefabs for the two skills
        /// <summary>
        /// Both seeds must exist before MakeShot runs, since each shot keeps a reference to its
        /// seed prefab.
        /// </summary>
        public static GameObject GardenSeed, BroodSeed;          // void encampment / orb projectiles
        public static GameObject Essence;                        // the flying essence projectile
        public static GameObject BigBarnacleBody, BigBarnacleMaster;
        /// <summary>
        /// Filled by MakeDecorations and read by SeedDome at run time; it can be empty when none of
        /// the plant assets load.
        /// </summary>
        public static GameObject[] Decorations;                  // void-camp plants spawned around the garden
        public static SkillDef GardenDef, BroodDef;              // skillDefs for the two specials

        /// <summary>
        /// Blocks until the asset has loaded, which is why it is only used during setup; a path
        /// that fails to resolve comes back as a null or destroyed object, and most callers test
        /// for that.
        /// </summary>
        private static T Load<T>(string path) => Addressables.LoadAssetAsync<T>(path).WaitForCompletion();

        public static void Create()
        {
            GardenSeed = MakeSeed("VeldaLixGardenSeed", true);
            GardenSeed.AddComponent<VoidGarden>();

            BroodSeed = MakeOrbSeed("VeldaLixBroodSeed");
            MakeDecorations();
            BroodSeed.AddComponent<EssenceSeed>();

            GardenShot = MakeShot("VeldaLixGardenShot", GardenSeed);
            BroodShot = MakeShot("VeldaLixBroodShot", BroodSeed);

            MakeEssence();
            MakeBigBarnacle();

            // This is a static subscription, so calling Create a second time would attach the
            // death handler twice.
            GlobalEventManager.onCharacterDeathServer += EssenceSeed.OnCharacterDeath;

            // The entity state is registered before the two SkillDefs that name it as their
            // activation state.
            ContentAddition.AddEntityState<FireSeedShot>(out _);
            // The cooldown config is read here once, so changing it later does not affect an
            // existing SkillDef; both specials share FireSeedShot and differ only in their names
            // and icons.
            GardenDef = JailerSkillsExtra.MakeSkill("VeldaLixVoidGarden", "SPECIAL_GARDEN", typeof(FireSeedShot), "Weapon", JailerPlugin.GardenCooldown.Value,
                JailerSkillsExtra.IconOf(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidBlinkUp_asset));
            BroodDef  = JailerSkillsExtra.MakeSkill("VeldaLixBroodSeed", "SPECIAL_BROOD", typeof(FireSeedShot), "Weapon", JailerPlugin.BroodSeedCooldown.Value,
                JailerSkillsExtra.IconOf(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.FireCorruptBeam_asset));
        }

        // The arcing flood-orb mortar shot the skill fires: a Void Survivor Mega Blaster shell with its
        // child spawning removed, an impact component to plant the seed wherever it lands, and a longer
        // lifetime. Returns the projectile prefab.
        private static GameObject MakeShot(string name, GameObject seed)
        {
            var shot = PrefabAPI.InstantiateClone(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterBigProjectile_prefab), name);
            JailerSkills.SetGravity(shot, JailerPlugin.SecondaryGravity.Value);
            JailerSkillsExtra.EnlargeFloodOrb(shot, JailerPlugin.SeedShotSize.Value);
            var explosion = shot.GetComponent<ProjectileImpactExplosion>();
            // If the cloned shell has no impact explosion, the overrides below are skipped and
            // only the ProjectileSimple lifetime and the planting component apply.
            if (explosion)
            {
                explosion.destroyOnEnemy = true;
                explosion.destroyOnWorld = true;
                // With child spawning off, the only thing a landing produces is the seed planted
                // by PlantSeedOnImpact.
                explosion.fireChildren = false;
                explosion.childrenProjectilePrefab = null;
                explosion.blastRadius = 8f;
                // Both lifetimes are set to 15 seconds, so a shot that never hits anything still
                // expires at the same moment either way.
                explosion.lifetime = 15f;
            }
            var simple = shot.GetComponent<ProjectileSimple>();
            if (simple) simple.lifetime = 15f;
            shot.AddComponent<PlantSeedOnImpact>().seedPrefab = seed;
            ContentAddition.AddProjectile(shot);
            return shot;
        }

        // The thing the shot becomes: the Void Survivor Mega Blaster shell again, stripped of its explosion,
        // movement and anti-gravity, held in place, with the void-camp look inside it; the seed-specific
        // components (VoidGarden / EssenceSeed) get added by the caller. withDome keeps the camp's bubble
        // as the garden's dome.
        private static GameObject MakeSeed(string name, bool withDome)
        {
            var seed = PrefabAPI.InstantiateClone(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterBigProjectile_prefab), name);
            // DestroyImmediate removes the components from the clone right away, so they are gone
            // before the prefab is registered and later cloned.
            foreach (var explosion in seed.GetComponents<ProjectileImpactExplosion>()) UnityEngine.Object.DestroyImmediate(explosion);
            foreach (var simple in seed.GetComponents<ProjectileSimple>()) UnityEngine.Object.DestroyImmediate(simple);
            foreach (var anti in seed.GetComponents<AntiGravityForce>()) UnityEngine.Object.DestroyImmediate(anti);
            seed.AddComponent<StaySeated>();

            var visual = MakeVoidCampVisual(name + "Visual", withDome, out var originalDome);
            if (visual)
            {
                // The visual sits in the middle of the seed, scaled up, and replaces the ghost.
                var ctrl = seed.GetComponent<ProjectileController>();
                // Both ways of naming a ghost are overwritten, so the camp visual parented below
                // is what gets drawn for the seed.
                ctrl.ghostPrefab = null;
                ctrl.ghostPrefabAddress = new AssetReferenceT<GameObject>("");
                visual.transform.SetParent(seed.transform, false);
                visual.transform.localPosition = Vector3.zero;
                // The scale is multiplied rather than assigned, so the camp's own scale is kept
                // and then multiplied by SeedSize.
                visual.transform.localScale *= JailerPlugin.SeedSize.Value;
                visual.AddComponent<GrowIn>().duration = 0.5f;
                // The bubble starts hidden; SeedDome turns it on after the delay, swelling out.
                if (originalDome)
                {
                    // The dome is stored inactive in the prefab; SeedDome captures its scale at
                    // Start and switches it on once GardenDelay has passed.
                    originalDome.SetActive(false);
                    seed.AddComponent<SeedDome>().dome = originalDome;
                }
            }
            else
            {
                // No visual prefab found - blow up the original shell a bit instead, and use the Void
                // Jailer's area indicator as the dome.
                JailerSkillsExtra.EnlargeFloodOrb(seed, 1.5f);
                if (withDome)
                {
                    var areaIndicator = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidJailer.VoidJailerAreaIndicator_prefab);
                    if (areaIndicator)
                    {
                        var dome = PrefabAPI.InstantiateClone(areaIndicator, name + "Dome", false);
                        dome.transform.SetParent(seed.transform, false);
                        // The dome is divided by the seed's own scale, clamped to 0.1 to avoid
                        // dividing by zero, so its world size follows GardenRadius. For example, a
                        // GardenRadius of 20 on a seed scaled 2 gives a local scale of 10, which
                        // is a world scale of 20.
                        dome.transform.localScale = Vector3.one * JailerPlugin.GardenRadius.Value / Mathf.Max(0.1f, seed.transform.localScale.x);
                        dome.SetActive(false);
                        seed.AddComponent<SeedDome>().dome = dome;
                    }
                }
            }

            ContentAddition.AddProjectile(seed);
            return seed;
        }

        // The Void Camp prefab stripped down to what renders, with its "EmitterBase" meshes removed.
        // Variants:
        //   * particlesOnly: only the particle renderers are kept, minus the "Range" and "SubtleFog" ones;
        //   * keepBubble: the bubble renderers (VoidCampSphere material) are moved under a child named
        //     "Bubble" (the out value), scaled to the garden's radius;
        //   * otherwise the bubble renderers are removed.
        // Returns null if the camp prefab isn't found.
        private static GameObject MakeVoidCampVisual(string name, bool keepBubble, out GameObject bubble, bool particlesOnly = false)
        {
            bubble = null;
            var camp = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidCamp.VoidCamp_prefab);
            // A null return makes MakeSeed fall back to the enlarged shell and makes MakeOrbSeed
            // skip the aura.
            if (!camp) return null;
            // The clone is made with network registration off because it only ever lives as a
            // visual child of a projectile.
            var visual = PrefabAPI.InstantiateClone(camp, name, false);
            StripToVisuals(visual);
            foreach (var src in visual.GetComponentsInChildren<Renderer>(true))
            {
                // Name matching ignores case; only renderers whose name contains EmitterBase are
                // affected.
                if (src.name.IndexOf("EmitterBase", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The MeshFilter is looked up before the renderer is destroyed, because the
                    // destroyed renderer can't be used for the lookup afterwards.
                    var mesh = src.GetComponent<MeshFilter>();
                    UnityEngine.Object.DestroyImmediate(src);
                    if (mesh) UnityEngine.Object.DestroyImmediate(mesh);
                }
            }
            if (particlesOnly)
            {
                // Drop every renderer that isn't a particle renderer, plus the "Range" and "SubtleFog"
                // particles.
                foreach (var r in visual.GetComponentsInChildren<Renderer>(true))
                {
                    if (!(r is ParticleSystemRenderer) || r.name.IndexOf("Range", StringComparison.OrdinalIgnoreCase) >= 0
                        || r.name.IndexOf("SubtleFog", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Same order as above: sibling components are fetched first and destroyed
                        // after the renderer.
                        var meshFilter = r.GetComponent<MeshFilter>();
                        var particleSystem = r.GetComponent<ParticleSystem>();
                        UnityEngine.Object.DestroyImmediate(r);
                        if (meshFilter) UnityEngine.Object.DestroyImmediate(meshFilter);
                        if (particleSystem) UnityEngine.Object.DestroyImmediate(particleSystem);
                    }
                }
                // The particle-only path returns early, so bubble stays null and the renderer
                // listing below is never logged for the orb.
                return visual;
            }
            // Log what's in there once, so a different camp-visual asset shows up in the log instead of as a
            // guessing game.
            var names = new System.Text.StringBuilder("Void Seed visual '" + name + "': ");
            var bubbles = new List<Renderer>();
            foreach (var r in visual.GetComponentsInChildren<Renderer>(true))
            {
                bool isBubble = false;
                foreach (var m in r.sharedMaterials)
                    if (m && m.name.IndexOf("VoidCampSphere", StringComparison.OrdinalIgnoreCase) >= 0) isBubble = true;
                names.Append(r.name).Append(isBubble ? " (bubble)" : "").Append(", ");
                if (isBubble) bubbles.Add(r);
            }
            JailerPlugin.Log.LogDebug(names.ToString());
            if (bubbles.Count > 0)
            {
                if (keepBubble)
                {
                    var bubbleRoot = new GameObject("Bubble");
                    bubbleRoot.transform.SetParent(visual.transform, false);
                    // This ends up as the largest bubble half-width, using each mesh's bounds
                    // extents.x times the renderer's lossyScale.x. For example, extents of 0.5 at
                    // a lossy scale of 40 gives 20.
                    float radius = 0f; // world-space, at scale 1
                    foreach (var r in bubbles)
                    {
                        var mesh = r.GetComponent<MeshFilter>();
                        if (mesh && mesh.sharedMesh)
                            radius = Mathf.Max(radius, mesh.sharedMesh.bounds.extents.x * r.transform.lossyScale.x);
                        // worldPositionStays is true, so each bubble keeps its placement while it
                        // moves under the new root.
                        r.transform.SetParent(bubbleRoot.transform, true);
                    }
                    // Size the bubble to the garden's radius (the visual itself gets scaled by SeedSize).
                    float bubbleScale = JailerPlugin.GardenRadius.Value / Mathf.Max(0.1f, JailerPlugin.SeedSize.Value);
                    // For example, with GardenRadius 20, SeedSize 2 and a measured radius 20:
                    // bubbleScale is 10 and the root's scale becomes 0.5, and after MakeSeed
                    // multiplies the visual by 2 the bubble spans 20 m. If the radius is 0.01 or
                    // less, the root keeps a scale of 1.
                    if (radius > 0.01f) bubbleRoot.transform.localScale = Vector3.one * (bubbleScale / radius);
                    JailerPlugin.Log.LogDebug($"Void Seed bubble: original radius {radius:0.0}m, scaled to {JailerPlugin.GardenRadius.Value}m.");
                    bubble = bubbleRoot;
                }
                else
                {
                    // The whole GameObject is removed rather than just the renderer, since the
                    // bubble renderers are dropped entirely.
                    foreach (var r in bubbles) UnityEngine.Object.DestroyImmediate(r.gameObject);
                }
            }
            return visual;
        }

        // The Brood Seed: the mega blaster shell (explosion, movement and anti-gravity removed, enlarged,
        // held in place) with the void-camp particles inside it, plus a looping copy of the Void Survivor
        // "ready" mega-blaster glow. The seed behavior (EssenceSeed) gets added by the caller.
        private static GameObject MakeOrbSeed(string name)
        {
            var orb = PrefabAPI.InstantiateClone(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorMegaBlasterBigProjectile_prefab), name);
            foreach (var explosion in orb.GetComponents<ProjectileImpactExplosion>()) UnityEngine.Object.DestroyImmediate(explosion);
            foreach (var simple in orb.GetComponents<ProjectileSimple>()) UnityEngine.Object.DestroyImmediate(simple);
            foreach (var anti in orb.GetComponents<AntiGravityForce>()) UnityEngine.Object.DestroyImmediate(anti);
            // The enlargement happens before the aura and glow are sized, because their scales
            // divide by the orb's localScale.x; this cancels whatever scale the orb ends up with.
            JailerSkillsExtra.EnlargeFloodOrb(orb, JailerPlugin.BroodOrbSize.Value);
            orb.AddComponent<StaySeated>();
            var visual = MakeVoidCampVisual(name + "Aura", false, out _, true);
            if (visual)
            {
                // The camp's own sizing is far too big for the orb - Hierarchy scaling and a scale under the
                // orb's own make the particles shrink with it.
                visual.transform.SetParent(orb.transform, false);
                visual.transform.localPosition = Vector3.zero;
                // For example, an orb at scale 2 gives the aura a local scale of 0.35 / 2 = 0.175,
                // which is 0.35 in world space.
                visual.transform.localScale = Vector3.one * 0.35f / Mathf.Max(0.1f, orb.transform.localScale.x);
                foreach (var ps in visual.GetComponentsInChildren<ParticleSystem>(true))
                {
                    var main = ps.main;
                    // With Hierarchy scaling the particles follow the transform chain's scale
                    // instead of being drawn at their authored size.
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }
            }
            // Then a looping copy of the "ready" glow, centered on the orb.
            var glow = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorReadyMegaBlaster_prefab);
            if (glow)
            {
                var loopingGlow = PrefabAPI.InstantiateClone(glow, name + "Glow", false);
                StripToVisuals(loopingGlow);
                foreach (var ps in loopingGlow.GetComponentsInChildren<ParticleSystem>(true))
                {
                    var main = ps.main;
                    main.loop = true;
                    // With no stop action, the system is neither disabled nor destroyed when a
                    // cycle ends, so the glow keeps looping for as long as the orb lives.
                    main.stopAction = ParticleSystemStopAction.None;
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                    main.playOnAwake = true;
                }
                loopingGlow.transform.SetParent(orb.transform, false);
                loopingGlow.transform.localPosition = Vector3.zero;
                // This uses the same division by the orb's scale as the aura, so BroodGlowSize is
                // effectively the glow's world scale.
                loopingGlow.transform.localScale = Vector3.one * JailerPlugin.BroodGlowSize.Value / Mathf.Max(0.1f, orb.transform.localScale.x);
            }
            ContentAddition.AddProjectile(orb);
            return orb;
        }

        // The void-camp plants that appear around a grown garden: kelp, grass and tall-grass clusters,
        // stripped down to their visuals. SeedDome clones a few of them once the garden has appeared.
        private static void MakeDecorations()
        {
            var list = new List<GameObject>();
            foreach (var path in new[]
            {
                GameAssetPathsBetter.RoR2_DLC1_VoidCamp.VoidCampKelp_prefab,
                GameAssetPathsBetter.RoR2_DLC1_VoidCamp.VoidCampGrass_prefab,
                GameAssetPathsBetter.RoR2_DLC1_VoidCamp.VoidCampTallGrassCluster1_prefab,
                GameAssetPathsBetter.RoR2_DLC1_VoidCamp.VoidCampTallGrassCluster2_prefab,
                GameAssetPathsBetter.RoR2_DLC1_VoidCamp.VoidCampTallGrassCluster3_prefab,
            })
            {
                var src = Load<GameObject>(path);
                // Assets that fail to load are skipped, so Decorations holds only the plants that
                // resolved.
                if (!src) continue;
                var clone = PrefabAPI.InstantiateClone(src, "VeldaLix" + src.name, false);
                StripToVisuals(clone);
                list.Add(clone);
            }
            Decorations = list.ToArray();
            JailerPlugin.Log.LogDebug($"Void Seed plants: {Decorations.Length} kinds.");
        }

        // The shared "make it into something only renderable" pass: keep transforms, meshes, renderers,
        // particles, lights and the like; drop the physics, gameplay, networking, scripts and audio.
        private static void StripToVisuals(GameObject root)
        {
            // A component that another component requires cannot be destroyed while that other one
            // remains. Repeated passes remove the dependents first and the leftovers later, up to
            // four levels deep.
            for (int pass = 0; pass < 4; pass++)
            {
                foreach (var c in root.GetComponentsInChildren<Component>(true))
                {
                    // The list is taken at the start of each pass, so entries already destroyed
                    // earlier in the same pass are skipped here.
                    if (!c) continue;
                    // Animator is kept along with the rendering types; everything else, including
                    // network identities and colliders, is removed.
                    if (c is Transform || c is MeshFilter || c is Renderer || c is ParticleSystem || c is Light || c is LODGroup || c is Animator) continue;
                    UnityEngine.Object.DestroyImmediate(c);
                }
            }
        }

        // The Essence: the Void Barnacle's projectile with its impact, movement and anti-gravity components
        // removed, a target component ensured and EssenceFlight added.
        private static void MakeEssence()
        {
            Essence = PrefabAPI.InstantiateClone(Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidBarnacle.VoidBarnacleBullet_prefab), "VeldaLixEssence");
            foreach (var explosion in Essence.GetComponents<ProjectileImpactExplosion>()) UnityEngine.Object.DestroyImmediate(explosion);
            foreach (var hit in Essence.GetComponents<ProjectileSingleTargetImpact>()) UnityEngine.Object.DestroyImmediate(hit);
            foreach (var simple in Essence.GetComponents<ProjectileSimple>()) UnityEngine.Object.DestroyImmediate(simple);
            foreach (var anti in Essence.GetComponents<AntiGravityForce>()) UnityEngine.Object.DestroyImmediate(anti);
            // The target component is added only when the bullet lacks one, so the prefab never
            // ends up with two.
            if (!Essence.GetComponent<ProjectileTargetComponent>()) Essence.AddComponent<ProjectileTargetComponent>();
            Essence.AddComponent<EssenceFlight>();
            ContentAddition.AddProjectile(Essence);
        }

        // A bigger Void Barnacle: same body and ally master, its body state machine starting in NoCastSpawn,
        // no regen, and its primary replaced by a BarnacleArtillery skill. The master's AI drivers ignore
        // distance and line of sight, and it targets map-wide.
        private static void MakeBigBarnacle()
        {
            var bodySrc = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidBarnacle.VoidBarnacleBody_prefab);
            var masterSrc = Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidBarnacle.VoidBarnacleAllyMaster_prefab);
            var primarySrcFamily = Load<SkillFamily>(GameAssetPathsBetter.RoR2_DLC1_VoidBarnacle.VoidBarnaclePrimaryFamily_asset);
            // On a failed load, BigBarnacleBody and BigBarnacleMaster stay null, and HatchBig then
            // returns without summoning. A missing skill family alone is tolerated further down.
            if (!bodySrc || !masterSrc) return;

            BigBarnacleBody = PrefabAPI.InstantiateClone(bodySrc, "VeldaLixBroodBarnacleBody");
            foreach (var esm in BigBarnacleBody.GetComponents<EntityStateMachine>())
                if (esm.customName == "Body") esm.initialStateType = new(typeof(EntityStates.VoidBarnacle.NoCastSpawn));
            var modelLocator = BigBarnacleBody.GetComponent<ModelLocator>();
            if (modelLocator && modelLocator.modelTransform) modelLocator.modelTransform.localScale *= JailerPlugin.BigBarnacleSize.Value;
            var characterBody = BigBarnacleBody.GetComponent<CharacterBody>();
            characterBody.baseNameToken = "VELDALIX_GREATER_BARNACLE_NAME";
            characterBody.baseRegen = 0f;
            characterBody.levelRegen = 0f;
            ContentAddition.AddEntityState<BarnacleArtillery>(out _);
            // If the family is missing or has no variants, primarySrc is null and the Weapon state
            // machine name is used instead.
            var primarySrc = (primarySrcFamily && primarySrcFamily.variants.Length > 0) ? primarySrcFamily.variants[0].skillDef : null;
            var primary = ScriptableObject.CreateInstance<SkillDef>();
            primary.skillName = "VeldaLixBroodBarnacleArtillery";
            primary.name = "VeldaLixBroodBarnacleArtillery";
            primary.skillNameToken = "VELDALIX_SECONDARY_NAME";
            primary.activationState = new(typeof(BarnacleArtillery));
            primary.activationStateMachineName = primarySrc ? primarySrc.activationStateMachineName : "Weapon";
            primary.interruptPriority = EntityStates.InterruptPriority.Any;
            primary.baseRechargeInterval = JailerPlugin.BigBarnacleCooldown.Value;
            // There is one charge, one is spent per use, and it refills one at a time every
            // BigBarnacleCooldown seconds.
            primary.baseMaxStock = 1; 
            primary.rechargeStock = 1; 
            primary.requiredStock = 1; 
            primary.stockToConsume = 1;
            primary.isCombatSkill = true;
            ContentAddition.AddSkillDef(primary);
            var primaryFamily = JailerSkills.MakeFamily("VeldaLixBroodBarnaclePrimaryFamily", primary);
            var skillLocator = BigBarnacleBody.GetComponent<SkillLocator>();
            // The new family is set on the body prefab's existing primary slot, and only if that
            // slot exists.
            if (skillLocator && skillLocator.primary) skillLocator.primary._skillFamily = primaryFamily;

            BigBarnacleMaster = PrefabAPI.InstantiateClone(masterSrc, "VeldaLixBroodBarnacleMaster");
            // Without this the cloned master would still spawn the original, unscaled barnacle
            // body.
            BigBarnacleMaster.GetComponent<CharacterMaster>().bodyPrefab = BigBarnacleBody;
            foreach (var driver in BigBarnacleMaster.GetComponents<RoR2.CharacterAI.AISkillDriver>())
            {
                // The AI drivers no longer care about range or line of sight, so target choice is
                // left to MapWideTargeting.
                driver.maxDistance = float.PositiveInfinity;
                driver.selectionRequiresTargetLoS = false;
                driver.activationRequiresTargetLoS = false;
                driver.activationRequiresAimTargetLoS = false;
            }
            BigBarnacleMaster.AddComponent<MapWideTargeting>();
            ContentAddition.AddBody(BigBarnacleBody);
            ContentAddition.AddMaster(BigBarnacleMaster);
        }

        // Hatch a Big Barnacle at `point` (server side) and register it with the owner's tracker.
        public static void HatchBig(CharacterBody owner, Vector3 point, Vector3 normal)
        {
            // This runs only on the server. The owner needs a master because the tracker is kept
            // there, and the check also covers a failed MakeBigBarnacle.
            if (!NetworkServer.active || !owner || !owner.master || !BigBarnacleMaster) return;
            Vector3 tangent = Vector3.ProjectOnPlane(UnityEngine.Random.onUnitSphere, normal);
            // A random direction almost parallel to the normal projects to nearly zero, so world
            // forward is used instead, or world up on a wall facing forward or back. For example, a
            // normal of up and a random direction of up gives a zero tangent.
            if (tangent.sqrMagnitude < 0.01f) tangent = JailerHive.SurfaceHeading(normal);
            var rot = Quaternion.LookRotation(tangent.normalized, normal);
            JailerHive.Pulse(JailerSkillsExtra.ArrivalEffect, point, 10f);
            if (JailerSkillsExtra.Splatter) EffectManager.SpawnEffect(JailerSkillsExtra.Splatter, new() { origin = point, rotation = rot, scale = JailerPlugin.SpecialSplatterSize.Value * 2 }, true);
            var master = new MasterSummon
            {
                masterPrefab = BigBarnacleMaster,
                position = point + normal * 0.3f,
                rotation = rot,
                summonerBodyObject = owner.gameObject,
                teamIndexOverride = owner.teamComponent.teamIndex,
                ignoreTeamMemberLimit = true,
                // The summon copies the owner's items.
                inventoryToCopy = owner.inventory,
                inventoryItemCopyFilter = Inventory.DefaultItemCopyFilter,
            }.Perform();
            // Perform can return null when the summon fails, and then nothing is tracked.
            if (!master) return;
            var tracker = owner.master.GetComponent<BigBroodTracker>();
            // The tracker is created on first use and reused for every later hatch by the same
            // master.
            if (!tracker) tracker = owner.master.gameObject.AddComponent<BigBroodTracker>();
            tracker.Add(master);
        }

        // Pick a point within `radius` of `center`, on something: raycast down at a few random spots, fall
        // back to the center itself.
        public static bool GroundNear(Vector3 center, float radius, out Vector3 point, out Vector3 normal)
        {
            // There are up to six tries; each ray starts 10 m above the center height and is 40 m
            // long, so it reaches 30 m below the center.
            for (int i = 0; i < 6; i++)
            {
                var lateral = UnityEngine.Random.insideUnitCircle * radius;
                if (Physics.Raycast(center + new Vector3(lateral.x, 10f, lateral.y), Vector3.down, out var hit, 40f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    point = hit.point; normal = hit.normal; return true;
                }
            }
            // If nothing is hit, the center and a straight-up normal are returned with false, so
            // callers can still use the outputs.
            point = center; normal = Vector3.up; return false;
        }
    }

    // A seed shot landed (server side, once): snap the impact point down to the ground if there is ground
    // below it, play the arrival effects and a screen shake, and fire the seed projectile there.
    public class PlantSeedOnImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public GameObject seedPrefab;
        bool planted;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // The flag is set before the owner check, so a shot without an owner still never
            // plants on a later impact.
            if (planted || !NetworkServer.active || !seedPrefab) return;
            planted = true;
            var owner = GetComponent<ProjectileController>()?.owner;
            if (!owner) return;
            var point = impactInfo.estimatedPointOfImpact;
            // The ray starts 2 m above the estimated impact and is 60 m long, so the point drops
            // up to 58 m to reach the ground; on a miss the raw estimate is kept.
            if (Physics.Raycast(point + Vector3.up * 2f, Vector3.down, out var hit, 60f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                point = hit.point;
            JailerHive.Pulse(JailerSkillsExtra.ArrivalEffect, point, 10f);
            JailerHive.Pulse(JailerSkillsExtra.BlastEffect, point, 12f);
            JailerHive.Pulse(JailerHive.EntrenchEffect, point, 6f);
            if (JailerSkillsExtra.Splatter) EffectManager.SpawnEffect(JailerSkillsExtra.Splatter, new() { origin = point, rotation = Quaternion.identity, scale = JailerPlugin.SpecialSplatterSize.Value * 2 }, true);
            // This is a 0.5 second shake of amplitude 5 at frequency 18, felt out to 60 m from the
            // point.
            ShakeEmitter.CreateSimpleShakeEmitter(point, new Wave { amplitude = 5f, frequency = 18f, cycleOffset = 0f }, 0.5f, 60f, true);
            // The seed is fired with zero damage and no crit; it has no ProjectileSimple, so it
            // stays where it spawns.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo { projectilePrefab = seedPrefab, position = point, rotation = Quaternion.identity, owner = owner, damage = 0f, crit = false });
        }
    }

    // Seeds sit still where they are placed: the rigidbody is stopped and made kinematic, and all
    // colliders are turned off so nothing bumps into them.
    public class StaySeated : MonoBehaviour
    {
        void Start()
        {
            var rb = GetComponent<Rigidbody>();
            if (rb) { rb.velocity = Vector3.zero; rb.isKinematic = true; }
            // Disabling the colliders keeps the seed from blocking movement or taking any more
            // impacts.
            foreach (var col in GetComponentsInChildren<Collider>()) col.enabled = false;
        }
    }

    // After the garden delay, turns the seed's dome on and swells it out, and sprouts a few void-camp
    // plants around it.
    public class SeedDome : MonoBehaviour
    {
        public GameObject dome;
        Vector3 domeScale;
        /// <summary>
        /// age counts time since Start; domeAge stays at -1 until the delay is reached, then
        /// measures the grow-in time.
        /// </summary>
        float age, domeAge = -1f; // < 0 until the delay is over

        void Start()
        {
            // The full scale is captured here, before the reveal sets it to zero.
            if (dome) domeScale = dome.transform.localScale;
        }

        void Update()
        {
            age += UnityEngine.Time.deltaTime;
            // Without a dome nothing happens, and that includes the plants, since they sprout only
            // when the dome appears.
            if (!dome) return;
            // Setting domeAge to 0 makes this fire only once; GardenDelay is read every frame, so
            // a config change affects gardens that have not opened yet.
            if (domeAge < 0f && age >= JailerPlugin.GardenDelay.Value) { domeAge = 0f; dome.transform.localScale = Vector3.zero; dome.SetActive(true); SproutPlants(); }
            if (domeAge >= 0f && domeAge < 1f)
            {
                // The bubble grows to its full size with a little overshoot.
                domeAge += UnityEngine.Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(domeAge / 0.8f));
                // The scale follows the smoothed curve toward 1.08; once t reaches 1, the factor
                // 0.9259259 brings it to about 1.0, the final size. For example, at domeAge 0.4 t
                // is 0.5 and the scale is 0.54; from 0.8 s on it stays at 1.0 until domeAge passes
                // 1.
                float overshoot = Mathf.Lerp(0f, 1.08f, t) * (t >= 1f ? 0.9259259f : 1f);
                dome.transform.localScale = domeScale * overshoot;
            }
        }

        void SproutPlants()
        {
            var variants = JailerSeeds.Decorations;
            int count = JailerPlugin.GardenPlants.Value;
            if (variants == null || variants.Length == 0 || count <= 0) return;
            // Seeded from the garden's position, so the layout is the same wherever it's computed.
            var rng = new System.Random(Mathf.RoundToInt(transform.position.x * 13f + transform.position.z * 7f));
            // Plants are kept inside 90% of the radius, so they stand within the dome.
            float reach = JailerPlugin.GardenRadius.Value * 0.9f;
            for (int i = 0; i < count; i++)
            {
                float angle = (float)rng.NextDouble() * Mathf.PI * 2f;
                float dist = Mathf.Sqrt((float)rng.NextDouble()) * reach; // even on the disc, not bunched in
                var from = transform.position + new Vector3(Mathf.Cos(angle) * dist, 10f, Mathf.Sin(angle) * dist);
                // Rays that miss the ground are skipped without a retry, so fewer than
                // GardenPlants plants can appear.
                if (!Physics.Raycast(from, Vector3.down, out var hit, 30f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                var prefab = variants[rng.Next(variants.Length)];
                // Aligned to the ground normal, with a random spin around it.
                var rot = Quaternion.FromToRotation(Vector3.up, hit.normal) * Quaternion.Euler(0f, (float)rng.NextDouble() * 360f, 0f);
                // Each plant is parented to the seed, so it goes away when the seed does.
                var plant = UnityEngine.Object.Instantiate(prefab, hit.point, rot, transform);
                // Activating the plant ensures the copy shows even when the stored decoration
                // prefab is inactive.
                plant.SetActive(true);
                // Each plant grows in over a random 0.6 to 1.4 seconds, drawn from the same
                // position-seeded generator.
                plant.AddComponent<GrowIn>().duration = 0.6f + (float)rng.NextDouble() * 0.8f;
            }
        }
    }
}
