/*
 * Registers a stackable counter buff and, on the server, checks every character death for living
 * jailers near the victim that are on a different team. Each such jailer keeps its tally in a
 * BroodCounter component, which is added the first time it is needed, and its buff stack count
 * mirrors that tally. When the tally reaches the configured threshold, it drops to zero and
 * HatchNear passes a ground point near the jailer to BroodHatchery.Hatch.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>Kills near a jailer fill its counter; once enough are gathered (configurable), a new Brood hatchling is spawned.</summary>
    internal static class BroodPassive
    {
        public static BuffDef CounterBuff;
        /// <summary>
        /// Stays None until the onLoad handler resolves it, and OnCharacterDeath ignores every
        /// death while it is None.
        /// </summary>
        private static BodyIndex jailerIndex = BodyIndex.None;

        public static void Create()
        {
            CounterBuff = ScriptableObject.CreateInstance<BuffDef>();
            CounterBuff.name = "VeldaLixBroodCounter";
            CounterBuff.canStack = true;
            CounterBuff.isDebuff = false;
            CounterBuff.isCooldown = false;
            CounterBuff.buffColor = new Color(0.75f, 0.45f, 1f);
            CounterBuff.iconSprite = MakeIcon();
            R2API.ContentAddition.AddBuffDef(CounterBuff);

            GlobalEventManager.onCharacterDeathServer += OnCharacterDeath;
            // The lookup runs in onLoad rather than here, so it reads the body catalog as it
            // stands after loading.
            RoR2Application.onLoad += () => jailerIndex = BodyCatalog.FindBodyIndex("VeldaLixBody");
        }

        private static Sprite MakeIcon()
        {
            try
            {
                var tex = Addressables.LoadAssetAsync<Texture2D>(
                    RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_VoidBarnacle.VoidBarnacleBody_png).WaitForCompletion();
                if (tex) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            catch (System.Exception e) { JailerPlugin.Log.LogWarning("Couldn't make the Brood buff icon: " + e.Message); }
            // On failure the buff is still registered, just without a sprite.
            return null;
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            if (!NetworkServer.active || jailerIndex == BodyIndex.None) return;
            var victim = report.victimBody;
            if (!victim) return;

            var center = victim.corePosition;
            float radius = JailerPlugin.PassiveRadius.Value;
            // Clamped to at least 1, so a setting of 0 still needs one kill. With 3, the first two
            // kills show 1 and 2 stacks, and the third resets to 0 and hatches.
            int needed = Mathf.Max(1, JailerPlugin.PassiveKillsNeeded.Value);

            // Collected first so that adding components and spawning happen outside the loop over
            // the live body list.
            List<CharacterBody> jailers = new List<CharacterBody>();
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || body.bodyIndex != jailerIndex || !body.healthComponent || !body.healthComponent.alive) continue;
                if (body.teamComponent.teamIndex == report.victimTeamIndex) continue;             // ignore own team
                if ((body.corePosition - center).sqrMagnitude > radius * radius) continue;
                jailers.Add(body);
            }
            foreach (CharacterBody jailer in jailers)
            {
                // Each jailer in range gets its own increment, so one kill can advance several
                // jailers.
                var counter = jailer.GetComponent<BroodCounter>();
                if (!counter) counter = jailer.gameObject.AddComponent<BroodCounter>();
                counter.count++;
                if (counter.count >= needed)
                {
                    counter.count = 0;
                    HatchNear(jailer);
                }
                // Runs after the reset, so right after a hatch the buff shows 0 stacks rather than
                // the threshold.
                if (CounterBuff) jailer.SetBuffCount(CounterBuff.buffIndex, counter.count);
            }
        }

        private static void HatchNear(CharacterBody jailer)
        {
            Vector3 pos = jailer.footPosition;
            Vector3 normal = Vector3.up;
            // Tries up to five points on a ring 4 to 8 units out, casting a ray from 6 units above
            // down 20 units against world geometry. If every ray misses, the spawn uses the
            // jailer's feet and an upward normal.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                Vector2 ring = Random.insideUnitCircle.normalized * Random.Range(4f, 8f);
                if (Physics.Raycast(jailer.footPosition + new Vector3(ring.x, 6f, ring.y), Vector3.down, out RaycastHit hit,
                    20f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                { pos = hit.point; normal = hit.normal; break; }
            }
            BroodHatchery.Hatch(jailer, pos, normal, JailerPlugin.PassiveSplatterSize.Value);
        }
    }

    public class BroodCounter : MonoBehaviour
    {
        public int count;
    }
}
