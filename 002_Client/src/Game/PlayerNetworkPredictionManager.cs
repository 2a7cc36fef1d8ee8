using System.Collections.Generic;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Moves the avatars of other players from their state packets: each packet gives where the
    /// avatar was at a server time and how it moved; Update puts the avatar where that motion
    /// leads now (no further than MaxExtrapolation seconds ahead), blending towards it, and sets
    /// its direction, buttons and stealth.
    /// </summary>
    internal class PlayerNetworkPredictionManager
    {
        private const float MaxExtrapolation = 0.5f;
        private const float BlendSpeed = 10f;
        private const float SnapDistance = 5f;

        private class NetworkData
        {
            public float time;
            public Vector3 position;
            public Vector3 direction;
            public Vector3 velocity;
            public Buttons buttons;
            public bool hidden;
        }

        private readonly GameManager gameManager;
        private readonly Dictionary<int, NetworkData> data = new Dictionary<int, NetworkData>();

        internal PlayerNetworkPredictionManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal void UpdateAvatarNetworkData(int avatarId, float time, Vector3 position, Vector3 direction,
            Vector3 velocity, Buttons buttons, AvatarController.State state, bool hidden)
        {
            NetworkData entry;
            if (!data.TryGetValue(avatarId, out entry))
            {
                entry = new NetworkData();
                data[avatarId] = entry;
            }
            else if (time < entry.time)
            {
                return;
            }

            entry.time = time;
            entry.position = position;
            entry.direction = direction;
            entry.velocity = velocity;
            entry.buttons = buttons;
            entry.hidden = hidden;
        }

        /// <summary>
        /// Where the avatar is predicted to be now, or false when no packet came for it.
        /// </summary>
        internal bool TryPredictPosition(int avatarId, out Vector3 position)
        {
            NetworkData entry;
            if (!data.TryGetValue(avatarId, out entry))
            {
                position = Vector3.zero;
                return false;
            }

            float ahead = Mathf.Clamp(gameManager.GameTime - entry.time, 0f, MaxExtrapolation);
            position = entry.position + entry.velocity * ahead;
            return true;
        }

        internal void Update()
        {
            foreach (KeyValuePair<int, NetworkData> pair in data)
            {
                AvatarController avatar = gameManager.AvatarManager.GetAvatar(pair.Key);
                if (avatar == null || avatar.isLocalAvatar || avatar.CurrentState == AvatarController.State.Dead)
                {
                    continue;
                }

                Vector3 target;
                TryPredictPosition(pair.Key, out target);
                Transform transform = avatar.character.transform;
                transform.position = (target - transform.position).sqrMagnitude > SnapDistance * SnapDistance
                    ? target
                    : Vector3.Lerp(transform.position, target, Mathf.Clamp01(BlendSpeed * Time.deltaTime));
                avatar.NetworkVelocity = pair.Value.velocity;
                avatar.Velocity = pair.Value.velocity;
                avatar.WishDirection = pair.Value.direction;
                avatar.Buttons = pair.Value.buttons;
                avatar.SetRemoteStealthMode(pair.Value.hidden);
            }
        }
    }
}
