/*
 * Shows icons for the skills in a passive SkillSet on the Image children of an instantiated
 * prefab. SetSkills fills the images in order with each non-empty slot's sprite and hides the
 * rest. It then remembers the set and its Version, so repeated calls with an unchanged set do
 * nothing.
 */
using Client.Network.Lobby.Skills;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
    class PassiveSkills
    {
        Image[] images;
        Transform transform;

        SkillSet skillSet;
        int skillSetVersion;

        public PassiveSkills(Transform parent)
        {
            var prefab = Resources.Load<Transform>("Prefabs/UI/HUD/PassiveSkills");
            transform = Object.Instantiate(prefab, parent, false);
            InitImages();
        }

        public bool Enabled
        {
            get => transform.gameObject.activeSelf;
            set
            {
                // Skips SetActive when the object is already in the requested state.
                if(transform.gameObject.activeSelf == value)
                {
                    return;
                }
                transform.gameObject.SetActive(value);
            }
        }

        public void SetSkills(SkillSet passiveSkillSet)
        {
            if(!ValidateSkillSet(passiveSkillSet))
            {
                return;
            }

            // A rebuild needs a different set reference or a changed Version on the same set.
            if(skillSet == passiveSkillSet && skillSetVersion == skillSet.Version)
            {
                return;
            }

            // i counts filled images separately from slotIndex, so empty slots leave no gaps.
            // Slots [A, empty, B] fill images 0 and 1 with A and B and hide image 2.
            int i = 0;
            // Slots beyond the image count are skipped; ValidateSkillSet only logs a warning for
            // them.
            for (int slotIndex = 0; slotIndex < passiveSkillSet.SlotsCount && slotIndex < images.Length; slotIndex++)
            {
                var skill = passiveSkillSet.GetSkill(slotIndex);
                if(skill == null)
                {
                    continue;
                }

                Image image = images[i++];
                image.gameObject.SetActive(true);
                image.sprite = GetSkillSprite(skill);
            }

            while (i < images.Length)
            {
                images[i++].gameObject.SetActive(false);
            }

            skillSet = passiveSkillSet;
            skillSetVersion = skillSet.Version;
        }

        void InitImages()
        {
            // One Image per prefab child, all hidden until skills are set.
            images = new Image[transform.childCount];
            for(int i = 0; i < images.Length; i++)
            {
                images[i] = transform.GetChild(i).GetComponent<Image>();
                images[i].gameObject.SetActive(false);
            }
        }

        bool ValidateSkillSet(SkillSet skillSet)
        {
            if (skillSet == null)
            {
                Debug.LogWarning("SkillSet == null");
                return false;
            }
            if (skillSet.SlotsCount > images.Length)
            {
                Debug.LogWarning("Passive skill set has more slots than images count!");
            }
            return true;
        }

        Sprite GetSkillSprite(Skill skill)
        {
            // The sprite is looked up by the skill's Name; Resources.Load returns null when
            // nothing is found at that path.
            return Resources.Load<Sprite>("Sprites/Items/Consumables/" + skill.Name);
        }
    }
}
