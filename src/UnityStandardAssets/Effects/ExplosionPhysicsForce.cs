/*
 * Pushes nearby rigidbodies with one impulse explosion one frame after spawning, scaled by the
 * ParticleSystemMultiplier that must sit on the same object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace UnityStandardAssets.Effects
{
    public class ExplosionPhysicsForce : MonoBehaviour
    {
        public float explosionForce = 4;

        private IEnumerator Start()
        {
            // wait 1 frame because some explosions instantiate debris which should then
            // be pushed by physics force
            yield return null;

            var multiplier = GetComponent<ParticleSystemMultiplier>().multiplier;
            // A multiplier of 2 gives a radius of 20, a force of twice explosionForce and an
            // upward modifier of 2.
            var r = 10*multiplier;
            var cols = Physics.OverlapSphere(transform.position, r);
            var rigidbodies = new List<Rigidbody>();
            foreach (var col in cols)
            {
                // A body with several colliders in range is pushed only once.
                if (col.attachedRigidbody!= null && !rigidbodies.Contains(col.attachedRigidbody))
                {
                    rigidbodies.Add(col.attachedRigidbody);
                }
            }
            foreach (var rb in rigidbodies)
            {
                rb.AddExplosionForce(explosionForce*multiplier, transform.position, r, 1*multiplier, ForceMode.Impulse);
            }
        }
    }

}
