namespace Garnodor.Analytics
{
    public class ABTestHandler
    {
        private static ABTestHandler instance;

        public static ABTestHandler Instance
        {
            get { return instance ?? (instance = new ABTestHandler()); }
        }

        /// <summary>
        /// The test the player runs: the first of Analytics.GetABTests().
        /// </summary>
        public ABTest ABTest
        {
            get { return Analytics.GetABTests()[0]; }
        }
    }
}
