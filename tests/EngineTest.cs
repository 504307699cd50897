using System;
using System.IO;
using Content.Scritps;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Gives each test class its own persistentDataPath folder and a cleared scene.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string dataDir;

        protected EngineTest()
        {
            dataDir = Path.Combine(Path.GetTempPath(), "unity-tests", GetType().Name);
            if (Directory.Exists(dataDir))
                Directory.Delete(dataDir, true);
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, dataDir);
            Host.Reset();
        }

        // As the Player starts: the main scene, Main, and a frame for the desktop page. The avatars, pooled
        // models and head images that an earlier start left in the static controllers go first.
        protected static void StartProgram()
        {
            TeamInstanceCtrl.Instance.DeleteTeamAvatars();
            HomeInstanceCtrl.Instance.DestroyHomeAvatar();
            GlobalResManager.Instance.ReleaseCacheData();
            GlobalResManager.Instance.cacheTextures.Clear();
            Player.CreateMainScene();
            Host.RunFrames(2);
        }

        public virtual void Dispose()
        {
            Host.Reset();
        }
    }
}
