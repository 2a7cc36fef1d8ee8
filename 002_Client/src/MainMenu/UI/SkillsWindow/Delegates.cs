/*
 * Delegate type for character-opening callbacks that receive a float cost.
 */
namespace Client.MainMenu.UI.SkillsWindow {
    public delegate void OpenCharacterAction(float cost);
}
