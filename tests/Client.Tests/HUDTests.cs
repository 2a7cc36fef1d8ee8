/*
 * Tests HUD input and display pieces, fed straight through their handlers with hand-made pointer
 * data. It covers the slot reloading indicator's fill, the consumable slot Handler, which turns a
 * press into press, hold, drag and release callbacks, and SprintButton's pressed state and hit
 * test. Pointer builds event data that has only a position and no EventSystem.
 */
using System.Collections.Generic;
using Client.Game.HUD;
using Client.Game.HUD.ReloadingIndicator;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Client.Tests
{
    public class HUDTests
    {
        private static PointerEventData Pointer(float x, float y)
        {
            return new PointerEventData(null) { position = new Vector2(x, y) };
        }

        [Fact]
        public void SlotReloadingIndicatorIgnoresProgressOnceTheReloadIsOver()
        {
            EngineLoop.Reset();
            var progressImage = new GameObject("ReloadingProgress").AddComponent<Image>();
            var indicator = new SlotReloadingIndicator(0, progressImage, new GameObject("ReloadingObj"));
            indicator.SetReloading(true, 0);
            // Progress 0.25 shows as fill 0.75, which is one minus the progress.
            indicator.SetReloadingProgress(0.25f);

            // After the reload ends, later progress is ignored and the fill stays where it was.
            indicator.SetReloading(false, 0);
            indicator.SetReloadingProgress(0.5f);

            Assert.Equal(0.75f, progressImage.fillAmount, 3);
        }

        [Fact]
        public void ConsumableHandlerTurnsAHeldPressIntoOneHoldThenARelease()
        {
            EngineLoop.Reset();
            var handler = new GameObject("Slot").AddComponent<Handler>();
            var events = new List<string>();
            handler.SetPressCallback(() => { events.Add("press"); return true; });
            handler.SetHoldCallback(() => events.Add("hold"));
            handler.SetDragCallback(p => events.Add("drag " + p.x));
            handler.SetReleaseCallback(() => events.Add("release"));

            handler.OnPointerDown(Pointer(0f, 0f));
            // Five frames are not yet long enough for the hold, but 35 are, and the hold is
            // reported once.
            EngineLoop.RunFrames(5);
            Assert.DoesNotContain("hold", events);
            EngineLoop.RunFrames(30);
            // The drag callback gets the pointer position, so x is 40.
            handler.OnDrag(Pointer(40f, 0f));
            handler.OnPointerUp(Pointer(40f, 0f));

            Assert.Equal(new[] { "press", "hold", "drag 40", "release" }, events);
        }

        [Fact]
        public void ConsumableHandlerDropsAPressDraggedTooFarAndIgnoresARejectedOne()
        {
            EngineLoop.Reset();
            var handler = new GameObject("Slot").AddComponent<Handler>();
            handler.maxDistance = 50f;
            bool accept = true;
            var events = new List<string>();
            handler.SetPressCallback(() => accept);
            handler.SetDragCallback(p => events.Add("drag"));
            handler.SetReleaseCallback(() => events.Add("release"));
            handler.SetHoldCallback(() => events.Add("hold"));

            // Dragging to 60, past the 50 allowed, drops the press: no drag and no hold are
            // reported, yet the release still is.
            handler.OnPointerDown(Pointer(0f, 0f));
            handler.OnDrag(Pointer(60f, 0f));
            handler.OnPointerUp(Pointer(60f, 0f));
            Assert.Equal(new[] { "release" }, events);

            events.Clear();
            accept = false;
            // A press whose callback returns false gets no hold, drag or release at all, even
            // after 30 frames.
            handler.OnPointerDown(Pointer(0f, 0f));
            EngineLoop.RunFrames(30);
            handler.OnDrag(Pointer(10f, 0f));
            handler.OnPointerUp(Pointer(10f, 0f));
            Assert.Empty(events);
        }

        [Fact]
        public void SprintButtonIsPressedWhileHeldAndKnowsPointsOnIt()
        {
            EngineLoop.Reset();
            var button = new GameObject("SprintButton", typeof(RectTransform)).AddComponent<SprintButton>();
            var rectTransform = (RectTransform)button.transform;
            // Sized 100 by 60 around (500, 200), the rectangle spans x 450 to 550 and y 170 to
            // 230. The three point checks show this: (540, 220) is inside, x 560 is past the right
            // edge and y 240 is past the top.
            rectTransform.sizeDelta = new Vector2(100f, 60f);
            rectTransform.position = new Vector3(500f, 200f, 0f);

            button.OnPointerDown(Pointer(500f, 200f));
            Assert.True(button.Pressed);
            button.OnPointerUp(Pointer(500f, 200f));
            Assert.False(button.Pressed);

            Assert.True(button.IsPointInRectangle(new Vector2(540f, 220f)));
            Assert.False(button.IsPointInRectangle(new Vector2(560f, 200f)));
            Assert.False(button.IsPointInRectangle(new Vector2(500f, 240f)));
        }
    }
}
