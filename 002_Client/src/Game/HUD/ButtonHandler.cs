using UnityEngine;

namespace Client.Game.HUD
{
    /// <summary>
    /// Marks a HUD button (the roll button) whose input is read by name through the
    /// cross-platform input; Consumables turns it off while the button must not be pressed.
    /// </summary>
    internal class ButtonHandler : MonoBehaviour
    {
    }
}
