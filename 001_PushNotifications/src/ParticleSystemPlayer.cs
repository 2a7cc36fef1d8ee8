/*
 * Collects the ParticleSystems on this object and its children in Awake, and PlayParticleSystems
 * plays each one with its children included.
 */
using UnityEngine;

public class ParticleSystemPlayer: MonoBehaviour
{
    private ParticleSystem[] particleSystems;

    private void Awake()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
    }

    private void PlayParticleSystems()
    {
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Play(true);
        }
    }
}
