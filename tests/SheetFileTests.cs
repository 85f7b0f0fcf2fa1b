/*
 * Checks that cSpriteSheet.Load reads an XML sheet and the texture it names, returns one cached
 * object per name, and gives null for a missing sheet or sequence. The test writes both files
 * under the test binary's directory, then loads them through RunningGame.Do so the texture is made
 * on the game's thread.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Quail2D;
using Xunit;

namespace Tests
{
    // Runs in the one game the tests start: a second MonoGame game in the same process crashes in SDL's GL code.
    [Collection("Game")]
    public class SheetFileTests
    {
        readonly RunningGame G;

        public SheetFileTests(RunningGame Game) { G = Game; }

        // A one-colour Texture2D as MonoGame's content reader takes it (XNB, DesktopGL, uncompressed Color).
        static void WriteTexture(string File, int W, int H)
        {
            using (BinaryWriter X = new BinaryWriter(System.IO.File.Create(File)))
            {
                string Reader = "Microsoft.Xna.Framework.Content.Texture2DReader";
                // The zero int after the two single bytes sits at offset 6 (four characters plus
                // two bytes) and is overwritten with the file's length once that is known.
                X.Write("XNBd".ToCharArray()); X.Write((byte)5); X.Write((byte)0); X.Write(0);
                X.Write((byte)1); X.Write(Reader); X.Write(0); X.Write((byte)0); X.Write((byte)1);
                // The pixel data is W*H*4 zero bytes after its own length, so the 64 by 32 texture
                // writes 8192 bytes.
                X.Write(0); X.Write(W); X.Write(H); X.Write(1); X.Write(W * H * 4); X.Write(new byte[W * H * 4]);
                X.Seek(6, SeekOrigin.Begin); X.Write((int)X.BaseStream.Length);
            }
        }

        [Fact]
        public void SheetFileIsLoadedOnceWithItsTextureAndSequences()
        {
            string Dir = AppContext.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Dir, "Content/Generated/SpriteSheets"));
            Directory.CreateDirectory(Path.Combine(Dir, "Resources/SpriteSheets"));
            WriteTexture(Path.Combine(Dir, "Content/Generated/SpriteSheets/testTex.xnb"), 64, 32);
            File.WriteAllText(Path.Combine(Dir, "Resources/SpriteSheets/testSheet.xml"),
                "<SpriteSheet Texture=\"testTex\" Origin=\"8,16\"><Sequence Number=\"0\" FrameTime=\"0.2\"><Frame Rect=\"0,0,16,16\"/><Frame Rect=\"16,0,16,16\"/></Sequence>" +
                "<Sequence Number=\"3\" Loop=\"false\"><Frame Rect=\"0,16,32,16\"/></Sequence></SpriteSheet>");

            G.Do(() =>
            {
                cSpriteSheet Sheet = cSpriteSheet.Load("testSheet");

                Assert.Equal(64, Sheet.Texture.Width);
                Assert.Equal(new Vector2(8, 16), Sheet.Origin);
                Assert.Equal(0.2f, Sheet.GetSequence(0).FrameTime);
                // Sequence 0 has no Loop attribute, so this checks that looping is the default.
                Assert.True(Sheet.GetSequence(0).Loop);
                Assert.False(Sheet.GetSequence(3).Loop);
                Assert.Equal(new Rectangle(0, 16, 32, 16), Sheet.GetSequence(3).Frames[0]);
                Assert.Null(Sheet.GetSequence(1));
                // A second load of the same name must return the same object, not a fresh read.
                Assert.Same(Sheet, cSpriteSheet.Load("testSheet"));
                Assert.Null(cSpriteSheet.Load("noSuchSheet"));
            });
        }
    }
}
