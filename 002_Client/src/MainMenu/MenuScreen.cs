/*
 * The main menu's screens, from Main through the reward screens; the fifteen values run from 0 to
 * 14 in declared order.
 */
namespace Client.MainMenu {
    public enum MenuScreen {
        Main,
        Rating,
        WeeklyTournament,
        CharCustomization,
        MatchStartPreview,
        MatchSearching,
        Settings,
        LevelsMap,
        SpecialOffer,
        Shop,
        SkillsShop,
        MatchResult,
        LevelUp,
        Reward,
        WeeklyTournamentReward
    }
}
