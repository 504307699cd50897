/*
 * Holds a microphone name and speaker id as process-wide statics.
 */
using Content.Scritps;
using UnityEngine;

namespace Content.MicroPhone
{
    public class AudioSpeakConfig
    {
        public static string microPhoneName;
        public static int speakerId;
    }
}
