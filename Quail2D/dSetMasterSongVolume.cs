namespace Quail2D
{
   /// <summary>
   /// This delegate sets the variable for the master volume, and does nothing else. This is generally bound to a function within cSoundPlayer.
   /// </summary>
   /// <param name="Value">Value to set the volume at.</param>
   public delegate void dSetMasterSongVolume(float Value);
}
