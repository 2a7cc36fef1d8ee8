/*
 * Contract for raising a progress value by a given float amount.
 */
namespace Client.MonoBehaviours.ProgressBar.Utils {
    public interface IIncrementable {
        void IncrementValue(float inc);
    }
}
