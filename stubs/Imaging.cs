// Stands in for System.Windows.Media and System.Windows.Media.Imaging (WPF, Windows-only) as used by
// Display.SaveToPng: an RGB24 bitmap saved as PNG, the encoding handed on to StbImageWriteSharp.

using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace System.Windows.Media
{
    public struct PixelFormat
    {
        internal PixelFormat(int bitsPerPixel)
        {
            BitsPerPixel = bitsPerPixel;
        }

        public int BitsPerPixel { get; }
    }

    public static class PixelFormats
    {
        public static PixelFormat Rgb24 { get { return new PixelFormat(24); } }
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapPalette
    {
    }

    public class BitmapSource
    {
        internal int Width;
        internal int Height;
        internal byte[] Pixels; // tightly packed RGB rows

        public static BitmapSource Create(int pixelWidth, int pixelHeight, double dpiX, double dpiY,
            PixelFormat pixelFormat, BitmapPalette palette, byte[] pixels, int stride)
        {
            // Only 24 bits per pixel are accepted, and the dpi and palette arguments are ignored,
            // unlike WPF, which accepts many pixel formats.
            if (pixelFormat.BitsPerPixel != 24)
            {
                throw new NotSupportedException("Only Rgb24 is supported.");
            }

            int Row = pixelWidth * 3;
            byte[] Packed = new byte[Row * pixelHeight];
            for (int Y = 0; Y < pixelHeight; Y++)
            {
                Array.Copy(pixels, Y * stride, Packed, Y * Row, Row);
            }

            return new BitmapSource { Width = pixelWidth, Height = pixelHeight, Pixels = Packed };
        }
    }

    public sealed class BitmapFrame
    {
        internal BitmapSource Source;

        public static BitmapFrame Create(BitmapSource source)
        {
            return new BitmapFrame { Source = source };
        }
    }

    public enum PngInterlaceOption
    {
        Default,
        On,
        Off
    }

    public sealed class PngBitmapEncoder
    {
        public PngInterlaceOption Interlace { get; set; }

        public IList<BitmapFrame> Frames { get; } = new List<BitmapFrame>();

        public void Save(Stream stream)
        {
            if (Frames.Count == 0)
            {
                throw new InvalidOperationException("No frames to save.");
            }

            BitmapSource Source = Frames[0].Source;
            // Interlace is never read here, whereas WPF's encoder uses it.
            new ImageWriter().WritePng(Source.Pixels, Source.Width, Source.Height, ColorComponents.RedGreenBlue, stream);
        }
    }
}
