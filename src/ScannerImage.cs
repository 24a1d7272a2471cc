using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace SurfaceScanner
{
    /// <summary>
    /// One loaded photo and the direction of its light; Id is the photo's id in the scanner
    /// context once ToScanner has handed it in.
    /// </summary>
    public class ScannerImage
    {
        public string Path;
        public Bitmap Bmp;
        public ScannerLib.Vector3 direct;
        public uint Id;

        public void Load(string path)
        {
            Path = path;
            Bmp = new Bitmap(path);
        }
        public void ToScanner(IntPtr context, Rectangle rect)
        {
            using (Bitmap crop = Bmp.Clone(rect, PixelFormat.Format24bppRgb))
            {
                BitmapData data = crop.LockBits(new Rectangle(Point.Empty, rect.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                Id = ScannerLib.AddImage(context, data.Scan0, direct);
                crop.UnlockBits(data);
            }
        }
        public void Unload()
        {
            Bmp.Dispose();
            Bmp = null;
        }
    }
}
