// Stand-in for UnityEngine.UI.Slider (Unity engine): a value kept between minValue and maxValue.
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        private float minimum;
        private float maximum = 1f;
        private float current;

        public float minValue
        {
            get { return minimum; }
            set { minimum = value; current = Mathf.Clamp(current, minimum, maximum); }
        }

        public float maxValue
        {
            get { return maximum; }
            set { maximum = value; current = Mathf.Clamp(current, minimum, maximum); }
        }

        public float value
        {
            get { return current; }
            // Unlike Unity's Slider, setting the value here raises no change event.
            set { current = Mathf.Clamp(value, minimum, maximum); }
        }
    }
}
