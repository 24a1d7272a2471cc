/*
 * Runs Scanner and ScannerLib on synthetic photos. Photo writes a gray PNG, and Photos renders
 * three Lambertian shots of a chosen slope field under Lights and builds a context from them. The
 * tests then call MakeNormal, CorrectNormal and MakeHeight in that order and read the results back
 * as bitmaps, a raw file or numbers. Expected values are traced through the normal-to-colour and
 * height-scaling rules, with Near allowing 3 either way. Other tests cover the project file round
 * trip, the crop rectangle, bitmap subtraction and disposal.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace SurfaceScanner.Tests
{
    public class ScannerTests
    {
        /// <summary>
        /// Three lights 120 degrees apart around the z axis, all at height 1.5. They do not lie in
        /// one plane through the origin, so the 3 x 3 system in MakeNormal has an inverse.
        /// </summary>
        static readonly ScannerLib.Vector3[] Lights =
        {
            new ScannerLib.Vector3 { X = 1, Y = 0, Z = 1.5f },
            new ScannerLib.Vector3 { X = -0.5f, Y = 0.866f, Z = 1.5f },
            new ScannerLib.Vector3 { X = -0.5f, Y = -0.866f, Z = 1.5f },
        };

        /// <summary>
        /// Saves a gray photo to a new temporary file and returns its path.
        /// </summary>
        static string Photo(int width, int height, Func<int, int, int> gray)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // gray must return 0 to 255, since Color.FromArgb throws outside that range.
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(gray(x, y), gray(x, y), gray(x, y)));
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// A scanner with a context over three Lambertian photos of a surface whose slopes
        /// dz/dx and dz/dy are given per pixel, one photo for each of Lights.
        /// </summary>
        static Scanner Photos(int size, Func<int, int, double[]> slopes)
        {
            Scanner scanner = new Scanner();
            foreach (ScannerLib.Vector3 light in Lights)
            {
                double l = Math.Sqrt(light.X * light.X + light.Y * light.Y + light.Z * light.Z);
                string path = Photo(size, size, (x, y) =>
                {
                    double[] pq = slopes(x, y);
                    // The Lambertian shade is the unit light dotted with the unit normal (-p, -q,
                    // 1)/√(p²+q²+1), the normal that Slopes turns back into p and q. Flat ground
                    // under the first light gives 1.5/√3.25 ≈ 0.832, which becomes a gray of 183.
                    double shade = (-pq[0] * light.X - pq[1] * light.Y + light.Z) / l / Math.Sqrt(pq[0] * pq[0] + pq[1] * pq[1] + 1);
                    // A negative shade, on a face turned away from the light, becomes black. The
                    // factor 220 keeps the brightest gray below 255.
                    return (int)Math.Round(Math.Max(shade, 0) * 220);
                });
                scanner.LoadImage(path).direct = light;
            }
            scanner.Create();
            return scanner;
        }

        static double MeanError(Scanner scanner)
        {
            // ErrorToBmp shows |curl| clamped to 1 and scaled to 255, and gives 0 in the last row
            // and column.
            Bitmap error = scanner.GetError();
            double sum = 0;
            for (int y = 0; y < error.Height; y++)
                for (int x = 0; x < error.Width; x++)
                    sum += error.GetPixel(x, y).R;
            return sum / (error.Width * error.Height);
        }

        static void Near(int expected, int actual)
        {
            Assert.InRange(actual, expected - 3, expected + 3);
        }

        [Fact]
        public void SampleProject_GivesDome()
        {
            // Moves four folders up from the test binary's folder so the relative project path
            // resolves.
            Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            Scanner scanner = Scanner.Load("tests/data/dome.xml");
            scanner.Create();
            scanner.MakeNormal("0 1 2");
            scanner.MakeHeight();

            float[] matrix;
            int width, height;
            float scale;
            scanner.GetHeightData(out matrix, out width, out height, out scale);

            Assert.Equal(128 * 128, matrix.Length);
            float centre = matrix[64 * width + 64];
            Assert.True(centre > 0.9f);
            foreach (int corner in new[] { 0, width - 1, (height - 1) * width, width * height - 1 })
                Assert.True(matrix[corner] < centre - 0.5f);
        }

        [Fact]
        public void MakeNormal_FromThreePhotos()
        {
            // Flat on the left, rising to the left on the right, so the normal leans to +x there.
            Scanner scanner = Photos(8, (x, y) => new double[] { x < 4 ? 0 : -0.4, 0 });

            Bitmap before = scanner.GetNormal();
            // The context starts with every normal at (0, 0, 1), which ToColor maps to 127, 127,
            // 255.
            Assert.Equal(Color.FromArgb(127, 127, 255), before.GetPixel(6, 2));

            scanner.MakeNormal("0 1 2");
            Bitmap normal = scanner.GetNormal();
            Color flat = normal.GetPixel(1, 2), tilted = normal.GetPixel(6, 2);
            Near(127, flat.R);
            Near(127, flat.G);
            Near(255, flat.B);
            // A slope of -0.4 gives the normal (0.4, 0, 1)/√1.16 ≈ (0.371, 0, 0.928). Colours
            // follow (n + 1)/2 × 255: R = 174.9 and B ≈ 245.9 before the byte cast.
            Near(174, tilted.R);
            Near(127, tilted.G);
            Near(246, tilted.B);
            Near(246, scanner.GetNormalDz().GetPixel(6, 2).G);
            // NormalToDxyBmp always writes 0 for blue.
            Assert.Equal(0, scanner.GetNormalDxy().GetPixel(6, 2).B);

            // A repeated index leaves the normals as they were.
            scanner.MakeNormal("0 1 1");
            Assert.Equal(tilted, scanner.GetNormal().GetPixel(6, 2));
        }

        [Fact]
        public void CorrectNormal_LowersError()
        {
            // A rotational slope field, whose curl is 0.1 in every cell.
            Scanner scanner = Photos(16, (x, y) => new double[] { -0.05 * (y - 8), 0.05 * (x - 8) });
            scanner.MakeNormal("0 1 2");
            double before = MeanError(scanner);

            int curv = 0;
            scanner.CorrectNormal(ref curv, 30);

            // The ScannerLib loop leaves curv equal to maxv.
            Assert.Equal(30, curv);
            Assert.True(before > 15);
            Assert.True(MeanError(scanner) < before / 4);
        }

        [Fact]
        public void MakeHeight_IntegratesSlopesInPixels()
        {
            // A constant p of 0.2 makes both integration paths give 0.2x, so the heights run from
            // 0 to 3 across each row. Normalising gives x/15, which is 0 at x = 0 and 1, or 255,
            // at x = 15.
            Scanner scanner = Photos(16, (x, y) => new double[] { 0.2, 0 });
            scanner.MakeNormal("0 1 2");
            scanner.MakeHeight();

            Bitmap heights = scanner.GetHeight();
            Assert.Equal(0, heights.GetPixel(0, 5).R);
            Assert.Equal(255, heights.GetPixel(15, 5).R);

            string path = Path.GetTempFileName();
            scanner.SaveRaw(path);
            byte[] raw = File.ReadAllBytes(path);
            Assert.Equal(16 * 16 * 2, raw.Length);
            ushort left = BitConverter.ToUInt16(raw, (5 * 16) * 2);
            ushort middle = BitConverter.ToUInt16(raw, (5 * 16 + 8) * 2);
            ushort right = BitConverter.ToUInt16(raw, (5 * 16 + 15) * 2);
            Assert.True(left < 300 && right > 65235);
            // x = 8 gives 8/15 × 65535 ≈ 34952 in the raw file.
            Assert.InRange(middle, 33000, 37000);

            // The slope is 0.2 a pixel, so the rise over 15 pixels is 3.
            string[] text = File.ReadAllLines(path + ".txt");
            // The first line holds the scale, the highest height less the lowest, in the form
            // written by SaveRaw.
            Assert.InRange(float.Parse(text[0].Substring("Heigth = ".Length)), 2.8f, 3.2f);
            Assert.Equal("WidthX = 16", text[1]);
        }

        [Fact]
        public void Save_Load_KeepsProject()
        {
            Scanner scanner = new Scanner();
            string photo = Photo(6, 4, (x, y) => 100);
            scanner.LoadImage(photo).direct = Lights[1];

            // The test expects a token that is not a number to be skipped, and a string of only
            // two numbers to leave the rectangle unchanged.
            scanner.SetRect("1 2 x 3 4");
            Assert.Equal("1 2 3 4", scanner.GetRect());
            scanner.SetRect("5 6");
            Assert.Equal("1 2 3 4", scanner.GetRect());

            string path = Path.GetTempFileName();
            scanner.Save(path);
            Scanner loaded = Scanner.Load(path);

            Assert.Equal("1 2 3 4", loaded.GetRect());
            Assert.Equal(photo, loaded.Images[0].Path);
            Assert.Equal(Lights[1], loaded.Images[0].direct);
        }

        [Fact]
        public void GetGray_ShowsRect()
        {
            Scanner scanner = new Scanner();
            ScannerImage image = scanner.LoadImage(Photo(6, 4, (x, y) => x * 40));
            // The rectangle starts at x = 3, y = 1 and is 2 x 2. Its pixel (0, 1) therefore comes
            // from source x = 3, a gray of 120, and (1, 0) from x = 4, a gray of 160.
            scanner.SetRect("3 1 2 2");
            scanner.Create();

            Bitmap gray = scanner.GetGray(image.Id);
            Assert.Equal(new Size(2, 2), gray.Size);
            Assert.Equal(Color.FromArgb(120, 120, 120), gray.GetPixel(0, 1));
            Assert.Equal(Color.FromArgb(160, 160, 160), gray.GetPixel(1, 0));
        }

        [Fact]
        public void Sub_StopsAtZero()
        {
            // At x = 2 the result is 100 - 80 = 20. At x = 4, 100 - 160 is held at 0.
            Bitmap sub = Scanner.Sub(Photo(5, 2, (x, y) => 100), Photo(5, 2, (x, y) => x * 40));

            Assert.Equal(100, sub.GetPixel(0, 1).R);
            Assert.Equal(20, sub.GetPixel(2, 1).G);
            Assert.Equal(0, sub.GetPixel(4, 0).B);
        }

        [Fact]
        public void Dispose_ReleasesContext()
        {
            Scanner scanner = new Scanner();
            scanner.LoadImage(Photo(2, 2, (x, y) => 0));
            scanner.Create();
            Assert.True(scanner.HasContext);

            scanner.Dispose();
            Assert.False(scanner.HasContext);
            Assert.Empty(scanner.Images);
            // A second Dispose, after the context is gone, is expected not to throw.
            scanner.Dispose();
        }
    }
}
