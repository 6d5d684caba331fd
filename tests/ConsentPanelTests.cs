/*
 * Runs the consent panel that Bootstrap3 builds, with MaxSdk reporting that consent applies. It
 * checks which of the five pages show, what each button stores or opens, and what the network rows
 * display. The helpers read the panel's fields by name through Bootstrap3.Field, so renaming a
 * field breaks these tests.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ConsentPanelTests
{
    /// <summary>
    /// The named field is read from the panel instance, and the cast must match the field's type.
    /// </summary>
    private static T Field<T>(string name) => (T)Bootstrap3.Field(name).GetValue(Bootstrap3.Panel);

    private static void Click(string button) => Field<Button>(button).onClick.Invoke();

    /// <summary>
    /// Gives one flag per page, in the order of the pages array.
    /// </summary>
    private static bool[] Pages() => Field<GameObject[]>("pages").Select(page => page.activeSelf).ToArray();

    [Fact]
    public void EligiblePlayerWithoutConsentSeesPage1_AndAcceptStoresEveryConsent()
    {
        // No consent prefs are stored, so the panel opens on page 1 at start.
        Host.NewRun(MaxSdkBase.ConsentDialogState.Applies);
        Host.Start();
        Assert.Equal(new[] { true, false, false, false, false }, Pages());
        Assert.True(Field<Toggle>("analyticsToggleButton").gameObject.activeSelf);

        Click("page1AcceptButton");

        Assert.Equal(1, PlayerPrefs.GetInt("HasUserGDPRConsent"));
        Assert.Equal(1, PlayerPrefs.GetInt("HasDalritoConsent"));
        Assert.Equal(1, PlayerPrefs.GetInt("HasUserCCPAConsent"));
        // The default of -1 makes a missing key fail, so the 0 must have been written.
        Assert.Equal(0, PlayerPrefs.GetInt("IsUserMinor", -1));
        Assert.Equal(2, PlayerPrefs.GetInt("AnalyticsConsent"));
        Assert.True(MaxSdk.HasUserConsent);
        Assert.False(MaxSdk.DoNotSell);
        Assert.False(Bootstrap3.Panel.gameObject.activeSelf);
        // Accepting hides the panel, and no DataPermissionPanel is left, inactive ones included.
        Assert.Null(Object.FindObjectOfType<DataPermissionPanel>(true));
    }

    [Fact]
    public void PageButtonsMoveBetweenPagesAndTheWarningShowsAndHides()
    {
        Host.NewRun(MaxSdkBase.ConsentDialogState.Applies);
        Host.Start();

        // Manage leads to page 3, whose back button leads to page 2, whose next button leads to
        // page 4.
        Click("manageDataSettingsButton");
        Assert.Equal(new[] { false, false, true, false, false }, Pages());
        Click("page3BackButton");
        Assert.Equal(new[] { false, true, false, false, false }, Pages());
        Click("page2NextButton");
        Assert.Equal(new[] { false, false, false, true, false }, Pages());

        Click("letMeFixMySettingsButton");
        Assert.True(Field<GameObject>("warningPanel").activeSelf);
        Click("warningButton");
        Assert.False(Field<GameObject>("warningPanel").activeSelf);
    }

    [Fact]
    public void ConsentedPlayerGetsNoPanelAtStartAndSeesPage2WithoutTheAnsweredAnalyticsToggle()
    {
        Host.NewRun(MaxSdkBase.ConsentDialogState.Applies);
        // Stored consents stop the panel from opening at start; asked for again, it opens on page
        // 2, with the analytics toggle hidden since AnalyticsConsent is already answered.
        PlayerPrefs.SetInt("HasUserGDPRConsent", 1);
        PlayerPrefs.SetInt("HasDalritoConsent", 1);
        PlayerPrefs.SetInt("AnalyticsConsent", 1);
        Host.Start();
        Assert.Null(Object.FindObjectOfType<DataPermissionPanel>(true));

        GarnodorAdManager.Instance.DisplayConsentScreen();

        Assert.Equal(new[] { false, true, false, false, false }, Pages());
        Assert.False(Field<Toggle>("analyticsToggleButton").gameObject.activeSelf);
        // Accepting on page 2 raises AnalyticsConsent from 1 to 2.
        Click("page2AcceptButton");
        Assert.Equal(2, PlayerPrefs.GetInt("AnalyticsConsent"));
    }

    [Fact]
    public void NetworkRowsShowTheNetworksOfThePlayersGroupAndALinkOpensItsUrl()
    {
        Host.NewRun(MaxSdkBase.ConsentDialogState.Applies);
        Host.Start();
        Transform rows = Field<Transform>("networkLinkParent");

        // Each row's name text sits at child 1 of its child 0, and the third row has no name set;
        // clicking the second row's link records the URL it opens.
        Assert.Equal("AppLovin", rows.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text);
        Assert.Equal("Adjust", rows.GetChild(1).GetChild(0).GetChild(1).GetComponent<Text>().text);
        Assert.Null(rows.GetChild(2).GetChild(0).GetChild(1).GetComponent<Text>().text);
        rows.GetChild(1).GetChild(1).GetComponent<OpenHyperlinks>().OnPointerClick(null);
        Assert.Equal(new[] { "https://www.adjust.com/terms/privacy-policy/" }, Application.openedURLs);
    }
}
