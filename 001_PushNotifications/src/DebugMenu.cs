/*
 * An empty MonoBehaviour with an explicit public parameterless constructor.
 */
using UnityEngine;

public class DebugMenu : MonoBehaviour {
    public DebugMenu() { }
}
