/*
 * Clones the enemy's body prefab and turns it into a playable survivor with a lobby model. Build
 * edits the shared Body field in a fixed order: stats and spawn, player components and camera,
 * state machines, skills, then the display and survivor definition. Only after every step does it
 * register the body and survivor, so the registered prefab already carries all changes. Config
 * values and the skill families are read once during Build, so they must be ready before it runs,
 * and later config changes do not reach the prefab. LookStraightAhead goes on the lobby model copy
 * so it faces forward instead of tracking the cursor.
 */
using System.Linq;
using EntityStates;
using HG.BlendableTypes;
using R2API;
using RoR2;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace VeldaLix
{
    /// <summary>
    /// The character's body, containing all the abilities.
    /// </summary>
    internal static class JailerBody
    {
        /// <summary>
        /// Set only by Build; every Setup step reads and edits this same prefab.
        /// </summary>
        public static GameObject Body;
        /// <summary>
        /// Lobby prefab built in SetupDisplayAndSurvivor; Survivor is filled there too.
        /// </summary>
        public static GameObject Display;
        public static SurvivorDef Survivor;

        /// <summary>
        /// Blocks until the addressable asset has loaded, so callers get the asset back directly
        /// instead of a handle.
        /// </summary>
        private static T Load<T>(string path)
        {
            return Addressables.LoadAssetAsync<T>(path).WaitForCompletion();
        }

        public static void Build()
        {
            // The third argument asks R2API to register the clone for networking, and the name
            // gives the clone its own identity apart from the enemy prefab.
            Body = PrefabAPI.InstantiateClone(
               Load<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidJailer.VoidJailerBody_prefab),
               "VeldaLixBody",
               true);

            SetupCharacterBody();
            SetupPlayerComponents();
            SetupStateMachines();
            SetupSkills();
            SetupDisplayAndSurvivor();

            // Registration comes last so the game picks up the finished prefab and survivor, not a
            // half-built one.
            ContentAddition.AddBody(Body);
            ContentAddition.AddSurvivorDef(Survivor);

            JailerPlugin.Log.LogDebug("Jailer body and survivor created.");
        }

        private static void SetupCharacterBody()
        {
            var characterBody = Body.GetComponent<CharacterBody>();

            characterBody.baseNameToken = "VELDALIX_NAME";
            characterBody.subtitleNameToken = "VELDALIX_SUBTITLE";
            characterBody.bodyColor = new Color(0.62f, 0.38f, 0.85f);

            // Values are copied from config here, so changing a setting afterwards leaves this
            // prefab unchanged.
            characterBody.baseMaxHealth = JailerPlugin.MaxHealth.Value;
            characterBody.levelMaxHealth = JailerPlugin.MaxHealthPerLevel.Value;
            characterBody.baseRegen = JailerPlugin.Regen.Value;
            // Per-level regen is a fifth of base, e.g. base regen 2.5 gives 0.5 more per level.
            characterBody.levelRegen = characterBody.baseRegen * 0.2f;
            characterBody.baseArmor = JailerPlugin.Armor.Value;
            // Armor, move speed and jump power stay flat as the character levels.
            characterBody.levelArmor = 0f;

            characterBody.baseDamage = JailerPlugin.Damage.Value;
            // Same one-fifth rule as regen: base damage 12 gives 2.4 more per level.
            characterBody.levelDamage = characterBody.baseDamage * 0.2f;
            characterBody.baseMoveSpeed = JailerPlugin.MoveSpeed.Value;
            characterBody.levelMoveSpeed = 0f;
            characterBody.baseAcceleration = JailerPlugin.Acceleration.Value;
            characterBody.baseJumpPower = JailerPlugin.JumpPower.Value;
            characterBody.levelJumpPower = 0f;
            characterBody.baseJumpCount = 1;
            characterBody.sprintingSpeedMultiplier = JailerPlugin.SprintMultiplier.Value;

            characterBody.baseCrit = 1f;
            characterBody.levelCrit = 0f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.levelAttackSpeed = 0f;
            characterBody.baseMaxShield = 0f;
            characterBody.levelMaxShield = 0f;
            characterBody.isChampion = false;
            characterBody.rootMotionInMainState = false;
            characterBody.hideCrosshair = false;

            // Replaces whatever crosshair the cloned body had with the standard one.
            characterBody._defaultCrosshairPrefab = Load<GameObject>(
               GameAssetPathsBetter.RoR2_Base_UI.StandardCrosshair_prefab);

            // With the setting on, the character arrives in the Void survivor's pod; otherwise it
            // has no pod and starts in the enemy's own spawn state.
            if (JailerPlugin.ArriveInPod.Value)
            {
                characterBody.preferredPodPrefab = Load<GameObject>(
                   GameAssetPathsBetter.RoR2_DLC1_VoidSurvivor.VoidSurvivorPod_prefab);
            }
            else
            {
                characterBody.preferredPodPrefab = null;
                characterBody.preferredInitialStateType = new SerializableEntityStateType(
                   typeof(EntityStates.VoidJailer.SpawnState));
            }
        }

        private static void SetupPlayerComponents()
        {
            // DestroyImmediate removes the components at once, so nothing later in Build still
            // finds them on the prefab.
            foreach (var rewards in Body.GetComponents<DeathRewards>())
            {
                Object.DestroyImmediate(rewards);
            }

            var setState = Body.GetComponent<SetStateOnHurt>();
            // Guarded because a missing component leaves nothing to change; with hit stun off,
            // damage will not knock the character into a stunned state.
            if (setState)
            {
                setState.canBeHitStunned = false;
            }

            // Each player component is added only when missing, so a body that already has one
            // keeps it and gets no duplicate.
            var interactor = Body.GetComponent<Interactor>();
            if (!interactor)
            {
                interactor = Body.AddComponent<Interactor>();
            }
            interactor.maxInteractionDistance = JailerPlugin.InteractionRange.Value;

            if (!Body.GetComponent<InteractionDriver>())
            {
                Body.AddComponent<InteractionDriver>();
            }
            if (!Body.GetComponent<EquipmentSlot>())
            {
                Body.AddComponent<EquipmentSlot>();
            }

            var cameraTarget = Body.GetComponent<CameraTargetParams>();
            if (!cameraTarget)
            {
                cameraTarget = Body.AddComponent<CameraTargetParams>();
            }

            // A fresh camera asset built on the basic preset, with only the distance and pivot
            // height changed.
            var cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraParams.name = "ccpVeldaLix";
            cameraParams.data = CharacterCameraParamsData.basic;
            // The camera sits CameraDistance behind the pivot on the local z axis, e.g. 15 gives
            // (0, 0, -15); alpha 1 makes the value apply in full.
            cameraParams.data.idealLocalCameraPos = new BlendableVector3
            {
                value = new Vector3(0f, 0f, -JailerPlugin.CameraDistance.Value),
                alpha = 1f
            };
            cameraParams.data.pivotVerticalOffset = new BlendableFloat
            {
                value = JailerPlugin.CameraHeight.Value,
                alpha = 1f
            };
            cameraTarget.cameraParams = cameraParams;
        }

        /// <summary>
        /// The Jailer's other abilities need their own state machine,
        /// separate from the one that runs the spawning.
        /// </summary>
        private static void SetupStateMachines()
        {
            // Read once; the Weapon machine added below is not in this array, which is fine
            // because only Body is looked up from it.
            var machines = Body.GetComponents<EntityStateMachine>();

            var body = machines.FirstOrDefault(m => m.customName == "Body");
            if (body)
            {
                // GenericCharacterMain as the main state lets player input drive movement; the
                // character enters it once the initial state ends.
                body.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
                body.initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            }
            else
            {
                // The build carries on anyway, leaving the cloned machine's states as they were.
                JailerPlugin.Log.LogError("The Jailer has no 'Body' state machine!");
            }

            // A Weapon machine is added only if the clone has none, so running this on a body that
            // already has one changes nothing.
            if (!machines.Any(m => m.customName == "Weapon"))
            {
                var weapon = Body.AddComponent<EntityStateMachine>();
                weapon.customName = "Weapon";
                weapon.initialStateType = new SerializableEntityStateType(typeof(Idle));
                weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));

                var network = Body.GetComponent<NetworkStateMachine>();
                if (network)
                {
                    // Append and ToArray build a new array with the Weapon machine at the end, so
                    // its states are synced with the others over the network.
                    network.stateMachines = network.stateMachines.Append(weapon).ToArray();
                }

                JailerPlugin.Log.LogDebug("Added a 'Weapon' state machine.");
            }
        }

        private static void SetupSkills()
        {
            // Clears the enemy's own skills so the four added next are the only GenericSkill
            // components on the body.
            foreach (var skill in Body.GetComponents<GenericSkill>())
            {
                Object.DestroyImmediate(skill);
            }

            var locator = Body.GetComponent<SkillLocator>();

            // Each slot gets a new component bound to a family, and those families must already
            // exist when Build runs.
            locator.primary = AddSkill("VeldaLixPrimary", JailerSkills.PrimaryFamily);
            locator.secondary = AddSkill("VeldaLixSecondary", JailerSkillsExtra.SecondaryFamily);
            locator.utility = AddSkill("VeldaLixUtility", JailerSkillsExtra.UtilityFamily);
            locator.special = AddSkill("VeldaLixSpecial", JailerSkillsExtra.SpecialFamily);

            // The passive has no skill of its own and borrows the primary's icon.
            locator.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = "VELDALIX_PASSIVE_NAME",
                skillDescriptionToken = "VELDALIX_PASSIVE_DESCRIPTION",
                icon = JailerSkills.PrimaryDef.icon
            };
        }

        /// <summary>
        /// Returns the component so the caller can put it straight into a locator slot; the family
        /// is set on the field directly.
        /// </summary>
        private static GenericSkill AddSkill(string name, RoR2.Skills.SkillFamily family)
        {
            var skill = Body.AddComponent<GenericSkill>();
            skill.skillName = name;
            skill._skillFamily = family;
            return skill;
        }

        private static void SetupDisplayAndSurvivor()
        {
            // The model's transform, found through the ModelLocator, is copied below for the
            // lobby.
            var model = Body.GetComponent<ModelLocator>().modelTransform;
            // An empty object is cloned into a prefab to serve as the display root, and the scene
            // copy is then destroyed.
            var stub = new GameObject("VeldaLixDisplayTemp");
            Display = PrefabAPI.InstantiateClone(stub, "VeldaLixDisplay", false);
            Object.Destroy(stub);

            // The copy is parented with local values kept, pushed back by LobbyOffset and scaled,
            // e.g. LobbyScale 0.5 halves it.
            var displayModel = PrefabAPI.InstantiateClone(model.gameObject, "VeldaLixDisplayModel", false);
            displayModel.transform.SetParent(Display.transform, false);
            displayModel.transform.localPosition = new Vector3(0f, 0f, -JailerPlugin.LobbyOffset.Value);
            displayModel.transform.localScale *= JailerPlugin.LobbyScale.Value;
            // Stops the lobby model from turning toward the cursor.
            displayModel.AddComponent<LookStraightAhead>();

            Survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            Survivor.cachedName = "VeldaLix";
            Survivor.bodyPrefab = Body;
            Survivor.displayPrefab = Display;
            Survivor.displayNameToken = "VELDALIX_NAME";
            Survivor.descriptionToken = "VELDALIX_DESCRIPTION";
            Survivor.outroFlavorToken = "VELDALIX_OUTRO";
            Survivor.mainEndingEscapeFailureFlavorToken = "VELDALIX_OUTRO_FAILURE";
            Survivor.primaryColor = new Color(0.62f, 0.38f, 0.85f);
            // Sort position 100 decides where the survivor appears among the others in the lobby
            // list.
            Survivor.desiredSortPosition = 100f;
        }
    }

    /// <summary>
    /// Points the body straight ahead instead of following the cursor.
    ///
    /// Every aim animator under the model is disabled, and the animator's
    /// `aimPitchCycle` and `aimYawCycle` parameters, where it has them, are
    /// pinned each frame instead.
    /// </summary>
    public class LookStraightAhead : MonoBehaviour
    {
        /// <summary>
        /// Stays null when the model has no Animator, and LateUpdate then does nothing.
        /// </summary>
        private Animator animator;
        private bool hasPitch;
        private bool hasYaw;

        private void Start()
        {
            // The true argument includes inactive children, so aim animators that are switched off
            // at this point are also disabled.
            foreach (var animator in GetComponentsInChildren<AimAnimator>(true))
            {
                animator.enabled = false;
            }

            animator = GetComponentInChildren<Animator>();
            if (!animator)
            {
                return;
            }

            // Records which aim parameters exist so LateUpdate sets only those and never writes a
            // parameter the animator lacks.
            foreach (var parameter in animator.parameters)
            {
                if (parameter.name == "aimPitchCycle")
                {
                    hasPitch = true;
                }
                if (parameter.name == "aimYawCycle")
                {
                    hasYaw = true;
                }
            }
        }

        // LateUpdate, so this lands after the animator has written its frame.
        private void LateUpdate()
        {
            if (!animator)
            {
                return;
            }
            if (hasPitch)
            {
                // Pitch is read from config every frame, so changing the setting in the lobby
                // shows up at once.
                animator.SetFloat("aimPitchCycle", JailerPlugin.LobbyHeadPitch.Value);
            }
            if (hasYaw)
            {
                // 0.5 is dead ahead.
                animator.SetFloat("aimYawCycle", 0.5f);
            }
        }
    }
}
