using Microsoft.Xna.Framework;

namespace Quail2D
{
   /// <summary>
   /// A 2d transform: a location (origin), a scale and a rotation in degrees. Display uses it as the view offset, tiles and sprites as their draw location.
   /// </summary>
   public struct cTransform
   {
      /// <summary>
      /// The location of the transform.
      /// </summary>
      public Vector2 Origin;
      /// <summary>
      /// The scale of the transform; (1, 1) is unscaled.
      /// </summary>
      public Vector2 Scale;
      /// <summary>
      /// The rotation of the transform, in degrees.
      /// </summary>
      public float Rotation;

      /// <summary>
      /// The parameters share the field names, so the assignments need this. to reach the fields.
      /// </summary>
      public cTransform(Vector2 Origin, Vector2 Scale, float Rotation)
      {
         this.Origin = Origin;
         this.Scale = Scale;
         this.Rotation = Rotation;
      }

      /// <summary>
      /// The untransformed state: no offset, a scale of one and no rotation.
      /// </summary>
      public static cTransform Default { get { return new cTransform(Vector2.Zero, Vector2.One, 0); } }

      /// <summary>
      /// These write into Origin and Scale. Called on a copy returned by a property, the compiler
      /// rejects the assignment, so they work only on a stored variable.
      /// </summary>
      public float X { get { return Origin.X; } set { Origin.X = value; } }
      public float Y { get { return Origin.Y; } set { Origin.Y = value; } }
      public float ScaleX { get { return Scale.X; } set { Scale.X = value; } }
      public float ScaleY { get { return Scale.Y; } set { Scale.Y = value; } }

      /// <summary>
      /// Returns a copy of this transform with its origin moved by the given amount.
      /// </summary>
      public cTransform Move(float X, float Y)
      {
         // Being a struct, this is a copy; the transform Move is called on is left unchanged.
         cTransform Moved = this;
         Moved.Origin.X += X;
         Moved.Origin.Y += Y;
         return Moved;
      }

      public static bool operator ==(cTransform A, cTransform B)
      {
         // Exact float comparison: transforms that differ only by rounding error are unequal.
         return A.Origin == B.Origin && A.Scale == B.Scale && A.Rotation == B.Rotation;
      }

      public static bool operator !=(cTransform A, cTransform B)
      {
         return !(A == B);
      }

      public override bool Equals(object Other)
      {
         return Other is cTransform && this == (cTransform)Other;
      }

      public override int GetHashCode()
      {
         // Hashes the same three fields that == compares, so equal transforms always hash alike.
         return Origin.GetHashCode() ^ Scale.GetHashCode() ^ Rotation.GetHashCode();
      }
   }
}
