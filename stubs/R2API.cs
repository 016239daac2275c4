/*
 * Stand-in for R2API (content registration, prefab cloning, language, stat hooks) and, in StandIn,
 * the lists of what was registered, which the host's catalogs and the example read.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using StandIn;
using UnityEngine;

namespace R2API
{
    public static class ContentAddition
    {
        public static bool AddBody(GameObject bodyPrefab) => Add(Content.Bodies, bodyPrefab);
        public static bool AddMaster(GameObject masterPrefab) => Add(Content.Masters, masterPrefab);
        public static bool AddProjectile(GameObject projectilePrefab) => Add(Content.Projectiles, projectilePrefab);
        public static bool AddEffect(GameObject effectPrefab) => effectPrefab.GetComponent<EffectComponent>() && Add(Content.Effects, effectPrefab);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => Add(Content.Survivors, survivorDef);
        public static bool AddSkillDef(SkillDef skillDef) => Add(Content.SkillDefs, skillDef);
        public static bool AddSkillFamily(SkillFamily skillFamily) => Add(Content.SkillFamilies, skillFamily);

        public static bool AddBuffDef(BuffDef buffDef)
        {
            if (!Add(Content.Buffs, buffDef)) return false;
            // This stub sets the buff index as soon as the buff is added, from its place in the
            // list. In the game, the buff catalog assigns it when the catalog is built.
            buffDef.buffIndex = (BuffIndex)Content.Buffs.IndexOf(buffDef);
            return true;
        }

        public static bool AddItemDef(ItemDef itemDef)
        {
            if (!Add(Content.Items, itemDef)) return false;
            // This stub also sets the item index here at once, where the game leaves it to the
            // item catalog.
            itemDef.itemIndex = (ItemIndex)Content.Items.IndexOf(itemDef);
            return true;
        }

        public static SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = !Content.EntityStates.Contains(typeof(T));
            if (wasAdded) Content.EntityStates.Add(typeof(T));
            return new SerializableEntityStateType(typeof(T));
        }

        private static bool Add<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item)) return false;
            list.Add(item);
            return true;
        }
    }

    /// <summary>
    /// InstantiateClone ignores registerNetwork in this stub. In R2API, true also registers the
    /// clone as a networked prefab.
    /// </summary>
    public static class PrefabAPI
    {
        /// <summary>A copy of g that is itself a prefab: inert until instantiated.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
            => Cloner.Clone(g, nameToSet, true, null, null, null);
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.Set(key, value);
    }

    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        public class StatHookEventArgs
        {
            /// <summary>Added to the max health multiplier (1 + this).</summary>
            public float healthMultAdd;
            /// <summary>Added to the regeneration multiplier (1 + this).</summary>
            public float regenMultAdd;
        }

        internal static void Raise(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);
        internal static void ResetAll() => GetStatCoefficients = null;
    }
}

namespace StandIn
{
    /// <summary>Stand-in only: what the plugin registered, in order.</summary>
    public static class Content
    {
        public static readonly List<GameObject> Bodies = new List<GameObject>(), Masters = new List<GameObject>(),
            Projectiles = new List<GameObject>(), Effects = new List<GameObject>();
        public static readonly List<SurvivorDef> Survivors = new List<SurvivorDef>();
        public static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static readonly List<BuffDef> Buffs = new List<BuffDef>();
        public static readonly List<ItemDef> Items = new List<ItemDef>();
        public static readonly List<Type> EntityStates = new List<Type>();

        internal static void Reset()
        {
            Bodies.Clear(); Masters.Clear(); Projectiles.Clear(); Effects.Clear(); Survivors.Clear(); SkillDefs.Clear();
            SkillFamilies.Clear(); Buffs.Clear(); Items.Clear(); EntityStates.Clear();
            foreach (var buff in new[] { RoR2Content.Buffs.Immune, RoR2Content.Buffs.HiddenInvincibility }) R2API.ContentAddition.AddBuffDef(buff);
        }
    }
}
