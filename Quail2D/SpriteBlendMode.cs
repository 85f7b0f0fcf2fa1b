namespace Quail2D
{
   /// <summary>
   /// How drawn sprites are blended with what is already drawn (the XNA 3.1 blend modes; see Display.SpriteBlendModeToBlendState).
   /// </summary>
   public enum SpriteBlendMode
   {
      /// <summary>
      /// None comes first, so it is the enum's default value.
      /// </summary>
      None, AlphaBlend, Additive
   }
}
