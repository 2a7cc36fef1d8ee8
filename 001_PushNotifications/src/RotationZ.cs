using UnityEngine;

/// <summary>
/// Spins around Z at speed degrees per second; a negative speed turns the other way.
/// </summary>
public class RotationZ : MonoBehaviour {

    public float speed;
	
	// Update is called once per frame
	void Update () 
    {
        transform.Rotate(0, 0, Time.deltaTime * speed);
    }
}
