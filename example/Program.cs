// The example start: plays Unity's part for the SDK. It registers the consent scene Bootstrap3 and
// a canvas, runs the start-up methods (GarnodorAdManager, Analytics) and steps frames for a few
// seconds. The analytics collector (stubs/Collector) should be listening on the settings' port.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Engine.RegisterScene("Bootstrap3", Bootstrap3.Build);
        new GameObject("SelterioCanvas", typeof(RectTransform));
        // Consent rules apply to this player, so the ad manager opens the consent panel.
        MaxSdk.ConsentState = MaxSdkBase.ConsentDialogState.Applies;

        Engine.RunInitializeOnLoadMethods();
        for (int frame = 0; frame < 50; frame++)
        {
            Engine.Step(0.1f);
            Thread.Sleep(100);
            if (frame == 5) Console.WriteLine("Consent panel shows page " + Bootstrap3.ShownPage());
        }
    }
}

/// <summary>
/// The content of the scene Bootstrap3: the consent panel with every object its serialized
/// fields name, set by field name as Unity does.
/// </summary>
public static class Bootstrap3
{
    public static DataPermissionPanel Panel;

    public static void Build()
    {
        GameObject root = new GameObject("DataPermissionPanel", typeof(RectTransform));
        root.SetActive(false);
        Panel = root.AddComponent<DataPermissionPanel>();

        GameObject[] pages = Enumerable.Range(1, 5).Select(n => Child(root, "Page" + n)).ToArray();
        pages.ToList().ForEach(page => page.SetActive(false));
        Set("pages", pages);
        Set("page1AcceptButton", Child(pages[0], "Accept").AddComponent<Button>());
        Set("manageDataSettingsButton", Child(pages[0], "ManageDataSettings").AddComponent<Button>());
        Set("page2AcceptButton", Child(pages[1], "Accept").AddComponent<Button>());
        Set("page2NextButton", Child(pages[1], "Next").AddComponent<Button>());
        Set("page3AcceptButton", Child(pages[2], "Accept").AddComponent<Button>());
        Set("page3BackButton", Child(pages[2], "Back").AddComponent<Button>());
        Set("letMeFixMySettingsButton", Child(pages[3], "LetMeFix").AddComponent<Button>());
        Set("iUnderstandButton", Child(pages[4], "IUnderstand").AddComponent<Button>());
        Set("analyticsToggleButton", Child(pages[2], "AnalyticsToggle").AddComponent<Toggle>());
        Set("advertisingToggleButton", Child(pages[2], "AdvertisingToggle").AddComponent<Toggle>());
        Set("analyticsScrollRect", Child(pages[2], "AnalyticsScroll").AddComponent<ScrollRect>());
        Set("advertisingScrollRect", Child(pages[2], "AdvertisingScroll").AddComponent<ScrollRect>());

        GameObject warningPanel = Child(root, "WarningPanel");
        warningPanel.SetActive(false);
        Set("warningPanel", warningPanel);
        Set("warningButton", Child(warningPanel, "Button").AddComponent<Button>());
        Set("textsWithGameName", new[] { Child(pages[0], "Title").AddComponent<Text>(), Child(pages[1], "Title").AddComponent<Text>() });
        Set("gameLogo", Child(root, "Logo").AddComponent<Image>());
        Set("networkFont", new Font());

        // Row k: child 0 holds the name Text as its child 1; child 1 holds the link.
        GameObject links = Child(pages[2], "NetworkLinks");
        for (int k = 0; k < 3; k++)
        {
            GameObject row = Child(links, "Row" + k);
            GameObject label = Child(row, "Label");
            Child(label, "Icon");
            Child(label, "Name").AddComponent<Text>();
            Child(row, "Link").AddComponent<OpenHyperlinks>();
        }
        Set("networkLinkParent", links.transform);

        root.SetActive(true);
    }

    /// <summary>The number of the page that is showing, 0 for none.</summary>
    public static int ShownPage()
    {
        var pages = (GameObject[])Field("pages").GetValue(Panel);
        return Array.FindIndex(pages, page => page.activeInHierarchy) + 1;
    }

    public static FieldInfo Field(string name) => typeof(DataPermissionPanel).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

    private static void Set(string field, object value) => Field(field).SetValue(Panel, value);

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
