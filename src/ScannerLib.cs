using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SurfaceScanner
{
    /// <summary>
    /// Photometric stereo on one context: the photos' gray values and light directions, the
    /// normal field and the height map. Coordinates: x right, y down the image, z toward the
    /// camera; a light direction points from the surface to the light. Bitmaps are the Scan0 of a
    /// locked width x height 24bpp bitmap with GDI+ row stride.
    /// </summary>
    public static class ScannerLib
    {
        public struct Vector3
        {
            public float X, Y, Z;
        }

        class Context
        {
            public int Width, Height;
            public List<float[]> Grays = new List<float[]>();
            public List<Vector3> Directs = new List<Vector3>();
            public float[] NX, NY, NZ, Heights;

            public Context(int width, int height)
            {
                Width = width;
                Height = height;
                NX = new float[width * height];
                NY = new float[width * height];
                NZ = new float[width * height];
                Heights = new float[width * height];
                for (int i = 0; i < NZ.Length; i++)
                    NZ[i] = 1;
            }
        }

        static Context Get(IntPtr context)
        {
            return (Context)GCHandle.FromIntPtr(context).Target;
        }
        static int Stride(int width)
        {
            return (width * 3 + 3) & ~3;
        }

        public static IntPtr CreateSC(uint width, uint height)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(new Context((int)width, (int)height)));
        }
        public static void ReleaseSC(IntPtr context)
        {
            if (context != IntPtr.Zero)
                GCHandle.FromIntPtr(context).Free();
        }

        /// <summary>
        /// Stores the photo's gray values (mean of R, G and B) and its light direction; the ids
        /// count 0, 1, 2... in the order the photos come.
        /// </summary>
        public static uint AddImage(IntPtr context, IntPtr bmp, Vector3 direct)
        {
            Context sc = Get(context);
            int stride = Stride(sc.Width);
            byte[] data = new byte[stride * sc.Height];
            Marshal.Copy(bmp, data, 0, data.Length);

            float[] gray = new float[sc.Width * sc.Height];
            for (int y = 0; y < sc.Height; y++)
                for (int x = 0; x < sc.Width; x++)
                {
                    int k = y * stride + x * 3;
                    gray[y * sc.Width + x] = (data[k] + data[k + 1] + data[k + 2]) / 3f;
                }
            sc.Grays.Add(gray);
            sc.Directs.Add(direct);
            return (uint)(sc.Grays.Count - 1);
        }

        /// <summary>
        /// Lambertian photometric stereo: per pixel solves L g = I, L holding the three unit light
        /// directions as rows and I the three gray values; the normal is g / |g|.
        /// </summary>
        public static void MakeNormal(IntPtr context, uint id1, uint id2, uint id3)
        {
            Context sc = Get(context);
            uint[] ids = { id1, id2, id3 };
            double[,] l = new double[3, 3];
            for (int r = 0; r < 3; r++)
            {
                Vector3 d = sc.Directs[(int)ids[r]];
                double len = Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z);
                l[r, 0] = d.X / len;
                l[r, 1] = d.Y / len;
                l[r, 2] = d.Z / len;
            }

            // The inverse of L from its cofactors.
            double[,] inv = new double[3, 3];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    inv[c, r] = l[(r + 1) % 3, (c + 1) % 3] * l[(r + 2) % 3, (c + 2) % 3]
                        - l[(r + 1) % 3, (c + 2) % 3] * l[(r + 2) % 3, (c + 1) % 3];
            double det = l[0, 0] * inv[0, 0] + l[0, 1] * inv[1, 0] + l[0, 2] * inv[2, 0];

            for (int i = 0; i < sc.NZ.Length; i++)
            {
                double[] g = new double[3];
                for (int c = 0; c < 3; c++)
                    for (int r = 0; r < 3; r++)
                        g[c] += inv[c, r] / det * sc.Grays[(int)ids[r]][i];
                double len = Math.Sqrt(g[0] * g[0] + g[1] * g[1] + g[2] * g[2]);
                if (len == 0)
                    SetNormal(sc, i, 0, 0, 1);
                else
                    SetNormal(sc, i, g[0] / len, g[1] / len, g[2] / len);
            }
        }
        static void SetNormal(Context sc, int i, double x, double y, double z)
        {
            sc.NX[i] = (float)x;
            sc.NY[i] = (float)y;
            sc.NZ[i] = (float)z;
        }

        /// <summary>
        /// The slopes of the normal field: p = dz/dx = -nx/nz, q = dz/dy = -ny/nz.
        /// </summary>
        static void Slopes(Context sc, out float[] p, out float[] q)
        {
            p = new float[sc.NZ.Length];
            q = new float[sc.NZ.Length];
            for (int i = 0; i < p.Length; i++)
            {
                p[i] = -sc.NX[i] / sc.NZ[i];
                q[i] = -sc.NY[i] / sc.NZ[i];
            }
        }

        /// <summary>
        /// The curl of the slopes round the 2x2 cell at (x, y): right then down, less down then
        /// right.
        /// </summary>
        static float Curl(float[] p, float[] q, int width, int x, int y)
        {
            int i = y * width + x;
            return p[i] + q[i + 1] - q[i] - p[i + width];
        }

        public static void CorrectNormal(IntPtr context, ref int curv, int maxv)
        {
            Context sc = Get(context);
            float[] p, q;
            Slopes(sc, out p, out q);
            int w = sc.Width;

            for (curv = 0; curv < maxv; curv++)
            {
                for (int y = 0; y < sc.Height - 1; y++)
                    for (int x = 0; x < w - 1; x++)
                    {
                        int i = y * w + x;
                        float d = Curl(p, q, w, x, y) / 4;
                        p[i] -= d;
                        q[i + 1] -= d;
                        q[i] += d;
                        p[i + w] += d;
                    }
            }

            for (int i = 0; i < p.Length; i++)
            {
                double len = Math.Sqrt(p[i] * p[i] + q[i] * q[i] + 1);
                SetNormal(sc, i, -p[i] / len, -q[i] / len, 1 / len);
            }
        }

        /// <summary>
        /// Integrates the slopes from the first pixel (height 0) along the first row then down
        /// the columns, and down the first column then along the rows, and averages the two.
        /// </summary>
        public static void MakeHeight(IntPtr context)
        {
            Context sc = Get(context);
            float[] p, q;
            Slopes(sc, out p, out q);
            int w = sc.Width;
            float[] rows = new float[p.Length];
            float[] columns = new float[p.Length];

            for (int y = 0; y < sc.Height; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    rows[i] = y > 0 ? rows[i - w] + q[i - w] : x > 0 ? rows[i - 1] + p[i - 1] : 0;
                    columns[i] = x > 0 ? columns[i - 1] + p[i - 1] : y > 0 ? columns[i - w] + q[i - w] : 0;
                    sc.Heights[i] = (rows[i] + columns[i]) / 2;
                }
        }

        /// <summary>
        /// Writes one colour a pixel, given as R, G and B from 0 to 1, into the bitmap.
        /// </summary>
        static void ToBmp(Context sc, IntPtr bmp, Func<int, float[]> color)
        {
            int stride = Stride(sc.Width);
            byte[] data = new byte[stride * sc.Height];
            for (int y = 0; y < sc.Height; y++)
                for (int x = 0; x < sc.Width; x++)
                {
                    float[] rgb = color(y * sc.Width + x);
                    for (int c = 0; c < 3; c++)
                        data[y * stride + x * 3 + 2 - c] = (byte)(Math.Min(Math.Max(rgb[c], 0), 1) * 255);
                }
            Marshal.Copy(data, 0, bmp, data.Length);
        }
        static float ToColor(float n)
        {
            return (n + 1) / 2;
        }

        public static void NormalToBmp(IntPtr context, IntPtr bmp)
        {
            Context sc = Get(context);
            ToBmp(sc, bmp, (i) => new float[] { ToColor(sc.NX[i]), ToColor(sc.NY[i]), ToColor(sc.NZ[i]) });
        }
        public static void NormalToDxyBmp(IntPtr context, IntPtr bmp)
        {
            Context sc = Get(context);
            ToBmp(sc, bmp, (i) => new float[] { ToColor(sc.NX[i]), ToColor(sc.NY[i]), 0 });
        }
        public static void NormalToDzBmp(IntPtr context, IntPtr bmp)
        {
            Context sc = Get(context);
            ToBmp(sc, bmp, (i) => new float[] { ToColor(sc.NZ[i]), ToColor(sc.NZ[i]), ToColor(sc.NZ[i]) });
        }
        public static void ErrorToBmp(IntPtr context, IntPtr bmp)
        {
            Context sc = Get(context);
            float[] p, q;
            Slopes(sc, out p, out q);
            ToBmp(sc, bmp, (i) =>
            {
                int x = i % sc.Width, y = i / sc.Width;
                float e = x < sc.Width - 1 && y < sc.Height - 1 ? Math.Abs(Curl(p, q, sc.Width, x, y)) : 0;
                return new float[] { e, e, e };
            });
        }
        public static void GrayToBmp(IntPtr context, uint id, IntPtr bmp)
        {
            Context sc = Get(context);
            float[] gray = sc.Grays[(int)id];
            ToBmp(sc, bmp, (i) => new float[] { gray[i] / 255, gray[i] / 255, gray[i] / 255 });
        }
        public static void HeightToBmp(IntPtr context, IntPtr bmp)
        {
            Context sc = Get(context);
            float[] matrix = new float[sc.Heights.Length];
            float scale = 0;
            HeightToFloat(context, matrix, ref scale);
            ToBmp(sc, bmp, (i) => new float[] { matrix[i], matrix[i], matrix[i] });
        }

        /// <summary>
        /// The heights less the lowest, divided by scale, the highest less the lowest; a flat map
        /// gives all 0 and scale 0.
        /// </summary>
        public static void HeightToFloat(IntPtr context, float[] matrix, ref float scale)
        {
            Context sc = Get(context);
            float min = float.MaxValue, max = float.MinValue;
            foreach (float h in sc.Heights)
            {
                min = Math.Min(min, h);
                max = Math.Max(max, h);
            }
            scale = max - min;
            for (int i = 0; i < matrix.Length; i++)
                matrix[i] = scale == 0 ? 0 : (sc.Heights[i] - min) / scale;
        }

        /// <summary>
        /// The same 0..1 heights as HeightToFloat, as 16-bit little-endian samples.
        /// </summary>
        public static void HeightToRaw(IntPtr context, byte[] raw, ref float scale)
        {
            float[] matrix = new float[raw.Length / 2];
            HeightToFloat(context, matrix, ref scale);
            for (int i = 0; i < matrix.Length; i++)
            {
                ushort sample = (ushort)Math.Round(matrix[i] * 65535);
                raw[i * 2] = (byte)sample;
                raw[i * 2 + 1] = (byte)(sample >> 8);
            }
        }

        /// <summary>
        /// bmp1 less bmp2, byte by byte, never below 0; the result is written into bmp1.
        /// </summary>
        public static void Sub(IntPtr bmp1, IntPtr bmp2, uint width, uint height)
        {
            byte[] data1 = new byte[Stride((int)width) * (int)height];
            byte[] data2 = new byte[data1.Length];
            Marshal.Copy(bmp1, data1, 0, data1.Length);
            Marshal.Copy(bmp2, data2, 0, data2.Length);
            for (int i = 0; i < data1.Length; i++)
                data1[i] = (byte)Math.Max(data1[i] - data2[i], 0);
            Marshal.Copy(data1, 0, bmp1, data1.Length);
        }
    }
}
