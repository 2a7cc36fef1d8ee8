using Client.Game.Items;

namespace Client.Lobby.CharCustomization {
    /// <summary>
    /// A skin: compensation is the silver given instead when the skin comes as a reward that is
    /// already owned; skills are the consumable skills that a bot wearing the skin is given.
    /// </summary>
    public class SkinItemData : ItemData {
        public int compensation;
        public ConsumableItemData[] skills = new ConsumableItemData[0];
    }
}
