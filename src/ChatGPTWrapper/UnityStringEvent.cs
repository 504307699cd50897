/*
 * Declares a serializable UnityEvent carrying one string, assignable in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ChatGPTWrapper
{
    [System.Serializable]
    public class UnityStringEvent : UnityEvent<string>
    {
    }
}
