/*
 * Fires simulated shots at FireRate per minute. Each shot emits the muzzle particles at this
 * transform, sends one tracer particle along a randomly spread forward direction, and plays the
 * next hit effect from a pool of 100 at the point the tracer will reach.
 */
using UnityEngine;

public class ShotEffectTester : MonoBehaviour 
{
	public ParticleSystem Muzzle;
    public ParticleSystem Tracer;
    public ParticleSystem HitEffect;
    public int FireRate = 600;
    private ParticleSystem[] hitEffectPool;
    private float timer;
    private int index;

    void Awake()
    {
        hitEffectPool = new ParticleSystem[100];
        for (int i = 0; i < 100; i++)
        {
            hitEffectPool[i] = Instantiate(HitEffect);
        }
    }

    void Update()
    {
        timer += Time.deltaTime;
        // Shot interval in seconds, so 600 per minute gives 0.1. Subtracting the interval keeps
        // the remainder, but at most one shot fires per frame.
        float rate = 60f / FireRate;
        if (timer > rate)
        {
            timer -= rate;
            if (Muzzle != null)
            {
                Muzzle.transform.SetPositionAndRotation(transform.position, transform.rotation);
                foreach (ParticleSystem ps in Muzzle.GetComponentsInChildren<ParticleSystem>())
                {
                    ps.Emit(1);
                }
            }

            if (Tracer != null)
            {
                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
                emitParams.position = transform.position;
                float speed = Tracer.main.startSpeed.constant;
                emitParams.velocity = CalculateBulletDirection(transform.forward) * speed;
                // Lifetime is 18 divided by speed, so the tracer always covers 18 units; at speed
                // 300 it lives 0.06 s. The hit effect is placed at that same end point.
                emitParams.startLifetime = 18f / speed;
                Tracer.Emit(emitParams, 1);
                if (HitEffect != null)
                {
                    hitEffectPool[index].transform.position = emitParams.velocity * emitParams.startLifetime + transform.position;
                    hitEffectPool[index].Play();
                    // Pool slots are reused round-robin, so the 101st shot replays the first
                    // effect.
                    if (++index >= 100)
                    {
                        index = 0;
                    }
                }
            }
        }
    }

    private Vector3 CalculateBulletDirection(Vector3 originalDirection)
    {
        float accuracy = 12f;
        Vector3 inUnitySphere = Random.insideUnitSphere;
        // An accuracy of 12 degrees gives a 6 degree half-angle. A point 1/tan(6°) ≈ 9.51 units
        // ahead, plus a random offset inside a unit sphere, keeps the normalized direction within
        // about 6 degrees of the original. This holds only if the original direction is a unit
        // vector.
        float unitsInFrontOfClient = 1f / Mathf.Tan(accuracy * 0.5f * Mathf.Deg2Rad);
        return (originalDirection * unitsInFrontOfClient + inUnitySphere).normalized;
    }
}
