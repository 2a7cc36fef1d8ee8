/*
 * Exposes a settable target Transform and an enabled flag for a camera wrapper.
 */
using UnityEngine;

namespace Client.MainMenu {
    public interface IHandHeldCamAdapter {
        Transform Target { get;                 set; }
        bool      Enabled                 { get; set; }
    }
}
