using System.Collections;

public partial class DataPermissionPanel
{
    /// <summary>
    /// Shows the warning panel when it is hidden and hides it when it is shown.
    /// </summary>
    private IEnumerator SwitchWarnPanel()
    {
        warningPanel.SetActive(!warningPanel.activeSelf);
        yield break;
    }

    private void UpdateScollState(bool advertising, bool analytics)
    {
        advertisingScrollRect.enabled = advertising;
        analyticsScrollRect.enabled = analytics;
    }
}
