/*
 * Drives three MonoBehaviours frame by frame through EngineLoop: Localization replacing a label's
 * key with its translation, Rotation and RotationZ turning a transform, and Slides cycling images
 * with fades. Each test resets EngineLoop, builds its GameObjects in code and advances time only
 * through RunFrame or RunFrames.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Client.Tests
{
    public class SmallComponentsTests
    {
        [Fact]
        public void LocalizationTranslatesTheKeyItsTextHoldsAndShowsAMissingKeyAsItIs()
        {
            EngineLoop.Reset();
            LocalizationManager.Init();
            var label = new GameObject("Label", typeof(RectTransform)).AddComponent<Text>();
            label.text = "matchFinishedWin";
            label.gameObject.AddComponent<Localization>();
            var missing = new GameObject("Missing", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            missing.text = "noSuchKey";
            missing.gameObject.AddComponent<Localization>();

            // One frame is enough for both Localization components to run.
            EngineLoop.RunFrame();

            Assert.Equal(LocalizationManager.GetLocalizedValue("matchFinishedWin"), label.text);
            Assert.NotEqual("matchFinishedWin", label.text);
            // After a successful translation the component removes itself. Unity's overloaded ==
            // reports a destroyed component as null where Assert.Null would not, so the comparison
            // is written out. A key with no translation keeps its text and its component.
            Assert.True(label.GetComponent<Localization>() == null);
            Assert.Equal("noSuchKey", missing.text);
            Assert.True(missing.GetComponent<Localization>() != null);
        }

        [Fact]
        public void RotationTurnsAroundYAndRotationZAroundZByItsSpeedEachFrame()
        {
            EngineLoop.Reset();
            // Every frame now advances time by 0.25 s.
            EngineLoop.FrameStep = 0.25f;
            var spinner = new GameObject("Spinner").AddComponent<Rotation>();
            var dial = new GameObject("Dial").AddComponent<RotationZ>();
            dial.speed = -40f;

            EngineLoop.RunFrame();

            Assert.Equal(50f, spinner.transform.eulerAngles.y, 3);
            // The dial turns -40 × 0.25 = -10 degrees, which eulerAngles reports as 350; the
            // spinner's default speed has to give 50 degrees in the same frame.
            Assert.Equal(350f, dial.transform.eulerAngles.z, 3);
        }

        [Fact]
        public void SlidesWaitFadeOutSwitchAndFadeInTheNext()
        {
            EngineLoop.Reset();
            EngineLoop.FrameStep = 0.25f;
            var root = new GameObject("Slides");
            // Kept inactive until slides, slideTime and transitionTime are set, so the component
            // begins with them when the root is activated.
            root.SetActive(false);
            var images = new Image[2];
            for (var i = 0; i < images.Length; i++)
            {
                images[i] = new GameObject("Slide" + i, typeof(RectTransform)).AddComponent<Image>();
                images[i].transform.SetParent(root.transform, false);
            }
            var slides = root.AddComponent<Slides>();
            slides.slides = images;
            slides.slideTime = 1f;
            slides.transitionTime = 0.5f;
            root.SetActive(true);
            Assert.False(images[1].gameObject.activeSelf);

            // Four frames of 0.25 s use up the 1 s slideTime. The next frame is 0.25 s into the
            // 0.5 s fade, so alpha is 0.5, and one more finishes the fade and switches slides. Two
            // frames then bring the new slide in to full alpha.
            EngineLoop.RunFrames(4);                        // slide time over: start hiding
            EngineLoop.RunFrame();
            Assert.Equal(0.5f, images[0].color.a, 3);
            EngineLoop.RunFrame();                          // faded out: next slide, invisible
            Assert.False(images[0].gameObject.activeSelf);
            Assert.True(images[1].gameObject.activeSelf);
            Assert.Equal(0f, images[1].color.a);
            EngineLoop.RunFrames(2);
            Assert.Equal(1f, images[1].color.a);

            // Another 1 s shown plus 0.5 s of fading out, after which the last slide wraps back to
            // the first.
            EngineLoop.RunFrames(4 + 2);                    // the next round wraps to the first
            Assert.True(images[0].gameObject.activeSelf);
            Assert.False(images[1].gameObject.activeSelf);
        }
    }
}
