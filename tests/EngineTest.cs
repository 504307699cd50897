using System;
using System.IO;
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

        public virtual void Dispose()
        {
            Host.Reset();
        }
    }
}
