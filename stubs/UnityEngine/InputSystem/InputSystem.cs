// Stand-in for Unity's Input System package: PlayerInput and the action callback that GALROTO's InputManager reads.
using System;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds only the names, phases and raw value bytes of actions; PlayerInput's onActionTriggered
    /// event is declared, but nothing in this stub raises it.
    /// </summary>
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public class InputDevice
    {
        public bool enabled { get; internal set; }
    }

    public class Gyroscope : InputDevice
    {
        public static Gyroscope current { get; internal set; }
    }

    public class AttitudeSensor : InputDevice
    {
        public static AttitudeSensor current { get; internal set; }
    }

    public static class InputSystem
    {
        public static void EnableDevice(InputDevice device)
        {
            device.enabled = true;
        }
    }

    public class InputAction
    {
        public string name { get; }

        public InputAction(string name)
        {
            this.name = name;
        }

        public struct CallbackContext
        {
            private readonly byte[] _value;

            public CallbackContext(InputAction action, InputActionPhase phase, Type valueType, byte[] value)
            {
                this.action = action;
                this.phase = phase;
                this.valueType = valueType;
                _value = value;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public Type valueType { get; }

            public int valueSizeInBytes
            {
                get { return _value == null ? 0 : _value.Length; }
            }

            public unsafe void ReadValue(void* buffer, int bufferSize)
            {
                var n = Math.Min(bufferSize, valueSizeInBytes);
                for (var i = 0; i < n; i++)
                    ((byte*)buffer)[i] = _value[i];
            }
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public event Action<InputAction.CallbackContext> onActionTriggered;
    }
}
