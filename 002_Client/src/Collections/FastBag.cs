/*
 * Keeps items in a growable array with no gaps: Add appends and returns the slot index, and
 * removal fills the freed slot with the last item so the used range stays contiguous.
 */
using System;
using UnityEngine;

namespace Client.Collections
{
	public class FastBag<T>
	{
		public readonly string name;
		private T[] array;

		public int Count { get; private set; }
		public T this[int index] => array[index];

		public FastBag(int capacity, string name)
		{
			array = new T[capacity];
			this.name = name;
		}

		public int Add(T item)
		{
			// When full, capacity doubles, e.g. 8 to 16, with a warning.
			if (Count == array.Length)
			{
				Debug.LogWarning($"Bag \"{name}\" array is crowded! Change array size {array.Length} -> {array.Length * 2}");
				var newArray = new T[array.Length * 2];
				Array.Copy(array, newArray, array.Length);
				array = newArray;
			}

			array[Count] = item;
			return Count++;
		}

		public bool TryReplaceByLastElement(int index)
		{
			if (Count == 1)
			{
				array[0] = default;
				Count = 0;
				return false;
			}

			--Count;
			if (index == Count)
			{
				array[index] = default;
				return false;
			}

			// Returning true tells the caller that the item formerly at the last index now lives
			// at index.
			array[index] = array[Count];
			array[Count] = default;
			return true;
		}

		public void Clear(bool clearValues = true)
		{
			if (clearValues)
			{
				for (int i = 0; i < Count; i++)
				{
					array[i] = default;
				}
			}

			Count = 0;
		}
	}
}
