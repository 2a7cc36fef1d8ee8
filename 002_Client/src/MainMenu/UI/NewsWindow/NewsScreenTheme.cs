/*
 * Themes of the news screen, numbered from zero in declared order.
 */
namespace Client.MainMenu.UI.NewsWindow {
    public enum NewsScreenTheme {
        RatingSystem,
        News,
        NewCharacters,
        NewSession,
        FastLoading
    }
}
