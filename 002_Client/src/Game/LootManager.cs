using System.Collections.Generic;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The loot lying on the map, by instance id: what it is, where, and its object. Dropped
    /// loot can fly to its place on an arc; the local player's pickup targets are the instances
    /// near it, nearest first.
    /// </summary>
    internal class LootManager
    {
        /// <summary>
        /// One piece of loot.
        /// </summary>
        internal class ItemInstance
        {
            public int instanceId;
            public int itemId;
            public int count = 1;
            public ItemData itemData;
            public Vector3 position;
            public GameObject gameObject;
            public Item item;
        }

        /// <summary>
        /// A piece of loot the local player can pick up, and how far it is.
        /// </summary>
        internal class PickupTarget
        {
            public ItemInstance itemInstance;
            public float distance;
        }

        /// <summary>
        /// A drop flying on its arc.
        /// </summary>
        private class Flight
        {
            public ItemInstance instance;
            public Vector3 from;
            public float startTime;
        }

        private const float FlightTime = 0.6f;
        private const float FlightHeight = 1.5f;
        private const float FlightDistance = 1.5f;

        internal readonly Dictionary<int, ItemInstance> items = new Dictionary<int, ItemInstance>();
        internal readonly List<PickupTarget> pickupTargets = new List<PickupTarget>();

        /// <summary>
        /// The next free number for this client's own drops (the instance id is the client's id
        /// times 500 plus it).
        /// </summary>
        internal int instanceOffset;

        private readonly GameManager gameManager;
        private readonly ItemsPrefabsLoader prefabsLoader = new ItemsPrefabsLoader();
        private readonly List<Flight> flights = new List<Flight>();

        internal LootManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// Whether a weapon picked up with both weapon slots full replaces the weapon shown on
        /// the left (else the one on the right), as the HUD's slot buttons choose.
        /// </summary>
        internal bool PickupSlotLeft { get; private set; }

        /// <summary>
        /// Puts an item on the ground (or moves the instance if it is there already).
        /// </summary>
        internal ItemInstance SetItem(int instanceId, int itemId, Vector3 position)
        {
            ItemInstance instance;
            if (items.TryGetValue(instanceId, out instance) && instance.itemId != itemId)
            {
                RemoveLootInstance(instanceId);
                instance = null;
            }

            if (instance == null)
            {
                ItemData data = Settings.Instance.itemSettings.GetItem(itemId);
                instance = new ItemInstance
                {
                    instanceId = instanceId,
                    itemId = itemId,
                    itemData = data,
                    gameObject = CreateObject(data)
                };
                instance.item = instance.gameObject.GetComponent<Item>();
                items[instanceId] = instance;
            }

            instance.position = position;
            instance.gameObject.transform.position = position;
            return instance;
        }

        internal ItemInstance GetLootInstance(int instanceId)
        {
            ItemInstance instance;
            return items.TryGetValue(instanceId, out instance) ? instance : null;
        }

        internal void RemoveLootInstance(int instanceId)
        {
            ItemInstance instance;
            if (!items.TryGetValue(instanceId, out instance))
            {
                return;
            }

            items.Remove(instanceId);
            flights.RemoveAll(f => f.instance == instance);
            pickupTargets.RemoveAll(t => t.itemInstance == instance);
            if (instance.gameObject != null)
            {
                Object.Destroy(instance.gameObject);
            }
        }

        /// <summary>
        /// Makes a drop fly from where it was set to a point a little ahead, on an arc.
        /// </summary>
        internal void ApplyParabolicTrajectory(int instanceId)
        {
            ItemInstance instance = GetLootInstance(instanceId);
            if (instance == null)
            {
                return;
            }

            float angle = (instanceId * 137.5f) % 360f;
            Vector3 from = instance.position;
            instance.position = from + Quaternion.Euler(0f, angle, 0f) * Vector3.forward * FlightDistance;
            flights.Add(new Flight { instance = instance, from = from, startTime = Time.time });
        }

        /// <summary>
        /// The easy game's starting loot: the items of the easy mode settings, around the spawn
        /// points of the chosen zone ("EasyModeLootPoints/Zone{zoneId}" in the scene).
        /// </summary>
        internal void SetEasyModeItems(int zoneId)
        {
            GameObject root = GameObject.Find("EasyModeLootPoints/Zone" + zoneId);
            int[] easyItems = Settings.Instance.itemSettings.easyModeItems;
            if (root == null || easyItems == null)
            {
                return;
            }

            Transform points = root.transform;
            for (int i = 0; i < easyItems.Length && points.childCount > 0; i++)
            {
                int instanceId = gameManager.LocalClientId * 500 + instanceOffset++;
                SetItem(instanceId, easyItems[i], points.GetChild(i % points.childCount).position);
            }
        }

        /// <summary>
        /// Fills pickupTargets with the loot within radius of the point, nearest first.
        /// </summary>
        internal void FindNearestItemInstances(Vector3 center, float radius)
        {
            pickupTargets.Clear();
            float radiusSqr = radius * radius;
            foreach (ItemInstance instance in items.Values)
            {
                float distance = (instance.position - center).sqrMagnitude;
                if (distance <= radiusSqr)
                {
                    pickupTargets.Add(new PickupTarget { itemInstance = instance, distance = Mathf.Sqrt(distance) });
                }
            }

            pickupTargets.Sort((a, b) => a.distance.CompareTo(b.distance));
        }

        internal void ClearPickupTargets()
        {
            pickupTargets.Clear();
        }

        internal void SetPickupSlot(bool left)
        {
            PickupSlotLeft = left;
        }

        /// <summary>
        /// Moves the flying drops along their arcs.
        /// </summary>
        internal void Update()
        {
            for (int i = flights.Count - 1; i >= 0; i--)
            {
                Flight flight = flights[i];
                float t = Mathf.Clamp01((Time.time - flight.startTime) / FlightTime);
                Vector3 position = Vector3.Lerp(flight.from, flight.instance.position, t);
                position.y += FlightHeight * 4f * t * (1f - t);
                if (flight.instance.gameObject != null)
                {
                    flight.instance.gameObject.transform.position = position;
                }

                if (t >= 1f)
                {
                    flights.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The item's object: its prefab with its rarity ring, or a bare object named as the item
        /// when the ring is not there.
        /// </summary>
        private GameObject CreateObject(ItemData data)
        {
            string itemName = data != null ? data.name : "Item";
            if (data != null && Resources.Load<Transform>("Prefabs/Effects/LootRing/" + data.rarity) != null)
            {
                return prefabsLoader.LoadAndInstantiate(itemName, data.slot, data.rarity);
            }

            var gameObject = new GameObject(itemName);
            gameObject.layer = LayerMask.NameToLayer("Item");
            return gameObject;
        }
    }
}
