/*
 * Checks the story tween components by stepping the test engine clock. Each component is added to
 * a new GameObject and configured, then Engine.Run advances time by the given seconds, and the
 * resulting position, alpha, scale or scroll value is read. PlayBackward reverses a tween, and the
 * tests check both delay handling and where each component lands at either end.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StoryTweenTests : TestWorld
    {
        [Fact]
        public void MoveWaitsItsDelayThenRunsForwardAndBack()
        {
            StoryMove move = new GameObject("Move").AddComponent<StoryMove>();
            move.to = new Vector2(100f, 0f);
            move.duration = 1f;
            move.delay = 0.5f;
            // 0.4 seconds is still inside the 0.5 delay, so nothing has moved.
            Engine.Run(0.4f);
            Assert.Equal(0f, move.transform.localPosition.x);
            // At 1.0 seconds, half of the 1-second move has run, so x is near 50 of 100.
            Engine.Run(0.6f);
            Assert.InRange(move.transform.localPosition.x, 40f, 60f);
            Engine.Run(0.6f);
            Assert.Equal(100f, move.transform.localPosition.x);
            move.PlayBackward();
            // 1.6 seconds covers the whole return, after which x is back at 0.
            Engine.Run(1.6f);
            Assert.Equal(0f, move.transform.localPosition.x);
        }

        [Fact]
        public void MessageBoxRidesOnlyAMessageEffect()
        {
            GameObject story = new GameObject("Story");
            StoryMsgBox box = new GameObject("Box").AddComponent<StoryMsgBox>();
            box.transform.SetParent(story.transform, false);
            UILabel text = new GameObject("Text").AddComponent<UILabel>();
            text.transform.SetParent(box.transform, false);
            text.gameObject.AddComponent<StoryMessage>().message = text;
            // An object with no message effect is refused with null.
            Assert.Null(box.RideEffect(new GameObject("NotAnEffect")));
            MessageFade fade = new GameObject("Fade").AddComponent<MessageFade>();
            fade.duration = 1f;
            // Riding places the fade between the story and the box, so the box becomes the fade's
            // child.
            StoryTween ridden = box.RideEffect(fade.gameObject);
            Assert.Same(story.transform, ridden.transform.parent);
            Assert.Same(ridden.transform, box.transform.parent);
            Engine.Run(0.5f);
            // Half of the 1-second fade gives an alpha near 0.5 on the box's message label.
            Assert.InRange(text.alpha, 0.4f, 0.6f);
            Engine.Run(0.6f);
            Assert.Equal(1f, text.alpha);
        }

        [Fact]
        public void ColourScreenShowsForTheFadeUnlessKeptActive()
        {
            UISprite screen = new GameObject("Screen").AddComponent<UISprite>();
            screen.gameObject.SetActive(false);
            colorScreenFade fade = new GameObject("Flash").AddComponent<colorScreenFade>();
            fade.screen = screen;
            fade.color = Color.white;
            fade.scaleTo = new Vector3(3f, 3f, 1f);
            // One step is enough to show the hidden screen sprite.
            Engine.Step();
            Assert.True(screen.gameObject.activeSelf);
            Engine.Run(0.3f);
            // After 0.3 seconds the scale is on its way to 3; by 0.6 the flash is over and the
            // sprite is hidden again.
            Assert.InRange(screen.transform.localScale.x, 2f, 3f);
            Engine.Run(0.3f);
            Assert.False(screen.gameObject.activeSelf);
        }

        [Fact]
        public void ShakeComesToRestAtItsEndUnlessKeptShaking()
        {
            Shaker shaker = new GameObject("Background").AddComponent<Shaker>();
            Vector3 rest = new Vector3(5f, 5f, 0f);
            shaker.transform.localPosition = rest;
            StoryShake shake = new GameObject("Shake").AddComponent<StoryShake>();
            shake.shaker = shaker;
            shake.duration = 0.5f;
            Engine.Run(0.3f);
            // At 0.3 seconds of a 0.5-second shake the background is off its rest position; by 0.6
            // it is back exactly at rest.
            Assert.NotEqual(rest, shaker.transform.localPosition);
            Engine.Run(0.3f);
            Assert.Equal(rest, shaker.transform.localPosition);
            shake.keepItShake = true;
            shake.frequently = 0.1f;
            // With keepItShake set and backward play, the background is still displaced a second
            // later.
            shake.PlayBackward();
            Engine.Run(1f);
            Assert.NotEqual(rest, shaker.transform.localPosition);
        }

        [Fact]
        public void MessageSizeWaitsItsDelayButReturnsAtOnceAndCenterPlacesTheMessage()
        {
            StoryMessage msg = new GameObject("Message").AddComponent<StoryMessage>();
            msg.message = new GameObject("Text").AddComponent<UILabel>();
            msg.message.text = "Hello";
            msg.msgPanel = new GameObject("Panel").AddComponent<UIPanel>();
            msg.msgPanel.baseClipRegion = new Vector4(10f, 20f, 300f, 100f);
            MessageSize size = new GameObject("Size").AddComponent<MessageSize>();
            size.scale = 2f;
            size.delay = 0.5f;
            size.SetMessage(msg);
            MessageCenter center = new GameObject("Center").AddComponent<MessageCenter>();
            center.transform.localPosition = new Vector3(50f, 50f, 0f);
            center.SetMessage(msg);
            Engine.Run(0.3f);
            Assert.Equal(Vector3.one, size.transform.localScale);
            // Center has already moved to zero by 0.3 seconds, while the size still waits out its
            // 0.5 delay.
            Assert.Equal(Vector3.zero, center.transform.localPosition);
            Engine.Run(0.3f);
            Assert.Equal(Vector3.one * 2f, size.transform.localScale);
            // Playing backward restores the scale at once, with no delay or run.
            size.PlayBackward();
            center.PlayBackward();
            Assert.Equal(Vector3.one, size.transform.localScale);
            Vector2 printed = msg.message.printedSize;
            // Center's backward position comes from the panel clip region (x 10, y 20) and the
            // label's printed size: half the width left of x, and the full height above y.
            Assert.Equal(new Vector3(10f - printed.x / 2f, 20f + printed.y, 0f), center.transform.localPosition);
        }

        [Fact]
        public void ZoomAndScrollRunToTheirEndsAndBack()
        {
            StoryZoom zoom = new GameObject("Zoom").AddComponent<StoryZoom>();
            zoom.to = 2f;
            StoryMessage msg = new GameObject("Message").AddComponent<StoryMessage>();
            msg.msgScroll = msg.gameObject.AddComponent<UIScrollBar>();
            MessageScroll scroll = new GameObject("Scroll").AddComponent<MessageScroll>();
            scroll.SetMessage(msg);
            // 0.6 seconds brings both to their ends, a y scale of 2 and a scroll value of 1;
            // played backward, they reach a scale of 0 and a scroll value of 0.
            Engine.Run(0.6f);
            Assert.Equal(2f, zoom.transform.localScale.y);
            Assert.Equal(1f, msg.msgScroll.value);
            zoom.PlayBackward();
            scroll.PlayBackward();
            Engine.Run(0.6f);
            Assert.Equal(0f, zoom.transform.localScale.x);
            Assert.Equal(0f, msg.msgScroll.value);
        }
    }
}
