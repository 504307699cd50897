/*
 * Checks the started program end to end: the desktop girl page and the avatar's head bone are
 * present, and the system cache file is rewritten within ten seconds. A component that throws
 * every frame must bring up the exception page with the exception's message and stack trace, and
 * the page must close when its close button is clicked.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class StartTests : ProgramTest
    {
        public StartTests(ProgramFixture program) : base(program)
        {
        }

        /// <summary>
        /// Throws on every Update, so each frame it lives raises the same exception.
        /// </summary>
        private class Broken : MonoBehaviour
        {
            private void Update()
            {
                throw new InvalidOperationException("broken in a frame");
            }
        }

        [Fact]
        public void TheProgramShowsTheDesktopGirlWithTheAvatarAndCachesTheSystemEveryTenSeconds()
        {
            Assert.Contains("UIPageCtrl(Clone)/AIDesktopGirlPage\n", ConsoleScreen.Execute("tree"));
            Assert.NotNull(GameObject.Find("AvatarRoot").GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.Head));
            var cache = DictDataManager.PersisUserDirPath + "/systemCacheData";
            File.Delete(cache);
            // The cache was deleted just before, so finding it again after ten seconds plus a 0.1
            // s margin shows the periodic write ran.
            Host.RunFor(10.1f);
            Assert.True(File.Exists(cache));
        }

        [Fact]
        public void AnExceptionInAFrameShowsTheExceptionPageWithItsStackTrace()
        {
            var broken = new GameObject("broken").AddComponent<Broken>();
            Host.RunFrames(2);
            // Destroyed after two frames so that no further exceptions pile up.
            UnityEngine.Object.Destroy(broken.gameObject);

            var tree = ConsoleScreen.Execute("tree");
            Assert.Contains("ExceptionPage/desc \"System.InvalidOperationException: broken in a frame", tree);
            Assert.Contains("Broken.Update()", tree);
            Host.Frame();
            ConsoleScreen.Execute("click ExceptionPage/closeBtn");
            Assert.DoesNotContain("ExceptionPage/desc", ConsoleScreen.Execute("tree"));
        }
    }
}
