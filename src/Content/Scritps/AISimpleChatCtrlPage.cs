/*
 * Opens the full assistant page when the extend button on the small chat bubble is clicked.
 */
using UnityEngine;
using MILAREL.UI;

namespace Content.Scritps
{
public class AISimpleChatCtrlPage : MonoBehaviour
{
    public GameObject extendChat;

    private void Start()
    {
        // Uses += so other click listeners on the same object are kept.
        UGUIEventListener.Get(extendChat).onClick += OnextendChat;
    }

    private void OnextendChat(GameObject obj)
    {
        UIPageCtrl.Instance.ShowPage("AIAssistantMainPage",false);
    }
   

    private void OnexitChat(GameObject obj)
    {

    }
}
}
