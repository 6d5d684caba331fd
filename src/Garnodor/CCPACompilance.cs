namespace Garnodor
{
    /// <summary>
    /// Hands the player's CCPA consent to the ad SDK: with consent, data may be sold.
    /// </summary>
    public class CCPACompilance
    {
        private static CCPACompilance instance;

        public static CCPACompilance Instance
        {
            get { return instance ?? (instance = new CCPACompilance()); }
        }

        public void SetCCPAState(bool isGranted)
        {
            MaxSdk.SetDoNotSell(!isGranted);
        }
    }
}
