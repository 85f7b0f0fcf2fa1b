using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Quail2D
{
   /// <summary>
   /// A dictionary for storing file-loaded tilesets.
   /// </summary>
   public class cTileSets : EncapsulateResourceDictionary<cTileSet>
   {
      /// <summary>
      /// This function increments the ReferenceCounter by +1.
      /// </summary>
      /// <param name="ResourceName"></param>
      /// <returns></returns>
      public override cTileSet Load(string ResourceName)
      {
         //local variables
         cTileSet TileSet = base.Load(ResourceName, "Resources/TileSets/" + ResourceName + ".xml");
         // Every Load must be matched by one Unload. Unload reports true only when this counter
         // comes back to zero.
         TileSet.ReferenceCounter++;

         return TileSet;
      }
   }

   /// <summary>
   /// This tileset object is the container for recording a tileset's properties, as read from an xml tileset definition file. Users should not use this object to access their tilesets directly.
   /// </summary>
   public class cTileSet : IFileLoadableResource
   {
      /// <summary>
      /// Since TileSets are shared between layers and lots of layers in turn use tilesets in a shared manner, they must have some form of soft-pointer management. This counter is that tool.
      /// </summary>
      public int ReferenceCounter;
      /// <summary>
      /// The texture atlas that holds all the textures for a particular tileset.
      /// </summary>
      public Texture2D Atlas;
      /// <summary>
      /// The tile width property determines how many pixels wide each tile on the texture atlas is. This is independent of how much padding there is between tiles.
      /// </summary>
      public int TileWidth;
      /// <summary>
      /// The tile height property determines how many pixels tall each tile on the texture atlas is. This is independent of how much padding there is between tiles.
      /// </summary>
      public int TileHeight;
      /// <summary>
      /// The average U width of each tile, taking into account padding.
      /// </summary>
      public float TileUWidth;
      /// <summary>
      /// The average V height of each tile, taking into account padding.
      /// </summary>
      public float TileVHeight;
      /// <summary>
      /// This array is the main body of the tileset object. It holds information about each tile in the atlas (U, V, X, Y and solidity).
      /// </summary>
      public cTile[] TileList;
      /// <summary>
      /// Reads in a tileset definition file in xml format.
      /// </summary>
      /// <param name="Stream">File as stream</param>
      /// <returns>Success flag</returns>
      public bool LoadFromFile(Stream Stream)
      {
         //make Core try to parse an xml file from the given file stream.
         cXMLElement TileSetTag = Core.ParseXMLFile(Stream, "TileSet");
         // A parse failure stops the load before any field of this tileset is set.
         if (TileSetTag == null)
            return false;
         //These variables could come up blank if removed improperly.
         string TextureName = TileSetTag.GetAttribute("Texture");
         int? TileWidth = TileSetTag.GetAttributeAsInt("TileWidth");
         int? TileHeight = TileSetTag.GetAttributeAsInt("TileHeight");
         int? Padding = TileSetTag.GetAttributeAsInt("Padding");

         // Padding is optional and counts as 0 when absent. A missing texture, width or height
         // fails the load.
         if (TextureName == null || TileWidth == null || TileHeight == null) return false;
         cXMLElement TileList = TileSetTag.Children["Tiles"];
         // A TileSet with no Tiles child fails to load.
         if (TileList == null) return false;

         //No errors according to tileset definition file. Attempt to count objects, and load in texture.
         int TileCount = 0;
         // Only children named Tile are counted. The solidity pass below skips the same elements,
         // so the two walks stay aligned.
         for (int Index = 0; Index < TileList.Children.Elements.Count; Index++)
         {
            if (TileList.Children.Elements[Index].Name == "Tile")
               TileCount++;
         }

         //load tileset attributes in
         int Border = (Padding != null) ? (int)Padding : 0;
         this.TileWidth = (int)TileWidth;
         this.TileHeight = (int)TileHeight;

         //test tileset attributes
         if (this.TileWidth < 1 || this.TileHeight < 1)
            return false;

         //load texture
         this.Atlas = Core.LoadResource<Texture2D>("Content/Generated/TileSets/" + TextureName + ".png");
         if (this.Atlas == null) return false;

         // Padding surrounds every tile on both sides. For example, TileWidth 16 with Padding 1
         // spans 18 pixels.
         int PaddedTileWidth = this.TileWidth + Border * 2;
         int PaddedTileHeight = this.TileHeight + Border * 2;

         //check that stuff is correct.
         int TilesWide = this.Atlas.Width / PaddedTileWidth;
         // An atlas narrower than one padded tile cannot hold any tile.
         if (TilesWide < 1)
            return false;

         // This is a ceiling division: 10 tiles at 4 per row gives 9/4+1 = 3 rows. With 0 tiles,
         // -1/4 truncates to 0, so one row of height is still required.
         int TilesHigh = (TileCount - 1) / TilesWide + 1;
         if ((TilesHigh * PaddedTileHeight) > this.Atlas.Height)
            return false;
         // UV sizes leave out padding and are fractions of the whole atlas. For example, 16 / 256
         // = 0.0625.
         this.TileUWidth = (float)this.TileWidth / this.Atlas.Width;
         this.TileVHeight = (float)this.TileHeight / this.Atlas.Height;

         // This is the border in UV units. For example, Padding 1 on a 256-wide atlas is 1/256.
         float BorderUWidth = (float)Border / this.Atlas.Width;
         float BorderVHeight = (float)Border / this.Atlas.Height;

         float PaddedTileUWidth = (this.TileUWidth + BorderUWidth * 2);
         float PaddedTileVHeight = (this.TileVHeight + BorderVHeight * 2);

         //allocate necessary memory for tile information based on remaining tiles.
         this.TileList = new cTile[TileCount];

         //Get the tile information from the texture atlas by laying it out with the individual tile width/height rescaled to match the texture on a 0..1 unit scale.
         //use all available tile counts.
         float CorrectedU, CorrectedV;
         int CorrectedX, CorrectedY, TileXCount;
         int TileIndex = 0;
         // Start inset by the border so that X/Y and U/V point at the tile's own top-left corner,
         // not at its padding.
         CorrectedY = Border;
         CorrectedV = BorderVHeight;
         // Each pass of the outer loop lays out one padded row.
         while (TileIndex < TileCount)
         {
            TileXCount = 0;
            CorrectedX = Border;
            CorrectedU = BorderUWidth;
            // The row wraps after TilesWide tiles, so the last row may be partial.
            while (TileXCount < TilesWide && TileIndex < TileCount)
            {
               //create a new tile object.
               this.TileList[TileIndex].U = CorrectedU;
               this.TileList[TileIndex].V = CorrectedV;
               this.TileList[TileIndex].X = CorrectedX;
               this.TileList[TileIndex].Y = CorrectedY;

               TileXCount++;
               CorrectedX += PaddedTileWidth;
               CorrectedU += PaddedTileUWidth;
               TileIndex++;
            }
            CorrectedY += PaddedTileHeight;
            CorrectedV += PaddedTileVHeight;
         }

         //finally, dilly on through all elements for tile solidity change orders.
         int SolidityTileIndex = 0;
         for (int Index = 0; Index < TileList.Children.Elements.Count; Index++)
         {
            cXMLElement Tile = TileList.Children.Elements[Index];
            if (Tile.Name != "Tile") continue;
            string Solidity = Tile.GetAttribute("Solidity");
            eTileSolidity TileSolidity = eTileSolidity.None;
            if (Solidity != null)
            {
               // The comparison ignores case. A missing or unrecognized value leaves the tile as
               // None.
               if (Solidity.Equals("Solid", System.StringComparison.CurrentCultureIgnoreCase))
                  TileSolidity = eTileSolidity.Solid;

               if (Solidity.Equals("OneWayTop", System.StringComparison.CurrentCultureIgnoreCase))
                  TileSolidity = eTileSolidity.OneWayTop;
            }
            // SolidityTileIndex matches the index used in the layout loop, because both count the
            // same Tile elements in the same order.
            this.TileList[SolidityTileIndex].Solidity = TileSolidity;
            SolidityTileIndex++;
         }

         return true;
      }
      /// <summary>
      /// Decrements the soft-pointer reference counter by -1. If the value is 0, it returns true.
      /// </summary>
      public bool Unload()
      {
         // Returns true only when this call brings the counter exactly to zero.
         ReferenceCounter--;
         return (ReferenceCounter == 0);
      }

      /// <summary>
      /// Allows you to set the tile solidity at any index in the tileset. It is important to note that if you use this function with a cTilemap object (as well as the BlockTile/UnblockTile functions, setting a tile solidity in the the cTileSet object will do nothing until you call the cTileMap.BlockTile/UnblockTile function for that particular index.
      /// </summary>
      /// <param name="TileIndex">The index of the tile within the tileset; technically, the value can range from 0 until TileList.Length.</param>
      /// <param name="Solidity">The solidity state in which you desire the index to have.</param>
      public void SetSolidity(int TileIndex, eTileSolidity Solidity)
      {
         //TileIndex (left and right) range check.
         if (TileIndex < 0 || TileIndex >= TileList.Length)
            return;
         // An out-of-range index is ignored, with no signal to the caller.
         TileList[TileIndex].Solidity = Solidity;
         return;
      }
      /// <summary>
      /// Allows you to set the tile solidity at any index in the tileset. It is important to note that if you use this function with a cTilemap object (as well as the BlockTile/UnblockTile functions, setting a tile solidity in the the cTileSet object will do nothing until you call the cTileMap.BlockTile/UnblockTile function for that particular index.
      /// </summary>
      /// <param name="FirstTileIndex">The first inclusive tile in a tile index range.</param>
      /// <param name="LastTileIndex">The last inclusive tile in a tile index range.</param>
      /// <param name="Solidity">The tile solidity state in which you desire all the tiles to take on.</param>
      public void SetSolidity(int FirstTileIndex, int LastTileIndex, eTileSolidity Solidity)
      {
         // The range is inclusive. A reversed or partly out-of-range span changes nothing rather
         // than being clamped.
         if (FirstTileIndex > LastTileIndex || FirstTileIndex < 0 || LastTileIndex >= TileList.Length)
            return;

         for (int Index = FirstTileIndex; Index <= LastTileIndex; Index++)
         {
            TileList[Index].Solidity = Solidity;
         }
         return;
      }
   };
}
