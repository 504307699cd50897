/*
 * Error dialog: ShowTips activates the page and shows the message, and both the close and the
 * submit buttons hide it through UIPageCtrl under the name "ExceptionPage".
 */
using Content.Scritps;
using TMPro;
using UnityEngine;
using MILAREL.UI;

public class ExceptionPage : MonoBehaviour
{
    public TMP_Text desc;
    public GameObject closeBtn;
    public GameObject submitBtn;

    private void Start()
    {
        UGUIEventListener.Get(closeBtn).onClick = (o) => { UIPageCtrl.Instance.HidePage("ExceptionPage"); };
        UGUIEventListener.Get(submitBtn).onClick = (o) => { UIPageCtrl.Instance.HidePage("ExceptionPage"); };
    }

    public void ShowTips(string message)
    {
        gameObject.SetActive(true);
        desc.text = message;
    }
}
