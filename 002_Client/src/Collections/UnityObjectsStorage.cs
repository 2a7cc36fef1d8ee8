/*
 * Pools instances of a Unity object prefab: active objects sit in a list and released ones on a
 * stack, new actives reuse pooled objects before instantiating the prefab, and events are raised
 * on each move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Collections
{
	public class UnityObjectsStorage<T> where T : UnityEngine.Object
	{
		private Stack<T> pool = new Stack<T>();
		private List<T> activeObjects = new List<T>();
		private T prefab;

		public event Action<T> OnPlacedIntoPool;
		public event Action<T> OnActiveObjectAdded;

		public int Count => activeObjects.Count;

		public T this[int index] => activeObjects[index];

		public UnityObjectsStorage(T prefab)
		{
			SetPrefab(prefab);
		}

		public void SetPrefab(T prefab)
		{
			this.prefab = prefab;
		}

		public T AddActiveObject()
		{
			T obj = null;
			// Pooled entries that Unity reports as destroyed compare equal to null and are popped
			// past.
			while (obj == null && pool.Count > 1)
			{
				obj = pool.Pop();
			}

			if (obj == null)
			{
				obj = UnityEngine.Object.Instantiate(prefab);
			}

			activeObjects.Add(obj);
			OnActiveObjectAdded?.Invoke(obj);

			return obj;
		}

		public void SetActiveObjectsCount(int newCount)
		{
			if (newCount > Count)
			{
				for (int i = Count; i < newCount; i++)
				{
					AddActiveObject();
				}
			}

			// Shrinking removes from the end of the active list, so earlier indices stay stable.
			while (Count > newCount)
				MoveObjToPool(Count - 1);
		}

		public void MoveObjToPool(int index)
		{
			pool.Push(activeObjects[index]);
			activeObjects.RemoveAt(index);
			OnPlacedIntoPool?.Invoke(pool.Peek());
		}

		public void AddObjToPool(T obj)
		{
			// An object already in the pool is ignored, so it is never pushed twice.
			if (pool.Contains(obj))
				return;

			var index = activeObjects.IndexOf(obj);
			if (index > -1)
			{
				activeObjects.RemoveAt(index);
			}
			pool.Push(obj);
			OnPlacedIntoPool?.Invoke(obj);
		}
	}
}
