using System;
using Client.Game;
using Client.Game.Items;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// A character type's own attributes (health, armour, speed...), given as the base values of
    /// an item that every avatar of the type holds.
    /// </summary>
    [Serializable]
    public class CharacterSettings
    {
        public CharacterType characterType;
        public ItemFields passiveAbilityFields = new ItemFields();

        [NonSerialized] private ItemData passive;

        public ItemData passiveAbilities
        {
            get
            {
                if (passive == null)
                {
                    passive = ItemSettings.CreateItem("Item", passiveAbilityFields);
                }

                return passive;
            }
        }
    }
}
