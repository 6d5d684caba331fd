/*
 * Drives a multi-page data consent panel. On wake it fills the network name and link rows from the
 * settings asset entry that matches the player's A/B test name and group. On enable it binds
 * button and toggle listeners and picks the first page from the shared PrivacyPoliciesConsent
 * flags. ShowPage keeps exactly one of five page objects active. The accept buttons write the
 * consent flags, call SetUserConsent, then hide the panel and unload its scene. The page 3 check
 * reads both toggles and either starts the warning coroutine or stores consent and moves to page
 * 5.
 */
using Garnodor;
using Garnodor.Analytics;
using Garnodor.Editor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class DataPermissionPanel : MonoBehaviour
{
    /// <summary>
    /// page2AcceptButton is used without a null check in BindEvents and UnbindEvents, so it must be
    /// assigned in the scene; the other buttons may be left empty.
    /// </summary>
    [SerializeField] private Button page1AcceptButton;
    [SerializeField] private Button page2AcceptButton;
    [SerializeField] private Button page3AcceptButton;
    [SerializeField] private Button letMeFixMySettingsButton;
    [SerializeField] private Button manageDataSettingsButton;
    [SerializeField] private Button page2NextButton;
    [SerializeField] private Button page3BackButton;
    [SerializeField] private Button iUnderstandButton;

    /// <summary>
    /// Each change fires OnToggleAnalytic or OnToggleAdvertising, and CheckConsent reads the
    /// toggles again before the page 3 decision.
    /// </summary>
    [SerializeField] private Toggle analyticsToggleButton;
    [SerializeField] private Toggle advertisingToggleButton;

    [SerializeField] private Text[] textsWithGameName;

    /// <summary>
    /// Five page objects indexed 0 to 4; ShowPage indexes all five, so a shorter array throws on
    /// any page switch.
    /// </summary>
    [SerializeField] private GameObject[] pages;

    [SerializeField] private GameObject warningPanel;
    [SerializeField] private Button warningButton;
    [SerializeField] private Image gameLogo;

    [SerializeField] private ScrollRect advertisingScrollRect;
    [SerializeField] private ScrollRect analyticsScrollRect;

    /// <summary>
    /// Mirror the toggle states. Both start false, so the page 3 check warns until both toggles
    /// have been switched on.
    /// </summary>
    private bool isAnalyticsActive = false;
    private bool isAdvertisingActive = false;

    [SerializeField] Font networkFont;
    /// <summary>
    /// Each child k of this parent is one network row: its child 0's child 1 must hold a Text, and
    /// its child 1 must hold an OpenHyperlinks.
    /// </summary>
    [SerializeField] Transform networkLinkParent;

    #region Unity LifeCycle
    public void Awake()
    {
        SetupNetworks();
    }

    private void SetupNetworks()
    {
        // The asset is loaded by resource name, and the test comes from the handler singleton, so
        // both must exist before Awake runs.
        GarnodorSettings garnodorSettings = (GarnodorSettings)Resources.Load("GarnodorSettings");
        var abTestInfo = ABTestHandler.Instance.ABTest;

        // Finds the element whose Name matches the player's test, then the group whose ID matches,
        // and writes network k into row k. The breaks stop at the first match, so later duplicates
        // are ignored; with no match the rows keep their scene text and links.
        for (int i = 0; i < garnodorSettings.ABTestElements.Count; i++)
        {
            if (garnodorSettings.ABTestElements[i].Name == abTestInfo.Name)
            {
                for (int j = 0; j < garnodorSettings.ABTestElements[i].ABTestGroupInfoList.Count; j++)
                {
                    if (garnodorSettings.ABTestElements[i].ABTestGroupInfoList[j].ABTestGroupID == abTestInfo.GroupID)
                    {
                        for (int k = 0; k < garnodorSettings.ABTestElements[i].ABTestGroupInfoList[j].NetworksInfoList.Count; k++)
                        {
                            Text text = networkLinkParent.GetChild(k).GetChild(0).GetChild(1).GetComponent<Text>();

                            text.text = garnodorSettings.ABTestElements[i].ABTestGroupInfoList[j].NetworksInfoList[k].NetworkName;
                            text.font = networkFont;
                            networkLinkParent.GetChild(k).GetChild(1).GetComponent<OpenHyperlinks>().url = garnodorSettings.ABTestElements[i].ABTestGroupInfoList[j].NetworksInfoList[k].NetworkURL;
                        }
                        break;
                    }
                }
                break;
            }
        }
    }

    public void OnEnable()
    {
        BindEvents();

        // GDPR-eligible players without GDPR consent see page 1. Otherwise players with the stored
        // consent flag see page 2, and anyone else keeps the pages as set in the scene.
        if (!PrivacyPoliciesConsent.Instance.HasUserGDPRConsent && PrivacyPoliciesConsent.Instance.IsUserGDPREligible)
            ShowPage(1);
        else if (PrivacyPoliciesConsent.Instance.HasDalritoConsent)
            ShowPage(2);

        // The toggle is only hidden; CheckConsent still reads its isOn value.
        if (PrivacyPoliciesConsent.Instance.HasAnalyticsKey)
            analyticsToggleButton.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        UnbindEvents();
    }
    #endregion

    /// <summary>
    /// Activates pages[pageNumber - 1] and deactivates the other four; for example, ShowPage(3)
    /// shows pages[2]. Numbers outside 1 to 5 only log an error and leave the pages unchanged.
    /// </summary>
    private void ShowPage(int pageNumber)
    {
        switch (pageNumber)
        {
            case 1:
                pages[0].SetActive(true);
                pages[1].SetActive(false);
                pages[2].SetActive(false);
                pages[3].SetActive(false);
                pages[4].SetActive(false);

                break;
            case 2:
                pages[0].SetActive(false);
                pages[1].SetActive(true);
                pages[2].SetActive(false);
                pages[3].SetActive(false);
                pages[4].SetActive(false);
                break;

            case 3:
                pages[0].SetActive(false);
                pages[1].SetActive(false);
                pages[2].SetActive(true);
                pages[3].SetActive(false);
                pages[4].SetActive(false);

                break;
            case 4:
                pages[0].SetActive(false);
                pages[1].SetActive(false);
                pages[2].SetActive(false);
                pages[3].SetActive(true);
                pages[4].SetActive(false);
                break;
            case 5:
                pages[0].SetActive(false);
                pages[1].SetActive(false);
                pages[2].SetActive(false);
                pages[3].SetActive(false);
                pages[4].SetActive(true);

                break;
            default:
                Debug.LogError("Wrong page number, " + pageNumber);
                break;
        }
    }

    protected void HidePanel()
    {
        // The panel is deactivated first, then the scene named Bootstrap3 starts unloading
        // asynchronously.
        gameObject.SetActive(false);

        SceneManager.UnloadSceneAsync("Bootstrap3");
    }

    #region Pages buttons
    /// <summary>
    /// The three page accept handlers are identical. Each passes true for advertising and analytics
    /// to UpdateScollState, grants all consent flags, clears the minor flag, enables compliance and
    /// closes the panel.
    /// </summary>
    private void Page1AcceptAndContinue()
    {
        UpdateScollState(true, true);

        PrivacyPoliciesConsent.Instance.SetHasUserGDPRConsent = true;
        PrivacyPoliciesConsent.Instance.SetHasDalritoConsent = true;
        PrivacyPoliciesConsent.Instance.SetHasUserCCPAConsent = true;
        PrivacyPoliciesConsent.Instance.SetIsUserMinor = false;

        SetUserConsent();

        HidePanel();
    }

    private void Page2AcceptAndContinue()
    {
        UpdateScollState(true, true);

        PrivacyPoliciesConsent.Instance.SetHasUserGDPRConsent = true;
        PrivacyPoliciesConsent.Instance.SetHasDalritoConsent = true;
        PrivacyPoliciesConsent.Instance.SetHasUserCCPAConsent = true;
        PrivacyPoliciesConsent.Instance.SetIsUserMinor = false;

        SetUserConsent();

        HidePanel();
    }

    private void Page3AcceptAndContinue()
    {
        UpdateScollState(true, true);

        PrivacyPoliciesConsent.Instance.SetHasUserGDPRConsent = true;
        PrivacyPoliciesConsent.Instance.SetHasDalritoConsent = true;
        PrivacyPoliciesConsent.Instance.SetHasUserCCPAConsent = true;
        PrivacyPoliciesConsent.Instance.SetIsUserMinor = false;

        SetUserConsent();

        HidePanel();
    }

    /// <summary>
    /// Same grant as the accept handlers, but without the UpdateScollState call.
    /// </summary>
    private void UnderstandAndContinue()
    {
        PrivacyPoliciesConsent.Instance.SetHasUserGDPRConsent = true;
        PrivacyPoliciesConsent.Instance.SetHasDalritoConsent = true;

        PrivacyPoliciesConsent.Instance.SetHasUserCCPAConsent = true;
        PrivacyPoliciesConsent.Instance.SetIsUserMinor = false;

        SetUserConsent();

        HidePanel();
    }

    /// <summary>
    /// Turns the GDPR and CCPA compliance state on, then writes the four consent flags. Callers
    /// that set the same flags beforehand end with the same values.
    /// </summary>
    private void SetUserConsent()
    {
        GDPRCompilance.Instance.SetGDPRState(true);
        CCPACompilance.Instance.SetCCPAState(true);

        PrivacyPoliciesConsent.Instance.SetHasUserGDPRConsent = true;
        PrivacyPoliciesConsent.Instance.SetHasDalritoConsent = true;
        PrivacyPoliciesConsent.Instance.SetHasUserCCPAConsent = true;
        PrivacyPoliciesConsent.Instance.SetIsUserMinor = false;
    }

    #endregion

    #region Pages Actions
    /// <summary>
    /// Navigation map: manage settings shows page 3, page 2 next shows page 4, and page 3 back
    /// shows page 2.
    /// </summary>
    private void OpenExplanationPage()
    {
        ShowPage(3);
    }

    private void Page2Next()
    {
        ShowPage(4);
    }

    private void Page3Back()
    {
        ShowPage(2);
    }

    private void Page3AcceptOrAskAgain()
    {
        // Creates the Analytics instance if none exists yet, so the consent steps below have one
        // to work with.
        if (Analytics.instance == null)
            Analytics.Init();

        CheckConsent();

        // Both toggles must be on to continue. For example, advertising on with analytics off
        // starts the warning coroutine and stores nothing. With both on, consent is stored and
        // page 5 is shown, but the panel stays open.
        if (!isAdvertisingActive || !isAnalyticsActive)
        {
            StartCoroutine(SwitchWarnPanel());
        }
        else
        {
            UpdateScollState(isAdvertisingActive, isAnalyticsActive);
            PrivacyPoliciesConsent.Instance.SetHasDalritoConsent = true;
            PrivacyPoliciesConsent.Instance.SetHasUserGDPRConsent = true;
            PrivacyPoliciesConsent.Instance.SetHasUserCCPAConsent = true;

            SetUserConsent();

            ShowPage(5);
        }

    }

    private void LetMeFix()
    {
        // LetMeFix and ReopenPanel start the same SwitchWarnPanel coroutine.
        StartCoroutine(SwitchWarnPanel());
    }
    #endregion

    private void CheckConsent()
    {
        // Reads isOn directly, so a toggle set without firing onValueChanged is still picked up.
        isAnalyticsActive = analyticsToggleButton.isOn;
        isAdvertisingActive = advertisingToggleButton.isOn;
        UpdateScollState(isAdvertisingActive, isAnalyticsActive);
    }

    private void OnToggleAdvertising(bool isOn)
    {
        isAdvertisingActive = isOn;
    }

    private void OnToggleAnalytic(bool isOn)
    {
        isAnalyticsActive = isOn;
    }

    /// <summary>
    /// The ?. operator skips unassigned buttons and toggles, except page2AcceptButton.
    /// </summary>
    private void BindEvents()
    {
        page1AcceptButton?.onClick.AddListener(Page1AcceptAndContinue);
        page2AcceptButton.onClick.AddListener(Page2AcceptAndContinue);
        page3AcceptButton?.onClick.AddListener(Page3AcceptAndContinue);
        letMeFixMySettingsButton?.onClick.AddListener(LetMeFix);
        manageDataSettingsButton?.onClick.AddListener(OpenExplanationPage);
        page2NextButton?.onClick.AddListener(Page2Next);
        page3BackButton?.onClick.AddListener(Page3Back);
        iUnderstandButton?.onClick.AddListener(UnderstandAndContinue);
        warningButton?.onClick.AddListener(ReopenPanel);
        analyticsToggleButton?.onValueChanged.AddListener(OnToggleAnalytic);
        advertisingToggleButton?.onValueChanged.AddListener(OnToggleAdvertising);
    }

    private void ReopenPanel()
    {
        StartCoroutine(SwitchWarnPanel());
    }

    private void UnbindEvents()
    {
        // Removes the same method groups that BindEvents added, so each RemoveListener matches its
        // listener.
        page1AcceptButton?.onClick.RemoveListener(Page1AcceptAndContinue);
        page2AcceptButton.onClick.RemoveListener(Page2AcceptAndContinue);
        page3AcceptButton?.onClick.RemoveListener(Page3AcceptAndContinue);
        letMeFixMySettingsButton?.onClick.RemoveListener(LetMeFix);
        manageDataSettingsButton?.onClick.RemoveListener(OpenExplanationPage);
        page2NextButton?.onClick.RemoveListener(Page2Next);
        page3BackButton?.onClick.RemoveListener(Page3Back);
        iUnderstandButton?.onClick.RemoveListener(UnderstandAndContinue);
        warningButton?.onClick.RemoveListener(ReopenPanel);

        analyticsToggleButton?.onValueChanged.RemoveListener(OnToggleAnalytic);
        advertisingToggleButton?.onValueChanged.RemoveListener(OnToggleAdvertising);
    }
}
