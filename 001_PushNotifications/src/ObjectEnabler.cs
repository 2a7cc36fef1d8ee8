using UnityEngine;

/// <summary>
/// Turns on every listed object; it has no caller in code, so it is presumably called by name, for
/// example from an animation event.
/// </summary>
public class ObjectEnabler: MonoBehaviour
{
    public GameObject[] gameObjects;

    /// <summary>
    /// A null entry in gameObjects throws here.
    /// </summary>
    void EnableGameObjects() 
    {
        foreach (GameObject go in gameObjects)
        {
            go.SetActive(true);
        }
    }
}
