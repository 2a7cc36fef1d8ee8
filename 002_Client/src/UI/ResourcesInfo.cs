/*
 * Holds the Resources paths of prefabs as string constants. Each path is relative to a Resources
 * folder and has no file extension, which is the form Resources.Load takes.
 */
namespace Client.UI
{
	/// <summary>
	/// Resources paths of the prefabs that HUD and menu views load.
	/// </summary>
	public static class ResourcesInfo
	{
		/// <summary>
		/// This is the one path outside Prefabs/UI, and it names no HUD or menu prefab.
		/// </summary>
		public const string itemsPrefabsPath = "Prefabs/Items";
		public const string killsCounterLabelPrefab = "Prefabs/UI/HUD/KillsCounterLabel";
		public const string playersLeftLabel = "Prefabs/UI/HUD/PlayersLeftLabel";
		public const string lootPickupViewPrefabPath = "Prefabs/UI/HUD/LootPickupView";
		public const string objNamePopupPrefabPath = "Prefabs/UI/HUD/ObjNamePopup";
		public const string playerDamagedImgPrefabPath = "Prefabs/UI/HUD/PlayerDamagedImage";
		public const string playerZoneSchemePrefabPath = "Prefabs/UI/HUD/PlayerZoneScheme";
		public const string respawnTimerPrefabPath = "Prefabs/UI/HUD/RespawnTimer";
		public const string steerJoystickPrefabPath = "Prefabs/UI/HUD/SteerJoystick";
		public const string weaponSlotsViewPrefab = "Prefabs/UI/HUD/WeaponSlots";
		public const string roundPrefabPath = "Prefabs/UI/HUD/Round";
		/// <summary>
		/// This is the only path under MainMenu. Every other UI path here sits under
		/// Prefabs/UI/HUD.
		/// </summary>
		public const string weeklyEventInfoWindowPrefab = "Prefabs/UI/MainMenu/WeeklyEventInfoWindow";
	}
}
