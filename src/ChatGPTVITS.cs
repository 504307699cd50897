using UnityEngine;

/// <summary>
/// Marks the settings tab of the ChatGPT and VITS settings; SettingPage opens the tab by this name.
/// </summary>
public class ChatGPTVITS : MonoBehaviour
{
}
