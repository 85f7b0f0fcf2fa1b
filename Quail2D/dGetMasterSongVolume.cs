namespace Quail2D
{
   /// <summary>
   /// This delegate simply returns a value between 0.0f and 1.0f.
   /// </summary>
   /// <returns>Value between 0.0f and 1.0f.</returns>
   public delegate float dGetMasterSongVolume();
}
