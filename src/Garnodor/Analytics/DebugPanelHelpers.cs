/*
 * Builds the A/B test list of a debug panel from GameObjects made in code. ABTests makes, for each
 * test, a list element holding a Text and a button container, then one button per group of that
 * test, and CreateChild makes every one of these UI objects as a RectTransform child.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garnodor.Analytics
{
    public static class DebugPanelHelpers
    {
        /// <summary>
        /// One ABTestListElement per test, with one ABTestGroupButton per group in its container.
        /// </summary>
        public static void ABTests(Transform panel, List<object> items)
        {
            // Each item is cast to ABTest, so a list holding anything else throws
            // InvalidCastException.
            foreach (ABTest abTest in items)
            {
                ABTestListElement element = CreateChild(panel, abTest.Name).AddComponent<ABTestListElement>();
                element.abTestNameAndValueText = CreateChild(element.transform, "Text").AddComponent<Text>();
                element.buttonContainer = CreateChild(element.transform, "Buttons").transform;

                foreach (ABTestGroupInfo group in abTest.Groups)
                {
                    GameObject button = CreateChild(element.buttonContainer, group.ABTestGroupID.ToString());
                    button.AddComponent<Image>();
                    button.AddComponent<Button>();
                    CreateChild(button.transform, "Text").AddComponent<Text>();
                    // The button object is named by its group id, e.g. "2", and is handed that id
                    // and the test's name.
                    button.AddComponent<ABTestGroupButton>().UpdateWithData(group.ABTestGroupID, abTest.Name);
                }

                element.UpdateWithData(abTest);
            }
        }

        internal static GameObject CreateChild(Transform parent, string name)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent, false);
            return child;
        }
    }
}
