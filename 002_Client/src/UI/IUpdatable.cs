/*
 * An Update method, plus SetUpdater, which receives an IObservable of updatables.
 */
namespace Client.UI {
    internal interface IUpdatable {
        void Update();
        void SetUpdater(IObservable<IUpdatable> updater);
    }
}
