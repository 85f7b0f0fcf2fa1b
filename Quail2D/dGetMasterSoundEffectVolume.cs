/*
 * Declares a parameterless callback that returns a float sound effect volume.
 */
namespace Quail2D
{
   public delegate float dGetMasterSoundEffectVolume();
}
