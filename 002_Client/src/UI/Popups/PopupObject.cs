using UnityEngine;

namespace Client.UI.Popups
{
	/// <summary>
	/// A popup made from a prefab. The object is made on first use (Show, Hide, SetParent...),
	/// from the prefab that DownloadPrefab gives, and handed to BindGameObjects. Without a prefab
	/// there is no object and the calls do nothing.
	/// </summary>
	internal abstract class PopupObject : IPopupObject, IHierarchicalObject
	{
		private Transform root;
		private bool created;
		private float scaleFactor = 1f;

		public bool IsVisible
		{
			get { return Root != null && Root.gameObject.activeSelf; }
		}

		public void Show()
		{
			if (Root != null)
				Root.gameObject.SetActive(true);
		}

		public void Hide()
		{
			if (Root != null)
				Root.gameObject.SetActive(false);
		}

		public void SetScaleFactor(float scale)
		{
			scaleFactor = scale;
			if (Root != null)
				Root.localScale = Vector3.one * scale;
		}

		public int GetSiblingIndex()
		{
			return Root != null ? Root.GetSiblingIndex() : -1;
		}

		public void SetSiblingIndex(int index)
		{
			if (Root != null)
				Root.SetSiblingIndex(index);
		}

		public void SetParent(Transform parent)
		{
			if (Root != null)
				Root.SetParent(parent, false);
		}

		public void Destroy(float time = 0)
		{
			if (Root != null)
				Object.Destroy(Root.gameObject, time);
			root = null;
		}

		protected abstract Transform DownloadPrefab();

		protected virtual void BindGameObjects(Transform transform)
		{
			root = transform;
		}

		private Transform Root
		{
			get
			{
				if (!created)
				{
					created = true;
					var prefab = DownloadPrefab();
					if (prefab != null)
					{
						BindGameObjects(Object.Instantiate(prefab));
						root.localScale = Vector3.one * scaleFactor;
					}
				}
				return root;
			}
		}
	}
}
