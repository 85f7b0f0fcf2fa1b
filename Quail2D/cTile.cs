namespace Quail2D
{
   /// <summary>
   /// One entry of cTileSet.TileList. U/V and X/Y mark the same top-left corner of the tile, inside
   /// its padding, in 0..1 atlas units and in pixels.
   /// </summary>
   public struct cTile
   {
      /// <summary>
      /// Value is between 0.0f and 1.0f, indicating the left uv location on the texture atlas
      /// </summary>
      public float U;
      /// <summary>
      /// Value is between 0.0f and 1.0f, indicating the top uv location on the texture atlas
      /// </summary>
      public float V;
      /// <summary>
      /// Value is between 0 and the width of the texture atlas, indicating the pixel location on the atlas
      /// </summary>
      public int X;
      /// <summary>
      /// Value is between 0 and the height of the texture atlas, indicating the pixel location on the atlas
      /// </summary>
      public int Y;
      /// <summary>
      /// If the tileset supports solidity/collision ability, it will direct what level of collision the tile will be assigned on initialization.
      /// </summary>
      public eTileSolidity Solidity;
   };
   /// <summary>
   /// The Solidity enumeration is to be used to determine tile types that can have collision maps.
   /// </summary>
   public enum eTileSolidity
   {
      //empty
      None,
      Solid,
      OneWayTop
   }
}
