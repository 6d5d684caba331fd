/*
 * Opens url with Application.OpenURL when this element is clicked; SetupNetworks fills url for
 * each network row.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]

public class OpenHyperlinks : MonoBehaviour, IPointerClickHandler {
    
    public string url;

    public void OnPointerClick(PointerEventData eventData) {
        Application.OpenURL(url);
    }
}
