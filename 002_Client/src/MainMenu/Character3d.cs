using Client.Game;
using UnityEngine;

namespace Client.MainMenu
{
    /// <summary>
    /// The 3D character standing in the menu scene: the current character in its skin, posed for
    /// inspection, as unlocked, or ready for the match while a search runs.
    /// </summary>
    internal class Character3d
    {
        private const string skinsPath = "Prefabs/Characters/Skins/";

        private readonly Transform root;
        private GameObject model;
        private Animator animator;
        private CharacterType characterType;
        private string skinName;
        private bool unlocked;
        private bool matchSearching;

        public bool Enabled { get; private set; }

        public Character3d(Transform root)
        {
            this.root = root;
            Enabled = root.gameObject.activeSelf;
        }

        /// <summary>
        /// Shows the character in the named skin. A character that is not unlocked is shown in the
        /// inspection pose. Setting what is already shown does nothing.
        /// </summary>
        public void SetCharacterType(CharacterType characterType, bool unlocked, string skinName)
        {
            if (model != null && this.characterType == characterType && this.skinName == skinName && this.unlocked == unlocked)
                return;

            this.characterType = characterType;
            this.unlocked = unlocked;
            if (model == null || this.skinName != skinName)
            {
                this.skinName = skinName;
                LoadModel();
            }
            ApplyPose();
        }

        public void Show()
        {
            Enabled = true;
            root.gameObject.SetActive(true);
        }

        public void Hide()
        {
            Enabled = false;
            root.gameObject.SetActive(false);
        }

        public void SetMatchSearchingPose()
        {
            matchSearching = true;
            ApplyPose();
        }

        public void CancelMatchSearchingPose()
        {
            matchSearching = false;
            ApplyPose();
        }

        internal void Update()
        {
            // The model turns back toward the camera after the player has spun it.
            if (model != null && Enabled)
                model.transform.localRotation = Quaternion.Slerp(model.transform.localRotation, Quaternion.identity, Time.deltaTime * 2f);
        }

        private void LoadModel()
        {
            if (model != null)
                Object.Destroy(model);
            model = null;
            animator = null;

            GameObject prefab = Resources.Load<GameObject>(skinsPath + skinName);
            if (prefab == null)
            {
                Debug.LogWarning("Character skin not found: " + skinsPath + skinName);
                return;
            }
            model = Object.Instantiate(prefab, root, false);
            animator = model.GetComponent<Animator>();
        }

        private void ApplyPose()
        {
            AnimationPose pose;
            if (matchSearching)
                pose = AnimationPose.Preparation;
            else
                pose = unlocked ? AnimationPose.Unlocked : AnimationPose.Inspection;

            if (animator != null)
                animator.SetTrigger(pose.ToString());
        }
    }
}
