using Content.Scritps;
using TMPro;
using UnityEngine;
using MILAREL.UI;

public class GameCopyrightPage : MonoBehaviour
{
    public GameObject btn;
    public GameObject copyright;
    public GameObject privateProtect;

    public TMP_Text appPrivate;
    public TMP_Text appCopyRight;

    private void Start()
    {
        UGUIEventListener.Get(btn).onClick = Onbtn;
        UGUIEventListener.Get(copyright).onClick = Oncopyright;
        UGUIEventListener.Get(privateProtect).onClick = OnprivateProtect;
        appPrivate.text = TextManager.GetText("ai_assistant_private");
        appCopyRight.text = TextManager.GetText("ai_assistant_copyright");

    }

    private void OnprivateProtect(GameObject obj)
    {
        PlayerPrefs.SetInt("ReadPrivate", 1);
    }

    private void Oncopyright(GameObject obj)
    {
        PlayerPrefs.SetInt("ReadCopyright", 1);
    }

    private void Onbtn(GameObject obj)
    {
        // Only the key's presence is checked, and the ReadPrivate flag plays no part in this gate.
        if (!PlayerPrefs.HasKey("ReadCopyright"))
        {
            UIPageCtrl.Instance.ShowTips(TextManager.GetText("请点击阅读完《免责申明》后再开始游戏"));
            return;
        }

        UIPageCtrl.Instance.HidePage("GameCopyrightPage");
    }
}
