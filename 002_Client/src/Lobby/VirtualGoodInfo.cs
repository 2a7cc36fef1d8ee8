/*
 * Serializable virtual good: name, amount owned, hard and soft currency costs, and an initialized
 * flag.
 */
using System;

namespace Client.Lobby
{
    [Serializable]
    public struct VirtualGoodInfo
    {
        public string name;
        
        public int possessionAmount;
        
        public int hardCurrencyCost;
        public int softCurrencyCost;
        
        public bool initialized;
    }
}
