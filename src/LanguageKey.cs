/*
 * Binds a TMP text to a translation key: in play mode it shows TextManager's text for key on start
 * and on each language change, while in the editor it copies the current text into key.
 */
using TMPro;
using UnityEngine;


[DisallowMultipleComponent]
[ExecuteAlways]
public class LanguageKey : MonoBehaviour
{
    public TMP_Text TMPText;
    public string key;

    void Start()
    {
        TextManager.onLanguageChange.AddListener(OnLanguageChange);
        OnLanguageChange();
    }

    void OnDestroy()
    {
        TextManager.onLanguageChange.RemoveListener(OnLanguageChange);
    }

    private void OnLanguageChange()
    {
        if (Application.isPlaying)
        {
            TMPText.text = TextManager.GetText(key);
        }
        else
        {
            TMPText = GetComponent<TMP_Text>();
            key = TMPText.text;
        }
    }



    private void OnValidate()
    {
        TMPText = GetComponent<TMP_Text>();
        key = TMPText.text;
    }
}
