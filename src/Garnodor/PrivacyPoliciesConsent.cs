/*
 * Stores the player's consent flags in PlayerPrefs as 1 or 0 through write-only Set properties and
 * reads some back through matching getters; GDPR eligibility comes from the ad manager instead of
 * storage.
 */
using UnityEngine;

namespace Garnodor
{
    /// <summary>
    /// The player's privacy choices, kept in PlayerPrefs.
    /// </summary>
    public class PrivacyPoliciesConsent
    {
        private static PrivacyPoliciesConsent instance;

        public static PrivacyPoliciesConsent Instance
        {
            get { return instance ?? (instance = new PrivacyPoliciesConsent()); }
        }

        public bool SetHasUserGDPRConsent
        {
            set { PlayerPrefs.SetInt("HasUserGDPRConsent", value ? 1 : 0); }
        }

        public bool SetHasDalritoConsent
        {
            set { PlayerPrefs.SetInt("HasDalritoConsent", value ? 1 : 0); }
        }

        public bool SetHasUserCCPAConsent
        {
            set { PlayerPrefs.SetInt("HasUserCCPAConsent", value ? 1 : 0); }
        }

        public bool SetIsUserMinor
        {
            set { PlayerPrefs.SetInt("IsUserMinor", value ? 1 : 0); }
        }

        public bool HasUserGDPRConsent
        {
            // A key never written reads as 0, so a player who has not answered counts as not
            // consenting.
            get { return PlayerPrefs.GetInt("HasUserGDPRConsent") == 1; }
        }

        public bool HasDalritoConsent
        {
            get { return PlayerPrefs.GetInt("HasDalritoConsent") == 1; }
        }

        public bool IsUserGDPREligible
        {
            // Not stored: read live from GarnodorAdManager on each call.
            get { return GarnodorAdManager.Instance.DoesConsentApply; }
        }

        /// <summary>
        /// Whether the player has answered analytics consent (the key Analytics.SetHasUserConsent writes).
        /// </summary>
        public bool HasAnalyticsKey
        {
            // Only the key's presence is checked, so a stored refusal also counts as answered.
            get { return PlayerPrefs.HasKey("AnalyticsConsent"); }
        }
    }
}
