// Stand-in for the Standard Assets ParticleSystemMultiplier: only the multiplier field the game reads, written from the game's calls.
using UnityEngine;

namespace UnityStandardAssets.Effects
{
    /// <summary>Scales an effect's size; ExplosionPhysicsForce reads the multiplier.</summary>
    public class ParticleSystemMultiplier : MonoBehaviour
    {
        public float multiplier = 1;
    }
}
