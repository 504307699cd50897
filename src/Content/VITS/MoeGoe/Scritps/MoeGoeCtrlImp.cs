using System;
using System.Collections.Generic;

namespace Content.VITS.MoeGoe.Scritps
{
    /// <summary>
    /// One MoeGoe backend: the local MoeGoe.exe (MoeGoeCtrlLocalImp) or the local HTTP service
    /// (MoeGoeCtrlOnlineImp).
    /// </summary>
    public interface MoeGoeCtrlImp {
        void CheckModel();
        void SaveAudio(string filePath, string text, int speaker, long token, Action<VITSResponse> resolveVits);
        void ConvertAudio(string filePath, string sourceFile, int speaker, long token, Action<VITSResponse> resolveVits);
        List<string> GetSpeakers();
        void SetModelPath(string path);
        void SetConfigPath(string path);
        void SetEXEPath(string path);
        string GetModelPath();
        string GetConfigPath();
        string GetEXEPath();
        /// <summary>
        /// In the local implementation, true only when the exe, model and config files all exist.
        /// </summary>
        bool IsEnvReady();
        /// <summary>
        /// Stops the backend's processes; the local implementation starts them again on its next
        /// CheckModel.
        /// </summary>
        void Destroy();
        MoeGoeTTSImp GetMoeGoeTTSImp();
        MoeGoeVTSImp MoeGoeVTSImp();
    }
}
