/*
 * Each time the component is enabled, it fills the about panel's four text fields, taking the
 * version from the build and the notices from TextManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AboutContentSetting : MonoBehaviour
{
    public TMP_Text appName;
    public TMP_Text appVersion;
    public TMP_Text appPrivate;
    public TMP_Text appCopyRight;
    public void OnEnable()
    {
        appVersion.text = Application.version;
        appName.text = "AI Assistant";
        appPrivate.text = TextManager.GetText("ai_assistant_private");
        appCopyRight.text = TextManager.GetText("ai_assistant_copyright");

    }
}
