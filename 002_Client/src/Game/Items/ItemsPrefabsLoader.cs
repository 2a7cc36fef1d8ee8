/*
 * Instantiates an item's visual from a prefab in a folder for its slot and adds a loot ring effect
 * for its rarity. The object is placed on the Item layer and renamed to the trimmed name.
 */
using UnityEngine;
using Client.MonoBehaviours;
using Client.UI;

namespace Client.Game.Items
{
    class ItemsPrefabsLoader
    {
        private readonly int itemLayer = LayerMask.NameToLayer("Item");

        public GameObject LoadAndInstantiate(string name, SlotType slot, Rarity rarity)
        {
            // The name is cut at the first underscore, so "Sword_2" becomes "Sword"; a leading
            // underscore keeps the whole name.
            int pos = name.IndexOf('_');
            if (pos > 0) name = name.Substring(0, pos);

            var gameItemPrefab = Resources.Load<GameObject>(string.Format("{0}/{1}/{2}", ResourcesInfo.itemsPrefabsPath, slot, name));
            // A missing prefab yields an empty GameObject that still gets the ring and layer.
            GameObject gameObject = gameItemPrefab == null ? new GameObject() : Object.Instantiate(gameItemPrefab);
            gameObject.name = name;
            gameObject.layer = itemLayer;
            var effect = Object.Instantiate(Resources.Load<Transform>("Prefabs/Effects/LootRing/" + rarity), gameObject.transform);
            effect.transform.position += new Vector3(0, 0.1f, 0);
            var item = gameObject.GetComponent<Item>();
            if (item != null)
            {
                item.ResetParticleMaterial(); // Material can be change after deactivate, so need to reset it;
                item.SetRarity(rarity);
            }
            return gameObject;
        }
    }
}
