using Microsoft.Xna.Framework;

namespace Quail2D
{
   /// <summary>
   /// Small helpers that game objects share.
   /// </summary>
   public static class Helper
   {
      /// <summary>
      /// Returns true if the box at the location lies wholly outside what the cameras showing the layer see, widened by Margin on every side.
      /// </summary>
      public static bool IsOffScreen(cLayer Layer, ref Vector2 Location, ref BoundingBox2D BoundingBox, int Margin = 0)
      {
         BoundingBox2D Box = new BoundingBox2D(ref BoundingBox, ref Location);
         foreach (cCamera Camera in Core.Cameras.Items)
         {
            // Skips cameras that show another level or have no bounds for this layer yet. If no
            // camera is left, the box counts as off screen.
            if (Camera.Level == null || Camera.Level != Layer.LayerCollection.Level || Layer.ItemIndex >= Camera.LayerSpaceBounds.Length) continue;

            Rect2D View = Camera.LayerSpaceBounds[Layer.ItemIndex];
            View = new Rect2D(View.X - Margin, View.Y - Margin, View.W + Margin * 2, View.H + Margin * 2);
            if (Box.WithinBounds(ref View)) return false;
         }
         return true;
      }

      /// <summary>
      /// The turn in degrees from Angle to Other, taken the short way round: between -180 and 180.
      /// </summary>
      public static float AngleDifference(float Angle, float Other)
      {
         // The % keeps the sign of Other - Angle, so this lies between -360 and 360 before
         // folding. For example, Angle 350 and Other 10 give -340, which folds to 20.
         float Difference = (Other - Angle) % 360;
         if (Difference > 180) Difference -= 360;
         if (Difference < -180) Difference += 360;
         return Difference;
      }
   }
}
