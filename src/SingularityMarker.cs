using RoR2.Projectile;
using UnityEngine;

namespace VeldaLix
{
    /// <summary>
    /// A tag that marks a singularity projectile.
    /// </summary>
    public class SingularityMarker : MonoBehaviour
    {
    }
}
