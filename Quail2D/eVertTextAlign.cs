namespace Quail2D
{
   /// <summary>
   /// This enum is used to determine the vertical axis alignment of drawn text within its own axis-alligned bounding box.
   /// </summary>
   public enum eVertTextAlign
   {
      /// <summary>
      /// Top is the first member, so it is the default value (0).
      /// </summary>
      Top, Middle, Bottom
   }
}
