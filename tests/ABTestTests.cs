/*
 * Drives the A/B test code through seeded runs: which group the "AdNetworks" test gives on first
 * and later runs depending on consent and a stored user ID, how ABTest.GroupID maps a percent draw
 * onto a control group and test groups, and how the two debug panels show and change groups.
 * Host.NewRun resets the game before each run, and keepPlayerPrefs carries stored values into the
 * next one. Calling Random.InitState right before Host.Start, or before constructing an ABTest,
 * fixes the draw.
 */
using Guid = System.Guid;
using Garnodor.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ABTestTests
{
    [Fact]
    public void FirstRun_GroupFollowsAnalyticsConsentAndAUserIdIsStored()
    {
        Host.NewRun();
        Host.Start();

        // With no consent stored the group is 1, even though a user ID is created; a test name
        // that is not configured gives -1.
        Assert.Equal(1, Analytics.GetGroupForABTest("AdNetworks"));
        Assert.Equal(-1, Analytics.GetGroupForABTest("Unknown"));
        Assert.True(Guid.TryParse(PlayerPrefs.GetString("UserID"), out _));

        // The second run keeps the stored user ID but still has no consent stored, and even a draw
        // inside the test leaves group 1.
        Host.NewRun(keepPlayerPrefs: true);
        Random.InitState(1); // draws 24.9: inside the test's 50 percent
        Host.Start();

        Assert.Equal(1, Analytics.GetGroupForABTest("AdNetworks"));

        Host.NewRun();
        // On fresh prefs with consent value 2 set before start, the group becomes 2, and the
        // configured test's Percent is 50.
        PlayerPrefs.SetInt("AnalyticsConsent", 2);
        Host.Start();

        Assert.Equal(2, Analytics.GetGroupForABTest("AdNetworks"));
        Assert.Equal(50f, Analytics.GetABTests()[0].Percent);
    }

    [Fact]
    public void RunWithUserId_DrawnGroupIsStoredAndKeptOnTheNextRun()
    {
        Host.NewRun();
        // A user ID stored before start is kept as it is, and with the draw inside the test the
        // player gets group 2 without any consent stored.
        PlayerPrefs.SetString("UserID", "player-1");
        Random.InitState(1); // draws 24.9: inside the test's 50 percent
        Host.Start();

        Assert.Equal(2, Analytics.GetGroupForABTest("AdNetworks"));
        Assert.Equal("player-1", PlayerPrefs.GetString("UserID"));

        // The stored group wins over a new draw: seed 0 falls outside the test, yet both the
        // lookup and the handler's test still report 2.
        Host.NewRun(keepPlayerPrefs: true);
        Random.InitState(0); // draws 72.7: outside the test
        Host.Start();

        Assert.Equal(2, Analytics.GetGroupForABTest("AdNetworks"));
        Assert.Equal(2, ABTestHandler.Instance.ABTest.GroupID);
    }

    [Fact]
    public void GroupID_InsideAndOutsideTheTestAndSplitOverTheTestGroups()
    {
        // Seeding right before construction fixes the draw that each ABTest uses.
        ABTest Drawn(float percent, int groupCount, int seed)
        {
            Random.InitState(seed);
            return new ABTest { Name = "Shop", Percent = percent, GroupCount = groupCount };
        }

        // Draws below Percent are in the test, and the test groups 2 to GroupCount split Percent
        // into equal slices; draws above it get control group 1, as with seed 0 below.
        Assert.Equal(2, Drawn(30f, 2, 3).GroupID); // 29.4 is in the test
        Assert.False(Drawn(30f, 2, 0).IsInTest); // 72.7
        Assert.Equal(1, Drawn(30f, 2, 0).GroupID);
        // With Percent 25 the same 29.4 draw is outside the test, so it gets group 1.
        Assert.Equal(1, Drawn(25f, 2, 3).GroupID);
        Assert.Equal(2, Drawn(50f, 3, 1).GroupID); // 24.9: the first of two slices of 25
        // 29.4 lands in the second slice, 25 to 50, so group 3.
        Assert.Equal(3, Drawn(50f, 3, 3).GroupID);
        Assert.Equal(4, Drawn(30f, 4, 3).GroupID); // the last of three slices of 10
        // SelectedGroup overrides the drawn group, even with a value above GroupCount.
        ABTest chosen = Drawn(30f, 2, 0);
        chosen.SelectedGroup = 4;
        Assert.Equal(4, chosen.GroupID);
    }

    [Fact]
    public void DebugPanel_ListsTheTestAndAGroupButtonSelectsItsGroup()
    {
        Host.NewRun();
        Host.Start();

        Analytics.ShowABTestPanel();
        // One frame passes before the panel's list elements are looked up, so the list is filled
        // during a frame after the show call.
        Host.Steps(1);
        Transform element = GameObject.Find("GarnodorABTestPanel").transform.GetChild(0);
        Text label = element.GetComponent<ABTestListElement>().abTestNameAndValueText;
        // Child 1 of each element holds one button per group, in group order.
        Transform buttons = element.GetChild(1);
        Assert.Equal("AdNetworks 1 available: 1,2", label.text);
        Assert.Equal("AdNetworks 2", buttons.GetChild(1).GetComponentInChildren<Text>().text);

        // Clicking the group-2 button switches the player's group, rewrites the label, and marks
        // the chosen button blue and the others white.
        buttons.GetChild(1).GetComponent<Button>().onClick.Invoke();

        Assert.Equal(2, Analytics.GetGroupForABTest("AdNetworks"));
        Assert.Equal("AdNetworks 2 available: 1,2", label.text);
        Assert.Equal(Color.blue, buttons.GetChild(1).GetComponent<Image>().color);
        Assert.Equal(Color.white, buttons.GetChild(0).GetComponent<Image>().color);

        Analytics.HideABTestPanel();
        Assert.Null(GameObject.Find("GarnodorABTestPanel"));

        Analytics.ShowABTestPanel();
        Host.Steps(1);
        // On a freshly shown panel, the first button returns the player to group 1.
        GameObject.Find("GarnodorABTestPanel").transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, Analytics.GetGroupForABTest("AdNetworks"));
        Assert.Equal("AdNetworks 2 available: 1,2", label.text); // the hidden panel's element no longer listens
    }

    [Fact]
    public void ABTestDebugPanel_FillsItsLabelsInADebugBuildAndDestroysItselfOtherwise()
    {
        Host.NewRun();
        Host.Start();
        // isDebugBuild is global, so its value is saved here and put back after both panels have
        // had their first frame.
        bool debugBuild = Debug.isDebugBuild;
        ABTestDebugPanel Panel()
        {
            var panel = new GameObject("ABTestDebugPanel").AddComponent<ABTestDebugPanel>();
            panel.abTestContainer = new GameObject("Labels").transform;
            // Four labels are made; the panel fills them in order in a debug build.
            for (int i = 0; i < 4; i++) new GameObject("Label", typeof(Text)).transform.SetParent(panel.abTestContainer);
            return panel;
        }

        Debug.isDebugBuild = true;
        ABTestDebugPanel shown = Panel();
        Host.Steps(1);
        Debug.isDebugBuild = false;
        ABTestDebugPanel hidden = Panel();
        Host.Steps(1);
        Debug.isDebugBuild = debugBuild;

        Assert.Equal("Language: AdNetworks - 1", shown.abTestContainer.GetChild(0).GetComponent<Text>().text);
        Assert.Equal("Custom Rate: AdNetworks - 1", shown.abTestContainer.GetChild(3).GetComponent<Text>().text);
        // The panel made outside a debug build has destroyed itself, which the test expects to
        // compare equal to null.
        Assert.True(hidden == null);
        // ClearPlayerPrefs drops the stored user ID, and ClosePanel destroys the panel.
        shown.ClearPlayerPrefs();
        Assert.False(PlayerPrefs.HasKey("UserID"));
        shown.ClosePanel();
        Assert.True(shown == null);
    }
}
