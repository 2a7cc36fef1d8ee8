namespace Client.Lobby.CharCustomization {
    /// <summary>
    /// A skin: compensation is the silver given instead when the skin comes as a reward that is
    /// already owned.
    /// </summary>
    public class SkinItemData : ItemData {
        public int compensation;
    }
}
