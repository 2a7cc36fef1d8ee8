/*
 * Tests the concealers that show and hide a UI object. AlphaScaleConcealer fades the alpha of a
 * CanvasGroup that ends up on the target and scales the target along with it. It moves a step each
 * frame while an updater ticks it and unregisters itself when a fade ends; without an updater it
 * jumps straight to the end state. The builders apply the starting visibility when they build, and
 * they return null when they have no target.
 */
using System.Collections.Generic;
using Client.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    public class ConcealerTests
    {
        /// <summary>Ticks its observers from its Update, as the HUD does for the concealers it hands out.</summary>
        private class FrameUpdater : MonoBehaviour, IObservable<IUpdatable>
        {
            /// <summary>
            /// Observers are ticked in the order they were added, and a repeated AddObserver is
            /// ignored, so one concealer is not ticked twice in a frame.
            /// </summary>
            private readonly List<IUpdatable> observers = new List<IUpdatable>();

            public int Count => observers.Count;

            public void AddObserver(IUpdatable observer)
            {
                if (!observers.Contains(observer)) observers.Add(observer);
            }

            public void RemoveObserver(IUpdatable observer) => observers.Remove(observer);

            private void Update()
            {
                // Ticking a copy lets an observer remove itself from inside its own Update, which
                // the concealers do when a fade finishes. Removing from the list while enumerating
                // it directly would throw.
                foreach (var observer in observers.ToArray()) observer.Update();
            }
        }

        /// <summary>
        /// Each test's HUD object carries the one FrameUpdater, which the midway test finds again
        /// through FindObjectOfType.
        /// </summary>
        private static FrameUpdater Setup()
        {
            EngineLoop.Reset();
            return new GameObject("HUD").AddComponent<FrameUpdater>();
        }

        [Fact]
        public void BuiltConcealerFadesAndScalesItsTargetInAndOutOverFrames()
        {
            var updater = Setup();
            var target = new GameObject("Joysticks", typeof(RectTransform));
            // The target starts at scale 2, so a half-finished fade shows as scale 1: the scale
            // follows alpha times the starting scale.
            target.transform.localScale = new Vector3(2f, 2f, 2f);
            var builder = new AlphaScaleConcealerBuilder(updater) { IsVisibleAtStart = false, TargetObject = target };
            var concealer = builder.BuildConcealer();
            int shown = 0, hidden = 0;
            concealer.OnShownUp.AddListener(() => shown++);
            concealer.OnHiddenDown.AddListener(() => hidden++);
            var group = target.GetComponent<CanvasGroup>();

            Assert.False(target.activeSelf);
            Assert.Equal(0f, group.alpha);

            // IsVisible and the active state change at once on Show; only the alpha and the scale
            // move over the frames.
            concealer.Show();
            Assert.True(concealer.IsVisible);
            Assert.True(target.activeSelf);
            EngineLoop.RunFrames(3);                        // 3 frames of 1/30 s at 5 a second
            Assert.Equal(0.5f, group.alpha, 3);
            Assert.Equal(1f, target.transform.localScale.x, 3);
            Assert.Equal(0, shown);
            EngineLoop.RunFrames(3);
            Assert.Equal(1f, group.alpha);
            Assert.Equal(2f, target.transform.localScale.x, 3);
            Assert.Equal(1, shown);
            // Once the fade ends, the concealer has removed itself from the updater.
            Assert.Equal(0, updater.Count);

            // While hiding, the target stays active through the fade. It is deactivated only at
            // the end, when OnHiddenDown fires.
            concealer.Hide();
            Assert.False(concealer.IsVisible);
            EngineLoop.RunFrames(3);
            Assert.True(target.activeSelf);
            Assert.Equal(0, hidden);
            EngineLoop.RunFrames(3);
            Assert.Equal(0f, group.alpha);
            Assert.False(target.activeSelf);
            Assert.Equal(1, hidden);
        }

        [Fact]
        public void HidingMidwayTurnsBackFromWhereTheFadeIs()
        {
            Setup();
            var target = new GameObject("Bar");
            // This concealer starts visible with speed 10, so each 1/30 s frame moves the alpha by
            // 1/3.
            var concealer = new AlphaScaleConcealer(target, true) { Speed = 10 };
            concealer.SetUpdater(Object.FindObjectOfType<FrameUpdater>());

            concealer.Hide();
            EngineLoop.RunFrames(2);                        // 1 - 2/3
            // Show starts from the alpha of 1/3 that the fade reached, not from 0, so one frame
            // gives 2/3. The hide never finished, so the target was never deactivated.
            concealer.Show();
            EngineLoop.RunFrames(1);
            Assert.Equal(2f / 3f, target.GetComponent<CanvasGroup>().alpha, 3);
            Assert.True(target.activeSelf);
        }

        [Fact]
        public void WithoutAnUpdaterTheChangeIsImmediateAndWithoutATargetNothingIsBuilt()
        {
            EngineLoop.Reset();
            var target = new GameObject("Popup");
            // With a null updater nothing advances over frames, so each Hide and Show takes full
            // effect at once.
            var builder = new AlphaScaleConcealerBuilder(null) { IsVisibleAtStart = true, TargetObject = target };
            var concealer = builder.BuildConcealer();

            concealer.Hide();
            Assert.False(target.activeSelf);
            concealer.Show();
            Assert.True(target.activeSelf);
            Assert.Equal(1f, target.GetComponent<CanvasGroup>().alpha);

            // With no target, BuildConcealer returns null instead of a concealer.
            builder.TargetObject = null;
            Assert.Null(builder.BuildConcealer());
        }

        [Fact]
        public void SimpleConcealerSwitchesTheActiveState()
        {
            EngineLoop.Reset();
            var target = new GameObject("Name");
            // The simple concealer only toggles activeSelf, and building with IsVisibleAtStart
            // false already deactivates the target.
            var concealer = new SimpleConcealerBuilder { IsVisibleAtStart = false, TargetObject = target }.BuildConcealer();
            Assert.False(target.activeSelf);
            concealer.Show();
            Assert.True(target.activeSelf && concealer.IsVisible);
        }
    }
}
