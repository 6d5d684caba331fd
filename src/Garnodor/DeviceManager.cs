/*
 * Answers build and device questions for analytics through a lazily created singleton.
 */
using Garnodor.Editor;
using UnityEngine;

namespace Garnodor
{
    public class DeviceManager
    {
        private static DeviceManager instance;

        public static DeviceManager GetInstance()
        {
            return instance ?? (instance = new DeviceManager());
        }

        public string GetBundleId()
        {
            // Loads the settings anew on every call.
            return GarnodorSettings.Load().CustomBundleID;
        }

        public string GetBundleVersion()
        {
            return Application.version;
        }

        public string GetPlatform()
        {
            RuntimePlatform platform = Application.platform;
            if (platform == RuntimePlatform.IPhonePlayer)
            {
                return "ios";
            }
            // Any platform but iPhone, the editor included, reports "android".
            return "android";
        }
    }
}
