/*
 * Declares two callback signatures, each receiving a cTransform and an untyped item object.
 */
namespace Quail2D
{
   public delegate void dOnDrawBefore(cTransform Transform, object Item);
   public delegate void dOnDrawAfter(cTransform Transform, object Item);
}
