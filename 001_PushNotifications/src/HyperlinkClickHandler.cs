/*
 * Opens a URL when a TextMeshPro link is clicked, hit-testing the mouse position against the
 * text's link regions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public sealed class HyperlinkClickHandler : MonoBehaviour, IPointerClickHandler
{
	public void OnPointerClick(PointerEventData eventData)
	{
		var textMesh = GetComponent<TextMeshProUGUI>();

		int intersectingLink = TMP_TextUtilities.FindIntersectingLink(textMesh, Input.mousePosition, textMesh.canvas.worldCamera);
		// -1 means no link is under the pointer; the link ID serves as the URL.
		if(intersectingLink != -1)
		{
			TMP_LinkInfo linkInfo = textMesh.textInfo.linkInfo[intersectingLink];
			Application.OpenURL(linkInfo.GetLinkID());
		}
	}
}
