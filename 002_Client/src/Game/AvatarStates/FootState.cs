/*
 * Byte-sized stance of an avatar's feet: normal or crouching.
 */
using Client.Utils;

namespace Client.Game.AvatarStates
{
    enum FootState : byte
    {
        Normal,
        Crouch
    }
}
