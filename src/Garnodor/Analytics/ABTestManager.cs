using UnityEngine;

namespace Garnodor.Analytics
{
    /// <summary>
    /// Keeps each player's A/B test groups in PlayerPrefs, so a player stays in one group.
    /// </summary>
    public static class ABTestManager
    {
        /// <summary>
        /// The player's group for the test: the stored one, else the test's own draw, which is
        /// then stored. The test's SelectedGroup is set to it.
        /// </summary>
        public static int Init(ABTest abTest)
        {
            string key = "ABTestGroup_" + abTest.Name;
            int group = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : abTest.GroupID;
            PlayerPrefs.SetInt(key, group);
            abTest.SelectedGroup = group;
            return group;
        }

        public static string GetAbTestKeyValue(string key)
        {
            return PlayerPrefs.GetString(key, "");
        }
    }
}
