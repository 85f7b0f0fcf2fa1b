/*
 * Declares a callback given a stored game object by reference, so its edits land directly in the
 * collection's array.
 */
namespace Quail2D
{
   public delegate void dAccessGameObject<T>(ref T GameObject)
       where T : struct, IGameObject<T>;
}
