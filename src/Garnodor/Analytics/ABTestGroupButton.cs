/*
 * Shows one group of a named A/B test as a button, blue when that group is the test's selected
 * group and white otherwise. A click stores the group as the selection in the shared list from
 * Analytics.GetABTests, then raises a click event keyed by the test name. Every button of that
 * test listens for that event and for the test's reset event, and recolours itself on each.
 */
using Garnodor.Editor;
using UnityEngine;
using UnityEngine.UI;

namespace Garnodor.Analytics
{
    public class ABTestGroupButton : MonoBehaviour
    {
        public int GroupID;
        public string Name;

        public int GroupId
        {
            get { return GroupID; }
            set { GroupID = value; }
        }

        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(OnButtonClicked);
            // The list element raises the reset, and the buttons raise the click, under the test's name.
            EventHub.GetInstance().RegisterListener("ABTestGroupReset" + Name, RefreshButtonColor);
            EventHub.GetInstance().RegisterListener("ABTestButtonClicked" + Name, RefreshButtonColor);

            GetComponentInChildren<Text>().text = $"{Name} {GroupId}";

            RefreshButtonColor();
        }
        
        public void UpdateWithData(int groupId, string abTestName)
        {
            GroupId = groupId;

            Name = abTestName;

            GetComponentInChildren<Text>().text = $"{abTestName} {groupId}";

            RefreshButtonColor();
        }
        
        public void RefreshButtonColor()
        {
            var abTest = Analytics.GetABTests().Find(
                obj => obj.Name == Name
            );

            // For example, with SelectedGroup 1, only the button whose GroupId is 1 turns blue.
            bool isSelected = (GroupId == abTest.SelectedGroup);

            GetComponent<Image>().color = isSelected ? Color.blue : Color.white;
        }

        private void OnDestroy()
        {
            EventHub.GetInstance().UnregisterListener("ABTestGroupReset" + Name, RefreshButtonColor);
            EventHub.GetInstance().UnregisterListener("ABTestButtonClicked" + Name, RefreshButtonColor);
        }

        private void OnButtonClicked()
        {
            var abTest = Analytics.GetABTests().Find(
                obj => obj.Name == Name
            );

            // The selection is stored before the event is raised, because the other buttons only
            // recolour when that event arrives and then read the stored value.
            abTest.SelectedGroup = GroupId;
            
            EventHub.GetInstance().TriggerEvent(new EventData(
                $"ABTestButtonClicked{Name}"
            ));
        }
    }
}
