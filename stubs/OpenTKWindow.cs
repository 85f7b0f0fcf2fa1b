// Stands in for Microsoft.Xna.Framework.OpenTKGameWindow and OpenTK.GameWindow, the window types of an older
// MonoGame that Display.Setup looks up by reflection. The stand-in has no "window" field, so the lookup finds
// nothing and the centring code is skipped (MonoGame's SDL window centres itself).

namespace Microsoft.Xna.Framework
{
    public class OpenTKGameWindow
    {
    }
}

namespace OpenTK
{
    public class GameWindow
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
