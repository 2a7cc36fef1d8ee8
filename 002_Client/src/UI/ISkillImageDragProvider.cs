/*
 * Receives the start, move and stop of a skill image drag, each call carrying a Vector2 position
 * and the skill.
 */
using UnityEngine;
using Client.Network.Lobby.Skills;

namespace Client.UI {
    public interface ISkillImageDragProvider {
        void OnImageDragStart(Vector2 pos, Skill skill);

        void OnImageDrag(Vector2 pos, Skill skill);

        void OnImageDragStop(Vector2 pos, Skill skill);
    }
}
