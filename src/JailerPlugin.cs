/*
 * Registers the character mod with BepInEx and turns every tunable number into a static config
 * entry. Unity calls Awake once. It stores the logger, binds the stats, camera and primary
 * settings, then binds every other skill's settings, and only then calls the skill, passive, body
 * and language setup routines in a fixed order. Because the entries are static fields on the
 * plugin class, other code reads them through the class and needs no plugin instance. Each entry's
 * value comes from the user's config file, and the bound default is used only when that key is
 * absent.
 */
using BepInEx;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using System;
using R2API;
using UnityEngine;
using BepInEx.Configuration;
using BepInEx.Logging;
using EntityStates;
using EntityStates.VoidSurvivor;
using EntityStates.VoidSurvivor.Weapon;
using HG;
using RoR2.Audio;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using EntityStates.VoidJailer;
using RoR2.CharacterAI;
using System.Runtime.CompilerServices;
using static RoR2.Indicator;

namespace VeldaLix
{
    /// <summary>
    /// These dependency attributes make the BepInEx chainloader load the listed R2API modules
    /// before this plugin. If one is missing, the chainloader skips this plugin, so Awake can rely
    /// on those modules being loaded.
    /// </summary>
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class JailerPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx uses this GUID as the plugin's identity and names the plugin's config file after
        /// it. Changing it starts every user on a fresh file with all defaults, and any dependency
        /// that names the old GUID stops matching.
        /// </summary>
        public const string PluginGUID = "VeldaLix";
        /// <summary>
        /// This is the display name only; the GUID above, not this name, decides identity and the
        /// config file name.
        /// </summary>
        public const string PluginName = "Jailer";
        public const string PluginVersion = "1.1.0";

        /// <summary>
        /// Assigned at the start of Awake and null until then, so nothing can log through it before
        /// the plugin wakes.
        /// </summary>
        internal static ManualLogSource Log;

        // Stats
        internal static ConfigEntry<float> MaxHealth, Regen, Armor, Damage, MoveSpeed, Acceleration, JumpPower, SprintMultiplier, InteractionRange, LobbyScale, LobbyOffset, LobbyHeadPitch;
        /// <summary>
        /// The health gained per level, added to Max Health. At the defaults of 280 and 78, a level
        /// 3 character has 280 + 2 × 78 = 436 max health.
        /// </summary>
        internal static ConfigEntry<float> MaxHealthPerLevel;
        /// <summary>
        /// A bool, not a float: true selects Void Fiend's drop pod and false the void portal
        /// arrival.
        /// </summary>
        internal static ConfigEntry<bool> ArriveInPod;
        /// <summary>
        /// Distance is measured behind the body and height above its center. Both are floats in
        /// meters.
        /// </summary>
        internal static ConfigEntry<float> CameraDistance, CameraHeight;

        // Primary — Void Blast
        internal static ConfigEntry<float> PrimaryDamage, PrimarySpeed, PrimarySpeedVariation, PrimaryGravity, PrimarySpread, PrimaryChargeTime, PrimaryRecoveryTime, PrimaryFireHoldTime;
        /// <summary>
        /// An integer count. Each orb deals Damage Per Orb on its own, so at the defaults one blast
        /// deals 5 × 200% = 1000% if every orb hits.
        /// </summary>
        internal static ConfigEntry<int> PrimaryOrbCount;
        /// <summary>
        /// A free-form string. "auto" picks the right-side attachment point; any other value should
        /// match one of the names listed in its description.
        /// </summary>
        internal static ConfigEntry<string> PrimaryMuzzle;
        /// <summary>
        /// Homing Range is shared: its description has it govern both Void Blast and Void Stream
        /// orbs. Void Stream binds its own Homing Strength further down.
        /// </summary>
        internal static ConfigEntry<float> PrimaryHomingRange, PrimaryHomingStrength;

        // Secondary — Entropic Artillery
        internal static ConfigEntry<float> SecondaryCooldown, SecondaryDamage, SecondarySpeed, SecondaryGravity, SecondarySpread, SecondaryWindup, SecondaryArmAnimation, SecondaryReleasePoint, SecondarySize, SecondaryRadius, SecondaryShake, SecondaryFollowUpDelay, SecondaryRecovery;
        /// <summary>
        /// Stock count for the artillery. Per its Cooldown description, all stocks recharge
        /// together and firing restarts the countdown, unlike the per-stock refills of Void Rift
        /// and Hatchling Volley.
        /// </summary>
        internal static ConfigEntry<int> SecondaryCount;
        /// <summary>
        /// Defaults to 40 s so that long lobs land before fizzling; an impact bursts the orb
        /// earlier anyway.
        /// </summary>
        internal static ConfigEntry<float> SecondaryLifetime;

        // Secondary alt — Entropic Hive
        internal static ConfigEntry<float> HiveCooldown, HiveDamage, HiveSpeed, HiveSize, HiveLifetime, HiveRadius, HiveFastTime, HiveCrawlSpeed, HivePulseInterval, HivePulseEffectSize, HiveSeekerDamage, HiveSeekerSpeed, HiveSeekerSpeedVariation, HiveSeekerSize, HiveSeekerLifetime, HiveHomingRange, HiveHomingStrength;
        /// <summary>
        /// Min and Max Orbs Per Pulse give the range released on each pulse, 3 to 7 at the
        /// defaults. Burst Count is the fixed number released when the big orb bursts.
        /// </summary>
        internal static ConfigEntry<int> HiveStocks, HiveBurstCount, HiveMinPerPulse, HiveMaxPerPulse;

        // Utility — Phasic Resurgence
        internal static ConfigEntry<float> UtilityCooldown, UtilityBlastDamage, UtilityBlastRadius, UtilityRange, UtilityShake;
        internal static ConfigEntry<float> UtilityRefundPerHit;
        internal static ConfigEntry<int> UtilityMinOrbs, UtilityMaxOrbs;

        // Utility alt — Void Rift
        internal static ConfigEntry<int> DashStocks;
        /// <summary>
        /// Several of these use 0 as a sentinel that selects False Son's own value. DashWindup uses
        /// -1 for that instead, and -1 is its default.
        /// </summary>
        internal static ConfigEntry<float> DashCooldown, DashBlastDamage, DashBlastRadius, DashWindup, DashTime, DashSpeed, DashRangeScale;

        // Special — Entropic Singularity
        internal static ConfigEntry<float> SpecialCooldown, SpecialHeldOrbSize, SpecialHeldOrbDistance, SpecialSplatterSize, SpecialBarnacleHealth, SpecialMinCharge, SpecialMaxCharge, SpecialMinDamage, SpecialMaxDamage, SpecialMinSize, SpecialMaxSize, SpecialMinRadius, SpecialMaxRadius, SpecialMinSpeed, SpecialMaxSpeed, SpecialMinGravity, SpecialMaxGravity, EntrenchContactMin, EntrenchContactMax, SpecialLiftStart, SpecialMaxLift, SplatterSeekersPerSecond, SplatterArtilleryMin, SplatterArtilleryMax, SpawnedArtillerySpeed;
        /// <summary>
        /// The number of discrete sizes the thrown orb takes between minimum and maximum charge.
        /// Size is stepped, while damage and speed scale smoothly, per its description.
        /// </summary>
        internal static ConfigEntry<int> SpecialSteps;
        /// <summary>
        /// These apply only to orbs charged at least Entrench At Charge seconds. At the defaults
        /// that is 7 of the 9 s maximum, and 0 disables entrenching.
        /// </summary>
        internal static ConfigEntry<float> EntrenchAtCharge, EntrenchTime, EntrenchSprayInterval, EntrenchArtilleryInterval, EntrenchDepth, EntrenchRandomness, EntrenchImpactDamage;
        /// <summary>
        /// Each pair gives the burst count at the entrench charge and at maximum charge: 2 and 6
        /// artillery orbs, and 8 and 16 homing orbs, at the defaults.
        /// </summary>
        internal static ConfigEntry<int> EntrenchMinArtillery, EntrenchMaxArtillery, EntrenchMinSeekers, EntrenchMaxSeekers;
        /// <summary>
        /// A percentage from 0 to 100, not a fraction. The default of 10 means about one artillery
        /// blast in ten that hits an enemy hatches a barnacle.
        /// </summary>
        internal static ConfigEntry<float> SecondaryBarnacleChance;
        /// <summary>
        /// false removes regeneration from hatched barnacles entirely rather than reducing it.
        /// </summary>
        internal static ConfigEntry<bool> SpecialBarnacleRegen;
        /// <summary>
        /// 0 means no limit. Any positive value kills the oldest barnacle once a new one hatches
        /// past the cap.
        /// </summary>
        internal static ConfigEntry<int> SpecialMaxBarnacles;
        /// <summary>
        /// Toggles replaying the charge sound at each of the size steps counted by SpecialSteps.
        /// </summary>
        internal static ConfigEntry<bool> SpecialStepSound;

        // Special alts — Seeds
        internal static ConfigEntry<float> SeedShotSize, SeedShotDamage, SeedSize;

        // Special alt — Void Garden
        internal static ConfigEntry<float> GardenCooldown, GardenRadius, GardenDelay, GardenDamagePerSecond, GardenHealPerSecond, GardenHatchMin, GardenHatchMax, GardenDecayPerSecond;
        /// <summary>
        /// Max Barnacles caps the barnacles alive in one garden. A Void Plants value of 0 sprouts
        /// no plants.
        /// </summary>
        internal static ConfigEntry<int> GardenMaxBarnacles, GardenPlants;

        // Special alt — Brood Seed
        internal static ConfigEntry<float> BroodSeedCooldown, BroodSeedRange, BroodSeedHatchTime, BroodSeedTimePerKill, EssenceSpeed, BigBarnacleSize, BigBarnacleDamage, BigBarnacleCooldown, BigBarnacleChargeTime, BigBarnacleHeldShotSize, BigBarnacleLobAngle, BroodOrbSize, BroodGlowSize;
        /// <summary>
        /// A cap on large barnacles from Brood Seed, separate from the Singularity's Max Barnacles.
        /// Past it, the oldest large barnacle dies.
        /// </summary>
        internal static ConfigEntry<int> BigBarnacleMax;

        // Special alt — Hatchling Volley
        internal static ConfigEntry<float> VolleyCooldown, VolleySpread, VolleyInterval, VolleySpeed, VolleyImpactDamage, VolleyDotPerSecond, VolleyDuration, VolleyHomingRange, VolleyHomingStrength, VolleyBarnacleChance;
        /// <summary>
        /// Stocks for Hatchling Volley, each refilling on its own timer. At the defaults that is
        /// six shots, each back 5 s after use.
        /// </summary>
        internal static ConfigEntry<int> VolleyCount;

        // Primary alt — Void Stream
        internal static ConfigEntry<float> StreamDamage, StreamShotsPerSecond, StreamSpread, StreamRaiseTime, StreamWindupTime, StreamSize;
        /// <summary>
        /// Every-Nth counters for the stream: 1 means every orb and 0 means never. At 6 shots per
        /// second, the defaults of 3 and 2 give two flashes and three sounds per second, before
        /// attack speed.
        /// </summary>
        internal static ConfigEntry<int> StreamFlashEvery, StreamSoundEvery;
        /// <summary>
        /// Separate from PrimaryHomingStrength, while the stream's homing range comes from
        /// PrimaryHomingRange. 0 turns stream homing off.
        /// </summary>
        internal static ConfigEntry<float> StreamHomingStrength;

        // Visuals
        internal static ConfigEntry<bool> VaporizeKills;

        // Passive — Brood
        internal static ConfigEntry<int> PassiveKillsNeeded;
        /// <summary>
        /// The radius in meters around Jailer inside which a death counts toward the kills needed.
        /// A Splatter Size of 0 shows no splatter.
        /// </summary>
        internal static ConfigEntry<float> PassiveRadius, PassiveSplatterSize;

        /// <summary>
        /// Unity calls this once when BepInEx creates the plugin component. Binding comes first so
        /// that every static entry is assigned before any setup call runs. An entry read earlier
        /// would still be null and would throw on Value. The setup calls then run in a fixed order:
        /// the body is built after all skill and passive setup, and language entries are added
        /// last.
        /// </summary>
        public void Awake()
        {
            // Set before anything else so that the binding and setup steps below can already log.
            Log = Logger;

            // Binds stats, camera and Void Blast. Both binding methods must finish before the
            // setup calls that follow.
            BindConfig();
            // Binds every remaining skill, passive and visual entry. Like BindConfig, it only
            // reads and writes the config file.
            BindSkillConfig();

            // The primary is set up first, and only after binding, so any entry it reads already
            // holds the user's value.
            JailerSkills.CreatePrimary();
            BroodMarker.Create();
            BroodPassive.Create();
            JailerVaporize.Init();
            // Creates the remaining skill alternatives after the primary, marker, passive and
            // vaporize setup, and before the body is built.
            JailerSkillsExtra.CreateAll();

            // Runs after every skill and passive setup call above, so all of them have finished by
            // the time the body is assembled.
            JailerBody.Build();
            // Language entries are added last, once the body exists.
            JailerLanguage.Add();
        }

        /// <summary>
        /// Each Config.Bind returns the value stored under that section and key in the plugin's
        /// config file; when the key is absent, it writes the default. Changing a default here
        /// therefore leaves existing user files unchanged. Renaming a section or key strands the
        /// old value and starts the new key at its default.
        /// </summary>
        private void BindSkillConfig()
        {
            // Affects only kills made by the special's orb itself; bosses are excluded.
            VaporizeKills = Config.Bind("Visuals", "Vaporize Kills", true, "Enemies killed by the special's orb itself are vaporized like a Lost Seer's Lenses kill (bosses excluded).");

            HiveCooldown = Config.Bind("Secondary Alt: Entropic Hive", "Cooldown", 8f, "Seconds between uses.");
            // Stocks and cooldown are separate entries. With one stock, the hive can be used once
            // every 8 s at the defaults.
            HiveStocks = Config.Bind("Secondary Alt: Entropic Hive", "Stocks", 1, "How many orbs can be stored.");
            // Damage entries here are percentages of Jailer's damage, so 300 means 3× his damage:
            // 36 at the level 1 base of 12.
            HiveDamage = Config.Bind("Secondary Alt: Entropic Hive", "Orb Damage", 300f, "Damage of the big orb's own blast when it bursts, in % of Jailer's damage.");
            HiveRadius = Config.Bind("Secondary Alt: Entropic Hive", "Orb Blast Radius", 6f, "Radius of the big orb's blast in meters.");
            // The big orb ignores gravity. At the defaults it flies at 30 for 0.7 s, about 21 m,
            // before crawling at 5.
            HiveSpeed = Config.Bind("Secondary Alt: Entropic Hive", "Orb Speed", 30f, "Speed of the big orb at first (it isn't affected by gravity).");
            HiveFastTime = Config.Bind("Secondary Alt: Entropic Hive", "Fast Flight Time", 0.7f, "Seconds the big orb flies at full speed before slowing to a crawl.");
            HiveCrawlSpeed = Config.Bind("Secondary Alt: Entropic Hive", "Crawl Speed", 5f, "Speed of the big orb once it slows down.");
            HivePulseInterval = Config.Bind("Secondary Alt: Entropic Hive", "Pulse Interval", 1f, "Seconds between pulses once it slows down. Each pulse releases homing orbs.");
            HivePulseEffectSize = Config.Bind("Secondary Alt: Entropic Hive", "Pulse Effect Size", 6f, "Size of the flash and burst effects on each pulse.");
            HiveMinPerPulse = Config.Bind("Secondary Alt: Entropic Hive", "Min Orbs Per Pulse", 3, "Fewest homing orbs released per pulse.");
            HiveMaxPerPulse = Config.Bind("Secondary Alt: Entropic Hive", "Max Orbs Per Pulse", 7, "Most homing orbs released per pulse.");
            // Relative to Void Fiend's charged Flood shot. Homing Orb Size below is relative to
            // the uncharged shot, so equal numbers give different sizes.
            HiveSize = Config.Bind("Secondary Alt: Entropic Hive", "Orb Size", 2f, "Size of the big orb compared to Void Fiend's charged Flood shot.");
            HiveLifetime = Config.Bind("Secondary Alt: Entropic Hive", "Orb Lifetime", 10f, "Seconds before the big orb bursts on its own.");
            HiveBurstCount = Config.Bind("Secondary Alt: Entropic Hive", "Burst Count", 10, "Homing orbs released when the big orb bursts.");
            HiveSeekerDamage = Config.Bind("Secondary Alt: Entropic Hive", "Homing Orb Damage", 200f, "Damage of each homing orb, in % of Jailer's damage.");
            HiveSeekerSpeed = Config.Bind("Secondary Alt: Entropic Hive", "Homing Orb Speed", 15f, "Speed of the homing orbs.");
            // A percent either way around the speed above. A variation of 40 on a speed of 15 lets
            // each orb fly anywhere from 9 to 21.
            HiveSeekerSpeedVariation = Config.Bind("Secondary Alt: Entropic Hive", "Homing Orb Speed Variation", 40f, "Each homing orb's speed varies by up to this percent, faster or slower.");
            HiveSeekerSize = Config.Bind("Secondary Alt: Entropic Hive", "Homing Orb Size", 1f, "Size of the homing orbs compared to Void Fiend's uncharged Flood shot.");
            HiveSeekerLifetime = Config.Bind("Secondary Alt: Entropic Hive", "Homing Orb Lifetime", 5f, "Seconds before a homing orb fizzles out.");
            // Range decides when an orb starts steering, and strength decides how fast it turns.
            // At 150 degrees per second, an orb turns fully around in 180 / 150 = 1.2 s.
            HiveHomingRange = Config.Bind("Secondary Alt: Entropic Hive", "Homing Range", 20f, "How close (in meters) an enemy must be for a homing orb to start steering toward it.");
            HiveHomingStrength = Config.Bind("Secondary Alt: Entropic Hive", "Homing Strength", 150f, "How sharply homing orbs turn toward their target, in degrees per second. Lower = a fainter pull.");

            // Seeds
            SeedShotDamage = Config.Bind("Special Alts: Seeds", "Seed Shot Damage", 400f, "Explosion damage of the large orb that plants a seed, in % of Jailer's damage.");
            // These seed entries sit in one shared section for the special alternatives that plant
            // seeds, rather than in each alternative's own section.
            SeedShotSize = Config.Bind("Special Alts: Seeds", "Seed Shot Size", 3f, "Size of the large orb that plants a seed, compared to Void Fiend's charged Flood shot.");
            // A multiplier on the game's own Void Seed size; 1 leaves it unchanged.
            SeedSize = Config.Bind("Special Alts: Seeds", "Seed Size", 1f, "Size of a planted Void Seed compared to the game's own.");

            GardenCooldown = Config.Bind("Special Alt: Void Garden", "Cooldown", 40f, "Seconds between uses.");
            // A radius in meters. The bubble rises Bubble Delay seconds after planting, and its
            // damage and healing apply only inside it.
            GardenRadius = Config.Bind("Special Alt: Void Garden", "Bubble Radius", 22.5f, "Radius of the void bubble in meters.");
            GardenDelay = Config.Bind("Special Alt: Void Garden", "Bubble Delay", 3f, "Seconds after planting before the bubble rises.");
            // In % of Jailer's damage per second. At base damage 12, a value of 20 deals 12 × 0.2
            // = 2.4 damage per second to each enemy inside.
            GardenDamagePerSecond = Config.Bind("Special Alt: Void Garden", "Damage Per Second", 20f, "Damage per second to enemies inside the bubble, in % of Jailer's damage.");
            // In % of Jailer's max health per second. At the default 280 health, 1 heals 2.8 per
            // second. Barnacles are not healed.
            GardenHealPerSecond = Config.Bind("Special Alt: Void Garden", "Heal Per Second", 1f, "Healing per second for Jailer while inside the bubble, in % of his max health (barnacles aren't healed).");
            // Hatch Interval Min and Max bound the time between hatches, 2 to 16 seconds at the
            // defaults.
            GardenHatchMin = Config.Bind("Special Alt: Void Garden", "Hatch Interval Min", 2f, "Shortest time between barnacles hatching inside the bubble, in seconds.");
            GardenHatchMax = Config.Bind("Special Alt: Void Garden", "Hatch Interval Max", 16f, "Longest time between barnacles hatching inside the bubble, in seconds.");
            GardenMaxBarnacles = Config.Bind("Special Alt: Void Garden", "Max Barnacles", 5, "Most barnacles one garden can have alive at once.");
            GardenPlants = Config.Bind("Special Alt: Void Garden", "Void Plants", 14, "How many void kelp and grass plants sprout around the seed when its bubble rises. 0 = none.");
            // In % of max health per second. At 20, a collapsing garden's barnacles die within 100
            // / 20 = 5 seconds.
            GardenDecayPerSecond = Config.Bind("Special Alt: Void Garden", "Collapse Decay Per Second", 20f, "When a garden collapses, its barnacles lose this % of their max health per second until they die.");

            BroodSeedCooldown = Config.Bind("Special Alt: Brood Seed", "Cooldown", 20f, "Seconds between uses.");
            // Measured in meters from the seed to the dying enemy.
            BroodSeedRange = Config.Bind("Special Alt: Brood Seed", "Essence Range", 80f, "Enemies dying within this many meters of a seed feed it.");
            BroodSeedHatchTime = Config.Bind("Special Alt: Brood Seed", "Hatch Time", 60f, "Seconds before a seed hatches a large barnacle on its own.");
            // Each death near the seed takes 10 s off the 60 s hatch time at the defaults, so six
            // such deaths bring the timer to zero.
            BroodSeedTimePerKill = Config.Bind("Special Alt: Brood Seed", "Seconds Per Kill", 10f, "Each enemy dying near the seed takes this many seconds off its hatch time.");
            EssenceSpeed = Config.Bind("Special Alt: Brood Seed", "Essence Speed", 35f, "How fast essences fly from corpses into the seed.");
            BigBarnacleMax = Config.Bind("Special Alt: Brood Seed", "Max Large Barnacles", 3, "Most large barnacles alive at once. The oldest dies when a new one hatches past this.");
            BigBarnacleSize = Config.Bind("Special Alt: Brood Seed", "Large Barnacle Size", 2f, "Size of large barnacles compared to normal Void Barnacles.");
            // A percentage of the large barnacle's own damage, not Jailer's; per the description,
            // the barnacle copies your items. 700 means 7× that damage.
            BigBarnacleDamage = Config.Bind("Special Alt: Brood Seed", "Large Barnacle Artillery Damage", 700f, "Damage of a large barnacle's artillery orb, in % of its own damage (it copies your items).");
            BigBarnacleChargeTime = Config.Bind("Special Alt: Brood Seed", "Large Barnacle Charge Time", 1.6f, "Seconds a large barnacle charges (holding the glowing shot in its mouth) before firing.");
            // A fraction of the barnacle's body size, not an absolute size.
            BigBarnacleHeldShotSize = Config.Bind("Special Alt: Brood Seed", "Large Barnacle Held Shot Size", 0.6f, "Size of the glowing shot in a large barnacle's mouth while it charges, compared to its body size.");
            // Degrees above the horizon: 0 launches flat and 90 straight up, so 70 gives high
            // lobs.
            BigBarnacleLobAngle = Config.Bind("Special Alt: Brood Seed", "Large Barnacle Lob Angle", 70f, "Launch angle of a large barnacle's artillery, in degrees above the horizon (higher = higher lobs).");
            BroodGlowSize = Config.Bind("Special Alt: Brood Seed", "Seed Glow Size", 2.5f, "Size of the swirling void glow around the Brood Seed's orb.");
            BroodOrbSize = Config.Bind("Special Alt: Brood Seed", "Seed Orb Size", 1.5f, "Size of the Brood Seed's void orb.");
            BigBarnacleCooldown = Config.Bind("Special Alt: Brood Seed", "Large Barnacle Attack Cooldown", 3f, "Seconds between a large barnacle's artillery shots.");

            // Hatchling Volley
            VolleyCooldown = Config.Bind("Special Alt: Hatchling Volley", "Cooldown", 5f, "Seconds for each stock to refill (each one refills on its own).");
            // Named VolleyCount but bound under the key Stocks: it sets how many shots can be
            // stored, each refilling on its own 5 s timer at the defaults.
            VolleyCount = Config.Bind("Special Alt: Hatchling Volley", "Stocks", 6, "How many shots can be stored.");
            // Recoil between held shots, before attack speed. At the defaults, emptying all six
            // stocks takes about 6 × 0.25 = 1.5 s.
            VolleyInterval = Config.Bind("Special Alt: Hatchling Volley", "Time Between Shots", 0.25f, "While holding the button, seconds of recoil after a shot before the next one (before attack speed).");
            VolleySpread = Config.Bind("Special Alt: Hatchling Volley", "Spread", 3f, "Maximum random spread of each shot, in degrees.");
            VolleySpeed = Config.Bind("Special Alt: Hatchling Volley", "Shot Speed", 60f, "Speed of the shots.");
            VolleyImpactDamage = Config.Bind("Special Alt: Hatchling Volley", "Impact Damage", 100f, "Damage when a shot hits, in % of Jailer's damage.");
            // At the defaults, each latched shot deals 40% per second for 10 s. That adds 400% on
            // top of the 100% impact.
            VolleyDotPerSecond = Config.Bind("Special Alt: Hatchling Volley", "Infestation Damage Per Second", 40f, "Damage per second from each latched shot, in % of Jailer's damage.");
            VolleyDuration = Config.Bind("Special Alt: Hatchling Volley", "Infestation Duration", 10f, "Seconds a latched shot stays on and eats at the enemy, after which it bursts out as a barnacle. Shots in walls hatch after this long too.");
            // A percent from 0 to 100 for each latched shot. At 20, about one burst in five
            // hatches a barnacle.
            VolleyBarnacleChance = Config.Bind("Special Alt: Hatchling Volley", "Barnacle Chance", 20f, "Chance (in %) that each latched shot hatches a barnacle when it bursts out.");
            VolleyHomingRange = Config.Bind("Special Alt: Hatchling Volley", "Homing Range", 25f, "How close (in meters) an enemy must be for a shot to start curving toward it.");
            // At 45 degrees per second, a shot needs 2 s to turn 90 degrees, which gives the
            // slight pull the description names.
            VolleyHomingStrength = Config.Bind("Special Alt: Hatchling Volley", "Homing Strength", 45f, "How sharply shots turn toward their target, in degrees per second. Low = a slight pull.");

            // Brood
            PassiveKillsNeeded = Config.Bind("Passive: Brood", "Kills Needed", 6, "How many enemies must die near Jailer to hatch a barnacle beside him.");
            // A radius in meters around Jailer. Deaths farther out don't count toward Kills
            // Needed.
            PassiveRadius = Config.Bind("Passive: Brood", "Radius", 100f, "How close to Jailer (in meters) an enemy must die to count.");
            // 0 turns the splatter off entirely.
            PassiveSplatterSize = Config.Bind("Passive: Brood", "Splatter Size", 1.5f, "Size of the purple splatter where the barnacle hatches. 0 = none.");

            // Void Stream
            StreamDamage = Config.Bind("Primary Alt: Void Stream", "Damage Per Orb", 80f, "Damage per orb, in % of Jailer's damage.");
            // Before attack speed, 6 shots per second means one orb about every 0.17 s.
            StreamShotsPerSecond = Config.Bind("Primary Alt: Void Stream", "Shots Per Second", 6f, "Orbs per second while holding the button (before attack speed).");
            StreamSpread = Config.Bind("Primary Alt: Void Stream", "Spread", 6f, "Maximum random spread of each orb, in degrees.");
            StreamHomingStrength = Config.Bind("Primary Alt: Void Stream", "Homing Strength", 20f, "How sharply orbs curve toward nearby enemies, in degrees per second. 0 = no homing.");
            // 1 plays the sound on every orb and 0 never. At 2 and 6 shots per second, that is 3
            // sounds per second.
            StreamSoundEvery = Config.Bind("Primary Alt: Void Stream", "Sound Every", 2, "Play the shot sound on every Nth orb (1 = every orb, 0 = silent). Higher = quieter overall.");
            StreamFlashEvery = Config.Bind("Primary Alt: Void Stream", "Muzzle Flash Every", 3, "Show the muzzle flash on every Nth orb (1 = every orb, 0 = never).");
            // Relative to the uncharged Flood shot, like the hive's homing orbs.
            StreamSize = Config.Bind("Primary Alt: Void Stream", "Orb Size", 1.5f, "Size of the orbs compared to Void Fiend's uncharged Flood shot.");
            StreamWindupTime = Config.Bind("Primary Alt: Void Stream", "Arm Windup Time", 0.5f, "Seconds of gentle tentacle wind-up before the thrust (before attack speed). 0 = none.");
            // The windup and the raise run one after the other before the first orb. At the
            // defaults, the first orb waits 0.5 + 0.4 = 0.9 s before attack speed.
            StreamRaiseTime = Config.Bind("Primary Alt: Void Stream", "Arm Raise Time", 0.4f, "Seconds the tentacle takes to thrust forward after the wind-up, before the first orb (before attack speed).");

            // Entropic Artillery
            SecondaryCooldown = Config.Bind("Secondary: Entropic Artillery", "Cooldown", 8f, "Seconds to recharge all stocks at once. Firing restarts the countdown.");
            // All stocks recharge together over the Cooldown, and firing restarts it. Stopping
            // after one shot therefore still waits a full cooldown for the refill.
            SecondaryCount = Config.Bind("Secondary: Entropic Artillery", "Stocks", 3, "How many orbs he can store and fire one by one.");
            // 750 means 7.5× Jailer's damage per orb, or 90 at the level 1 base damage of 12.
            SecondaryDamage = Config.Bind("Secondary: Entropic Artillery", "Damage Per Orb", 750f, "Explosion damage per orb, in % of Jailer's damage.");
            SecondaryWindup = Config.Bind("Secondary: Entropic Artillery", "Windup", 0.5f, "Seconds of claw wind-up before the thrust (before attack speed). 0 = none.");
            SecondaryArmAnimation = Config.Bind("Secondary: Entropic Artillery", "Arm Animation Length", 2.5f, "Seconds the claw thrust animation takes (before attack speed). The next orb can't fire until it's done.");
            // Seconds from the start of the claw animation; 0 releases the orb as the animation
            // begins.
            SecondaryReleasePoint = Config.Bind("Secondary: Entropic Artillery", "Release Point", 0f, "Seconds into the claw animation when the orb comes out. Adjust if it leaves before or after the arm is extended.");
            SecondarySpeed = Config.Bind("Secondary: Entropic Artillery", "Orb Speed", 40f, "Launch speed of the orb.");
            SecondarySize = Config.Bind("Secondary: Entropic Artillery", "Orb Size", 2f, "Size of the orb compared to Void Fiend's charged Flood shot.");
            // A gravity multiplier: 1 is normal, so 0.75 makes the orb fall under three quarters
            // of normal gravity.
            SecondaryGravity = Config.Bind("Secondary: Entropic Artillery", "Orb Gravity", 0.75f, "How strongly gravity pulls the orb. 1 = normal gravity.");
            SecondarySpread = Config.Bind("Secondary: Entropic Artillery", "Spread", 5f, "Maximum random spread of each orb, in degrees.");
            SecondaryRadius = Config.Bind("Secondary: Entropic Artillery", "Explosion Radius", 9f, "Radius of each orb's explosion in meters (the original's is printed in the log).");
            SecondaryShake = Config.Bind("Secondary: Entropic Artillery", "Screen Shake", 1f, "Strength of the screen shake when an orb explodes. 0 = none.");
            SecondaryFollowUpDelay = Config.Bind("Secondary: Entropic Artillery", "Follow-up Delay", 0.6f, "While holding the button, seconds of recoil after a shot before the next one starts (before attack speed). He only lowers his arm after the last shot.");
            // Recovery follows only the last shot. Follow-up Delay applies between held shots.
            SecondaryRecovery = Config.Bind("Secondary: Entropic Artillery", "Recovery Time", 1f, "Seconds after the last shot before he can act again (before attack speed). The arm finishes lowering on its own. Always a little longer than the Follow-up Delay.");
            // A percent from 0 to 100, rolled for each orb whose blast hits an enemy.
            SecondaryBarnacleChance = Config.Bind("Secondary: Entropic Artillery", "Barnacle Chance", 10f, "Chance (in %) that an orb whose blast hits an enemy hatches a barnacle there.");
            SecondaryLifetime = Config.Bind("Secondary: Entropic Artillery", "Orb Lifetime", 40f, "Seconds an artillery orb can fly before fizzling (they burst on impact anyway). Long so far-off lobs land.");

            // Phasic Resurgence
            UtilityCooldown = Config.Bind("Utility: Phasic Resurgence", "Cooldown", 12f, "Seconds between uses (counted from when he reappears).");
            // Applies to both blasts, so an enemy caught at both ends takes 500% twice.
            UtilityBlastDamage = Config.Bind("Utility: Phasic Resurgence", "Blast Damage", 500f, "Damage of each void blast (where he leaves and where he arrives), in % of Jailer's damage.");
            // 0 is a sentinel that keeps Meridian's Will's radius; it does not mean a zero radius.
            UtilityBlastRadius = Config.Bind("Utility: Phasic Resurgence", "Blast Radius", 0f, "Radius of each blast in meters. 0 = Meridian's Will's (printed in the log).");
            // 0 likewise selects Meridian's Will's 35 m. The default doubles that to 70 m.
            UtilityRange = Config.Bind("Utility: Phasic Resurgence", "Range", 70f, "Furthest he can teleport, in meters. 0 = Meridian's Will's (35).");
            UtilityShake = Config.Bind("Utility: Phasic Resurgence", "Screen Shake", 1f, "Strength of the screen shake when he leaves and arrives. 0 = none.");

            // Void Rift
            DashCooldown = Config.Bind("Utility Alt: Void Rift", "Cooldown", 3f, "Seconds between uses.");
            DashStocks = Config.Bind("Utility Alt: Void Rift", "Stocks", 2, "How many dashes can be stored. Each refills on its own, even while you use the others.");
            // A multiplier on False Son's step distance: 0.5 halves it and 1 keeps it.
            DashRangeScale = Config.Bind("Utility Alt: Void Rift", "Range Scale", 0.5f, "Dash distance compared to False Son's step (0.5 = half as far).");
            DashBlastDamage = Config.Bind("Utility Alt: Void Rift", "Blast Damage", 100f, "Damage of the eruption where he comes out of the void, in % of Jailer's damage.");
            // 0 selects False Son's radius, like the other 0-valued dash entries below.
            DashBlastRadius = Config.Bind("Utility Alt: Void Rift", "Blast Radius", 0f, "Radius of the eruption in meters. 0 = False Son's (printed in the log).");
            // Here the sentinel for False Son's value is -1, not 0.
            DashWindup = Config.Bind("Utility Alt: Void Rift", "Windup", -1f, "Seconds before he vanishes. -1 = False Son's.");
            DashTime = Config.Bind("Utility Alt: Void Rift", "Dash Time", 0f, "Seconds spent dashing through the void. 0 = False Son's.");
            // Per the description, distance is speed × move speed × dash time. Speed 8 with the
            // default move speed of 5.5 over 0.25 s gives 11 m.
            DashSpeed = Config.Bind("Utility Alt: Void Rift", "Dash Speed", 0f, "Dash speed, as a multiple of his move speed. 0 = False Son's. Distance = speed x move speed x dash time.");
            // Its Bind call sits in the Void Rift block, but it is bound under the Phasic
            // Resurgence section. The section string, not the position in code, decides where it
            // appears in the file. At 1, catching four enemies across both eruptions takes 4 s off
            // the 12 s cooldown.
            UtilityRefundPerHit = Config.Bind("Utility: Phasic Resurgence", "Cooldown Refund Per Enemy", 1f, "Seconds taken off the cooldown for every enemy caught in an eruption (where he leaves and where he arrives).");

            // Singularity
            SpecialCooldown = Config.Bind("Special: Entropic Singularity", "Cooldown", 15f, "Seconds between uses.");
            // Both charge times are before attack speed. Releasing before the minimum still throws
            // once the minimum is reached, and holding past the maximum keeps the largest orb.
            SpecialMinCharge = Config.Bind("Special: Entropic Singularity", "Min Charge Time", 1f, "Seconds of charge before the orb can be thrown (before attack speed). Releasing earlier throws it as soon as this is reached.");
            SpecialMaxCharge = Config.Bind("Special: Entropic Singularity", "Max Charge Time", 9f, "Seconds of charge for the biggest, strongest orb (before attack speed). Held there until you let go.");
            SpecialMinDamage = Config.Bind("Special: Entropic Singularity", "Min Damage", 1000f, "Damage at minimum charge, in % of Jailer's damage.");
            SpecialMaxDamage = Config.Bind("Special: Entropic Singularity", "Max Damage", 4000f, "Damage at maximum charge, in % of Jailer's damage.");
            SpecialMinSize = Config.Bind("Special: Entropic Singularity", "Min Orb Size", 2f, "Orb size at minimum charge, compared to Void Fiend's charged Flood shot.");
            SpecialMaxSize = Config.Bind("Special: Entropic Singularity", "Max Orb Size", 8f, "Orb size at maximum charge.");
            SpecialMinRadius = Config.Bind("Special: Entropic Singularity", "Min Explosion Radius", 8f, "Explosion radius at minimum charge, in meters.");
            SpecialMaxRadius = Config.Bind("Special: Entropic Singularity", "Max Explosion Radius", 30f, "Explosion radius at maximum charge, in meters.");
            // The names are inverted: SpecialMaxSpeed holds the speed at minimum charge (32), and
            // SpecialMinSpeed holds the speed at maximum charge (15), because the orb slows as it
            // grows.
            SpecialMaxSpeed = Config.Bind("Special: Entropic Singularity", "Speed At Min Charge", 32f, "Launch speed at minimum charge (it gets slower as it grows).");
            SpecialMinSpeed = Config.Bind("Special: Entropic Singularity", "Speed At Max Charge", 15f, "Launch speed at maximum charge.");
            // SpecialMaxGravity likewise holds the gravity at minimum charge, and
            // SpecialMinGravity the gravity at maximum charge.
            SpecialMaxGravity = Config.Bind("Special: Entropic Singularity", "Gravity At Min Charge", 0.6f, "Gravity at minimum charge, 1 = normal (it gets lighter as it grows).");
            SpecialMinGravity = Config.Bind("Special: Entropic Singularity", "Gravity At Max Charge", 0.25f, "Gravity at maximum charge.");
            // Counted per second of charge: at 2, a 5 s charge splatters 10 homing orbs. Orbs that
            // entrench use the burst counts below instead.
            SplatterSeekersPerSecond = Config.Bind("Special: Entropic Singularity", "Splatter Homing Orbs Per Second", 2f, "Homing orbs it splatters into on impact, per second of charge (orbs that dig in work differently).");
            SplatterArtilleryMin = Config.Bind("Special: Entropic Singularity", "Splatter Artillery At Min Charge", 0f, "Entropic Artillery orbs it splatters into on impact at minimum charge.");
            // Applies at the highest charge that doesn't dig in, which is just under 7 s at the
            // defaults.
            SplatterArtilleryMax = Config.Bind("Special: Entropic Singularity", "Splatter Artillery Below Entrench", 4f, "Entropic Artillery orbs it splatters into at the highest charge that doesn't dig in.");
            // A multiplier on Entropic Artillery's speed. If that speed stays at its default of
            // 40, thrown orbs fly at 24.
            SpawnedArtillerySpeed = Config.Bind("Special: Entropic Singularity", "Spawned Artillery Speed", 0.6f, "Speed of artillery orbs thrown out by the special, compared to Entropic Artillery's own (lower = less range).");
            SpecialLiftStart = Config.Bind("Special: Entropic Singularity", "Aim Lift Start", 4f, "Seconds of charge after which his aim starts tilting upward, so huge orbs clear the ground.");
            // Lift starts after 4 s of charge and reaches 40 degrees at the 9 s maximum, so it
            // only affects charges above 4 s.
            SpecialMaxLift = Config.Bind("Special: Entropic Singularity", "Aim Lift At Max Charge", 40f, "How many degrees his aim is tilted upward at maximum charge.");
            EntrenchContactMin = Config.Bind("Special: Entropic Singularity", "Contact Damage At Entrench Charge", 50f, "Damage per second to anything touching a dug-in orb, at the entrench charge, in % of Jailer's damage.");
            EntrenchContactMax = Config.Bind("Special: Entropic Singularity", "Contact Damage At Max Charge", 200f, "Damage per second to anything touching a dug-in orb, at maximum charge.");
            // At the defaults, 9 sizes from 1 s to 9 s of charge sit one second apart.
            SpecialSteps = Config.Bind("Special: Entropic Singularity", "Size Steps", 9, "How many sizes the thrown orb comes in between minimum and maximum charge (damage and speed scale smoothly).");
            // A charge threshold in seconds. 0 disables entrenching; it does not make every orb
            // dig in.
            EntrenchAtCharge = Config.Bind("Special: Entropic Singularity", "Entrench At Charge", 7f, "Orbs charged at least this many seconds dig in where they hit, spray homing orbs, then burst. 0 = never.");
            EntrenchTime = Config.Bind("Special: Entropic Singularity", "Entrench Time", 4f, "Seconds a dug-in orb sprays homing orbs before bursting.");
            // At 0.25 s over the 4 s entrench time, a dug-in orb sprays about 16 homing orbs
            // before bursting, before randomness is applied.
            EntrenchSprayInterval = Config.Bind("Special: Entropic Singularity", "Entrench Spray Interval", 0.25f, "Seconds between homing orbs while dug in.");
            // 0 turns artillery off while dug in. Otherwise, 0.7 s over 4 s gives about 5 shots.
            EntrenchArtilleryInterval = Config.Bind("Special: Entropic Singularity", "Entrench Artillery Interval", 0.7f, "Seconds between Entropic Artillery shots while dug in. 0 = none.");
            // A percent of the orb's charged damage, not of Jailer's damage, so 50 deals half of
            // it.
            EntrenchImpactDamage = Config.Bind("Special: Entropic Singularity", "Entrench Impact Damage", 50f, "Damage dealt across the blast area the moment a high-charge orb digs in, in % of the orb's charged damage. 0 = none.");
            // At 0.5, a 0.25 s spray interval varies between 0.125 and 0.375 s.
            EntrenchRandomness = Config.Bind("Special: Entropic Singularity", "Entrench Timing Randomness", 0.5f, "How much the time between dug-in shots varies, either way (0.5 = up to 50% shorter or longer).");
            // A fraction of the orb's size: 0.35 sinks the orb by about a third of its size.
            EntrenchDepth = Config.Bind("Special: Entropic Singularity", "Entrench Depth", 0.35f, "How far the orb sinks into the ground when it digs in, as a fraction of its size.");
            EntrenchMinArtillery = Config.Bind("Special: Entropic Singularity", "Burst Artillery At Entrench Charge", 2, "Entropic Artillery orbs thrown out by the burst, at the entrench charge.");
            EntrenchMaxArtillery = Config.Bind("Special: Entropic Singularity", "Burst Artillery At Max Charge", 6, "Entropic Artillery orbs thrown out by the burst, at maximum charge.");
            EntrenchMinSeekers = Config.Bind("Special: Entropic Singularity", "Burst Homing Orbs At Entrench Charge", 8, "Homing orbs released by the burst, at the entrench charge.");
            EntrenchMaxSeekers = Config.Bind("Special: Entropic Singularity", "Burst Homing Orbs At Max Charge", 16, "Homing orbs released by the burst, at maximum charge.");
            SpecialStepSound = Config.Bind("Special: Entropic Singularity", "Rising Charge Sound", true, "Replay the charge sound (with a growing flare) each time the orb grows a size step while charging.");
            // A fraction of the orb that will be thrown, so the held orb grows as the charge steps
            // up.
            SpecialHeldOrbSize = Config.Bind("Special: Entropic Singularity", "Held Orb Size", 0.6f, "Size of the orb in his claw while charging, compared to the orb it will throw.");
            SpecialHeldOrbDistance = Config.Bind("Special: Entropic Singularity", "Held Orb Distance", 1.5f, "How far in front of his claw the orb floats while charging, in meters (toward where you aim).");
            // Grows with charge to three times this value at maximum, so 3 reaches 9 at the
            // longest charge.
            SpecialSplatterSize = Config.Bind("Special: Entropic Singularity", "Splatter Size", 3f, "Size of the purple splatter at minimum charge (up to 3x bigger at maximum).");
            SpecialMaxBarnacles = Config.Bind("Special: Entropic Singularity", "Max Barnacles", 0, "How many hatched Void Barnacles can be alive at once. 0 = no limit. With a limit, the oldest dies when a new one hatches past it.");
            // A percent of a normal Void Barnacle's max health; 33 gives roughly a third.
            SpecialBarnacleHealth = Config.Bind("Special: Entropic Singularity", "Barnacle Health Percent", 33f, "Max health of hatched barnacles, in % of a normal Void Barnacle's.");
            SpecialBarnacleRegen = Config.Bind("Special: Entropic Singularity", "Barnacle Regen", false, "Whether hatched barnacles regenerate health. false = no regeneration at all.");
        }

        /// <summary>
        /// Binds base stats, the camera and Void Blast. As in BindSkillConfig, a key already
        /// present in the file keeps its stored value, so these defaults reach only users without
        /// that key.
        /// </summary>
        private void BindConfig()
        {
            // Stats
            MaxHealth = Config.Bind("Stats", "Max Health", 280f, "Health at level 1. (Commando: 110, Loader: 160.)");
            MaxHealthPerLevel = Config.Bind("Stats", "Max Health Per Level", 78f, "Max health gained per level.");
            // Per the description, regen grows by 20% of the base per level, so 1.5 adds 0.3 per
            // level.
            Regen = Config.Bind("Stats", "Health Regen", 1.5f, "Health regenerated per second at level 1. Grows 20% of this per level. (Most survivors: 1.)");
            Armor = Config.Bind("Stats", "Armor", 20f, "Flat armor. 20 armor = about 17% less damage taken. (Most survivors: 0. Loader: 20.)");
            // Every damage percentage in this class scales this value. A 200% Void Blast orb deals
            // 24 at level 1.
            Damage = Config.Bind("Stats", "Damage", 12f, "Base damage at level 1. Grows 20% of this per level. (All vanilla survivors: 12.)");
            MoveSpeed = Config.Bind("Stats", "Move Speed", 5.5f, "Walking speed. (All vanilla survivors: 7.)");
            // Lower values feel heavier; 40 is half the 80 the description gives for most
            // survivors.
            Acceleration = Config.Bind("Stats", "Acceleration", 40f, "How quickly he speeds up and slows down. Lower feels heavier. (Most survivors: 80.)");
            JumpPower = Config.Bind("Stats", "Jump Power", 13f, "Jump strength. (Most survivors: 15.)");
            // Multiplies walking speed: 5.5 × 1.7 ≈ 9.35 while sprinting.
            SprintMultiplier = Config.Bind("Stats", "Sprint Multiplier", 1.7f, "Sprinting speed compared to walking. (Most survivors: 1.45.)");
            // Measured from his center, not from the edge of his body.
            InteractionRange = Config.Bind("Stats", "Interaction Range", 10f, "How far away he can open chests and use shrines, measured from his center. (Most survivors: 3.)");
            LobbyScale = Config.Bind("Stats", "Lobby Model Size", 0.35f, "Size of his model on the character select screen. 1 = full size.");
            LobbyOffset = Config.Bind("Stats", "Lobby Model Push Back", 1.5f, "How many meters his character select model is pushed back, away from the camera.");
            // 0.5 looks straight ahead; values below or above it tilt the head.
            LobbyHeadPitch = Config.Bind("Stats", "Lobby Head Angle", 0.5f, "Where his head looks on the character select screen: 0.5 = straight ahead, lower or higher tilts it (try 0.4 or 0.6).");
            ArriveInPod = Config.Bind("Stats", "Arrive In Drop Pod", false, "true = arrive in Void Fiend's drop pod. false = emerge from a void portal, like the Void Jailer monster.");

            // Camera
            CameraDistance = Config.Bind("Camera", "Distance", 25f, "How far behind Jailer the camera sits. (Most survivors: 10.)");
            // The aim height above his center, not above the ground.
            CameraHeight = Config.Bind("Camera", "Height", 3f, "How far above Jailer's center the camera aims.");

            // Primary
            PrimaryHomingRange = Config.Bind("Primary: Void Blast", "Homing Range", 20f, "How close (in meters) an enemy must be for Void Blast and Void Stream orbs to curve toward it.");
            // 0 turns Void Blast homing off. Its range is the shared Homing Range entry above.
            PrimaryHomingStrength = Config.Bind("Primary: Void Blast", "Homing Strength", 15f, "How sharply Void Blast orbs curve toward nearby enemies, in degrees per second. 0 = no homing.");
            PrimaryOrbCount = Config.Bind("Primary: Void Blast", "Orb Count", 5, "How many orbs each blast fires.");
            PrimaryDamage = Config.Bind("Primary: Void Blast", "Damage Per Orb", 200f, "Damage per orb, in % of Jailer's damage.");
            PrimarySpeed = Config.Bind("Primary: Void Blast", "Orb Speed", 100f, "Average speed of the orbs. (Void Fiend's original: 150.)");
            // A variation of ±50% around 100 spreads orb speeds from 50 to 150, so the fastest
            // orbs match Void Fiend's original 150.
            PrimarySpeedVariation = Config.Bind("Primary: Void Blast", "Orb Speed Variation", 50f, "Each orb's speed varies by up to this percent, faster or slower.");
            // 0 flies straight and 1 is normal gravity, so 0.5 halves the drop.
            PrimaryGravity = Config.Bind("Primary: Void Blast", "Orb Gravity", 0.5f, "How strongly gravity pulls the orbs. 0 = flies straight, 1 = normal gravity.");
            PrimarySpread = Config.Bind("Primary: Void Blast", "Spread", 6f, "Maximum random spread of each orb, in degrees.");
            // 0 is a sentinel that keeps the regular Jailer's charge timing; it does not mean an
            // instant blast.
            PrimaryChargeTime = Config.Bind("Primary: Void Blast", "Charge Time", 0f, "Seconds spent charging before the blast (before attack speed). 0 = the regular Jailer's own timing (printed in the log).");
            PrimaryFireHoldTime = Config.Bind("Primary: Void Blast", "Arm Extend Time", 0.6f, "Seconds the right arm stays thrust out after the blast before retracting (before attack speed).");
            // 0 falls back to the regular Jailer's 3 s recovery; the default of 1.2 is shorter.
            PrimaryRecoveryTime = Config.Bind("Primary: Void Blast", "Recovery Time", 1.2f, "Seconds after the blast before he can charge again (before attack speed). 0 = the regular Jailer's own timing (3s).");
            PrimaryMuzzle = Config.Bind("Primary: Void Blast", "Muzzle", "auto", "Where the orbs come from. auto = the attachment point on his right side. Or one of: ClawMuzzle, TentacleMuzzle, RightArm, LeftArm, Head, Center.");
        }
    }
}
