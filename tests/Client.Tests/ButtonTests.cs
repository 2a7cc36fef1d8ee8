using Client.MonoBehaviours;
using Client.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Client.Tests
{
    public class ButtonTests
    {
        private static PointerEventData Pointer(Vector2 position = default(Vector2), Vector2 delta = default(Vector2), bool dragging = false) =>
            new PointerEventData(EventSystem.current) { position = position, delta = delta, dragging = dragging };

        private static T Create<T>() where T : Component
        {
            EngineLoop.Reset();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            return new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();
        }

        [Fact]
        public void ExtendedButtonIsPressedWhileHeldAndBySlidingOntoIt()
        {
            var button = Create<ExtendedButton>();
            button.OnPointerDown(Pointer());
            Assert.True(button.IsPressed);
            button.OnPointerUp(Pointer());
            Assert.False(button.IsPressed);

            // Sliding onto the button while dragging presses it only once pressOnPointerEnter is
            // set, and leaving releases it.
            button.OnPointerEnter(Pointer(dragging: true));
            Assert.False(button.IsPressed);
            button.pressOnPointerEnter = true;
            button.OnPointerEnter(Pointer(dragging: true));
            Assert.True(button.IsPressed);
            button.OnPointerExit(Pointer());
            Assert.False(button.IsPressed);
        }

        [Fact]
        public void PointerDownButtonClicksOnPressNotOnRelease()
        {
            var button = Create<PointerDownButton>();
            var clicks = 0;
            button.onClick.AddListener(() => clicks++);
            // A completed click adds nothing; the click fires on pointer down instead.
            button.OnPointerClick(Pointer());
            Assert.Equal(0, clicks);
            button.OnPointerDown(Pointer());
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void PressableButtonTimesAHardPressUntilItTurnsIntoADrag()
        {
            var button = Create<PressableButton>();
            // With 0.25 s frames, two frames while held give a hard-press time of 0.5.
            EngineLoop.FrameStep = 0.25f;
            button.OnPointerDown(Pointer(new Vector2(100f, 100f)));
            EngineLoop.RunFrames(2);
            Assert.True(button.IsPressed);
            Assert.Equal(0.5f, button.HardPressTime);
            Assert.False(button.HardPressDropped);

            // The two drag deltas, 4 and 16, add up to the (20, 0) reported on the next frame.
            // That frame also marks the hard press as dropped and stops its timer at 0.5, and the
            // frame after it clears the delta.
            button.OnDrag(Pointer(new Vector2(104f, 100f), new Vector2(4f, 0f)));
            button.OnDrag(Pointer(new Vector2(120f, 100f), new Vector2(16f, 0f)));
            EngineLoop.RunFrame();
            Assert.True(button.HardPressDropped);
            Assert.Equal(new Vector2(20f, 0f), button.DirectionDelta);
            Assert.Equal(0.5f, button.HardPressTime);
            EngineLoop.RunFrame();
            Assert.Equal(Vector2.zero, button.DirectionDelta);

            // Release clears both the pressed state and the timer.
            button.OnPointerUp(Pointer());
            Assert.False(button.IsPressed);
            Assert.Equal(0f, button.HardPressTime);
        }
    }
}
