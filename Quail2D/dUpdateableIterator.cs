namespace Quail2D
{
   /// <summary>
    /// Delegate that is used to allow Update calls on user-overrittable object inheritance.
    /// </summary>
    /// <param name="ObjectBeingUpdated">A dynamic type object being updated; this should be unboxed to your appropriate overridden IUpdateable inheriting object.</param>
   public delegate void dOnUpdate(object ObjectBeingUpdated);
}
