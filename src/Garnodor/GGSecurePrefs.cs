using UnityEngine;

namespace Garnodor
{
    /// <summary>
    /// Prefs for the analytics queues, kept in PlayerPrefs.
    /// </summary>
    public static class GGSecurePrefs
    {
        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static string GetString(string key, string defaultValue)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }
    }
}
