/*
 * Checks AnimatedProgressbar's value, fill width and diff width as frames run. Every test starts
 * from CreateBar, which builds the bar as its prefab would, fills its private fields by reflection
 * and sets the loop to 0.25 s frames. Time passes only through EngineLoop.RunFrames or RunFrame,
 * so each assert lands at a known point. The fill width is the value times the 200-pixel fill
 * zone.
 */
using System.Reflection;
using Client.UI.AnimatedProgressbar;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Client.Tests
{
    public class AnimatedProgressbarTests
    {
        private static RectTransform Child(Transform parent, string name)
        {
            // The child gets a RectTransform, and false keeps its local layout rather than its
            // world position when it is parented.
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            return rect;
        }

        /// <summary>
        /// The fields are private to AnimatedProgressbar, so reflection sets them; a renamed field
        /// makes GetField return null and this call throw.
        /// </summary>
        private static void SetField(object target, string name, object value) =>
            typeof(AnimatedProgressbar).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>A bar as its prefab holds it: a 200 wide fill zone with the fill and diff images, a linear curve.</summary>
        internal static (AnimatedProgressbar bar, RectTransform fill, RectTransform diff) CreateBar(Mode mode)
        {
            // Each bar starts from a reset loop with 0.25 s frames, which all the timings in the
            // tests count in.
            EngineLoop.Reset();
            EngineLoop.FrameStep = 0.25f;
            var root = new GameObject("Bar", typeof(RectTransform));
            // The root stays inactive while the private fields are filled, so the component is
            // only enabled once they are all set.
            root.SetActive(false);
            var zone = Child(root.transform, "FillZone");
            zone.sizeDelta = new Vector2(200f, 20f);
            var fill = Child(zone, "Fill");
            var diff = Child(zone, "Diff");
            var bar = root.AddComponent<AnimatedProgressbar>();
            SetField(bar, "fillZone", zone);
            SetField(bar, "fillRectTransform", fill);
            SetField(bar, "fillDiffImg", diff);
            SetField(bar, "fillGraphic", fill.gameObject.AddComponent<Image>());
            // Keyframes (0, 0) and (1, 1) with slopes of 1 make the curve linear, so progress maps
            // straight to value.
            SetField(bar, "fillCurve", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)));
            SetField(bar, "mode", mode);
            root.SetActive(true);
            return (bar, fill, diff);
        }

        [Fact]
        public void DecreaseWaitsTheDelayThenMovesTheFillToTheTargetOverFrames()
        {
            var (bar, fill, diff) = CreateBar(Mode.DiffDecrease);
            bar.SetAndPlayInstantly(1f);
            Assert.Equal(200f, fill.sizeDelta.x, 3);

            bar.SetAndPlay(0.5f);                           // delay 1 s, then 0.5 * 3 s = 1.5 s
            // Four 0.25 s frames cover the 1 s delay, so the value is still 1 and nothing plays
            // yet.
            EngineLoop.RunFrames(4);
            Assert.Equal(1f, bar.Value);
            Assert.False(bar.IsPlaying);

            EngineLoop.RunFrames(4);                        // 0.75 s into the fill
            Assert.True(bar.IsPlaying);
            // At 0.75 s of the 1.5 s fill the linear curve gives 1 - 0.5 * 0.5 = 0.75, so the fill
            // is 150 and the diff covers the 50 pixels between it and the old value.
            Assert.Equal(0.75f, bar.Value, 3);
            Assert.Equal(150f, fill.sizeDelta.x, 3);
            Assert.Equal(50f, diff.sizeDelta.x, 3);

            // Three more frames reach 1.5 s: value 0.5, fill 100 and no diff left.
            EngineLoop.RunFrames(3);
            Assert.Equal(0.5f, bar.Value, 3);
            Assert.Equal(100f, fill.sizeDelta.x, 3);
            Assert.Equal(0f, diff.sizeDelta.x, 3);
            // One more frame lets the animation finish before IsPlaying is checked.
            EngineLoop.RunFrame();
            Assert.False(bar.IsPlaying);
        }

        [Fact]
        public void IncreaseAndStayKeepsTheFillAndGrowsTheDiff()
        {
            var (bar, fill, diff) = CreateBar(Mode.DiffIncreaseAndStay);
            bar.SetAndPlayInstantly(0.25f);
            bar.delayBeforeFillStart = 0f;

            bar.SetAndPlay(0.75f);                          // 0.5 * 3 s = 1.5 s
            EngineLoop.RunFrames(4);
            // In this mode the fill stays at the old 0.25 * 200 = 50, while the diff, anchored at
            // x 0.25, grows toward 0.75; 50 of its 100 pixels means it is halfway.
            Assert.Equal(50f, fill.sizeDelta.x, 3);
            Assert.Equal(50f, diff.sizeDelta.x, 3);
            Assert.Equal(new Vector2(0.25f, 0f), diff.anchorMin);

            // ApplyInstantly jumps to the end: the value becomes the target and the diff spans the
            // whole 0.25 to 0.75 range, which is 100 pixels.
            bar.ApplyInstantly();
            Assert.Equal(0.75f, bar.Value);
            Assert.Equal(100f, diff.sizeDelta.x, 3);
        }

        [Fact]
        public void RangeValuesAreNormalizedAndClamped()
        {
            var (bar, _, _) = CreateBar(Mode.DiffDecrease);
            // (15 - 10) / (20 - 10) = 0.5, while 30 gives 2, which is clamped to 1.
            bar.SetAndPlayInstantly(10f, 20f, 15f);
            Assert.Equal(0.5f, bar.Value, 3);
            bar.SetAndPlayInstantly(10f, 20f, 30f);
            Assert.Equal(1f, bar.Value, 3);
        }

        [Fact]
        public void ARangeWithEqualBordersCountsAsFull()
        {
            var (bar, fill, _) = CreateBar(Mode.DiffDecrease);
            // Equal borders make the range zero wide, and the bar counts that as full.
            bar.SetAndPlayInstantly(10f, 10f, 10f);
            Assert.Equal(1f, bar.Value);
            Assert.Equal(200f, fill.sizeDelta.x, 3);
        }
    }
}
