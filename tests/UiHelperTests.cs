/*
 * Runs UI helper components, each test in a fresh Host run. ResolveNotch turns the screen's safe
 * area into anchors, ToggleButton shows one of two objects, and OpenHyperlinks opens its URL on
 * click.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiHelperTests
{
    [Fact]
    public void ResolveNotch_SafeAreaSmallerThanScreenSetsTheAnchors()
    {
        Host.NewRun();
        // The real screen values are saved here and put back before the asserts, so later tests do
        // not see the notched size.
        var screen = (Screen.width, Screen.height, Screen.safeArea);
        (Screen.width, Screen.height, Screen.safeArea) = (1242, 2688, new Rect(0f, 102f, 1242f, 2454f));
        var panel = new GameObject("Panel", typeof(RectTransform)).AddComponent<ResolveNotch>().GetComponent<RectTransform>();
        // The anchors are read only after one Host step, so ResolveNotch sets them during a step,
        // not when it is added.
        Host.Steps(1);
        (Screen.width, Screen.height, Screen.safeArea) = screen;

        // These values are safe-area fractions of the 2688 screen height: 102/2688 ≈ 0.038 for the
        // bottom, and (102+2454)/2688 ≈ 0.951 for the top.
        Assert.Equal(0.038f, panel.anchorMin.y, 3);
        Assert.Equal(0.951f, panel.anchorMax.y, 3);
        Assert.Equal(1f, panel.anchorMax.x);
    }

    [Fact]
    public void ToggleButton_ShowsOnlyTheObjectForItsState()
    {
        Host.NewRun();
        var toggle = new GameObject("Toggle").AddComponent<ToggleButton>();
        (toggle.onObject, toggle.offObject) = (new GameObject("On"), new GameObject("Off"));

        toggle.ToggleState(false);
        Assert.False(toggle.onObject.activeSelf);
        Assert.True(toggle.offObject.activeSelf);
        toggle.ToggleState(true);
        Assert.True(toggle.onObject.activeSelf);
        Assert.False(toggle.offObject.activeSelf);
    }

    [Fact]
    public void OpenHyperlinks_ClickOpensItsUrl()
    {
        Host.NewRun();
        var link = new GameObject("Link").AddComponent<OpenHyperlinks>();
        link.url = "https://example.com/privacy";

        // Null event data still opens the URL, which Application.openedURLs records.
        link.OnPointerClick(null);

        Assert.Equal(new[] { "https://example.com/privacy" }, Application.openedURLs);
        Assert.NotNull(link.GetComponent<RectTransform>());
    }
}
