// Stand-in for UnityEngine.RectTransform (Unity engine): a Transform of a UI rectangle. Its rect is
// computed from the anchors, the size delta and the parent's rect; anchoredPosition is the pivot's place
// relative to the anchors (kept when anchors or pivot change).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { Vector2 ap = anchoredPosition; anchorMinValue = value; anchoredPosition = ap; }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { Vector2 ap = anchoredPosition; anchorMaxValue = value; anchoredPosition = ap; }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { Vector2 ap = anchoredPosition; pivotValue = value; anchoredPosition = ap; }
        }

        private Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        /// <summary>The point in the parent's space that anchoredPosition is measured from.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                Rect pr = p.rect;
                return new Vector2(
                    pr.x + pr.width * Mathf.Lerp(anchorMinValue.x, anchorMaxValue.x, pivotValue.x),
                    pr.y + pr.height * Mathf.Lerp(anchorMinValue.y, anchorMaxValue.y, pivotValue.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = AnchorReference;
                return new Vector2(localPosition.x - r.x, localPosition.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference;
                localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = ps.x * (anchorMaxValue.x - anchorMinValue.x) + sizeDelta.x;
                float h = ps.y * (anchorMaxValue.y - anchorMinValue.y) + sizeDelta.y;
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize;
            Vector2 sd = sizeDelta;
            if (axis == Axis.Horizontal) sd.x = size - ps.x * (anchorMaxValue.x - anchorMinValue.x);
            else sd.y = size - ps.y * (anchorMaxValue.y - anchorMinValue.y);
            sizeDelta = sd;
        }

        /// <summary>
        /// A null or short array throws here; Unity logs an error and returns instead.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal override void CopyLocalValues(Transform other)
        {
            base.CopyLocalValues(other);
            if (other is RectTransform r)
            {
                anchorMinValue = r.anchorMinValue;
                anchorMaxValue = r.anchorMaxValue;
                pivotValue = r.pivotValue;
                sizeDelta = r.sizeDelta;
            }
        }
    }
}
