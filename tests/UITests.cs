/*
 * Drives single UI components in the engine host without starting the whole program: a yes/no box,
 * the language text manager, a touch joystick, a hide timer and an idle fader. Each test builds
 * its objects by hand, advances frames or seconds through Host, and reads results from component
 * state or from the console's tree and click commands.
 */
using System.Collections.Generic;
using Content.Scritps;
using GALROTO.UI;
using MILAREL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class UITests : EngineTest
    {
        // As UIPageCtrl.LoadPage does it: the page's prefab, instantiated and named after the page.
        private static GameObject LoadPage(string pageName)
        {
            var page = Object.Instantiate(Resources.Load<GameObject>("UI/" + pageName));
            page.name = pageName;
            return page;
        }

        [Theory]
        [InlineData("yesBtn", true)]
        [InlineData("noBtn", false)]
        public void BoxYesAndNoReportsTheClickedChoiceAndIsDestroyed(string button, bool expected)
        {
            var page = LoadPage("BoxYesAndNo");
            var answers = new List<bool>();
            page.GetComponent<BoxYesAndNo>().Show("Delete it?", "Yes", "No", answers.Add);
            Host.Frame();

            var tree = ConsoleScreen.Execute("tree");
            Assert.Contains("BoxYesAndNo/desc \"Delete it?\"", tree);
            Assert.Contains("BoxYesAndNo/noBtn/Text \"No\"", tree);

            // The click must print nothing and report exactly one answer, true for yes and false
            // for no, and it must hide the page at once.
            Assert.Equal("", ConsoleScreen.Execute("click BoxYesAndNo/" + button));
            Assert.Equal(new[] { expected }, answers);
            Assert.False(page.activeSelf);
            // Destroy only takes effect at the end of the frame, so the page compares equal to
            // null (Unity's overloaded equality) only after one more frame.
            Host.Frame();
            Assert.True(page == null);
            Assert.DoesNotContain("BoxYesAndNo", ConsoleScreen.Execute("tree"));
        }

        [Fact]
        public void TextManagerTranslatesAndTellsLanguageKeysOfAChange()
        {
            TextManager.CurLanguage = Language.CN;
            Assert.Equal("导入所有资源", TextManager.GetText("导入所有资源"));
            // An unknown key comes back as the key itself.
            Assert.Equal("no such key", TextManager.GetText("no such key"));

            var label = new GameObject("label", typeof(RectTransform));
            label.AddComponent<TextMeshProUGUI>();
            var key = label.AddComponent<LanguageKey>();
            key.TMPText = label.GetComponent<TMP_Text>();
            key.key = "导入所有资源";
            // The label gets its text only after a frame has run.
            Host.Frame();
            Assert.Equal("导入所有资源", key.TMPText.text);

            // No frame runs between setting the language and the check, so the change reaches the
            // existing label at once.
            TextManager.CurLanguage = Language.EN;
            Assert.Equal("Import all resources", key.TMPText.text);
            Assert.Equal(Language.EN, TextManager.CurLanguage);
            Object.DestroyImmediate(label);
            // onLanguageChange is static and outlives the test, so its listeners are dropped to
            // keep later language changes away from the destroyed label.
            TextManager.onLanguageChange.RemoveAllListeners();
        }

        [Fact]
        public void JoystickDragSetsTheMoveVectorWithinItsRadiusUntilReleased()
        {
            var group = new GameObject("pad", typeof(RectTransform)).AddComponent<TouchGroup>();
            var stick = new GameObject("stick", typeof(RectTransform)).AddComponent<Joystick>();
            stick.transform.SetParent(group.transform, false);
            stick.SetMode(Joystick.JoystickMode.FullScreen);
            Host.Frame();

            // Pointer 1 starts at (100, 100); the drag from pointer 2 is ignored, so Move stays
            // zero.
            stick.OnPointerDown(new PointerEventData(null) { pointerId = 1, position = new Vector2(100, 100) });
            stick.OnDrag(new PointerEventData(null) { pointerId = 2, position = new Vector2(500, 100) });
            Assert.Equal(Vector2.zero, InputManager.Instance.GetVector2("Move"));

            // Offset (30, 40) has length 50 and passes unchanged; offset (200, 0) is clamped to
            // length 80, giving (80, 0).
            stick.OnDrag(new PointerEventData(null) { pointerId = 1, position = new Vector2(130, 140) });
            Assert.Equal(new Vector2(30, 40), InputManager.Instance.GetVector2("Move"));
            stick.OnDrag(new PointerEventData(null) { pointerId = 1, position = new Vector2(300, 100) });
            Assert.Equal(new Vector2(80, 0), InputManager.Instance.GetVector2("Move"));

            stick.OnPointerUp(new PointerEventData(null) { pointerId = 1, position = new Vector2(300, 100) });
            Assert.False(InputManager.Instance.IsPressing("Move"));
        }

        [Fact]
        public void UITimerHidesItsObjectAfterDelayAndDurationAndRestartsOnEnable()
        {
            var go = new GameObject("timer");
            var timer = go.AddComponent<UITimer>();
            // The object hides after delay plus duration, 1 + 2 = 3 s, so it is still shown at 2.9
            // s and hidden at 3.1 s.
            timer.delayTime = 1;
            timer.duration = 2;
            Host.RunFor(2.9f);
            Assert.True(go.activeSelf);
            Host.RunFor(0.2f);
            Assert.False(go.activeSelf);

            // Re-enabling starts the count again from zero, so the object is still shown 2.9 s
            // later.
            go.SetActive(true);
            Host.RunFor(2.9f);
            Assert.True(go.activeSelf);
        }

        [Fact]
        public void AutoCanvasGroupAlphaHideShowsOnClickAndFadesAfterThreeIdleSeconds()
        {
            var root = new GameObject("play", typeof(RectTransform));
            var idle = new GameObject("idle", typeof(RectTransform));
            idle.transform.SetParent(root.transform, false);
            var hide = root.AddComponent<AutoCanvasGroupAlphaHide>();
            hide.idleCollider = idle;
            hide.playContent = root.AddComponent<CanvasGroup>();
            // The content starts hidden; a click on the idle area brings it to full alpha.
            hide.playContent.alpha = 0;
            Host.Frame();

            ConsoleScreen.Execute("click play/idle");
            Assert.Equal(1f, hide.playContent.alpha);
            Host.RunFor(2f);
            // Moving the mouse at 2 s restarts the idle count, so the content is still shown at 4
            // s and fades only after 3.1 s without input.
            ConsoleScreen.Execute("mouse 0 10 10");
            Host.RunFor(2f);
            Assert.Equal(1f, hide.playContent.alpha);
            Host.RunFor(1.1f);
            Assert.Equal(0f, hide.playContent.alpha);
        }
    }
}
