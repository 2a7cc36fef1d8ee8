using System;
using System.IO;
using Client.Game;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// The game's settings. Instance loads them once from the data file Settings.json: the file
    /// named by the environment variable CLIENT_SETTINGS_FILE, else the one beside the program.
    /// A missing or unreadable file logs an error and leaves the defaults of the classes.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public const string FileVariable = "CLIENT_SETTINGS_FILE";
        private const string FileName = "Settings.json";

        /// <summary>
        /// A finishing animation: the killer's character type and weapon, its length (seconds),
        /// the camera's angle, where the killer stands relative to the victim, and whether the
        /// victim keeps its collision meanwhile.
        /// </summary>
        [Serializable]
        public class FinishingAnimParams
        {
            public CharacterType characterType;
            public FinishingAnimWeapon weapon;
            public float animLength = 2f;
            public float cameraAngle;
            public float distance = 1f;
            public bool collisionEnabled;

            /// <summary>
            /// The killer's place: distance in front of the victim, facing it.
            /// </summary>
            public void GetStartPosition(Transform killer, Transform victim, out Vector3 position, out Quaternion rotation)
            {
                Vector3 toKiller = killer.position - victim.position;
                toKiller.y = 0f;
                if (toKiller.sqrMagnitude < 0.0001f)
                {
                    toKiller = victim.forward;
                }

                toKiller.Normalize();
                position = victim.position + toKiller * distance;
                rotation = Quaternion.LookRotation(-toKiller);
            }
        }

        private static Settings instance;

        public int totalPlayerCount = 30;
        public int matchMakingTime = 60;
        public Vector2 playerHpProgressbarOffset;
        public Vector2 enemyHpProgressbarOffset;
        public Vector2 deathMarkerOffset;

        public ItemSettings itemSettings = new ItemSettings();
        public PlayerSettings playerSettings = new PlayerSettings();
        public StealthSettings stealthSettings = new StealthSettings();
        public KneeStateSettings kneeStateSettings = new KneeStateSettings();
        public AirdropSettings airdropSettings = new AirdropSettings();
        public ChestLootSettings chestLootSettings = new ChestLootSettings();
        public VehicleSettings vehicleSettings = new VehicleSettings();
        public ZoneSettings zoneSettings = new ZoneSettings();
        public GrenadeSettings grenadeSettings = new GrenadeSettings();
        public AudibilitySettings audibilitySettings = new AudibilitySettings();
        public BotSettings botSettings = new BotSettings();
        public CameraSettings cameraSettings = new CameraSettings();
        public FogOfWarSettings fagOfWarSettings = new FogOfWarSettings();
        public FinishingAnimSettings finishingAnimParams = new FinishingAnimSettings();
        public CharCustomizationItemsSettings charCustomizationItems = new CharCustomizationItemsSettings();
        public CharacterSettings[] characterSettings = new CharacterSettings[0];

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Load();
                }

                return instance;
            }
        }

        /// <summary>
        /// Reads the file again, for the next use of Instance.
        /// </summary>
        public static void Reload()
        {
            instance = null;
        }

        /// <summary>
        /// The settings of the character type; a type the file does not name gets empty ones.
        /// </summary>
        public CharacterSettings GetCharacterSettings(CharacterType characterType)
        {
            foreach (CharacterSettings settings in characterSettings)
            {
                if (settings != null && settings.characterType == characterType)
                {
                    return settings;
                }
            }

            return new CharacterSettings { characterType = characterType };
        }

        private static Settings Load()
        {
            string path = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, FileName);
            }

            Settings settings;
            try
            {
                settings = JsonUtility.FromJson<Settings>(File.ReadAllText(path)) ?? new Settings();
            }
            catch (Exception e)
            {
                Debug.LogError("Settings file not loaded: " + path + " (" + e.Message + ")");
                settings = new Settings();
            }

            settings.itemSettings.Init();
            settings.charCustomizationItems.Init(settings.itemSettings);
            return settings;
        }
    }
}
