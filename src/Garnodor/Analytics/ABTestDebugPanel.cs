/*
 * In development builds, writes the current test name and group into the first four Text children
 * of abTestContainer. In other builds it destroys itself on Start. Public hooks wipe all
 * PlayerPrefs keys and close the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garnodor.Analytics
{
    public class ABTestDebugPanel : MonoBehaviour
    {
        public Transform abTestContainer;

        public void ClearPlayerPrefs()
        {
            PlayerPrefs.DeleteAll();
        }

        public void ClosePanel()
        {
            GameObject.Destroy(this.gameObject);
        }

        private void Start()
        {
            if (Debug.isDebugBuild)
            {
                abTestContainer.GetChild(0).GetComponent<Text>().text = "Language: " + ABTestHandler.Instance.ABTest.Name + " - " + ABTestHandler.Instance.ABTest.GroupID;
                abTestContainer.GetChild(1).GetComponent<Text>().text = "Rate: " + ABTestHandler.Instance.ABTest.Name + " - " + ABTestHandler.Instance.ABTest.GroupID;
                abTestContainer.GetChild(2).GetComponent<Text>().text = "Custom Language: " + ABTestHandler.Instance.ABTest.Name + " - " + ABTestHandler.Instance.ABTest.GroupID;
                abTestContainer.GetChild(3).GetComponent<Text>().text = "Custom Rate: " + ABTestHandler.Instance.ABTest.Name + " - " + ABTestHandler.Instance.ABTest.GroupID;
            }
            else
                Destroy(this.gameObject);
        }
    }
}
