/*
 * Turns camera frames into Bitmaps or VisionMaster images and accepts only Mono8 and BGR8 frames,
 * throwing NotSupportedException for any other format code. ToBitmap picks a converter by the
 * frame's format, and both converters go through Copy, which writes the packed source rows into
 * the Bitmap's padded rows. ToImageBaseData copies no pixels: it hands the frame's array to the
 * new image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using HuarayVMCore.Camera;
using VM.PlatformSDKCS;

namespace HuarayVMCore.Core
{
    /// <summary>
    /// Converts camera frames and VM images to Bitmaps, and frames to VM images.
    /// </summary>
    public static class ImageConverter
    {
        /// <summary>
        /// Matched exactly against a frame's PixelFormat code.
        /// </summary>
        public const int PixelFormatMono8 = 0x01080001;
        public const int PixelFormatBGR8 = 0x02180015;

        public static Bitmap ToBitmap(FrameReceivedEventArgs frame)
        {
            switch (frame.PixelFormat)
            {
                case PixelFormatMono8:
                    return Mono8ToBitmap(frame.Data, frame.Width, frame.Height);
                case PixelFormatBGR8:
                    return BGR8ToBitmap(frame.Data, frame.Width, frame.Height);
                default:
                    throw Unsupported(frame.PixelFormat);
            }
        }

        public static ImageBaseData ToImageBaseData(FrameReceivedEventArgs frame)
        {
            if (frame.PixelFormat != PixelFormatMono8 && frame.PixelFormat != PixelFormatBGR8)
            {
                throw Unsupported(frame.PixelFormat);
            }
            // The result shares the frame's Data array, so a change made through either one is
            // seen by both.
            return new ImageBaseData
            {
                Data = frame.Data,
                Width = frame.Width,
                Height = frame.Height,
                PixelFormat = frame.PixelFormat
            };
        }

        public static Bitmap Mono8ToBitmap(byte[] data, int width, int height)
        {
            // Each Mono8 row is width bytes long; the palette below is replaced with 256 grey
            // entries, so byte value i shows as grey level i.
            Bitmap bmp = Copy(data, width, height, width, PixelFormat.Format8bppIndexed);
            ColorPalette palette = bmp.Palette;
            for (int i = 0; i < 256; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            // Palette returns a copy, so the edited palette has to be assigned back to take
            // effect.
            bmp.Palette = palette;
            return bmp;
        }

        public static Bitmap BGR8ToBitmap(byte[] data, int width, int height)
        {
            // Format24bppRgb keeps its bytes in B, G, R order, as BGR8 does.
            return Copy(data, width, height, width * 3, PixelFormat.Format24bppRgb);
        }

        private static Bitmap Copy(byte[] data, int width, int height, int rowBytes, PixelFormat format)
        {
            var bmp = new Bitmap(width, height, format);
            BitmapData bits = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            try
            {
                // Bitmap rows are padded to four bytes, so they are copied one by one.
                for (int y = 0; y < height; y++)
                {
                    // Example: a 330-pixel Mono8 row is 330 bytes, but the Bitmap stride is 332,
                    // so row y is read at y*330 and written at Scan0+y*332. The data must hold at
                    // least height*rowBytes bytes, or Marshal.Copy throws.
                    Marshal.Copy(data, y * rowBytes, bits.Scan0 + y * bits.Stride, rowBytes);
                }
            }
            finally
            {
                bmp.UnlockBits(bits);
            }
            return bmp;
        }

        private static NotSupportedException Unsupported(int pixelFormat)
        {
            // The code is shown as eight hexadecimal digits.
            return new NotSupportedException(string.Format("不支持的像素格式: 0x{0:X8}", pixelFormat));
        }
    }
}
