// Stand-in for UnityEngine.ParticleSystemStopBehavior (Unity engine): whether stopping a particle system
// also clears its live particles.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }
}
