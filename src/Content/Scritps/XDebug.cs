/*
 * Wraps Unity's Debug logging and puts the current local time in front of each message. The
 * invariant culture keeps the timestamp format independent of the device locale, and no separator
 * is added between timestamp and message.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Content.Scritps
{
    public class XDebug
    {
        public static void Log(object message)
        {
            Debug.Log(DateTime.Now.ToString(CultureInfo.InvariantCulture) + message);
        }

        public static void LogWarning(object message)
        {
            Debug.LogWarning(DateTime.Now.ToString(CultureInfo.InvariantCulture) + message);
        }

        public static void LogError(object message)
        {
            Debug.LogError(DateTime.Now.ToString(CultureInfo.InvariantCulture) + message);
        }
    }
}
