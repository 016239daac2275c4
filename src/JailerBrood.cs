/*
 * Keeps an oldest-first list of one owner's barnacles and kills the oldest once the count passes
 * SpecialMaxBarnacles.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace VeldaLix
{
    /// <summary>
    /// The barnacles an owner has hatched. Past the configured cap the oldest ones are killed.
    /// </summary>
    public class JailerBrood : MonoBehaviour
    {
        private readonly List<CharacterMaster> barnacles = new List<CharacterMaster>();

        public void Add(CharacterMaster barnacle)
        {
            // Dead entries are pruned first so they never count toward the cap. With a cap of 3
            // and three living barnacles, a fourth kills the oldest; a cap of 0 or less means no
            // limit.
            barnacles.RemoveAll(b => !b || !b.GetBody() || !b.GetBody().healthComponent.alive);
            barnacles.Add(barnacle);

            var max = JailerPlugin.SpecialMaxBarnacles.Value;
            if (max <= 0)
                return;

            while (barnacles.Count > max)
            {
                var oldest = barnacles[0];
                barnacles.RemoveAt(0);
                if (oldest)
                    oldest.TrueKill();
            }
        }
    }
}
