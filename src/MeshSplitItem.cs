/*
 * A list row that pairs a mesh name with a toggle; toggle changes are reported with the row and
 * the new state, and Init turns the toggle off without raising that report.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MeshSplitItem : MonoBehaviour
{
    public TMP_Text meshName;
    public Toggle Toggle;
    public int index;
    public Action<MeshSplitItem, bool> onToggleAction;
    // Start is called before the first frame update
    void Start()
    {
        Toggle.onValueChanged.AddListener(OnToggle);
    }

    private void OnToggle(bool arg0)
    {
        onToggleAction?.Invoke(this, arg0);
    }

    public void Init(int index, string showName)
    {
        this.index = index;
        meshName.text = showName;
        Toggle.SetIsOnWithoutNotify(false);
    }
}
