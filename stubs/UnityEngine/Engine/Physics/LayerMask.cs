// Stand-in for UnityEngine.LayerMask (Unity engine): a set of layers as bits. Layer names come from a plain
// table: the engine's built-in layers and the project's own (Player, PlayerHitCollider, LaserHitCollider,
// Bounding, Shield, Item, Vehicle, VehicleBody from 8 on). An unknown name is -1 and adds no bit.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] layerNames = new string[32];

        static LayerMask()
        {
            string[] table =
            {
                "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
                "Player", "PlayerHitCollider", "LaserHitCollider", "Bounding", "Shield", "Item", "Vehicle", "VehicleBody"
            };
            Array.Copy(table, layerNames, table.Length);
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < layerNames.Length; i++)
                if (layerNames[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int result = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) result |= 1 << layer;
            }
            return result;
        }
    }
}
