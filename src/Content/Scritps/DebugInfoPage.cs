/*
 * Holds text fields for physics timing and avatar positions; nothing is updated each frame.
 */
using TMPro;
using UnityEngine;

namespace Content.Scritps
{
public class DebugInfoPage : MonoBehaviour
{
    public TMP_Text physicsCostTime;
    public TMP_Text  mainAvatarPos;
    public TMP_Text  mainAvatarResPos;
    void Update()
    {
        
    }  
}
}
