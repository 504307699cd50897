// Stand-in for Unity's engine: Input (keyboard, mouse and touches), fed by the console's `key` and `mouse` commands.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Presses from PressKey are stored per key as a frame range that GetKey, GetKeyDown and
    /// GetKeyUp test against Time.frameCount; BeginFrame closes a range once its hold time has
    /// passed, and EndFrame keeps the mouse position for the next frame's mouse axes.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private class Press
        {
            public int downFrame;
            public int upFrame = int.MaxValue;
            public float releaseTime;
        }

        private static readonly Dictionary<KeyCode, Press> s_presses = new Dictionary<KeyCode, Press>();
        private static Vector3 s_lastMouse;

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        /// <summary>
        /// Always 0 in this stub, as no touches are simulated.
        /// </summary>
        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        // A press seen from the next frame on, held for the given seconds (one frame when 0).
        public static void PressKey(KeyCode key, float holdSeconds = 0f)
        {
            s_presses[key] = new Press { downFrame = Time.frameCount + 1, releaseTime = Time.time + holdSeconds };
        }

        // Called by the loop at the start of each frame: releases the presses whose time is up.
        internal static void BeginFrame()
        {
            foreach (var p in s_presses.Values)
            {
                if (p.upFrame == int.MaxValue && Time.frameCount > p.downFrame && Time.time >= p.releaseTime)
                    p.upFrame = Time.frameCount;
            }
        }

        internal static void EndFrame()
        {
            s_lastMouse = mousePosition;
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            s_presses.Clear();
            mousePosition = s_lastMouse = Vector3.zero;
        }

        public static bool GetKey(KeyCode key)
        {
            return s_presses.TryGetValue(key, out var p) && Time.frameCount >= p.downFrame && Time.frameCount < p.upFrame;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_presses.TryGetValue(key, out var p) && Time.frameCount == p.downFrame;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_presses.TryGetValue(key, out var p) && Time.frameCount == p.upFrame;
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        public static bool GetButton(string buttonName)
        {
            switch (buttonName)
            {
                case "Jump":
                    return GetKey(KeyCode.Space);
                case "Fire1":
                    return GetKey(KeyCode.LeftControl) || GetMouseButton(0);
                // Unknown names give false in this stub, while Unity throws for a button that is
                // not set up.
                default:
                    return false;
            }
        }

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                // Unity smooths these axes over time; here they jump straight to -1, 0 or 1.
                case "Horizontal":
                    return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
                case "Vertical":
                    return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1f : 0f);
                case "Mouse X":
                    return (mousePosition.x - s_lastMouse.x) * 0.1f;
                case "Mouse Y":
                    return (mousePosition.y - s_lastMouse.y) * 0.1f;
                case "Mouse ScrollWheel":
                    return mouseScrollDelta.y * 0.1f;
                default:
                    return 0f;
            }
        }
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static class Cursor
    {
        public static Texture2D texture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
