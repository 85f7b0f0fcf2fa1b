using Microsoft.Xna.Framework;

namespace Quail2D
{
   /// <summary>
   /// An animated view of a sprite sheet. It is a value type: a game object keeps one in a field and it travels with the object.
   /// </summary>
   public struct cSprite
   {
      /// <summary>
      /// The sheet is a shared reference, while the animation state below is copied whenever the
      /// struct is copied.
      /// </summary>
      public cSpriteSheet SpriteSheet;
      /// <summary>
      /// Offset (Origin) from the draw location, scale and rotation (in degrees) of the sprite.
      /// </summary>
      public cTransform SpriteTransform;
      public Color TintColor;
      public bool HorzFlip, VertFlip;

      private int fAnimationSequence;
      private int fAnimationFrame;
      private float fFrameTime;
      private bool fAnimating;

      public int AnimationSequence { get { return fAnimationSequence; } }
      public int AnimationFrame { get { return fAnimationFrame; } }

      public bool IsAnimating()
      {
         return fAnimating;
      }

      public void Init(cSpriteSheet SpriteSheet, float X, float Y)
      {
         Init(SpriteSheet, X, Y, 0);
      }

      /// <summary>
      /// Sets the sprite up on a sheet, offset from its draw location by (X, Y), and starts the given sequence.
      /// </summary>
      public void Init(cSpriteSheet SpriteSheet, float X, float Y, int AnimationSequence)
      {
         this.SpriteSheet = SpriteSheet;
         SpriteTransform = cTransform.Default;
         SpriteTransform.Origin = new Vector2(X, Y);
         TintColor = Color.White;
         HorzFlip = false;
         VertFlip = false;
         fAnimating = false;
         // fAnimating was cleared above, so RunAnimation restarts from frame 0 even if the old
         // sequence number matches.
         RunAnimation(AnimationSequence);
      }

      /// <summary>
      /// Starts a sequence from its first frame, unless that sequence is already running.
      /// </summary>
      public void RunAnimation(int AnimationSequence)
      {
         // Repeating the running sequence keeps its frame and time, so this can be called every
         // frame.
         if (fAnimating && fAnimationSequence == AnimationSequence) return;

         fAnimationSequence = AnimationSequence;
         fAnimationFrame = 0;
         fFrameTime = 0;
         cSpriteSheet.cSequence Sequence = CurrentSequence();
         // A single-frame sequence that does not loop never animates. A missing sequence also
         // leaves the sprite not animating.
         fAnimating = Sequence != null && (Sequence.Loop || Sequence.Frames.Length > 1);
      }

      public void StopAnimation()
      {
         fAnimating = false;
      }

      /// <summary>
      /// Shows the given frame of the current sequence; a running animation goes on from there.
      /// </summary>
      public void ForceAnimationFrame(int AnimationFrame)
      {
         cSpriteSheet.cSequence Sequence = CurrentSequence();
         if (Sequence == null) return;

         // For example, with 3 frames, 5 becomes 2 and -1 becomes 0. A stopped animation stays
         // stopped.
         fAnimationFrame = MathHelper.Clamp(AnimationFrame, 0, Sequence.Frames.Length - 1);
         fFrameTime = 0;
      }

      /// <summary>
      /// Advances the animation by Core.TimeElapsed. A looping sequence wraps; one that does not loop stops on its last frame.
      /// </summary>
      public cSpriteUpdateResult Update()
      {
         cSpriteUpdateResult Result = new cSpriteUpdateResult();
         cSpriteSheet.cSequence Sequence = CurrentSequence();
         if (!fAnimating || Sequence == null) return Result;

         fFrameTime += Core.TimeElapsed;
         // The loop can advance several frames in one call. With FrameTime 0.1 and 0.25 elapsed,
         // it moves two frames and carries 0.05. Without the FrameTime > 0 test, a zero FrameTime
         // would loop forever.
         while (fAnimating && Sequence.FrameTime > 0 && fFrameTime >= Sequence.FrameTime)
         {
            fFrameTime -= Sequence.FrameTime;
            if (fAnimationFrame + 1 < Sequence.Frames.Length)
               fAnimationFrame++;
            else if (Sequence.Loop)
               fAnimationFrame = 0;
            else
            {
               // The sprite stays on the last frame. Later calls return early, so
               // AnimationSequenceEnded is reported only once.
               fAnimating = false;
               Result.AnimationSequenceEnded = true;
            }
         }
         return Result;
      }

      /// <summary>
      /// Draws the current frame at Display.LocalLocation offset by SpriteTransform.Origin (or, with no local location, at that offset itself).
      /// </summary>
      public void Draw()
      {
         cSpriteSheet.cSequence Sequence = CurrentSequence();
         if (Sequence == null) return;

         // The offset moves the draw location and is not mirrored by a flip; the frame's origin is.
         Vector2? Location = Display.LocalLocation;
         // This is a copy, so SpriteTransform keeps its origin across draws.
         cTransform Transform = SpriteTransform;
         if (Location.HasValue)
         {
            Display.LocalLocation = Location.Value + SpriteTransform.Origin;
            Transform.Origin = -SpriteSheet.Origin;
         }
         else Transform.Origin -= SpriteSheet.Origin;

         Display.DrawQuad(Transform, HorzFlip, VertFlip, TintColor, SpriteSheet.Texture, Sequence.Frames[fAnimationFrame], null);
         // This restores the caller's location, including null.
         Display.LocalLocation = Location;
      }

      /// <summary>
      /// Sets the box to the current frame's area around the draw location, flipped with the sprite.
      /// </summary>
      public void SetBoundingBox(ref BoundingBox2D BoundingBox)
      {
         cSpriteSheet.cSequence Sequence = CurrentSequence();
         if (Sequence == null) return;

         Rectangle Frame = Sequence.Frames[fAnimationFrame];
         // With a 32-wide frame, origin X 8 and scale 1, X1 is -8 and X2 is 24. Flipped, they
         // become -24 and 8, mirrored about the draw location.
         float X1 = -SpriteSheet.Origin.X * SpriteTransform.Scale.X, X2 = (Frame.Width - SpriteSheet.Origin.X) * SpriteTransform.Scale.X;
         float Y1 = -SpriteSheet.Origin.Y * SpriteTransform.Scale.Y, Y2 = (Frame.Height - SpriteSheet.Origin.Y) * SpriteTransform.Scale.Y;
         if (HorzFlip) { float T = X1; X1 = -X2; X2 = -T; }
         if (VertFlip) { float T = Y1; Y1 = -Y2; Y2 = -T; }
         // The offset is added after the flip, just as Draw moves the location without mirroring
         // it.
         BoundingBox = new BoundingBox2D(X1 + SpriteTransform.Origin.X, Y1 + SpriteTransform.Origin.Y, X2 + SpriteTransform.Origin.X, Y2 + SpriteTransform.Origin.Y);
      }

      /// <summary>
      /// Grows the box so that it also holds the current frame's box.
      /// </summary>
      public void ExpandBoundingBox(ref BoundingBox2D BoundingBox)
      {
         // Starting from a copy means that with no sequence, Frame equals the box and the union
         // leaves it unchanged.
         BoundingBox2D Frame = BoundingBox;
         SetBoundingBox(ref Frame);
         BoundingBox = new BoundingBox2D(System.Math.Min(BoundingBox.X1, Frame.X1), System.Math.Min(BoundingBox.Y1, Frame.Y1),
            System.Math.Max(BoundingBox.X2, Frame.X2), System.Math.Max(BoundingBox.Y2, Frame.Y2));
      }

      private cSpriteSheet.cSequence CurrentSequence()
      {
         // A default cSprite has no sheet, so Draw, Update and the box methods do nothing until
         // Init.
         return SpriteSheet == null ? null : SpriteSheet.GetSequence(fAnimationSequence);
      }
   }
}
