/*
 * Keeps one shared table of currently active input actions, keyed by action name, each holding its
 * latest raw value, and turns entries into and out of that table into press and release callbacks.
 * A PlayerInput is attached through SetPlayerInput, and its onActionTriggered events flow into the
 * OnTriggered delegate. Resting phases remove the entry; any other phase copies the value bytes in
 * through Set. Set fires onDown only when a name first enters the table, and Remove fires onUp
 * only when it leaves, so a held action fires each handler once per press. SetFloat and SetVector2
 * inject values through the same path, and the getters read back whichever overlaid field matches
 * the action's type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GALROTO.UI
{
    public class InputManager
    {
        /// <summary>
        /// Overlays every supported value type at offset zero, so the input system can copy raw
        /// bytes into one slot and readers pick the matching field. Its size is that of the largest
        /// member, the 16-byte Quaternion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct InputValue
        {
            [FieldOffset(0)] public Quaternion quat;
            [FieldOffset(0)] public Vector3 vec3;
            [FieldOffset(0)] public Vector2 vec2;
            [FieldOffset(0)] public float f;
            [FieldOffset(0)] public int i;
            [FieldOffset(0)] public bool b;
        }

        /// <summary>
        /// Created on first access to Instance; with the constructor private, this is the only
        /// instance.
        /// </summary>
        private static InputManager instance;
        public static InputManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InputManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Maps action name to its latest value. Whether a key is present is what IsPressing
        /// reports as held.
        /// </summary>
        private Dictionary<string, InputValue> dics;
        

        /// <summary>
        /// Per-name multicast delegates fired on press and release; a name with no handlers has no
        /// key.
        /// </summary>
        private Dictionary<string, Action> onDowns;
        private Dictionary<string, Action> onUps;

        private PlayerInput _playerInput;
        public PlayerInput playerInput => _playerInput;
        

        /// <summary>
        /// Upper bound for the byte copy in OnTriggered; with the Quaternion member this is 16.
        /// </summary>
        private static unsafe int InputValueSize = sizeof(InputValue);
        private Action<InputAction.CallbackContext> OnTriggered;

        public void GetAllKeys(List<string> list)
        {
            if (list == null || dics == null)
            {
                return;
            }
            
            // The list is cleared only after both null checks pass, so a null table leaves the
            // caller's list untouched.
            list.Clear();
            
            foreach (var pair in dics)
            {
                list.Add(pair.Key);
            }
        }
        
        private InputManager()
        {
            dics = new Dictionary<string, InputValue>();
            onDowns = new Dictionary<string, Action>();
            onUps = new Dictionary<string, Action>();
            OnTriggered = (callback =>
            {
                var name = callback.action.name;
                // Disabled, Waiting or Canceled (a release) means the action is back at rest, so the
                // entry is dropped and onUp fires.
                if (callback.phase == InputActionPhase.Disabled || callback.phase == InputActionPhase.Waiting || callback.phase == InputActionPhase.Canceled)
                {
                    Remove(name);
                    return;
                }

                var type = callback.valueType;
                var inputValue = new InputValue();
                // Bytes are copied straight from the callback into the local struct. A Vector2
                // action reports 8 bytes, so 8 are copied and the rest stay zero. A value larger
                // than 16 bytes is cut to its first 16, so the copy stays within the struct.
                var size = callback.valueSizeInBytes;
                if (size <= InputValueSize)
                {
                    unsafe
                    {
                        callback.ReadValue(&inputValue,size );
                    }
                }
                else
                {
                    unsafe
                    {
                        callback.ReadValue(&inputValue, InputValueSize);
                    }
                }

                Set(name, inputValue);
            });
        }

        /// <summary>
        /// A null action is ignored. Delegates are immutable, so the combined delegate must be
        /// written back to the dictionary for the addition to take effect.
        /// </summary>
        private void AddInputHandler(string name, Dictionary<string, Action> dict, Action action)
        {
            if (action != null)
            {
                if (dict.TryGetValue(name, out var callback))
                {
                    callback += action;
                    dict[name] = callback;
                }
                else
                {
                    dict[name] = action;
                }
            }
        }

        private void RemoveInputHandler(string name, Dictionary<string, Action> dict, Action action)
        {
            if (dict != null && dict.TryGetValue(name, out var callback))
            {
                // Removing the last registered handler yields null, and the key is then dropped so
                // the table holds no empty entries. Removing a handler that was never added leaves
                // the delegate unchanged.
                callback -= action;
                if (callback == null)
                {
                    dict.Remove(name);
                }
                else
                {
                    dict[name] = callback;
                }
            }
        }

        /// <summary>
        /// Either handler may be null, and only the non-null ones are registered; a null or empty
        /// name is ignored.
        /// </summary>
        public void AddInputHandler(string name, Action onDown, Action onUp)
        {
            if (!string.IsNullOrEmpty(name))
            {
                AddInputHandler(name, onDowns, onDown);
                AddInputHandler(name, onUps, onUp);
            }
        }

        public void AddPressInputHandler(string name, Action onDown)
        {
            if (!string.IsNullOrEmpty(name))
            {
                AddInputHandler(name, onDowns, onDown);
            }
        }

        public void RemoveInputHandler(string name, Action onDown, Action onUp)
        {
            if (!string.IsNullOrEmpty(name))
            {
                RemoveInputHandler(name, onDowns, onDown);
                RemoveInputHandler(name, onUps, onUp);
            }
        }

        public void RemovePressInputHandler(string name, Action onDown)
        {
            if (!string.IsNullOrEmpty(name))
            {
                RemoveInputHandler(name, onDowns, onDown);
            }
        }

        /// <summary>
        /// Drops every press and release handler for the name at once, unlike the overload that
        /// removes specific delegates.
        /// </summary>
        public void RemoveInputHandler(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                onDowns.Remove(name);
                onUps.Remove(name);
            }
        }
        
        public void RemoveAllInputHandlers()
        {
            onDowns.Clear();
            onUps.Clear();
        }

        /// <summary>
        /// pressing is true only when the name was absent before this call. Repeated callbacks for
        /// a held action therefore update the value without firing onDown again, and callEvent
        /// false stores the value silently.
        /// </summary>
        private void Set(string name, InputValue value, bool callEvent = true)
        {
            var pressing = callEvent ? !dics.ContainsKey(name) : false;
            dics[name] = value;
            if (pressing)
            {
                if (onDowns.TryGetValue(name, out var action))
                {
                    action();
                }
            }
        }

        /// <summary>
        /// onUp runs only if the name was in the table, so a release for an action that was never
        /// stored fires nothing.
        /// </summary>
        public void Remove(string name, bool callEvent = true)
        {
            if (dics.ContainsKey(name))
            {
                dics.Remove(name);
                if (callEvent)
                {
                    if (onUps.TryGetValue(name, out var action))
                    {
                        action();
                    }
                }
            }
        }

        public static void SetPlayerInput(PlayerInput input) => Instance._SetPlayerInput(input);
        
        /// <summary>
        /// The gyroscope and attitude sensor, when present, are enabled so that actions bound to
        /// them deliver values.
        /// </summary>
        private void _SetPlayerInput(PlayerInput input)
        {
            if (Gyroscope.current != null)
            {
                InputSystem.EnableDevice(Gyroscope.current);
            }

            if (AttitudeSensor.current != null)
            {
                InputSystem.EnableDevice(AttitudeSensor.current);
            }
            // The old PlayerInput is unsubscribed before the field is replaced, so its callbacks
            // stop reaching the table.
            if (input != _playerInput)
            {
                if (_playerInput != null)
                {
                    _playerInput.onActionTriggered -= OnTriggered;
                }
            }

            _playerInput = input;
            if (_playerInput != null)
            {
                _playerInput.onActionTriggered += OnTriggered;
            }

            // Values from the previous input are discarded without firing onUp handlers.
            dics.Clear();
        }

        public void SetFloat(string name, float value , bool callEvent = true)
        {
            if (!string.IsNullOrEmpty(name))
            {
                Set(name, new InputValue()
                {
                    f = value
                }, callEvent);
            }
        }
        public void SetVector2(string name, Vector2 value , bool callEvent = true)
        {
            if (!string.IsNullOrEmpty(name))
            {
                Set(name, new InputValue()
                {
                    vec2 = value
                }, callEvent);
            }
        }

        /// <summary>
        /// A name counts as pressed while it has an entry, which lasts from its first non-resting
        /// callback or Set call until Remove.
        /// </summary>
        public bool IsPressing(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                return dics.ContainsKey(name);
            }

            return false;
        }
        public bool TryGetVector2(string name,out Vector2 value)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // On a miss the out struct is default, so value comes out as the zero vector while
                // the method returns false.
                var v = dics.TryGetValue(name, out var inputValue);
                value = inputValue.vec2;
                return v;
            }
            value = Vector2.zero;
            return false;
        }

        public bool TryGetVector3(string name,out Vector3 value)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var v = dics.TryGetValue(name, out var inputValue);
                value = inputValue.vec3;
                return v;
            }

            value = Vector3.zero;
            return false;
        }

        public bool TryGetQuaternion(string name,out Quaternion value)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var v = dics.TryGetValue(name, out var inputValue);
                // Unlike the other getters, a miss yields the identity rotation rather than the
                // zeroed struct.
                if (!v)
                {
                    value = Quaternion.identity;
                    return v;
                }
                value = inputValue.quat;
                return v;
            }

            value = Quaternion.identity;
            return false;
        }
        public bool TryGetFloat(string name , out float value)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var v = dics.TryGetValue(name, out var inputValue);
                value = inputValue.f;
                return v;
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// Returns zero for an empty name or an absent action, so a missing action looks the same
        /// as a zero value; TryGetVector2 tells the two apart.
        /// </summary>
        public Vector2 GetVector2(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                if(dics.TryGetValue(name, out var inputValue))
                {
                    return inputValue.vec2;
                }
            }

            return Vector2.zero;
        }

        public float GetFloat(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                if (dics.TryGetValue(name, out var inputValue))
                {
                    return inputValue.f;
                }
            }

            return 0;
        }
    }
}
