using Microsoft.Xna.Framework;

namespace Quail2D
{
   /// <summary>
   /// A view onto a level: the screen area it draws to, and the location in the level that it looks at. Each layer of the level gets its own scroll transform and view bounds from the camera.
   /// </summary>
   public class cCamera
   {
      /// <summary>
      /// The area of the screen (in target pixels) that the camera draws to.
      /// </summary>
      public Rectangle ViewRect;
      /// <summary>
      /// The level this camera shows; nothing is drawn while it is null.
      /// </summary>
      public cLevel Level;
      /// <summary>
      /// The location in the level that is seen at the top left of the view.
      /// </summary>
      public Vector2 CameraPosition;
      /// <summary>
      /// For each layer of the level (by its index), the transform that layer is drawn with.
      /// </summary>
      public cTransform[] LayerTransform = new cTransform[0];
      /// <summary>
      /// For each layer of the level (by its index), the part of that layer that the camera sees, in layer space.
      /// </summary>
      public Rect2D[] LayerSpaceBounds = new Rect2D[0];

      private bool Updated;

      public cCamera(Rectangle ViewRect, cLevel Level)
      {
         this.ViewRect = ViewRect;
         this.Level = Level;
      }

      /// <summary>
      /// Allows the next Update call to recalculate the layer transforms.
      /// </summary>
      public void ResetUpdateStatus()
      {
         Updated = false;
      }

      /// <summary>
      /// Recalculates the transform and view bounds of every layer, once for each ResetUpdateStatus.
      /// </summary>
      public void Update()
      {
         // The flag is set before calculating, so later calls do nothing until ResetUpdateStatus
         // clears it.
         if (Updated) return;
         Updated = true;
         CalculateLayers(cTransform.Default);
      }

      private void CalculateLayers(cTransform Transform)
      {
         // Without a level, the arrays keep whatever they last held.
         if (Level == null) return;

         int Count = Level.Layers.NumberOfItems;
         // These arrays are reallocated only when the layer count changes. Until the first
         // calculation both are empty, so Helper.IsOffScreen skips this camera.
         if (LayerTransform.Length != Count)
         {
            LayerTransform = new cTransform[Count];
            LayerSpaceBounds = new Rect2D[Count];
         }

         for (int i = 0; i < Count; i++)
         {
            cLayer Layer = Level.Layers[i];
            // The scroll rate scales how far the layer moves with the camera. CameraPosition.X
            // 200, rate 0.5 and LayerPosition.X 30 give X 70, and a rate of 0 keeps the layer
            // fixed.
            float X = CameraPosition.X * Layer.LayerScrollRate.X - Layer.LayerPosition.X;
            float Y = CameraPosition.Y * Layer.LayerScrollRate.Y - Layer.LayerPosition.Y;

            LayerSpaceBounds[i] = new Rect2D(X, Y, ViewRect.Width, ViewRect.Height);
            LayerTransform[i] = Transform.Move(X - ViewRect.X, Y - ViewRect.Y);
         }
      }

      /// <summary>
      /// Draws the level's layers within the given transform.
      /// </summary>
      public void Draw(cTransform Transform)
      {
         if (Level == null) return;

         // Draw always recalculates with the given transform, which replaces what Update stored
         // with cTransform.Default.
         CalculateLayers(Transform);
         Display.ClipRect = ViewRect;
         Level.Draw(this);
      }
   }

   /// <summary>
   /// All the cameras of the Core; Core.Update and Core.Draw drive them.
   /// </summary>
   public class cCameras
   {
      public System.Collections.Generic.List<cCamera> Items = new System.Collections.Generic.List<cCamera>();

      public void Add(cCamera Camera)
      {
         Items.Add(Camera);
      }

      public void ResetUpdateStatus()
      {
         foreach (cCamera Camera in Items) Camera.ResetUpdateStatus();
      }

      public void Update()
      {
         foreach (cCamera Camera in Items) Camera.Update();
      }

      public void Draw(cTransform Transform)
      {
         foreach (cCamera Camera in Items) Camera.Draw(Transform);
      }
   }
}
