/*
 * Progress bar modes: the difference decreases, or it increases and stays.
 */
namespace Client.UI.AnimatedProgressbar {
    public enum Mode {
        DiffDecrease,
        DiffIncreaseAndStay
    }
}
