namespace Quail2D
{
   /// <summary>
   /// This enum is used to determine the horizontal axis alignment of drawn text within its own axis-alligned bounding box.
   /// </summary>
   public enum eHorzTextAlign
   {
      /// <summary>
      /// Left is the first member, so it is the default value (0).
      /// </summary>
      Left, Center, Right
   }
}
