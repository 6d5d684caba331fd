namespace Garnodor
{
    /// <summary>
    /// Hands the player's GDPR consent to the ad SDK and to analytics.
    /// </summary>
    public class GDPRCompilance
    {
        private static GDPRCompilance instance;

        public static GDPRCompilance Instance
        {
            get { return instance ?? (instance = new GDPRCompilance()); }
        }

        public void SetGDPRState(bool isGranted)
        {
            GarnodorAdManager.SetHasUserConsent(isGranted);
            Analytics.Analytics.SetHasUserConsent(isGranted);
        }
    }
}
