/*
 * Draws a level badge: the level number, a character icon chosen by character type, a background
 * chosen by level band, and a label backing that changes at level 25. Set runs these four steps in
 * turn. Several steps skip themselves, some logging a warning, when the label, icon, array or slot
 * they need is missing, so a partly set-up badge still shows what it can.
 */
using System;
using Client.Game;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Level
{
    public class LevelObject : MonoBehaviour
    {
        /// <summary>
        /// Indexed by the numeric value of CharacterType; by default it has one slot per enum
        /// member.
        /// </summary>
        [SerializeField, Header("0 - BigGuy icon"), Header("1 - SpecialForce icon"), Header("2 - Scout icon"), Header("3 - Bandit icon (ignored)")] private Sprite[] characterSprites = new Sprite[Enum.GetValues(typeof(CharacterType)).Length];
        [SerializeField, Header("0 - sprite for level 1-4"), Header("1 - sprite for level 5-9"), Header("2 - sprite for level 10-14"), Header("3 - sprite for level 15-19"), Header("4 - sprite for level 20-24"), Header("5 - sprite for level 25-29")] private Sprite[] characterBgSprites = new Sprite[5];
        [SerializeField, Header("0 - sprite for level 1-24"), Header("1 - sprite for level 25")] private Sprite[] levelLabelSprites = new Sprite[2];

        [SerializeField] private SpriteIcon characterIcon;
        [SerializeField] private SpriteIcon bgIcon;
        
        [SerializeField] private Image levelLabelBg;

        private ITextMeshProUGUIAdapter levelLabel;

        public void Set(CharacterType characterType, int level)
        {
            SetLevelLabel(level);
            SetLevelSprite(characterType);
            SetBgSprite(level);
            SetLabelBg(level);
        }

        private void Awake()
        {
            FindLabel();
        }

        private void FindLabel()
        {
            // Found by child name; if there is no child called LevelText, the number is never
            // written.
            var labelTransform = transform.Find("LevelText");
            if (labelTransform)
            {
                levelLabel = labelTransform.GetComponent<ITextMeshProUGUIAdapter>();
            }
        }
        
        private void SetLevelLabel(int level)
        {
            if (levelLabel == null) { return; }
            levelLabel.Text = level.ToString();
        }

        private void SetLevelSprite(CharacterType characterType)
        {
            if (characterIcon == null) { return; }

            int charType = (int)characterType;
            // A character type past the end of the array logs a warning and leaves the icon
            // unchanged.
            if (characterSprites.Length <= charType)
            {
                Debug.LogWarning($"Sprite for {characterType} doesn't set");
                return;
            }
            
            Sprite sprite = characterSprites[(int)characterType];
            characterIcon.SetSprite(sprite);
        }

        private void SetBgSprite(int level)
        {
            if (characterBgSprites == null) { return; }
            // Integer division makes bands of five: levels 1–4 use index 0, 5–9 use index 1, and
            // level 12 uses index 2. An index past the array end logs a warning and keeps the
            // current background.
            int bgSpritesIndex = level / 5;
            if (characterBgSprites.Length <= bgSpritesIndex)
            {
                Debug.LogWarning($"Sprite for level bg {level} doesn't set");
                return;
            }
            
            bgIcon.SetSprite(characterBgSprites[bgSpritesIndex]);
        }

        private void SetLabelBg(int level)
        {
            if (!levelLabelBg) { return; }

            // Levels below 25 use the first backing and 25 and above use the second; a missing
            // entry leaves the existing sprite in place.
            var index = level < 25 ? 0 : 1;
            if (levelLabelSprites == null || levelLabelSprites.Length <= index || levelLabelSprites[index] == null) { return; }
            
            levelLabelBg.sprite = levelLabelSprites[index];
        }
    }
}
