/*
 * Wraps a Button that has two child objects, "Enabled" and "Disabled", and shows one of them at a
 * time to mark whether the button is selected.
 */
namespace Client.MainMenu.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    internal class SelectionButton
    {
        private GameObject enabledObj;
        private GameObject disabledObj;
        public Button button;

        public SelectionButton(Transform transform)
        {
            this.button = transform.GetComponent<Button>();
            enabledObj = transform.Find("Enabled").gameObject;
            disabledObj = transform.Find("Disabled").gameObject;
        }

        public bool Enabled
        {
            // Only the Enabled child is read; the setter keeps the Disabled child in the opposite
            // state.
            get
            {
                return enabledObj.activeSelf;
            }

            set
            {
                enabledObj.SetActive(value);
                disabledObj.SetActive(!value);
            }
        }
    }
}
