using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garnodor.Analytics
{
    public static class LogUtil
    {
        /// <summary>
        /// Builds a debug panel named panelName under the canvas of that name; fillPanel adds an
        /// entry for each item, and onShown is called once it is built.
        /// </summary>
        public static GameObject ShowDebugPanel(string canvasName, string panelName, Action onShown, Func<List<object>> getItems, Action<Transform, List<object>> fillPanel)
        {
            GameObject panel = DebugPanelHelpers.CreateChild(GameObject.Find(canvasName).transform, panelName);
            fillPanel(panel.transform, getItems());
            onShown();
            return panel;
        }
    }
}
