/*
 * Internal contract for a view that selects one of its items by integer index.
 */
using System;
using Object = UnityEngine.Object;
using Client.UI;

namespace Client.MainMenu.UI {
    internal interface ILeaderboardSelectView {
        void Select(int index);
    }
}
