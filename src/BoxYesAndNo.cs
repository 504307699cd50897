/*
 * A one-shot yes/no dialog: Show sets the texts and stores the callback, and either button hides
 * the box, reports true or false, then destroys it.
 */
using UnityEngine;
using MILAREL.UI;
using System;
using TMPro;

public class BoxYesAndNo : MonoBehaviour
{
    public TMP_Text desc;
    public GameObject yesBtn;
    public GameObject noBtn;

    // Start is called before the first frame update
    void Start()
    {
        UGUIEventListener.Get(yesBtn).onClick = OnYes;
        UGUIEventListener.Get(noBtn).onClick = OnNo;
    }

    private void OnNo(GameObject obj)
    {
        // Hiding before the callback and destroying after it means a box is never reused once it
        // has answered.
        gameObject.SetActive(false);
        onCall?.Invoke(false);
        GameObject.Destroy(gameObject);
    }

    private void OnYes(GameObject obj)
    {
        gameObject.SetActive(false);
        onCall?.Invoke(true);
        GameObject.Destroy(gameObject);
    }
     Action<bool> onCall;
    public void Show(string _desc, string yes, string no, Action<bool> _onCall)
    {
        gameObject.SetActive(true);
        desc.text = _desc;
        yesBtn.GetComponentInChildren<TMP_Text>(true).text = yes;
        noBtn.GetComponentInChildren<TMP_Text>(true).text = no;
        onCall = _onCall;
    }

}
