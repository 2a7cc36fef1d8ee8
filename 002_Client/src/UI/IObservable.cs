/*
 * Generic contract for adding and removing observers of type T.
 */
namespace Client.UI {
    internal interface IObservable <T> {
        void AddObserver(T observer);
        void RemoveObserver(T observer);
    }
}
