using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quail2D
{
   /// <summary>
   /// A texture cut into frames, grouped into numbered animation sequences. Read from Resources/SpriteSheets/[name].xml:
   /// &lt;SpriteSheet Texture="name" Origin="x,y"> &lt;Sequence Number="0" FrameTime="0.1" Loop="true"> &lt;Frame Rect="x,y,w,h"/> ... &lt;/Sequence> ... &lt;/SpriteSheet>
   /// The origin is the point of each frame that is drawn at the sprite's location.
   /// </summary>
   public class cSpriteSheet : IFileLoadableResource
   {
      /// <summary>
      /// One animation sequence: its frames on the texture, the time each frame shows and whether it starts over after its last frame.
      /// </summary>
      public class cSequence
      {
         public Rectangle[] Frames;
         public float FrameTime;
         public bool Loop;
      }

      /// <summary>
      /// The cache is keyed by exact name and never emptied. Failed loads are not cached, so each
      /// later call tries to read the file again.
      /// </summary>
      private static Dictionary<string, cSpriteSheet> LoadedSheets = new Dictionary<string, cSpriteSheet>();

      public Texture2D Texture;
      public Vector2 Origin;
      public Dictionary<int, cSequence> Sequences = new Dictionary<int, cSequence>();

      /// <summary>
      /// Loads a sprite sheet by name, once; later calls return the same sheet. Returns null if it cannot be read.
      /// </summary>
      public static cSpriteSheet Load(string Name)
      {
         cSpriteSheet Sheet;
         if (!LoadedSheets.TryGetValue(Name, out Sheet))
         {
            Sheet = Core.LoadResourceFromFile<cSpriteSheet>("Resources/SpriteSheets/" + Name + ".xml");
            if (Sheet != null) LoadedSheets[Name] = Sheet;
         }
         return Sheet;
      }

      /// <summary>
      /// Gets a sequence by number; null if the sheet has no such sequence.
      /// </summary>
      public cSequence GetSequence(int Number)
      {
         cSequence Sequence;
         return Sequences.TryGetValue(Number, out Sequence) ? Sequence : null;
      }

      public bool LoadFromFile(Stream Stream)
      {
         cXMLElement SheetTag = Core.ParseXMLFile(Stream, "SpriteSheet");
         if (SheetTag == null) return false;

         string TextureName = SheetTag.GetAttribute("Texture");
         if (TextureName == null) return false;
         Origin = SheetTag.GetAttributeAsVector2("Origin") ?? Vector2.Zero;

         foreach (cXMLElement SequenceTag in SheetTag.Children.Elements)
         {
            int? Number = SequenceTag.GetAttributeAsInt("Number");
            // Children that are not Sequence elements, or that lack a Number, are skipped. A
            // repeated number replaces the earlier sequence.
            if (SequenceTag.Name != "Sequence" || Number == null) continue;

            cSequence Sequence = new cSequence();
            float FrameTime;
            // A missing or unreadable FrameTime becomes 0.1. A missing Loop means looping.
            Sequence.FrameTime = Core.ParseFloat(SequenceTag.GetAttribute("FrameTime"), out FrameTime) ? FrameTime : 0.1f;
            Sequence.Loop = SequenceTag.GetAttributeAsBool("Loop") ?? true;

            List<Rectangle> Frames = new List<Rectangle>();
            foreach (cXMLElement FrameTag in SequenceTag.Children.Elements)
            {
               // Every child counts as a frame, whatever its name. A missing Rect splits into one
               // part and fails the whole sheet.
               string[] Rect = (FrameTag.GetAttribute("Rect") ?? "").Split(',');
               int X, Y, W, H;
               if (Rect.Length != 4 || !Core.ParseInt(Rect[0], out X) || !Core.ParseInt(Rect[1], out Y) || !Core.ParseInt(Rect[2], out W) || !Core.ParseInt(Rect[3], out H)) return false;
               Frames.Add(new Rectangle(X, Y, W, H));
            }
            // An empty sequence fails the load, so loaded sequences always have a frame for
            // cSprite to index.
            if (Frames.Count == 0) return false;

            Sequence.Frames = Frames.ToArray();
            Sequences[Number.Value] = Sequence;
         }

         // The texture is read only after all the XML has parsed, from a path separate from the
         // XML file.
         Texture = Core.LoadResource<Texture2D>("Content/Generated/SpriteSheets/" + TextureName + ".png");
         return Texture != null;
      }

      public bool Unload()
      {
         // This reports success without releasing anything, and the sheet stays in LoadedSheets.
         return true;
      }
   }
}
