/*
 * Fits the attached RectTransform's anchors to the screen's safe area, recomputed every frame, so
 * UI inside it stays clear of notches and rounded corners.
 */
using UnityEngine;
 
public class ResolveNotch : MonoBehaviour {
 
    private RectTransform panel;
 
    Rect iPhoneXsMaxPortrait = new Rect(0f, 102f / 2688f, 1f, 2454f / 2688f);
    Rect iPhoneXPortrait = new Rect(0f, 68f / 2436f, 1f, 2159f / 2436f);
    private bool bannerEnabled = false;
    void Awake() 
    {
        panel = gameObject.GetComponent<RectTransform>();
     
    }
 
    void Start()
    {
     
    
    }
 
    void OnEnable()
    {
    }
 
    void Update() 
    {
        {
            Refresh();
         }
    }
 
    void Refresh() 
    {
        Rect safeArea = GetSafeArea();
 
        // When the safe area covers the whole screen the anchors are left as they are.
        if (safeArea != new Rect(0, 0, Screen.width, Screen.height)) {
            ApplySafeArea(safeArea); 
        }
    }
 
    Rect GetSafeArea() 
    {
        return Screen.safeArea;
    }
 
    void ApplySafeArea(Rect r) 
    {
        Vector2 anchorMin = r.position;
        Vector2 anchorMax = r.position + r.size;
     

        // Pixels become anchor fractions: on a 2200-pixel-high screen, a safe area at y 100 with
        // height 2000 gives anchorMin.y 100/2200 ≈ 0.045 and anchorMax.y 2100/2200 ≈ 0.955.
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;
        panel.anchorMin = anchorMin;
        panel.anchorMax = anchorMax;
    }
}
