/*
 * Registers every display string for the character, skills and keywords through LanguageAPI, each
 * under a key made from Prefix plus a suffix. Most descriptions insert current JailerPlugin config
 * values with string interpolation. Those numbers are read once, when Add runs, and fixed into the
 * registered text. Rich-text style and color tags mark damage, utility and healing terms, and the
 * "< ! >" lines separate gameplay tips.
 */
using R2API;
using RoR2;

namespace VeldaLix
{
    internal static class JailerLanguage
    {
        /// <summary>
        /// Every key is this prefix plus a suffix; for example, the name key is "VELDALIX_NAME".
        /// </summary>
        public const string Prefix = "VELDALIX_";

        public static void Add()
        {
            LanguageAPI.Add(Prefix + "NAME", "Jailer");
            LanguageAPI.Add(Prefix + "SUBTITLE", "Hatchling of the Void");
            // Tips are separated by double newlines and sit inside one color tag that closes after
            // the last tip.
            LanguageAPI.Add(Prefix + "DESCRIPTION",
                "A slow, durable void artillery unit that pins enemies down from afar." +
                "<color=#CCD3E0>\n\n" +
                "< ! > You are large and slow, making you easy to hit. Stay as far from the fight as you can and let your brood soak up the damage.\n\n" +
                "< ! > Void Blast and Void Stream are excellent for pinning down foes for follow-up attacks.\n\n" +
                "< ! > Entropic Artillery and Entropic Singularity hit hard from afar: lob them onto rooted enemies. Charge Entropic Singularity longer for a devastating blast.\n\n" +
                "< ! > Phasic Resurgence lets you finish off low health enemies, as well as get away from healthy ones.</color>\n");

            LanguageAPI.Add(Prefix + "OUTRO", "..and so it left, its cage now empty.");
            LanguageAPI.Add(Prefix + "OUTRO_FAILURE", "..and so it vanished, returning to the Void.");

            LanguageAPI.Add(Prefix + "PASSIVE_NAME", "Warden of the Brood");
            // The kill count comes from config; at 5, for example, it reads "Every 5 enemies".
            LanguageAPI.Add(Prefix + "PASSIVE_DESCRIPTION",
                "Your <style=cIsUtility>primary and secondary</style> attacks apply <style=cIsUtility>Nullify</style>, and three stacks <style=cIsUtility>root</style> the enemy. " +
                $"Every <style=cIsUtility>{JailerPlugin.PassiveKillsNeeded.Value}</style> enemies that die near you hatch a weakened allied <style=cIsUtility>Void Barnacle</style> beside you.");

            // Keyword text uses the cKeywordName and cSub styles rather than the inline ones used
            // in skill descriptions.
            LanguageAPI.Add(Prefix + "KEYWORD_NULLIFY",
                "<style=cKeywordName>Nullifying</style><style=cSub>Each hit applies a stack of Nullify. At 3 stacks, the enemy is <style=cIsUtility>rooted</style> in place for a few seconds.</style>");

            LanguageAPI.Add(Prefix + "PRIMARY_NAME", "Void Blast");
            LanguageAPI.Add(Prefix + "PRIMARY_DESCRIPTION",
                $"<style=cIsUtility>Nullifying</style>. Charge up, then blast out {JailerPlugin.PrimaryOrbCount.Value} heavy void orbs " +
                $"for <style=cIsDamage>{JailerPlugin.PrimaryOrbCount.Value}x{JailerPlugin.PrimaryDamage.Value}% damage</style>.");

            LanguageAPI.Add(Prefix + "SECONDARY_NAME", "Entropic Artillery");
            // Interpolates secondary damage, the charge count and the barnacle chance as entered,
            // with a % sign added after damage and chance.
            LanguageAPI.Add(Prefix + "SECONDARY_DESCRIPTION",
                $"<style=cIsUtility>Nullifying</style>. Lob a heavy void orb that explodes for <style=cIsDamage>{JailerPlugin.SecondaryDamage.Value}% damage</style>. " +
                $"Holds up to {JailerPlugin.SecondaryCount.Value} orbs, which all recharge together. " +
                $"Each blast that hits an enemy has a <style=cIsUtility>{JailerPlugin.SecondaryBarnacleChance.Value}%</style> chance to hatch a weakened allied <style=cIsUtility>Void Barnacle</style>.");

            LanguageAPI.Add(Prefix + "SECONDARY_ALT_NAME", "Entropic Hive");
            // Writes the per-pulse range as min-max. For example, 2 and 4 give "2-4 homing orbs".
            LanguageAPI.Add(Prefix + "SECONDARY_ALT_DESCRIPTION",
                "<style=cIsUtility>Nullifying</style>. Launch a void orb that slows to a crawl and pulses every second, " +
                $"releasing {JailerPlugin.HiveMinPerPulse.Value}-{JailerPlugin.HiveMaxPerPulse.Value} homing orbs for <style=cIsDamage>{JailerPlugin.HiveSeekerDamage.Value}% damage</style> each. " +
                $"When it hits something or fades, it bursts into {JailerPlugin.HiveBurstCount.Value} more.");

            LanguageAPI.Add(Prefix + "UTILITY_NAME", "Phasic Resurgence");
            LanguageAPI.Add(Prefix + "UTILITY_DESCRIPTION",
                "Hold to choose a spot, release to <style=cIsUtility>teleport</style> there through the void. " +
                $"Erupt for <style=cIsDamage>{JailerPlugin.UtilityBlastDamage.Value}% damage</style> where you leave and where you arrive. " +
                $"Each enemy caught reduces the cooldown by <style=cIsUtility>{JailerPlugin.UtilityRefundPerHit.Value}s</style>.");

            LanguageAPI.Add(Prefix + "UTILITY_ALT_NAME", "Void Rift");
            LanguageAPI.Add(Prefix + "UTILITY_ALT_DESCRIPTION",
                "Slip into the void and <style=cIsUtility>dash</style> a short distance while <style=cIsUtility>intangible</style>, " +
                $"erupting for <style=cIsDamage>{JailerPlugin.DashBlastDamage.Value}% damage</style> where you come out.");

            LanguageAPI.Add(Prefix + "SPECIAL_NAME", "Entropic Singularity");
            // The EntrenchAtCharge value goes in as seconds, marking the charge at which the
            // entrenching behaviour is described.
            LanguageAPI.Add(Prefix + "SPECIAL_DESCRIPTION",
                "Hold to charge a void orb, then hurl it. The longer you charge, the bigger, slower and stronger it gets: " +
                $"from <style=cIsDamage>{JailerPlugin.SpecialMinDamage.Value}%</style> to <style=cIsDamage>{JailerPlugin.SpecialMaxDamage.Value}% damage</style> in a growing area, " +
                "splattering into homing orbs and artillery on impact. " +
                $"Charged {JailerPlugin.EntrenchAtCharge.Value}s or more, it strikes as it digs in, sprays homing orbs and artillery, then erupts in a massive explosion.");

            // The name and description for this skill are registered apart, with the Garden
            // strings between them.
            LanguageAPI.Add(Prefix + "SPECIAL_ALT_NAME", "Hatchling Volley");

            LanguageAPI.Add(Prefix + "SPECIAL_GARDEN_NAME", "Void Garden");
            LanguageAPI.Add(Prefix + "SPECIAL_GARDEN_DESCRIPTION",
                $"Launch a seed that raises a void bubble. Enemies inside take <style=cIsDamage>{JailerPlugin.GardenDamagePerSecond.Value}% damage per second</style>, " +
                $"you <style=cIsHealing>heal {JailerPlugin.GardenHealPerSecond.Value}% of your max health per second</style> while inside, and it hatches a weakened allied " +
                $"<style=cIsUtility>Void Barnacle</style> every {JailerPlugin.GardenHatchMin.Value}-{JailerPlugin.GardenHatchMax.Value} seconds (up to {JailerPlugin.GardenMaxBarnacles.Value}). " +
                "Planting a new seed collapses the old one, and its barnacles wither away.");

            // The barnacle cap sentence is added only when SpecialMaxBarnacles is above zero;
            // otherwise an empty string is joined on.
            LanguageAPI.Add(Prefix + "SPECIAL_ALT_DESCRIPTION",
                $"Fire a homing void shot that latches onto what it hits, eating at enemies for <style=cIsDamage>{JailerPlugin.VolleyDotPerSecond.Value}% damage per second</style>. " +
                $"When the enemy dies, or after {JailerPlugin.VolleyDuration.Value} seconds, each latched shot has a <style=cIsUtility>{JailerPlugin.VolleyBarnacleChance.Value}%</style> chance to burst out as a weakened allied <style=cIsUtility>Void Barnacle</style>." +
                $" Holds up to {JailerPlugin.VolleyCount.Value} shots." +
                (JailerPlugin.SpecialMaxBarnacles.Value > 0 ? $" Up to {JailerPlugin.SpecialMaxBarnacles.Value} barnacles at once." : ""));

            // These two keys register names only, with no matching description.
            LanguageAPI.Add(Prefix + "BROOD_MARKER_NAME", "Jailer's Brood");
            LanguageAPI.Add(Prefix + "GREATER_BARNACLE_NAME", "Greater Void Barnacle");

            LanguageAPI.Add(Prefix + "SPECIAL_BROOD_NAME", "Brood Seed");
            // Interpolates hatch time, feeding range, time taken off per kill and the
            // large-barnacle cap, in that order.
            LanguageAPI.Add(Prefix + "SPECIAL_BROOD_DESCRIPTION",
                $"Launch a seed that hatches after {JailerPlugin.BroodSeedHatchTime.Value} seconds. Every enemy dying within {JailerPlugin.BroodSeedRange.Value}m feeds it, taking {JailerPlugin.BroodSeedTimePerKill.Value} seconds off. Then " +
                "it hatches a large allied <style=cIsUtility>Void Barnacle</style> that <style=cIsUtility>copies your items</style> and fires Entropic Artillery. " +
                $"Up to {JailerPlugin.BigBarnacleMax.Value} large barnacles at once.");

            LanguageAPI.Add(Prefix + "PRIMARY_ALT_NAME", "Void Stream");
            // The shots-per-second value is inserted unformatted, so a fractional config value
            // shows as written.
            LanguageAPI.Add(Prefix + "PRIMARY_ALT_DESCRIPTION",
                $"<style=cIsUtility>Nullifying</style>. Hold your tentacle forward and fire void orbs for <style=cIsDamage>{JailerPlugin.StreamDamage.Value}% damage</style>, " +
                $"{JailerPlugin.StreamShotsPerSecond.Value} times per second.");
        }
    }
}
