/*
 * Shows one A/B test as a line of text: its name, its selected group ("not selected" when that is
 * -1), and the IDs of all its groups. It refreshes on the "ABTestClearCache" event and on its
 * test's button-click event. Each refresh asks for its button container's layout to be rebuilt.
 * Its reset button raises the test's reset event, and that test's group buttons respond to it.
 */
using Garnodor.Editor;
using UnityEngine;
using UnityEngine.UI;

namespace Garnodor.Analytics
{
    public class ABTestListElement : MonoBehaviour
    {
        public Text abTestNameAndValueText;
        public Transform buttonContainer;
        
        private ABTest abTest;
        

        public void UpdateWithData(ABTest abTest)
        {
            // A reused element first drops the listeners of the test it showed.
            OnDestroy();
            this.abTest = abTest;
            
            this.Refresh();

            EventHub.GetInstance().RegisterListener("ABTestClearCache", this.Refresh);
            EventHub.GetInstance().RegisterListener("ABTestButtonClicked" + this.abTest.Name, this.Refresh);
        }

        private void OnDestroy()
        {
            EventHub.GetInstance().UnregisterListener("ABTestClearCache", this.Refresh);
            EventHub.GetInstance().UnregisterListener("ABTestButtonClicked" + this.abTest?.Name, this.Refresh);
        }
        
        public void OnResetButtonClicked()
        {
            EventHub.GetInstance().TriggerEvent(new EventData(
                $"ABTestGroupReset{abTest.Name}",
                0
            ));
        }

        public void Refresh()
        {
            this.SetText();

            EventHub.GetInstance().TriggerEvent(new EventData(
                "ForceRebuildLayoutImmediate",
                buttonContainer
            ));
        }
        
        public void SetText()
        {
            // For example, groups with IDs 0 and 1 and SelectedGroup 1 give "Name 1 available:
            // 0,1".
            string groupIdValue = string.Join(",", this.abTest.Groups.ConvertAll(
                group => group.ABTestGroupID
            ));
            
            this.abTestNameAndValueText.text =
                $"{abTest.Name} {(abTest.SelectedGroup == -1 ? "not selected" : abTest.SelectedGroup.ToString())} available: {groupIdValue}";
        }

    }
}
