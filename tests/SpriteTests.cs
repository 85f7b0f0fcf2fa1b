/*
 * Tests cSprite animation and bounding boxes and two Helper functions without a running game.
 * Sheet builds a sheet in memory with origin (8,16), a looping three-frame sequence 0 and a
 * two-frame one-shot sequence 4. SetCore writes Core's private static frame time and cameras by
 * reflection, so Update and IsOffScreen read values the test chose.
 */
using System.Reflection;

using Microsoft.Xna.Framework;
using Quail2D;
using Xunit;

namespace Tests
{
    public class SpriteTests
    {
        // Core keeps the frame time and the cameras to itself; a test sets them as Core.Update and Core.Setup would.
        static void SetCore(string Field, object Value)
        {
            // If a field is renamed, GetField returns null and this call throws a
            // NullReferenceException.
            typeof(Core).GetField(Field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Value);
        }

        static cSpriteSheet Sheet()
        {
            cSpriteSheet Sheet = new cSpriteSheet { Origin = new Vector2(8, 16) };
            Sheet.Sequences[0] = new cSpriteSheet.cSequence { FrameTime = 0.1f, Loop = true, Frames = new[] { new Rectangle(0, 0, 16, 16), new Rectangle(16, 0, 16, 16), new Rectangle(32, 0, 16, 16) } };
            Sheet.Sequences[4] = new cSpriteSheet.cSequence { FrameTime = 0.1f, Loop = false, Frames = new[] { new Rectangle(0, 16, 16, 16), new Rectangle(16, 16, 32, 24) } };
            return Sheet;
        }

        [Fact]
        public void LoopingSequenceWrapsAndOneShotStopsOnItsLastFrame()
        {
            // With 0.1 seconds elapsed and a FrameTime of 0.1, each Update moves one frame: 0 to 1
            // to 2, then back to 0.
            SetCore("fTimeElapsed", 0.1f);
            cSprite Sprite = default(cSprite);
            Sprite.Init(Sheet(), 0, 0, 0);

            Sprite.Update(); Sprite.Update();
            Assert.Equal(2, Sprite.AnimationFrame);
            Sprite.Update();
            Assert.Equal(0, Sprite.AnimationFrame);
            Assert.True(Sprite.IsAnimating());

            Sprite.RunAnimation(4);
            // The one-shot starts at frame 0, and one Update reaches its last frame, 1; the next
            // Update reports the end and stays there.
            Sprite.Update();
            Assert.Equal(1, Sprite.AnimationFrame);
            Assert.True(Sprite.Update().AnimationSequenceEnded);
            Assert.Equal(1, Sprite.AnimationFrame);
            Assert.False(Sprite.IsAnimating());

            Sprite.RunAnimation(4);                    // a finished one-shot runs again from its start
            Assert.Equal(0, Sprite.AnimationFrame);
            Sprite.RunAnimation(0);
            Sprite.Update();
            Sprite.RunAnimation(0);                    // running the sequence that runs keeps its frame
            Assert.Equal(1, Sprite.AnimationFrame);
        }

        [Fact]
        public void ForcedFrameIsShownAndTheAnimationGoesOn()
        {
            SetCore("fTimeElapsed", 0.1f);
            cSprite Sprite = default(cSprite);
            Sprite.Init(Sheet(), 0, 0, 0);
            Sprite.ForceAnimationFrame(2);
            Assert.Equal(2, Sprite.AnimationFrame);
            Assert.True(Sprite.IsAnimating());       // a grabbing hand forces its frame and still waits for the end
            Sprite.Update();
            Assert.Equal(0, Sprite.AnimationFrame);
            Sprite.ForceAnimationFrame(9);
            Assert.Equal(2, Sprite.AnimationFrame);
        }

        [Fact]
        public void BoundingBoxFollowsTheFrameTheOffsetAndTheFlip()
        {
            cSprite Sprite = default(cSprite);
            // Frame 0 of sequence 4 is 16 wide with origin x 8, so it spans -8 to 8, shifted by
            // the 2 given to Init to -6 to 10; y runs from -16 to 0.
            Sprite.Init(Sheet(), 2, 0, 4);
            BoundingBox2D Box = default(BoundingBox2D);

            Sprite.SetBoundingBox(ref Box);
            Assert.Equal(new BoundingBox2D(-6, -16, 10, 0), Box);

            Sprite.ForceAnimationFrame(1);
            Sprite.HorzFlip = true;
            // Frame 1 is 32 by 24; flipped, x runs from -(32-8) to 8, plus 2 gives -22 to 10, and
            // y runs from -16 to 24-16=8.
            Sprite.SetBoundingBox(ref Box);
            Assert.Equal(new BoundingBox2D(-22, -16, 10, 8), Box);

            BoundingBox2D Grown = new BoundingBox2D(0, -30, 4, 0);
            // Expanding gives the union of both boxes: left, right and bottom come from the
            // sprite, and the top of -30 comes from Grown.
            Sprite.ExpandBoundingBox(ref Grown);
            Assert.Equal(new BoundingBox2D(-22, -30, 10, 8), Grown);
        }

        [Fact]
        public void OffScreenIsJudgedAgainstTheCameraViewAndMargin()
        {
            cLevel Level = new cLevel();
            Level.CreateNewObjectLayer(2000, 1000, false, false);
            cCameras Cameras = new cCameras();
            SetCore("fCameras", Cameras);
            cCamera Camera = new cCamera(new Rectangle(0, 0, 1280, 600), Level);
            Camera.CameraPosition = new Vector2(100, 50);
            Cameras.Add(Camera);
            // With the view at 100..1380 by 50..650, Left's box spans x 52..68, which is left of
            // 100 but inside a margin of 50; Below's box spans y 752..768, which is past 650+50.
            Cameras.Update();

            cLayer Layer = Level.Layers[0];
            BoundingBox2D Box = new BoundingBox2D(-8, -8, 8, 8);
            Vector2 Inside = new Vector2(700, 300), Left = new Vector2(60, 300), Below = new Vector2(700, 760);
            Assert.False(Helper.IsOffScreen(Layer, ref Inside, ref Box, 0));
            Assert.True(Helper.IsOffScreen(Layer, ref Left, ref Box, 0));
            Assert.False(Helper.IsOffScreen(Layer, ref Left, ref Box, 50));
            Assert.True(Helper.IsOffScreen(Layer, ref Below, ref Box, 50));
        }

        [Fact]
        public void AngleDifferenceTakesTheShortWayAcrossTheSeam()
        {
            // Results are signed: from 350 to 10 is +20 across 0, the reverse is -20, and from 180
            // to 90 is -90.
            Assert.Equal(20, Helper.AngleDifference(350, 10));
            Assert.Equal(-20, Helper.AngleDifference(10, 350));
            Assert.Equal(-90, Helper.AngleDifference(180, 90));
        }
    }
}
