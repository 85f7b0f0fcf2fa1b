using Microsoft.Xna.Framework;

namespace Quail2D
{
   /// <summary>
   /// An axis-aligned box given by its left (X1), top (Y1), right (X2) and bottom (Y2) edges.
   /// </summary>
   public struct BoundingBox2D
   {
      public float X1, Y1, X2, Y2;

      /// <summary>
      /// Negative when the edges are given right before left or bottom before top, as the box
      /// overload of WithinBounds allows.
      /// </summary>
      public float W { get { return X2 - X1; } }
      public float H { get { return Y2 - Y1; } }

      public BoundingBox2D(float X1, float Y1, float X2, float Y2)
      {
         this.X1 = X1;
         this.Y1 = Y1;
         this.X2 = X2;
         this.Y2 = Y2;
      }

      /// <summary>
      /// Constructs the box as the given box moved to the given location.
      /// </summary>
      public BoundingBox2D(ref BoundingBox2D Box, ref Vector2 Location)
      {
         X1 = Box.X1 + Location.X;
         Y1 = Box.Y1 + Location.Y;
         X2 = Box.X2 + Location.X;
         Y2 = Box.Y2 + Location.Y;
      }

      /// <summary>
      /// Sets this box to the given box moved to the given location.
      /// </summary>
      public void Set(ref BoundingBox2D Box, ref Vector2 Location)
      {
         this = new BoundingBox2D(ref Box, ref Location);
      }

      /// <summary>
      /// Moves this box by the given location.
      /// </summary>
      public void Add(ref Vector2 Location)
      {
         X1 += Location.X;
         Y1 += Location.Y;
         X2 += Location.X;
         Y2 += Location.Y;
      }

      /// <summary>
      /// Returns true if this box overlaps the given box. Either box may give its edges the other way round
      /// (right before left), as the game's enemies give their attack boxes.
      /// </summary>
      public bool WithinBounds(ref BoundingBox2D Box)
      {
         // Edges compare strictly, so boxes that only touch do not overlap: X from 0 to 10 against
         // X from 10 to 20 gives false.
         return MathHelper.Min(X1, X2) < MathHelper.Max(Box.X1, Box.X2) && MathHelper.Max(X1, X2) > MathHelper.Min(Box.X1, Box.X2)
            && MathHelper.Min(Y1, Y2) < MathHelper.Max(Box.Y1, Box.Y2) && MathHelper.Max(Y1, Y2) > MathHelper.Min(Box.Y1, Box.Y2);
      }

      /// <summary>
      /// Returns true if this box overlaps the given rectangle.
      /// </summary>
      public bool WithinBounds(ref Rect2D Rect)
      {
         // Unlike the box overload, this takes X1 and Y1 as the left and top edges exactly as
         // stored.
         return X1 < Rect.X + Rect.W && X2 > Rect.X && Y1 < Rect.Y + Rect.H && Y2 > Rect.Y;
      }

      /// <summary>
      /// Box arrives by value, so only the returned copy moves and the caller's box is unchanged.
      /// </summary>
      public static BoundingBox2D operator +(BoundingBox2D Box, Vector2 Location)
      {
         Box.Add(ref Location);
         return Box;
      }
   }
}
