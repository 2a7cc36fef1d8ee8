/*
 * Spins this object about its Y axis at 200 degrees per second.
 */
using UnityEngine;

public class Rotation : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(0, Time.deltaTime * 200, 0);
    }
}
