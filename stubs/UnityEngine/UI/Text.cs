// Stand-in for UnityEngine.UI.Text (Unity engine): a Graphic showing a string; keeps what is set on it.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        private string value = "";

        public virtual string text
        {
            get { return value; }
            set { this.value = value ?? ""; }
        }
    }
}
