/*
 * Stand-in for the game's entity states, state machines, skills and AI (EntityStates, RoR2,
 * RoR2.Skills, RoR2.CharacterAI). A machine runs its state's FixedUpdate and Update from its own
 * and enters a pending next state first; a skill executes when its def allows it (stock, no pending
 * state, interrupt priority), and recharges its stock over time. The body's main state presses the
 * skills whose keys are down. The game's own states the mod reads are here with their data, which
 * EntityStateCatalog.InitializeStateFields fills in as the game's catalog does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        public Type stateType;
        internal EntityState Instantiate() => stateType == null ? null : (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float age, fixedAge;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Fixed at true here, so every state acts as if it had network authority, unlike the game,
        /// where only the owning client has it.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        public InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        public SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        public TeamComponent teamComponent => outer.GetComponent<TeamComponent>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual void OnSerialize(UnityEngine.Networking.NetworkWriter writer) { }
        public virtual void OnDeserialize(UnityEngine.Networking.NetworkReader reader) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public static void Destroy(Object obj) => Object.Destroy(obj);

        public Transform GetModelTransform()
        {
            var locator = outer.GetComponent<ModelLocator>();
            return locator ? locator.modelTransform : null;
        }

        private T ModelPart<T>() where T : Component => GetModelTransform() is Transform t && t ? t.GetComponent<T>() : null;
        public Animator GetModelAnimator() => ModelPart<Animator>();
        public ChildLocator GetModelChildLocator() => ModelPart<ChildLocator>();
        public AimAnimator GetAimAnimator() => ModelPart<AimAnimator>();
        public Transform FindModelChild(string childName) => GetModelChildLocator() is ChildLocator c && c ? c.FindChild(childName) : null;

        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
            => PlayAnimation(layerName, animationStateName, playbackRateParam, duration, 0f);

        /// <summary>
        /// The transition and crossfade times are ignored, and the playback-rate parameter is set
        /// to 1 here. The game scales that rate so the clip lasts the given duration. Each call is
        /// also logged through Host.Record.
        /// </summary>
        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition)
            => Play("anim", layerName, animationStateName, playbackRateParam, duration);

        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
            => Play("crossfade", layerName, animationStateName, playbackRateParam, duration);

        private void Play(string kind, string layer, string state, string rate, float duration)
        {
            Host.Record(kind, Host.Clean(gameObject.name), ("state", layer + "/" + state), ("duration", duration));
            var animator = GetModelAnimator();
            if (!animator) return;
            animator.Play(state, animator.GetLayerIndex(layer), 0f);
            if (!string.IsNullOrEmpty(rate)) animator.SetFloat(rate, 1f);
        }
    }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f, damageStat, moveSpeedStat, critStat;

        public override void OnEnter()
        {
            var body = characterBody;
            if (!body) return;
            attackSpeedStat = body.attackSpeed;
            damageStat = body.damage;
            moveSpeedStat = body.moveSpeed;
            critStat = body.crit;
        }

        public bool isGrounded => characterMotor && characterMotor.isGrounded;
        public Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);
        /// <summary>
        /// StartAimMode and AddRecoil have empty bodies here, unlike the game, where they turn the
        /// body toward its aim and kick the camera.
        /// </summary>
        public void StartAimMode(float duration, bool snap = false) { }
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
        public bool RollCrit() => Util.CheckRoll(critStat);
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot { get; set; }
    }

    /// <summary>The body's main state: runs each skill whose key is down (a key-press skill once per press).</summary>
    public class GenericCharacterMain : BaseState
    {
        /// <summary>
        /// Only skill presses are handled here. The game's main state also drives movement,
        /// sprinting and jumping.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var skills = skillLocator;
            var input = inputBank;
            if (!skills || !input) return;
            Press(skills.primary, ref input.skill1);
            Press(skills.secondary, ref input.skill2);
            Press(skills.utility, ref input.skill3);
            Press(skills.special, ref input.skill4);
        }

        private static void Press(GenericSkill skill, ref ButtonState button)
        {
            // When a key-press skill fires, the press is claimed, so holding the key does not fire
            // it again until it is pressed anew.
            if (skill && skill.skillDef && button.down && (!skill.skillDef.mustKeyPress || !button.hasPressBeenClaimed) && skill.ExecuteIfReady())
                button.hasPressBeenClaimed = true;
        }
    }

    public class Idle : EntityState { }

    /// <summary>The spawn states the stand-in knows end at once, on their first step.</summary>
    public class SpawnTeleporterState : BaseState
    {
        /// <summary>
        /// The state hands over to the main state on its first step, unlike the game, which plays
        /// the spawn for a set duration.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            outer.SetNextStateToMain();
        }
    }
}

namespace EntityStates.VoidJailer
{
    public class SpawnState : SpawnTeleporterState { }
}

namespace EntityStates.VoidBarnacle
{
    public class NoCastSpawn : SpawnTeleporterState { }
}

namespace EntityStates.VoidBarnacle.Weapon
{
    /// <summary>The Void Barnacle's attack: in the stand-in it ends at once; its data is what the mod reads.</summary>
    public class ChargeFire : SpawnTeleporterState
    {
        public string animationLayerName, animationStateName, animationPlaybackRateName, windUpSoundString, muzzleName;
        public float crossfadeDuration;
        public GameObject chargeVfxPrefab;
    }

    public class Fire : BaseState
    {
        public string animationLayerName, animationStateName, animationPlaybackRateName, attackSoundString, muzzleName;
        public GameObject muzzleflashEffectPrefab;
    }
}

namespace EntityStates.VoidJailer.Weapon
{
    public class ChargeCapture : BaseState
    {
        public static string animationLayerName = "Gesture, Override", animationStateName = "ChargeCapture", animationPlaybackRateName = "Capture.playbackRate";
        public static float duration = 0.8f;
    }

    public class Capture2 : BaseState
    {
        public string animationLayerName, animationStateName, animationPlaybackRateName;
        public float baseDuration;
    }

    public class ExitCapture : BaseState
    {
        public static string animationLayerName = "Gesture, Override", animationStateName = "ExitCapture", animationPlaybackRateName = "Capture.playbackRate";
        public static float duration = 1f;
    }

    public class ChargeFire : BaseState
    {
        public static string animationLayerName = "Gesture, Additive", animationStateName = "ChargeFire", animationPlaybackRateName = "Fire.playbackRate";
        public static string attackSoundEffect = "Play_voidJailer_m1_chargeUp";
        public static float baseDuration = 1.2f;
    }

    public class Fire : BaseState
    {
        public static string animationLayerName = "Gesture, Additive", animationStateName = "Fire", animationPlaybackRateName = "Fire.playbackRate";
        public string attackSoundString;
        public GameObject effectPrefab;
        public float baseDuration;
    }
}

namespace EntityStates.VoidMegaCrab.Weapon
{
    public class ChargeCrabBlackCannon : BaseState { public string soundName; }
    public class FireCrabBlackCannon : BaseState { public string attackSound; }
    public class FireCrabWhiteCannon : BaseState { public string attackSound; }
}

namespace EntityStates.FalseSon
{
    public class StepBrothers : BaseState
    {
        public static float dashPrepDuration = 0.2f, dashDuration = 0.3f, speedCoefficient = 8f, blastRadius = 9f;
    }

    public class MeridiansWillAim : BaseState
    {
        public float maxDistanceForIndicator, maxDuration;
    }

    public class MeridiansWillTeleport : BaseState
    {
        public float teleportDelayDuration, endTeleportDelayDuration, blastRadius;
    }
}

namespace EntityStates.VoidSurvivor
{
    public class VoidBlinkBase : BaseState
    {
        public string beginSoundString, endSoundString;
        public class VoidBlinkDown : VoidBlinkBase { }
    }
}

namespace EntityStates.VoidSurvivor.Weapon
{
    public class FireMegaBlasterBig : BaseSkillState
    {
        public GameObject muzzleflashEffectPrefab;
    }
}

namespace RoR2
{
    public static class EntityStateCatalog
    {
        /// <summary>The game's configured values of its states' instance fields.</summary>
        private static readonly Dictionary<Type, Action<EntityState>> fields = new Dictionary<Type, Action<EntityState>>
        {
            [typeof(EntityStates.VoidJailer.Weapon.Capture2)] = s => { var c = (EntityStates.VoidJailer.Weapon.Capture2)s;
                c.animationLayerName = "Gesture, Override"; c.animationStateName = "Capture"; c.animationPlaybackRateName = "Capture.playbackRate"; c.baseDuration = 1f; },
            [typeof(EntityStates.VoidJailer.Weapon.Fire)] = s => { var f = (EntityStates.VoidJailer.Weapon.Fire)s;
                f.attackSoundString = "Play_voidJailer_m1_shoot"; f.effectPrefab = HostAssets.Load<GameObject>(HostAssets.JailerMuzzleflash); f.baseDuration = 3f; },
            [typeof(EntityStates.VoidMegaCrab.Weapon.ChargeCrabBlackCannon)] = s => ((EntityStates.VoidMegaCrab.Weapon.ChargeCrabBlackCannon)s).soundName = "Play_voidDevastator_m1_chargeUp",
            [typeof(EntityStates.VoidMegaCrab.Weapon.FireCrabBlackCannon)] = s => ((EntityStates.VoidMegaCrab.Weapon.FireCrabBlackCannon)s).attackSound = "Play_voidDevastator_m1_fire",
            [typeof(EntityStates.VoidMegaCrab.Weapon.FireCrabWhiteCannon)] = s => ((EntityStates.VoidMegaCrab.Weapon.FireCrabWhiteCannon)s).attackSound = "Play_voidDevastator_m2_fire",
            [typeof(EntityStates.FalseSon.MeridiansWillAim)] = s => { var a = (EntityStates.FalseSon.MeridiansWillAim)s; a.maxDistanceForIndicator = 35f; a.maxDuration = 3f; },
            [typeof(EntityStates.FalseSon.MeridiansWillTeleport)] = s => { var t = (EntityStates.FalseSon.MeridiansWillTeleport)s;
                t.teleportDelayDuration = 0.25f; t.endTeleportDelayDuration = 0.25f; t.blastRadius = 12f; },
            [typeof(EntityStates.VoidSurvivor.VoidBlinkBase.VoidBlinkDown)] = s => { var b = (EntityStates.VoidSurvivor.VoidBlinkBase)s;
                b.beginSoundString = "Play_voidSurvivor_blink_start"; b.endSoundString = "Play_voidSurvivor_blink_end"; },
            [typeof(EntityStates.VoidSurvivor.Weapon.FireMegaBlasterBig)] = s =>
                ((EntityStates.VoidSurvivor.Weapon.FireMegaBlasterBig)s).muzzleflashEffectPrefab = HostAssets.Load<GameObject>(HostAssets.MegaBlasterMuzzleflash),
            [typeof(EntityStates.VoidBarnacle.Weapon.ChargeFire)] = s => { var c = (EntityStates.VoidBarnacle.Weapon.ChargeFire)s;
                c.animationLayerName = "Gesture"; c.animationStateName = "ChargeFire"; c.animationPlaybackRateName = "ChargeFire.playbackRate"; c.crossfadeDuration = 0.2f;
                c.windUpSoundString = "Play_voidBarnacle_m1_chargeUp"; c.chargeVfxPrefab = HostAssets.Load<GameObject>(HostAssets.BarnacleChargeVfx); c.muzzleName = "MuzzleMouth"; },
            [typeof(EntityStates.VoidBarnacle.Weapon.Fire)] = s => { var f = (EntityStates.VoidBarnacle.Weapon.Fire)s;
                f.animationLayerName = "Gesture"; f.animationStateName = "Fire"; f.animationPlaybackRateName = "Fire.playbackRate";
                f.attackSoundString = "Play_voidBarnacle_m1_shoot"; f.muzzleflashEffectPrefab = HostAssets.Load<GameObject>(HostAssets.BarnacleMuzzleflash); f.muzzleName = "MuzzleMouth"; },
        };

        /// <summary>
        /// Fields are filled only from the fixed table above. A state type missing from it keeps
        /// its defaults, unlike the game, which fills fields from its configuration assets.
        /// </summary>
        public static void InitializeStateFields(EntityState entityState)
        {
            if (fields.TryGetValue(entityState.GetType(), out var fill)) fill(entityState);
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        private EntityState nextState;

        public EntityState state { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
            => gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate() ?? new Idle());
        public bool HasPendingState() => nextState != null;
        public bool CanInterruptState(InterruptPriority priority) => (nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= priority;

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }

        private void Start()
        {
            if (state == null && nextState == null) SetState(initialStateType.Instantiate() ?? mainStateType.Instantiate() ?? new Idle());
        }

        private void FixedUpdate()
        {
            // Update applies a pending state too, so a state set between physics steps can be
            // entered in either loop.
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update()
        {
            if (nextState != null) SetState(nextState);
            state?.Update();
        }

        private void OnDestroy() => state?.OnExit();
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public float rechargeStopwatch;

        public SkillDef skillDef { get; private set; }
        public int stock { get; private set; }
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public SkillFamily skillFamily => _skillFamily;
        public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        private void Awake()
        {
            if (_skillFamily && _skillFamily.variants.Length > 0) SetBaseSkill(_skillFamily.variants[0].skillDef);
        }

        /// <summary>Assigns the skill this slot runs, as a loadout does.</summary>
        public void SetBaseSkill(SkillDef def)
        {
            skillDef = def;
            stock = def.fullRestockOnAssign ? def.baseMaxStock : 0;
            rechargeStopwatch = 0f;
        }

        public bool ExecuteIfReady()
        {
            if (!skillDef || !skillDef.CanExecute(this)) return false;
            var next = skillDef.activationState.Instantiate();
            if (next is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            stateMachine.SetNextState(next);
            stock -= skillDef.stockToConsume;
            if (skillDef.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
            // Each use, recharge and restock is also logged through Host.Record.
            Host.Record("skill", skillDef.skillName, ("on", Host.Clean(name)), ("stock", stock));
            return true;
        }

        public void DeductStock(int count) => stock = Mathf.Max(0, stock - count);

        /// <summary>Time given to the recharge from outside, as a cooldown refund is.</summary>
        public void RunRecharge(float dt)
        {
            Host.Record("recharge", skillDef ? skillDef.skillName : skillName, ("seconds", dt), ("stopwatch", rechargeStopwatch + dt), ("interval", skillDef ? skillDef.baseRechargeInterval : 0f));
            Recharge(dt);
        }

        private void FixedUpdate()
        {
            if (!skillDef) return;
            var machine = stateMachine;
            // While the skill's own state still runs and beginSkillCooldownOnSkillEnd is set, no
            // time accrues. For example, a skill with a 2 s interval starts counting only after
            // that state ends.
            if (skillDef.beginSkillCooldownOnSkillEnd && machine && machine.state?.GetType() == skillDef.activationState.stateType) return;
            Recharge(Time.fixedDeltaTime);
        }

        private void Recharge(float dt)
        {
            if (!skillDef || stock >= maxStock) { rechargeStopwatch = 0f; return; }
            rechargeStopwatch += dt;
            float interval = skillDef.baseRechargeInterval;
            // The loop handles large time gifts. For example, with an interval of 1, stock 0 of 3
            // and 2.5 s from RunRecharge, the skill gains two stock and 0.5 s stays on the
            // stopwatch.
            while (stock < maxStock && rechargeStopwatch >= interval)
            {
                stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
                rechargeStopwatch -= interval;
                Host.Record("restock", skillDef.skillName, ("stock", stock));
            }
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool isCombatSkill = true, mustKeyPress, canceledFromSprinting, cancelSprintingOnActivation = true;
        public bool resetCooldownTimerOnUse, beginSkillCooldownOnSkillEnd, fullRestockOnAssign = true;

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            var machine = skillSlot.stateMachine;
            return skillSlot.stock >= requiredStock && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants = new Variant[0];

        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }
    }
}

namespace RoR2.CharacterAI
{
    /// <summary>Aims its body at the current enemy and holds the primary down while that enemy lives.</summary>
    public class BaseAI : MonoBehaviour
    {
        public Target currentEnemy = new Target();

        private void Awake() => currentEnemy = new Target();

        /// <summary>
        /// This AI does not choose its own enemy or use its AISkillDriver components. currentEnemy
        /// must be set from outside, and only the primary is pressed, unlike the game's AI, which
        /// picks targets and skills through its drivers.
        /// </summary>
        private void FixedUpdate()
        {
            var master = GetComponent<CharacterMaster>();
            var body = master ? master.GetBody() : null;
            var input = body ? body.inputBank : null;
            if (!input) return;
            var enemy = currentEnemy.characterBody;
            bool attack = enemy && enemy.healthComponent && enemy.healthComponent.alive;
            if (attack) input.aimDirection = (enemy.corePosition - input.aimOrigin).normalized;
            input.skill1.PushState(attack);
        }

        public class Target
        {
            public GameObject gameObject { get; set; }
            public HurtBox bestHurtBox { get; set; }
            public CharacterBody characterBody => gameObject ? gameObject.GetComponent<CharacterBody>() : null;
        }
    }

    public class AISkillDriver : MonoBehaviour
    {
        public float maxDistance = 60f;
        public bool selectionRequiresTargetLoS, activationRequiresTargetLoS, activationRequiresAimTargetLoS;
    }
}
