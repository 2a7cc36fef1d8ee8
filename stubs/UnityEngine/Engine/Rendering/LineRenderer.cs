// Stand-in for UnityEngine.LineRenderer (Unity engine): draws nothing here; keeps its points and end colours.
// positionCount resizes the point list (new points at the origin) and SetPositions copies as many points
// as the count allows.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, Math.Max(0, value)); }
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) throw new ArgumentNullException(nameof(positions));
            Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
        }
    }
}
