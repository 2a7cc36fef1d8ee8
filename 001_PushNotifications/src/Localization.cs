/*
 * Swaps a TextMeshPro or legacy UI Text's text, used as a lookup key, for its localized value once
 * on Awake; a missing key leaves the text unchanged and logs a warning.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Client;

public class Localization : MonoBehaviour {
    /// <summary>
    /// Serialized, so Instantiate copies it and clones of a localized object keep their text.
    /// </summary>
    [SerializeField, HideInInspector]
    private bool alreadyLocalized;

    private void Awake() {
        if(alreadyLocalized) {
            return;
        }
        alreadyLocalized = true;
        var textMesh = GetComponent<TextMeshProUGUI>();
        if(textMesh != null) {
            textMesh.text = GetLocalizedValue(textMesh.text);
            // This early return skips Destroy, so the component remains on TextMeshPro objects.
            return;
        }
        var text = GetComponent<Text>();
        if(text != null) {
            text.text = GetLocalizedValue(text.text);
        } else {
            Debug.LogWarning("Could not apply localization! GameObject path in hierarchy: " + Utility.GetFullPathFromTransform(transform));
        }
        Destroy(this);
    }

    private string GetLocalizedValue(string key) {
        if(!LocalizationManager.TryGetLocalizedValue(key, out string result)) {
            Debug.LogWarning("Localization key \"" + key + "\" doesn't found. Path: " + Utility.GetFullPathFromTransform(transform));
            return key;
        }
        return result;
    }
}
