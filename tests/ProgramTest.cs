using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Tests.ProgramFirst", "Tests")]

namespace Tests
{
    /// <summary>
    /// The program started once, as the Player starts it, for the tests of the "Program" collection:
    /// its singletons are static, as in Unity, so it starts only once in a process.
    /// </summary>
    public sealed class ProgramFixture
    {
        public readonly string dataDir = Path.Combine(Path.GetTempPath(), "unity-tests", "Program");

        public ProgramFixture()
        {
            if (Directory.Exists(dataDir))
                Directory.Delete(dataDir, true);
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, dataDir);
            Host.Reset();
            Player.CreateMainScene();
            Host.RunFrames(2);
        }
    }

    // The program's collection runs first, while no other test has touched the program's singletons.
    public sealed class ProgramFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == "Program" ? 0 : 1);
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    [Collection("Program")]
    public abstract class ProgramTest
    {
        protected readonly ProgramFixture program;

        protected ProgramTest(ProgramFixture program)
        {
            this.program = program;
            Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, program.dataDir);
            Host.Attach();
        }
    }
}
