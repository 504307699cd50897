/*
 * Unit checks of smaller engine pieces: the chat history that gets posted, a limited scale's
 * bounds, the shared coroutine runner, a panel that follows its own height, and licence flags.
 * Most tests build the object under test directly and advance frames and time through Host, so
 * that Update calls, coroutine steps and waits run as the engine would run them.
 */
using System.Collections;
using System.Collections.Generic;
using ChatGPTWrapper;
using Content.Scritps;
using MILAREL.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CoreTests : EngineTest
    {
        [Fact]
        public void GetPostMessageKeepsThePromptAndTrimsOldMessagesPastTheLimit()
        {
            var chat = new Chat();
            chat.Init("prompt");
            chat.AppendMessage(Chat.Speaker.User, "hi");
            // With a short history nothing is trimmed, so the posted list matches CurrentChat
            // element by element.
            Assert.Equal(chat.CurrentChat, chat.GetPostMessage());
            Assert.Equal("assistant", Append(chat, Chat.Speaker.ChatGPT, 1000).role);
            Append(chat, Chat.Speaker.User, 1000);
            var newest = Append(chat, Chat.Speaker.ChatGPT, 1000);

            var posted = chat.GetPostMessage();

            // 1000 + 9 + 4 counted per reply: the two newest fit in 2560, the third crosses the limit and is still sent.
            Assert.Equal(4, posted.Count);
            // Only the posted list is trimmed: the prompt stays first, "hi" is the message left
            // out, and CurrentChat still holds all five entries.
            Assert.Equal("prompt", posted[0].content);
            Assert.Same(newest, posted[3]);
            Assert.Equal(5, chat.CurrentChat.Count);
        }

        /// <summary>
        /// Returns the entry just added, which relies on AppendMessage putting it at the end of
        /// CurrentChat.
        /// </summary>
        private static Message Append(Chat chat, Chat.Speaker speaker, int length)
        {
            chat.AppendMessage(speaker, new string('x', length));
            return chat.CurrentChat[chat.CurrentChat.Count - 1];
        }

        [Fact]
        public void RestoreChatDropsATrailingUserMessage()
        {
            var chat = new Chat();
            chat.Init("prompt");
            chat.RestoreChat(new List<Message> { new Message("assistant", "a"), new Message("user", "unanswered") });
            // The latest content read back is the assistant's reply, not the unanswered user line
            // that follows it.
            Assert.Equal("a", chat.GetLeatestSystemContent());
        }

        [Fact]
        public void LimitedScaleShiftsEachLimitByTwiceTheRangeAndNeverInverts()
        {
            var scale = new LimitedScale(0.9f, 1.2f, 0.6f, 0.5f);
            Assert.Equal(0.96f, scale.calcLimitMin, 4);
            Assert.Equal(1.2f, scale.calcLimitMax, 4);

            // After this update the minimum reaches 1.2, and the maximum is held equal to it
            // rather than falling below it.
            scale.UpdateScale(1f, 0f);
            Assert.Equal(1.2f, scale.calcLimitMin, 4);
            Assert.Equal(scale.calcLimitMin, scale.calcLimitMax);
        }

        [Fact]
        public void CoroutineInstanceRunsCoroutinesOverFramesAndIsRecreatedAfterDestroy()
        {
            var log = new List<string>();
            var first = CoroutineInstance.Instance;
            first.StartCoroutine(Steps(log));
            // StartCoroutine runs the routine up to its first yield at once, so start is logged
            // before any frame passes.
            Assert.Equal(new[] { "start" }, log);

            Host.Frame();
            // One frame resumes the routine, and yielding an IEnumerator runs Nested within that
            // same frame.
            Assert.Equal(new[] { "start", "next frame", "nested" }, log);
            Host.RunFor(0.4f);
            // 0.4 s is short of the 0.5 s wait; the next 0.2 s passes it.
            Assert.Equal(3, log.Count);
            Host.RunFor(0.2f);
            Assert.Equal("after half a second", log[3]);

            Object.Destroy(first.gameObject);
            // Destroy takes effect at the end of the frame, so the old instance is still returned
            // until a frame runs. After that, Unity's == reports it as null and Instance builds a
            // new CoroutineInstance object.
            Assert.Same(first, CoroutineInstance.Instance);
            Host.Frame();
            Assert.True(first == null);
            Assert.NotSame(first, CoroutineInstance.Instance);
            Assert.NotNull(GameObject.Find("CoroutineInstance"));
        }

        private static IEnumerator Steps(List<string> log)
        {
            log.Add("start");
            yield return null;
            log.Add("next frame");
            yield return Nested(log);
            yield return new WaitForSeconds(0.5f);
            log.Add("after half a second");
        }

        private static IEnumerator Nested(List<string> log)
        {
            log.Add("nested");
            yield break;
        }

        [Fact]
        public void AutopTopContentMovesDownByEachHeightChangeOverOne()
        {
            var go = new GameObject("content", typeof(RectTransform));
            var top = go.AddComponent<AutopTopContent>();
            top.rectTransform = (RectTransform)go.transform;
            top.lastHeight = 100;
            top.rectTransform.sizeDelta = new Vector2(0, 100.5f);
            Host.Frame();
            // A 0.5 change is within one, so nothing moves. The later -3 is 97 minus 100, which
            // shows this step did not move the reference height to 100.5 either.
            Assert.Equal(0f, top.rectTransform.anchoredPosition.y);

            top.rectTransform.sizeDelta = new Vector2(0, 97);
            Host.Frame();
            Assert.Equal(-3f, top.rectTransform.anchoredPosition.y, 4);
            Assert.Equal(97f, top.lastHeight);
        }

        [Fact]
        public void LicenceFlagsPersistInPlayerPrefs()
        {
            Assert.False(CacheUtil.HasLicense("models/a"));
            CacheUtil.SetLicense("models/a");
            Host.Reset();
            // The flag survives Host.Reset and is kept per path, so models/b is still unlicensed.
            Assert.True(CacheUtil.HasLicense("models/a"));
            Assert.False(CacheUtil.HasLicense("models/b"));
        }
    }
}
