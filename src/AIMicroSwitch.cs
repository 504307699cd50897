/*
 * Cycles the chosen microphone through Microphone.devices on each click of the attached
 * AICircleItem, storing the name in AudioSpeakConfig, showing it and broadcasting
 * ChangeMicroPhone.
 */
using Content.MicroPhone;
using Content.Scritps;
using TMPro;
using UnityEngine;


public class AIMicroSwitch : MonoBehaviour
{
    public TMP_Text microName;

    private int currentMicroIndex;

    private void Start()
    {
        GetComponent<AICircleItem>().click += OnSwitch;
        microName.text = AudioSpeakConfig.microPhoneName;
    }

    private void OnSwitch(AICircleItem obj)
    {
        SwitchMicroPhone();
    }

    private void SwitchMicroPhone()
    {
        if (Microphone.devices.Length < 2)
        {
            return;
        }

        // The index starts at 0, so the first click picks device 1. With 3 devices, index 2
        // becomes 3 % 3 = 0 and wraps to the first.
        currentMicroIndex++;
        currentMicroIndex %= Microphone.devices.Length;
        AudioSpeakConfig.microPhoneName = Microphone.devices[currentMicroIndex];
        microName.text = AudioSpeakConfig.microPhoneName;
        GlobalInteraction.Invoke(GlobalInteractionMessageId.ChangeMicroPhone, AudioSpeakConfig.microPhoneName);
    }
}
