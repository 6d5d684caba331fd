/*
 * Shows onObject and hides offObject for true, and does the reverse for false; both objects must
 * be assigned.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]

public class ToggleButton : MonoBehaviour
{
    public GameObject onObject;
    public GameObject offObject;
    private bool isOn = false;

    public void ToggleState(bool isButtonOn)
    {
        onObject.SetActive(isButtonOn);
        offObject.SetActive(!isButtonOn);
    }


}
