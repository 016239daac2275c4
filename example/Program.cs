/*
 * The host's part, and no more: loads the plugin as BepInEx does (its config file under
 * BepInEx/config in the working folder, the plugin created on a GameObject so Awake runs, then the
 * host finishes loading), and then lists what it registered, plays a fight against plain enemies
 * with keys pressed on a schedule and prints the host's log, or shows the lobby display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using RoR2;
using RoR2.Skills;
using StandIn;
using UnityEngine;
using VeldaLix;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Every mode boots the plugin first, so list and lobby show only what it registered.
        /// Returns 2 when no argument is given, 1 when the host's error list is non-empty, and 0
        /// otherwise.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: list | lobby | <slot:variant[:at[:hold]]>... [run=S] [enemies=N] [health=H] [distance=D]");
                return 2;
            }
            Plugin.Boot(Directory.GetCurrentDirectory());
            if (args[0] == "list") Listing.Print(Console.Out);
            else if (args[0] == "lobby") Lobby.Show(Console.Out);
            else
            {
                // Parse receives every argument, args[0] included, so the first press is read from
                // the same array that chose the mode.
                var run = Run.Start(Run.Parse(args));
                // Finish runs to Settings.Seconds of world time, 5 by default, and sets the key
                // states before each tick.
                run.Finish();
                foreach (var e in Host.Events) Console.WriteLine(e);
            }
            // Errors holds exceptions thrown by the mod's messages and every warning or error the
            // plugin logged, so any one of them makes the exit code 1.
            return Host.Errors.Count == 0 ? 0 : 1;
        }
    }

    public static class Plugin
    {
        /// <summary>Loads the plugin from the game folder at root, as BepInEx does, and finishes the host's loading.</summary>
        public static JailerPlugin Boot(string root)
        {
            // Reset empties the world and lays the ground and the projectile manager, so Boot
            // always starts from a fresh host.
            Host.Reset();
            // Set before the plugin exists, because its base constructor opens its .cfg file under
            // this path.
            Paths.ConfigPath = Path.Combine(root, "BepInEx", "config");
            // Adding the plugin as a component creates it on a GameObject, so its Awake runs
            // before loading is finished.
            var plugin = new GameObject("BepInEx_Manager").AddComponent<JailerPlugin>();
            // Comes after the plugin exists, so the catalogs are built with its content and the
            // onLoad handlers it added fire.
            Host.FinishLoading();
            return plugin;
        }

        /// <summary>
        /// The four slot names that Parse accepts, in the order BeforeTick maps them to skill1
        /// through skill4.
        /// </summary>
        public static readonly string[] Slots = { "primary", "secondary", "utility", "special" };

        /// <summary>
        /// An unknown name throws ArgumentException. Parse rejects such names earlier, so only a
        /// direct caller can reach this case.
        /// </summary>
        public static GenericSkill Slot(SkillLocator skills, string slot) => slot switch
        {
            "primary" => skills.primary,
            "secondary" => skills.secondary,
            "utility" => skills.utility,
            "special" => skills.special,
            _ => throw new ArgumentException("no slot " + slot),
        };
    }

    public static class Listing
    {
        public static void Print(TextWriter w)
        {
            // Single throws unless the plugin registered exactly one survivor; Run.Start and
            // Lobby.Show depend on the same rule.
            var survivor = Content.Survivors.Single();
            var prefab = survivor.bodyPrefab;
            var body = prefab.GetComponent<CharacterBody>();
            w.WriteLine($"Survivor {survivor.cachedName}: \"{Language.GetString(survivor.displayNameToken)}\", body {prefab.name}, display {survivor.displayPrefab.name}");
            // A pod prefab takes precedence. Without one, the preferred initial state names the
            // arrival, and a null state type prints as an empty name.
            w.WriteLine("Arrival: " + (body.preferredPodPrefab ? "pod " + body.preferredPodPrefab.name : "state " + body.preferredInitialStateType.stateType?.FullName));
            // Levels are set on a spawned copy, so the registered prefab keeps its own level.
            var spawned = UnityEngine.Object.Instantiate(prefab);
            // Both rows come from the same copy, first at level 1 and then at level 10.
            foreach (var level in new[] { 1f, 10f })
            {
                var stats = spawned.GetComponent<CharacterBody>();
                stats.level = level;
                w.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "Stats at level {0}: max health {1}, regen {2}, armor {3}, damage {4}, move speed {5}, acceleration {6}, jump power {7}, attack speed {8}, crit {9}%",
                    level, stats.maxHealth, stats.regen, stats.armor, stats.damage, stats.moveSpeed, stats.acceleration, stats.jumpPower, stats.attackSpeed, stats.crit));
            }
            // List mode never ticks the host, so a destroy that waited for a tick would never
            // happen; DestroyImmediate removes the copy at once.
            UnityEngine.Object.DestroyImmediate(spawned);
            // The camera distance is the negated z of the ideal local camera position, so z = -10
            // prints as 10.
            var camera = prefab.GetComponent<CameraTargetParams>().cameraParams.data;
            w.WriteLine(string.Format(CultureInfo.InvariantCulture, "Interaction range {0}, camera distance {1}, camera height {2}",
                prefab.GetComponent<Interactor>().maxInteractionDistance, -camera.idealLocalCameraPos.value.z, camera.pivotVerticalOffset.value));
            // Each machine prints as name (initial -> main), and a null state type prints as an
            // empty name.
            w.WriteLine("State machines: " + string.Join(", ", prefab.GetComponents<EntityStateMachine>()
                .Select(m => $"{m.customName} ({m.initialStateType.stateType?.Name} -> {m.mainStateType.stateType?.Name})")));
            var skills = prefab.GetComponent<SkillLocator>();
            w.WriteLine($"Passive: {Language.GetString(skills.passiveSkill.skillNameToken)}");
            foreach (var slot in Plugin.Slots)
            {
                // The index printed before each variant is the number a press's variant refers to.
                var family = Plugin.Slot(skills, slot).skillFamily;
                w.WriteLine($"{slot} ({family.name}):");
                for (int i = 0; i < family.variants.Length; i++)
                {
                    var def = family.variants[i].skillDef;
                    w.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0} {1} \"{2}\" on {3}, cooldown {4} s, stock {5}",
                        i, def.skillName, Language.GetString(def.skillNameToken), def.activationStateMachineName, def.baseRechargeInterval, def.baseMaxStock));
                }
            }
            w.WriteLine("Buffs: " + string.Join(", ", Content.Buffs.Select(b => b.name)));
            w.WriteLine("Items: " + string.Join(", ", Content.Items.Select(i => $"{i.name} ({Language.GetString(i.nameToken)})")));
            w.WriteLine("Bodies: " + string.Join(", ", Content.Bodies.Select(b => b.name)));
            w.WriteLine("Masters: " + string.Join(", ", Content.Masters.Select(b => b.name)));
            w.WriteLine("Projectiles: " + string.Join(", ", Content.Projectiles.Select(p => p.name)));
            w.WriteLine("Effects: " + string.Join(", ", Content.Effects.Select(e => e.name)));
            w.WriteLine("Entity states: " + string.Join(", ", Content.EntityStates.Select(t => t.Name)));
            w.WriteLine("Language:");
            // Newlines in token text are escaped, so each token stays on one line.
            foreach (var token in Language.Tokens) w.WriteLine($"  {token} = {Language.GetString(token).Replace("\n", "\\n")}");
        }
    }

    /// <summary>A fight: the survivor at the origin facing +z, plain enemies in front of it, keys pressed on a schedule.</summary>
    public sealed class Run
    {
        /// <summary>
        /// A press holds its slot down from At for Hold seconds of world time. The default Hold of
        /// 0.1 s covers five ticks of 0.02 s.
        /// </summary>
        public sealed class Press
        {
            public string Slot;
            public int Variant;
            public float At, Hold = 0.1f;
        }

        /// <summary>
        /// The defaults are a 5 s fight with 3 enemies of 100 health, standing 25 units ahead.
        /// </summary>
        public sealed class Options
        {
            public readonly List<Press> Presses = new List<Press>();
            public float Seconds = 5f, Health = 100f, Distance = 25f;
            public int Enemies = 3;
        }

        public static Options Parse(IEnumerable<string> args)
        {
            var o = new Options();
            foreach (var arg in args)
            {
                // An argument with exactly one '=' is a setting. Anything else, even a=b=c, is
                // read as a press, and a=b=c then fails the slot check.
                var kv = arg.Split('=');
                float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
                if (kv.Length == 2)
                    switch (kv[0])
                    {
                        case "run": o.Seconds = Number(kv[1]); break;
                        // The count is parsed as a float and truncated toward zero, so enemies=2.7
                        // gives 2. Zero or a negative count spawns no enemies.
                        case "enemies": o.Enemies = (int)Number(kv[1]); break;
                        case "health": o.Health = Number(kv[1]); break;
                        case "distance": o.Distance = Number(kv[1]); break;
                        default: throw new ArgumentException("unknown setting " + arg);
                    }
                else
                {
                    var p = arg.Split(':');
                    // Split always returns at least one part, so p[0] exists. A bare slot such as
                    // "primary" passes the slot check and fails on length.
                    if (!Plugin.Slots.Contains(p[0]) || p.Length < 2) throw new ArgumentException("a press is slot:variant[:at[:hold]], not " + arg);
                    // The variant is not range-checked here. Start indexes the slot's variants
                    // with it, so a variant past the family's end throws there.
                    o.Presses.Add(new Press { Slot = p[0], Variant = int.Parse(p[1]), At = p.Length > 2 ? Number(p[2]) : 0f, Hold = p.Length > 3 ? Number(p[3]) : 0.1f });
                }
            }
            return o;
        }

        public Options Settings { get; private set; }
        public CharacterBody Survivor { get; private set; }
        public List<CharacterBody> Enemies { get; } = new List<CharacterBody>();

        /// <summary>Spawns the survivor from the registered SurvivorDef with each pressed slot on its variant, and the enemies.</summary>
        public static Run Start(Options options)
        {
            var run = new Run { Settings = options };
            var survivor = Content.Survivors.Single();
            var master = new GameObject(survivor.cachedName + "Master");
            master.AddComponent<Inventory>();
            var controller = master.AddComponent<CharacterMaster>();
            controller.bodyPrefab = survivor.bodyPrefab;
            controller.teamIndex = TeamIndex.Player;
            // The survivor spawns at the origin with identity rotation, so it faces +z, where the
            // enemies stand.
            var body = run.Survivor = controller.SpawnBody(Vector3.zero, Quaternion.identity);
            body.isPlayerControlled = true;
            var prefab = survivor.bodyPrefab.GetComponent<CharacterBody>();
            // Without a pod, the Body machine of the spawned survivor starts in the preferred
            // initial state. With a pod prefab, this step changes nothing.
            if (!prefab.preferredPodPrefab && prefab.preferredInitialStateType.stateType != null)
                EntityStateMachine.FindByCustomName(body.gameObject, "Body").initialStateType = prefab.preferredInitialStateType;
            Host.Record("arrive", Host.Clean(body.name), ("by", prefab.preferredPodPrefab ? prefab.preferredPodPrefab.name : prefab.preferredInitialStateType.stateType?.FullName));
            var skills = body.GetComponent<SkillLocator>();
            // Only the first press of each slot chooses its variant. With primary:0 then
            // primary:1, the base skill is variant 0, yet both presses still hold the key in
            // BeforeTick.
            foreach (var press in options.Presses.GroupBy(p => p.Slot).Select(g => g.First()))
            {
                var slot = Plugin.Slot(skills, press.Slot);
                slot.SetBaseSkill(slot.skillFamily.variants[press.Variant].skillDef);
            }
            // Enemies stand 3 units apart in a row centred on x = 0 at z = Distance. With 3
            // enemies, x is -3, 0 and 3; with 2, x is -1.5 and 1.5.
            for (int i = 0; i < options.Enemies; i++)
                run.Enemies.Add(HostAssets.SpawnPlainBody("Enemy" + (i + 1), TeamIndex.Monster, options.Health,
                    new Vector3((i - (options.Enemies - 1) / 2f) * 3f, 0f, options.Distance)));
            return run;
        }

        /// <summary>
        /// The time is absolute: Advance(s) ticks until Time.time reaches s, which is s seconds
        /// after Reset set the time to zero, not s more seconds.
        /// </summary>
        public void Advance(float seconds) => Host.RunUntil(seconds, BeforeTick);
        public void Finish() => Advance(Settings.Seconds);

        private void BeforeTick()
        {
            // Once the survivor object is gone, no keys are set and no aim is taken.
            if (!Survivor) return;
            var input = Survivor.inputBank;
            float now = UnityEngine.Time.time;
            foreach (var slot in Plugin.Slots)
            {
                // now is read before the tick adds 0.02, and the 1e-4 margin absorbs drift in the
                // summed steps. With At 0 and Hold 0.1, the key is down on the ticks starting at
                // 0, 0.02, 0.04, 0.06 and 0.08.
                bool down = Settings.Presses.Any(p => p.Slot == slot && now >= p.At - 1e-4f && now < p.At + p.Hold - 1e-4f);
                switch (slot)
                {
                    // Every slot gets a state on each tick, so a key goes up again on the first
                    // tick after its press ends. The default case is "special".
                    case "primary": input.skill1.PushState(down); break;
                    case "secondary": input.skill2.PushState(down); break;
                    case "utility": input.skill3.PushState(down); break;
                    default: input.skill4.PushState(down); break;
                }
            }
            // The player keeps the nearest living enemy under the crosshair.
            input.aimOrigin = Survivor.corePosition + Vector3.up;
            var target = Enemies.Where(e => e && e.healthComponent.alive).OrderBy(e => (e.corePosition - Survivor.corePosition).sqrMagnitude).FirstOrDefault();
            // Destroyed or dead enemies are skipped. With none left, the aim direction keeps its
            // last value.
            if (target) input.aimDirection = (target.corePosition - input.aimOrigin).normalized;
        }
    }

    public static class Lobby
    {
        /// <summary>Instantiates the survivor's display, lets it run a few frames, and prints what its parts hold.</summary>
        public static void Show(TextWriter w)
        {
            var display = UnityEngine.Object.Instantiate(Content.Survivors.Single().displayPrefab);
            // Five ticks, 0.1 s of world time, let the display's components start and update
            // before their values are read.
            for (int i = 0; i < 5; i++) Host.Tick();
            w.WriteLine($"Display {Host.Clean(display.name)}");
            // Only direct children of the display count as models. Each model's whole subtree,
            // inactive parts included, is searched for aim animators and animators.
            foreach (Transform model in Enumerable.Range(0, display.transform.childCount).Select(display.transform.GetChild))
            {
                w.WriteLine($"  model {model.name}: position {model.localPosition}, scale {model.localScale.x.ToString("0.###", CultureInfo.InvariantCulture)}");
                foreach (var aim in model.GetComponentsInChildren<AimAnimator>(true)) w.WriteLine($"  aim animator enabled: {aim.enabled}");
                foreach (var animator in model.GetComponentsInChildren<Animator>(true))
                    w.WriteLine(string.Format(CultureInfo.InvariantCulture, "  animator aimPitchCycle {0}, aimYawCycle {1}", animator.GetFloat("aimPitchCycle"), animator.GetFloat("aimYawCycle")));
            }
        }
    }
}
