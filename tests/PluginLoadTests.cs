using System.IO;
using System.Linq;
using RoR2;
using StandIn;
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
            Assert.Equal("VeldaLix", Content.Survivors.Single().cachedName);
            Assert.Equal("VeldaLixBody", Content.Survivors.Single().bodyPrefab.name);
            Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex("VeldaLixBody"));
        }
    }
}
