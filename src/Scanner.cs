/*
 * Wraps a native scanner context: images are loaded from files, pushed into a context sized to a
 * shared rectangle, and native routines derive normals, error and height data returned as bitmaps,
 * float arrays or a raw file. Create must run once the images and rectangle are set, because it
 * builds the context that every later native call receives. The image list and rectangle can be
 * written to XML and read back, which reloads every image from its stored path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SurfaceScanner
{
    public class Scanner
    {
        public List<ScannerImage> Images { get { return images; } }
        public bool HasContext { get { return scannerContext != IntPtr.Zero; } }

        /// <summary>
        /// Zero means no context; Release resets it to zero and HasContext tests it.
        /// </summary>
        IntPtr scannerContext = IntPtr.Zero;
        
        /// <summary>
        /// Width and height follow the last loaded image; X and Y come only from SetRect or a saved
        /// file.
        /// </summary>
        Rectangle imageRect = new Rectangle();
        List<ScannerImage> images = new List<ScannerImage>();
        public Scanner() { }

        List<int> GetNumbers(string str)
        {
            List<int> list = new List<int>();
            // Tokens are split on single spaces and non-integers dropped, so "10 x  20" yields
            // [10, 20].
            foreach (string s in str.Split(' '))
            {
                int n = 0;
                if (int.TryParse(s, out n))
                    list.Add(n);
            }
            return list;
        }
        public void SetRect(string str)
        {
            List<int> list = GetNumbers(str);
            // Any count other than four leaves the rectangle unchanged.
            if (list.Count == 4)
            {
                imageRect.X = list[0];
                imageRect.Y = list[1];
                imageRect.Width = list[2];
                imageRect.Height = list[3];
            }
        }
        public string GetRect()
        {
            // Same space-separated order that SetRect parses, so the two round-trip.
            return string.Format("{0} {1} {2} {3}", imageRect.X, imageRect.Y, imageRect.Width, imageRect.Height);
        }

        delegate void ViewBitmap(BitmapData bmpData);

        /// <summary>
        /// Allocates a 24-bit bitmap of the rectangle's size, locks all of it and lets the callback
        /// write pixels through Scan0; any exception, such as from a zero width, yields null.
        /// </summary>
        Bitmap MakeBitmap(ViewBitmap view)
        {
            try
            {
                Bitmap targetBmp = new Bitmap(imageRect.Width, imageRect.Height, PixelFormat.Format24bppRgb);
                BitmapData targetBmpData = targetBmp.LockBits(new Rectangle(Point.Empty, imageRect.Size), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                view(targetBmpData);
                targetBmp.UnlockBits(targetBmpData);

                return targetBmp;
            }
            catch
            { return null; }
        }

        public void Create()
        {
            // Any earlier context is released first, so calling Create again rebuilds from the
            // current rectangle and images.
            Release();
            scannerContext = ScannerLib.CreateSC((uint)imageRect.Width, (uint)imageRect.Height);

            foreach (ScannerImage image in images)
                image.ToScanner(scannerContext, imageRect);
        }
        public void Dispose()
        {
            Release();

            foreach (ScannerImage image in images)
                image.Unload();

            images.Clear();
        }
        public void Release()
        {
            ScannerLib.ReleaseSC(scannerContext);
            scannerContext = IntPtr.Zero;
        }
        public ScannerImage LoadImage(string path)
        {
            ScannerImage image = new ScannerImage();
            image.Load(path);

            images.Add(image);

            // Each load overwrites the size, so the last image loaded sets it.
            imageRect.Width = image.Bmp.Width;
            imageRect.Height = image.Bmp.Height;

            return image;
        }
        public void MakeNormal(string str)
        {
            // The first three numbers are indices into images, e.g. "0 1 2"; fewer than three, or
            // an index out of range, throws.
            List<int> idxs = GetNumbers(str);
            uint n1 = images[idxs[0]].Id;
            uint n2 = images[idxs[1]].Id;
            uint n3 = images[idxs[2]].Id;

            // The native call runs only for three distinct image Ids.
            if (n1 != n2 && n2 != n3 && n1 != n3)
                ScannerLib.MakeNormal(scannerContext, n1, n2, n3);
        }
        public void CorrectNormal(ref int curv, int maxv)
        {
            // curv is passed by reference, so the caller sees whatever value the native routine
            // leaves in it.
            ScannerLib.CorrectNormal(scannerContext, ref curv, maxv);
        }
        public void MakeHeight()
        {
            ScannerLib.MakeHeight(scannerContext);
        }
        public Bitmap GetNormal()
        {
            return MakeBitmap((targetBmpData) =>
            {
                ScannerLib.NormalToBmp(scannerContext, targetBmpData.Scan0);
            });
        }
        public Bitmap GetNormalDxy()
        {
            return MakeBitmap((targetBmpData) =>
            {
                ScannerLib.NormalToDxyBmp(scannerContext, targetBmpData.Scan0);
            });
        }
        public Bitmap GetNormalDz()
        {
            return MakeBitmap((targetBmpData) =>
            {
                ScannerLib.NormalToDzBmp(scannerContext, targetBmpData.Scan0);
            });
        }
        public Bitmap GetError()
        {
            return MakeBitmap((targetBmpData) =>
            {
                ScannerLib.ErrorToBmp(scannerContext, targetBmpData.Scan0);
            });
        }
        public Bitmap GetGray(uint id)
        {
            return MakeBitmap((targetBmpData) =>
            {
                ScannerLib.GrayToBmp(scannerContext, id, targetBmpData.Scan0);
            });
        }
        public Bitmap GetHeight()
        {
            return MakeBitmap((targetBmpData) =>
            {
                ScannerLib.HeightToBmp(scannerContext, targetBmpData.Scan0);
            });
        }
        public void GetHeightData(out float[] matrix, out int width, out int height, out float scale)
        {
            scale = 0;
            width = imageRect.Width;
            height = imageRect.Height;
            
            // One float per pixel, in the row-major order GLView.GetHeight reads; the native call
            // also sets scale.
            matrix = new float[width * height];
            ScannerLib.HeightToFloat(scannerContext, matrix, ref scale);
        }
        public void SaveRaw(string path)
        {
            byte[] raw_data = new byte[imageRect.Width * imageRect.Height * 2];
            float scale = 0;
            ScannerLib.HeightToRaw(scannerContext, raw_data, ref scale);
            File.WriteAllBytes(path, raw_data);
            // Raw data takes two bytes per pixel; the text file records scale against each side,
            // so scale 50 with width 100 gives 0.5.
            File.WriteAllText(path + ".txt", string.Format("Heigth = {0}\nWidthX = {1}\nWidthY = {2}\nHeigth / WidthX = {3}\nHeigth / WidthY = {4}", scale, imageRect.Width, imageRect.Height, scale / imageRect.Width, scale / imageRect.Height));
        }
        public static Bitmap Sub(string path1, string path2)
        {
            Bitmap bmp1 = new Bitmap(path1);
            Bitmap bmp2 = new Bitmap(path2);
           
            // bmp1 is locked read-write and returned, so its pixels hold whatever the native call
            // writes; only bmp1's size is passed.
            var bmpData1 = bmp1.LockBits(new Rectangle(Point.Empty, bmp1.Size), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            var bmpData2 = bmp2.LockBits(new Rectangle(Point.Empty, bmp2.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            ScannerLib.Sub(bmpData1.Scan0, bmpData2.Scan0, (uint)bmp1.Width, (uint)bmp1.Height);

            bmp1.UnlockBits(bmpData1);
            bmp2.UnlockBits(bmpData2);
            // bmp2 is disposed here; the returned bmp1 belongs to the caller.
            bmp2.Dispose();

            return bmp1;
        }
        public void Save(string path)
        {
            XmlSerializer xmls = new XmlSerializer(typeof(XmlData));
            XmlData xmlData = new XmlData();
            xmlData.SetImages(images);
            xmlData.Rect = imageRect;
            XmlWriter wr = new XmlTextWriter(path, Encoding.UTF8);
            xmls.Serialize(wr, xmlData);
            wr.Close();
        }
        public static Scanner Load(string path)
        {
            XmlSerializer xmls = new XmlSerializer(typeof(XmlData));
            // DTD processing is prohibited and no resolver is set, so the file cannot pull in
            // external entities.
            XmlReader reader = new XmlTextReader(path) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XmlData xmlData;
            try
            {
                xmlData = (XmlData)xmls.Deserialize(reader);
            }
            finally
            {
                // Closed in finally, so the file is released even when deserialization throws.
                reader.Close();
            }

            Scanner scanner = new Scanner();
            foreach (XmlImage image in xmlData.Images)
            {
                // LoadImage adds each image and overwrites the rectangle's size; the saved
                // direction is restored afterwards.
                ScannerImage scannerImage = scanner.LoadImage(image.Path);
                scannerImage.direct = image.GetDirect();
            }
            // Assigned after the loop so the saved rectangle replaces the sizes set by LoadImage;
            // no context exists until Create is called.
            scanner.imageRect = xmlData.Rect;
            return scanner;
        }

        [Serializable]
        public class XmlData
        {
            /// <summary>
            /// The serializer skips the Rectangle; the four int properties below carry its fields,
            /// reading and writing this field directly.
            /// </summary>
            [XmlIgnore]
            public Rectangle Rect = new Rectangle();
            public int X { get { return Rect.X; } set { Rect.X = value; } }
            public int Y { get { return Rect.Y; } set { Rect.Y = value; } }
            public int Width { get { return Rect.Width; } set { Rect.Width = value; } }
            public int Height { get { return Rect.Height; } set { Rect.Height = value; } }

            public List<XmlImage> Images = new List<XmlImage>();

            public void SetImages(List<ScannerImage> images)
            {
                foreach (ScannerImage image in images)
                {
                    XmlImage xmlImage = new XmlImage();
                    xmlImage.SetDirect(image.direct);
                    xmlImage.Path = image.Path;
                    Images.Add(xmlImage);
                }
            }
        }
        public class XmlImage
        {
            public string Path;

            /// <summary>
            /// Components of the image's direction vector, kept as plain floats for XML.
            /// </summary>
            public float X, Y, Z;

            public void SetDirect(ScannerLib.Vector3 direct)
            {
                X = direct.X;
                Y = direct.Y;
                Z = direct.Z;
            }
            public ScannerLib.Vector3 GetDirect()
            {
                return new ScannerLib.Vector3()
                {
                    X = this.X,
                    Y = this.Y,
                    Z = this.Z
                };
            }
        }
    }
}
