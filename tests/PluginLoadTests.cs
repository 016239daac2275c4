/*
 * Checks what booting the plugin produces: the generated config file, the survivor in the content
 * and body catalogs, language strings that contain configured numbers, body stats and components,
 * the lobby display and the text listing. Several tests boot twice, once with defaults and once
 * with edited config lines, and compare the two results.
 */
using System.IO;
using System.Linq;
using Example;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PluginLoadTests
    {
        [Fact]
        public void PluginLoadsWritesItsConfigAndRegistersTheSurvivor()
        {
            var file = Harness.Boot();
            Assert.Empty(Host.Errors);
            var text = File.ReadAllText(file);
            foreach (var section in new[] { "[Stats]", "[Camera]", "[Primary: Void Blast]", "[Special: Entropic Singularity]", "[Passive: Brood]" })
                Assert.Contains(section, text);
            // The config text must match exactly, including the description, type and default
            // lines written above each entry.
            Assert.Contains("## Health at level 1. (Commando: 110, Loader: 160.)\n# Setting type: Single\n# Default value: 280\nMax Health = 280", text);
            Assert.Equal("VeldaLix", Content.Survivors.Single().cachedName);
            Assert.Equal("VeldaLixBody", Content.Survivors.Single().bodyPrefab.name);
            Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex("VeldaLixBody"));
        }

        [Fact]
        public void EditedValuesAreUsedAndUnparsableOnesFallBackToTheirDefault()
        {
            // "lots" cannot be parsed as a number, so the default of 200 is kept and written back
            // into the file, while the valid Orb Count of 3 is used.
            var file = Harness.Boot("[Primary: Void Blast]", "Orb Count = 3", "Damage Per Orb = lots");
            var text = File.ReadAllText(file);
            Assert.Contains("Orb Count = 3", text);
            Assert.Contains("Damage Per Orb = 200", text);
            Harness.Fight("primary:0:0:1 run=2 enemies=1");
            var shots = Harness.Seen("fire", "VeldaLixVoidOrb");
            Assert.Equal(3, shots.Count);
            // Each orb deals 24, which is the level-1 damage of 12 at 200 percent.
            Assert.All(shots, s => Assert.Equal(24f, s.Number("damage"), 3));
        }

        [Fact]
        public void LanguageFixesTheConfiguredNumbersIntoTheText()
        {
            Harness.Boot();
            Assert.Equal("Jailer", Language.GetString("VELDALIX_NAME"));
            // These are the description figures under default config: 5 orbs, 6 kills for the
            // passive and 6 held shots.
            Assert.Contains("blast out 5 heavy void orbs for <style=cIsDamage>5x200% damage</style>", Language.GetString("VELDALIX_PRIMARY_DESCRIPTION"));
            Assert.Contains("Every <style=cIsUtility>6</style> enemies", Language.GetString("VELDALIX_PASSIVE_DESCRIPTION"));
            Assert.EndsWith("Holds up to 6 shots.", Language.GetString("VELDALIX_SPECIAL_ALT_DESCRIPTION"));

            // With Max Barnacles set to 2, the special alt description gains a trailing sentence,
            // and the primary description shows the edited orb count of 3.
            Harness.Boot("[Special: Entropic Singularity]", "Max Barnacles = 2", "[Primary: Void Blast]", "Orb Count = 3");
            Assert.EndsWith("Holds up to 6 shots. Up to 2 barnacles at once.", Language.GetString("VELDALIX_SPECIAL_ALT_DESCRIPTION"));
            Assert.Contains("blast out 3 heavy void orbs for <style=cIsDamage>3x200% damage</style>", Language.GetString("VELDALIX_PRIMARY_DESCRIPTION"));
        }

        [Fact]
        public void BodyHasTheConfiguredStatsCameraMachinesAndArrival()
        {
            Harness.Boot();
            var prefab = Content.Survivors.Single().bodyPrefab;
            var body = Object.Instantiate(prefab).GetComponent<CharacterBody>();
            // Level 3 is two levels above level 1, so each scaling stat adds two increments:
            // health 280 + 2 × 78 = 436, regen 1.5 + 0.6 = 2.1 and damage 12 + 4.8 = 16.8, while
            // armor and move speed stay the same.
            body.level = 3f;
            Assert.Equal(280f + 2 * 78f, body.maxHealth, 3);
            Assert.Equal(1.5f + 2 * 0.3f, body.regen, 3);
            Assert.Equal(12f + 2 * 2.4f, body.damage, 3);
            Assert.Equal(20f, body.armor);
            Assert.Equal(5.5f, body.moveSpeed);
            Assert.Equal(10f, prefab.GetComponent<Interactor>().maxInteractionDistance);
            var camera = prefab.GetComponent<CameraTargetParams>().cameraParams.data;
            Assert.Equal(-25f, camera.idealLocalCameraPos.value.z);
            Assert.Equal(3f, camera.pivotVerticalOffset.value);
            // The body has two named state machines in this order, Body then Weapon, and four
            // skill slots.
            Assert.Equal(new[] { "Body", "Weapon" }, prefab.GetComponents<EntityStateMachine>().Select(m => m.customName));
            Assert.Equal(4, prefab.GetComponents<GenericSkill>().Length);
            // By default no pod is set and the body enters through the void jailer spawn state;
            // the drop pod option sets the pod prefab instead.
            Assert.False(body.preferredPodPrefab);
            Assert.Equal(typeof(EntityStates.VoidJailer.SpawnState), body.preferredInitialStateType.stateType);

            Harness.Boot("[Stats]", "Arrive In Drop Pod = true");
            Assert.Equal("VoidSurvivorPod", Content.Survivors.Single().bodyPrefab.GetComponent<CharacterBody>().preferredPodPrefab.name);
        }

        [Fact]
        public void LobbyDisplayLooksStraightAhead()
        {
            // The head angle of 0.4 becomes the animator pitch cycle, yaw stays at the centre
            // value 0.5, and the aim animator is switched off.
            Harness.Boot("[Stats]", "Lobby Head Angle = 0.4");
            var shown = new StringWriter();
            Lobby.Show(shown);
            var text = shown.ToString();
            Assert.Contains("model VeldaLixDisplayModel: position (0.0, 0.0, -1.5), scale 0.35", text);
            Assert.Contains("aim animator enabled: False", text);
            Assert.Contains("animator aimPitchCycle 0.4, aimYawCycle 0.5", text);
        }

        [Fact]
        public void ListShowsTheSurvivorItsFamiliesAndItsText()
        {
            Harness.Boot();
            var listed = new StringWriter();
            Listing.Print(listed);
            var text = listed.ToString();
            Assert.Contains("Survivor VeldaLix: \"Jailer\", body VeldaLixBody", text);
            Assert.Contains("Stats at level 1: max health 280, regen 1.5, armor 20, damage 12", text);
            // Carriage returns are removed so that the multi-line match works whichever newline
            // the writer uses.
            Assert.Contains("primary (VeldaLixPrimaryFamily):\n  0 VeldaLixVoidBlast \"Void Blast\"", text.Replace("\r", ""));
            // Each listing entry shows the index, skill name and display name, then the state
            // machine, cooldown and stock where they apply.
            Assert.Contains("  1 VeldaLixVoidRift \"Void Rift\" on Body, cooldown 3 s, stock 2", text);
            Assert.Contains("  3 VeldaLixBroodSeed \"Brood Seed\"", text);
            Assert.Contains("VELDALIX_SPECIAL_NAME = Entropic Singularity", text);
        }
    }
}
