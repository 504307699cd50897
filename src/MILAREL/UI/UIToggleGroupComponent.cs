using System;
using UnityEngine;
using UnityEngine.UI;

namespace MILAREL.UI
{
    /// <summary>
    /// Tabs made of the Toggles under this object: the callback gets the index of the toggle that
    /// turns on.
    /// </summary>
    public class UIToggleGroupComponent : MonoBehaviour
    {
        private Toggle[] _toggles = new Toggle[0];

        public void DoLoad(Action<int> onToggle)
        {
            _toggles = GetComponentsInChildren<Toggle>(true);
            for (var i = 0; i < _toggles.Length; i++)
            {
                var index = i;
                _toggles[i].onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        onToggle?.Invoke(index);
                    }
                });
            }
        }

        // Opening the tab that is already on still runs the callback, so the tab's content shows.
        public void OpenWithToggleIndex(int index)
        {
            var toggle = GetToggleByIndex(index);
            if (toggle.isOn)
            {
                toggle.onValueChanged.Invoke(true);
            }
            else
            {
                toggle.isOn = true;
            }
        }

        public void OpenWithToggleName(string toggleName)
        {
            var index = Array.FindIndex(_toggles, t => t.name == toggleName);
            if (index >= 0)
            {
                OpenWithToggleIndex(index);
            }
        }

        public Toggle GetCurrentToggle()
        {
            return Array.Find(_toggles, t => t.isOn);
        }

        public Toggle GetToggleByIndex(int index)
        {
            return _toggles[index];
        }
    }
}
