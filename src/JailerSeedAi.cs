/*
 * Manages big barnacles on the server. BigBroodTracker keeps a list of the big barnacles in the
 * order they were added and kills the oldest when there are too many. MapWideTargeting checks
 * every half second and sets its AI's current enemy to the closest living enemy body anywhere,
 * with no range limit.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace VeldaLix
{
    // Keeps the number of big barnacles within the configured cap, killing the oldest first.
    public class BigBroodTracker : MonoBehaviour
    {
        private readonly List<CharacterMaster> bigs = new List<CharacterMaster>();

        public void Add(CharacterMaster big)
        {
            // Dead or missing barnacles are pruned first, so only living ones count toward the
            // cap.
            bigs.RemoveAll(b => !b || !b.GetBody() || !b.GetBody().healthComponent.alive);
            bigs.Add(big);

            // The cap is at least 1. The new barnacle is last in the list, so it is never the one
            // killed.
            int cap = Mathf.Max(1, JailerPlugin.BigBarnacleMax.Value);
            while (bigs.Count > cap)
            {
                // Index 0 holds the oldest entry, since new ones are added at the end.
                CharacterMaster oldest = bigs[0];
                bigs.RemoveAt(0);
                if (oldest) oldest.TrueKill();
            }
        }
    }

    // Re-aims the AI at the nearest enemy anywhere on the map.
    public class MapWideTargeting : MonoBehaviour
    {
        private CharacterMaster master;
        private BaseAI ai;
        private float timer;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            ai = GetComponent<BaseAI>();
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !master || !ai) return;
            timer -= Time.fixedDeltaTime;
            if (timer > 0f) return;
            // The search runs every 0.5 s rather than every tick, because it goes through every
            // body.
            timer = 0.5f;

            CharacterBody me = master.GetBody();
            if (!me) return;

            CharacterBody best = null;
            float bestD = float.MaxValue;
            TeamMask enemies = TeamMask.GetEnemyTeams(me.teamComponent.teamIndex);
            foreach (CharacterBody b in CharacterBody.readOnlyInstancesList)
            {
                if (!b || !b.healthComponent || !b.healthComponent.alive) continue;
                if (!enemies.HasTeam(b.teamComponent.teamIndex)) continue;

                float d = (b.corePosition - me.corePosition).sqrMagnitude;
                if (d < bestD) { bestD = d; best = b; }
            }

            if (!best) return;
            // Both the target object and the hurt box are set, overwriting the AI's own choice on
            // each pass.
            ai.currentEnemy.gameObject = best.gameObject;
            ai.currentEnemy.bestHurtBox = best.mainHurtBox;
        }
    }
}
