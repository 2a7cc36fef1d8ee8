/*
 * Snapshot of the play zone: the previous, current and next circles as a center and radius, plus
 * state, remaining time, damage and index.
 */
using UnityEngine;

namespace Client.Game.Zone
{
    internal struct ZoneEntry
    {
        public Vector2 center;
        public float radius;
    }

    internal struct ZoneInfo
    {
        public ZoneEntry prevZone;
        public ZoneEntry curZone;
        public ZoneEntry nextZone;
        public ZoneState state;
        public float remainingTime;
        public int damage;

        public int index;
    }
}
