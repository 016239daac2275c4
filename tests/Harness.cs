using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Boots the plugin through the example's own loader, in a fresh game folder, with the config lines given.</summary>
    public static class Harness
    {
        public static string Boot(params string[] config)
        {
            var root = Path.Combine(Path.GetTempPath(), "veldalix-tests", Guid.NewGuid().ToString("N"));
            var file = Path.Combine(root, "BepInEx", "config", "VeldaLix.cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (config.Length > 0) File.WriteAllLines(file, config);
            Plugin.Boot(root);
            return file;
        }

        /// <summary>Plays a fight from the example's arguments to its end.</summary>
        public static Run Fight(string args)
        {
            var run = Run.Start(Run.Parse(args.Split(' ')));
            run.Finish();
            Assert.Empty(Host.Errors);
            return run;
        }

        public static List<Event> Seen(string kind, string name = null)
            => Host.Events.Where(e => e.Kind == kind && (name == null || e.Name == name)).ToList();
    }
}
