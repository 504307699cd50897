/*
 * Only holds scene references to a prompt input field and a dropdown.
 */
using TMPro;
using UnityEngine;

public class ChatGirlItem : MonoBehaviour
{
    public TMP_InputField initPrompt;
    public TMP_Dropdown speakders;
}
