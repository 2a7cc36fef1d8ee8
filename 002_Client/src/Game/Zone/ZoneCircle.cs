/*
 * Draws the current zone and the next zone as closed rings of 65 points each, shifted by the map
 * offset. The constructor looks up the two line renderers by name once. After that, each Update
 * fills both point arrays from the ZoneInfo and hands them to the renderers. A ring whose renderer
 * was not found still has its points computed but is not drawn. The point arrays are reused on
 * every call.
 */
using UnityEngine;

namespace Client.Game.Zone
{
    /// <summary>
    /// Draws the current zone's border and the next (safe) zone's on the ground with the scene's
    /// line renderers "ZoneCircle/Current" and "ZoneCircle/Next"; without them it draws nothing.
    /// </summary>
    internal class ZoneCircle
    {
        private const int Segments = 64;
        private const float Height = 0.2f;

        private readonly Vector3 mapOffset;
        private readonly LineRenderer currentLine;
        private readonly LineRenderer nextLine;
        /// <summary>
        /// The extra point repeats the first: i = 64 gives an angle of 2π, the same point as i = 0,
        /// which closes the ring.
        /// </summary>
        private readonly Vector3[] currentPoints = new Vector3[Segments + 1];
        private readonly Vector3[] nextPoints = new Vector3[Segments + 1];

        internal ZoneCircle(GameManager gameManager)
        {
            // The offset is read once here, so a later change to MapOffset does not move the
            // rings.
            mapOffset = gameManager.MapOffset;
            GameObject root = GameObject.Find("ZoneCircle");
            if (root != null)
            {
                Transform current = root.transform.Find("Current");
                Transform next = root.transform.Find("Next");
                currentLine = current != null ? current.GetComponent<LineRenderer>() : null;
                nextLine = next != null ? next.GetComponent<LineRenderer>() : null;
            }
        }

        internal void Update(ZoneInfo zoneInfo)
        {
            Fill(currentPoints, zoneInfo.curZone);
            Fill(nextPoints, zoneInfo.nextZone);
            Draw(currentLine, currentPoints);
            Draw(nextLine, nextPoints);
        }

        private void Fill(Vector3[] points, ZoneEntry zone)
        {
            for (int i = 0; i <= Segments; i++)
            {
                float angle = i * Mathf.PI * 2f / Segments;
                // The zone centre's y is used as world z. For example, with centre (10, 20),
                // radius 5 and zero offset, i = 0 gives (15, 0.2, 20) and i = 16 (angle π/2) gives
                // (10, 0.2, 25).
                points[i] = new Vector3(
                    zone.center.x + mapOffset.x + Mathf.Cos(angle) * zone.radius,
                    Height,
                    zone.center.y + mapOffset.z + Mathf.Sin(angle) * zone.radius);
            }
        }

        private static void Draw(LineRenderer line, Vector3[] points)
        {
            if (line == null)
            {
                return;
            }

            line.positionCount = points.Length;
            line.SetPositions(points);
        }
    }
}
