using System.Collections.Generic;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Puts skins on characters a few at a time: RequestCreate and RequestReplace queue a skin
    /// for a character's root (or a ragdoll's), Update (called every frame by Main) loads the
    /// skin's mesh prefab and puts it under the root. A skin that does not load leaves the
    /// character as it is.
    /// </summary>
    internal static class CharacterSkinnedMeshCreator
    {
        internal const string SkinsPath = "Prefabs/Characters/Skins/";

        /// <summary>
        /// How many queued skins Update creates a frame.
        /// </summary>
        private const int CreatesPerFrame = 2;

        /// <summary>
        /// A queued skin request: the handle that RequestReplace takes.
        /// </summary>
        internal interface ISkinnedMeshCreateOperation
        {
        }

        private class Operation : ISkinnedMeshCreateOperation
        {
            public Transform root;
            public string skinName;
            public bool isDone;
            public GameObject mesh;
        }

        private static readonly Queue<Operation> pending = new Queue<Operation>();

        internal static ISkinnedMeshCreateOperation RequestCreate(Transform root, string skinName, bool isRagdoll)
        {
            var operation = new Operation { root = root, skinName = skinName };
            pending.Enqueue(operation);
            return operation;
        }

        /// <summary>
        /// Replaces the skin of an earlier request with another one.
        /// </summary>
        internal static void RequestReplace(ISkinnedMeshCreateOperation operation, string skinName, bool isRagdoll)
        {
            var op = operation as Operation;
            if (op == null || (op.isDone && op.skinName == skinName))
            {
                return;
            }

            op.skinName = skinName;
            if (op.isDone)
            {
                op.isDone = false;
                pending.Enqueue(op);
            }
        }

        internal static void Update()
        {
            for (int i = 0; i < CreatesPerFrame && pending.Count > 0; i++)
            {
                Create(pending.Dequeue());
            }
        }

        private static void Create(Operation operation)
        {
            operation.isDone = true;
            if (operation.root == null)
            {
                return;
            }

            GameObject prefab = Resources.Load<GameObject>(SkinsPath + operation.skinName);
            if (prefab == null)
            {
                Debug.LogWarning("No skin " + operation.skinName);
                return;
            }

            if (operation.mesh != null)
            {
                Object.Destroy(operation.mesh);
            }

            operation.mesh = Object.Instantiate(prefab, operation.root, false);
            operation.mesh.name = operation.skinName;
        }
    }
}
