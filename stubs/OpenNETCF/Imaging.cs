// Stand-in for OpenNETCF.Drawing.Imaging, the Windows CE imaging COM factory: the factory decodes a
// PNG file through System.Drawing and Draw paints it, alpha kept, into the graphics behind an hdc.
using System;
using System.Drawing;
using System.IO;

namespace OpenNETCF.Drawing.Imaging
{
    /// <summary>Left, top, right and bottom of a rectangle in device pixels.</summary>
    public class RECT
    {
        public int left, top, right, bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }

    public interface IImage
    {
        void Draw(IntPtr hdc, RECT dstRect, RECT srcRect);
    }

    public interface IImagingFactory
    {
        void CreateImageFromFile(string filename, out IImage image);
    }

    /// <summary>The imaging factory that the device's COM activation would hand out.</summary>
    public class ImagingFactory : IImagingFactory
    {
        public void CreateImageFromFile(string filename, out IImage image)
        {
            // Paths are written with '\' as on the device.
            string path = filename.Replace('\\', Path.DirectorySeparatorChar);
            using (Image decoded = Image.FromFile(path))
                image = new PngImage(new Bitmap(decoded));
        }
    }

    class PngImage : IImage
    {
        readonly Bitmap bitmap;

        internal PngImage(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        /// <summary>Stretches the image, or its part srcRect, over dstRect.</summary>
        public void Draw(IntPtr hdc, RECT dstRect, RECT srcRect)
        {
            Rectangle source = srcRect == null
                ? new Rectangle(0, 0, bitmap.Width, bitmap.Height)
                : Rectangle.FromLTRB(srcRect.left, srcRect.top, srcRect.right, srcRect.bottom);
            using (Graphics graphics = Graphics.FromHdc(hdc))
                graphics.DrawImage(bitmap, Rectangle.FromLTRB(dstRect.left, dstRect.top, dstRect.right, dstRect.bottom),
                    source, GraphicsUnit.Pixel);
        }
    }
}
