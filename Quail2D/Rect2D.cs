namespace Quail2D
{
   /// <summary>
   /// A rectangle with floating point location (X, Y) and size (W, H).
   /// </summary>
   public struct Rect2D
   {
      /// <summary>
      /// W and H are width and height, not right and bottom.
      /// </summary>
      public float X, Y, W, H;

      public Rect2D(float X, float Y, float W, float H)
      {
         this.X = X;
         this.Y = Y;
         this.W = W;
         this.H = H;
      }
   }
}
