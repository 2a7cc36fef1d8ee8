/*
 * Hierarchy operations: sibling index, reparenting, and destruction with an optional delay that
 * defaults to 0.
 */
using UnityEngine;

namespace Client.UI.Popups {
    internal interface IHierarchicalObject {
        int  GetSiblingIndex();
        void SetSiblingIndex(int index);
        void SetParent(Transform parent);
        void Destroy(float time = 0);
    }
}
