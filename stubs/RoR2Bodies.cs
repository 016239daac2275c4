/*
 * Stand-in for the game's assemblies (RoR2): bodies, masters, health, teams, items and buffs, with
 * the plain rules the mod relies on. Stats come from base + per-level values and the
 * RecalculateStatsAPI handlers; damage goes through the On.RoR2.HealthComponent hook chain, applies
 * crit and armor, and a body that reaches zero health dies: the death event fires with a
 * DamageReport and the body is removed at the end of the tick.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral = 0, Player = 1, Monster = 2, Lunar = 3, Void = 4 }
    public enum BodyIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }

    public struct LayerIndex
    {
        public int intVal;
        public int mask => 1 << intVal;
        public static LayerIndex world = new LayerIndex { intVal = 11 };
        public static LayerIndex entityPrecise = new LayerIndex { intVal = 12 };
        public static LayerIndex projectile = new LayerIndex { intVal = 13 };
    }

    public struct TeamMask
    {
        private int bits;
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex) => new TeamMask { bits = 0b11111 & ~(teamIndex >= 0 ? 1 << (int)teamIndex : 0) };
        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && (bits & (1 << (int)teamIndex)) != 0;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;
    }

    public class BuffDef : ScriptableObject
    {
        public bool canStack, isDebuff, isCooldown;
        public Color buffColor;
        public Sprite iconSprite;
        public BuffIndex buffIndex { get; internal set; } = BuffIndex.None;
    }

    public class ItemDef : ScriptableObject
    {
        public string nameToken;
        public ItemTier tier;
        public bool hidden;
        public ItemIndex itemIndex { get; internal set; } = ItemIndex.None;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef Immune = new BuffDef { name = "Immune" };
            public static BuffDef HiddenInvincibility = new BuffDef { name = "HiddenInvincibility" };
        }
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();

        public int GetItemCount(ItemDef itemDef) => itemDef && items.TryGetValue(itemDef.itemIndex, out var n) ? n : 0;

        public void GiveItemPermanent(ItemDef itemDef, int count)
        {
            items[itemDef.itemIndex] = GetItemCount(itemDef) + count;
            Host.Record("item", Host.Clean(name), ("item", itemDef.name), ("count", GetItemCount(itemDef)));
            var master = GetComponent<CharacterMaster>();
            if (master && master.GetBody()) master.GetBody().RecalculateStats();
        }

        public static bool DefaultItemCopyFilter(ItemIndex itemIndex) => true;

        internal void CopyItemsFrom(Inventory other, Func<ItemIndex, bool> filter)
        {
            foreach (var pair in other.items.Where(p => filter == null || filter(p.Key))) items[pair.Key] = pair.Value;
        }

        internal int Total => items.Values.Sum();
    }

    public class CharacterBody : MonoBehaviour
    {
        private static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static ReadOnlyCollection<CharacterBody> readOnlyInstancesList => instances.AsReadOnly();

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseRegen = 1f, levelRegen = 0.2f, baseArmor, levelArmor;
        public float baseDamage = 12f, levelDamage = 2.4f, baseMoveSpeed = 7f, levelMoveSpeed, baseAcceleration = 80f;
        public float baseJumpPower = 15f, levelJumpPower, sprintingSpeedMultiplier = 1.45f, baseCrit = 1f, levelCrit;
        public float baseAttackSpeed = 1f, levelAttackSpeed, baseMaxShield, levelMaxShield;
        public int baseJumpCount = 1;
        public bool isChampion, rootMotionInMainState, hideCrosshair, isPlayerControlled;
        public GameObject _defaultCrosshairPrefab, preferredPodPrefab;
        public EntityStates.SerializableEntityStateType preferredInitialStateType;
        public BodyIndex bodyIndex = BodyIndex.None;
        /// <summary>The body's size: the radius of its hurtbox sphere.</summary>
        public float bestFitRadius = 1f;
        public Transform coreTransform;
        public HurtBox mainHurtBox;

        private readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        private float bodyLevel = 1f;
        private bool statsDone;

        public CharacterMaster master { get; internal set; }
        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();

        /// <summary>The game takes it from the master's experience; here the host sets it.</summary>
        public float level { get => bodyLevel; set { bodyLevel = value; RecalculateStats(); } }
        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public float attackSpeed { get; private set; } = 1f;
        public float crit { get; private set; }
        /// <summary>
        /// This stub fixes the crit multiplier at 2. In the game it is worked out again with the
        /// other stats, and items can raise it.
        /// </summary>
        public float critMultiplier => 2f;
        public float maxShield { get; private set; }

        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 footPosition => transform.position;
        public float radius => bestFitRadius;

        private void Awake() => instances.Add(this);
        private void Start() { if (!statsDone) RecalculateStats(); }
        private void OnDestroy() => instances.RemoveAll(b => ReferenceEquals(b, this));
        internal static void ResetAll() => instances.Clear();

        public int GetBuffCount(BuffDef buffDef) => buffDef && buffs.TryGetValue(buffDef.buffIndex, out var n) ? n : 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void SetBuffCount(BuffIndex buffType, int newCount)
        {
            buffs.TryGetValue(buffType, out var old);
            if (old == newCount) return;
            buffs[buffType] = newCount;
            var def = Content.Buffs.FirstOrDefault(b => b.buffIndex == buffType);
            Host.Record("buff", def ? def.name : buffType.ToString(), ("on", Host.Clean(name)), ("count", newCount));
            RecalculateStats();
        }

        /// <summary>
        /// This stub has an empty body, so bloom never changes, whereas the game widens the
        /// crosshair spread by the value.
        /// </summary>
        public void AddSpreadBloom(float value) { }

        public void RecalculateStats()
        {
            var args = new R2API.RecalculateStatsAPI.StatHookEventArgs();
            R2API.RecalculateStatsAPI.Raise(this, args);
            // In this stub, stats come only from level scaling and the hook's two multipliers. The
            // game's RecalculateStats also applies items, buffs and the other fields of the stat
            // hook.
            float l = bodyLevel - 1f;
            maxHealth = (baseMaxHealth + levelMaxHealth * l) * (1f + args.healthMultAdd);
            regen = (baseRegen + levelRegen * l) * (1f + args.regenMultAdd);
            armor = baseArmor + levelArmor * l;
            damage = baseDamage + levelDamage * l;
            moveSpeed = baseMoveSpeed + levelMoveSpeed * l;
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * l;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * l;
            crit = baseCrit + levelCrit * l;
            maxShield = baseMaxShield + levelMaxShield * l;
            var health = healthComponent;
            if (health) health.health = statsDone ? Mathf.Min(health.health, maxHealth) : maxHealth;
            statsDone = true;
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health, barrier;
        public bool godMode;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : health;
        public float combinedHealth => health + barrier;
        public float fullCombinedHealth => fullHealth + (body ? body.maxShield : 0f);

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Run(this, damageInfo);

        internal void TakeDamageProcess(DamageInfo damageInfo)
        {
            if (!alive || godMode) return;
            var attacker = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            float amount = damageInfo.damage;
            if (damageInfo.crit) amount *= attacker ? attacker.critMultiplier : 2f;
            float armor = body ? body.armor : 0f;
            if ((damageInfo.damageType.damageType & DamageType.BypassArmor) == 0)
                amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            // Only barrier soaks damage before health in this stub, while in the game shield also
            // absorbs damage ahead of health.
            float absorbed = Mathf.Min(barrier, amount);
            barrier -= absorbed;
            health = Mathf.Max(0f, health - (amount - absorbed));
            Host.Record("damage", Host.Clean(name), ("amount", amount), ("by", Who(damageInfo.attacker)), ("via", Who(damageInfo.inflictor)), ("health", health), ("type", damageInfo.damageType));
            if (!alive) Die(damageInfo, amount);
        }

        internal void Die(DamageInfo damageInfo, float amount)
        {
            health = 0f;
            bool vaporized = (damageInfo.damageType.damageType & DamageType.VoidDeath) != 0;
            if (vaporized) Host.Record("death", Host.Clean(name), ("by", Who(damageInfo.attacker)), ("vaporized", true));
            else Host.Record("death", Host.Clean(name), ("by", Who(damageInfo.attacker)));
            GlobalEventManager.RaiseDeath(new DamageReport(damageInfo, this, amount));
            Destroy(gameObject);
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask)
        {
            if (!alive) return 0f;
            float amount = Mathf.Max(0f, Mathf.Min(fullHealth * fraction, fullHealth - health));
            health += amount;
            Host.Record("heal", Host.Clean(name), ("fraction", fraction), ("amount", amount), ("health", health));
            return amount;
        }

        private void FixedUpdate()
        {
            if (alive && body && body.regen > 0f) health = Mathf.Min(fullHealth, health + body.regen * Time.fixedDeltaTime);
        }

        private static string Who(GameObject go) => go ? Host.Clean(go.name) : "-";
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
        internal bool Active => healthComponent && healthComponent.alive && !(hurtBoxGroup && hurtBoxGroup.hurtBoxesDeactivatorCounter > 0);
        internal float Radius => GetComponent<SphereCollider>() is SphereCollider s ? s.WorldRadius : 0f;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public int hurtBoxesDeactivatorCounter;
    }

    public class CharacterModel : MonoBehaviour
    {
        public int invisibilityCount;
    }

    /// <summary>Bodies stand on the ground; root motion and velocity move them.</summary>
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 rootMotion;
        public float mass = 100f;
        /// <summary>
        /// In this stub, ground is the plane y = 0, while the game's motor finds ground through
        /// collision.
        /// </summary>
        public bool isGrounded => transform.position.y <= 0.05f;

        /// <summary>
        /// This stub ignores both flags and always adds force / mass to velocity, whereas the
        /// game's motor takes them into account.
        /// </summary>
        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false) => velocity += force / mass;

        private void FixedUpdate()
        {
            if (!isGrounded) velocity += Physics.gravity * Time.fixedDeltaTime;
            var p = transform.position + rootMotion + velocity * Time.fixedDeltaTime;
            rootMotion = Vector3.zero;
            if (p.y < 0f) { p.y = 0f; velocity.y = 0f; }
            transform.position = p;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward => transform.forward;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ChildLocator : MonoBehaviour
    {
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;

        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }
    }

    /// <summary>A key: a key-press skill runs once per press, when the press is claimed by a successful execution.</summary>
    public struct ButtonState
    {
        public bool down, hasPressBeenClaimed;

        public void PushState(bool newState)
        {
            if (!newState) hasPressBeenClaimed = false;
            down = newState;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public ButtonState skill1, skill2, skill3, skill4;
        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        private Vector3? origin;

        public Vector3 aimOrigin
        {
            get => origin ?? (GetComponent<CharacterBody>() is CharacterBody b && b ? b.corePosition : transform.position);
            set => origin = value;
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Neutral;
        private CharacterBody body;

        public Inventory inventory => GetComponent<Inventory>();
        public CharacterBody GetBody() => body ? body : null;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = Host.Spawn(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            var team = body.teamComponent;
            if (team) team.teamIndex = teamIndex;
            body.RecalculateStats();
            return body;
        }

        public void TrueKill()
        {
            Host.Record("truekill", Host.Clean(name), ("body", body ? Host.Clean(body.name) : "-"));
            if (body && body.healthComponent && body.healthComponent.alive)
                body.healthComponent.Die(new DamageInfo { damageType = DamageType.BypassArmor }, body.healthComponent.health);
            Destroy(gameObject);
        }
    }

    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject summonerBodyObject;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public Action<CharacterMaster> preSpawnSetupCallback;
        public Inventory inventoryToCopy;
        public Func<ItemIndex, bool> inventoryItemCopyFilter;

        public CharacterMaster Perform()
        {
            // This stub ignores ignoreTeamMemberLimit and always returns a master. In the game,
            // Perform returns null when the team is at its member limit, unless that flag is set.
            var master = Host.Spawn(masterPrefab, position, rotation).GetComponent<CharacterMaster>();
            var summoner = summonerBodyObject ? summonerBodyObject.GetComponent<TeamComponent>() : null;
            master.teamIndex = teamIndexOverride ?? (summoner ? summoner.teamIndex : master.teamIndex);
            if (inventoryToCopy && master.inventory) master.inventory.CopyItemsFrom(inventoryToCopy, inventoryItemCopyFilter);
            preSpawnSetupCallback?.Invoke(master);
            var body = master.SpawnBody(position, rotation);
            var model = body.GetComponent<ModelLocator>();
            Host.Record("summon", Host.Clean(master.name), ("body", Host.Clean(body.name)), ("team", master.teamIndex), ("at", position),
                ("scale", model && model.modelTransform ? model.modelTransform.localScale.x : 1f), ("items", master.inventory ? master.inventory.Total : 0),
                ("health", body.maxHealth));
            return master;
        }
    }

    public static class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            body.transform.position = targetFootPosition;
            var motor = body.GetComponent<CharacterMotor>();
            if (motor) motor.velocity = Vector3.zero;
            Host.Record("teleport", Host.Clean(body.name), ("to", targetFootPosition));
        }
    }

    public class DamageReport
    {
        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            victimBody = victim.body;
            victimMaster = victimBody ? victimBody.master : null;
            victimTeamIndex = victimBody && victimBody.teamComponent ? victimBody.teamComponent.teamIndex : TeamIndex.None;
        }

        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public CharacterMaster victimMaster;
        public GameObject attacker;
        public TeamIndex victimTeamIndex;
        public float damageDealt;
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static event Action<DamageReport> onCharacterDeathServer;
        internal static void RaiseDeath(DamageReport report) => onCharacterDeathServer?.Invoke(report);
        internal static void ResetAll() => onCharacterDeathServer = null;
    }

    public class RoR2Application : MonoBehaviour
    {
        public static event Action onLoad;
        internal static void RaiseLoad() => onLoad?.Invoke();
        internal static void ResetAll() => onLoad = null;
    }

    public static class BodyCatalog
    {
        private static List<GameObject> bodies;

        /// <summary>None until the host has finished loading.</summary>
        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int i = bodies?.FindIndex(b => b && b.name == bodyName) ?? -1;
            return (BodyIndex)i;
        }

        internal static void Build()
        {
            bodies = HostAssets.Bodies.Concat(Content.Bodies).Distinct().ToList();
            for (int i = 0; i < bodies.Count; i++) bodies[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
        }

        internal static void ResetAll() => bodies = null;
    }

    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out var s) ? s : token;
        /// <summary>Stand-in only: every registered token, in the order added.</summary>
        public static IEnumerable<string> Tokens => strings.Keys;
        internal static void Set(string token, string text) => strings[token] = text;
        internal static void ResetAll() => strings.Clear();
    }
}

namespace StandIn
{
    /// <summary>The host's static state: cleared by Host.Reset, completed by Host.FinishLoading.</summary>
    internal static class Game
    {
        public static void Reset()
        {
            RoR2.CharacterBody.ResetAll();
            RoR2.GlobalEventManager.ResetAll();
            RoR2.RoR2Application.ResetAll();
            RoR2.BodyCatalog.ResetAll();
            RoR2.Language.ResetAll();
            On.RoR2.HealthComponent.ResetAll();
            R2API.RecalculateStatsAPI.ResetAll();
            Content.Reset();
            HostAssets.Reset();
        }

        public static void FinishLoading()
        {
            RoR2.BodyCatalog.Build();
            RoR2.RoR2Application.RaiseLoad();
        }
    }
}

namespace On.RoR2
{
    /// <summary>Stand-in for the MonoMod hook holder: the hooks wrap the host's damage step, the latest outermost.</summary>
    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        private static readonly List<hook_TakeDamageProcess> hooks = new List<hook_TakeDamageProcess>();

        public static event hook_TakeDamageProcess TakeDamageProcess
        {
            add => hooks.Add(value);
            remove => hooks.Remove(value);
        }

        internal static void Run(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo)
        {
            orig_TakeDamageProcess chain = (s, d) => s.TakeDamageProcess(d);
            foreach (var hook in hooks)
            {
                var next = chain;
                chain = (s, d) => hook(next, s, d);
            }
            chain(self, damageInfo);
        }

        internal static void ResetAll() => hooks.Clear();
    }
}
