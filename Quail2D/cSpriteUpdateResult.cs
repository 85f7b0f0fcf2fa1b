namespace Quail2D
{
   /// <summary>
   /// A structure that is commonly found in IGameObjects, it instructs the game to do certain things.
   /// </summary>
   public struct cSpriteUpdateResult
   {
      /// <summary>
      /// If true, sets the destroy member flag.
      /// </summary>
      public bool Done;
      /// <summary>
      /// If true, either sets the destroy flag (done), or sets the current sprite frame to the last sprite in the sequence.
      /// </summary>
      public bool AnimationSequenceEnded;
   }
}
