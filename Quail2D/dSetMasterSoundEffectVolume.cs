namespace Quail2D
{
   /// <summary>
   /// Takes one float volume value and returns nothing.
   /// </summary>
   public delegate void dSetMasterSoundEffectVolume(float Value);
}
