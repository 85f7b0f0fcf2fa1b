/*
 * These tests drive the Quail2D engine directly, without a window. They cover a level loaded from
 * generated files, refusal of a level whose layer count disagrees, a saved object read back, XML
 * parsing with a root check, and bounding-box overlap. WriteLevel writes the XML and binary map
 * under the test run's base directory, and cLevels.Load then reads them by name. The assembly
 * attribute turns off parallel runs; the tests share that base folder and set a process-wide
 * environment variable.
 */
using System;
using System.IO;
using System.Text;

using Microsoft.Xna.Framework;
using Quail2D;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Every generated level file and the redirected save folder sit under the test run's base
        /// directory.
        /// </summary>
        static readonly string Dir = AppContext.BaseDirectory;

        // A level file pair as cLevels.Load reads it: the XML under Resources/Levels and its binary map under DataFiles.
        static void WriteLevel(string Name, string LayersXml, params ushort[][,] Layers)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "Resources/Levels/DataFiles"));
            File.WriteAllText(Path.Combine(Dir, "Resources/Levels", Name + ".xml"), "<Level DataFile=\"" + Name + "\"><Layers>" + LayersXml + "</Layers></Level>");
            using (BinaryWriter W = new BinaryWriter(File.Create(Path.Combine(Dir, "Resources/Levels/DataFiles", Name + ".dat"))))
            {
                // The header holds the layer count as one byte, followed by a zero byte.
                W.Write((byte)Layers.Length); W.Write((byte)0);
                // For each layer this writes the width (array dimension 1, the columns), the
                // height (dimension 0, the rows) and a zero, each as a uint. The 2-by-3 second
                // layer below writes 3, then 2.
                foreach (ushort[,] L in Layers) { W.Write((uint)L.GetLength(1)); W.Write((uint)L.GetLength(0)); W.Write(0u); }
                // After all the headers, the tiles follow layer by layer and row by row, each as a
                // ushort.
                foreach (ushort[,] L in Layers)
                    for (int y = 0; y < L.GetLength(0); y++)
                        for (int x = 0; x < L.GetLength(1); x++) W.Write(L[y, x]);
            }
        }

        [Fact]
        public void LevelLoadsLayersTilesAndFlipsAndSolidity()
        {
            // The map is indexed [x, y], so array element [0,1] (5 | 0x4000) becomes Map[1,0]. The
            // asserts below read 4095 as the blank tile, 0x4000 as a horizontal flip and 0x8000 as
            // a vertical flip.
            WriteLevel("testRoom", "<Layer Size=\"64,32\" AllowObjects=\"true\" RepeatX=\"false\" ScrollRate=\"0.5,1\"/><Layer/>",
                new ushort[,] { { 4095, 5 | 0x4000 }, { 6 | 0x8000, 4095 } },
                new ushort[,] { { 4095, 1, 4095 }, { 0, 0, 0 } });

            cLevel Level = new cLevels().Load("testRoom");

            Assert.Equal(2, Level.Layers.NumberOfItems);
            cLayer Objects = Level.Layers[0], Walls = Level.Layers[1];
            Assert.Equal(new Point(64, 32), Objects.Size);
            Assert.True(Objects.ObjectsAllowed());
            Assert.False(Objects.RepeatX);
            Assert.Equal(new Vector2(0.5f, 1), Objects.LayerScrollRate);
            Assert.Equal(cTileMap.BLANK_TILE, Objects.TileMap.Map[0, 0].TileID);
            Assert.Equal(5, Objects.TileMap.Map[1, 0].TileID);
            Assert.True(Objects.TileMap.Map[1, 0].HorzFlip);
            Assert.True(Objects.TileMap.Map[0, 1].VertFlip);
            Assert.Equal(3, Walls.TileMap.Width);

            // With 16-pixel tiles, tile 0 is solid and tile 1 is a one-way top. The Walls rows are
            // {blank, 1, blank} and {0, 0, 0}.
            cTileSet TileSet = new cTileSet { TileWidth = 16, TileHeight = 16, TileList = new cTile[2] };
            TileSet.SetSolidity(0, eTileSolidity.Solid);
            TileSet.SetSolidity(1, eTileSolidity.OneWayTop);
            Walls.TileMap.TileSet = TileSet;

            // A pixel maps to a tile by dividing by 16. (20,20) is column 1, row 1, which is tile
            // 0 and solid. (20,0) is column 1, row 0, which is the one-way tile 1. (48,0) is
            // column 3, past the 3-column map.
            Assert.True(Walls.IsTileSolid(20, 20));            // solid block
            Assert.False(Walls.IsTileSolid(2, 2));             // blank
            Assert.False(Walls.IsTileSolid(20, 0));            // one-way platform seen from the side
            Assert.True(Walls.IsTileSolid(20, 0, true));       // ... and from above, at its top
            Assert.True(Walls.IsTileSolid(48, 0));             // outside the map
            // The box (0,0)-(15,15) covers only blank column 0, row 0. Stretching it to y 20
            // reaches row 1, which is solid tile 0.
            Assert.False(Walls.AreOverlappedTilesSolid(0, 0, 15, 15));
            Assert.True(Walls.AreOverlappedTilesSolid(0, 10, 15, 20));
        }

        [Fact]
        public void LevelWhoseLayerCountDiffersFromItsXmlIsRefused()
        {
            // The XML declares two layers but the data file holds one, so Load gives null.
            WriteLevel("badRoom", "<Layer/><Layer/>", new ushort[,] { { 0 } });
            Assert.Null(new cLevels().Load("badRoom"));
        }

        /// <summary>
        /// The fields cover each kind the storage round trip must carry: int, float, bool, array,
        /// string and jagged array.
        /// </summary>
        public class SaveData
        {
            public int Score;
            public float Volume;
            public bool Seen;
            public int[] Keys;
            public string Name;
            public int[][] Rows;
        }

        [Fact]
        public void ObjectSavedToStorageLoadsBackTheSame()
        {
            // This moves save storage into the build folder; GameTests also expects saved files
            // under XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Dir, "userdata"));
            SaveData Saved = new SaveData { Score = 1200, Volume = 0.25f, Seen = true, Keys = new[] { 3, 7 }, Name = "Tiny B", Rows = new[] { new[] { 1 }, new[] { 2, 3 } } };

            Assert.True(Core.SaveObjectToStorage("testSave", Saved));
            SaveData Loaded;
            Assert.True(Core.LoadObjectFromStorage("testSave", out Loaded));
            Assert.Equal(Saved.Score, Loaded.Score);
            Assert.Equal(Saved.Volume, Loaded.Volume);
            Assert.True(Loaded.Seen);
            Assert.Equal(Saved.Keys, Loaded.Keys);
            Assert.Equal("Tiny B", Loaded.Name);
            Assert.Equal(Saved.Rows, Loaded.Rows);

            // A name that was never saved makes the load report false.
            Assert.False(Core.LoadObjectFromStorage("neverSaved", out Loaded));
        }

        [Fact]
        public void XmlFileGivesAttributesChildrenAndTextAndChecksItsRoot()
        {
            byte[] Xml = Encoding.UTF8.GetBytes("<TileSet Texture=\"woe\" TileWidth=\"16\" Offset=\"1.5,-2\"><Tiles><Tile Solidity=\"Solid\"/><Tile/></Tiles><Note>hi</Note></TileSet>");

            // The second argument is the expected root element name; a mismatch gives null, as the
            // last assert shows.
            cXMLElement Root = Core.ParseXMLFile(new MemoryStream(Xml), "TileSet");
            Assert.Equal("woe", Root.GetAttribute("Texture"));
            Assert.Equal(16, Root.GetAttributeAsInt("TileWidth"));
            Assert.Equal(new Vector2(1.5f, -2), Root.GetAttributeAsVector2("Offset"));
            // An attribute that is missing gives null rather than zero.
            Assert.Null(Root.GetAttributeAsInt("TileHeight"));
            Assert.Equal(2, Root.Children["Tiles"].Children.Elements.Count);
            // The dotted path goes through Tiles into its first Tile, which is the one carrying
            // Solidity.
            Assert.Equal("Solid", Root.Children.Get("Tiles.Tile").GetAttribute("Solidity"));
            Assert.Equal("hi", Root.Children["Note"].Content);

            // A fresh stream is needed because the first parse has already read the other one.
            Assert.Null(Core.ParseXMLFile(new MemoryStream(Xml), "Level"));
        }

        [Fact]
        public void BoxesOverlapOnlyWhenTheyShareArea()
        {
            BoundingBox2D Box = new BoundingBox2D(-8, -8, 8, 8);
            Vector2 At = new Vector2(100, 50);
            // Offsetting (-8,-8,8,8) by (100,50) gives (92,42,108,58), the same result as the +
            // operator. The width is 108 - 92 = 16.
            BoundingBox2D Placed = new BoundingBox2D(ref Box, ref At);
            Assert.Equal(new BoundingBox2D(92, 42, 108, 58), Placed);
            Assert.Equal(Placed, Box + At);
            Assert.Equal(16, Placed.W);

            // Touching meets Placed only along x = 108, while Overlapping shares the area 107..108
            // by 57..58.
            BoundingBox2D Touching = new BoundingBox2D(108, 42, 120, 58);
            BoundingBox2D Overlapping = new BoundingBox2D(107, 57, 120, 70);
            Assert.False(Placed.WithinBounds(ref Touching));
            Assert.True(Placed.WithinBounds(ref Overlapping));
            BoundingBox2D Swing = new BoundingBox2D(130, 50, 100, 60);     // an attack box given right to left, as oGiant's
            // Even given right to left, the swing spans x 100..130 and y 50..60, which covers
            // 100..108 by 50..58.
            Assert.True(Placed.WithinBounds(ref Swing));

            // A width of 92 from 0 ends at Placed's left edge, x = 92. A width of 93 reaches one
            // pixel into it.
            Rect2D View = new Rect2D(0, 0, 92, 100);
            Assert.False(Placed.WithinBounds(ref View));
            View.W = 93;
            Assert.True(Placed.WithinBounds(ref View));
        }
    }
}
