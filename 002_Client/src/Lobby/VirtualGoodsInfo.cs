using System;
using System.Collections.Generic;

namespace Client.Lobby
{
    /// <summary>
    /// The virtual goods the player holds, by short code, as the server sends them. Version
    /// changes with every update so that views can tell when to rebuild.
    /// </summary>
    public class VirtualGoodsInfo
    {
        private readonly Dictionary<string, VirtualGoodInfo> goods = new Dictionary<string, VirtualGoodInfo>();

        public int Version { get; private set; }

        /// <summary>
        /// Replaces the held goods; each one is marked initialized.
        /// </summary>
        public void Set(VirtualGoodInfo[] virtualGoods)
        {
            goods.Clear();
            foreach (var good in virtualGoods)
            {
                var info = good;
                info.initialized = true;
                goods[info.name] = info;
            }
            Version++;
        }

        /// <summary>
        /// A code that is not held gives an uninitialized info with that name.
        /// </summary>
        public VirtualGoodInfo GetVirtualGoodInfo(string name)
        {
            VirtualGoodInfo info;
            if (name != null && goods.TryGetValue(name, out info))
                return info;
            return new VirtualGoodInfo { name = name };
        }
    }
}
