using System.Globalization;
using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// Debug and performance switches. Values chosen on the settings pages are kept in PlayerPrefs
    /// so they survive a restart; the display-only debug flags last for the run.
    /// </summary>
    public static class DebugSetting
    {
        static DebugSetting()
        {
            // Stored frame rates take effect at start, not only when the settings page opens.
            Application.targetFrameRate = TargetRenderFPS;
            Time.fixedDeltaTime = 1f / TargetPhysicsFPS;
        }

        public static bool compressTexture { get; private set; }

        /// <summary>
        /// Texture compression is on unless the debug page switched it off.
        /// </summary>
        public static void SetPlatformCompressTexture()
        {
            compressTexture = PlayerPrefs.GetInt("DebugSetting_CompressTexture", 1) == 1;
        }

        // VRoid Hub models are not copied to disk.
        public static bool SaveVRMData = false;

        public static bool cacheAvatar
        {
            get { return PlayerPrefs.GetInt("DebugSetting_CacheAvatar", 1) == 1; }
            set { PlayerPrefs.SetInt("DebugSetting_CacheAvatar", value ? 1 : 0); }
        }

        public static bool GetAvatarSplit()
        {
            return PlayerPrefs.GetInt("DebugSetting_AvatarSplit", 0) == 1;
        }

        public static void SetAvatarSplit(bool split)
        {
            PlayerPrefs.SetInt("DebugSetting_AvatarSplit", split ? 1 : 0);
        }

        public static PhysicType physicType
        {
            get { return (PhysicType)PlayerPrefs.GetInt("DebugSetting_PhysicType", (int)PhysicType.Unity); }
            set { PlayerPrefs.SetInt("DebugSetting_PhysicType", (int)value); }
        }

        public static int TargetRenderFPS
        {
            get { return PlayerPrefs.GetInt("DebugSetting_TargetRenderFPS", 60); }
            set
            {
                PlayerPrefs.SetInt("DebugSetting_TargetRenderFPS", value);
                Application.targetFrameRate = value;
            }
        }

        /// <summary>
        /// Applied as the fixed step, e.g. 50 gives Time.fixedDeltaTime 0.02. Values below 1 count
        /// as 1.
        /// </summary>
        public static int TargetPhysicsFPS
        {
            get { return Mathf.Max(1, PlayerPrefs.GetInt("DebugSetting_TargetPhysicsFPS", 50)); }
            set
            {
                PlayerPrefs.SetInt("DebugSetting_TargetPhysicsFPS", value);
                Time.fixedDeltaTime = 1f / Mathf.Max(1, value);
            }
        }

        /// <summary>
        /// The rate at which the animation players step their frames.
        /// </summary>
        public static int TargetAnimFPS
        {
            get { return PlayerPrefs.GetInt("DebugSetting_TargetAnimFPS", 30); }
            set { PlayerPrefs.SetInt("DebugSetting_TargetAnimFPS", value); }
        }

        public static float cameraMoveFactor
        {
            get { return GetFloat("DebugSetting_CameraMoveFactor", 1f); }
            set { SetFloat("DebugSetting_CameraMoveFactor", value); }
        }

        public static float cameraZoomInFactor
        {
            get { return GetFloat("DebugSetting_CameraZoomInFactor", 1f); }
            set { SetFloat("DebugSetting_CameraZoomInFactor", value); }
        }

        public static float cameraRotationFactor
        {
            get { return GetFloat("DebugSetting_CameraRotationFactor", 1f); }
            set { SetFloat("DebugSetting_CameraRotationFactor", value); }
        }

        public static bool showCaptureNode;

        public static bool showTouchInfo;

        public static bool showOptimizeInfo;

        public static bool Set_autoFollowCamera = true;

        public static bool autoChat
        {
            get { return PlayerPrefs.GetInt("DebugSetting_AutoChat", 0) == 1; }
            set { PlayerPrefs.SetInt("DebugSetting_AutoChat", value ? 1 : 0); }
        }

        public static bool autoPopChatContent
        {
            get { return PlayerPrefs.GetInt("DebugSetting_AutoPopChatContent", 1) == 1; }
            set { PlayerPrefs.SetInt("DebugSetting_AutoPopChatContent", value ? 1 : 0); }
        }

        // Floats are kept as invariant text, so a comma locale reads them back the same.
        private static float GetFloat(string key, float defaultValue)
        {
            float value;
            return float.TryParse(PlayerPrefs.GetString(key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private static void SetFloat(string key, float value)
        {
            PlayerPrefs.SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}
