/*
 * Serializable wrapper around an array of CharacterInfo entries.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public struct _CharactersInfo
    {
        public CharacterInfo[] data;
    }
}
