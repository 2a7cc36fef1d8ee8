/*
 * Three menu animation poses, numbered from zero in declared order.
 */
namespace Client.MainMenu {
    public enum AnimationPose {
        Inspection,
        Preparation,
        Unlocked
    }
}
