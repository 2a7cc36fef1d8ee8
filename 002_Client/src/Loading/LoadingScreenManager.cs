/*
 * Builds a loading overlay from a prefab under a given parent and picks a child screen that
 * matches the game type. If no such screen exists, it shows one random child of the "Default"
 * screen instead. Multiplayer screens also fill three skill slots. Show does nothing while an
 * overlay exists, so Hide must run before it can be rebuilt. Progress needs Show first because the
 * bar is placed under the overlay root.
 */
using Client.Network.Lobby.Skills;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Client.Loading
{
    class LoadingScreenManager
    {
        /// <summary>
        /// Instance of the loading canvas prefab, or null when hidden; Show and Hide both use it to
        /// tell whether an overlay is up.
        /// </summary>
        private GameObject root;
        private Transform progress;

        internal void Show(Transform parent, Main.GameType gameType, SkillSet skillSet = null)
        {
            if (root != null)
            {
                return;
            }

            var prefab = Resources.Load<GameObject>("Prefabs/Loading/LoadingCanvas");
            root = UnityEngine.Object.Instantiate(prefab, parent);

            // The lookup uses the enum's name, so Tutorial looks for a child called "Tutorial".
            var screen = root.transform.Find(gameType.ToString());
            if (!screen)
            {
                screen = root.transform.Find("Default");
                // Random.Range with ints excludes the upper bound, so with 4 children idx is 0..3
                // and exactly one child stays active.
                var idx = UnityEngine.Random.Range(0, screen.childCount);
                for (int i = 0; i < screen.childCount; ++i)
                {
                    screen.GetChild(i).gameObject.SetActive(i == idx);
                }
            }

            if (gameType == Main.GameType.Multiplayer)
            {
                var skillSlots = new Client.MainMenu.UI.PassiveSkills.SkillSlot[3];
                skillSlots[0] = screen.Find<Client.MainMenu.UI.PassiveSkills.SkillSlot>("SkillSlot1");
                skillSlots[1] = screen.Find<Client.MainMenu.UI.PassiveSkills.SkillSlot>("SkillSlot2");
                skillSlots[2] = screen.Find<Client.MainMenu.UI.PassiveSkills.SkillSlot>("SkillSlot3");
                int i = 0;
                if (skillSet != null)
                {
                    // Slots are filled in order through i, which also counts the filled slots for
                    // the caption check below.
                    for (var slotIndex = 0; slotIndex < SkillSet.DefaultSlotsCount; ++slotIndex)
                    {
                        var skill = skillSet.GetSkill(slotIndex);
                        var slot = skillSlots[i++];
                        slot.SetSkill(skill);
                        slot.gameObject.SetActive(true);
                    }
                }
                else
                {
                    for (var idx = 0; idx < skillSlots.Length; ++idx)
                    {
                        skillSlots[idx].gameObject.SetActive(false);
                    }
                }
                // The "SkillsText" caption shows only if at least one slot was filled; with no
                // skill set, i stays 0 and it is hidden.
                screen.Find("SkillsText").gameObject.SetActive(i > 0);
            }
            screen.gameObject.SetActive(true);
        }

        internal void Hide()
        {
            if (root)
            {
                // Destroying the root also removes the progress bar under it, so the next Progress
                // call finds it gone and rebuilds it.
                UnityEngine.Object.Destroy(root);
                root = null;
            }
        }

        /// <summary>
        /// Scales the bar on x only, so 0.5 draws it at half width; the value is not clamped.
        /// </summary>
        internal void Progress(float value)
        {
            if (!progress)
            {
                var progressBarPrefab = Resources.Load<Transform>("Prefabs/Loading/ProgressBar");
                var progressBarObject = UnityEngine.Object.Instantiate(progressBarPrefab, root.transform);
                progress = progressBarObject.Find("Progress");
            }

            progress.localScale = new Vector3(value, 1, 1);
        }
    }
}
