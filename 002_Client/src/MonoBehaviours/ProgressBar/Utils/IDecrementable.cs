/*
 * Contract for lowering a progress value by a given float amount.
 */
namespace Client.MonoBehaviours.ProgressBar.Utils {
    public interface IDecrementable {
        void DecrementValue(float dec);
    }
}
