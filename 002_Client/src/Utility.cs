/*
 * Shared helpers for scene objects: setting layers on a whole hierarchy, building a
 * slash-separated path of names, distance on the XZ plane and random codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using UnityEngine;

namespace Client
{
	public static class Utility
	{
		/// <summary>
		/// Sets the layer on the object and then, depth first, on all of its children.
		/// </summary>
		public static void SetLayerRecursively(GameObject obj, int layer)
		{
			obj.layer = layer;
			for (int childCount = obj.transform.childCount, i = 0; i < childCount; i++)
			{
				SetLayerRecursively(obj.transform.GetChild(i).gameObject, layer);
			}
		}

		public static void SetLayerRecursively(GameObject obj, int layer, int ignoredLayer)
		{
			SetLayerRecursively(obj, layer, new int[] { ignoredLayer });
		}

		/// <summary>
		/// An object already on an ignored layer keeps it, but its children are still visited and
		/// may change.
		/// </summary>
		public static void SetLayerRecursively(GameObject obj, int layer, int[] ignoredLayers)
		{
			if (!ignoredLayers.Contains(obj.layer))
			{
				obj.layer = layer;
			}
			for (int childCount = obj.transform.childCount, i = 0; i < childCount; i++)
			{
				SetLayerRecursively(obj.transform.GetChild(i).gameObject, layer, ignoredLayers);
			}
		}

		/// <summary>
		/// Builds the path of names from the scene root, or from just below upperTransform, down to
		/// tr. Example: tr is Root/A/B/T; with defaults the result is "Root/A/B/T", with
		/// ignoredUpperSteps 1 it is "A/B/T", and with upperTransform A it is "B/T". If
		/// upperTransform is not an ancestor, the walk goes up to the root.
		/// </summary>
		public static string GetFullPathFromTransform(Transform tr, bool addObjectName = true, int ignoredUpperSteps = 0, Transform upperTransform = null)
		{
			List<string> path = new List<string>();

			var t = tr.parent;
			if (upperTransform != null && t == upperTransform)
			{
				t = null;
			}

			while (t != null)
			{
				path.Insert(0, t.name);
				t = t.parent;
				if (upperTransform != null && t == upperTransform)
				{
					t = null;
				}
			}

			// Steps are dropped from the root end and clamped, so asking for too many leaves only
			// the object name.
			var droppedCount = Mathf.Clamp(ignoredUpperSteps, 0, path.Count);

			path.RemoveRange(0, droppedCount);

			string result = "";
			for (int i = 0; i < path.Count; ++i)
			{
				result += path[i];
				if (i + 1 < path.Count)
				{
					result += "/";
				}
			}
			if (addObjectName)
			{
				// Avoids a leading slash when no ancestors are left.
				if (result.Length > 0)
				{
					result += "/";
				}
				result += tr.name;
			}
			return result;
		}

		public static float DistanceXZ(Vector3 first, Vector3 second)
		{
			// Ignores height: (0,5,0) and (3,-2,4) are 5 apart.
			return Vector2.Distance(new Vector2(first.x, first.z), new Vector2(second.x, second.z));
		}

		public static string RandomString(int length)
		{
			// Each character is drawn on its own from the 36 uppercase letters and digits; length
			// 0 gives an empty string, and a negative length makes Enumerable.Repeat throw.
			return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length).Select(s => s[Random.Range(0, s.Length)]).ToArray());
		}
	}
}
