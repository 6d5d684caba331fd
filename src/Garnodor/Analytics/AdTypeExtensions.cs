namespace Garnodor.Analytics
{
    public static class AdTypeExtensions
    {
        /// <summary>
        /// The name sent in ad events: the member's name in lower case, e.g. "rewarded".
        /// </summary>
        public static string Stringify(this AdType adType)
        {
            return adType.ToString().ToLowerInvariant();
        }
    }
}
