/*
 * Contract for a reload display: toggles the reloading state per slot, shows progress, and updates
 * each frame.
 */
namespace Client.Game.HUD.ReloadingIndicator
{
    interface IReloadingIndicatorImpl
    {
        void SetReloading(bool isReloading, int slot);

        void SetReloadingProgress(float val);
        void Update();
    }
}
