/*
 * Relays a click on the exit button to the callback most recently stored by SetCallBack; with none
 * stored, the click does nothing.
 */
using System;
using Content.Scritps;
using UnityEngine;
using MILAREL.UI;

namespace Content.Scritps
{
public class AnimEditorPage : MonoBehaviour
{
  
    public GameObject exit;
    Action onExit;
  
    void Start()
    {
        UGUIEventListener.Get(exit).onClick = OnExit;
    }

    private void OnExit(GameObject obj)
    {
        this.onExit?.Invoke();
    }

    public void SetCallBack(Action onExitAnimEditor)
    {
        this.onExit = onExitAnimEditor;
    }
}
}
