/*
 * Builds the hidden marker item that every hatched barnacle carries, and registers it. Through the
 * stat hook, a body carrying it gets SpecialBarnacleHealth percent of its max health and, when
 * SpecialBarnacleRegen is off, no regeneration at all.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace VeldaLix
{
    /// <summary>The mark of a hatched barnacle: the body that carries it is weakened.</summary>
    internal static class BroodMarker
    {
        public static ItemDef Item;

        public static void Create()
        {
            Item = ScriptableObject.CreateInstance<ItemDef>();
            Item.name = "VeldaLixBroodMarker";
            Item.nameToken = "VELDALIX_BROOD_MARKER_NAME";
            // Hidden and untiered, so it never shows in an inventory and never drops.
            Item.tier = ItemTier.NoTier;
            Item.hidden = true;
            ContentAddition.AddItemDef(Item);

            RecalculateStatsAPI.GetStatCoefficients += Weaken;
        }

        private static void Weaken(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!body.inventory || body.inventory.GetItemCount(Item) <= 0) return;
            // The health multiplier is 1 + healthMultAdd, so 33 percent adds -0.67.
            args.healthMultAdd += JailerPlugin.SpecialBarnacleHealth.Value / 100f - 1f;
            if (!JailerPlugin.SpecialBarnacleRegen.Value) args.regenMultAdd -= 1f;
        }
    }
}
