using Content.Scritps;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class PageTests : ProgramTest
    {
        public PageTests(ProgramFixture program) : base(program)
        {
        }

        [Fact]
        public void LoadingPageCountsItsShowsAndHidesAfterTenSecondsAtMost()
        {
            var pages = UIPageCtrl.Instance;
            pages.ShowLoading("loading");
            pages.ShowLoading("loading");
            pages.HideLoading();
            Assert.True(pages.HasShowedPage("LoadingPage"));
            pages.HideLoading();
            Assert.False(pages.HasShowedPage("LoadingPage"));

            pages.HideLoading();
            pages.ShowLoading("loading");
            Assert.True(pages.HasShowedPage("LoadingPage"));
            Host.RunFor(9.9f);
            Assert.True(pages.HasShowedPage("LoadingPage"));
            Host.RunFor(0.2f);
            Assert.False(pages.HasShowedPage("LoadingPage"));
        }

        [Fact]
        public void DraggingTheChatBubbleMovesItWithThePointer()
        {
            ConsoleScreen.Execute("mouse right 960 540");
            Host.RunFrames(3);
            ConsoleScreen.Execute("click OpenChatContent");
            Host.RunFrames(2);
            var move = UIPageCtrl.Instance.GetComponentInChildren<UIMovePart>();
            var content = move.GetContent();
            var before = content.anchoredPosition;
            var scale = content.parent.lossyScale.x;

            move.OnPointerDown(new PointerEventData(null) { position = new Vector2(400, 300) });
            move.OnDrag(new PointerEventData(null) { position = new Vector2(430, 280) });
            move.OnDrag(new PointerEventData(null) { position = new Vector2(450, 280) });

            var moved = (content.anchoredPosition - before) * scale;
            Assert.Equal(50f, moved.x, 3);
            Assert.Equal(-20f, moved.y, 3);

            // A position set back is kept within the page's canvas: up to 60 units below its top edge.
            move.SetContentAnchorPos(new Vector2(10f, 300f));
            Assert.Equal(new Vector2(10f, 300f), content.anchoredPosition);
            move.SetContentAnchorPos(new Vector2(10f, 900f));
            Assert.Equal(UIPageCtrl.Instance.GetComponent<RectTransform>().rect.height * 0.5f - 60f, content.anchoredPosition.y);
        }

        [Fact]
        public void ALanguageChosenOnTheSettingsPageChangesTheAboutTextsAndThePageCloses()
        {
            UIPageCtrl.Instance.OpenSetting("Language");
            Host.Frame();
            foreach (var (language, text) in new[] { ("EN", "Privacy Policy"), ("CN", "隐私政策") })
            {
                ConsoleScreen.Execute("click tabs/Language");
                ConsoleScreen.Execute("set I18NDropDown " + language);
                ConsoleScreen.Execute("click tabs/About");
                Assert.Contains("appPrivate \"" + text + "\"", ConsoleScreen.Execute("tree"));
            }
            ConsoleScreen.Execute("click exitSettingBtn");
            Assert.False(UIPageCtrl.Instance.HasShowedPage("SettingPage"));
        }
    }
}
